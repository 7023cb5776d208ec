/*
 * Singleton that only reports the folder path for packet logs under the application base
 * directory. The path is set when the single instance is built, and Flush has nothing to write.
 */
using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// 校准报文日志目录：程序目录下 LogCaliPacket（本程序不记报文，Flush 无待写内容）
    /// </summary>
    public class LogCaliPacket
    {
        private static readonly LogCaliPacket _instance = new LogCaliPacket();

        public string dirName { get; private set; }

        private LogCaliPacket()
        {
            dirName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogCaliPacket");
        }

        public static LogCaliPacket GetInstance() { return _instance; }

        public void Flush()
        {
        }
    }
}
