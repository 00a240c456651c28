/*
 * Checks the static helpers of Utils and the catalogs.config reader: the JSON files that Utils
 * names, the stable string hash that keys faces and files, image search, and catalog settings. The
 * JSON tests read and write the fixed paths held in Utils, not temporary copies, so they overwrite
 * or delete whatever files sit at those paths.
 */
using Faces.Common;
using Faces.Detector;
using Xunit;

namespace Faces.Tests;

public class CommonTests
{
    /// <summary>
    /// A round trip through SaveFaces and LoadFaces keeps the id, rectangle and descriptor.
    /// LastModified is the file's write time, and IsFacesChanged is expected to be false for that
    /// same time and true for a time one second earlier.
    /// </summary>
    [Fact]
    public void JsonStoreSavesAndLoadsFacesThroughUtils()
    {
        var face = new Face { Id = Guid.NewGuid(), Parent = 3, FaceRect = new Rectangle(10, 20, 40, 40), Descriptor = new[] { 0.5f, -1f } };
        Utils.SaveFaces(new[] { new FileFaces { FileName = "a.jpg", Faces = new[] { face } } });

        var loaded = Utils.LoadFaces();

        var stored = Assert.Single(Assert.Single(loaded.Data).Faces);
        Assert.Equal(face.Id, stored.Id);
        Assert.Equal(20, stored.FaceRect.Top);
        Assert.Equal(face.Descriptor, stored.Descriptor);
        Assert.Equal(File.GetLastWriteTime(Utils.facesJson), loaded.LastModified);
        Assert.False(Utils.IsFacesChanged(loaded.LastModified));
        Assert.True(Utils.IsFacesChanged(loaded.LastModified.AddSeconds(-1)));
    }

    /// <summary>
    /// Deleting the file first makes the missing case certain. The truncated JSON is expected to
    /// give null Data rather than an exception, while LastModified still carries the file's write
    /// time.
    /// </summary>
    [Fact]
    public void JsonStoreGivesEmptyListForMissingFileAndNullForMalformedJson()
    {
        File.Delete(Utils.faceDiscrJson);
        Assert.Empty(Utils.LoadFacesEx());

        File.WriteAllText(Utils.personsJson, "[{\"Id\":");
        var persons = Utils.LoadPersons();
        Assert.Null(persons.Data);
        Assert.Equal(File.GetLastWriteTime(Utils.personsJson), persons.LastModified);
    }

    /// <summary>
    /// The fixed expected values pin the hash across processes, which string.GetHashCode does not
    /// do on .NET, where it is randomized per process. A face hashes as its Parent and rectangle
    /// values joined by underscores, here 3_10_20_40_40, and FileFaces.Id is the hash of the file
    /// name.
    /// </summary>
    [Fact]
    public void DeterministicHashIsStableAndKeysFacesAndFiles()
    {
        Assert.Equal(-320589142, Utils.GetDeterministicHashCode("abc"));
        Assert.Equal(-1450035876, Utils.GetDeterministicHashCode("NetCatalog"));
        var face = new Face { Parent = 3, FaceRect = new Rectangle(10, 20, 40, 40) };
        Assert.Equal(Utils.GetDeterministicHashCode("3_10_20_40_40"), face.GetHashCode());
        Assert.Equal(Utils.GetDeterministicHashCode("a.jpg"), new FileFaces { FileName = "a.jpg" }.Id);
    }

    /// <summary>
    /// Of the three files, the flat search finds only the root a.jpg, and the deep search also
    /// finds sub/c.jpg, listing root files before subfolder ones. The pattern excludes b.txt.
    /// </summary>
    [Fact]
    public void FindImagesSearchesSubfoldersOnlyWhenRecursive()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        File.WriteAllText(Path.Combine(root, "a.jpg"), "");
        File.WriteAllText(Path.Combine(root, "b.txt"), "");
        File.WriteAllText(Path.Combine(root, "sub", "c.jpg"), "");

        var flat = new List<string>();
        Utils.FindImages(root, flat, "*.jpg", false);
        var deep = new List<string>();
        Utils.FindImages(root, deep, "*.jpg", true);

        Assert.Equal(new[] { Path.Combine(root, "a.jpg") }, flat);
        Assert.Equal(new[] { Path.Combine(root, "a.jpg"), Path.Combine(root, "sub", "c.jpg") }, deep);
    }

    /// <summary>
    /// Each config is parsed twice, once as written and once with every line trimmed and joined
    /// into a single line, so layout must make no difference. Reading runs on a task bounded by ten
    /// seconds, so a hang fails the test instead of blocking it. Surrounding spaces are trimmed
    /// from the path, a missing attribute gives an empty string, and an unknown attribute is
    /// expected not to break the parse.
    /// </summary>
    [Fact]
    public void CatalogsConfigGivesCatalogNamesAndThumbnailFolders()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "catalogs.config");
        var indented = """
            <?xml version="1.0" encoding="utf-8"?>
            <ServerCatalogs facerecognition="false">
              <Catalogs>
                <Catalog catalogName="NetCatalog" thumbnailsStorePath=" D:\Thumbs " databasePassword="p@ss!" unknown="1" />
                <Catalog catalogName="Other" />
              </Catalogs>
            </ServerCatalogs>
            """;
        foreach (var text in new[] { indented, string.Concat(indented.Split('\n').Select(x => x.Trim())) })
        {
            File.WriteAllText(file, text);
            var section = Task.Run(() => CatalogsConfigSection.GetServiceSection(file));
            Assert.True(section.Wait(TimeSpan.FromSeconds(10)));

            var catalogs = section.Result.Catalogs.Cast<CatalogConfig>().ToList();
            Assert.Equal(new[] { "NetCatalog", "Other" }, catalogs.Select(x => x.CatalogName));
            Assert.Equal("D:\\Thumbs", catalogs[0].ThumbnailsStorePath);
            Assert.Equal("p@ss!", catalogs[0].DatabasePassword);
            Assert.Equal("", catalogs[1].ThumbnailsStorePath);
            Assert.False(section.Result.FaceRecognition);
        }
    }
}
