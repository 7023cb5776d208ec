/*
 * Drives the discovery side of the calibration client. It opens one network client per configured
 * server, keeps a tree of online devices with their boxes, channels and instruments, and runs
 * login and scan work on background threads. The constructor runs Init, which connects the
 * clients, prepares the database table, starts housekeeping threads and loads meter files. It then
 * wraps the client dictionary in a command manager that every later device query goes through.
 * StartOnline launches a scan thread that clears part of the tree, queries each device and box,
 * pings instrument addresses asynchronously and rebuilds nodes from the replies, and results reach
 * the UI only through the public Action fields.
 */
using Common;
using Common.Cail;
using Common.NewCali;
using Common.Resource;
using DorveMex.Event;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using ZwjList;
using static Common.NewCali.CaliEnum;
using CaliChannel = Common.NewCali.CaliChannel;

namespace DorveMex.Models
{
    public class CaliProcess
    {
        /// <summary>
        /// Callbacks toward the UI. Most are raised through the null-checked private wrappers
        /// below, and NsapLoginEvent is also raised directly. Those raised by login and scan run on
        /// the worker threads started in this class, so a subscriber that touches controls must
        /// move the work to its own thread.
        /// </summary>
        public Action<bool, CaliMsgShow> NsapLoginEvent;
        public Action TreeInvalidateEvent;
        public Action TreeNodeValueChangedEvent;
        public Action<CaliOnlineTypes> TreeChangedEvent;
        public Action<Log.Leaver, string> OnlineTipEvent;
        public Action<Log.Leaver, string> SendTipEvent;
        public Action ClearLogOutputEvent;
        public Action<CaliMsgShow> ShowMessageBoxEvent;
        public Action OnlineFinishEvent;

        /// <summary>
        /// One network client per server IP, filled by ConnectServer. The same dictionary instance
        /// is handed to CaliCmdManage, so both see the same clients, and the LookForClient
        /// overloads resolve devices through it.
        /// </summary>
        private Dictionary<string, Network.Client> _dicClient = new Dictionary<string, Network.Client>();
        /// <summary>
        /// The tree that the scan thread rebuilds. RunThreadCaliOnline clears nodes of the chosen
        /// kind, and the online steps add device, box, channel and instrument nodes back in.
        /// </summary>
        public CaliTreeInfo TreeInfo
        {
            get { return _treeInfo; }
            set { _treeInfo = value; }
        }
        private CaliTreeInfo _treeInfo = new CaliTreeInfo();

        private Thread _timerRefreshThread;

        /// <summary>
        /// Calibration tasks keyed by each task's GUID. AddCaliTask inserts into it,
        /// LookForCaliTask reads it and ClearCaliTask empties it.
        /// </summary>
        private Dictionary<string, CaliTask> _dicTask = new Dictionary<string, CaliTask>();

        /// <summary>
        /// Worker running the private ErpLogin. That method clears this field itself on exit, so
        /// the public ErpLogin can start a fresh thread.
        /// </summary>
        private Thread _loginThread;

        /// <summary>
        /// Seconds counter for RunRefreshThread, which flushes the logs whenever the counter is a
        /// multiple of 10.
        /// </summary>
        private int _timerCount = 0;

        private CaliWebManage _webManage = new CaliWebManage();

        /// <summary>
        /// Serial-number records that InitlistSerialSave loads from the GuidToSerial folder.
        /// </summary>
        private List<SerialSave> _listSerial = new List<SerialSave>();

        private Dictionary<string, string> _dicMultimterAsset = new Dictionary<string, string>();

        private CaliSystemConfig _configCali;

        /// <summary>
        /// Created in the constructor after Init returns, so nothing inside Init can use it.
        /// </summary>
        private CaliCmdManage _cmdManage;
        public CaliCmdManage CmdManage
        {
            get { return _cmdManage; }
        }

        public CaliWebManage WebManage
        {
            get { return _webManage; }
        }

        /// <summary>
        /// Init runs first so the client dictionary is filled before the command manager is built
        /// over it.
        /// </summary>
        public CaliProcess(CaliSystemConfig conf)
        {
            _configCali = conf;
            Init();
            _cmdManage = new CaliCmdManage(_dicClient);
            _webManage = new CaliWebManage();
        }

