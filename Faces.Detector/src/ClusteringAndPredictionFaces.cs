/*
 * Runs prediction and then clustering over one catalog database, using the two services given at
 * construction.
 */
namespace Faces.Detector;

public class ClusteringAndPredictionFaces
{
  private readonly FaceClustering faceClustering;
  private readonly FacePrediction facePrediction;

  public ClusteringAndPredictionFaces(FaceClustering faceClustering, FacePrediction facePrediction)
  {
    this.faceClustering = faceClustering ?? throw new ArgumentNullException(nameof (faceClustering));
    this.facePrediction = facePrediction ?? throw new ArgumentNullException(nameof (facePrediction));
  }

  public void Process(string catalogDbName)
  {
    // Guid.Empty is passed as the second argument; because prediction runs first, an exception
    // from it stops clustering from running.
    facePrediction.Process(catalogDbName, Guid.Empty);
    faceClustering.Process(catalogDbName);
  }
}
