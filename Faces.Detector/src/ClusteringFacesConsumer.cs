/*
 * Handles ClusteringFaces messages by running prediction and clustering for the message's catalog
 * database on a thread-pool thread, then logging the elapsed time at debug level.
 */
using MassTransit;
using Microsoft.Extensions.Logging;
using Faces.Contracts;
using System.Diagnostics;

namespace Faces.Detector;

public class ClusteringFacesConsumer : IConsumer<ClusteringFaces>
{
  private readonly ClusteringAndPredictionFaces clusteringAndPredictionFaces;
  private readonly ILogger<ClusteringFacesConsumer> logger;

  public ClusteringFacesConsumer(
    ClusteringAndPredictionFaces clusteringAndPredictionFaces,
    ILogger<ClusteringFacesConsumer> logger)
  {
    this.clusteringAndPredictionFaces = clusteringAndPredictionFaces ?? throw new ArgumentNullException(nameof (clusteringAndPredictionFaces));
    this.logger = logger ?? throw new ArgumentNullException(nameof (logger));
  }

  public async Task Consume(ConsumeContext<ClusteringFaces> context)
  {
    try
    {
      logger.LogDebug("Clustering from consumer");
      Stopwatch sw = Stopwatch.StartNew();
      // The token only keeps the work from starting if it is already cancelled; once Process is
      // running, it is not interrupted.
      await Task.Run(() => clusteringAndPredictionFaces.Process(context.Message.CatalogDbName), context.CancellationToken);
      sw.Stop();
      logger.LogDebug(sw.Elapsed.ToString());
    }
    catch (Exception ex)
    {
      // Every exception is logged and swallowed here, so none reaches MassTransit and the message
      // counts as consumed.
      logger.LogError(ex, "Exception throw on clustering faces");
    }
  }
}