        /// <summary>
        /// Startup order is clients, database table, background threads, then meter files outside
        /// produce mode. The device-to-tool channel map is reset, and the token and tool connect
        /// time in the ini are blanked, so no value from an earlier run survives startup.
        /// Everything sits in one try block: if a step throws, for example table creation while the
        /// database is unreachable, the steps after it are skipped and only a log line remains.
        /// </summary>
        private void Init()
        {
            try
            {
                ConnectServer();
                InitMySql();
                InitThread();
                if (!_configCali.IsProduceMode)
                {
                    InitlistResisMeterInfo();
                }
                _configCali.dicDevChlAndToolChlMap = new Dictionary<string, int>();
                CaliHelper.WriteIni_GetCaliTaskID(CaliHelper.IniKey_Token, string.Empty);
                CaliHelper.WriteIni_AssetCode(CaliHelper.IniKey_ToolConnTime, string.Empty);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Builds one client per entry of listServerIP and keys it by that IP. A repeated IP leaves
        /// only the last client built for it in the dictionary. Every client gets threadSleep_ms
        /// set to 10.
        /// </summary>
        private void ConnectServer()
        {
            try
            {
                _dicClient.Clear();
                foreach (string strIP in _configCali.listServerIP)
                {
                    Network.Client c = new Network.Client(strIP, this, Common.Version.ClientVersion.CaliUI, true);
                    c.threadSleep_ms = 10;
                    _dicClient[strIP] = c;
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Sets the shared MySqlHelper database name and credentials before any query, then creates
        /// the table that the current mode needs.
        /// </summary>
        private void InitMySql()
        {
            MySqlHelper.DbName = "bts63";
            MySqlHelper.UserName = "BtsClient";
            MySqlHelper.Pwd = "<db-password>";
            InitSqlTable();
        }

        /// <summary>
        /// Runs only in ALDETOR mode. It creates the per-channel result table on the local server,
        /// keyed by device UID, unit and channel, so each channel holds one row. Because of IF NOT
        /// EXISTS, a repeated startup leaves an existing table and its rows untouched.
        /// </summary>
        private void InitSqlTable()
        {
            if (_configCali.IsALDETORMode)
            {
                string strTableSql = "CREATE TABLE IF NOT EXISTS `aldetor_cali`(`dev_uid` int(10) unsigned NOT NULL DEFAULT '0' COMMENT '设备号',`unit_id` tinyint(3) unsigned NOT NULL DEFAULT '0' COMMENT '单元号',`chl_id` tinyint(3) unsigned NOT NULL DEFAULT '0' COMMENT '通道号',`cali_result` tinyint(3) UNSIGNED NOT NULL DEFAULT '0' COMMENT '校准结果 0没有校准， 1校准OK， 2校准失败',`line_Inspection` tinyint(3) UNSIGNED NOT NULL DEFAULT '0' COMMENT '线检结果 0没有校准， 1校准OK， 2校准失败',`cali_time` datetime DEFAULT NULL COMMENT '校准时间',`line_time` datetime DEFAULT NULL COMMENT '线检时间',PRIMARY KEY( `dev_uid`,`unit_id`,`chl_id`)) ENGINE = InnoDB DEFAULT CHARSET = utf8";
                MySqlHelper.ExecuteNonQuery("127.0.0.1", strTableSql);
            }
        }
        /// <summary>
        /// Starts two background threads: a one-shot cleanup of the GuidToSerial folder and the
        /// endless log-flush loop. Being background threads, neither keeps the process alive.
        /// Returns false only if creating or starting them throws.
        /// </summary>
        public bool InitThread()
        {
            try
            {
                Thread threadClear = new System.Threading.Thread(DeleteJsonFile);
                threadClear.IsBackground = true;
                threadClear.Start();

                _timerRefreshThread = new System.Threading.Thread(RunRefreshThread);
                _timerRefreshThread.IsBackground = true;
                _timerRefreshThread.Start();

                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Compresses each file in the packet-log folder that is not already an archive and was
        /// last written three or more whole days ago. The original is deleted only when the
        /// expected .7z file appears next to it. A file last written 3 days 2 hours ago gives Days
        /// of 3 and is compressed, while one 2 days 23 hours old gives 2 and is kept.
        /// </summary>
        private void Compression()
        {
            try
            {
                RefreshThreadLanguage();
                DirectoryInfo dirInfo = new DirectoryInfo(LogCaliPacket.GetInstance().dirName);
                dirInfo.Create();
                FileInfo[] files = dirInfo.GetFiles();
                List<string> listNoDel = new List<string>();
                foreach (FileInfo file in files)
                {
                    // IndexOf is used rather than an extension check, so a name containing .7z
                    // anywhere is skipped.
                    if (file.Name.IndexOf(".7z") < 0)
                    {
                        if ((DateTime.Now - file.LastWriteTime).Days < 3)
                        {
                            continue;
                        }
                        listNoDel.Add(file.FullName);
                    }
                }
                foreach (string dirPath in listNoDel)
                {
                    BTS.UseCmdCompressDir(dirPath);
                    // Success is judged by the archive file existing, not by a result from the
                    // compress call. A failure is logged and the loop moves on to the next file.
                    if (File.Exists(dirPath + ".7z"))
                    {
                        LogNC.LogHit(string.Format("压缩文件夹{0}成功", dirPath));
                        File.Delete(dirPath);
                    }
                    else
                    {
                        LogNC.LogErr(string.Format("压缩文件夹{0}失败!", dirPath));
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("TorsaLixUI Compression Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the GuidToSerial folder at 100 files. Below 100 files it returns at once;
        /// otherwise it sorts by last access time, newest first, skips the first 100 and deletes
        /// the rest. With 130 files, the 30 least recently accessed are removed; with exactly 100,
        /// none are.
        /// </summary>
        private void DeleteJsonFile()
        {
            try
            {
                RefreshThreadLanguage();
                DirectoryInfo dirGuidToSerial = new DirectoryInfo("GuidToSerial");
                dirGuidToSerial.Create();
                FileInfo[] files = dirGuidToSerial.GetFiles();
                if (files.Length < 100)
                {
                    return;
                }
                IOrderedEnumerable<FileInfo> sortedFiles = files.OrderByDescending(f => f.LastAccessTime);
                int n = 0;
                foreach (FileInfo file in sortedFiles)
                {
                    if (n < 100)
                    {
                        n++;
                        continue;
                    }
                    File.Delete(file.FullName);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("TorsaLixUI DeleteJsonFile Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// The counter starts at 0, so both logs are flushed at once and then about every 10
        /// seconds, given the one-second sleeps. The loop ends only through an exception, and an
        /// abort is logged as a normal exit.
        /// </summary>
        private void RunRefreshThread()
        {
            try
            {
                RefreshThreadLanguage();
                while (true)
                {
                    if (_timerCount % 10 == 0)
                    {
                        LogNC.GetInstance().Flush();
                        LogCaliPacket.GetInstance().Flush();
                    }

                    _timerCount++;
                    Thread.Sleep(1000);
                }
            }
            catch (InvalidOperationException ex)
            {
                LogNC.LogErr(ex.ToString());
                return;
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("RunRefreshThread thread exit");
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr("RunRefreshThread Exception:" + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// These private wrappers raise the public Actions with a null check, so the scan and login
        /// code can call them whether or not a subscriber is attached.
        /// </summary>
        private void SendTip(Log.Leaver leaver, string strMsg)
        {
            SendTipEvent?.Invoke(leaver, strMsg);
        }

        private void OnlineTip(Log.Leaver leaver, string strMsg)
        {
            OnlineTipEvent?.Invoke(leaver, strMsg);
        }

        private void LogClear()
        {
            ClearLogOutputEvent?.Invoke();
        }
        private void ClearLogOutput()
        {
            ClearLogOutputEvent?.Invoke();
        }
        /// <summary>
        /// Raises the event and then calls ShowResult on the message itself. A null message skips
        /// ShowResult.
        /// </summary>
        private void MessageBoxShow(CaliMsgShow msg)
        {
            ShowMessageBoxEvent?.Invoke(msg);
            msg?.ShowResult();
        }
        private void OnlineFinish()
        {
            OnlineFinishEvent?.Invoke();
        }
        /// <summary>
        /// Applies the configured language through BTS.RefreshLanguage. Every thread entry point in
        /// this class calls it first, before any resource strings are formatted.
        /// </summary>
        private void RefreshThreadLanguage()
        {
            BTS.RefreshLanguage(_configCali.Language);
        }

        private void TreeInvalidate()
        {
            TreeInvalidateEvent?.Invoke();
        }

        private void TreeNodeValueChanged()
        {
            TreeNodeValueChangedEvent?.Invoke();
        }

        private void TreeChanged(CaliOnlineTypes t)
        {
            TreeChangedEvent?.Invoke(t);
        }
        private void NsapLogin(bool bResult, CaliMsgShow msg)
        {
            NsapLoginEvent?.Invoke(bResult, msg);
            msg?.ShowResult();
        }
        /// <summary>
        /// Returns null instead of throwing for an unknown IP or a null dictionary. The Device and
        /// CaliXwjBox overloads chain down to this one through dev.SvrIP, so a null at any level
        /// also yields null.
        /// </summary>
        private Network.Client LookForClient(string strIP)
        {
            try
            {
                if (_dicClient == null
                    || !_dicClient.ContainsKey(strIP))
                {
                    return null;
                }
                return _dicClient[strIP];
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return null;
            }
        }

        private Network.Client LookForClient(Device dev)
        {
            if (dev != null)
            {
                return LookForClient(dev.SvrIP);
            }
            return null;
        }

        private Network.Client LookForClient(CaliXwjBox box)
        {
            if (box != null)
            {
                return LookForClient(box.Dev);
            }
            return null;
        }

        /// <summary>
        /// Finds the box's client through its device's server IP and lets that client resolve the
        /// channel by index. Returns null when the box or its client cannot be found.
        /// </summary>
        public CaliChannel LookForCaliChl(CaliXwjBox box, int nChlIndex)
        {
            if (box != null)
            {
                Network.Client c = LookForClient(box);
                if (c != null)
                {
                    return c.LookForCaliChl(box, nChlIndex);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Builds a task that shares this object's config, command manager and web manager, and
        /// forwards its node-value events to TreeNodeValueChangedEvent. The task is stored by GUID,
        /// replacing any task with the same GUID. Returns null if construction throws.
        /// </summary>
        public CaliTask AddCaliTask(int nTaskID)
        {
            try
            {
                if (_dicTask == null)
                {
                    _dicTask = new Dictionary<string, CaliTask>();
                }
                CaliTask task = new CaliTask(_configCali, _cmdManage, _webManage, nTaskID);
                task.TreeNodeValueChangedEvent += this.TreeNodeValueChanged;
                _dicTask[task.GUID] = task;

                return task;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Empties the dictionary, so LookForCaliTask returns null for every GUID afterwards.
        /// </summary>
        public void ClearCaliTask()
        {
            _dicTask.Clear();
        }

        public CaliTask LookForCaliTask(string strGUID)
        {
            if (_dicTask != null
                && _dicTask.ContainsKey(strGUID))
            {
                return _dicTask[strGUID];
            }
            return null;
        }
        /// <summary>
        /// Returns false when there is no web manager; otherwise returns whatever the web manager's
        /// IsQualityAccount reports.
        /// </summary>
        public bool IsQualityAccount()
        {
            return _webManage != null && _webManage.IsQualityAccount;
        }

        /// <summary>
        /// Copies saved records onto Main and Aux boxes already in the tree, matching each box's
        /// GUID string against SerialSave.Guid; the first match wins. The serial number is written
        /// only when HasInterfaceLang is false, while the normal flag and abnormal text are always
        /// overwritten on a match. A null or empty list, or an empty tree, returns with no change,
        /// and an exception stops the walk and is logged.
        /// </summary>
        public void FindSerialNumber(List<SerialSave> listSerial)
        {
            try
            {
                if (listSerial == null || listSerial.Count < 1)
                {
                    return;
                }
                if (_treeInfo == null || _treeInfo.ListDev.Count <= 0)
                {
                    return;
                }
                foreach (CaliDevNodeInfo devNode in _treeInfo.ListDev)
                {
                    foreach (CaliXwjNodeInfo xwjNode in devNode.ListNode)
                    {
                        if (xwjNode.Xwj != null)
                        {
                            if (xwjNode.Xwj.XwjType == XwjTypes.Main || xwjNode.Xwj.XwjType == XwjTypes.Aux)
                            {
                                string guid = xwjNode.Xwj.GetGuidStr();
                                int n = listSerial.FindIndex(delegate (SerialSave p) { return p.Guid.Equals(guid); });
                                if (n != -1)
                                {
                                    if (!xwjNode.Xwj.HasInterfaceLang())
                                    {
                                        xwjNode.Xwj.SerialNumber = listSerial[n].SerialNumber;
                                    }
                                    xwjNode.Xwj.NormalFlag = listSerial[n].Normalflag;
                                    xwjNode.Xwj.AbnormalString = listSerial[n].AbnormalString;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("FindSerialNumber Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a login attempt on a background thread, passing user and password as a two-item
        /// list. Any attempt already running is aborted first. If that thread is still alive right
        /// after the abort request, no new attempt starts.
        /// </summary>
        public void ErpLogin(string strUser, string strPassword)
        {
            try
            {
                List<string> listUerInfo = new List<string>() { strUser, strPassword };
                StopLoginThread();
                if (_loginThread == null
                        || !_loginThread.IsAlive)
                {
                    _loginThread = new Thread(ErpLogin);
                    _loginThread.IsBackground = true;
                    _loginThread.Start(listUerInfo);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        public void ExitLogin()
        {
            StopLoginThread();
        }

        /// <summary>
        /// Requests Thread.Abort on a live login thread. The thread body catches
        /// ThreadAbortException and logs it.
        /// </summary>
        private void StopLoginThread()
        {
            try
            {
                if (_loginThread != null && _loginThread.IsAlive)
                {
                    _loginThread.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Thread body. Anything other than a two-item list ends it silently. Three outcomes reach
        /// NsapLoginEvent: success, with the server message and the returned name stored as
        /// calibration engineer; a failure response, with its code, message and login URL; or no
        /// response, with the web manager's report text. The finally block clears _loginThread on
        /// every exit, aborted or not.
        /// </summary>
        private void ErpLogin(object obj)
        {
            RefreshThreadLanguage();
            List<string> listINFO = obj as List<string>;
            if (listINFO == null || listINFO.Count != 2)
            {
                return;
            }
            try
            {
                string strUser = listINFO[0];
                string strPassword = listINFO[1];
                if (_webManage.ErpLogin(strUser, strPassword, out NsaapResponeType res, out string strReport))
                {
                    CaliMsgShow msg = new CaliMsgShow(string.Format(Resource.loginSuccess + "\n" + Resource.ReturnMessage + ":{0}", res.message),
                                                      Resource.tipMsg, CaliMsgShow.MsgBoxBtnTypes.NormalOK, CaliMsgShow.MsgBoxIconTypes.Information);
                    NsapLoginEvent(true, msg);
                    // This is set after the event is raised, so a subscriber reading
                    // CalibrationEngineer during the event still sees the previous value.
                    _configCali.laboratoryConfig.CalibrationEngineer = res.name;
                }
                else if (res != null)
                {
                    string strRet = string.Format(ResourceN.erpLoginFailFormat, res.code, res.message, CaliWebManage.GetUrl(CaliWebManage.InterfaceTypes.NSAP_Login));
                    LogNC.LogErr(strRet);
                    CaliMsgShow msg = new CaliMsgShow(strRet, Resource.error, CaliMsgShow.MsgBoxBtnTypes.NormalOK, CaliMsgShow.MsgBoxIconTypes.Error);
                    NsapLoginEvent(false, msg);
                }
                else
                {
                    string strErr = string.Format(Resource1.CaliErpLoginFail, strReport);
                    LogNC.LogErr(strErr);
                    CaliMsgShow msg = new CaliMsgShow(strErr,
                                                    Resource.error, CaliMsgShow.MsgBoxBtnTypes.NormalOK, CaliMsgShow.MsgBoxIconTypes.Error);
                    NsapLoginEvent(false, msg);
                }
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("手动停止ERP登陆线程");
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("Login  {0}", ex.ToString()));
                return;
            }
            finally
            {
                _loginThread = null;
            }
        }

        /// <summary>
        /// Loads instrument descriptions from the devinfo folder into listResisMeterInfo. Names
        /// containing .dinfo are read as DigitalMeterDevInfo with bResisMeter true; names
        /// containing .rinfo are read as ResisDevInfo with it false. Any other name, or a file that
        /// fails to read or parse, is skipped without logging. Contains matches anywhere in the
        /// name, so a name such as x.dinfo.bak is read too, and the list is appended to, not
        /// cleared first.
        /// </summary>
        private void InitlistResisMeterInfo()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo("devinfo");
                dir.Create();
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    ResisMeterInfo info = new ResisMeterInfo();
                    if (file.Name.Contains(".dinfo"))
                    {
                        info.bResisMeter = true;
                        try
                        {
                            using (StreamReader sr = new StreamReader(file.FullName, Encoding.UTF8))
                            {
                                string jsoninfo = sr.ReadToEnd();
                                info.digitalMeterDevInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DigitalMeterDevInfo>(jsoninfo);
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else if (file.Name.Contains(".rinfo"))
                    {
                        info.bResisMeter = false;
                        try
                        {
                            using (StreamReader sr = new StreamReader(file.FullName, Encoding.UTF8))
                            {
                                string jsoninfo = sr.ReadToEnd();
                                info.resisDevInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ResisDevInfo>(jsoninfo);
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                    _configCali.listResisMeterInfo.Add(info);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("TorsaLixUI InitlistResisMeterInfo Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the web manager for the Oneself token and logs the result. Returns true only when
        /// GetToken succeeds; the second token output is discarded.
        /// </summary>
        private bool GetCaliTaskID_login(out string strToken)
        {
            strToken = string.Empty;
            try
            {
                //login erp
                string getToken;
                if (_webManage.GetToken(CaliWebManage.TokenTypes.Oneself, out strToken, out getToken))
                {
                    LogNC.LogHit(string.Format($"ERP{Resource.login}{Resource.success}"));
                }
                else
                {
                    LogNC.LogErr(string.Format($"ERP{Resource.login}{Resource.failed}"));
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
        /// Rebuilds _listSerial from the GuidToSerial folder, most recently accessed files first.
        /// Files that cannot be read or parsed are skipped and not counted. The limit check sits
        /// before each add and trips only once n exceeds 100, so up to 101 records are loaded.
        /// </summary>
        private void InitlistSerialSave()
        {
            try
            {
                _listSerial.Clear();
                DirectoryInfo dir = new DirectoryInfo("GuidToSerial");
                dir.Create();
                FileInfo[] files = dir.GetFiles();

                IOrderedEnumerable<FileInfo> sortedFiles = files.OrderByDescending(p => p.LastAccessTime);
                int n = 0;
                foreach (FileInfo file in sortedFiles)
                {
                    if (n > 100)
                    {
                        break;
                    }
                    SerialSave save = new SerialSave();
                    try
                    {
                        using (StreamReader sr = new StreamReader(file.FullName, Encoding.UTF8))
                        {
                            string filejson = sr.ReadToEnd();
                            save = Newtonsoft.Json.JsonConvert.DeserializeObject<SerialSave>(filejson);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    _listSerial.Add(save);
                    n++;
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("InitlistSerialSave Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Reset to false when a scan starts and again when it ends.
        /// </summary>
        public bool IsOnlineState
        {
            get { return _isOnlineState; }
        }
        /// <summary>
        /// Scan worker started by StartOnline. RunThreadCaliOnline clears this field in its finally
        /// block.
        /// </summary>
        private Thread _threadOnline;

        /// <summary>
        /// Created lazily by InitMServerIP the first time a device's server IP has to be changed.
        /// </summary>
        private MServerIP _mServerIP;
        /// <summary>
        /// ping IP等待时间
        /// </summary>
        const int PintTimeout = 500;

        /// <summary>
        /// Guards the three OK-IP lists in the config. Ping callbacks add to them on thread-pool
        /// threads while the scan thread clears and copies them. PintTimeout, 500 ms, serves both
        /// as each ping's timeout and as the scan's minimum wait before these lists are read.
        /// </summary>
        private readonly object _pingLock = new object();

        /// <summary>
        /// Copies the list under the lock so the caller enumerates a snapshot. A ping reply
        /// arriving later cannot change the collection in the middle of the caller's loop.
        /// </summary>
        private List<string> CopyOKIpList(IEnumerable<string> list)
        {
            lock (_pingLock)
            {
                return list.ToList();
            }
        }

        private bool _isOnlineState = false;

        /// <summary>
        /// Aborts any scan in progress and starts a new one for the given kind, All by default. As
        /// with login, if the old thread is still alive just after the abort request, no new scan
        /// starts.
        /// </summary>
        public void StartOnline(CaliOnlineTypes t = CaliOnlineTypes.All)
        {
            try
            {
                StopOnline();
                _isOnlineState = false;
                if (_threadOnline == null
                    || !_threadOnline.IsAlive)
                {
                    _threadOnline = new Thread(RunThreadCaliOnline);
                    _threadOnline.IsBackground = true;
                    _threadOnline.Start(t);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// This is only an abort request. RunThreadCaliOnline catches the abort, and its finally
        /// block still raises OnlineFinishEvent.
        /// </summary>
        private void StopOnline()
        {
            try
            {
                if (_threadOnline != null && _threadOnline.IsAlive)
                {
                    _threadOnline.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Scan thread body. It clears the tree part for the chosen kind and waits for clients that
        /// have not yet listed devices. It then optionally repoints device server IPs, starts
        /// instrument pings and queries devices, and finally builds instrument nodes from whatever
        /// pings answered. Every exit, whether normal, aborted or failed, runs the finally block
        /// that raises OnlineFinishEvent and resets the thread field and the state flag.
        /// </summary>
        private void RunThreadCaliOnline(object obj)
        {
            RefreshThreadLanguage();
            try
            {
                if (!(obj is CaliOnlineTypes))
                {
                    return;
                }
                CaliOnlineTypes t = (CaliOnlineTypes)obj;
                // All clears the calibration-info node and invalidates the whole tree. Other kinds
                // clear only their own node and report that kind through TreeChangedEvent. A kind
                // without a case here clears nothing but still raises TreeChanged.
                if (t == CaliOnlineTypes.All)
                {
                    _treeInfo.ClearNode(CaliNodeTypes.CaliInfo);
                    TreeInvalidate();
                }
                else
                {
                    switch (t)
                    {
                        case CaliOnlineTypes.DevManage:
                            _treeInfo.ClearNode(CaliNodeTypes.DevInfo);
                            break;
                        case CaliOnlineTypes.AllPing:
                            _treeInfo.ClearNode(CaliNodeTypes.DevInfo);
                            break;
                        case CaliOnlineTypes.TempInstrumentManage:
                            _treeInfo.ClearNode(CaliNodeTypes.TempInstrumentManage);
                            break;
                        case CaliOnlineTypes.IGBT_ToolManage:
                            _treeInfo.ClearNode(CaliNodeTypes.IGBT_Tool);
                            break;
                    }
                    TreeChanged(t);
                }
                LogNC.LogHit("开始搜索");
                // A client that has not yet listed any BRAMEDOR_CDC devices gets one 3-second
                // pause to connect; with three servers and none ready, this waits 9 seconds. The
                // lists are not checked again afterwards.
                foreach (Network.Client c in _dicClient.Values)
                {
                    var listDev = c.LookForAllDev(Common.DevType.type.BRAMEDOR_CDC);
                    if (listDev == null || listDev.Count <= 0)
                    {
                        Thread.Sleep(3000);
                    }
                }
                LogNC.LogHit("等待客户端连接设备");
                SendTip(Common.Log.Leaver.CaliClient, Resource.QueryAllDevicesOnlineStart);
                OnlineTip(Common.Log.Leaver.CaliClient, Resource.QueryAllDevicesOnlineStart);

                if (CaliEnum.IsDevOnline(t))
                {
                    ModifyZwjSvrIp();
                }

                // The ping calls return at once. Replies land in the OK lists in the background
                // while the device query below runs.
                if (CaliEnum.IsMultimeterOnline(t))
                {
                    PingMultimeterIp();
                }
                if (CaliEnum.IsTempInstrumentOnline(t))
                {
                    PingTempInstrumentIp();
                }
                if (CaliEnum.IsIGBT_Online(t))
                {
                    PingIGBT_Ip();
                }

                // The device query doubles as the wait for ping replies: if it took less than
                // PintTimeout, the thread sleeps for the remainder. If AllDevOnline took 120 ms,
                // the sleep is 380 ms; if the kind skips devices, the sleep is almost the full 500
                // ms. After this, every ping has run for at least its timeout.
                DateTime start = DateTime.Now;
                if (CaliEnum.IsDevOnline(t))
                {
                    AllDevOnline();
                }

                double ms = (DateTime.Now - start).TotalMilliseconds;
                if (ms < PintTimeout)
                {
                    Thread.Sleep(PintTimeout - (int)ms);
                }

                // Each builder reads a snapshot of its OK list, so only addresses that have
                // answered by this point get a node.
                if (CaliEnum.IsMultimeterOnline(t))
                {
                    MultimeterOnline();
                }
                if (CaliEnum.IsTempInstrumentOnline(t))
                {
                    TempInstrumentOnline();
                }
                if (CaliEnum.IsIGBT_Online(t))
                {
                    IGBT_Online();
                }

                if (t == CaliOnlineTypes.All)
                {
                    TreeInvalidate();
                }
                else
                {
                    TreeChanged(t);
                }

                // Once the tree is rebuilt, any duplicate IPs found by HasRepeatIP are listed in
                // one error message.
                List<string> listRepeatIP;
                if (_treeInfo.HasRepeatIP(out listRepeatIP))
                {
                    SendTip(Common.Log.Leaver.ErrMsgBox, Resource.ipRepeat + ":" + string.Join(",", listRepeatIP));
                }

                SendTip(Common.Log.Leaver.CaliClient, Resource.CheckAllDevicesOnline);
                OnlineTip(Common.Log.Leaver.CaliClient, Resource.CheckAllDevicesOnline);
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("停止搜索");
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("RunThreadCaliOnline  {0}", ex.ToString()));
                return;
            }
            finally
            {
                OnlineFinish();
                _threadOnline = null;
                _isOnlineState = false;
            }
        }

        /// <summary>
        /// Collects every BRAMEDOR_CDC device from all clients. Only when bOnlySpeciZwjIP is on
        /// does it list each configured IP that matches no device, each IP once. Returns true only
        /// when that list is non-empty and bMSeverIP is also set. Example: listZwjIP A, B, B with
        /// only A found gives [B], and true if bMSeverIP is on; without bOnlySpeciZwjIP, or on an
        /// exception, the result is false with an empty list.
        /// </summary>
        private bool IsModifyZwjSvrIp(out List<string> listModifyZwjIp)
        {
            listModifyZwjIp = new List<string>();
            try
            {
                List<Device> listAllDev = new List<Device>();
                foreach (Network.Client c in _dicClient.Values)
                {
                    var listDev = c.LookForAllDev(Common.DevType.type.BRAMEDOR_CDC);
                    if (listDev != null && listDev.Count > 0)
                    {
                        listAllDev.AddRange(listDev);
                    }
                }
                List<string> listNoOnlineZwjIP = new List<string>();
                if (_configCali.bOnlySpeciZwjIP)
                {
                    Dictionary<int, Device> dicExistZwjIP = new Dictionary<int, Device>();
                    int nCount = _configCali.listZwjIP.Count;
                    for (int index = 0; index < nCount; index++)
                    {
                        string strZwjIP = _configCali.listZwjIP[index];
                        // Matching is by exact string equality on Device.IP.
                        int devIndex = listAllDev.FindIndex(delegate (Device p) { return p.IP.Equals(strZwjIP); });
                        if (devIndex != -1)
                        {
                            dicExistZwjIP[index] = listAllDev[devIndex];
                        }
                        else if (!listNoOnlineZwjIP.Contains(strZwjIP))
                        {
                            listNoOnlineZwjIP.Add(strZwjIP);
                        }
                    }
                    if (listNoOnlineZwjIP.Count > 0
                        && _configCali.bMSeverIP)
                    {
                        listModifyZwjIp.AddRange(listNoOnlineZwjIP);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// For each configured IP not seen online, asks MServerIP to set that device's server IP to
        /// this machine. Each result is logged and added as a success or failure line to one
        /// summary, which is shown through MessageBoxShow after all IPs have been tried. The 50 ms
        /// pause separates consecutive requests.
        /// </summary>
        private void ModifyZwjSvrIp()
        {
            try
            {
                if (IsModifyZwjSvrIp(out List<string> listModifyZwjIp))
                {
                    InitMServerIP();
                    LogNC.LogHit("将指定中位机的服务IP修改为本机IP");
                    string strMsg = Resource.ModifyTheSpecifiedServiceIPToThisMachine + "\r\n";
                    foreach (string strIP in listModifyZwjIp)
                    {
                        bool bOK = _mServerIP.ModifySerIp(strIP);
                        if (bOK)
                        {
                            LogNC.LogHit(string.Format("设备IP:{0}指定服务器修改为本机IP成功!", strIP));
                        }
                        else
                        {
                            LogNC.LogErr(string.Format("设备IP:{0}指定服务器修改为本机IP失败!", strIP));
                        }
                        strMsg += string.Format(Resource2.DeviceIPModifyTheDesignatedServerToBeTheLocalIp, strIP, bOK ? Resource.success : Resource.failed) + "\r\n";
                        Thread.Sleep(50);
                    }
                    CaliMsgShow msg = new CaliMsgShow(strMsg);
                    MessageBoxShow(msg);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Creates the MServerIP helper once, with a 1000 ms timeout and its log output routed to
        /// LogNC.LogErr. Later calls reuse it.
        /// </summary>
        private void InitMServerIP()
        {
            try
            {
                if (_mServerIP == null)
                {
                    _mServerIP = new MServerIP();
                    _mServerIP.millisecondsTimeout = 1000;
                    _mServerIP.actLog += LogNC.LogErr;
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        private void AllDevOnline()
        {
            try
            {
                foreach (Network.Client c in _dicClient.Values)
                {
                    c.ClearCaliBoxChlInfo();
                    var list = c.LookForAllDev(Common.DevType.type.BRAMEDOR_CDC);
                    foreach (Device dev in list)
                    {
                        if (dev.IP == "127.0.0.1")
                        {
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(dev.IP))
                        {
                            continue;
                        }
                        if (!dev.IsOnline)
                        {
                            continue;
                        }
                        if (_configCali.bOnlySpeciZwjIP && !_configCali.listZwjIP.Contains(dev.IP))
                        {
                            continue;
                        }
                        CaliDevNodeInfo devNode = new CaliDevNodeInfo(dev);
                        DevOnline(dev, devNode);
                        _treeInfo.ListDev.Add(devNode);
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Populates one device node. The device's work state and occupied state are queried first,
        /// and if either query fails the method returns and the node stays empty. Each box of the
        /// device is then brought online and asked for base and detailed information. It gets a
        /// node with one child for every channel index from 0 to ChlCount - 1 that the client can
        /// resolve. A box that fails to connect or to return base information is logged and left
        /// out of the node.
        /// </summary>
        public void DevOnline(Device dev, CaliDevNodeInfo devNode)
        {
            try
            {
                if (dev == null)
                {
                    return;
                }
                LogNC.LogHit(string.Format(Resource1.StartToQueryTheWorkingStatusOfChannelEquipment, dev.DevUid));
                if (!_cmdManage.QueryDevWorkState(dev))
                {
                    LogNC.LogErr(string.Format(Resource1.FailedToQueryTheWorkingStatusOfTheChannelDevice, dev.DevUid));
                    return;
                }
                if (!_cmdManage.QueryDevOccupied(dev))
                {
                    LogNC.LogErr(string.Format(Resource1.FailedToQueryTheOccupiedStateOfTheChannelDevice, dev.DevUid));
                    return;
                }
                // The client is resolved from the device's server IP, the same key that
                // ConnectServer used.
                Network.Client c = this.LookForClient(dev.SvrIP);
                var list = c.LookForAllXwjBox(dev.DevType, dev.DevID);
                foreach (CaliXwjBox box in list)
                {
                    LogNC.LogHit(string.Format(Resource1.StartGettingOnline, box.ToString()));
                    if (!_cmdManage.GetConnect(box))
                    {
                        LogNC.LogErr(string.Format(Resource1.FailedToGetOnline, box.ToString()));
                    }
                    else
                    {
                        LogNC.LogHit(string.Format(Resource1.StartToGetBasicInformation, box.ToString()));
                        if (!_cmdManage.GetBoxBaseInfo(box))
                        {
                            LogNC.LogErr(string.Format(Resource1.FailedToObtainBasicInformation, box.ToString()));
                        }
                        else
                        {
                            LogNC.LogHit(string.Format(Resource1.StartToQueryDetailedDeviceData, box.ToString()));
                            // Detail queries are best effort: their failures are only logged, and
                            // the box node is built either way.
                            QueryBoxBasicInfo_Detail(box);
                            CaliXwjNodeInfo xwjNode = new CaliXwjNodeInfo(box);
                            for (int i = 0; i < box.ChlCount; i++)
                            {
                                CaliChannel chl = c.LookForCaliChl(box, i);
                                if (chl != null)
                                {
                                    xwjNode.AddChildNode(new CaliChannelNodeInfo(chl));
                                }
                            }

                            // For calibration tools, the connect time is written to the ini as a
                            // UTC value, under the same key that Init blanks at startup.
                            if (box.XwjType == XwjTypes.CaliTool)
                            {
                                DateTime dtConn = DateTime.Now;
                                string strConnUTC = CaliHelper.ConvertDateTimeToUTC(dtConn).ToString();
                                LogNC.LogHit($"工装{box.XwjID}上线时间:{dtConn.ToString("yyyy-MM-dd HH:mm:ss.fff")}({strConnUTC})");
                                CaliHelper.WriteIni_AssetCode(CaliHelper.IniKey_ToolConnTime, strConnUTC);
                            }
                            devNode.AddChildNode(xwjNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Chooses the set of detail queries by box type. IGBT_TOOL and any type not listed get no
        /// extra queries.
        /// </summary>
        private void QueryBoxBasicInfo_Detail(CaliXwjBox box)
        {
            try
            {
                switch (box.XwjType)
                {
                    case XwjTypes.Main:
                        QueryMainBaseInfo_Detail(box);
                        break;
                    case XwjTypes.Aux:
                        QueryAuxBaseInfo_Detail(box);
                        break;
                    case XwjTypes.CaliTool:
                        QueryCaliToolBaseInfo_Detail(box);
                        break;
                    case XwjTypes.HR_MULTI:
                        QueryMeterBaseInfo_Detail(box);
                        break;
                    case XwjTypes.IGBT_TOOL:
                        break;
                }

            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Main-box details: special functions, multimeter config, voltage and current range info,
        /// calibration segments and calibration info, then fix-info blocks when SoftwareVer reaches
        /// the parsed threshold. Special functions are queried before GetBoxAllRangeSegment, which
        /// reads box.SpecialFun to choose its voltage-segment types. Each helper logs its own
        /// failure, so the result is false only when something throws.
        /// </summary>
        private bool QueryMainBaseInfo_Detail(CaliXwjBox box)
        {
            try
            {
                GetBoxBaseInfo_PeculiarFunction(box);
                GetBoxBaseInfo_ConfigMultimeter(box);
                GetBoxBaseInfo_Volt(box);
                GetBoxBaseInfo_Curr(box);
                GetBoxAllRangeSegment(box);
                GetBoxBaseInfo_CaliInfo(box);

                //版本低的不支持返回
                if (UInt64.Parse("16777224") <= box.SoftwareVer)
                {
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.WaveFixInfo);
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.DigitalFixInfo);
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.XiaoleiAutoEmpty);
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
        /// Follows the main-box set, but queries the temperature value instead of multimeter config
        /// and current info. Segments come through GetBoxAllRangeSegment_Aux, which covers current
        /// ranges only. The same software-version gate applies to fix info.
        /// </summary>
        private bool QueryAuxBaseInfo_Detail(CaliXwjBox box)
        {
            try
            {
                GetBoxBaseInfo_PeculiarFunction(box);
                GetBoxBaseInfo_TempeValue(box);
                GetBoxBaseInfo_Volt(box);
                GetBoxAllRangeSegment_Aux(box);
                GetBoxBaseInfo_CaliInfo(box);

                //版本低的不支持返回
                if (UInt64.Parse("16777224") <= box.SoftwareVer)
                {
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.WaveFixInfo);
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.DigitalFixInfo);
                    GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.XiaoleiAutoEmpty);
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
        /// Tools flagged multi-channel in SpecialFun also fetch tool configuration. Multi-range
        /// tools query every voltage, current and shunt-resistance range, and multi-channel
        /// multi-range tools add wave fix info and the two auto-find step tables. A single-range
        /// tool queries range 0 only: charge current (discharge is skipped for calibration tools),
        /// shunt resistance on channel 1, and voltage.
        /// </summary>
        private bool QueryCaliToolBaseInfo_Detail(CaliXwjBox box)
        {
            try
            {
                GetBoxBaseInfo_PeculiarFunction(box);
                if (box.SpecialFun != null && box.SpecialFun.IsMutiChlTool)
                {
                    GetBoxBaseInfo_ConfigTool(box);
                }

                if (CaliEnum.IsMultRangeTool(box.ToolOrRangType))
                {
                    GetBoxBaseInfo_Volt(box);
                    GetBoxBaseInfo_Curr(box);
                    GetBoxBaseInfo_Resis(box);
                    if (box.SpecialFun != null && box.SpecialFun.IsMutiChlTool)
                    {
                        GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.WaveFixInfo);
                        GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.XiaoleiAutoFindVoltSteps);
                        GetBoxBaseInfo_FixInfo(box, GetXwjFixInfoTypes.XiaoleiAutoFindCurrSteps);
                    }
                }
                else
                {
                    if (!CaliEnum.IsMultRangeTool(box.ToolOrRangType))
                    {
                        GetBoxBaseInfo_CurrValue(box, 0);
                        GetBoxBaseInfo_ResisValue(box, 0, 1);
                    }
                    GetBoxBaseInfo_VoltValue(box, 0);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }
        private bool QueryMeterBaseInfo_Detail(CaliXwjBox box)
        {
            try
            {
                GetBoxBaseInfo_ConfigMultimeter(box);
                GetBoxBaseInfo_Volt(box);
                GetBoxBaseInfo_Curr(box);
                GetBoxAllRangeSegment(box);
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Each GetBoxBaseInfo helper below sends one command and logs a localized error naming the
        /// box when the command returns false. None of them returns a result, so callers always
        /// carry on.
        /// </summary>
        private void GetBoxBaseInfo_TempeValue(CaliXwjBox box)
        {
            if (!_cmdManage.GetBoxTemperatureValue(box))
            {
                LogNC.LogErr(string.Format(Resource1.FailedToObtainBasicTemperatureInformation, box.ToString()));
            }
        }
        private void GetBoxBaseInfo_FixInfo(CaliXwjBox box, GetXwjFixInfoTypes InfoType)
        {
            if (!_cmdManage.GetBoxFixInfo(box, InfoType))
            {
                LogNC.LogErr(string.Format(Resource2.FailedToObtainFixedInformationFixedInformation, box.ToString(), InfoType.ToString()));
            }
        }

        private void GetBoxBaseInfo_ConfigMultimeter(CaliXwjBox box)
        {
            if (!_cmdManage.GetConfigMultimeterXWJInfo(box, 0, 0, 0, 0, 0))
            {
                LogNC.LogErr(string.Format(Resource1.getCOnfigMultXwjFail, box.ToString()));
            }
        }

        private void GetBoxBaseInfo_ConfigTool(CaliXwjBox box)
        {
            if (!_cmdManage.GetConfigToolXWJInfo(box, 0, 0, 0, 0, 0))
            {
                LogNC.LogErr(string.Format($"{box.ToString()} 获取配置工装下位机信息失败"));
            }
        }

        private void GetBoxBaseInfo_CaliInfo(CaliXwjBox box)
        {
            if (!_cmdManage.GetCaliInfo(box))
            {
                LogNC.LogErr(string.Format(Resource1.FailedToObtainCalibrationInformation, box.ToString()));
            }
        }

        private void GetBoxBaseInfo_PeculiarFunction(CaliXwjBox box)
        {
            if (!_cmdManage.GetBoxPeculiarFunction(box))
            {
                LogNC.LogErr(string.Format(Resource1.FailedToObtainSpecialFunctionOfLowerComputer, box.ToString()));
            }
        }
        /// <summary>
        /// Queries voltage ranges upward from 0 while below VoltRangeNum, at most five of them
        /// (indices 0 to 4). If VoltRangeNum is 7, ranges 0 to 4 are queried, then an error is
        /// logged and the rest are skipped; a VoltRangeNum of 0 queries nothing.
        /// </summary>
        private void GetBoxBaseInfo_Volt(CaliXwjBox box)
        {
            byte bi = 0;
            for (; bi < box.VoltRangeNum; bi++)
            {
                if (bi >= 5)
                {
                    LogNC.LogErr(string.Format(Resource2.BasicVoltageInfoNumberOfEffectiveVoltageRangesExceedsTheMaximumRangeIndex, box.ToString(), 5));
                    return;
                }
                GetBoxBaseInfo_VoltValue(box, bi);
            }
        }
        private void GetBoxBaseInfo_VoltValue(CaliXwjBox box, byte iRangeIndex)
        {
            if (!_cmdManage.GetBoxVoltBaseInfo(box, iRangeIndex))
            {
                LogNC.LogErr(string.Format(Resource2.FailedToObtainBasicVoltageInformationMeasurementProgramNumber, box.ToString(), iRangeIndex));
            }
        }

        /// <summary>
        /// Queries shunt-resistance values per current range, with the same five-range cap.
        /// Ordinary tools use channel 1 only, while multi-channel calibration tools repeat the
        /// ranges for channels 1 to 8. The cap returns from the whole method: with CurrRangeNum 6
        /// on a multi-channel tool, channel 1 gets ranges 0 to 4 and channels 2 to 8 are not
        /// queried.
        /// </summary>
        private void GetBoxBaseInfo_Resis(CaliXwjBox box)
        {
            try
            {
                if (!CaliEnum.IsMultiChlCaliTool(box.ToolOrRangType))
                {
                    for (byte i = 0; i < box.CurrRangeNum; i++)
                    {
                        if (i >= 5)
                        {
                            LogNC.LogErr(string.Format(Resource2.UsedShuntValueCurrentEffectiveRangeNumberExceedsTheMaximumRangeIndexNumber, box.ToString(), 5));
                            return;
                        }
                        GetBoxBaseInfo_ResisValue(box, i, 1);
                    }
                }
                else
                {
                    for (int k = 1; k <= 8; k++)
                    {
                        for (byte i = 0; i < box.CurrRangeNum; i++)
                        {
                            if (i >= 5)
                            {
                                LogNC.LogErr(string.Format(Resource2.UsedShuntValueCurrentEffectiveRangeNumberExceedsTheMaximumRangeIndexNumber, box.ToString(), 5));
                                return;
                            }
                            GetBoxBaseInfo_ResisValue(box, i, k);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        private void GetBoxBaseInfo_ResisValue(CaliXwjBox box, byte iRangeIndex, int chlID)
        {
            if (!_cmdManage.GetBoxResisValue(box, iRangeIndex, chlID))
            {
                LogNC.LogErr(string.Format(Resource2.FailedToObtainTheUsedShuntValueMeasurementProgramNumber, box.ToString(), iRangeIndex));
            }
        }
        /// <summary>
        /// Uses the same loop and five-range cap as the voltage query, over CurrRangeNum.
        /// </summary>
        private void GetBoxBaseInfo_Curr(CaliXwjBox box)
        {
            byte bi = 0;
            for (; bi < box.CurrRangeNum; bi++)
            {
                if (bi >= 5)
                {
                    LogNC.LogErr(string.Format(Resource2.BasicCurrentInfoNumberEffectiveCurrRangesExceedsIndexNumberOfMaxRange, box.ToString(), 5));
                    return;
                }
                GetBoxBaseInfo_CurrValue(box, bi);
            }
        }
        /// <summary>
        /// Charge current is queried for every box; discharge current only for boxes that are not
        /// calibration tools. A failed charge query does not stop the discharge query.
        /// </summary>
        private void GetBoxBaseInfo_CurrValue(CaliXwjBox box, byte iRangeIndex)
        {
            try
            {
                if (!_cmdManage.GetBoxChgCurrBaseInfo(box, iRangeIndex))
                {
                    LogNC.LogErr(string.Format(Resource2.FailedToObtainBasicChargingCurrentInformationMeasurementProgramNumber, box.ToString(), iRangeIndex));
                }

                if (box.XwjType != XwjTypes.CaliTool)
                {
                    if (!_cmdManage.GetBoxDisChgCurrBaseInfo(box, iRangeIndex))
                    {
                        LogNC.LogErr(string.Format(Resource2.FailedToObtainBasicInformationOfDischargeCurrentMeasurementProgramNumber, box.ToString(), iRangeIndex));
                    }
                }

            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Requests auxiliary current-factor segments for each current range, with the five-range
        /// cap, on one channel only. chlid is ChlCount - 1 cast to byte, and the channel sent is
        /// chlid + 1, so a box with 16 channels asks for channel 16. The byte cast wraps above 256
        /// channels, so 257 gives chlid 0 and channel 1. A box with no channels produces one log
        /// line and sends nothing.
        /// </summary>
        private void GetBoxAllRangeSegment_Aux(CaliXwjBox box)
        {
            try
            {
                int chlCount = box.ChlCount;
                if (chlCount <= 0)
                {
                    LogNC.LogErr(string.Format(Resource1.NumberOfAuxiliaryChannelCaliSegmentsNumberLowerComputerChl, box.ToString()));
                    return;
                }
                byte chlid = (byte)(chlCount - 1);    //0-15
                byte bi = 0;
                for (; bi < box.CurrRangeNum; bi++)
                {
                    if (bi >= 5)
                    {
                        LogNC.LogErr(string.Format(Resource2.AuxChlCaliSegmCurrEffectiveRangeExceedsMaxRangeIndexNum,
                                                   box.ToString(), 5));
                        return;
                    }
                    GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.AuxCurrFactor, bi);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Requests calibration segments for channel number ChlCount, computed as in the auxiliary
        /// version. Each current range gets current and AD current factors. Each voltage range gets
        /// voltage factors or, when SpecialFun.ReverseStatus is set, current-out and AD current
        /// factors. Hitting the five-range cap in the current loop returns before any voltage
        /// segment is requested.
        /// </summary>
        private void GetBoxAllRangeSegment(CaliXwjBox box)
        {
            try
            {
                int chlCount = box.ChlCount;
                if (chlCount <= 0)
                {
                    LogNC.LogErr(string.Format(Resource1.CaliSegmChlsLowerComputerIs0, box.ToString()));
                    return;
                }
                byte chlid = (byte)(chlCount - 1);
                byte bi = 0;
                for (; bi < box.CurrRangeNum; bi++)
                {
                    if (bi >= 5)
                    {
                        LogNC.LogErr(string.Format(Resource2.CaliSegmCurrEffectiveRangesExceedsMaxiRangeIndex, box.ToString(), 5));
                        return;
                    }
                    GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.CurrFactor, bi);
                    GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.AdCurrFactory, bi);
                }
                for (bi = 0; bi < box.VoltRangeNum; bi++)
                {
                    if (bi >= 5)
                    {
                        LogNC.LogErr(string.Format(Resource2.CaliSegmVoltEffectiveRangesExceedsMaxiRangeIndex, box.ToString(), 5));
                        return;
                    }
                    if (box.SpecialFun != null
                        && box.SpecialFun.ReverseStatus)
                    {
                        GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.CurrOut, bi);
                        GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.AdCurrFactor, bi);
                    }
                    else
                    {
                        GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.VoltFactor, bi);
                        GetBoxBaseInfo_Segment(box, chlid + 1, StepADTypes.AdVoltFactor, bi);
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Sends one segment query; the failure text names the step type through CaliEnum.Text.
        /// </summary>
        private void GetBoxBaseInfo_Segment(CaliXwjBox box, int ChlID, StepADTypes type, byte iRangeIndex)
        {
            if (!_cmdManage.GetBoxCaliSegment(box, ChlID, type, iRangeIndex))
            {
                LogNC.LogErr(string.Format(ResourceN.CaliSegmCaliStepMeasurProgramNumber,
                                           box.ToString(), CaliEnum.Text(type), iRangeIndex));
            }
        }
        /// <summary>
        /// Fire-and-forget ping: the delegate runs on the thread pool through BeginInvoke, and the
        /// method returns at once. When the reply status is Success, the callback adds the IP to
        /// the OK list for the node type, under _pingLock. MultimeterInfo and ManageInfo are
        /// accepted but store nothing. A timeout, a failed status or any exception inside the ping
        /// simply leaves the IP out, and nothing is reported.
        /// </summary>
        public void IsPingIpOK(string strIP, CaliNodeTypes t, int nPintTimeout)
        {
            try
            {
                Func<bool> d = new Func<bool>(delegate ()
                 {
                     try
                     {
                         Ping pingCtrl = new Ping();
                         PingReply pingReply = pingCtrl.Send(strIP, nPintTimeout);
                         return pingReply.Status == IPStatus.Success;
                     }
                     catch
                     {
                         return false;
                     }
                 });
                AsyncCallback c = new AsyncCallback(delegate (IAsyncResult bResult)
                {
                    if (d.EndInvoke(bResult))
                    {
                        lock (_pingLock) switch (t)
                        {
                            case CaliNodeTypes.MultimeterInfo:
                                break;
                            case CaliNodeTypes.ManageInfo:
                                break;
                            case CaliNodeTypes.IGBT_Tool:
                                _configCali.listOKIGBT_ToolIp.Add(strIP);
                                break;
                            case CaliNodeTypes.MultimeterManage:
                                _configCali.listOKMultIP.Add(strIP);
                                break;
                            case CaliNodeTypes.TempInstrumentManage:
                                _configCali.listOKTempIP.Add(strIP);
                                break;
                        }
                    }
                });
                d.BeginInvoke(c, null);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Clears the multimeter OK list under the lock and starts a ping for each configured
        /// address. The list fills in as replies arrive, and RunThreadCaliOnline waits for them
        /// before MultimeterOnline reads it.
        /// </summary>
        public void PingMultimeterIp()
        {
            try
            {
                LogNC.LogHit("ping 万用表IP");
                OnlineTip(Common.Log.Leaver.CaliClient, "ping 万用表IP");
                lock (_pingLock) _configCali.listOKMultIP.Clear();
                foreach (string strIP in _configCali.listMultIP)
                {
                    IsPingIpOK(strIP, CaliNodeTypes.MultimeterManage, PintTimeout);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Adds a multimeter node for each address that answered, wrapping the address in the meter
        /// driver class.
        /// </summary>
        private void MultimeterOnline()
        {
            try
            {
                foreach (string strIP in CopyOKIpList(_configCali.listOKMultIP))
                {
                    _treeInfo.MultimeterManage.AddChildNode(new MultimeterNodeInfo(new KeySight_34461A(strIP)));
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Follows the multimeter ping pattern, for temperature instrument addresses and
        /// listOKTempIP.
        /// </summary>
        private void PingTempInstrumentIp()
        {
            try
            {
                LogNC.LogHit("ping 温度仪IP");
                OnlineTip(Common.Log.Leaver.CaliClient, "ping 温度仪IP");
                lock (_pingLock) _configCali.listOKTempIP.Clear();
                foreach (string strIP in _configCali.listTempIP)
                {
                    IsPingIpOK(strIP, CaliNodeTypes.TempInstrumentManage, PintTimeout);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// Adds one temperature instrument node per answering address, built on the calibrator
        /// driver class.
        /// </summary>
        private void TempInstrumentOnline()
        {
            try
            {
                foreach (string strIP in CopyOKIpList(_configCali.listOKTempIP))
                {
                    _treeInfo.TempInstrumentManage.AddChildNode(new TempInstrumentNodeInfo(new TempCalibratorJY_951(strIP)));
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same ping pattern, for IGBT tool addresses and listOKIGBT_ToolIp.
        /// </summary>
        private void PingIGBT_Ip()
        {
            try
            {
                LogNC.LogHit("ping IGBT工装IP");
                OnlineTip(Common.Log.Leaver.CaliClient, "ping IGBT工装IP");
                lock (_pingLock) _configCali.listOKIGBT_ToolIp.Clear();
                foreach (string strIP in _configCali.listIGBT_ToolIp)
                {
                    IsPingIpOK(strIP, CaliNodeTypes.IGBT_Tool, PintTimeout);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Numbers each tool by its position in the snapshot, which follows the order in which
        /// replies arrived rather than the order in listIGBT_ToolIp. If the second configured
        /// address answers before the first, it gets index 0.
        /// </summary>
        private void IGBT_Online()
        {
            try
            {
                List<string> listOKIp = CopyOKIpList(_configCali.listOKIGBT_ToolIp);
                int n = listOKIp.Count;
                for (int i = 0; i < n; i++)
                {
                    string strIP = listOKIp[i];
                    _treeInfo.IGBT_Tools.AddChildNode(new IGBT_ToolNodeInfo(new Common.NewCali.IGBT_Tool(i, strIP)));
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
    }
}
