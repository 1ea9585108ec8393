/*
 * Runs CPPContainer against the service executable in the test output folder, with a fresh
 * Services and cache folder in each test. The tests cover start, sync and async sends, completion
 * events, hardware info, and stopping or killing services. The tests share fixed ports, which is
 * why TestLog.cs turns off parallel runs. Because a service exits by itself after a logout, Gone
 * polls up to 5 seconds for the process to end instead of checking once.
 */
using MovieMaker.LogFactory;
using MovieMaker.Models;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Xunit;

namespace MovieMaker.Communication.Tests
{
    public class ServiceTests
    {
        private static bool Gone(Services in_services, EPort in_ePort)
        {
            return SpinWait.SpinUntil(() => !in_services.Container.ExistServer(in_ePort), 5000);
        }

        [Fact]
        public void StartRunsTheServiceWithItsLogInTheCacheFolder()
        {
            using Services services = new Services();
            Assert.True(services.Container.Start(EPort.Port9090));
            Assert.False(services.Container.IsClosed(EPort.Port9090));
            // The expected log name carries the port, so each port's service writes its own file
            // in the cache folder.
            Assert.True(File.Exists(Path.Combine(services.CachePath, "mlt_osr_cef_9090.log")));

            using Services missing = new Services("no_such_service");
            // With no executable at the path, the test expects Start to return false and log an
            // ERROR.
            Assert.False(missing.Container.Start(EPort.Port9090));
            Assert.Contains(LogType.ERROR, missing.Log.Types);
        }

        [Fact]
        public void SendReturnsTheReplyOrEmptyOnAPortNotStarted()
        {
            using Services services = new Services();
            Assert.True(services.Container.Start(EPort.Port9090));
            CommandModel model = services.Container.BuildCommand(MovieCommand.Property_BatchUpdateCommand, "x");
            // The service answers any other command with the text it received, so the reply equals
            // the sent JSON.
            Assert.Equal(model.ToJson(), services.Container.Send(EPort.Port9090, model));
            // Port9091 was never started; the test expects an empty string, not an exception.
            Assert.Equal(string.Empty, services.Container.Send(EPort.Port9091, model));
        }

        [Fact]
        public void SendAsyncRepliesInOrderAndRaisesCompletion()
        {
            using Services services = new Services();
            Assert.True(services.Container.Start(EPort.Port9090));
            ConcurrentQueue<string> replies = new ConcurrentQueue<string>();
            ConcurrentQueue<EPort> completed = new ConcurrentQueue<EPort>();
            // Removed before any send, so a Port9103 entry would fail the check that all entries
            // are Port9090.
            Action<EPort> removed = port => completed.Enqueue(EPort.Port9103);
            services.Container.RegisterCommandCompleted(port => completed.Enqueue(port));
            services.Container.RegisterCommandCompleted(removed);
            services.Container.RemoveCommandCompleted(removed);

            CommandModel[] models = new CommandModel[3];
            for (int i = 0; i < models.Length; i++)
            {
                models[i] = services.Container.BuildCommand(MovieCommand.Property_BatchUpdateCommand, i);
                // Three sends are queued back to back; the replies are expected in send order.
                services.Container.SendAsync(EPort.Port9090, models[i], replies.Enqueue);
            }
            Assert.True(SpinWait.SpinUntil(() => replies.Count == 3, 5000));
            Assert.Equal(Array.ConvertAll(models, model => model.JsonCommand), replies.ToArray());
            // Completion may come after the last reply, so it is awaited separately.
            Assert.True(SpinWait.SpinUntil(() => !completed.IsEmpty, 5000));
            Assert.All(completed, port => Assert.Equal(EPort.Port9090, port));
            Assert.True(services.Container.IsCommandComplete(EPort.Port9090));

            string empty = null;
            services.Container.SendAsync(EPort.Port9090, new CommandModel(), reply => empty = reply);
            // Checked with no wait: for an empty model, the callback must already have run with an
            // empty string.
            Assert.Equal(string.Empty, empty);

            // A callback that throws leaves the port's queue sending.
            services.Container.SendAsync(EPort.Port9090, models[0], reply => throw new InvalidOperationException());
            // The later synchronous send, with 5000 as its third argument, still gets models[1]'s
            // echo after the throwing callback.
            Assert.Equal(models[1].JsonCommand, services.Container.Send(EPort.Port9090, models[1], 5000));
        }

        [Fact]
        public void LoadHardwareInfoFillsDecodeAccelInfoAndClosesPort9100()
        {
            using Services services = new Services();
            services.Container.LoadHardwareInfo();
            Assert.NotNull(services.Container.DecodeAccelInfo);
            // After LoadHardwareInfo, port 9100 is closed and its service goes on to exit.
            Assert.True(services.Container.IsClosed(EPort.Port9100));
            Assert.True(Gone(services, EPort.Port9100));
        }

        [Fact]
        public void StopAndKillProcessCloseThePortAndEndTheService()
        {
            using Services services = new Services();
            Assert.True(services.Container.Start(EPort.Port9090));
            services.Container.Stop(EPort.Port9090);
            Assert.True(services.Container.IsClosed(EPort.Port9090));
            // Stop closes the port at once, but the process exit has to be polled.
            Assert.True(Gone(services, EPort.Port9090));

            Assert.True(services.Container.Start(EPort.Port9090));
            services.Container.KillProcess(EPort.Port9090);
            Assert.True(services.Container.IsClosed(EPort.Port9090));
            // Checked at once with no polling, unlike after Stop.
            Assert.False(services.Container.ExistServer(EPort.Port9090));
        }

        [Fact]
        public void CloseCppProcessEndsTheServicesInTheApplicationFolder()
        {
            using Services services = new Services();
            Assert.True(services.Container.Start(EPort.Port9090));
            services.Container.CloseCppProcess();
            Assert.True(Gone(services, EPort.Port9090));

            // The connection broke under the client: the send fails and leaves the port closed.
            Assert.Equal(string.Empty, services.Container.Send(EPort.Port9090, services.Container.BuildCommand(MovieCommand.Command_CheckDecodeHwaccelAbility)));
            Assert.True(services.Container.IsClosed(EPort.Port9090));
        }
    }
}
