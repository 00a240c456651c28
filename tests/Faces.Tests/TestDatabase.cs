using System.Data.Common;
using System.Runtime.CompilerServices;
using Dapper;
using Faces.Common;
using Faces.Detector;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Faces.Tests;

/// <summary>
/// A catalog database made from schema.sql, dropped when disposed.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    public string Name { get; } = "faces_test_" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Utils takes its store folder from XDG_CONFIG_HOME when first used, and the worker started
    /// by the tests inherits it; Dapper reads descriptors as the worker registers it.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        SqlMapper.AddTypeHandler(typeof(double[]), new JsonTypeHandler());
        SqlMapper.AddTypeHandler(typeof(float[]), new JsonTypeHandler());
    }

    public TestDatabase()
    {
        using (var server = Connect("postgres"))
            server.Execute($"create database {Name}");
        using var connection = Connect();
        connection.Execute(File.ReadAllText("schema.sql"));
    }

    /// <summary>
    /// A connection as the worker makes it.
    /// </summary>
    public DbConnection Connect(string database = null)
    {
        return new DesignTimeDbContextFactory().CreateDbContext(new[] { database ?? Name }).Database.GetDbConnection();
    }

    public void Dispose()
    {
        NpgsqlConnection.ClearAllPools();
        using var server = Connect("postgres");
        server.Execute($"drop database {Name} with (force)");
    }
}
