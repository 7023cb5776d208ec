/*
 * Connects to a host on a TCP port, sends one JSON line asking it to use this machine's address as
 * its server IP, and reads one reply line. The address sent is the local end of this same
 * connection, so it is the interface through which the host was reached. A connect timeout, a
 * reply without "ok":true once spaces are removed, or any exception gives false. Each failure is
 * logged through actLog when it is set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZwjList
{
    /// <summary>
    /// 直连中位机，把它指定的服务器IP改为本机IP（本机连中位机所用的地址）
    /// </summary>
    public class MServerIP
    {
        /// <summary>中位机配置端口</summary>
        public int Port = 9701;
        public int millisecondsTimeout = 1000;
        public Action<string> actLog;

        public bool ModifySerIp(string zwjIp)
        {
            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    if (!tcp.ConnectAsync(zwjIp, Port).Wait(millisecondsTimeout))
                    {
                        actLog?.Invoke(string.Format("MServerIP: {0}:{1} connect timeout", zwjIp, Port));
                        return false;
                    }
                    // Without this timeout, ReadLine would block on a silent host. A missed reply
                    // throws instead, lands in the catch and gives false.
                    tcp.ReceiveTimeout = millisecondsTimeout;
                    string localIp = ((IPEndPoint)tcp.Client.LocalEndPoint).Address.ToString();
                    var stream = tcp.GetStream();
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    writer.WriteLine("{\"cmd\":\"SetServerIP\",\"ip\":\"" + localIp + "\"}");
                    string reply = new StreamReader(stream, Encoding.UTF8).ReadLine();
                    bool ok = reply != null && reply.Replace(" ", "").Contains("\"ok\":true");
                    if (!ok)
                    {
                        actLog?.Invoke(string.Format("MServerIP: {0} reply {1}", zwjIp, reply));
                    }
                    return ok;
                }
            }
            catch (Exception ex)
            {
                actLog?.Invoke(string.Format("MServerIP: {0} {1}", zwjIp, ex.Message));
                return false;
            }
        }
    }
}
