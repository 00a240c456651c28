/*
 * Runs the detector as a console host. Once the host has started, a background task registers
 * Dapper JSON handlers for double and float arrays. It then starts a RabbitMQ bus with three
 * receive endpoints, for face detection, clustering and person prediction, and keeps the bus
 * running until Enter is pressed. Consumers get their services from a provider built from the
 * shared ServiceCollection. The task then records an exit code and asks the host to stop, and
 * StopAsync copies that code to Environment.ExitCode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Faces.Common;
using Faces.Contracts;
using Faces.Detector;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Faces.Detector;

public class ConsoleHostedService : IHostedService
{
    private readonly ILogger<ConsoleHostedService> _logger;
    private readonly IHostApplicationLifetime _appLifetime;
    /// <summary>
    /// Built from the ServiceCollection that Program registers as a singleton, so consumer
    /// dependencies come from this provider rather than the host's. A singleton such as DLibObjects
    /// is created once within this provider.
    /// </summary>
    private readonly ServiceProvider _serviceProvider;
    /// <summary>
    /// Stays null until the background task finishes; StopAsync maps null to -1.
    /// </summary>
    private int? _exitCode;

    public ConsoleHostedService(
        ILogger<ConsoleHostedService> logger,
        IHostApplicationLifetime appLifetime,
        ServiceCollection serviceCollection)
    {
        _logger = logger;
        _appLifetime = appLifetime;
        _serviceProvider = serviceCollection.BuildServiceProvider();
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Deferring the work to ApplicationStarted and Task.Run lets StartAsync return at once, so
        // the host finishes starting before the bus connects.
        _appLifetime.ApplicationStarted.Register(() =>
        {
            Task.Run(async () =>
            {
                try
                {
                    SqlMapper.AddTypeHandler(typeof(double[]), new JsonTypeHandler());
                    SqlMapper.AddTypeHandler(typeof(float[]), new JsonTypeHandler());
                    var busControl = Bus.Factory.CreateUsingRabbitMq(cfg =>
                    {
                        cfg.ReceiveEndpoint("detect-faces", e =>
                        {
                            // Each message gets a new consumer whose services are resolved per
                            // call, and a limit of 1 processes this endpoint's messages one at a
                            // time.
                            e.Consumer(
                                () => new DetectFacesConsumer(
                                    _serviceProvider.GetService<FaceDetector>(), 
                                    _serviceProvider.GetService<ClusteringAndPredictionFaces>(),
                                    _serviceProvider.GetService<ILogger<DetectFacesConsumer>>()),
                                s => s.UseConcurrentMessageLimit(1));
                        });
                        cfg.ReceiveEndpoint("clustering-faces", e =>
                        {
                            e.Consumer(
                                () => new ClusteringFacesConsumer(
                                    _serviceProvider.GetService<ClusteringAndPredictionFaces>(),
                                    _serviceProvider.GetService<ILogger<ClusteringFacesConsumer>>()),
                                s => s.UseConcurrentMessageLimit(1));
                        });
                        cfg.ReceiveEndpoint("predict-persons", e =>
                        {
                            e.Consumer(
                                () => new PredictPersonConsumer(
                                    _serviceProvider.GetService<FacePrediction>(),
                                    _serviceProvider.GetService<ILogger<PredictPersonConsumer>>()),
                                s => s.UseConcurrentMessageLimit(1));
                        });
                    });

                    // Bounds only the bus start to 10 seconds; the token plays no part once the
                    // bus is running.
                    var source = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                
                    try
                    {
                        await busControl.StartAsync(source.Token);
                        Console.WriteLine("Press enter to exit");
                        // Console.ReadLine also returns when standard input is at its end, so with
                        // no interactive input the bus is stopped as soon as it has started.
                        await Task.Run(() => Console.ReadLine());
                    }
                    finally
                    {
                        // Runs even when starting or waiting throws, so the bus is stopped before
                        // any exit code is set.
                        await busControl.StopAsync();
                    }
                    
                    _exitCode = 0;
                }
                catch(RabbitMqConnectionException exr)
                {
                    // Both failure paths log the exception and set exit code 2003; only a
                    // completed run sets 0.
                    _logger.LogError(exr,"Unhandled exception!");
                    _exitCode = 2003;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unhandled exception!");
                    _exitCode = 2003;
                }
                finally
                {
                    // Stop the application once the work is done
                    _appLifetime.StopApplication();
                }
            });
        });

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Called by the host during shutdown, either after StopApplication from the background
        // task or on a console cancel.
        _logger.LogDebug($"Exiting with return code: {_exitCode}");

        // Exit code may be null if the user cancelled via Ctrl+C/SIGTERM
        Environment.ExitCode = _exitCode.GetValueOrDefault(-1);
        return Task.CompletedTask;
    }
}
