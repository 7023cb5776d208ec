/*
 * Rebuilds a service URL on a configured root by keeping only the URL's path and query, and
 * rereads the INI setting on every call.
 */
using Common;
using System;

namespace DorveMex.BLL
{
    /// <summary>
    /// 接口根地址: GetCaliTaskID.ini [BTS] WebRoot 不为空时, 代替MES/ERP/资产接口地址中的协议与主机; 为空时用原地址
    /// </summary>
    public static class WebRoot
    {
        public static string Url(string url)
        {
            string root = IniFile.Read(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS", "WebRoot", "", 1024);
            if (string.IsNullOrWhiteSpace(root))
            {
                return url;
            }
            return root.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
