/*
 * Lets a service give a repository the database context it created from the repository's own
 * factory.
 */
using Microsoft.EntityFrameworkCore.Design;

namespace Faces.Detector;

public interface IAppDbContext
{
    IDesignTimeDbContextFactory<AppDbContext> DbContextFactory { get; }
    AppDbContext DbContext { set; }
}
