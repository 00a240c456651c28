/*
 * Writes detected faces for a media item and checks whether a file already has faces, using an
 * AppDbContext that must be set through the DbContext property before any call.
 */
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Logging;

namespace Faces.Detector
{
  public class DbFaceDetectorRepository : IFaceDetectorRepository, IAppDbContext
  {
    private readonly IDesignTimeDbContextFactory<AppDbContext> contextFactory;
    private readonly ILogger<DbFaceDetectorRepository> logger;
    private AppDbContext context;

    public DbFaceDetectorRepository(
      IDesignTimeDbContextFactory<AppDbContext> contextFactory,
      ILogger<DbFaceDetectorRepository> logger)
    {
      this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof (contextFactory));
      this.logger         = logger ?? throw new ArgumentNullException(nameof (logger));
    }

    public IDesignTimeDbContextFactory<AppDbContext> DbContextFactory => contextFactory;

    public AppDbContext DbContext { set => context = value; }

    public void AddFaces(IList<Face> newfaces, long mediaItemId) {
      context.Faces.AddRange(newfaces);
      // Faces are saved before the processedfaces timestamp is updated by raw SQL; mediaItemId
      // goes in as a parameter and is not spliced into the text.
      context.SaveChanges();
      context.Database
          .ExecuteSqlRaw("update processedfaces set time = now() where id_mediaitem = {0}", mediaItemId);
    }

    public bool FileProcessed(string fileName)
    {
      // A file counts as processed when any face's Parent equals the deterministic hash of its
      // name.
      var hashCode = Utils.GetDeterministicHashCode(fileName);
      return context.Faces.Any(x => x.Parent == hashCode);
    }
  }
}
