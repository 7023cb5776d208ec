/*
 * Collects calibration records produced elsewhere, turns them into sample payloads and posts them
 * to a calibration web service, keeping any payload that fails in a local store so it can be sent
 * again later. AddUploadRTData queues records under a lock. A background loop in
 * RunThreadUploadRTData drains that queue once a second and hands each batch to RTData_Upload,
 * which groups the records by device, numbers them and sends one request per group. The JSON of a
 * failed request goes to SaveCaliUpFailedData, and a second loop, RunThreadUpFailedData, resends
 * stored payloads from every file except the one currently being written. Credentials, the login
 * token and the last-success time live in one ini file shared by these paths, and an instance must
 * be constructed first so the static logger used by the upload, login and resend code is assigned.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using Network;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DorveMex.BLL
{
    /// <summary>
    /// All state is static, so every instance shares one queue, one failed-data list and one
    /// logger; the constructor only supplies the logger.
    /// </summary>
    public class CaliRTData_Upload
    {
        /// <summary>
        /// Receives tips from the upload, login and resend paths; each construction overwrites it,
        /// so the logger of the most recently constructed instance is the one used.
        /// </summary>
        static ITipLog _logInfo = null;
        public CaliRTData_Upload(ITipLog logInfo)
        {
            _logInfo = logInfo;
        }
       
        /// <summary>
        /// Guards _listUploadRTData between producers calling AddUploadRTData and the draining
        /// loop.
        /// </summary>
        static object _lockUploadRTData = new object();
        /// <summary>
        /// Records waiting to be sent; the loop copies them out and empties this list in the same
        /// locked step, so no record is taken twice.
        /// </summary>
        static List<CaliGridDate> _listUploadRTData = new List<CaliGridDate>();
        /// <summary>
        /// Meant to run forever on its own thread: each pass moves queued records into a local
        /// batch, uploads it, then waits one second. A ThreadAbortException ends it quietly; any
        /// other exception that escapes is logged and the loop stops.
        /// </summary>
        public static void RunThreadUploadRTData()
        {
            try
            {
                BTS.RefreshLanguage(BTS.Language);

                // Batch buffer reused across passes; RTData_Upload empties it in its finally
                // block, so each pass starts with only the newly drained records.
                List<CaliGridDate> listOutPutData = new List<CaliGridDate>();
                // Per task_sub_id sequence counters that live as long as this thread, so seq_id
                // keeps climbing across batches instead of restarting at 1.
                Dictionary<long, short> dicSeqId = new Dictionary<long, short>();

                while (true)
                {
                    // Cheap check before taking the lock; a record added just after it is picked
                    // up on the next pass.
                    if (_listUploadRTData.Count > 0)
                    {
                        lock (_lockUploadRTData)
                        {
                            listOutPutData.AddRange(_listUploadRTData);
                            _listUploadRTData.Clear();
                        }
                    }

                    if (listOutPutData.Count > 0)
                    {
                        // The bool result is not used; whatever the outcome, the batch list comes
                        // back empty.
                        RTData_Upload(listOutPutData, ref dicSeqId);
                    }
                    // Sets the pace: records queued during the sleep go out together in the next
                    // batch, about one second later.
                    Thread.Sleep(1000);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // This catch sits outside the while loop, so reaching it ends the uploading
                // thread.
                LogNC.LogErr($"RunThreadUploadRTData {ex.ToString()}");
            }
        }

        /// <summary>
        /// Logs in with credentials read from the ini file and stores the returned token and the
        /// login time there for later X-Token headers. Returns true only when the reply parses and
        /// its code is 200. A null reply, any other code, or any exception, including a code that
        /// is not a number, sends a tip and returns false.
        /// </summary>
        public static bool GetToken_login()
        {
            try
            {
                NsapLoginType nsapLoginType = new NsapLoginType()
                {
                    account = ReadIni_GetCaliTaskID("account"),
                    password = ReadIni_GetCaliTaskID("password"),
                    appKey = "YOUR_APP_KEY"
                };
                string posJson = JsonConvert.SerializeObject(nsapLoginType);

                string strUrl = WebRoot.Url($"https://gateway.example/api/Check/Login");
                LogNC.LogHit("ERP登录接口:" + strUrl);
                RestClient client = new RestClient(strUrl);
                // Timeout is in milliseconds.
                client.Timeout = 3000;
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", posJson, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                NsaapResponeType nsaapResponeType = JsonConvert.DeserializeObject<NsaapResponeType>(response.Content);

                if (nsaapResponeType != null)
                {
                    // int.Parse throws on a missing or non-numeric code, and the catch below turns
                    // that into a false result.
                    if (int.Parse(nsaapResponeType.code) == 200)
                    {
                        LogNC.LogHit(string.Format($"ERP" + Resource.login + Resource.success + "," + Resource.ReturnMessage + ":{0}", nsaapResponeType.message));
                        // Upload requests read this Token key from the ini file each time, so a
                        // new login takes effect on the next request.
                        WriteIni_GetCaliTaskID("Token", nsaapResponeType.token);
                        WriteIni_GetCaliTaskID("StartTime", DateTime.Now.ToString());
                    }
                    else
                    {
                        var errMsg = string.Format($"ERP" + Resource.login + Resource.failed + "," + Resource.ReturnMessage + ":{0}", nsaapResponeType.message);
                        _logInfo.SendTip(Leaver.Utility, errMsg);
                        return false;
                    }
                }

                else
                {
                    // The reply did not parse into a response object, so the HTTP status code is
                    // reported instead of a server message.
                    var errMsg = string.Format(Resource1.erpLoginFail, response.StatusCode);
                    _logInfo.SendTip(Leaver.Utility, errMsg);
                    return false;
                }
                return true;

            }
            catch (Exception e)
            {
                _logInfo.SendTip(Leaver.Utility, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Turns one batch into sample payloads and posts one request per device group. Records
        /// with cali_action 3 expand into one sample per reading in listMeterValue; every other
        /// record gives one sample. When a group's send fails, that group's JSON is stored via
        /// SaveCaliUpFailedData and the next group is tried. Returns false only when an exception
        /// escapes the per-group send handling, and always empties listOutPutData before returning.
        /// </summary>
        public static bool RTData_Upload(List<CaliGridDate> listOutPutData, ref Dictionary<long, short> dicSeqId)
        {
            try
            {
                // The group key is IP and device joined by an underscore; for example IP A with
                // device 2 gives "A_2". The same string is the key used to look up the group's
                // task id.
                var groupByDev = listOutPutData.GroupBy(f => $"{f.IP}_{f.Dev}").ToList();
                foreach (var tb in groupByDev)
                {
                    var RTDataGroup = tb.ToList();
                    GetRtSampleValueUpload upload = new GetRtSampleValueUpload();

                    string boxsubID = $"{RTDataGroup[0].IP}_{RTDataGroup[0].Dev}";
                    // Stays 0 when the box holds no task id for this group; after the tip the
                    // request is still built and sent with task_id 0.
                    long CaliTaskId = 0;
                    if (RTDataGroup[0].caliChl.Box.dicCaliTaskID.ContainsKey(boxsubID))
                    {
                        CaliTaskId = RTDataGroup[0].caliChl.Box.dicCaliTaskID[boxsubID];
                    }

                    if (CaliTaskId == 0)
                    {
                        var errMsg = string.Format(Resource.uploadDataFailGetCaliTaskId0 );
                        _logInfo.SendTip(Leaver.Utility, errMsg);
                    }
                    upload.task_id = CaliTaskId;


                    List<RtSampleValue> values = new List<RtSampleValue>();

                    foreach (CaliGridDate item in RTDataGroup)
                    {
                        // Action 3 records carry several readings and take the expanding branch
                        // below; every other action uses the single MeterValue and ShowValue.
                        if (item.cali_action != 3)
                        {
                            RtSampleValue value = new RtSampleValue();
                            value.guid = Guid.NewGuid().ToString("D"); ;
                            value.cail_count = item.cali_count;
                            string taskId_sub = $"{item.IP}_{item.Dev}_{item.ChlID}";

                            if (item.caliChl.Box.dicCaliTaskID.ContainsKey(taskId_sub))
                            {
                                value.task_sub_id = item.caliChl.Box.dicCaliTaskID[taskId_sub];
                            }

                            // seq_id numbering: the first sample for a task_sub_id gets 1 and each
                            // later one adds 1, across every group and batch sharing dicSeqId. For
                            // example, two samples in this batch and one in the next get 1, 2 and
                            // 3.
                            if (!dicSeqId.ContainsKey(value.task_sub_id))
                            {
                                dicSeqId.Add(value.task_sub_id, 1);
                            }
                            else
                            {
                                dicSeqId[value.task_sub_id]++;
                            }

                            value.seq_id = dicSeqId[value.task_sub_id];
                            value.action = item.cali_action;
                            // state is the 1 to 5 code from GetCaliType, or 0 for an unrecognised
                            // step.
                            byte checktype = GetCaliType(item.byCaliType);
                            value.state = checktype;
                            value.range = item.dRangeVal;
                            value.control_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.SetValue);

                            value.measured_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.MeterValue);
                            value.sampling_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.ShowValue);
                            // 1 means no error and forces err_code to 0; 2 means bError was set,
                            // and the record's own err_code is sent.
                            value.conclusion = item.bError ? (byte)2 : (byte)1;
                            //无异常时error code是0
                            if (value.conclusion == 1)
                            {
                                value.err_code = 0;
                            }
                            else
                            {
                                value.err_code = item.err_code;
                            }
                            // Start time as Unix milliseconds; see ConvertDateTimeToUTC.
                            value.upd_dt = ConvertDateTimeToUTC(item.StartTime);

                            value.temperature = (float)item.Temperature;
                            value.rh = (float)item.Humidity;
                            //1点取样时无采样次数
                            if (!item.IsMoreSampling)
                            {
                                value.rtt = 0;
                            }
                            // cali_point is looked up by the resolved sub id in the record's own
                            // map and is left unset when the id is absent.
                            if (item.DicCaliTaskPoint.ContainsKey(value.task_sub_id))
                            {
                                value.cali_point = item.DicCaliTaskPoint[value.task_sub_id];
                            }

                            // Control value as a percentage of the range, rounded to two places;
                            // for example, control 2.5 on a range of 5 gives 50.00.
                            var cali_scale = Math.Round((value.control_value * 100) / item.dRangeVal, 2);

                            value.cali_scale = cali_scale;
                            values.Add(value);
                        }
                        else
                        {
                            // One sample per reading; listshowValue is read with the same index i,
                            // so it must hold at least as many entries as listMeterValue.
                            for (int i = 0; i < item.listMeterValue.Count(); i++)
                            {
                                RtSampleValue rtSampleValue = new RtSampleValue();
                                rtSampleValue.guid = Guid.NewGuid().ToString("D");
                                rtSampleValue.cail_count = item.cali_count;
                                string task_sub_id = $"{item.IP}_{item.Dev}_{item.ChlID}";

                                long taskId_sub = 0;
                                if (item.caliChl.Box.dicCaliTaskID.ContainsKey(task_sub_id))
                                {
                                    taskId_sub = item.caliChl.Box.dicCaliTaskID[task_sub_id];
                                }
                                // Unlike the single-sample branch, a missing sub id is reported
                                // here, once per reading, and the sample is sent with task_sub_id
                                // 0.
                                if (taskId_sub == 0)
                                {
                                    var errMsg = string.Format(Resource.uploadDataFailGetCaliTaskId0 );
                                    _logInfo.SendTip(Leaver.Utility, errMsg);
                                }

                                rtSampleValue.task_sub_id = taskId_sub;

                                if (!dicSeqId.ContainsKey(rtSampleValue.task_sub_id))
                                {
                                    dicSeqId.Add(rtSampleValue.task_sub_id, 1);
                                }
                                else
                                {
                                    dicSeqId[rtSampleValue.task_sub_id]++;
                                }

                                rtSampleValue.seq_id = dicSeqId[rtSampleValue.task_sub_id];
                                rtSampleValue.action = item.cali_action;
                                byte checktype = GetCaliType(item.byCaliType);
                                rtSampleValue.state = checktype;
                                rtSampleValue.range = item.dRangeVal;
                                rtSampleValue.control_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.SetValue);

                                rtSampleValue.measured_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.listMeterValue[i]);
                                rtSampleValue.sampling_value = CaliType.byCaliTypeDisplayValue(item.byCaliType, item.listshowValue[i]);
                                rtSampleValue.conclusion = item.bError ? (byte)2 : (byte)1;
                                //无异常时error code是0
                                if (rtSampleValue.conclusion == 1)
                                {
                                    rtSampleValue.err_code = 0;
                                }
                                else
                                {
                                    rtSampleValue.err_code = item.err_code;
                                }
                                rtSampleValue.upd_dt = ConvertDateTimeToUTC(item.StartTime);

                                rtSampleValue.temperature = (float)item.Temperature;
                                rtSampleValue.rh = (float)item.Humidity;
                                //1点取样时无采样次数
                                if (!item.IsMoreSampling)
                                {
                                    rtSampleValue.rtt = 0;
                                }
                                else
                                {
                                    // With multi-sampling, rtt numbers the readings from 1; for
                                    // example, three readings give rtt 1, 2 and 3 with consecutive
                                    // seq_id values.
                                    rtSampleValue.rtt = (short)(i + 1);
                                }
                                if (item.DicCaliTaskPoint.ContainsKey(rtSampleValue.task_sub_id))
                                {
                                    rtSampleValue.cali_point = item.DicCaliTaskPoint[rtSampleValue.task_sub_id];
                                }

                                var cali_scale = Math.Round((rtSampleValue.control_value * 100) / item.dRangeVal, 2);

                                rtSampleValue.cali_scale = cali_scale;
                                values.Add(rtSampleValue);
                            }
                        }
                    }
                    // The whole group goes out in one request; posJson is also the exact text
                    // stored for resending if the request fails.
                    upload.data = values;
                    string posJson = JsonConvert.SerializeObject(upload);
                    string strUrl = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/v4/sample");
                    LogNC.LogHit($"上传实时数据接口:{strUrl}\n上传参数为:{posJson}");
                    try
                    {
                        // Set process-wide before each call so the HTTPS request may negotiate TLS
                        // 1.0, 1.1 or 1.2.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        RestClient client = new RestClient(strUrl);
                        client.Timeout = 3000;
                        RestRequest request = new RestRequest(Method.POST);
                        // Read from the ini file on every request, so a token written by
                        // GetToken_login is used from the next request on.
                        string token = ReadIni_GetCaliTaskID("Token");
                        request.AddHeader("X-Token", token);
                        request.AddParameter("application/json", posJson, ParameterType.RequestBody);
                        IRestResponse response = client.Execute(request);
                        // Parsed before the status is checked; a body that is not valid JSON
                        // throws into the catch below, which stores the payload.
                        GetRtSampleValueRes resss = JsonConvert.DeserializeObject<GetRtSampleValueRes>(response.Content);

                        // On 401 a new login is tried, but this group is not resent now. With or
                        // without a new token, its JSON is stored and the resend loop posts it
                        // later with whatever token the ini file then holds.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            if (!GetToken_login())
                            {
                                var errMsg = string.Format(Resource.getTokenFailErpLoginFail);
                                _logInfo.SendTip(Leaver.Utility, errMsg);

                                CaliRTData_Upload.SaveCaliUpFailedData(posJson);

                                continue;
                            }
                            CaliRTData_Upload.SaveCaliUpFailedData(posJson);
                            continue;
                        }
                        else
                        {
                            if (resss != null)
                            {
                                if (resss.success)
                                {
                                    var errMsg = string.Format(Resource1.caliCmdTipFormat1 , upload.task_id);
                                    _logInfo.SendTip(Leaver.Info, errMsg);
                                    // RTDataTime records the last successful upload.
                                    // SaveCaliUpFailedData and the resend loop build the active
                                    // failed-data file name from it, so this write also changes
                                    // which file new failures go into.
                                    WriteIni_GetCaliTaskID("RTDataTime", DateTime.Now.ToString());
                                }
                                else
                                {
                                    var errMsg = string.Format(Resource1.caliCmdTipFormat2 , resss.message);
                                    _logInfo.SendTip(Leaver.Utility, errMsg);
                                    CaliRTData_Upload.SaveCaliUpFailedData(posJson);
                                    continue;
                                }

                            }
                            else
                            {
                                var errMsg = string.Format(Resource1.caliCmdTipFormat3, response.StatusCode);
                                _logInfo.SendTip(Leaver.Utility, errMsg);
                                CaliRTData_Upload.SaveCaliUpFailedData(posJson);
                                continue;
                            }


                        }

                    }
                    catch (Exception ex)
                    {
                        // A network or parsing failure for one group is reported and its payload
                        // stored, and the remaining groups are still sent.
                        string msg = string.Format(Resource1.caliCmdTipFormat4, ex.ToString());
                        _logInfo.SendTip(Leaver.Utility, msg);
                        CaliRTData_Upload.SaveCaliUpFailedData(posJson);
                        continue;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the per-group send, such as while building
                // samples; groups not yet sent are not stored, and finally still clears the batch.
                string msg = string.Format(Resource1.caliCmdTipFormat4, ex.ToString());
                _logInfo.SendTip(Leaver.Utility, msg);
                return false;
            }
            finally
            {
                // Empties the caller's list in every outcome; this is how RunThreadUploadRTData's
                // batch buffer is reset.
                listOutPutData.Clear();
            }
        }

        /// <summary>
        /// Appends one CaliPointDetail per calibration point of the box to listCaliPointDetail,
        /// without clearing it first, and returns a point count. Common boxes contribute voltage
        /// (mode 1) and DVol (mode 2) points at range index 0, then current (mode 3) and DCur (mode
        /// 4) points for each selected range. Backup boxes contribute only AuxDigi points (mode 5).
        /// Each step is included when PrecisDefault or that step's own PrecTypeSel flag is set. On
        /// an exception it logs and returns 0, and entries already appended stay in the list.
        /// </summary>
        public static int GetCaliPoints_CaliAccu(CailBox Box, CaliSystemConfig configCali, ref List<CaliPointDetail> listCaliPointDetail)
        {
            try
            {
                int pointCount = 0;
                CaliPeriod caliPeriod = new CaliPeriod();
                List<double> listValue = new List<double>();

                if (Box.boxType == CailEnum.BoxType.COMMON)
                {
                    if (configCali.PrecisDefault || configCali.PrecTypeSel.bCV)
                    {
                        if (caliPeriod.GetAdjustPrec(configCali, Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_Vol, out listValue, 1))
                        {
                            pointCount += listValue.Count;
                        }
                        foreach (var item in listValue)
                        {
                            CaliPointDetail caliPoint = new CaliPointDetail();
                            caliPoint.cali_mode = 1;
                            caliPoint.cali_range = BoxCalc.GetRangeVal2(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_Vol);
                            // The scale is the point value as a percentage of the range, rounded
                            // to two places; for example, 2.0 on a range of 5 gives 40.00.
                            var cali_scale = Math.Round((item * 100) / BoxCalc.GetRangeVal(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_Vol), 2);
                            caliPoint.cali_scale = cali_scale;
                            listCaliPointDetail.Add(caliPoint);
                        }
                    }


                    if (configCali.PrecisDefault || configCali.PrecTypeSel.bDV)
                    {
                        if (caliPeriod.GetAdjustPrec(configCali, Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_DVol, out listValue, 1))
                        {
                            pointCount += listValue.Count;
                        }
                        foreach (var item in listValue)
                        {
                            CaliPointDetail caliPoint = new CaliPointDetail();
                            caliPoint.cali_mode = 2;
                            caliPoint.cali_range = BoxCalc.GetRangeVal2(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_DVol);
                            var cali_scale = Math.Round((item * 100) / BoxCalc.GetRangeVal(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_Vol), 2);
                            caliPoint.cali_scale = cali_scale;
                            listCaliPointDetail.Add(caliPoint);
                        }


                    }

                    // CCRangeHigh keys are zero-based range indexes, while
                    // listCaliAccuNeedCaliRange holds one-based numbers, hence key + 1; for
                    // example, key 0 is included when the list contains 1.
                    foreach (var item in Box.CCRangeHigh)
                    {
                        int key = item.Key;
                        if (configCali.listCaliAccuNeedCaliRange.Contains(key + 1))
                        {
                            if (configCali.PrecisDefault || configCali.PrecTypeSel.bCC)
                            {
                                if (caliPeriod.GetAdjustPrec(configCali, Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_Cur, out listValue, 1))
                                {
                                    pointCount += listValue.Count;
                                }
                                foreach (var item1 in listValue)
                                {
                                    CaliPointDetail caliPoint = new CaliPointDetail();
                                    caliPoint.cali_mode = 3;
                                    caliPoint.cali_range = BoxCalc.GetRangeVal2(Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_Cur);
                                    var cali_scale = Math.Round((item1 * 100) / BoxCalc.GetRangeVal(Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_Cur), 2);
                                    caliPoint.cali_scale = cali_scale;
                                    listCaliPointDetail.Add(caliPoint);
                                }

                            }
                            if (configCali.PrecisDefault || configCali.PrecTypeSel.bDC)
                            {
                                if (caliPeriod.GetAdjustPrec(configCali, Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_DCur, out listValue, 1))
                                {
                                    pointCount += listValue.Count;
                                }
                                foreach (var item2 in listValue)
                                {
                                    CaliPointDetail caliPoint = new CaliPointDetail();
                                    caliPoint.cali_mode = 4;
                                    caliPoint.cali_range = BoxCalc.GetRangeVal2(Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_DCur);
                                    var cali_scale = Math.Round((item2 * 100) / BoxCalc.GetRangeVal(Box, key, (byte)CAIL_STEP_NAME.CAIL_Step_Cur), 2);
                                    caliPoint.cali_scale = cali_scale;
                                    listCaliPointDetail.Add(caliPoint);
                                }
                            }
                        }

                    }
                } 
                else if (Box.boxType == CailEnum.BoxType.BACK_UP)
                {
                    // Backup boxes have only the auxiliary step, taken at range index 0.
                    if (configCali.PrecisDefault || configCali.PrecTypeSel.bAuxDV)
                    {
                        if (caliPeriod.GetAdjustPrec(configCali, Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_AuxDigi, out listValue, 1))
                        {
                            pointCount += listValue.Count;
                        }
                        foreach (var item in listValue)
                        {
                            CaliPointDetail caliPoint = new CaliPointDetail();
                            caliPoint.cali_mode = 5;
                            caliPoint.cali_range = BoxCalc.GetRangeVal2(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_AuxDigi);
                            var cali_scale = Math.Round((item * 100) / BoxCalc.GetRangeVal(Box, 0, (byte)CAIL_STEP_NAME.CAIL_Step_AuxDigi), 2);
                            caliPoint.cali_scale = cali_scale;
                            listCaliPointDetail.Add(caliPoint);
                        }
                    }
                }

                return pointCount;
            }
            catch (Exception ex)
            {
                // Logged only; the caller gets 0 and cannot tell this apart from a box with no
                // selected points.
                LogNC.LogErr(ex.ToString());
                return 0;
            }
        }


        /// <summary>
        /// Can be called from any thread; the record is only queued and is sent by the next pass of
        /// RunThreadUploadRTData.
        /// </summary>
        public static void AddUploadRTData(CaliGridDate listOutPutData)
        {
            try
            {
                lock (_lockUploadRTData)
                {

                    _listUploadRTData.Add(listOutPutData);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr($"AddUploadRTData {ex.ToString()}");
            }
        }
        /// <summary>
        /// Maps a step code to the numeric state sent with each sample: voltage 1, DVol 2, current
        /// 3, DCur 4, AuxDigi 5, and 0 for anything else. GetCaliPoints_CaliAccu uses the same
        /// numbers as cali_mode.
        /// </summary>
        public static byte GetCaliType(byte calitype)
        {
            switch (calitype)
            {
                case (byte)CAIL_STEP_NAME.CAIL_Step_Vol:
                    return 1;
                case (byte)CAIL_STEP_NAME.CAIL_Step_DVol:
                    return 2;
                case (byte)CAIL_STEP_NAME.CAIL_Step_Cur:
                    return 3;
                case (byte)CAIL_STEP_NAME.CAIL_Step_DCur:
                    return 4;
                case (byte)CAIL_STEP_NAME.CAIL_Step_AuxDigi:
                    return 5;
                default:
                    return 0;
            }

        }

        /// <summary>
        /// The epoch is converted to local time before subtracting, so a local time becomes Unix
        /// milliseconds; for example, at UTC+8 the epoch appears as 08:00 local, and a local time
        /// one second after that gives 1000.
        /// </summary>
        public static long ConvertDateTimeToUTC(DateTime time)
        {
            //1970年至今,总共多少毫秒
            return Convert.ToInt64((time - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0))).TotalMilliseconds);
        }
        /// <summary>
        /// Writes one key in section BTS of GetCaliTaskID.ini in the config directory. That file
        /// holds the credentials, Token, StartTime and RTDataTime shared by the upload paths.
        /// </summary>
        public static void WriteIni_GetCaliTaskID(string strKey, string strValue)
        {        
            string strFilename = BTS.ConfigDir() + "\\GetCaliTaskID.ini";
            IniFile.Write(strFilename, "BTS", strKey, strValue);
        }
        /// <summary>
        /// Returns strDefault when the key is absent; ini_size is passed to the read as its buffer
        /// size.
        /// </summary>
        public static string ReadIni_GetCaliTaskID(string strKey, string strDefault = "")
        {
            string strFilename = BTS.ConfigDir() + "\\GetCaliTaskID.ini";
            int ini_size = 1024;
            string strRead = IniFile.Read(strFilename, "BTS", strKey, strDefault, ini_size);
            return strRead;
        }

        /// <summary>
        /// Folder holding files of payloads that could not be sent.
        /// </summary>
        static string CaliDataDir = BTS.ConfigDir() + "//CaliUpFailedData";
        /// <summary>
        /// Serialises passes of the resend loop; only that loop takes it.
        /// </summary>
        static object _lockUploadFailedData = new object();
        /// <summary>
        /// Guards _listUpFailedData and the file writes, shared by SaveCaliUpFailedData and the
        /// resend loop's removals.
        /// </summary>
        static object _lockSaveFailedData = new object();
        /// <summary>
        /// In-memory list of unsent payloads for this process; every save writes the whole list, so
        /// it matches the current file's content.
        /// </summary>
        static List<string> _listUpFailedData = new List<string>();
        /// <summary>
        /// Adds one JSON payload to the pending list, skipping an exact duplicate, and rewrites the
        /// file named after the last successful upload time. Errors, including an unparsable date
        /// in the ini file, are only logged.
        /// </summary>
        public static void SaveCaliUpFailedData(string calidata)
        {
            try
            {
                lock (_lockSaveFailedData)
                {
                    if (!System.IO.Directory.Exists(CaliDataDir))
                    {
                        DirectoryInfo dir = new DirectoryInfo(CaliDataDir);
                        dir.Create();
                    }

                    // With no RTDataTime saved yet, DateTime.MinValue is turned into text and
                    // parsed back, which gives the name CaliRTData00010101000000.ini.
                    DateTime time = Convert.ToDateTime(ReadIni_GetCaliTaskID("RTDataTime", DateTime.MinValue.ToString()));
                    string filepath = CaliDataDir + $"\\CaliRTData{time.ToString("yyyyMMddHHmmss")}.ini";
                    if (!_listUpFailedData.Contains(calidata))
                        _listUpFailedData.Add(calidata);
                    // Rewrites the file with the full list each time, so entries removed after a
                    // successful resend drop out at the next save.
                    Serializer.SerializeBinary(_listUpFailedData, filepath, Encoding.UTF8);
                }



            }
            catch (Exception e)
            {
                LogFile.LogErr(e.ToString());
            }
        }

        /// <summary>
        /// Runs forever on its own thread, once a second, resending payloads stored by
        /// SaveCaliUpFailedData. The file named for the current RTDataTime is skipped because new
        /// failures are still written there; it becomes eligible once a successful real-time upload
        /// changes RTDataTime. Each eligible file is posted entry by entry and then deleted, and
        /// entries that fail again are saved into the current file. An exception outside the
        /// per-entry handling ends the loop.
        /// </summary>
        public static void RunThreadUpFailedData()
        {
            try
            {
                BTS.RefreshLanguage(BTS.Language);
                while (true)
                {

                    lock (_lockUploadFailedData)
                    {
                        if (System.IO.Directory.Exists(CaliDataDir))
                        {
                            DirectoryInfo TheFolder = new DirectoryInfo(CaliDataDir);
                            foreach (FileInfo NextFolder in TheFolder.GetFiles())
                            {
                                List<string> list = new List<string>();
                                // Recomputed for every file, so a change of RTDataTime during a
                                // pass takes effect at once.
                                DateTime time = Convert.ToDateTime(ReadIni_GetCaliTaskID("RTDataTime", DateTime.MinValue.ToString()));
                                string name = $"CaliRTData{time.ToString("yyyyMMddHHmmss")}.ini";
                                if (NextFolder.Name != name)
                                {


                                    list = Serializer.DeserializeBinary<List<string>>(CaliDataDir + "\\" + NextFolder.Name, Encoding.UTF8, "CaliRTData_Upload.RunThreadUpFailedData");
                                    foreach (var json in list)
                                    {
                                        string strUrl = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/v4/sample");
                                        LogNC.LogHit(string.Format(Resource2.caliCmdTipFormat1, strUrl, json));
                                        try
                                        {
                                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                            RestClient client = new RestClient(strUrl);
                                            client.Timeout = 3000;
                                            RestRequest request = new RestRequest(Method.POST);

                                            string token = ReadIni_GetCaliTaskID("Token");
                                            request.AddHeader("X-Token", token);
                                            request.AddParameter("application/json", json, ParameterType.RequestBody);
                                            IRestResponse response = client.Execute(request);
                                            GetRtSampleValueRes resss = JsonConvert.DeserializeObject<GetRtSampleValueRes>(response.Content);
                                            if (resss != null)
                                            {
                                                if (resss.success)
                                                {
                                                    var errMsg = string.Format(Resource.upOfflineDataSuccess );
                                                    _logInfo.SendTip(Leaver.Info, errMsg);
                                                    lock (_lockSaveFailedData)
                                                    {
                                                        // Removes the payload from the in-memory list so the
                                                        // next save does not write it back.
                                                        _listUpFailedData.Remove(json);
                                                    }
                                                }
                                                else
                                                {
                                                    var errMsg = string.Format(Resource1.caliCmdTipFormat5 ,resss.message);
                                                    _logInfo.SendTip(Leaver.Utility, errMsg);
                                                    // Stored in the current file, which this loop leaves
                                                    // alone until RTDataTime changes.
                                                    CaliRTData_Upload.SaveCaliUpFailedData(json);
                                                }
                                            }
                                            else
                                            {
                                                var errMsg = string.Format(Resource1.caliCmdTipFormat6 ,response.StatusCode);
                                                _logInfo.SendTip(Leaver.Utility, errMsg);
                                                CaliRTData_Upload.SaveCaliUpFailedData(json);
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            var errMsg = string.Format(Resource1.caliCmdTipFormat7 , ex.ToString());
                                            _logInfo.SendTip(Leaver.Utility, errMsg);
                                            CaliRTData_Upload.SaveCaliUpFailedData(json);
                                        }
                                    }
                                    // Deleted after each entry has been tried; entries that failed
                                    // were already copied into the current file.
                                    NextFolder.Delete();
                                }
                            }
                        }
                    }
                    // Waits outside the lock, then scans the folder again.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // This catch sits outside the while loop, so reaching it ends the resend loop.
                var errMsg = string.Format(Resource1.caliCmdTipFormat7 ,ex.ToString());
                _logInfo.SendTip(Leaver.Utility, errMsg);
            }

        }




    }
}
