/*
 * Empty Entity Framework Core configuration for SimilarCluster, which leaves the entity to the
 * default conventions.
 */
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Faces.Detector;

public class SimilarClustersConfiguration : IEntityTypeConfiguration<SimilarCluster>
{
    public void Configure(EntityTypeBuilder<SimilarCluster> builder)
    {
    }
}
