// Bench: the listening loop the instruments share (one thread per connection).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Bench
{
    public static class InstrTcp
    {
        /// <summary>Listens on ip:port and runs serve(client) on its own thread for each connection.</summary>
        public static TcpListener Listen(string part, string ip, int port, Action<TcpClient> serve)
        {
            var listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start();
            var t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    client.NoDelay = true;
                    new Thread(() =>
                    {
                        try { serve(client); }
                        catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException) { }
                        finally { client.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true };
            t.Start();
            BenchLog.Write(part, "listening on " + ip + ":" + port);
            return listener;
        }

        /// <summary>Reads one line ending in '\n' (without it); null when the peer closed.</summary>
        public static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return sb.Length > 0 ? sb.ToString() : null;
                if (b == '\n')
                    return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
        }

        /// <summary>Writes a reply in one segment.</summary>
        public static void Reply(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
