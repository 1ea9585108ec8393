/*
 * Owns one rendering service process and one TCP connection to it. OpenNew starts the executable
 * only if no live process exists, then connects and retries while the service comes up.
 * SendCommand writes a request frame and blocks until the full reply arrives. Any failure there
 * drops the connection, so IsClosed turns true while the process may still run. Close sends a
 * frame without reading a reply, and KillProcess drops the connection and ends the process.
 */
using MovieMaker.IPC.ITF;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MovieMaker.IPC.Impl
{
    /// <summary>
    /// Starts the rendering service for one port and talks to it over TCP in frames. A request is
    /// its type (Int16), its length (Int32) and its UTF-8 text; a reply is its length (Int32) and
    /// its UTF-8 text. Numbers are little-endian.
    /// </summary>
    public class MovieMakerClientImpl : IMovieMakerClient
    {
        /// <summary>
        /// How long OpenNew keeps trying to connect while the service comes up.
        /// </summary>
        private const int ConnectTimeout = 5000;

        private ILog m_logger;

        private StartConfig m_stStartConfig;

        private Process m_process;

        private TcpClient m_tcpClient;

        private NetworkStream m_stream;

        public MovieMakerClientImpl(ILog in_logger, StartConfig in_stStartConfig)
        {
            m_logger = in_logger;
            m_stStartConfig = in_stStartConfig;
        }

        /// <summary>
        /// Tracks only the connection; ExistServer reports the process separately.
        /// </summary>
        public bool IsClosed { get { return m_tcpClient == null; } }

        public bool ExistServer()
        {
            return m_process != null && !m_process.HasExited;
        }

        public bool OpenNew(string ip, int port)
        {
            // Drops any earlier connection first, so reopening does not leave the old socket open.
            Disconnect();
            try
            {
                // A running process is reused; a new one starts only when none exists or the old
                // one has exited.
                if (!ExistServer())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(m_stStartConfig.AppPath);
                    // The port, IsDeBug and RptFullPath always go out as three arguments; a null
                    // becomes an empty string so each keeps its position.
                    startInfo.ArgumentList.Add(port.ToString());
                    startInfo.ArgumentList.Add(m_stStartConfig.IsDeBug ?? string.Empty);
                    startInfo.ArgumentList.Add(m_stStartConfig.RptFullPath ?? string.Empty);
                    m_process?.Dispose();
                    m_process = Process.Start(startInfo);
                }
                m_tcpClient = Connect(ip, port);
                m_stream = m_tcpClient.GetStream();
                return true;
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.ERROR, string.Format("Open service {0} on port {1} failed.", m_stStartConfig.AppPath, port), ex);
                return false;
            }
        }

        /// <summary>
        /// Retries every 100 ms because the new service may not be listening yet. The elapsed time
        /// is checked after each failure, so the last attempt can end past 5000 ms before the
        /// SocketException is rethrown.
        /// </summary>
        private static TcpClient Connect(string ip, int port)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(ip, port);
                    return client;
                }
                catch (SocketException)
                {
                    client.Dispose();
                    if (sw.ElapsedMilliseconds > ConnectTimeout)
                    {
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public string SendCommand(string command, short comdType)
        {
            if (IsClosed)
            {
                throw new InvalidOperationException("The service is not connected.");
            }
            try
            {
                Write(command, comdType);
                byte[] length = new byte[4];
                // ReadExactly throws if the service closes the stream before all bytes arrive.
                m_stream.ReadExactly(length);
                // The first four bytes give the reply length; a reply of "true" arrives as 04 00
                // 00 00 followed by four text bytes.
                byte[] reply = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
                m_stream.ReadExactly(reply);
                return Encoding.UTF8.GetString(reply);
            }
            catch
            {
                // Any failure, including a half-read reply, drops the connection so no later
                // request reads leftover bytes. The exception still reaches the caller.
                Disconnect();
                throw;
            }
        }

        private void Write(string command, short comdType)
        {
            byte[] text = Encoding.UTF8.GetBytes(command);
            // Six header bytes. For the command "{}", the frame is 8 bytes: the type at 0–1, 02 00
            // 00 00 at 2–5 and the text at 6–7.
            byte[] frame = new byte[6 + text.Length];
            BinaryPrimitives.WriteInt16LittleEndian(frame, comdType);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(2), text.Length);
            text.CopyTo(frame, 6);
            m_stream.Write(frame);
        }

        /// <summary>
        /// Sends the command without waiting for a reply, then closes the connection.
        /// </summary>
        public void Close(string command)
        {
            if (IsClosed)
            {
                return;
            }
            try
            {
                // Sent with type 1 and no read, because the service may exit once it reads this.
                Write(command, 1);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.ERROR, "Send close command failed.", ex);
            }
            // Disconnects even when the write failed.
            Disconnect();
        }

        public void KillProcess()
        {
            Disconnect();
            if (ExistServer())
            {
                m_process.Kill();
                // Waiting for exit makes ExistServer false as soon as this returns.
                m_process.WaitForExit();
            }
        }

        private void Disconnect()
        {
            if (m_tcpClient != null)
            {
                m_tcpClient.Dispose();
                m_tcpClient = null;
                m_stream = null;
            }
        }
    }
}
