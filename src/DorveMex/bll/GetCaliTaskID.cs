/*
 * Requests calibration task IDs from a remote calibration service for a batch of boxes, and logs
 * in to an ERP gateway for a token when the service refuses the request. GetCaliTaskID_Upload
 * builds one record per box from the box, the shared calibration config and CaliAssetCode.ini,
 * then posts them as JSON with the token read from GetCaliTaskID.ini. On success it stores the
 * main task ID and the per-channel sub-task IDs in each box's dicCaliTaskID. On an Unauthorized
 * reply it calls GetCaliTaskID_login, which writes a new token to that INI, then retries itself
 * once, limited by a counter field. Failures are logged, written under ErrorInfo and returned as
 * false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common;
using System.Threading;
using Common.Cail;
using RestSharp;
using System.Drawing.Printing;
using Common.Resource;
using Newtonsoft.Json;
using Common.Cail.Calculate;
using System.Net;
using ZwjList;

namespace DorveMex.BLL
{
    public class GetCaliTaskID
    {
        /// <summary>
        /// Set by the constructor; supplies the version title, both precision ranges and the
        /// calibration point settings for every upload record.
        /// </summary>
        private CaliSystemConfig _configCali = null;
        /// <summary>
        /// When true each record is sent with business_model 2, otherwise 1.
        /// </summary>
        public bool _isQuality;
        public GetCaliTaskID(Common.Cail.CaliSystemConfig torsalixConfig)
        {
            _configCali = torsalixConfig;
        }
        /// <summary>
        /// Every entry is copied, in order, into the kits list of each channel record.
        /// </summary>
        List<string> listMultiAsset = new List<string>();
        /// <summary>
        /// Maps a DevID to the "IP_xwjID" keys of boxes that have received a task ID; a key is
        /// added once per device and the map is kept across calls.
        /// </summary>
        Dictionary<ushort, List<string>> _dicDev_Xwjlist = new Dictionary<ushort, List<string>>();
        /// <summary>
        /// Re-login budget for GetCaliTaskID_Upload: login lowers it from 1 to 0, so a second
        /// Unauthorized reply during the retry fails instead of logging in again. The outer call
        /// then sets it back to 1.
        /// </summary>
        int _calltokentimes_GetTaskID = 1;
        private string _ERPToken = string.Empty;
        /// <summary>
        /// Holds the token from the last successful login; uploads read the token from the INI
        /// file, not from this property.
        /// </summary>
        public string ERPToken
        {
            get
            {
                return _ERPToken;
            }
            set
            {
                _ERPToken = value;
            }
        }
        /// <summary>
        /// ERP登录获取Token
        /// </summary>
        /// <returns></returns>
        public bool GetCaliTaskID_login()
        {
            try
            {
                // Spends the retry budget, so a login started from the Unauthorized path is not
                // repeated inside the retried upload.
                _calltokentimes_GetTaskID--;
                NsapLoginType nsaploginType = new NsapLoginType();
                // Account and password come from GetCaliTaskID.ini and are empty if the keys are
                // missing.
                nsaploginType.account = ReadIni_GetCaliTaskID("account", "");
                nsaploginType.password = ReadIni_GetCaliTaskID("password", "");
                nsaploginType.appKey = "YOUR_APP_KEY";

                string strPara = JsonConvert.SerializeObject(nsaploginType);
                string strUrl = WebRoot.Url("https://erpgateway.example/api/Check/Login");
                LogNC.LogHit(string.Format("ERP登录接口:{0}", strUrl));
                RestClient client = new RestClient(strUrl);
                client.Timeout = 3000;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", strPara, ParameterType.RequestBody);
                var response = client.Execute(request);
                // A reply that deserializes to null is logged as a network error together with the
                // HTTP status code.
                NsaapResponeType nsaapResponeType = JsonConvert.DeserializeObject<NsaapResponeType>(response.Content);
                if (nsaapResponeType != null)
                {
                    // The code field is parsed as an int, so a non-numeric code throws and the
                    // catch block returns false.
                    if (int.Parse(nsaapResponeType.code) == 200)
                    {
                        LogNC.LogHit(string.Format("ERP" + Resource.login + Resource.success + "," + Resource.ReturnMessage + ":{0}", nsaapResponeType.message));
                        _ERPToken = nsaapResponeType.token;
                        // The token is stored in the INI because GetCaliTaskID_Upload reads its
                        // X-Token header from there, including on the retry.
                        WriteIni_GetCaliTaskID("Token", nsaapResponeType.token);
                        WriteIni_GetCaliTaskID("StartTime", DateTime.Now.ToString());
                    }
                    else
                    {
                        LogNC.LogErr(string.Format("ERP" + Resource.login + Resource.failed + "," + Resource.ReturnMessage + ":{0}", nsaapResponeType.message));
                        return false;
                    }
                }
                else
                {
                    LogNC.LogErr(string.Format("ERP登录失败,返回码:{0},网络错误", response.StatusCode));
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

        /// <summary>
        /// Returns true only when every box got its IDs; listCailBox order matters because reply
        /// entries are matched to boxes by index.
        /// </summary>
        public bool GetCaliTaskID_Upload(List<CailBox> listCailBox)
        {
            try
            {
                List<GetCaliTaskIDUpload> listCailTask = new List<GetCaliTaskIDUpload>();
                foreach (CailBox cailbox in listCailBox)
                {
                    GetCaliTaskIDUpload getCaliTaskIDUpload = new GetCaliTaskIDUpload();
                    // The same INI values are read again for each box; a value that is not a valid
                    // long throws, and the whole call returns false.
                    string strToolConnTime = ReadIni_AssetCode("ToolConnTime", "");
                    string strMutiConnTime = ReadIni_AssetCode("MutiConnTime", "");
                    long nToolConnTime = 0;
                    long lMutiConnTime = 0;
                    if (!string.IsNullOrWhiteSpace(strToolConnTime))
                    {
                        nToolConnTime = long.Parse(strToolConnTime);
                    }
                    if (!string.IsNullOrWhiteSpace(strMutiConnTime))
                    {
                        lMutiConnTime = long.Parse(strMutiConnTime);
                    }
                    getCaliTaskIDUpload.work_clothes_online_time = nToolConnTime;
                    getCaliTaskIDUpload.multimeter_online_time = lMutiConnTime;
                    getCaliTaskIDUpload.production_code = cailbox.SerialNumber;
                    // One box without a serial number stops the whole batch before anything is
                    // sent.
                    if (string.IsNullOrWhiteSpace(getCaliTaskIDUpload.production_code))
                    {
                        string strLogFriendly = string.Format("获取校准任务ID失败:下位机{0}-{1}序列号为空", cailbox.DevID, cailbox.xwjID);
                        LogNC.LogErr(strLogFriendly);
                        WriteIni_GetCaliTaskID("ErrorInfo", strLogFriendly);
                        return false;
                    }
                    getCaliTaskIDUpload.task_type = 2;
                    getCaliTaskIDUpload.computer_name = System.Net.Dns.GetHostName();
                    getCaliTaskIDUpload.calibration_ver = _configCali.BtsTitleName;
                    List<CaliPointDetail> listCaliPointDetail = new List<CaliPointDetail>();
                    // Fills listCaliPointDetail by ref and returns the point count, which is
                    // narrowed to short.
                    short nCaliPoint = (short)CaliRTData_Upload.GetCaliPoints_CaliAccu(cailbox, _configCali, ref listCaliPointDetail);
                    getCaliTaskIDUpload.cali_point_set = nCaliPoint;
                    getCaliTaskIDUpload.cali_point_detail = listCaliPointDetail;
                    getCaliTaskIDUpload.business_model = _isQuality ? 2 : 1;
                    int nLogicNum = cailbox.LogicChannelNum;
                    List<CalitaskUpload_info> listCalitaskUpload_info = new List<CalitaskUpload_info>();
                    // Channels are numbered from 1 to LogicChannelNum, so a box with zero channels
                    // sends an empty works list.
                    for (int ii = 1; ii <= nLogicNum; ii++)
                    {
                        CalitaskUpload_info calitaskUpload_info = new CalitaskUpload_info();
                        calitaskUpload_info.mid_guid = cailbox.dev.ZwjGuid;
                        calitaskUpload_info.mid_ver = cailbox.dev.ZwjVer;
                        // The GUID bytes become upper-case hex with the dashes removed, e.g.
                        // {0x0A, 0xFF} gives "0AFF"; a null GUID gives "".
                        calitaskUpload_info.low_guid = cailbox.UniqueGUID != null ? BitConverter.ToString(cailbox.UniqueGUID).Replace("-", "") : "";
                        calitaskUpload_info.low_ver = BoxCalc.GetBoxVersionName(cailbox);
                        calitaskUpload_info.chl_id = ii;
                        calitaskUpload_info.kits = new List<string>();
                        for (int jj = 0; jj < listMultiAsset.Count(); jj++)
                        {
                            calitaskUpload_info.kits.Add(listMultiAsset[jj]);
                        }
                        listCalitaskUpload_info.Add(calitaskUpload_info);
                    }
                    getCaliTaskIDUpload.works = listCalitaskUpload_info;

                    string strAddr = ReadIni_AssetCode("Location", "");
                    getCaliTaskIDUpload.calibration_address = strAddr;
                    getCaliTaskIDUpload.current_precis_range = (float)_configCali.currentPrecisRange;
                    getCaliTaskIDUpload.voltage_precis_range = (float)_configCali.voltagePrecisRange;
                    // Only the exact string "EN" selects English; any other result, including
                    // null, is sent as "zh".
                    if (cailbox.DeviceLanguageIsChinese() == "EN")
                    {
                        getCaliTaskIDUpload.lang_set = "en";
                    }
                    else
                    {
                        getCaliTaskIDUpload.lang_set = "zh";
                    }
                    listCailTask.Add(getCaliTaskIDUpload);
                }
                // Reached only when listCailBox is empty, because every box either adds a record
                // or returns earlier.
                if (listCailTask.Count == 0)
                {
                    return false;
                }
                string strPara = JsonConvert.SerializeObject(listCailTask);
                string strUrl = WebRoot.Url("https://calibration.example/calibration/api/Calibration/v3/task_betch");
                LogNC.LogHit(string.Format("获取校准任务接口:{0}\n上传参数为:{1}", strUrl, strPara));
                // Enables TLS 1.0, 1.1 and 1.2 for the whole process before the request is made.
                ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
                RestClient client = new RestClient(strUrl);
                client.Timeout = 3000;
                var request = new RestRequest(Method.POST);
                string token = ReadIni_GetCaliTaskID("Token", "");
                request.AddHeader("X-Token", token);
                request.AddParameter("application/json", strPara, ParameterType.RequestBody);
                var response = client.Execute(request);
                // Deserialized before the status check so that the Unauthorized branch can include
                // the service message in its log.
                GetAllCaliTaskIDRes allCaliTaskIDRes = JsonConvert.DeserializeObject<GetAllCaliTaskIDRes>(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A non-zero counter means no login has been tried yet for this upload; see
                    // _calltokentimes_GetTaskID.
                    if (_calltokentimes_GetTaskID != 0)
                    {
                        if (!GetCaliTaskID_login())
                        {
                            _calltokentimes_GetTaskID = 1;
                            string strUrl2 = WebRoot.Url(string.Format("https://erpgateway.example/api/Check/Login"));
                            string strLogFriendly = string.Format("获取校准任务ID失败:ERP登录获取token失败,返回码:{0},返回信息:{1};接口地址:{2}", response.StatusCode, allCaliTaskIDRes != null ? allCaliTaskIDRes.message : "", strUrl2);
                            LogNC.LogErr(strLogFriendly);
                            WriteIni_GetCaliTaskID("ErrorInfo", strLogFriendly);
                            return false;
                        }
                        else
                        {
                            // The retry rebuilds and resends the whole batch with the new token,
                            // and its result becomes this call's result.
                            bool bRetry = GetCaliTaskID_Upload(listCailBox);
                            _calltokentimes_GetTaskID = 1;
                            return bRetry;
                        }
                    }
                    else
                    {
                        // Reached when the retried upload is refused again, so a second login is
                        // not attempted.
                        string strLogFriendly = string.Format("获取校准任务ID失败:ERP登录获取token失败,返回码:{0};接口地址:{1}", response.StatusCode, strUrl);
                        LogNC.LogErr(strLogFriendly);
                        WriteIni_GetCaliTaskID("ErrorInfo", strLogFriendly);
                        return false;
                    }
                }
                else
                {
                    if (allCaliTaskIDRes != null)
                    {
                        if (allCaliTaskIDRes.success)
                        {
                            // data[ii] is taken as the reply for listCailBox[ii]; a shorter data
                            // list throws and returns false, even if earlier boxes were already
                            // updated.
                            for (int ii = 0; ii < listCailBox.Count; ii++)
                            {
                                long nTaskID = allCaliTaskIDRes.data[ii].task_id;//主任务ID
                                LogNC.LogHit(string.Format("获取校准任务ID成功:{0}", nTaskID));
                                // Example: dev.IP "A" and xwjID 3 give the main key "A_3", and
                                // channel 2 of that box gets "A_3_2".
                                string strKey = string.Format("{0}_{1}", listCailBox[ii].dev.IP, listCailBox[ii].xwjID);
                                // A new dictionary replaces any IDs the box held from an earlier
                                // call.
                                listCailBox[ii].dicCaliTaskID = new Dictionary<string, long>();
                                listCailBox[ii].dicCaliTaskID.Add(strKey, nTaskID);
                                if (!_dicDev_Xwjlist.ContainsKey(listCailBox[ii].DevID))
                                {
                                    List<string> listXwjid = new List<string>();
                                    listXwjid.Add(strKey);
                                    _dicDev_Xwjlist.Add(listCailBox[ii].DevID, listXwjid);
                                }
                                else
                                {
                                    if (!_dicDev_Xwjlist[listCailBox[ii].DevID].Contains(strKey))
                                    {
                                        _dicDev_Xwjlist[listCailBox[ii].DevID].Add(strKey);
                                    }
                                }
                                int nLogicChlNum = listCailBox[ii].LogicChannelNum;
                                for (int jj = 0; jj < nLogicChlNum; jj++)
                                {
                                    string strSonKey = string.Format("{0}_{1}_{2}", listCailBox[ii].dev.IP, listCailBox[ii].xwjID, jj + 1);
                                    // Sub-tasks are matched by position, so sub_tasks[jj] is
                                    // stored for channel jj + 1; fewer sub-tasks than channels
                                    // throws.
                                    long nSonTaskID = allCaliTaskIDRes.data[ii].sub_tasks[jj].sub_task_id;//子任务ID
                                    listCailBox[ii].dicCaliTaskID.Add(strSonKey, nSonTaskID);
                                }
                            }
                        }
                        else
                        {
                            string strLogFriendly = string.Format("获取校准任务ID失败,返回信息:{0};接口地址:{1}", allCaliTaskIDRes.message, strUrl);
                            LogNC.LogErr(strLogFriendly);
                            WriteIni_GetCaliTaskID("ErrorInfo", strLogFriendly);
                            return false;
                        }
                    }
                    else
                    {
                        // A reply that cannot be read as the expected object, and is not
                        // Unauthorized, is reported as a network error with its status code.
                        string strLogFriendly = string.Format("获取校准任务ID失败, LIMS系统网络错误,返回码:{0};接口地址:{1}", response.StatusCode, strUrl);
                        LogNC.LogErr(strLogFriendly);
                        WriteIni_GetCaliTaskID("ErrorInfo", strLogFriendly);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Writes a key in the "BTS" section of GetCaliTaskID.ini in the directory returned by
        /// BTS.ConfigDir(); it stores the token, the login time and the last error.
        /// </summary>
        public void WriteIni_GetCaliTaskID(string strKey, string strValue)
        {
            IniFile.Write(BTS.ConfigDir() + @"\GetCaliTaskID.ini", "BTS", strKey, strValue);
        }
        public string ReadIni_GetCaliTaskID(string strKey, string strDefault)
        {
            return IniFile.Read(BTS.ConfigDir() + @"\GetCaliTaskID.ini", "BTS", strKey, strDefault, 1024);
        }
        /// <summary>
        /// Reads from CaliAssetCode.ini, which supplies the connection times and location for each
        /// upload.
        /// </summary>
        public string ReadIni_AssetCode(string strKey, string strDefault)
        {
            return IniFile.Read(BTS.ConfigDir() + @"\CaliAssetCode.ini", "BTS", strKey, strDefault, 1024);
        }
        public static string _strErr = string.Empty;
    }
}
