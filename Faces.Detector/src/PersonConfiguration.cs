/*
 * Entity Framework Core configuration for Person that maps its RejectedFaces property with the
 * HasJsonConversion extension.
 */
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Faces.Detector;

public class PersonConfiguration : IEntityTypeConfiguration<Person>
{
    public void Configure(EntityTypeBuilder<Person> builder)
    {
        builder.Property(x => x.RejectedFaces).HasJsonConversion();
    }
}
