/*
 * Logs in to the ERP gateway and keeps the returned token. ErpLogin posts the account, password
 * and app key as JSON and treats only a response code of "200" as success. On success it writes
 * the token and the login time into the GetCaliTaskID ini through CaliHelper. GetToken repeats
 * that login with the account and password read from the same ini.
 */
using System;
using Common;
using Common.Cail;
using DorveMex.BLL;
using Newtonsoft.Json;
using RestSharp;

namespace DorveMex.Models
{
    /// <summary>
    /// ERP/NSAP 接口
    /// </summary>
    public class CaliWebManage
    {
        public enum TokenTypes
        {
            /// <summary>GetCaliTaskID.ini 中的本机账号</summary>
            Oneself,
        }

        public enum InterfaceTypes
        {
            NSAP_Login,
        }

        /// <summary>登录账号为质检账号</summary>
        public bool IsQualityAccount { get; set; }

        public CaliWebManage() { }

        /// <summary>
        /// Every interface type resolves to the same login address, passed through WebRoot.Url.
        /// </summary>
        public static string GetUrl(InterfaceTypes t)
        {
            switch (t)
            {
                case InterfaceTypes.NSAP_Login:
                default:
                    return WebRoot.Url("https://erpgateway.example/api/Check/Login");
            }
        }

        /// <summary>
        /// ERP登录，成功时保存Token
        /// </summary>
        public bool ErpLogin(string strUser, string strPassword, out NsaapResponeType res, out string strReport)
        {
            res = null;
            strReport = string.Empty;
            try
            {
                NsapLoginType nsaploginType = new NsapLoginType();
                nsaploginType.account = strUser;
                nsaploginType.password = strPassword;
                nsaploginType.appKey = "YOUR_APP_KEY";

                string strUrl = GetUrl(InterfaceTypes.NSAP_Login);
                RestClient client = new RestClient(strUrl);
                // RestSharp's timeout is in milliseconds, so the request gives up after three
                // seconds.
                client.Timeout = 3000;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", JsonConvert.SerializeObject(nsaploginType), ParameterType.RequestBody);
                var response = client.Execute(request);
                // Built before the body is checked, so the caller gets the URL, the numeric HTTP
                // status and the transport error text even when login fails.
                strReport = string.Format("{0} {1} {2}", strUrl, (int)response.StatusCode, response.ErrorMessage);
                res = JsonConvert.DeserializeObject<NsaapResponeType>(response.Content);
                // The code is compared as a string. A missing body or any other code returns
                // false, and res may still hold the server's parsed reply.
                if (res == null || res.code != "200")
                {
                    return false;
                }
                CaliHelper.WriteIni_GetCaliTaskID(CaliHelper.IniKey_Token, res.token);
                CaliHelper.WriteIni_GetCaliTaskID(CaliHelper.IniKey_StartTime, DateTime.Now.ToString());
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while parsing the reply, ends here with
                // false and the exception message as the report.
                strReport = ex.Message;
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 用保存的账号登录取Token
        /// </summary>
        public bool GetToken(TokenTypes t, out string strToken, out string getToken)
        {
            strToken = string.Empty;
            getToken = string.Empty;
            string strUser = CaliHelper.ReadIni_GetCaliTaskID("account", "");
            string strPassword = CaliHelper.ReadIni_GetCaliTaskID("password", "");
            // getToken receives ErpLogin's report text, not a token; the token itself comes back
            // in strToken. Missing ini keys default to empty strings.
            if (!ErpLogin(strUser, strPassword, out NsaapResponeType res, out getToken))
            {
                return false;
            }
            strToken = res.token;
            return true;
        }
    }
}
