/*
 * Owns one MovieMakerClient and one MessageQueue for every EPort value and routes the IPCContainer
 * calls to them. The constructor fills the client dictionary first and then builds the queues from
 * its keys, handing each queue the same completed-handler list, so handlers registered later reach
 * every queue. Sending goes through SendAsync, which serializes and enqueues the command; Send
 * blocks on that callback. LoadHardwareInfo uses port 9100 once to read decode acceleration
 * support.
 */
using MovieMaker.IPC;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using MovieMaker.Models.Model;
using MovieMaker.Communication.ITF;

namespace MovieMaker.Communication.Impl
{
    public class CPPContainer : IPCContainer, IDisposable
    {
        /// <summary>
        /// 渲染服务器客户端集合
        /// </summary>
        private Dictionary<EPort, MovieMakerClient> m_dicMovieMakerClient;

        public HwaccelAbility DecodeAccelInfo
        {
            get
            {
                return m_stDecodeAccelInfo;
            }
        }

        /// <summary>
        /// Keeps its default until LoadHardwareInfo gets a non-empty reply.
        /// </summary>
        private HwaccelAbility m_stDecodeAccelInfo;

        /// <summary>
        /// 缓存路径
        /// </summary>
        private string m_strCachePath;

        private ILog m_logger;

        /// <summary>
        /// This list object is shared by reference with every MessageQueue, which iterates it from
        /// a thread-pool task when a queue drains.
        /// </summary>
        private List<Action<EPort>> m_lstCommandCompleted = new List<Action<EPort>>();

        private StartConfig m_stStartConfig;

        public CPPContainer(ILog in_logger, string in_strCachePath,string in_strIsDeBug, string in_strAppPath, string in_strRptFullPath)
        {
            m_logger = in_logger;
            this.m_strCachePath = in_strCachePath;
            m_stStartConfig = new StartConfig();
            m_stStartConfig.IsDeBug = in_strIsDeBug;
            m_stStartConfig.AppPath = in_strAppPath;
            m_stStartConfig.RptFullPath = in_strRptFullPath;
            m_dicMovieMakerClient = new Dictionary<EPort, MovieMakerClient>();
            // Order matters: InitQueue iterates m_dicMovieMakerClient, so it must run after Init
            // or no queues would exist.
            Init();
            InitQueue();
        }

        private void InitQueue()
        {
            _MessageDictionary = new ConcurrentDictionary<EPort, MessageQueue>();
            foreach(var port in m_dicMovieMakerClient.Keys)
            {
                _MessageDictionary.TryAdd(port, new MessageQueue(m_logger, m_lstCommandCompleted, m_dicMovieMakerClient[port],port));
            }
        }

        private ConcurrentDictionary<EPort, MessageQueue> _MessageDictionary;

        public bool IsCommandComplete(EPort in_ePort)
        {
            MessageQueue messageQueue;
            if(_MessageDictionary.TryGetValue(in_ePort, out messageQueue) && null != messageQueue)
            {
                // Run dequeues a command before sending it, so this is already true while the last
                // command is still being sent. An unknown port gives false.
                return messageQueue.Count == 0;
            }
            return false;
        }

        public bool IsClosed(EPort in_ePort)
        {
            MovieMakerClient movieMakerClient = GetMovieMakerClient(in_ePort);
            // An unknown port counts as closed.
            if (null == movieMakerClient || movieMakerClient.IsClosed)
                return true;
            else
                return false;
        }

        public bool Start(EPort in_ePort)
        {
            MovieMakerClient movieMakerClient = GetMovieMakerClient(in_ePort);
            // An unknown port returns false; otherwise the client connects and starts the server's
            // log service.
            if (null != movieMakerClient)
                return movieMakerClient.Start();
            return false;
        }

        public void Stop(EPort in_ePort)
        {
            MovieMakerClient movieMakerClient = GetMovieMakerClient(in_ePort);
            if(null != movieMakerClient)
            {
                movieMakerClient.Stop();
            }
        }

        public void KillProcess(EPort in_ePort)
        {
            MovieMakerClient movieMakerClient = GetMovieMakerClient(in_ePort);
            if (null != movieMakerClient)
            {
                movieMakerClient.KillProcess();
            }
        }

        /// <summary>
        /// 关闭渲染服务器
        /// </summary>
        public void StopAll()
        {
            // The lock is static, so this also excludes client lookups of every other CPPContainer
            // instance. Each client is sent a logout command in dictionary order.
            lock(m_lockObject)
            {
                foreach (KeyValuePair<EPort, MovieMakerClient> item in m_dicMovieMakerClient)
                {
                    item.Value.Stop();
                }
            }
        }

        /// <summary>
        /// 获取获取渲染服务器客户端
        /// </summary>
        /// <param name="in_ePort"></param>
        /// <returns></returns>
        private MovieMakerClient GetMovieMakerClient(EPort in_ePort)
        {
            MovieMakerClient client = null;
            lock (m_lockObject)
            {
                m_dicMovieMakerClient.TryGetValue(in_ePort, out client);
            }
            return client;
        }

        /// <summary>
        /// 重置渲染实例
        /// </summary>
        private void Init()
        {
            // One client per enum value; the number passed must match the EPort name because
            // MovieMakerClient connects to that port.
            m_dicMovieMakerClient[EPort.Port9090] = new MovieMakerClient(m_logger, m_strCachePath ,9090, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9099] = new MovieMakerClient(m_logger, m_strCachePath ,9099, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9091] = new MovieMakerClient(m_logger, m_strCachePath, 9091, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9100] = new MovieMakerClient(m_logger, m_strCachePath, 9100, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9101] = new MovieMakerClient(m_logger, m_strCachePath, 9101, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9102] = new MovieMakerClient(m_logger, m_strCachePath, 9102, m_stStartConfig);

            m_dicMovieMakerClient[EPort.Port9103] = new MovieMakerClient(m_logger, m_strCachePath, 9103, m_stStartConfig);
        }

