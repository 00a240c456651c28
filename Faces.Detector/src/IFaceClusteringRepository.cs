/*
 * Clustering data access that reads unclustered face vectors and saves similar-face clusters.
 */
using System.Collections.Generic;
using Faces.Common;

namespace Faces.Detector;

public interface IFaceClusteringRepository : IAppDbContext
{
    IList<FaceVector> GetUnclustered();
    void SaveClusters(IList<SimilarCluster> clusters);
}
