using Faces.Common;
using Microsoft.EntityFrameworkCore;

namespace Faces.Detector;

/// <summary>
/// The catalog database's faces, persons, predictions and similar clusters. Tables are named in
/// lower case, as the repositories' raw SQL names them; columns keep the property names.
/// </summary>
public class AppDbContext : DbContext
{
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    public DbSet<Face> Faces { get; set; }
    public DbSet<Person> Persons { get; set; }
    public DbSet<Prediction> Predictions { get; set; }
    public DbSet<SimilarCluster> SimilarClusters { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfiguration(new FacesConfiguration());
        modelBuilder.ApplyConfiguration(new PersonConfiguration());
        modelBuilder.ApplyConfiguration(new SimilarClustersConfiguration());
        // A cluster's faces are rows of faces, joined through SimilarClusterId.
        modelBuilder.Ignore<FaceVector>();
        foreach (var entity in modelBuilder.Model.GetEntityTypes())
            entity.SetTableName(entity.GetTableName().ToLowerInvariant());
    }
}
