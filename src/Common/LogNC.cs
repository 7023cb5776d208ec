using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// 日志文件：程序目录下 Log\yyyyMMdd.log
    /// </summary>
    public static class LogNC
    {
        private static readonly object _lock = new object();

        public static void LogHit(string msg) { Write("HIT", msg); }

        public static void LogErr(string msg) { Write("ERR", msg); }

        private static void Write(string level, string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (_lock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
