/*
 * Saves any object as indented JSON text and reads it back with Newtonsoft.Json, first turning
 * backslashes into the platform separator. Writing creates missing folders and lets exceptions
 * through; reading logs any exception under the caller's name and returns default(T).
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// 对象存盘/读盘（JSON 文本）
    /// </summary>
    public static class Serializer
    {
        public static void SerializeBinary(object obj, string path, Encoding enc = null)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonConvert.SerializeObject(obj, Formatting.Indented), enc ?? Encoding.UTF8);
        }

        public static T DeserializeBinary<T>(string path, Encoding enc, string caller)
        {
            try
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path, enc ?? Encoding.UTF8));
            }
            catch (Exception ex)
            {
                LogNC.LogErr(caller + " DeserializeBinary Exception:" + ex.Message);
                // A missing or malformed file gives null for reference types and zero values for
                // structs, so callers must check the result.
                return default(T);
            }
        }
    }
}
