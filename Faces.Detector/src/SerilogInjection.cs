/*
 * Configures the global Serilog logger for console output and routes Microsoft.Extensions.Logging
 * through it, so every ILogger<T> resolved from the collection writes through Serilog.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;

namespace Faces.Detector;

public static class SerilogInjection
{
    public static void AddSerilog(this ServiceCollection serviceCollection)
    {
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Faces", LogEventLevel.Information)
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Information)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", LogEventLevel.Information)
            
            .Enrich.FromLogContext()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        serviceCollection.AddLogging(builder =>
        {
            builder.AddSerilog(Log.Logger, dispose: true);
        });
    }
}
