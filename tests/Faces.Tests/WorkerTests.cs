/*
 * Runs the detector worker as a separate dotnet process against a fresh TestDatabase and a
 * temporary thumbnail folder, then sends it two DetectFaces messages over RabbitMQ and polls the
 * faces table for the result. Finally it ends the worker through standard input and checks the
 * exit code.
 */
using System.Diagnostics;
using Dapper;
using Faces.Contracts;
using MassTransit;
using Xunit;

namespace Faces.Tests;

public class WorkerTests
{
    [Fact]
    public async Task WorkerStoresFacesOfQueuedPreviewAndEndsOnEnter()
    {
        using var database = new TestDatabase();
        var thumbs = Directory.CreateTempSubdirectory().FullName;
        var preview = Path.Combine(thumbs, "face.jpg");
        File.Copy(Path.Combine("data", "face.jpg"), preview);
        // Completed by the output handler on the worker's ready line, so messages are only sent
        // once it has printed that.
        var started = new TaskCompletionSource();
        using var worker = new Process
        {
            StartInfo = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { "Faces.Detector.dll", "--catalog", database.Name, "--thumb", thumbs },
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            }
        };
        worker.OutputDataReceived += (_, e) =>
        {
            if (e.Data == "Press enter to exit")
                started.TrySetResult();
        };
        worker.Start();
        // The output handler fires only after this call; without it the ready line never arrives
        // and the wait below times out.
        worker.BeginOutputReadLine();
        try
        {
            await started.Task.WaitAsync(TimeSpan.FromSeconds(60));
            var bus = Bus.Factory.CreateUsingRabbitMq();
            await bus.StartAsync();
            var endpoint = await bus.GetSendEndpoint(new Uri("queue:detect-faces"));
            // A message that fails is logged, and the next one is still done.
            await endpoint.Send(new DetectFaces { CatalogDbName = database.Name, MediaItemId = 6, PreviewPath = "" });
            await endpoint.Send(new DetectFaces { CatalogDbName = database.Name, MediaItemId = 7, PreviewPath = preview });
            await bus.StopAsync();

            using var connection = database.Connect();
            var faces = 0;
            // Up to 120 polls of 500 ms, about 60 seconds, stopping at the first face row found
            // for item 7.
            for (var i = 0; i < 120 && faces == 0; i++)
            {
                await Task.Delay(500);
                faces = connection.QuerySingle<int>(@"select count(*) from faces where ""MediaItemId"" = 7");
            }
            Assert.Equal(1, faces);

            // An empty line stands for the enter key that the ready line asks for.
            worker.StandardInput.WriteLine();
            await worker.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal(0, worker.ExitCode);
        }
        finally
        {
            // Reached when an assert or timeout failed first, so the worker does not outlive the
            // test.
            if (!worker.HasExited)
                worker.Kill();
        }
    }
}
