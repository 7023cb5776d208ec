using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// 校准报文日志：程序目录下 LogCaliPacket\yyyyMMdd.log，定时 Flush 写盘
    /// </summary>
    public class LogCaliPacket
    {
        private static readonly LogCaliPacket _instance = new LogCaliPacket();
        private readonly List<string> _listLine = new List<string>();

        public string dirName { get; private set; }

        private LogCaliPacket()
        {
            dirName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogCaliPacket");
        }

        public static LogCaliPacket GetInstance() { return _instance; }

        public void Write(string msg)
        {
            lock (_listLine)
            {
                _listLine.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg);
            }
        }

        public void Flush()
        {
            string[] lines;
            lock (_listLine)
            {
                if (_listLine.Count == 0)
                    return;
                lines = _listLine.ToArray();
                _listLine.Clear();
            }
            try
            {
                Directory.CreateDirectory(dirName);
                File.AppendAllLines(Path.Combine(dirName, DateTime.Now.ToString("yyyyMMdd") + ".log"), lines, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LogNC.LogErr("LogCaliPacket.Flush Exception:" + ex.Message);
            }
        }
    }
}
