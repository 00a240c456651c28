/*
 * Builds AppDbContext instances for a named catalog database on a fixed local PostgreSQL server.
 * It also keeps two process-wide registries: the names of databases a context was created for, and
 * a per-database cache of face thumbnail directories.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Npgsql;
using System.Collections.Concurrent;
using System.IO;

namespace Faces.Detector
{
   
    public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
    {
        public static ConcurrentCollections.ConcurrentHashSet<string> UsedDatabases = new ConcurrentCollections.ConcurrentHashSet<string>();
        public static ConcurrentDictionary<string, string> ThumbPaths = new ConcurrentDictionary<string, string>();
        public static string GetThumbPath(string databaseName)
        {
            if (ThumbPaths.ContainsKey(databaseName))
            {
                return ThumbPaths[databaseName];
            }
            // On a cache miss, the base thumbnail directory from ServiceConfigUtils gets a Faces
            // subfolder, and the result is cached for later calls.
            var thumbPath = ServiceConfigUtils.GetThumbDir(databaseName);
            thumbPath = Path.Combine(thumbPath, "Faces");
            ThumbPaths[databaseName] = thumbPath;
            return thumbPath;
        }
        public AppDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
            // args[0] must hold the database name; an empty array throws.
            var database = args[0];
            var connectionString = new NpgsqlConnectionStringBuilder("Host=localhost;Port=5432;Username=postgres;Password=postgres;") { Database = database }.ConnectionString;
            optionsBuilder.UseNpgsql(connectionString);
            // Includes parameter values in EF Core log and exception output.
            optionsBuilder.EnableSensitiveDataLogging(true);
            var res = new AppDbContext(optionsBuilder.Options);
            if (!UsedDatabases.Contains(database))
            {
                UsedDatabases.Add(database);
            }
            return res;
        }
    }
}
