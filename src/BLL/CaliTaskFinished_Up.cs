/*
 * Reports finished calibration tasks to the calibration platform in batches. Callers queue task
 * IDs, and a background loop drains the queue once a second and posts all pending IDs as one JSON
 * array, with the X-Token stored in GetCaliTaskID.ini. A batch that fails is kept as its JSON text
 * in a file named after the last successful upload time. A second loop replays files from earlier
 * times and deletes them. Tips go to the static logger set by the constructor, or to LogNC when
 * none has been set.
 */
using Common;
using Common.Cail;
using Common.Log;
using Common.New_Bramedor;
using Common.Resource;
using RestSharp;
using System;
using System.Collections.Generic;

namespace DorveMex.BLL
{
    /// <summary>
    /// 上传校准任务完成标志
    /// </summary>
    public class CaliTaskFinished_Up
    {
        /// <summary>
        /// Shared by every instance. Each use checks for null and falls back to LogNC, so the loops
        /// work before any instance is built.
        /// </summary>
        private static ITipLog _logInfo = null;
        public CaliTaskFinished_Up(ITipLog logInfo)
        {
            _logInfo = logInfo;
        }


        #region 上传校准任务完成标志 异步

        private static object _lockUploadCaliFinished = new object();
        /// <summary>
        /// Holds pending task IDs. AddUploadCaliTaskFinished appends under _lockUploadCaliFinished,
        /// and RunThreadUploadCaliTaskFinished takes them all at once under the same lock.
        /// Duplicate IDs are kept.
        /// </summary>
        private static List<long> _listUploadCaliFinished = new List<long>();


        /// <summary>
        /// 上传校准任务完成标志线程函数
        /// </summary>
        public static void RunThreadUploadCaliTaskFinished()
        {
            try
            {
                // Runs as a thread body. ThreadAbortException is swallowed silently; any other
                // exception reaching the outer catch is logged and ends the loop.
                BTS.RefreshLanguage(BTS.Language, null, false);
                List<long> listReferData = new List<long>();
                while (true)
                {
                    // Count is read without the lock only to avoid locking when nothing is queued.
                    if (_listUploadCaliFinished.Count > 0)
                    {
                        lock (_lockUploadCaliFinished)
                        {
                            listReferData.AddRange(_listUploadCaliFinished);
                            _listUploadCaliFinished.Clear();
                        }
                    }

                    if (listReferData.Count > 0)
                    {
                        TaskFinished_Upload(listReferData);
                        // TaskFinished_Upload does not clear its argument, so the local list is
                        // emptied here; without this, the same IDs would be resent every second.
                        listReferData.Clear();
                    }
                    System.Threading.Thread.Sleep(1000);//1s
                }
            }
            catch (System.Threading.ThreadAbortException Abex)
            {

            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("RunThreadUploadCaliTaskFinished {0}", ex.ToString()));
            }
        }


        /// <summary>
        /// 上传校准完成标志
        /// </summary>
        /// <param name="listtaskid"></param>
        /// <returns></returns>
        public static bool TaskFinished_Upload(List<long> listtaskid)
        {
            // Declared outside the try so that the catch saves the payload only if serialization
            // had already produced it.
            string strSampleData = null;
            try
            {
                List<CaliTaskFinishedReq> evtlist = new List<CaliTaskFinishedReq>();
                // Each ID becomes one request object with only task_id set, so IDs 5 and 7
                // serialize to a two-element array.
                foreach (long item in listtaskid)
                {
                    CaliTaskFinishedReq req = new CaliTaskFinishedReq();

                    req.task_id = item;
                    evtlist.Add(req);
                }
                strSampleData = Newtonsoft.Json.JsonConvert.SerializeObject(evtlist);
                string url = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/complete_conclusion_betch");
                LogNC.LogHit(string.Format("校准任务完成接口:{0}\n上传参数为:{1}", url, strSampleData));

                RestSharp.RestClient cc = new RestSharp.RestClient(url);
                cc.Timeout = 3000;
                RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                string token = ReadIni_GetCaliTaskID("Token", "");
                request.AddHeader("X-Token", token);
                request.AddParameter("application/json", strSampleData, ParameterType.RequestBody);
                RestSharp.IRestResponse response1 = cc.Execute(request);
                // An empty body deserializes to null and goes to the failure branch, which saves
                // the batch for replay.
                var finishedRes = Newtonsoft.Json.JsonConvert.DeserializeObject<CaliTaskFinishedRes>(response1.Content);
                if (finishedRes != null)
                {
                    if (finishedRes.success)
                    {
                        foreach (var item in listtaskid)
                        {
                            // CaliTaskFinishedTime is written once per ID, each time with the
                            // current time, so after the loop it holds about the time of the last
                            // ID. This value names the failed-data file.
                            WriteIni_GetCaliTaskID("CaliTaskFinishedTime", DateTime.Now.ToString());
                            string strLog = string.Format(Resource1.caliCmdTipFormat15, item);
                            if (_logInfo != null)
                                _logInfo.SendTip(Leaver.STEP, strLog);
                            else
                                LogNC.LogHit(strLog);
                        }

                        return true;
                    }
                    else
                    {
                        string strErrMsg = string.Format(Resource1.caliCmdTipFormat16, finishedRes.message);
                        if (_logInfo != null)
                            _logInfo.SendTip(Leaver.SERIAL, strErrMsg);
                        else
                            LogNC.LogErr(strErrMsg);

                        // The whole batch is saved as one JSON text, so a replay resends all its
                        // IDs together.
                        SaveCaliUpFailedCaliFinished(strSampleData);
                        return false;
                    }
                }
                else
                {
                    string strErrMsg = string.Format(Resource.upCaliTaskIdFinishFlagFail);
                    if (_logInfo != null)
                        _logInfo.SendTip(Leaver.SERIAL, strErrMsg);
                    else
                        LogNC.LogErr(strErrMsg);

                    SaveCaliUpFailedCaliFinished(strSampleData);
                    return false;
                }
            }
            catch (Exception e1)
            {
                LogNC.LogErr("上传校准任务ID完成标志失败" + e1.ToString());
                if (strSampleData != null)
                    SaveCaliUpFailedCaliFinished(strSampleData);
                return false;
            }
        }

