using MovieMaker.Communication;
using MovieMaker.Communication.Impl;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MovieMaker.Communication.Tests
{
    /// <summary>
    /// Keeps the library's log lines so that a test can look for an error.
    /// </summary>
    public class TestLog : ILog
    {
        public readonly ConcurrentQueue<LogType> Types = new ConcurrentQueue<LogType>();

        public void Log(LogType in_type, string in_message)
        {
            Types.Enqueue(in_type);
        }

        public void Log(LogType in_type, string in_message, Exception in_exception)
        {
            Types.Enqueue(in_type);
        }
    }

    /// <summary>
    /// A container whose services are the stand-in renderer in the tests' output folder; Dispose
    /// kills every service it started and removes its cache folder.
    /// </summary>
    public sealed class Services : IDisposable
    {
        public readonly TestLog Log = new TestLog();

        public readonly string CachePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public readonly CPPContainer Container;

        public Services(string in_strAppName = "mlt_osr_cef")
        {
            Container = new CPPContainer(Log, CachePath, "false", Path.Combine(AppContext.BaseDirectory, in_strAppName), "");
        }

        public void Dispose()
        {
            foreach (EPort port in Enum.GetValues<EPort>())
            {
                Container.KillProcess(port);
            }
            Container.Dispose();
            if (Directory.Exists(CachePath))
            {
                Directory.Delete(CachePath, true);
            }
        }
    }
}
