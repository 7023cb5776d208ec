/*
 * Uploads one auxiliary-channel zero-point calibration result to the calibration platform. Each
 * upload first logs in to the ERP gateway with the account and password read from
 * GetCaliTaskID.ini to get a token. It then posts the box's GUID as hex, its pass flag, the
 * current time in epoch milliseconds and the host name, with the token in the X-Token header.
 * Every failure path logs, appends a message to the shared static _strErr and returns false
 * instead of throwing.
 */
using Common;
using Common.Cail;
using Common.New_Bramedor;
using Common.Resource;
using RestSharp;
using System;
using System.Net;

namespace DorveMex.BLL
{
    /// <summary>
    /// All members are static, and the public constructor does no work, so callers can use
    /// ZeroPointCaliResult_Upload without an instance.
    /// </summary>
    public class AuxZeroPointCaliResult_Up
    {
        public AuxZeroPointCaliResult_Up()
        {

        }

        #region 零点校准结果
        /// <summary>
        /// Returns true with the gateway token only when the login reply parses and its code is
        /// 200. Any other reply, an unparseable body or an exception returns false and leaves token
        /// empty.
        /// </summary>
        private static bool GetERPToken(out string token)
        {
            token = string.Empty;
            try
            {
                NsapLoginType body = new NsapLoginType();
                // Credentials come from the BTS section of GetCaliTaskID.ini; a missing key yields
                // an empty string, which is still sent.
                body.account = ReadIni_GetCaliTaskID("account", "");
                body.password = ReadIni_GetCaliTaskID("password", "");
                body.appKey = "YOUR_APP_KEY";
                string strappbody = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                string url = WebRoot.Url("https://erp-gateway.example/api/Check/Login");
                LogNC.LogHit(string.Format("ERP登录接口:{0}", url));

                RestSharp.RestClient cc = new RestSharp.RestClient(url);
                cc.Timeout = 3000;
                RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");               
                request.AddParameter("application/json", strappbody, ParameterType.RequestBody);
                RestSharp.IRestResponse response = cc.Execute(request);
                // An empty body deserializes to null, which leads to the status-code branch below;
                // a non-JSON body throws and is caught below.
                NsaapResponeType GetToken_res = Newtonsoft.Json.JsonConvert.DeserializeObject<NsaapResponeType>(response.Content);
                if (GetToken_res != null)
                {
                    // int.Parse throws on a null or non-numeric code, and the outer catch turns
                    // that into a false return.
                    if (int.Parse(GetToken_res.code) == 200)
                    {
                        LogNC.LogHit(string.Format("ERP" + Resource.login + Resource.success +","+ Resource.ReturnMessage+":{0}", GetToken_res.message));
                        token = GetToken_res.token;
                    }
                    else
                    {
                        LogNC.LogErr(string.Format("ERP登录获取Token失败,返回信息{0}\n接口地址:{1}", GetToken_res.message, url));
                        return false;
                    }
                }
                else
                {                   
                    LogNC.LogErr(string.Format(Resource1.erpLoginFail, response.StatusCode));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        #region MyRegion
        /// <summary>
        /// Accumulates failure messages across calls. Nothing in this class resets it, so each
        /// failed upload appends to whatever earlier text is still there.
        /// </summary>
        public static string _strErr = string.Empty;
        public static bool ZeroPointCaliResult_Upload(CailBox box )
        {
            try
            {
                string token;
                // A fresh login is made for every upload, so a login failure returns before any
                // result data is sent.
                if (GetERPToken(out token) == false)
                {
                    string url = WebRoot.Url("https://erp-gateway.example/api/Check/Login");
                    string strTipText = string.Format(Resource1.caliCmdTipFormat21, url);
                    _strErr += strTipText;
                    return false;
                }
                
                string url_GuidSampleCode = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/v3/zdata");
                AuxZeroPointCaliReq RealTimeData = new AuxZeroPointCaliReq();
                // BitConverter writes bytes as dash-separated hex pairs, so bytes 0x0A,0x1B become
                // "0A-1B" and then "0A1B" once the dashes are removed.
                string HexGuid = BitConverter.ToString(box.UniqueGUID).Replace("-", "");
                RealTimeData.lowGuid = HexGuid;
                RealTimeData.pass = box.IsZeroPointCaliSuccess;
                RealTimeData.ccTime = ConvertDateTimeToUTC(DateTime.Now); 
                RealTimeData.computerName = Dns.GetHostName();
                string strSampleData = Newtonsoft.Json.JsonConvert.SerializeObject(RealTimeData);
                LogNC.LogHit(string.Format("辅助通道零点校准结果上传接口:{0}\n上传参数:{1}", url_GuidSampleCode, strSampleData));

                RestSharp.RestClient cc = new RestSharp.RestClient(url_GuidSampleCode);
                cc.Timeout = 3000;
                RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                request.AddHeader("X-Token", token);
                request.AddParameter("application/json", strSampleData, ParameterType.RequestBody);
                RestSharp.IRestResponse response = cc.Execute(request);
                AuxZeroPointCaliRes auxCali_res = Newtonsoft.Json.JsonConvert.DeserializeObject<AuxZeroPointCaliRes>(response.Content);
                if (auxCali_res != null)
                {
                    // Only a parsed reply with success true counts as uploaded; a parsed reply
                    // with success false reports its message and the URL.
                    if (auxCali_res.success)
                    {
                        LogNC.LogHit(string.Format("热电偶类型辅助通道零点校准结果上传成功"));
                    }
                    else
                    {
                        string strTipText = string.Format(Resource1.caliCmdTipFormat22, auxCali_res.message, url_GuidSampleCode);
                        LogNC.LogErr(strTipText);
                        _strErr += strTipText;
                        return false;
                    }
                    return true;
                }
                else
                {
                    string strTipText = string.Format(Resource1.caliCmdTipFormat23, response.StatusCode, url_GuidSampleCode);
                    LogNC.LogErr(strTipText);
                    _strErr += strTipText;
                    return false;
                }
            }
            catch (Exception ex)
            {
                string strTipText = string.Format(Resource1.caliCmdTipFormat24, ex.ToString());
                LogNC.LogErr(strTipText);
                _strErr += strTipText;
                return false;
            }
        }
        #endregion

        #endregion

        #region 公有函数
        //时间转毫秒时间戳
        private static long ConvertDateTimeToUTC(DateTime time)
        {
            // Subtracts the Unix epoch, shifted into local time, from a local time, which gives
            // Unix milliseconds. For example, in UTC+8 the epoch becomes 08:00 local, so 08:00:01
            // local on the epoch day yields 1000.
            return Convert.ToInt64((time - TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0))).TotalMilliseconds);

        }

        /// <summary>
        /// 读(本地配置文件)
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        private static string ReadIni_GetCaliTaskID(string strKey, string strDefault)
        {
            // Reads a key from the BTS section of GetCaliTaskID.ini under the config directory,
            // passing 1024 as the read buffer size.
            return IniFile.Read(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS",
                strKey, strDefault, 1024);
        }
        #endregion
    }



}
