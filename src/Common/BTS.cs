/*
 * Holds the process-wide interface language and the configuration directory, sets thread culture
 * for a language, and compresses a directory by running the 7z executable.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Common
{
    /// <summary>
    /// 界面语言
    /// </summary>
    public enum LanguageType
    {
        Chinese = 0,
        English = 1,
    }

    /// <summary>
    /// 程序公共设置
    /// </summary>
    public static class BTS
    {
        /// <summary>
        /// 当前界面语言
        /// </summary>
        public static LanguageType Language { get; set; } = LanguageType.English;

        /// <summary>
        /// 配置文件目录（程序目录）
        /// </summary>
        public static string ConfigDir()
        {
            // Removes the trailing separator so callers can append "\\name".
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        /// <summary>
        /// 切换当前线程的界面语言
        /// </summary>
        /// <param name="lang">语言</param>
        /// <param name="ctl">需刷新的控件（可空）</param>
        /// <param name="bSave">是否记为程序语言</param>
        public static void RefreshLanguage(LanguageType lang, object ctl = null, bool bSave = false)
        {
            if (bSave)
            {
                // Without bSave, only the current thread's culture changes and Language is left as
                // it was.
                Language = lang;
            }
            CultureInfo culture = new CultureInfo(lang == LanguageType.Chinese ? "zh-CN" : "en-US");
            Thread.CurrentThread.CurrentUICulture = culture;
            // CurrentCulture is set too, so number and date parsing and formatting on this thread
            // follow the chosen language.
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// 用7z命令压缩：path -> path.7z
        /// </summary>
        public static void UseCmdCompressDir(string path)
        {
            try
            {
                // Paths are quoted, so a path containing spaces works; "D:\data\run 1" produces
                // "D:\data\run 1.7z". 7z must be found on PATH.
                ProcessStartInfo info = new ProcessStartInfo("7z", "a \"" + path + ".7z\" \"" + path + "\"");
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using (Process p = Process.Start(info))
                {
                    // Waits at most 60 s; after that the method returns while 7z may still be
                    // running.
                    p.WaitForExit(60000);
                }
            }
            catch (Exception ex)
            {
                // Failures, such as 7z not being found, are logged and not rethrown.
                LogNC.LogErr("BTS.UseCmdCompressDir Exception:" + ex.Message);
            }
        }
    }
}
