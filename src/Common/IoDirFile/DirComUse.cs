/*
 * Removes every trailing slash or backslash from a directory path, so C:\a\\ becomes C:\a.
 */
namespace Common.IoDirFile
{
    public static class DirComUse
    {
        /// <summary>
        /// 去掉目录末尾的斜杠
        /// </summary>
        public static string GetDir_LessSR(string dir)
        {
            // Null or empty input comes back as given.
            if (string.IsNullOrEmpty(dir))
                return dir;
            return dir.TrimEnd('\\', '/');
        }
    }
}
