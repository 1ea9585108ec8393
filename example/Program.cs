/*
 * Runs the library end to end against one rendering service. It builds a CPPContainer with a
 * console logger, a cache folder under the temp path and the service executable beside the
 * program. It then starts port 9090, sends one command, sends a two-entry batch asynchronously,
 * loads hardware info, stops the port and shuts everything down. One ManualResetEventSlim is
 * shared by the completion callback and Main: the callback sets it, and Main waits on it and
 * resets it between sends.
 */
using MovieMaker.Communication;
using MovieMaker.Communication.Impl;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System;
using System.IO;
using System.Threading;

/// <summary>
/// Writes the library's errors to the console; its INFO lines are left out.
/// </summary>
class ConsoleLog : ILog
{
    public void Log(LogType in_type, string in_message)
    {
        // Passes a null exception, so both overloads go through the same filter.
        Log(in_type, in_message, null);
    }

    public void Log(LogType in_type, string in_message, Exception in_exception)
    {
        // Only ERROR and FATAL reach the console.
        if (in_type != LogType.INFO)
        {
            Console.WriteLine("[{0}] {1} {2}", in_type, in_message, in_exception?.Message);
        }
    }
}

static class Program
{
    static void Main()
    {
        string cachePath = Path.Combine(Path.GetTempPath(), "moviemaker-example-cache");
        string appPath = Path.Combine(AppContext.BaseDirectory, "mlt_osr_cef");
        CPPContainer container = new CPPContainer(new ConsoleLog(), cachePath, "false", appPath, "");

        Console.WriteLine("Start Port9090: " + container.Start(EPort.Port9090));

        using ManualResetEventSlim completed = new ManualResetEventSlim(false);
        // This may run on another thread; Set releases Main's pending Wait.
        Action<EPort> onCompleted = port =>
        {
            Console.WriteLine("Commands completed on " + port);
            completed.Set();
        };
        container.RegisterCommandCompleted(onCompleted);

        CommandModel single = container.BuildCommand(MovieCommand.Property_BatchUpdateCommand, new { Name = "Title", Value = "Hello" });
        Console.WriteLine("Send reply: " + container.Send(EPort.Port9090, single));
        // The Wait result is ignored, so after 10 seconds Main goes on even without a completion.
        completed.Wait(10000);
        // Without Reset, the Wait on the batch would return at once because of the earlier Set.
        completed.Reset();

        // As the tests show, a batch without IsTimeControl goes out as one
        // Property_BatchUpdateCommand whose Content is an array of both anonymous objects.
        CommandModel batch = new CommandModel();
        batch.Add(MovieCommand.Property_BatchUpdateCommand, new { Name = "Width", Value = 1920 });
        batch.Add(MovieCommand.Property_BatchUpdateCommand, new { Name = "Height", Value = 1080 });
        container.SendAsync(EPort.Port9090, batch, reply => Console.WriteLine("SendAsync reply: " + reply));
        completed.Wait(10000);
        Console.WriteLine("IsCommandComplete: " + container.IsCommandComplete(EPort.Port9090));
        // Removing the handler keeps it from calling Set on the event after the event is disposed
        // at the end of Main.
        container.RemoveCommandCompleted(onCompleted);

        container.LoadHardwareInfo();
        Console.WriteLine("DecodeAccelInfo filled: " + (container.DecodeAccelInfo != null));

        container.Stop(EPort.Port9090);
        // The service exits on its own once it has read the logout.
        SpinWait.SpinUntil(() => !container.ExistServer(EPort.Port9090), 5000);
        Console.WriteLine("Stop Port9090: IsClosed " + container.IsClosed(EPort.Port9090) + ", ExistServer " + container.ExistServer(EPort.Port9090));

        container.StopAll();
        container.CloseCppProcess();
        container.Dispose();
        Console.WriteLine("Stopped all services and disposed the container.");
    }
}
