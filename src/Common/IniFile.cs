/*
 * Reads and rewrites key=value settings in text files split into sections. Read scans lines in
 * order, tracks the current [section] header and returns the first matching key. Write loads all
 * lines, edits them in memory and rewrites the whole file. Both match names case-insensitively,
 * use Encoding.Default and share one static lock. Both log errors and then swallow them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// INI文件读写（GetPrivateProfileString/WritePrivateProfileString 格式）
    /// </summary>
    public static class IniFile
    {
        /// <summary>
        /// Serialises Read and Write across threads of this process, so a read here never meets a
        /// file that Write has only half written.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// 读取键值，不存在时返回默认值；结果最长 size-1 个字符
        /// </summary>
        public static string Read(string file, string section, string key, string def, int size)
        {
            string value = def ?? "";
            lock (_lock)
            {
                try
                {
                    string path = LocalPath(file);
                    if (File.Exists(path))
                    {
                        // Stays null until the first header, so key lines above any section are
                        // ignored.
                        string curSection = null;
                        foreach (string raw in File.ReadAllLines(path, Encoding.Default))
                        {
                            string line = raw.Trim();
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                curSection = line.Substring(1, line.Length - 2).Trim();
                                continue;
                            }
                            int pos = line.IndexOf('=');
                            // pos <= 0 rejects lines that have no '=' or nothing before it; lines
                            // starting with ';' are comments.
                            if (pos <= 0 || curSection == null || line.StartsWith(";"))
                                continue;
                            // Section and key compare case-insensitively, and the first match in
                            // file order wins, even when the same section name appears in several
                            // blocks.
                            if (string.Equals(curSection, section, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            {
                                value = Unquote(line.Substring(pos + 1).Trim());
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("IniFile.Read Exception:" + ex.Message);
                }
            }
            // Acts like a fixed-size buffer, so at most size - 1 characters survive. Example: size
            // 5 turns "abcdefg" into "abcd", and size 1 gives "". Size 0 or less keeps the full
            // text, and defaults are cut the same way.
            if (size > 0 && value.Length > size - 1)
            {
                value = value.Substring(0, Math.Max(0, size - 1));
            }
            return value;
        }

        /// <summary>
        /// 写入键值，文件、节或键不存在时新建
        /// </summary>
        public static void Write(string file, string section, string key, string value)
        {
            lock (_lock)
            {
                try
                {
                    string path = LocalPath(file);
                    List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
                    // secEnd starts at the line count, so a section that runs to the end of the
                    // file needs no closing header.
                    int secStart = -1, secEnd = lines.Count;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        string line = lines[i].Trim();
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            // Any header after the target section closes it, so only the first
                            // block with that name is edited.
                            if (secStart >= 0)
                            {
                                secEnd = i;
                                break;
                            }
                            if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                                secStart = i;
                        }
                    }
                    string newLine = key + "=" + value;
                    if (secStart < 0)
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(newLine);
                    }
                    else
                    {
                        int found = -1;
                        for (int i = secStart + 1; i < secEnd; i++)
                        {
                            // An existing key keeps its line and is replaced there; only the
                            // trimmed text before the first '=' is compared.
                            int pos = lines[i].IndexOf('=');
                            if (pos > 0 && string.Equals(lines[i].Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            {
                                found = i;
                                break;
                            }
                        }
                        if (found >= 0)
                            lines[found] = newLine;
                        else
                        {
                            // 插到本节最后一个非空行之后
                            int insert = secEnd;
                            // Backs over trailing blank lines so blank separators stay before the
                            // next header. Example: [A], x=1, blank, [B] inserts y=2 at index 2,
                            // giving [A], x=1, y=2, blank, [B].
                            while (insert - 1 > secStart && lines[insert - 1].Trim().Length == 0)
                                insert--;
                            lines.Insert(insert, newLine);
                        }
                    }
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("IniFile.Write Exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Strips one matching pair of double or single quotes. Example: 'a' becomes a, while "a'
        /// is kept as is.
        /// </summary>
        private static string Unquote(string s)
        {
            if (s.Length >= 2 && ((s[0] == '"' && s[s.Length - 1] == '"') || (s[0] == '\'' && s[s.Length - 1] == '\'')))
                return s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>
        /// Windows 路径分隔符转为本机分隔符
        /// </summary>
        private static string LocalPath(string file)
        {
            // On Windows the path is returned unchanged; elsewhere backslashes become the native
            // separator, so cfg\a.ini becomes cfg/a.ini.
            return Path.DirectorySeparatorChar == '\\' ? file : file.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
