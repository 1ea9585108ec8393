/*
 * Sends the commands for one port one at a time on a dedicated long-running task. Enqueue adds a
 * command with its callback and wakes the loop through a semaphore; Run dequeues, sends through
 * the port's MovieMakerClient, runs the callback with the reply and, once the queue is empty after
 * at least one send, notifies the completed handlers. Stop cancels the loop.
 */
using MovieMaker.LogFactory.ITF;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.Communication.Impl
{
    internal class MessageQueue:IDisposable
    {
        private ILog _Logger;

        private EPort m_ePort;

        private ConcurrentQueue<MessageEntity> _MessageQueue;

        private MovieMakerClient _MovieMakerClient;

        private readonly CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// Used only as a wake-up: Enqueue releases it and Run waits on it for at most 10 ms.
        /// </summary>
        private SemaphoreSlim _SemaphoreSlim;

        /// <summary>
        /// Same list instance that CPPContainer.RegisterCommandCompleted edits.
        /// </summary>
        private List<Action<EPort>> m_lstCommandCompleted;

        private bool _IsWaiting;

        /// <summary>
        /// Set after each sent command and cleared when handlers are notified, so one notification
        /// follows each run of commands until the queue empties.
        /// </summary>
        private bool _IsComplete;

        internal int Count { get { return _MessageQueue.Count; } }

        public MessageQueue(ILog logger, List<Action<EPort>> in_lstCommandCompleted, MovieMakerClient movieMakerClient,EPort in_ePort)
        {
            this._Logger = logger;
            m_lstCommandCompleted = in_lstCommandCompleted;
            this._MovieMakerClient = movieMakerClient;
            this.m_ePort = in_ePort;
            this._MessageQueue = new ConcurrentQueue<MessageEntity>();
            // Initial count 0 and maximum 1; a Release at count 1 would throw
            // SemaphoreFullException, hence the CurrentCount check in Enqueue.
            this._SemaphoreSlim = new SemaphoreSlim(0, 1);
            _CancellationTokenSource = new CancellationTokenSource();
            // LongRunning asks the scheduler for a dedicated thread, since Run loops until
            // cancelled.
            Task.Factory.StartNew(Run,TaskCreationOptions.LongRunning);
        }

        private void NotifyCommandCompleted()
        {
            try
            {
                // One try wraps the whole loop, so an exception from a handler is swallowed and
                // the handlers after it are not called for this notification.
                foreach(var action in m_lstCommandCompleted)
                {
                    action.Invoke(m_ePort);
                }
            }
            catch
            {

            }
        }

        private static Object LockObj = new object();

        private void Run()
        {
            while(!_CancellationTokenSource.IsCancellationRequested)
            {
                // One command is handled per pass; the empty check below then decides whether to
                // notify and wait.
                if(!_MessageQueue.IsEmpty)
                {
                    MessageEntity message = Dequeue();
                    if(null != message)
                    {
                        string result = Send(message.Cmd);
                        if(null != message.FunCallbak)
                        {
                            try
                            {
                                // Callback exceptions are logged so the loop keeps running.
                                message.FunCallbak(result);
                            }
                            catch (Exception ex)
                            {
                                _Logger.Log(LogFactory.LogType.ERROR, ex.Message, ex);
                            }
                        }
                        _IsComplete = true;
                    }
                }
                if(_MessageQueue.IsEmpty)
                {
                    if (_IsComplete)
                    {
                        // Runs on the thread pool so handlers do not delay the next command.
                        // Example: three commands enqueued together give three sends and one
                        // notification.
                        Task.Run(NotifyCommandCompleted);
                        _IsComplete = false;
                    }
                    // The timed wait bounds the delay when no release arrives; a release from
                    // Enqueue ends it early.
                    _SemaphoreSlim.Wait(TimeSpan.FromMilliseconds(10));
                }
            }
        }

        private void BeginInvokeCallbak(IAsyncResult ia)
        {
            var action = ia.AsyncState as Action<string>;
            action.EndInvoke(ia);
        }

        internal string Send(CommandModel commandModel)
        {
            string result = string.Empty;
            // The JSON is built here only when SendAsync has not already built it.
            if(string.IsNullOrEmpty(commandModel.JsonCommand))
            {
                commandModel.CreateJson();
            }
            string cmd = commandModel.JsonCommand;
            if (string.IsNullOrEmpty(cmd))
            {
                return result;
            }
            if(commandModel.RecodeCommand)
            {
                _Logger.Log(LogFactory.LogType.INFO, "Dequeue CPP Command From MessageQueue  Id:" + commandModel.Id + ":" + cmd);
            }
            Stopwatch watch = Stopwatch.StartNew();
            // Stays -1 in the log lines when no client is set.
            int port = -1;
            try
            {
                if (null != _MovieMakerClient)
                {
                    port = _MovieMakerClient.Port;
                    if (!_MovieMakerClient.IsClosed)
                    {
                        // Play-control commands use send type 2, others the default type 1. A
                        // closed client is skipped and the reply stays empty.
                        result = commandModel.IsPlayControl ? _MovieMakerClient.SendCommand(cmd, 2) : _MovieMakerClient.SendCommand(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed send is logged and the reply stays empty, so the callback still runs,
                // with an empty string.
                _Logger.Log(LogFactory.LogType.ERROR, string.Format("Send command to port {0} Error.  Id:{1} : {2},result:{3}", port,commandModel.Id, cmd, result), ex);
            }
            watch.Stop();
            if(commandModel.RecodeCommand)
            {
                _Logger.Log(LogFactory.LogType.INFO, string.Format("Send command to port {0},Id:{1},result:{2},use time:{3}ms", port, commandModel.Id, result, watch.ElapsedMilliseconds));
            }
           return result;
        }

        public void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            // The loop checks the token at the top of each pass, so it ends after the current
            // command and at most one 10 ms wait; commands still queued are dropped without
            // callbacks.
            _CancellationTokenSource.Cancel();
        }

        public void Enqueue(CommandModel commandModel, Action<string> funCallbak)
        {
            _MessageQueue.Enqueue(new MessageEntity(commandModel, funCallbak));
            try
            {
                if(commandModel.RecodeCommand)
                {
                    _Logger.Log(LogFactory.LogType.INFO, "Enqueue CPP Command In MessageQueue  Id:" + commandModel.Id);
                }
                if (_SemaphoreSlim.CurrentCount == 0)
                {
                    _SemaphoreSlim.Release();
                }
            }
            catch (Exception ex)
            {
                _Logger.Log(LogFactory.LogType.ERROR, ex.Message, ex);
            }
        }

        private MessageEntity Dequeue()
        {
            MessageEntity message;
            if (_MessageQueue.TryDequeue(out message))
            {
                return message;
            }

            return null;
        }
    }
}
