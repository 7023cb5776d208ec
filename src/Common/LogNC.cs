/*
 * Appends lines stamped with time and level to a daily file under the application's Log folder.
 * Every logging entry funnels into Write, which creates the folder when needed. Write holds a
 * static lock so lines from threads in this process don't interleave. It swallows every exception,
 * so logging cannot throw to callers.
 */
using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// 日志文件：程序目录下 Log\yyyyMMdd.log
    /// </summary>
    public class LogNC
    {
        private static readonly object _lock = new object();
        private static readonly LogNC _instance = new LogNC();

        private LogNC() { }

        public static LogNC GetInstance() { return _instance; }

        /// <summary>
        /// 日志即时写入文件，无缓存需刷新
        /// </summary>
        public void Flush() { }

        public static void LogHit(string msg) { Write("HIT", msg); }

        public static void LogErr(string msg) { Write("ERR", msg); }

        internal static void Write(string level, string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (_lock)
                {
                    Directory.CreateDirectory(dir);
                    // Each call opens, appends to and closes the file, which is why Flush has
                    // nothing to do.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " [" + level + "] " + msg + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
