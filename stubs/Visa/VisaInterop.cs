// Stands in for the IVI VISA COM interop (Ivi.Visa.Interop: ResourceManager, FormattedIO488, IMessage), which is
// Windows-only and not served here. Only the members the program calls. A VISA resource name (GPIB0::22::INSTR)
// is mapped to a TCP endpoint by the file visa.map beside the exe (lines "resource = host:port"); the session
// writes each command as one line and reads replies up to the termination character.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Ivi.Visa.Interop
{
    public enum AccessMode
    {
        NO_LOCK = 0
    }

    public enum IEEEASCIIType
    {
        ASCIIType_R8 = 5,
        ASCIIType_Any = 12
    }

    /// <summary>一个打开的仪器会话</summary>
    public interface IMessage
    {
        void Clear();
        void Close();
    }

    public interface IResourceManager3
    {
        IMessage Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "");
    }

    public class ResourceManager : IResourceManager3
    {
        /// <summary>资源名到 TCP 端点的映射文件</summary>
        public static string MapFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "visa.map");

        public IMessage Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "")
        {
            string endPoint = Lookup(ResourceName);
            if (endPoint == null)
                throw new IOException("VISA resource not found: " + ResourceName);
            int colon = endPoint.LastIndexOf(':');
            var client = new TcpClient();
            var ar = client.BeginConnect(endPoint.Substring(0, colon), int.Parse(endPoint.Substring(colon + 1)), null, null);
            if (!ar.AsyncWaitHandle.WaitOne(openTimeout) || !client.Connected)
            {
                client.Close();
                throw new IOException("VISA open timeout: " + ResourceName);
            }
            client.EndConnect(ar);
            return new TcpSession(client, OptionString);
        }

        private static string Lookup(string resourceName)
        {
            if (!File.Exists(MapFile))
                return null;
            foreach (var raw in File.ReadAllLines(MapFile))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), resourceName.Trim(), StringComparison.OrdinalIgnoreCase))
                    return line.Substring(eq + 1).Trim();
            }
            return null;
        }
    }

    /// <summary>TCP 上的仪器会话</summary>
    internal class TcpSession : IMessage
    {
        private readonly TcpClient _client;
        private readonly int _termChar = '\n';

        public TcpSession(TcpClient client, string options)
        {
            _client = client;
            // "TerminationCharacter = 13 ; TerminationCharacterEnabled = TRUE"
            var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (options ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    opts[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            string enabled, term;
            if (opts.TryGetValue("TerminationCharacterEnabled", out enabled) && enabled.Equals("TRUE", StringComparison.OrdinalIgnoreCase)
                && opts.TryGetValue("TerminationCharacter", out term))
                _termChar = int.Parse(term, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Nothing is sent to the instrument, whereas VISA's Clear sends a device clear; this only
        /// drops bytes that have already arrived on the socket.
        /// </summary>
        public void Clear()
        {
            // 器件清除: 丢弃未读的应答
            while (_client.Available > 0)
                _client.GetStream().Read(new byte[_client.Available], 0, _client.Available);
        }

        public void Close()
        {
            _client.Close();
        }

        public void WriteString(string data)
        {
            var bytes = Encoding.ASCII.GetBytes(data.EndsWith("\n") ? data : data + "\n");
            _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>读到终止符为止(跳过上一应答留下的 CR/LF)</summary>
        public string ReadString(int count)
        {
            _client.ReceiveTimeout = 3000;
            var stream = _client.GetStream();
            var sb = new StringBuilder();
            while (sb.Length < count)
            {
                int b;
                try
                {
                    b = stream.ReadByte();
                }
                catch (IOException)
                {
                    throw new IOException("VISA read timeout");
                }
                if (b < 0)
                    throw new IOException("VISA connection closed");
                if (sb.Length == 0 && (b == '\r' || b == '\n'))
                    continue;
                if (b == _termChar || b == '\n')
                    break;
                sb.Append((char)b);
            }
            return sb.ToString();
        }
    }

    /// <summary>格式化读写</summary>
    public class FormattedIO488
    {
        public IMessage IO { get; set; }

        /// <summary>
        /// flushAndEND is ignored: each call is written at once with a line feed added, while
        /// VISA's formatted I/O keeps the text in its buffer until a call passes true.
        /// </summary>
        public void WriteString(string data, bool flushAndEND = true)
        {
            ((TcpSession)IO).WriteString(data);
        }

        public string ReadString()
        {
            return ((TcpSession)IO).ReadString(int.MaxValue);
        }

        /// <summary>
        /// The type and flushToEND arguments are ignored and the whole reply line is parsed as one
        /// double, so a comma-separated list throws FormatException instead of giving its first
        /// value.
        /// </summary>
        public object ReadNumber(IEEEASCIIType type = IEEEASCIIType.ASCIIType_Any, bool flushToEND = true)
        {
            return double.Parse(ReadString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
