/*
 * Keeps one TCP client connection. The constructor starts an asynchronous connect, StartRecv runs
 * a background thread that waits for the connection and raises ClientAppEvent with each chunk
 * read, and Send writes raw bytes. The shared isBreak flag is set by a failed connect, a failed
 * send or the end of the receive loop, and it makes IsTcpConnect false. StopRecvThread sets _stop
 * and closes the socket, which ends a blocked Read.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Common
{
    /// <summary>
    /// TCP客户端: 后台连接, 接收线程按收到的数据块触发 ClientAppEvent
    /// </summary>
    public class TcpNega
    {
        public delegate void appMsg(byte[] msg);

        /// <summary>
        /// 收到数据
        /// </summary>
        public event appMsg ClientAppEvent;

        /// <summary>
        /// 连接已断开
        /// </summary>
        public bool isBreak = false;

        private readonly string _ip;
        private readonly int _port;
        private readonly TcpClient _tcpClient = new TcpClient();
        private Thread _threadRecv;
        private volatile bool _stop = false;

        public bool IsTcpConnect
        {
            // Connected only reflects the state at the last socket operation, so isBreak is
            // checked as well.
            get { return !isBreak && _tcpClient.Client != null && _tcpClient.Connected; }
        }

        /// <summary>
        /// 构造即开始后台连接
        /// </summary>
        public TcpNega(string ip, int port)
        {
            _ip = ip;
            _port = port;
            _tcpClient.NoDelay = true;
            try
            {
                _tcpClient.BeginConnect(ip, port, OnConnected, null);
            }
            catch (Exception ex)
            {
                isBreak = true;
                LogNC.LogErr(string.Format("TcpNega {0}:{1} connect: {2}", ip, port, ex.Message));
            }
        }

        private void OnConnected(IAsyncResult ar)
        {
            try
            {
                _tcpClient.EndConnect(ar);
            }
            catch (Exception ex)
            {
                isBreak = true;
                LogNC.LogErr(string.Format("TcpNega {0}:{1} connect: {2}", _ip, _port, ex.Message));
            }
        }

        /// <summary>
        /// 启动接收线程
        /// </summary>
        public void StartRecv()
        {
            _threadRecv = new Thread(RecvThread);
            _threadRecv.IsBackground = true;
            _threadRecv.Start();
        }

        private void RecvThread()
        {
            var buffer = new byte[4096];
            try
            {
                // Polls every 10 ms until the asynchronous connect completes; a failed connect
                // sets isBreak, which ends the wait.
                while (!_stop && !isBreak && !_tcpClient.Connected)
                {
                    Thread.Sleep(10);
                }
                var stream = _tcpClient.GetStream();
                while (!_stop)
                {
                    // Each event carries the bytes of one Read, so one protocol message may be
                    // split across several events, or several messages may arrive in one; a return
                    // of 0 means the peer closed the connection.
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                    {
                        break;
                    }
                    var msg = new byte[n];
                    Array.Copy(buffer, msg, n);
                    ClientAppEvent?.Invoke(msg);
                }
            }
            catch (Exception ex)
            {
                // A stop closes the client, which makes Read throw; that expected exception is not
                // logged.
                if (!_stop)
                {
                    LogNC.LogErr(string.Format("TcpNega {0}:{1} recv: {2}", _ip, _port, ex.Message));
                }
            }
            isBreak = true;
        }

        /// <summary>
        /// 停止接收并关闭连接
        /// </summary>
        public void StopRecvThread()
        {
            _stop = true;
            _tcpClient.Close();
        }

        public void Send(byte[] data)
        {
            try
            {
                if (!IsTcpConnect)
                {
                    // Before the connect completes or after a break, the data is dropped and no
                    // error is raised.
                    return;
                }
                _tcpClient.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                isBreak = true;
                LogNC.LogErr(string.Format("TcpNega {0}:{1} send: {2}", _ip, _port, ex.Message));
            }
        }
    }
}
