/*
 * Builds the daily request token: the MD5 of today's local date as yyyyMMdd followed by a key read
 * from an ini file, written as 32 uppercase hex digits. The token changes at local midnight.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cali
{
    /// <summary>
    /// 资产系统接口令牌(请求头 EncryToken)
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// MD5(当天日期yyyyMMdd + 密钥), 十六进制大写; 密钥为 CaliAssetCode.ini [BTS] EncryKey
        /// </summary>
        public static string GenerateToken()
        {
            string key = IniFile.Read(BTS.ConfigDir() + "\\CaliAssetCode.ini", "BTS", "EncryKey", "", 1024);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMdd") + key));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
