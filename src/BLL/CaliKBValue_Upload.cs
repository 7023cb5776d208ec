/*
 * Collects calibration KB coefficient records from callers into a locked queue, and a background
 * loop drains it once a second. The loop groups records by ZwjIP and Devid and posts each group as
 * one JSON batch to the sample_kb endpoint, with the X-Token read from GetCaliTaskID.ini. A group
 * that cannot be delivered is added to an in-memory list of payloads, which is serialized to a
 * file named after the last successful upload time. A second loop replays files whose names no
 * longer match that time, then deletes them. The constructor must run before both loops, because
 * every tip goes through the static _logInfo it sets.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.MAC;
using Common.New_Bramedor;
using Common.Resource;
using Common.Sn;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DorveMex.BLL
{
    /// <summary>
    /// All state and methods are static. The constructor only stores the tip logger, so the last
    /// instance created decides where every tip from both background loops goes.
    /// </summary>
    public class CaliKBValue_Upload
    {
        /// <summary>
        /// KBValue_Upload and RunThreadUpFailedKBData use this without a null check, so an instance
        /// must be constructed before they run.
        /// </summary>
        private static ITipLog _logInfo = null;
        public CaliKBValue_Upload(ITipLog logInfo)
        {
            _logInfo = logInfo;
        }


        #region 上传校准KB值 异步
        /// <summary>
        /// 上传KB值线程函数
        /// </summary>
        public static void RunThreadUploadKBValue()
        {
            try
            {
                // Runs as a thread body that loops forever, moving queued records into a local
                // list under the lock once a second and uploading them. The local list is not
                // cleared here because KBValue_Upload empties it in its finally block. Any
                // exception reaching the catches below ends the loop and the thread.
                BTS.RefreshLanguage(BTS.Language, null, false);
                List<KBValue> listReferData = new List<KBValue>();
                while (true)
                {
                    // Count is read without the lock only to skip locking when nothing is queued;
                    // records added after the copy stay queued for the next pass.
                    if (_listUploadKBValue.Count > 0)
                    {
                        lock (_lockUploadKBValue)
                        {
                            listReferData.AddRange(_listUploadKBValue);
                            _listUploadKBValue.Clear();
                        }
                    }

                    if (listReferData.Count > 0)
                    {
                        KBValue_Upload(listReferData);
                    }
                    System.Threading.Thread.Sleep(1000);//1s
                }
            }
            catch (ThreadAbortException Abex)
            {
                LogNC.LogErr(string.Format("RunThreadUploadKBValue 线程异常"));
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("RunThreadUploadKBValue {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// 上传KB值函数
        /// </summary>
        /// <param name="listOutPutData"></param>
        /// <returns></returns>
        public static bool KBValue_Upload(List<KBValue> listOutPutData)
        {
            try
            {
                // Records are batched per device. The key joins ZwjIP and Devid, so ZwjIP "A" with
                // Devid 3 gives key "A_3", and all its channels go in one request.
                var result = listOutPutData.GroupBy(f => f.ZwjIP + "_" + f.Devid);
                foreach (var item_dev in result)
                {
                    List<KBValue> itembox = item_dev.ToList();
                    //上传任务ID
                    GetKBValueUpload kbvalues = new GetKBValueUpload();
                    // The batch task_id is looked up in the first record's dicCaliTaskID under
                    // "ZwjIP_Devid"; if that key is absent, task_id keeps its default.
                    string guid_task_id_c = string.Format("{0}_{1}", itembox[0].ZwjIP, itembox[0].Devid);
                    if (itembox[0].dicCaliTaskID.ContainsKey(guid_task_id_c))
                        kbvalues.task_id = itembox[0].dicCaliTaskID[guid_task_id_c];

                    // 上传系数到校准平台
                    List<KBData> data = new List<KBData>();
                    foreach (KBValue item in item_dev)
                    {
                        KBData kb = new KBData();
                        // Each record gets a new GUID and a cail_count of 1. Its sub-task id is
                        // looked up under "ZwjIP_Devid_Chlid", for example "A_3_2" for channel 2.
                        string guid_sample = System.Guid.NewGuid().ToString("D");
                        kb.guid = guid_sample;
                        kb.cail_count = 1;
                        string guid_subtask_id_c = string.Format("{0}_{1}_{2}", item.ZwjIP, item.Devid, item.Chlid);
                        if (item.dicCaliTaskID.ContainsKey(guid_subtask_id_c))
                            kb.task_sub_id = item.dicCaliTaskID[guid_subtask_id_c];
                        // GetCaliType maps the local calibration type to the platform's state
                        // code, and unmapped types become 0.
                        byte byCaliPlatformType = GetCaliType(item.byCaliType);
                        kb.state = byCaliPlatformType;

                        //根据校准类型转换数据
                        kb.range = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.rangeVal);
                        kb.segment_id = item.segment_id;//量程段ID
                        kb.lowpoint_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.lowSetValue);////低点设置值
                        kb.highpoint_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.highSetValue);////高点设置值


                        // The AD and DA K and B coefficients are copied unchanged; only the range
                        // and set-point values go through the type-dependent display conversion.
                        kb.AD_B_value = item.lAD_B;
                        kb.AD_K_value = item.lAD_K;
                        kb.DA_B_value = item.lDA_B;
                        kb.DA_K_value = item.lDA_K;

                        // conclusion is 1 when the record has no error flag and 2 when it has one.
                        kb.conclusion = (byte)(item.bError == false ? 1 : 2);
                        kb.err_code = item.err_code;
                        // upd_dt is the record's StartTime as Unix milliseconds, not the upload
                        // time.
                        kb.upd_dt = ConvertDateTimeToUTC(item.StartTime);
                        data.Add(kb);
                    }

                    kbvalues.data = data;
                    string strSampleData = Newtonsoft.Json.JsonConvert.SerializeObject(kbvalues);
                    string url = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/sample_kb");
                    LogNC.LogHit(string.Format("上传KB值接口:{0}\n上传参数为:{1}", url, strSampleData));

                    #region MyRegion 
                    try
                    {
                        // SecurityProtocol is a process-wide setting, so this enables TLS 1.0 to
                        // 1.2 for every later ServicePointManager-based connection, not only this
                        // request.
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        RestSharp.RestClient cc = new RestSharp.RestClient(url);
                        cc.Timeout = 3000;
                        RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                        // The token is read fresh from GetCaliTaskID.ini for each batch, so any
                        // change to the stored Token takes effect on the next batch.
                        string token = ReadIni_GetCaliTaskID("Token", "");
                        request.AddHeader("X-Token", token);
                        request.AddParameter("application/json", strSampleData, ParameterType.RequestBody);
                        RestSharp.IRestResponse response_task = cc.Execute(request);
                        GetKBValueRes GetToken_res = Newtonsoft.Json.JsonConvert.DeserializeObject<GetKBValueRes>(response_task.Content);

                        // A 401 is checked before the parsed body. Whether or not
                        // CaliRTData_Upload.GetToken_login succeeds, the batch is not resent here:
                        // it is saved for the retry loop, and continue moves on to the next device
                        // group.
                        if (response_task.StatusCode == HttpStatusCode.Unauthorized)//Token无效，尝试重新登录
                        {
                            //重登陆
                            if (CaliRTData_Upload.GetToken_login() == false)
                            {
                                string strTipLog1 = string.Format(Resource.getTokenFailErpLoginFail);
                                _logInfo.SendTip(Leaver.SERIAL, strTipLog1);
                                SaveCaliUpFailedKBData(strSampleData);
                                continue;
                            }

                            //重新上传数据
                            SaveCaliUpFailedKBData(strSampleData);
                            continue;
                        }
                        else if (GetToken_res != null)
                        {
                            if (GetToken_res.success)
                            {
                                string strTipLog = string.Format(Resource1.caliCmdTipFormat8, kbvalues.task_id);
                                _logInfo.SendTip(Leaver.STEP, strTipLog);
                                // The success time is stored as KBValueTime. Changing it renames
                                // the file that SaveCaliUpFailedKBData writes next, which makes
                                // the previous file eligible for replay by
                                // RunThreadUpFailedKBData.
                                WriteIni_GetCaliTaskID("KBValueTime", DateTime.Now.ToString());
                            }
                            else
                            {
                                string strTipLog = string.Format(Resource1.caliCmdTipFormat9, GetToken_res.message);
                                _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                                SaveCaliUpFailedKBData(strSampleData);
                                continue;
                            }
                        }
                        else
                        {
                            string strTipLog = string.Format(Resource1.caliCmdTipFormat10, response_task.StatusCode);
                            _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                            SaveCaliUpFailedKBData(strSampleData);
                            continue;
                        }
                    }
                    catch (Exception e1)
                    {
                        string strTipLog = string.Format(Resource1.caliCmdTipFormat11, e1.ToString());
                        _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                        SaveCaliUpFailedKBData(strSampleData);
                        continue;
                    }
                    #endregion
                }
                // Returns true even when some groups failed, because those were saved and skipped
                // with continue; it returns false only when an exception escapes the per-group
                // handling.
                return true;
            }
            catch (Exception er1)
            {
                string strTipLog = string.Format(Resource1.caliCmdTipFormat11, er1.ToString());
                _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                return false;
            }
            finally
            {
                // Empties the caller's list in every case, which is how RunThreadUploadKBValue's
                // local list is reset after each pass.
                listOutPutData.Clear();
            }
        }

        private static object _lockSaveFailedKBData = new object();
        private static string CaliKBDataDir = BTS.ConfigDir() + "//CaliUpFailedKBValue";
        /// <summary>
        /// Holds every failed payload still pending. Each save rewrites the whole list to the
        /// current file, and a successful replay removes its entry.
        /// </summary>
        private static List<string> _listUpFailedKBData = new List<string>();
        /// <summary>
        /// 保存失败数据
        /// </summary>
        /// <param name="calidata"></param>
        public static void SaveCaliUpFailedKBData(string calidata)
        {
            try
            {
                lock (_lockSaveFailedKBData)
                {
                    if (!System.IO.Directory.Exists(CaliKBDataDir))
                    {
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CaliKBDataDir);
                        di.Create();
                    }
  
                    // The file name embeds the last KBValueTime as yyyyMMddHHmmss, or
                    // DateTime.MinValue formatted the same way when none is stored. All failures
                    // between two successful uploads therefore share one file.
                    DateTime dtTime = Convert.ToDateTime(ReadIni_GetCaliTaskID("KBValueTime", DateTime.MinValue.ToString()));
                    string strFilePath = CaliKBDataDir + string.Format("\\CaliKBData{0}.ini", dtTime.ToString("yyyyMMddHHmmss"));
                    // Identical JSON payloads are stored once, so resaving a payload that failed
                    // again does not duplicate it.
                    if (!_listUpFailedKBData.Contains(calidata))
                        _listUpFailedKBData.Add(calidata);
                    // The file is overwritten with the full pending list on each save, so it can
                    // also hold payloads from earlier files that have not yet been replayed
                    // successfully.
                    Serializer.SerializeBinary(_listUpFailedKBData, strFilePath, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
            }
        }

        private static object _lockUploadFailedKBData = new object();
        /// <summary>
        /// 上传失败数据线程函数
        /// </summary>
        public static void RunThreadUpFailedKBData()
        {
            try
            {
                // Runs as a thread body that scans the failed-data directory once a second.
                // Per-payload errors are caught and the payload is resaved, but an exception
                // outside that try, such as a failure reading a file, reaches the outer catch and
                // ends the loop.
                BTS.RefreshLanguage(BTS.Language, null, false);
                while (true)
                {
                    lock (_lockUploadFailedKBData)
                    {
                        if (System.IO.Directory.Exists(CaliKBDataDir))
                        {
                            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CaliKBDataDir);
                            foreach (System.IO.FileInfo fileitem in di.GetFiles())
                            {                                
                                List<string> files = new List<string>();
                                DateTime dtTime = Convert.ToDateTime(ReadIni_GetCaliTaskID("KBValueTime", DateTime.MinValue.ToString()));
                                string name = string.Format("CaliKBData{0}.ini", dtTime.ToString("yyyyMMddHHmmss"));
                                // Skips the file whose name matches the current KBValueTime,
                                // because that is the file SaveCaliUpFailedKBData currently writes
                                // to. It is replayed only after a later successful upload changes
                                // KBValueTime.
                                if(fileitem.Name!= name)
                                {
                                    files = Serializer.DeserializeBinary<List<string>>(CaliKBDataDir + "\\" + fileitem.Name, System.Text.Encoding.UTF8, "CaliRTData_Upload.RunThreadUpFailedKBData");
                                    foreach (string item in files)
                                    {
                                        string UpESAppearance = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/sample_kb");
                                        LogNC.LogHit(string.Format("上传离线KB值接口:{0}\n上传参数为:{1}", UpESAppearance, item));
                                        try
                                        {
                                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                            RestSharp.RestClient cc = new RestSharp.RestClient(UpESAppearance);
                                            cc.Timeout = 3000;
                                            RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                                            string token = ReadIni_GetCaliTaskID("Token", "");
                                            request.AddHeader("X-Token", token);
                                            request.AddParameter("application/json", item, ParameterType.RequestBody);
                                            // There is no re-login on a 401 here; the reply is
                                            // judged only by its parsed body.
                                            RestSharp.IRestResponse response_task = cc.Execute(request);
                                            GetKBValueRes GetToken_res = Newtonsoft.Json.JsonConvert.DeserializeObject<GetKBValueRes>(response_task.Content);
                                            if (GetToken_res != null)
                                            {
                                                if (GetToken_res.success)
                                                {
                                                    string strTipLog = string.Format(Resource.upOfflineKbValSuccess);
                                                    _logInfo.SendTip(Leaver.STEP, strTipLog);
                                                    lock (_lockSaveFailedKBData) { _listUpFailedKBData.Remove(item); }
                                                }
                                                else
                                                {
                                                    string strTipLog = string.Format(Resource1.caliCmdTipFormat12, GetToken_res.message);
                                                    _logInfo.SendTip(Leaver.SERIAL, strTipLog);

                                                    // A payload that fails again is written to the
                                                    // current file, so it waits for the next KBValueTime
                                                    // change before another attempt.
                                                    SaveCaliUpFailedKBData(item);
                                                }

                                            }
                                            else
                                            {
                                                string strTipLog = string.Format(Resource1.caliCmdTipFormat13, response_task.StatusCode);
                                                _logInfo.SendTip(Leaver.SERIAL, strTipLog);

                                                SaveCaliUpFailedKBData(item);
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            string strTipLog = string.Format(Resource1.caliCmdTipFormat14, e1.ToString());
                                            _logInfo.SendTip(Leaver.SERIAL, strTipLog);

                                            SaveCaliUpFailedKBData(item);
                                        }
                                    }
                                    //处理完成后，删除文件
                                    fileitem.Delete();
                                }
                            }
                        }
                    }
                    System.Threading.Thread.Sleep(1000);//1s
                }
            }
            catch (Exception ex)
            {
                string strTipLog = string.Format(Resource1.caliCmdTipFormat14, ex.ToString());
                _logInfo.SendTip(Leaver.SERIAL, strTipLog);
            }
        }




        private static object _lockUploadKBValue = new object();
        /// <summary>
        /// Queue that AddUploadKBValue fills from any thread and RunThreadUploadKBValue drains;
        /// both touch it under _lockUploadKBValue.
        /// </summary>
        private static List<KBValue> _listUploadKBValue = new List<KBValue>();

        /// <summary>
        /// 添加数据到线程上传队列列表
        /// </summary>
        /// <param name="listOutPutData"></param>
        public static void AddUploadKBValue(KBValue listOutPutData)
        {
            try
            {

                lock (_lockUploadKBValue)
                {
                    _listUploadKBValue.Add(listOutPutData);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("AddUploadKBValue {0}", ex.ToString()));
            }
        }
        #endregion
        #region 公有函数

        /// <summary>
        /// 校准类型转校准平台类型
        /// </summary>
        /// <param name="calitype"></param>
        /// <returns></returns>
        public static byte GetCaliType(byte calitype)
        {
            // Maps local type 17 to 1, 19 to 2, 18 to 3, 20 to 4 and 33 to 5; any other value
            // returns 0.
            switch (calitype)
            {
                case 17:
                    return 1;
                case 19:
                    return 2;
                case 18:
                    return 3;

                case 20:
                    return 4;

                case 33:
                    return 5;
                default:
                    return 0;
            }
        }
        //时间转毫秒时间戳
        public static long ConvertDateTimeToUTC(DateTime time)
        
        {
            // Gives milliseconds since the Unix epoch. The epoch is shifted to local time before
            // subtracting, so a local time argument gives the Unix timestamp.
            return Convert.ToInt64((time - TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0))).TotalMilliseconds);

        }

        /// <summary>
        /// 读(本地配置文件)
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string ReadIni_GetCaliTaskID(string strKey, string strDefault)
        {
            // Token, KBValueTime and the other keys live in the BTS section of GetCaliTaskID.ini,
            // which this read shares with the writer below.
            return IniFile.Read(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS",
                strKey, strDefault, 1024);
        }

        /// <summary>
        /// 写(本地配置文件)
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValue"></param>
        public static void WriteIni_GetCaliTaskID(string strKey, string strValue)
        {
            // Writes into the same file and section that ReadIni_GetCaliTaskID reads, so a value
            // written here is seen by the next read.
            IniFile.Write(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS",
                strKey, strValue);
        }
        #endregion
    }
}
