/*
 * Consumes DetectFaces messages from MassTransit and routes each one by NeedClustering. When it is
 * set, the message triggers clustering of a catalog's faces; otherwise it triggers detection on a
 * single preview image. The elapsed time is logged at debug level.
 */
using Faces.Contracts;
using MassTransit;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Faces.Detector
{
    class DetectFacesConsumer : IConsumer<DetectFaces>
    {
        private readonly FaceDetector faceDetector;
        private readonly ClusteringAndPredictionFaces clusteringAndPredictionFaces;
        private readonly ILogger<DetectFacesConsumer> logger;
        public DetectFacesConsumer(FaceDetector faceDetector,
            ClusteringAndPredictionFaces clusteringAndPredictionFaces,
            ILogger<DetectFacesConsumer> logger)
        {
            this.faceDetector = faceDetector ?? throw new ArgumentNullException(nameof(faceDetector));
            this.clusteringAndPredictionFaces = clusteringAndPredictionFaces ?? throw new ArgumentNullException(nameof(clusteringAndPredictionFaces));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        public async Task Consume(ConsumeContext<DetectFaces> context)
        {
            try
            {
                var timer = new Stopwatch();
                timer.Start();

                if (context.Message.NeedClustering)
                {
                    logger.LogDebug($"Clustering");
                    // The CPU-bound dlib work runs on the thread pool; the token can only stop it
                    // from starting, not interrupt it once running.
                    await Task.Run(() => clusteringAndPredictionFaces.Process(context.Message.CatalogDbName), context.CancellationToken);
                }
                else
                {
                    logger.LogDebug($"PreviewPath: {context.Message.PreviewPath}");
                    await Task.Run(() => faceDetector.Process(context.Message, context.Message.CatalogDbName), context.CancellationToken);
                }
                timer.Stop();
                logger.LogDebug(timer.Elapsed.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so none reaches MassTransit and the message
                // counts as handled.
                logger.LogError(ex, "Exception throw on file " + context.Message.PreviewPath);
            }
        }
    }
}
