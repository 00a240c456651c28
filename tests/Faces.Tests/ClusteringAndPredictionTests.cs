/*
 * Runs face clustering and person prediction end to end against a fresh test database, using the
 * services that Program.ConfigureServices registers. Faces are inserted with two-value
 * descriptors, so each test sets the distances between faces by where it places them. Results are
 * read back with Dapper straight from the faces and similarclusters tables. xUnit builds a new
 * instance, and with it a new TestDatabase, for each test, and Dispose disposes that database
 * afterwards.
 */
using Dapper;
using Faces.Common;
using Faces.Detector;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Faces.Tests;

public class ClusteringAndPredictionTests : IDisposable
{
    private readonly TestDatabase database = new TestDatabase();
    private readonly ServiceProvider services;

    public ClusteringAndPredictionTests()
    {
        var collection = new ServiceCollection();
        Program.ConfigureServices(collection);
        services = collection.BuildServiceProvider();
    }

    public void Dispose() => database.Dispose();

    /// <summary>
    /// Saves through the design-time context factory, which is given the test database name as its
    /// argument. A personId not yet stored first gets a Person row with an empty RejectedFaces
    /// list, so several faces can share one person without a duplicate insert.
    /// </summary>
    private Face AddFace(float x, float y, Guid? personId = null, bool ignore = false)
    {
        var face = new Face { Id = Guid.NewGuid(), Descriptor = new[] { x, y }, PersonId = personId, Ignore = ignore };
        using var context = services.GetRequiredService<IDesignTimeDbContextFactory<AppDbContext>>().CreateDbContext(new[] { database.Name });
        if (personId.HasValue && context.Persons.Find(personId.Value) == null)
            context.Persons.Add(new Person { Id = personId.Value, RejectedFaces = new List<Guid>() });
        context.Faces.Add(face);
        context.SaveChanges();
        return face;
    }

    /// <summary>
    /// Reads the prediction columns back over its own connection, so it sees what Process wrote to
    /// the table rather than any tracked entity.
    /// </summary>
    private FacePrd Stored(Face face)
    {
        using var connection = database.Connect();
        return connection.QuerySingle<FacePrd>(@"select ""Id"", ""Descriptor"", ""PersonId"", ""Distance"", ""State"" from faces where ""Id"" = @Id", new { face.Id });
    }

    /// <summary>
    /// The test expects faces 0.3 apart to share a cluster and the face 0.7 and 1 away from them to
    /// get its own. Running Process twice and still counting two clusters shows that a second run
    /// adds none for faces already clustered.
    /// </summary>
    [Fact]
    public void ClusteringGroupsNearFacesOnce()
    {
        var near1 = AddFace(0, 0);
        var near2 = AddFace(0.3f, 0);
        var far = AddFace(1, 0);
        using var connection = database.Connect();
        var clusterOf = (Face face) => connection.QuerySingle<Guid?>(@"select ""SimilarClusterId"" from faces where ""Id"" = @Id", new { face.Id });

        services.GetRequiredService<ClusteringAndPredictionFaces>().Process(database.Name);
        services.GetRequiredService<ClusteringAndPredictionFaces>().Process(database.Name);

        Assert.Equal(2, connection.QuerySingle<int>("select count(*) from similarclusters"));
        Assert.NotNull(clusterOf(near1));
        Assert.Equal(clusterOf(near1), clusterOf(near2));
        Assert.NotNull(clusterOf(far));
        Assert.NotEqual(clusterOf(near1), clusterOf(far));
    }

    /// <summary>
    /// Prediction runs for one person only. Measured from that person's face at the origin, a face
    /// 0.1 away is expected to become Neural with its distance stored, one 0.3 away Predict, and
    /// one 0.6 away stays untouched. The face 0.1 from the ignored face is marked Ignore with no
    /// person and distance 0. The face 0.1 from the other person's face stays unclassified, because
    /// that person was not asked for.
    /// </summary>
    [Fact]
    public void PredictionAssignsNearFacesToThePersonAndIgnoresFacesNearIgnoredOnes()
    {
        var person = Guid.NewGuid();
        var other = Guid.NewGuid();
        AddFace(0, 0, person);
        AddFace(0, 1, other);
        AddFace(-3, 0, ignore: true);
        var neural = AddFace(0.1f, 0);
        var predicted = AddFace(0.3f, 0);
        var far = AddFace(0.6f, 0);
        var nearIgnored = AddFace(-2.9f, 0);
        var nearOther = AddFace(0, 0.9f);

        services.GetRequiredService<FacePrediction>().Process(database.Name, person);

        Assert.Equal((person, (int)PredictState.Neural), (Stored(neural).PersonId, Stored(neural).State));
        Assert.Equal(0.1, Stored(neural).Distance.Value, 3);
        Assert.Equal((person, (int)PredictState.Predict), (Stored(predicted).PersonId, Stored(predicted).State));
        Assert.Equal((null, 0), (Stored(far).PersonId, Stored(far).State));
        Assert.Equal((null, (int)PredictState.Ignore, 0.0), (Stored(nearIgnored).PersonId, Stored(nearIgnored).State, Stored(nearIgnored).Distance));
        Assert.Equal((null, 0), (Stored(nearOther).PersonId, Stored(nearOther).State));
    }
}
