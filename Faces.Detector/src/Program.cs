/*
 * Parses command-line options, records an optional thumbnail folder for the chosen catalog, then
 * runs a console host whose only hosted service is ConsoleHostedService. ConfigureServices fills
 * the same ServiceCollection from which ConsoleHostedService later builds its own provider.
 */
using System.Threading.Tasks;
using CommandLine;
using Faces.Common;
using Faces.Detector;

using MassTransit;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Faces.Detector;

internal class Program
{
    private static Task Main(string[] args)
    {
        // --help or an unknown option prints the parser's text and ends here.
        if (Parser.Default.ParseArguments<Options>(args) is not Parsed<Options> parsed)
            return Task.CompletedTask;
        // The given thumbnail folder stands for the catalog's configured one.
        if (!string.IsNullOrEmpty(parsed.Value.ThumbPath))
            DesignTimeDbContextFactory.ThumbPaths[parsed.Value.CatalogName] = Path.Combine(parsed.Value.ThumbPath, "Faces");
        // RunConsoleAsync keeps the process alive until the host is stopped, either by
        // ConsoleHostedService or by Ctrl+C or SIGTERM.
        return new HostBuilder()
            .ConfigureServices(
                (hostContext, s) =>
                {
                    // The cast requires the host's collection to be a concrete ServiceCollection,
                    // and registering that collection as a singleton lets ConsoleHostedService
                    // take it in its constructor.
                    var services = (ServiceCollection)s;
                   
                    ConfigureServices(services);
                    services.AddHostedService<ConsoleHostedService>();
                    services.AddSingleton(services);
                })
            .RunConsoleAsync();
    }
    internal static void ConfigureServices(ServiceCollection services)
    {
        // DLibObjects is shared within a provider, while the processing classes and repositories
        // are transient, so each resolve gets a fresh instance.
        services.AddSingleton<DLibObjects>();
        services.AddTransient<FaceDetector>();
        services.AddTransient<FaceClustering>();
        services.AddTransient<FacePrediction>();
        services.AddTransient<ClusteringAndPredictionFaces>();

        services.AddTransient<IFaceDetectorRepository, DbFaceDetectorRepository>();
        services.AddTransient<IFaceClusteringRepository, DbFaceClusteringRepository>();
        services.AddTransient<IFacePredictionRepository, DbFacePredictionRepository>();
        
        services.AddConfiguration();
        services.AddSerilog();

        services.AddSingleton<IDesignTimeDbContextFactory<AppDbContext>, DesignTimeDbContextFactory>();
    }
}
