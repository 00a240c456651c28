/*
 * Handles PredictPerson messages from the predict-persons endpoint by running
 * FacePrediction.Process for the message's catalog and person on the thread pool, and logs the
 * elapsed time at Debug level.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Faces.Contracts;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Faces.Detector;

internal class PredictPersonConsumer : IConsumer<PredictPerson>
{
    private readonly FacePrediction facePrediction;
    private readonly ILogger<PredictPersonConsumer> logger;

    public PredictPersonConsumer(FacePrediction facePrediction, ILogger<PredictPersonConsumer> logger)
    {
        this.facePrediction = facePrediction;
        this.logger = logger;
    }

    public async Task Consume(ConsumeContext<PredictPerson> context)
    {
        try
        {
            var sw = Stopwatch.StartNew();
            this.logger.LogDebug($"PersonId: {context.Message.PersonId}");
            // The cancellation token only keeps the work from starting; once Process runs, it
            // completes regardless.
            await Task.Run(() => facePrediction.Process(context.Message.CatalogDbName, context.Message.PersonId), context.CancellationToken);
            sw.Stop();
            this.logger.LogDebug($"{sw.Elapsed}");
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so the message counts as consumed rather than
            // faulted.
            this.logger.LogError(ex, $"Exception throw on {context.Message.PersonId}");
        }
    }
}
