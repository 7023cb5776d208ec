/*
 * Static shortcuts that write through LogNC.Write into LogNC's daily file, tagging each line HIT,
 * ERR or TMP.
 */
namespace Common
{
    /// <summary>
    /// 文件日志（与 LogNC 同一文件）
    /// </summary>
    public static class LogFile
    {
        public static void LogHit(string msg) { LogNC.Write("HIT", msg); }

        public static void LogErr(string msg) { LogNC.Write("ERR", msg); }
    }

    /// <summary>
    /// 临时日志（耗时统计等）
    /// </summary>
    public static class LogNCTemp
    {
        public static void LogHit(string msg) { LogNC.Write("TMP", msg); }
    }
}
