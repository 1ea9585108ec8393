using MovieMaker.IPC;
using MovieMaker.IPC.Impl;
using MovieMaker.IPC.ITF;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.Communication
{
    public class MovieMakerClient
    {

        protected IMovieMakerClient m_client;

        private string m_strCachePath;

        protected ILog m_logger;

        private int m_port;
        public int Port { get { return m_port; } }

        /// <summary>
        /// Count 1, maximum 1: it lets only one SendCommand call talk to the server at a time,
        /// across all threads using this client.
        /// </summary>
        private Semaphore m_semaphore;
        private StartConfig m_stStartConfig;


        public MovieMakerClient(ILog in_logger,string in_strCachePath,int in_iPort, StartConfig in_stStartConfig)
        {
            this.m_logger = in_logger;
            this.m_strCachePath = in_strCachePath;
            this.m_port = in_iPort;
            this.m_stStartConfig = in_stStartConfig;
            // Each MovieMakerClient builds its own IPC client with the shared start settings.
            this.m_client = new MovieMakerClientImpl(m_logger, m_stStartConfig);
            this.m_semaphore = new Semaphore(1,1);
        }

        /// <summary>
        /// 判断渲染服务器是否存在
        /// </summary>
        /// <returns></returns>
        public bool ExistServer()
        {
            return m_client.ExistServer();
        }

        
        public bool IsClosed { get { return m_client.IsClosed; } }

        /// <summary>
        /// 停止app累连接
        /// </summary>
        public void Stop()
        {
            // Built through CommandBuilder, so batching is off and the logout action is serialized
            // on its own.
            string command = CommandBuilder.BuildCommand(MovieCommand.Command_LogOut).ToJson();
            m_client.Close(command);
        }

        public void KillProcess()
        {
            m_client.KillProcess();
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="command">命令</param>
        /// <param name="comdType">发送类型1：发送UI数据 ,其他值：发送播放相关数据</param>
        /// <returns></returns>
        public string SendCommand(string command, short comdType = 1)
        {
            // Blocks until any other send on this client returns; the finally releases even if the
            // send throws.
            m_semaphore.WaitOne();
            try
            {
                return m_client.SendCommand(command, comdType);
            }
            finally
            {
                m_semaphore.Release();
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="command">命令</param>
        /// <param name="comdType">发送类型1：发送UI数据 ,其他值：发送播放相关数据</param>
        /// <returns></returns>
        public Task<string> SendCommandAsync(string command, short comdType = 1)
        {
            // Runs on the thread pool but still passes the same semaphore, so async sends wait
            // behind sync ones.
            return Task.Run((() =>
            {
                return SendCommand(command, comdType);
            }));
        }

        /// <summary>
        /// 连接渲染服务器
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Connects on the loopback address only; the elapsed time is logged whether or not it
            // succeeded.
            bool startResult = m_client.OpenNew("127.0.0.1",m_port);//连接渲染服务
            sw.Stop();
            m_logger.Log(LogType.INFO, string.Format("{0} service run {1} usedTime : {2} ", m_port, startResult ? "success" : "fail", sw.ElapsedMilliseconds));
            if (startResult == true)
            {
                LOGDirectoryContent jsonContent = new LOGDirectoryContent();
                jsonContent.LogPath = m_strCachePath;
                // Tells the server where to write its logs, using the cache path given to the
                // constructor.
                string json = CommandBuilder.BuildCommand(MovieCommand.Command_StartMovieMakerLogService, jsonContent).ToJson();
                string result = SendCommand(json);
                if (!string.IsNullOrEmpty(result))
                {
                    // The parsed value is not kept; a non-empty reply other than true or false
                    // makes bool.Parse throw out of Start.
                    bool.Parse(result.ToLower());
                }
            }
            // Reports only the connection result, not the log-service reply.
            return startResult;
        }
    }
}
