// Stand-in for the catalog server that queues the worker's jobs: sends one message through
// MassTransit to the worker's queue over RabbitMQ on localhost and ends.
using Faces.Contracts;
using MassTransit;

namespace Faces.CatalogServer;

internal class Program
{
    private const string Usage =
        "usage: detect <catalogDb> <mediaItemId> <previewPath> [--orientation N] [--file-path P] [--do-not-resize] [--need-clustering]\n" +
        "       cluster <catalogDb>\n" +
        "       predict <catalogDb> [personId]";

    private static async Task<int> Main(string[] args)
    {
        var (queue, message) = args.FirstOrDefault() switch
        {
            "detect" when args.Length >= 4 => ("detect-faces", Detect(args)),
            "cluster" when args.Length == 2 => ("clustering-faces", new ClusteringFaces { CatalogDbName = args[1] }),
            "predict" when args.Length is 2 or 3 => ("predict-persons",
                (object)new PredictPerson { CatalogDbName = args[1], PersonId = args.Length == 3 ? Guid.Parse(args[2]) : Guid.Empty }),
            _ => (null, null)
        };
        if (queue == null)
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }

        var bus = Bus.Factory.CreateUsingRabbitMq();
        await bus.StartAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        try
        {
            var endpoint = await bus.GetSendEndpoint(new Uri("queue:" + queue));
            await endpoint.Send(message, message.GetType());
            Console.WriteLine($"Sent {message.GetType().Name} to {queue}");
        }
        finally
        {
            await bus.StopAsync();
        }
        return 0;
    }

    private static DetectFaces Detect(string[] args)
    {
        var message = new DetectFaces { CatalogDbName = args[1], MediaItemId = long.Parse(args[2]), PreviewPath = args[3] };
        for (var i = 4; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--orientation": message.Orientation = int.Parse(args[++i]); break;
                case "--file-path": message.FilePath = args[++i]; break;
                case "--do-not-resize": message.DoNotResize = true; break;
                case "--need-clustering": message.NeedClustering = true; break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        return message;
    }
}
