/*
 * Gathers static helpers for calibration code: INI key names, a local-time to Unix-millisecond
 * conversion, read and write wrappers for two INI files under the configuration directory, and a
 * UTF-8 file writer. The methods hold no state of their own, so they can be called in any order.
 */
using System;
using System.Text;
using System.IO;
using Common;
using CommonMySql;

namespace DorveMex.Models
{
	public class CaliHelper
	{

		public static string IniKey_Token							= "Token";
		public static string IniKey_StartTime						= "StartTime";
		public static string IniKey_ToolConnTime					= "ToolConnTime";
        public static string IniKey_ErrorInfo						= "ErrorInfo";
        public static string IniKey_RTDataTime                      = "RTDataTime";
        public static string IniKey_MutiConnTime                    = "MutiConnTime";

		public static string IniKey_Location						= "Location";
		/// <summary>
		/// Template with three placeholders filled in order; for example values A, B and C give
		/// A_B_CShuntAssetcode.
		/// </summary>
		public static string IniKey_ShuntAssetcode					= "{0}_{1}_{2}ShuntAssetcode";


		public static long ConvertDateTimeToUTC(DateTime time)
		{
			// Subtracts the Unix epoch converted to local time, so a local DateTime yields
			// milliseconds since 1970-01-01 UTC; passing that local epoch itself gives 0.
			long result = Convert.ToInt64((time - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds);//转换为时间戳。
			return result;
		}

		#region 配置文件

		public static void WriteIni_GetCaliTaskID(string strKey, string strValue)
		{
			IniFile.Write(BTS.ConfigDir() + "\\" + "GetCaliTaskID.ini", "BTS", strKey, strValue);
		}

		public static string ReadIni_GetCaliTaskID(string strKey, string strDefault)
		{
			return IniFile.Read(BTS.ConfigDir() + "\\" + "GetCaliTaskID.ini", "BTS", strKey, strDefault, 1024);
		}

		public static void WriteIni_AssetCode(string strKey, string strValue)
		{
			IniFile.Write(BTS.ConfigDir() + "\\" + "CaliAssetCode.ini", "BTS", strKey, strValue);
		}

		public static string ReadIni_AssetCode(string strKey, string strDefault)
		{
			return IniFile.Read(BTS.ConfigDir() + "\\" + "CaliAssetCode.ini", "BTS", strKey, strDefault,1024);
		}
		#endregion

		#region 默认配置文件的读取或写入

		// 将数据"strData",写路径为"path"的文件里
		// 参数：strData-要被写入的数据， path-录入信息文件的路径
		public static void WriteToFile(string strData, string path)
		{
			FileStream fsWrite = null;
			try
			{
				// FileMode.Create replaces any existing file, so the file ends up holding only
				// strData.
				fsWrite = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
				byte[] bs = Encoding.UTF8.GetBytes(strData);
				fsWrite.Write(bs, 0, bs.Length);
				fsWrite.Close();
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so the caller gets no sign that the write
				// failed.
				LogNC.LogErr(ex.ToString());
			}
			finally
			{
				if (fsWrite != null)
				{
					fsWrite.Close();
					fsWrite.Dispose();
				}
			}
		}

		#endregion
	}
}
