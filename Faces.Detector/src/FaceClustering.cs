/*
 * Groups the face descriptors of one catalog into clusters. Every pair of faces whose Euclidean
 * distance is below 0.45 becomes a graph edge, Chinese Whispers labels the graph, and each label
 * becomes a SimilarCluster. Process opens a context for the catalog on the repository, reads
 * unclustered faces, clusters them and saves the result before the context is disposed.
 */
using DlibDotNet;
using Faces.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Faces.Detector
{
    public class FaceClustering
    {
        private readonly IFaceClusteringRepository repository;
        private readonly ILogger<FaceClustering> logger;
        private readonly double delta = 0.45;
        public FaceClustering(IFaceClusteringRepository repository, ILogger<FaceClustering> logger)
        {
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Process(string catalogDbName)
        {
            logger.LogInformation($"Start clustering with {delta}");

            using (repository.DbContext = repository.DbContextFactory.CreateDbContext(new string[] { catalogDbName }))
            {
                var faces = repository.GetUnclustered();
                var clusters = Clustering(faces);
                repository.SaveClusters(clusters);
                GC.Collect();
            }           
        }
        public IList<SimilarCluster> Clustering(IList<FaceVector> faces)
        {
            IList<SamplePair> edges = new List<SamplePair>();
            for (int i = 0; i < faces.Count; i++)
            {
                // j starts at i, so each face gets an edge to itself at distance 0 and appears in
                // the graph even with no neighbour; n faces give n(n+1)/2 comparisons, e.g. 3
                // faces check 6 pairs.
                for (int j = i; j < faces.Count; j++)
                {
                    var size = new MatrixTemplateSizeParameter(0, 1);
                    using (var m1 = new Matrix<float>(size, faces[i].Descriptor))
                    using (var m2 = new Matrix<float>(size, faces[j].Descriptor))
                    using (var subtractionResult = m1 - m2)
                    {
                        if (Dlib.Length(subtractionResult) < delta)
                        {
                            edges.Add(new SamplePair((uint)i, (uint)j));
                        }
                    }
                }
            }
            // Runs 100 iterations; cluster[m] is the label of face m, so the indexes in edges must
            // match positions in faces.
            Dlib.ChineseWhispers(edges, 100, out var numClusters, out var cluster);
            foreach (var edge in edges)
            {
                edge.Dispose();
            }
            var res = new List<SimilarCluster>();
            for (ulong label = 0; label < numClusters; label++)
            {
                var cl = new SimilarCluster();
                var similarFaces = new List<FaceVector>();
                // Each label rescans the whole label array, collecting faces in their input order.
                for (int m = 0; m < cluster.Length; m++)
                {
                    if (label == cluster[m])
                    {
                        similarFaces.Add(faces[m]);
                    }
                }
                cl.Faces = similarFaces;
                cl.Time = DateTime.Now;
                res.Add(cl);
             }
            return res;
        }
    }
}