        private static object _lockSaveFailedCaliFinished = new object();
        private static string CaliFinishedDir = BTS.ConfigDir() + "//CaliUpFailedTaskFinished";
        /// <summary>
        /// Holds all failed batch payloads still pending. Each save rewrites this whole list to the
        /// current file, and a successful replay removes the payload from it.
        /// </summary>
        private static List<string> _listUpFailedCaliFinished = new List<string>();
        /// <summary>
        /// 保存失败数据
        /// </summary>
        /// <param name="calidata"></param>
        public static void SaveCaliUpFailedCaliFinished(string calidata)
        {
            try
            {
                lock (_lockSaveFailedCaliFinished)
                {
                    if (!System.IO.Directory.Exists(CaliFinishedDir))
                    {
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CaliFinishedDir);
                        di.Create();
                    }

                    // Files are named after CaliTaskFinishedTime as yyyyMMddHHmmss, or
                    // DateTime.MinValue when the key is absent, so batches that fail between two
                    // successful uploads share one file.
                    DateTime dtTime = Convert.ToDateTime(ReadIni_GetCaliTaskID("CaliTaskFinishedTime", DateTime.MinValue.ToString()));
                    string strFilePath = CaliFinishedDir + string.Format("\\CaliTaskFinished{0}.ini", dtTime.ToString("yyyyMMddHHmmss"));
                    // An identical payload is not added twice, so retrying the same batch does not
                    // grow the file.
                    if (!_listUpFailedCaliFinished.Contains(calidata))
                        _listUpFailedCaliFinished.Add(calidata);
                    Serializer.SerializeBinary(_listUpFailedCaliFinished, strFilePath, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
            }
        }

        private static object _lockUploadFailedCaliFinished = new object();
        /// <summary>
        /// 上传失败数据线程函数
        /// </summary>
        public static void RunThreadUpFailedTaskFinished()
        {
            try
            {
                // Runs as a thread body. The inner try catches errors from each pass, so a failure
                // to read a file or reach the server is logged and the scan repeats a second
                // later.
                BTS.RefreshLanguage(BTS.Language, null, false);
                while (true)
                {
                    try
                    {
                        lock (_lockUploadFailedCaliFinished)
                        {
                            if (System.IO.Directory.Exists(CaliFinishedDir))
                            {
                                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(CaliFinishedDir);
                                foreach (System.IO.FileInfo fileitem in di.GetFiles())
                                {
                                    List<string> files = new List<string>();
                                    DateTime dtTime = Convert.ToDateTime(ReadIni_GetCaliTaskID("CaliTaskFinishedTime", DateTime.MinValue.ToString()));
                                    string name = string.Format("CaliTaskFinished{0}.ini", dtTime.ToString("yyyyMMddHHmmss"));
                                    // Skips the file named after the current CaliTaskFinishedTime,
                                    // since that is the one saves are going to. It becomes
                                    // eligible after the next successful upload changes that time.
                                    if (fileitem.Name != name)
                                    {
                                        files = Serializer.DeserializeBinary<List<string>>(CaliFinishedDir + "\\" + fileitem.Name, System.Text.Encoding.UTF8, "CaliTaskFinished_Upload.RunThreadUpFailedCaliFinished");

                                        // The file is deleted only after all its payloads have
                                        // been tried. If one throws, the exception skips the
                                        // delete and the whole file is read again on the next
                                        // pass.
                                        foreach (string item in files)
                                        {
                                            string UpESAppearance = WebRoot.Url("https://api.calibration.example/calibration/api/Calibration/complete_conclusion_betch");
                                            LogNC.LogHit(string.Format("上传离线校准任务完成标志接口:{0}\n上传参数为:{1}", UpESAppearance, item));

                                            RestSharp.RestClient cc = new RestSharp.RestClient(UpESAppearance);
                                            cc.Timeout = 3000;
                                            RestSharp.RestRequest request = new RestSharp.RestRequest(Method.POST);
                                            // The token is re-read for each payload. A 401 gets no
                                            // special treatment; the reply is judged only by
                                            // whether its body parses.
                                            string token = ReadIni_GetCaliTaskID("Token", "");
                                            request.AddHeader("X-Token", token);
                                            request.AddParameter("application/json", item, ParameterType.RequestBody);
                                            RestSharp.IRestResponse response_task = cc.Execute(request);
                                            var finishedRes = Newtonsoft.Json.JsonConvert.DeserializeObject<CaliTaskFinishedRes>(response_task.Content);
                                            if (finishedRes != null)
                                            {
                                                if (finishedRes.success)
                                                {
                                                    string strTipLog = string.Format(Resource.upOfflineCaliTaskFlagSuccess);
                                                    if (_logInfo != null)
                                                        _logInfo.SendTip(Leaver.STEP, strTipLog);
                                                    else
                                                        LogNC.LogHit(strTipLog);

                                                    // Removing under the save lock keeps the pending
                                                    // list consistent with SaveCaliUpFailedCaliFinished,
                                                    // which may be running on the main upload thread.
                                                    lock (_lockSaveFailedCaliFinished)
                                                    {
                                                        _listUpFailedCaliFinished.Remove(item);
                                                    }
                                                }
                                                else
                                                {
                                                    string strTipLog = string.Format(Resource1.caliCmdTipFormat18, finishedRes.message);
                                                    if (_logInfo != null)
                                                        _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                                                    else
                                                        LogNC.LogErr(strTipLog);

                                                    // A payload that fails again goes into the current
                                                    // file and waits for the next time change.
                                                    SaveCaliUpFailedCaliFinished(item);
                                                }

                                            }
                                            else
                                            {
                                                string strTipLog = string.Format(Resource1.caliCmdTipFormat19, response_task.StatusCode);                                            
                                                if (_logInfo != null)
                                                    _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                                                else
                                                    LogNC.LogErr(strTipLog);

                                                SaveCaliUpFailedCaliFinished(item);
                                            }
                                        }
                                        //处理完成后，删除文件
                                        fileitem.Delete();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exLoop)
                    {
                        LogNC.LogErr(string.Format(Resource1.caliCmdTipFormat20, exLoop.ToString()));
                    }
                    System.Threading.Thread.Sleep(1000);//1s
                }
            }
            catch (Exception ex)
            {
                string strTipLog = string.Format(Resource1.caliCmdTipFormat20, ex.ToString());
                if (_logInfo != null)
                    _logInfo.SendTip(Leaver.SERIAL, strTipLog);
                else
                    LogNC.LogErr(strTipLog);
            }
        }

        /// <summary>
        /// 添加数据到线程上传队列列表
        /// </summary>
        /// <param name="taskid"></param>
        public static void AddUploadCaliTaskFinished(long taskid)
        {
            try
            {
                lock (_lockUploadCaliFinished)
                {
                    // Only appends under the lock; the upload happens later on the thread running
                    // RunThreadUploadCaliTaskFinished.
                    _listUploadCaliFinished.Add(taskid);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("AddUploadCaliTaskFinished {0}", ex.ToString()));
            }
        }



        /// <summary>
        /// 读(本地配置文件)
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string ReadIni_GetCaliTaskID(string strKey, string strDefault)
        {
            // Reads the BTS section of GetCaliTaskID.ini, the same file and section the other
            // uploaders read.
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
            // Writes into that same file, so a time stored here immediately changes the
            // failed-data file name used by the save and replay methods.
            IniFile.Write(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS",
                strKey, strValue);
        }
        #endregion       
    }
}
