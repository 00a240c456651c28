/*
 * Runs FaceDetector on real preview images, copied from the data folder into a temporary
 * thumbnails folder, against a fresh test database. Each test checks the rows that Process leaves
 * in faces and processedfaces, read back with Dapper.
 */
using Dapper;
using Faces.Common;
using Faces.Contracts;
using Faces.Detector;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Faces.Tests;

public class DetectorTests : IDisposable
{
    private readonly TestDatabase database = new TestDatabase();
    private readonly string thumbs = Directory.CreateTempSubdirectory().FullName;
    private readonly FaceDetector detector;

    public DetectorTests()
    {
        // As the worker joins it, started with --thumb.
        DesignTimeDbContextFactory.ThumbPaths[database.Name] = Path.Combine(thumbs, "Faces");
        // ThumbPaths must be filled before services are built and Process runs, because stored
        // face chips are expected under the catalog's entry there.
        var services = new ServiceCollection();
        Program.ConfigureServices(services);
        detector = services.BuildServiceProvider().GetRequiredService<FaceDetector>();
    }

    public void Dispose() => database.Dispose();

    /// <summary>
    /// MediaItemId is fixed at 7 to match the processedfaces rows that the tests insert.
    /// </summary>
    private DetectFaces Message(string preview, int orientation = 0) => new DetectFaces
    {
        CatalogDbName = database.Name, MediaItemId = 7, PreviewPath = preview, Orientation = orientation
    };

    private string CopyPreview(string name)
    {
        var preview = Path.Combine(thumbs, name);
        File.Copy(Path.Combine("data", name), preview);
        return preview;
    }

    /// <summary>
    /// The processedfaces row is inserted first so that Process has a row to stamp with a time. The
    /// same preview is processed twice and then read with QuerySingle, which throws on more than
    /// one row, so the test shows the face is stored once. Parent is the deterministic hash of the
    /// preview path, the descriptor has 128 values, and FaceRect is stored as JSON with positive
    /// Left and Width.
    /// </summary>
    [Fact]
    public void DetectionStoresFaceChipAndProcessedTimeOnce()
    {
        var preview = CopyPreview("face.jpg");
        using var connection = database.Connect();
        connection.Execute("insert into processedfaces (id_mediaitem) values (@Id)", new { Id = 7L });

        detector.Process(Message(preview), database.Name);
        detector.Process(Message(preview), database.Name);

        var face = connection.QuerySingle<Face>(@"select ""Id"", ""MediaItemId"", ""Parent"", ""Descriptor"", ""FileName"", ""State"" from faces");
        Assert.Equal(7, face.MediaItemId);
        Assert.Equal(Utils.GetDeterministicHashCode(preview), face.Parent);
        Assert.Equal(128, face.Descriptor.Length);
        Assert.Equal(0, face.State);
        Assert.StartsWith(Path.Combine(thumbs, "Faces"), face.FileName);
        Assert.True(File.Exists(face.FileName));
        var rect = connection.QuerySingle<string>(@"select ""FaceRect"" from faces");
        Assert.Matches("\"Left\":[1-9][0-9]*,\"Width\":[1-9]", rect);
        Assert.NotNull(connection.QuerySingle<DateTime?>("select time from processedfaces"));
    }

    /// <summary>
    /// With orientation 1 the sideways face is not found; orientation 6 rotates the preview before
    /// detection, and one face is stored.
    /// </summary>
    [Fact]
    public void OrientationTurnsSidewaysPreviewUpright()
    {
        var preview = CopyPreview("face-sideways.jpg");
        using var connection = database.Connect();

        detector.Process(Message(preview, orientation: 1), database.Name);
        Assert.Equal(0, connection.QuerySingle<int>("select count(*) from faces"));
        detector.Process(Message(preview, orientation: 6), database.Name);
        Assert.Equal(1, connection.QuerySingle<int>("select count(*) from faces"));
    }

    /// <summary>
    /// An empty path throws, while a path to no file returns quietly: no face is stored and the
    /// processedfaces time stays null.
    /// </summary>
    [Fact]
    public void EmptyPreviewPathThrowsAndMissingPreviewIsSkipped()
    {
        Assert.Throws<ArgumentException>(() => detector.Process(Message(""), database.Name));

        using var connection = database.Connect();
        connection.Execute("insert into processedfaces (id_mediaitem) values (@Id)", new { Id = 7L });

        detector.Process(Message(Path.Combine(thumbs, "missing.jpg")), database.Name);

        Assert.Equal(0, connection.QuerySingle<int>("select count(*) from faces"));
        Assert.Null(connection.QuerySingle<DateTime?>("select time from processedfaces"));
    }
}