        public string Send(EPort in_ePort,CommandModel in_stCmd, int timeOut = 60 * 1000)
        {
            string result = string.Empty;
            // Signalled by the callback that MessageQueue runs after the send finishes.
            using (var resetEvent = new ManualResetEventSlim(false))
            {
                this.SendAsync(in_ePort, in_stCmd, msg =>
                {
                    result = msg;
                    resetEvent.Set();
                });
                // Example: timeOut 0 gives a 60000 ms wait. On timeout the wait simply ends and
                // result stays empty.
                resetEvent.Wait(timeOut <= 0 ? 60 * 1000:timeOut);
            }
            return result;
        }

        public void SendAsync(EPort in_ePort, CommandModel in_stCmd, Action<string> in_funCallbak = null)
        {
            // With no actions nothing is queued; the callback gets an empty string at once, so
            // Send returns without waiting.
            if (in_stCmd.JsonContentList.Count == 0)
            {
                if (null != in_funCallbak)
                {
                    in_funCallbak(string.Empty);
                }
                return;
            }

            // Serializing here fixes the JSON at enqueue time; actions added to the model later
            // are not sent.
            in_stCmd.CreateJson();
            MessageQueue messageQueue;
            if(_MessageDictionary.TryGetValue(in_ePort, out messageQueue) && null != messageQueue)
            {
                messageQueue.Enqueue(in_stCmd, in_funCallbak);
                return;
            }
            // A port without a queue, for example after Dispose cleared them, is answered with an
            // empty string.
            if (null != in_funCallbak)
            {
                in_funCallbak(string.Empty);
            }
        }

        public CommandModel BuildCommand(MovieCommand cmd, object content = null, bool in_isPlayControl = false)
        {
            return CommandBuilder.BuildCommand(cmd, content, in_isPlayControl);
        }

        public CommandModel BuildMultActionCommand(List<IAction> cmd_Content,bool in_isPlayControl = false)
        {
            return CommandBuilder.BuildMultActionCommand(cmd_Content, in_isPlayControl);
        }

        public bool ExistServer(EPort in_ePort)
        {
            MovieMakerClient movieMakerClient = GetMovieMakerClient(in_ePort);
            if (null != movieMakerClient)
            {
                return movieMakerClient.ExistServer();
            }
            return false;
        }

        public void LoadHardwareInfo()
        {
            try
            {
                // The check command is sent only if the connection to 9100 succeeds; the reply is
                // parsed as JSON into HwaccelAbility.
                if (Start(EPort.Port9100))
                {
                    CommandModel cmdModel = BuildCommand(MovieCommand.Command_CheckDecodeHwaccelAbility);
                    string loadResult = Send(EPort.Port9100, cmdModel);
                    if (!string.IsNullOrEmpty(loadResult))
                    {
                        m_stDecodeAccelInfo = loadResult.FromJSON<HwaccelAbility>();
                    }
                    m_logger.Log(LogType.INFO, "Check System HwaccelAbility Complete,get decodeaccelinfo "
                        + (string.IsNullOrEmpty(loadResult) ? "fail" : "success"));
                }
                // Runs whether Start succeeded or not, so port 9100 is released after the check.
                Stop(EPort.Port9100);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.FATAL, "check system hardware exception.", ex);
                // After an exception the process is killed instead of going through the logout of
                // Stop.
                KillProcess(EPort.Port9100);
            }
        }

        public void Dispose()
        {
            // Disposing a queue cancels its loop; commands still queued are neither sent nor
            // called back. Clients are not stopped here.
            foreach(EPort ePort in _MessageDictionary.Keys)
            {
                _MessageDictionary[ePort].Dispose();
            }
            _MessageDictionary.Clear();
            // This also empties the list held by the queues, since it is the same object.
            m_lstCommandCompleted.Clear();
        }

        /// <summary>
        /// 注册命令执行完成委托
        /// </summary>
        public void RegisterCommandCompleted(Action<EPort> action)
        {
            // Duplicates are skipped by delegate equality, so a handler registered twice is called
            // once.
            if(!m_lstCommandCompleted.Contains(action))
            {
                m_lstCommandCompleted.Add(action);
            }
        }

        public void RemoveCommandCompleted(Action<EPort> action)
        {
            if(m_lstCommandCompleted.Contains(action))
            {
                m_lstCommandCompleted.Remove(action);
            }
        }

        public void CloseCppProcess()
        {

            CloseProcess("mlt_osr_cef");
        }


        /// <summary>
        /// Static: one lock shared by all instances.
        /// </summary>
        private static Object m_lockObject = new Object();

        private void CloseProcess(string name)
        {
            // Only processes whose executable lies in the entry assembly's directory are killed;
            // same-named processes elsewhere keep running. Errors for a single process, such as
            // denied access to MainModule, are ignored and the loop goes on.
            string modulePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Process[] allProcess = Process.GetProcessesByName(name);
            foreach (Process p in allProcess)
            {
                try
                {
                    if (Path.GetDirectoryName(p.MainModule.FileName) == modulePath)
                    {
                        p.Kill();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
