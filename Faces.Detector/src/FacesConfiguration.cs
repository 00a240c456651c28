/*
 * Entity Framework Core configuration for Face that maps FaceRect with HasJsonConversion and the
 * Descriptor array with HasJsonConversionArray.
 */
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Faces.Detector;

public class FacesConfiguration : IEntityTypeConfiguration<Face>
{
    public void Configure(EntityTypeBuilder<Face> builder)
    {
        builder.Property(x => x.FaceRect).HasJsonConversion();
        builder.Property(x => x.Descriptor).HasJsonConversionArray();
    }
}
