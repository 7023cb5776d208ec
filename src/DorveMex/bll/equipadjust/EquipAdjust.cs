/*
 * Runs automatic adjustment of device channels against tooling and a multimeter. StartEquipAdjust
 * picks a path from the first channel's tool. A Modbus tool or an ordinary tool adjusts channels
 * one at a time, through the _IGBT methods or EquipAdjustOneChl. ForestTwoTool and
 * CommonMutillTool adjust all channels together. Every path occupies channels, walks calibration
 * types, ranges and segments, sets and samples a low and a high point, and computes KB into the
 * shared _listCaliGridDate rows. EndCaliDateResult queues finished segments; a writer thread or
 * EndWriteKb writes their KB and flags failed rows, which StartEquipAdjustErrSegm then retests.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using static Common.Cail.CaliRecord;
using Common.Log;
using Common.NewareCalculation;
using Common.Resource;
using Modbus.Device;
using Network;
using DorveMex.BLL.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace DorveMex.BLL
{
    /// <summary>
    /// Holds per-run state shared by the adjustment thread, the KB writer thread, the polling timer
    /// and the sample callbacks. StartEquipAdjust resets the timing fields, the info-time map and
    /// the repeat counts at the start of every run.
    /// </summary>
    public class EquipAdjust
    {
        /// <summary>
        /// Used only when MultiToolMode is on, to replace the tool channel ID taken from
        /// dicDevChlAndToolChlMap with one matched to the device channel.
        /// </summary>
        ToolMatchup _toolMatchup = new ToolMatchup();

        /// <summary>
        /// Supplies every switch that shapes a run: no-tool mode, selected calibration types,
        /// ranges to adjust, wait times, retest count and the channel-to-tool-channel map. The
        /// helpers built in the constructor receive this same instance.
        /// </summary>
        private CaliSystemConfig _configCali;
        private CaliFunction _caliFunction;
        private int _nTaskID = 0;

        /// <summary>
        /// Occupies, shuts and releases device channels. Each path pairs Qccupy with Release so the
        /// channel is handed back after adjustment, and the _caliMutualChl and MutualChl calls do
        /// the same for a partner channel.
        /// </summary>
        private ChlOperation _chlQccupy;
        /// <summary>
        /// Raised with BeginInvoke after KB results are written, so a subscriber's refresh runs on
        /// a pool thread and does not hold up the writer.
        /// </summary>
        public Action UpdateEvent;
        /// <summary>
        /// Invoked without a null check when the wire check finds a reading in its window, so a
        /// handler must be attached before a run with ToolRelayVoltWireCheck on.
        /// </summary>
        public Action<string> MessageboxShowEvent;
        /// <summary>
        /// Index in _listCaliGridDate of the most recent high-point row stored by
        /// UpdatelistCaliGridDate, exposed through UpdateLocation.
        /// </summary>
        private int _updateLocation;
        /// <summary>
        /// Seconds taken by the last StartEquipAdjust call, written in its finally block so it is
        /// set even when the run fails.
        /// </summary>
        private double _totalTime_s;
        private MultimeterImp _Multimeter;
        private CaliRTData_Upload caliRTData_Upload;
        private CaliKBValue_Upload caliKBValue_Upload;
        private CaliTaskFinished_Up caliTaskFinished_Up;
        /// <summary>
        /// Created only by InitTimer in the common multi-channel tool path; Stop and the end of
        /// that path stop it.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Channel and tool of the pass in progress. Stop reads these fields to end calibration on
        /// whatever is active when it is called from another thread.
        /// </summary>
        private CaliChannel _currCaliChl;
        private CaliChannel _currMutualCaliChl;
        private CailBox _currToolBox;
        /// <summary>
        /// Channel lists of a batch run. Stop ends and releases every channel in them, and the
        /// common multi-channel tool steps search the mutual list for the partner with the same
        /// ChlID.
        /// </summary>
        private List<CaliChannel> _currListCaliChl;
        private List<CaliChannel> _currListMutualCaliChl;
        /// <summary>
        /// Low and high rows of the point pair being sampled, and the row currently under the
        /// meter. The sample callbacks read these fields, so they must be assigned before
        /// DlgSampleMr is called.
        /// </summary>
        private CaliGridDate _lowCaliDate;
        private CaliGridDate _highCaliDate;
        private CaliGridDate _cgdTemp;
        /// <summary>
        /// Background KB writer, recreated whenever it is null or has finished. ThredWriteKb
        /// finishes after every job it handles, so it is restarted often.
        /// </summary>
        private Thread _thredWriteKb;
        /// <summary>
        /// Channels that TimerUp samples on each tick; the walk is done under _lockMutualCaliChl.
        /// </summary>
        private List<CaliChannel> _listCaliChl = new List<CaliChannel>();
        private object _lockMutualCaliChl = new object();
        /// <summary>
        /// Maps each box to the time of its last successful KB write. EndWriteCaliInfo sends one
        /// entry per box, and a box written several times keeps only the latest time.
        /// </summary>
        Dictionary<CailBox, DateTime> _dicCaliInfoTime = new Dictionary<CailBox, DateTime>();

        /// <summary>
        /// Result rows for the grid and the export. The setter swaps the list that every method
        /// below adds to and updates.
        /// </summary>
        public List<CaliGridDate> listCaliGridDate
        {
            get { return _listCaliGridDate; }
            set { _listCaliGridDate = value; }
        }
        List<CaliGridDate> _listCaliGridDate = new List<CaliGridDate>();

        public int UpdateLocation
        {
            get { return _updateLocation; }
            set { _updateLocation = value; }
        }

        public double totalTime_s
        {
            get { return _totalTime_s; }
            set { _totalTime_s = value; }
        }

        /// <summary>
        /// Keyed by BoxCalc.AutoCaliTypeToString strings. When ToolErrPassAdjust is on, a present
        /// key makes EquipAdjustOneChl skip that type, and a tip is logged only when the value is
        /// true.
        /// </summary>
        public Dictionary<string, bool> DicOneCaliErr
        {
            get { return _dicOneCaliErr; }
            set { _dicOneCaliErr = value; }
        }
        Dictionary<string, bool> _dicOneCaliErr = new Dictionary<string, bool>();

        /// <summary>
        /// Run start and end times passed to the exporter. The end time stays DateTime.MinValue
        /// when a run throws or is aborted before finishing.
        /// </summary>
        private DateTime _startEquipAdjustTime = DateTime.MinValue;
        private DateTime _endEquipAdjustTime = DateTime.MinValue;

        /// <summary>
        /// Helpers built once in the constructor and shared by every path. They cover segment
        /// lookup, KB reference points, tool commands, channel work state, sampling, KB calculation
        /// and KB writing.
        /// </summary>
        CaliPeriod _caliPeriod;
        ReSetSegKBHighLowPoint _reSetSegKBHighLowPoint;
        ToolOperation _toolOperation;
        DoSetChlWorkPro _doSetChlWorkPro;
        Sample _sample;
        DoCalculateKB _doCalculateKB;
        DoWriteKb _doWriteKb;

        Common.ITipLog _logInfo;
        /// <summary>
        /// Per-channel attempt count, keyed by the channel string. The first pass adds 1 with
        /// Dictionary.Add, so a channel string repeated in one run throws. Each retest round adds
        /// 1, and the count is copied into cali_count of the retested rows. Example: one first pass
        /// and two retest rounds give 3.
        /// </summary>
        Dictionary<string, byte> dicRepeatChl = new Dictionary<string, byte>();


        /// <summary>
        /// Wires the helpers to the same config, calibration functions and log, and subscribes the
        /// two sample callbacks so the sample loop can report each reading and ask whether it is
        /// acceptable.
        /// </summary>
        public EquipAdjust(List<Client> listClient, CaliSystemConfig torsalixConfig, int taskID, CaliFunction caliFunction, MultimeterImp multimeter, Common.ITipLog logInfo)
        {
            _logInfo = logInfo;
            _configCali = torsalixConfig;

            _caliFunction = caliFunction;
            _nTaskID = taskID;
            _Multimeter = multimeter;

            _caliPeriod = new CaliPeriod();
            _reSetSegKBHighLowPoint = new ReSetSegKBHighLowPoint();
            _toolOperation = new ToolOperation(listClient, _configCali, _caliFunction, _logInfo);
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);
            _sample = new Sample(_configCali, _caliFunction, _logInfo, true, _Multimeter);
            // actSampleEvent feeds the status text. fucIsOK_show_Meter decides whether a reading
            // is accepted, using the KB calculation for high points.
            _sample.actSampleEvent += _sample_actSampleEvent;
            _sample.fucIsOK_show_Meter += _sample_fucIsOK_show_Meter;
            _doCalculateKB = new DoCalculateKB(_configCali);
            _doWriteKb = new DoWriteKb(_configCali, _caliFunction, _logInfo);


            _chlQccupy = new ChlOperation(torsalixConfig, listClient, _caliFunction, logInfo);


            caliRTData_Upload = new CaliRTData_Upload(logInfo);
            caliKBValue_Upload = new CaliKBValue_Upload(logInfo);
            caliTaskFinished_Up = new CaliTaskFinished_Up(logInfo);
        }
        /// <summary>
        /// Receives the multi-line status text built for each sample reading.
        /// </summary>
        public event Action<string> actEquipAdjustSamp;

        /// <summary>
        /// Ends calibration on the current channel, its partner, any batch lists, the multimeter
        /// and the timer, in that order. It reads only the current-pass fields, so it acts on
        /// whatever pass was active when called.
        /// </summary>
        public void Stop()
        {
            if (_currToolBox != null)
            {
                // For a Modbus tool the channel ID is written to holding register 40000.
                // _currCaliChl and _currToolBox are set together in the per-channel loop and in
                // the retest, so both refer to the same pass.
                if (_currToolBox.ModbusMaster != null)
                {
                    ushort cmdValue = (ushort)(_currCaliChl.ChlID);
                    _currToolBox.ModbusMaster.WriteSingleRegister((ushort)40000, cmdValue);
                }
                else if (!_configCali.NoToolAutoCaliMode)
                {
                    _toolOperation.ToolChlEndCali(_currToolBox);
                }
            }
            if (_currCaliChl != null)
            {

                _caliFunction.ChlEndCali(_currCaliChl.Box, _currCaliChl.ChlID);
                _chlQccupy.ChlShut(_currCaliChl);
                _chlQccupy.Release(_currCaliChl);
                // With a NewMutillTool the partner channel is also ended. Channel 2 pairs with
                // channel 1, and any other ID pairs with channel 2; for example, channel 3 pairs
                // with 2.
                if (_currToolBox != null && _currToolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool)
                {
                    if (_currCaliChl.ChlID == 2)
                    {
                        _chlQccupy.MutualChlShut(_currCaliChl, 1);
                        _caliFunction.ChlEndCali(_currCaliChl.Box, 1);
                        _chlQccupy.Release_caliMutualChl(_currCaliChl, 1);
                    }
                    else
                    {
                        _chlQccupy.MutualChlShut(_currCaliChl, 2);
                        _caliFunction.ChlEndCali(_currCaliChl.Box, 2);
                        _chlQccupy.Release_caliMutualChl(_currCaliChl, 2);
                    }
                }
            }
            // Batch lists are ended channel by channel, and the results of these calls are not
            // used.
            if (_currListCaliChl != null)
            {
                foreach (CaliChannel caliChl in _currListCaliChl)
                {
                    _caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID);
                    _chlQccupy.ChlShut(caliChl);
                    _chlQccupy.Release(caliChl);
                }
            }
            if (_currListMutualCaliChl != null)
            {
                foreach (CaliChannel chl in _currListMutualCaliChl)
                {
                    _chlQccupy.ChlShut(chl);
                    _caliFunction.ChlEndCali(chl.Box, chl.ChlID);
                    _chlQccupy.Release(chl);
                }
            }
            if (_Multimeter != null)
            {
                _Multimeter.Stop();
            }
            if (timer != null) { timer.Stop(); }

        }
        /// <summary>
        /// Starts a 2000 ms repeating timer. Elapsed runs TimerUp on a pool thread, concurrently
        /// with the adjustment thread.
        /// </summary>
        private void InitTimer()
        {
            int interval = 2000;

            timer = new Timer(interval);
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Elapsed += new ElapsedEventHandler(TimerUp);
            timer.Start();
        }
        /// <summary>
        /// 计时up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerUp(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Each tick requests a sample from every listed channel, using the
                // auto-calibration call for Aux boxes. The lock keeps the list steady during the
                // walk, and exceptions are logged so the next tick still runs.
                if (_listCaliChl.Count > 0)
                {
                    lock (_lockMutualCaliChl)
                    {
                        foreach (CaliChannel chl in _listCaliChl)
                        {
                            CailMessage cm = new CailMessage();
                            if (chl.Box.boxType != CailEnum.BoxType.Aux)
                            {
                                //往复每一个设备采样
                                _caliFunction.GetChlSample(chl.Box, chl.ChlID, out cm);
                            }
                            else
                            {
                                //往复每一个设备采样
                                _caliFunction.GetAuxChlSample_AutoCali(chl.Box, chl.ChlID, out cm);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("TimerUp Exception:" + ex.ToString());
            }
        }


        /// <summary>
        /// 混合量程，自动测试、调整过程
        /// </summary>
        public void StartEquipAdjust(List<CaliChannel> listCaliChl, Dictionary<string, CailBox> dicToolBox, CailBox multiBox, bool IsClearAdjustData = true, List<CaliChannel> MutualCaliChl = null)
        {
            // Timing is reset first so the finally block can compute the elapsed time even if the
            // run fails. The end time stays MinValue until the run reaches its last step.
            _startEquipAdjustTime = DateTime.Now;
            _endEquipAdjustTime = DateTime.MinValue;
            _totalTime_s = 0;
            try
            {
                _logInfo.SendTip(Leaver.NC5000, Resource.StartEquipmentAdjustment);
                // With IsClearAdjustData false the old rows stay, and UpdatelistCaliGridDate
                // replaces any row with the same key instead of adding a second one.
                if (IsClearAdjustData)  //IsClearAdjustData为默认值true时，清空list中所有数据
                {
                    _listCaliGridDate.Clear();
                }
                // The info-time map and the repeat counts always start empty, whatever
                // IsClearAdjustData is.
                _dicCaliInfoTime.Clear();
                dicRepeatChl.Clear();
                try
                {
                    // A failed connect is logged and retried once. A second exception goes to the
                    // outer catch and ends the run.
                    _Multimeter.Connect(multiBox);
                }
                catch
                {
                    _logInfo.SendTip(Leaver.Warn, string.Format(Resource1.IPTcpCantConnect + "," + Resource.reconnect, multiBox.conMultIP));
                    _Multimeter.Connect(multiBox);
                }
                CailBox toolBox = null;
                // The first channel's tool picks the path for the whole list. TryGetValue leaves
                // toolBox null when the key is absent, so the null-conditional checks below are
                // false and the per-channel loop runs.
                if (!_configCali.NoToolAutoCaliMode)
                {
                    dicToolBox.TryGetValue(listCaliChl[0].ToString(), out toolBox);//找该设备的工装
                }

                // ForestTwoTool adjusts all listed channels together. _currListCaliChl is set
                // first so Stop can reach them.
                if (!_configCali.NoToolAutoCaliMode && toolBox?.RangeType == CailEnum.eToolRangeType.ForestTwoTool)//如果工装类型为3通道2TOOL类型(双功率类型) ，则批量调整所有通道
                {
                    _currListCaliChl = listCaliChl;
                    EquipAdjustAllChl(listCaliChl, toolBox, multiBox);
                }
                else if (!_configCali.NoToolAutoCaliMode && toolBox?.RangeType == CailEnum.eToolRangeType.CommonMutillTool)//如果工装类型为通用多通道工装 ，则批量调整所有通道
                {
                    _currListCaliChl = listCaliChl;
                    _currListMutualCaliChl = MutualCaliChl;
                    EquipAdjustAllChl_Mutual(listCaliChl, MutualCaliChl, toolBox, multiBox);
                }
                else
                {
                    // Per-channel path: each channel gets its own tool, occupation and full type
                    // sequence in turn.
                    foreach (CaliChannel caliChl in listCaliChl)//遍历所有需调整的通道
                    {
                        if (_configCali.NoToolAutoCaliMode)
                        {
                            // No-tool mode builds a fresh placeholder box for every channel. Its
                            // RangeType and ModbusMaster still decide the branches below.
                            toolBox = new CailBox(Common.DevType.type.unknow, 1, 1, new Device()); //无工装模式       
                        }
                        else
                        {
                            // A channel without a mapped tool is logged and skipped, and the
                            // remaining channels continue.
                            if (!dicToolBox.ContainsKey(caliChl.ToString()))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.AdjustXwjNoCanTool, caliChl.ToString()));
                                continue;
                            }
                            toolBox = dicToolBox[caliChl.ToString()];//找该设备的工装
                            _currToolBox = toolBox;
                        }

                        // Dictionary.Add throws when the same channel string appears twice, and
                        // the outer catch then ends the whole run.
                        dicRepeatChl.Add(caliChl.ToString(), 1);
                        _currCaliChl = caliChl;
                        // For a NewMutillTool on a Self box the partner is picked by ID:
                        // calibrating channel 2 selects channel 1, and any other channel selects
                        // channel 2; for example, channel 3 selects 2. Only the first match is
                        // kept.
                        if (!_configCali.NoToolAutoCaliMode && toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)
                        {
                            List<CaliChannel> list = listCaliChl.Where(f => (f.ChlID == 1 && caliChl.ChlID == 2) || (f.ChlID == 2 && caliChl.ChlID != 2)).ToList();
                            if (list.Count > 0)
                            {
                                _currMutualCaliChl = list[0];
                            }
                        }
                        // A Modbus master on the tool selects the register-driven _IGBT sequence.
                        if (toolBox.ModbusMaster != null)
                        {
                            EquipAdjustOneChl_IGBT(caliChl, toolBox, multiBox);
                        }
                        else
                        {
                            EquipAdjustOneChl(caliChl, toolBox, multiBox);//启动某一个通道的调整
                        }

                    }
                }
                // Calibration times are sent once per box after all channels, using the times
                // DealWithWriteKb recorded.
                EndWriteCaliInfo();
                _Multimeter.Stop();
                _logInfo.SendTip(Leaver.NC5000, Resource.NormalTestAdjustmentCompleted);//常规测试及调整完成
                int howTimes = _configCali.nCranialCount;

                _logInfo.SendTip(Leaver.NC5000, string.Format(string.Format(Resource1.NumberOfErrorRetests, howTimes)));

                // Each round reselects the rows still flagged bError, since the retest's
                // EndWriteKb updates the flags. With nCranialCount 3 and no errors left after
                // round 1, the loop stops before round 2. A count of 0 skips retests.
                for (int i = 0; i < _configCali.nCranialCount; i++)  //当程序设置的参数为为默认值0，不会进入该循环
                {
                    List<CaliGridDate> listCaliDateError = _listCaliGridDate.Where(f => f.bError).ToList();
                    _logInfo.SendTip(Leaver.NC5000, string.Format(string.Format(Resource1.NumberOfErrorRetestsCount, listCaliDateError.Count)));
                    if (listCaliDateError.Count < 1)
                    {
                        break;
                    }
                    StartEquipAdjustErrSegm(listCaliDateError);
                    _logInfo.SendTip(Leaver.NC5000, string.Format(string.Format(Resource1.RoundErrorRetestEnds, (i + 1))));
                }
                _endEquipAdjustTime = DateTime.Now;
            }

            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr("StartEquipAdjust Exception:" + ex.ToString());
                _logInfo.SendTip(Leaver.Error, ex.Message);
            }
            finally
            {

                // Elapsed time is taken from the start stamp on every exit: success, failure or
                // abort.
                _totalTime_s = (DateTime.Now - _startEquipAdjustTime).TotalSeconds;

                string strTime = string.Format(Resource1.TimeConsumingEquipmentAdjustmentTest + "", SystemUnit.SetTimeDispaly(SystemUnit.ToBaseValue(_totalTime_s, Common.Unit.UnitIndex.s)));
                LogNCTemp.LogHit(strTime);
                _logInfo.SendTip(Leaver.NC5000, strTime);
            }
        }
        /// <summary>
        /// IGBT per-channel sequence on Self boxes: CV on range 0, then CC and DC for each selected
        /// CC range. Any false result from AdiustCaliType_IGBT returns at once, so the KB flush,
        /// channel end, release and relay close below are skipped for this channel.
        /// </summary>
        private void EquipAdjustOneChl_IGBT(CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            // The indexer throws KeyNotFoundException for a channel missing from
            // dicDevChlAndToolChlMap, which ends the run in StartEquipAdjust.
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

            if (caliChl.Box.boxType == CailEnum.BoxType.Self) //设备允许调整且处于CV状态
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCV)
                {
                    bool isOk = AdiustCaliType_IGBT(caliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.CV));
                    if (!isOk)
                    {
                        return;
                    }
                }
                foreach (KeyValuePair<int, double> items in caliChl.Box.CCRangeHigh)
                {
                    int nRangeIndex = items.Key;
                    // listEquipAdjustNeedCaliRange holds 1-based range numbers, so range key 0 is
                    // adjusted when the list contains 1.
                    if (_configCali.listEquipAdjustNeedCaliRange.Contains(nRangeIndex + 1))//程序设置了该量程需要调整
                    {
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCC)  //对所有量程需要调整cc
                        {
                            bool isOk = AdiustCaliType_IGBT(caliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.CC)); //调整CC类型
                            if (!isOk)
                            {
                                return;
                            }
                        }
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDC)
                        {
                            // When GetNoCaliDC reports DC is not adjusted for this tool, DC is
                            // skipped with a tip and the loop moves on.
                            if (Oter.GetNoCaliDC(_configCali, toolBox))
                            {
                                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDCDCIsCopemCC, caliChl.ToString()));
                            }
                            else
                            {
                                bool isOk = AdiustCaliType_IGBT(caliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.DC));
                                if (!isOk)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.chlNoAdjustEndAdjust, caliChl.ToString(), BoxCalc.GetBoxTypeStr(caliChl.Box)));
                return;
            }
            //写Kb结束
            EndWriteKb();
            //通道停止调整
            bool bRet = _caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID);
            // End and release failures are logged but do not stop the remaining steps. The queued
            // KB writes were flushed just before this, while the channel was still in calibration.
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, caliChl.ToString()));
            }
            //通道释放       
            bRet = _chlQccupy.Release(caliChl);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }
            //切换工装线路     
            _toolOperation.ToolChlRelayClose_IGBT(toolBox, caliChl);//退出量程

            //整检间隔等待时间
            int waitSecond = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), waitSecond));
            Thread.Sleep(waitSecond);
        }
        /// <summary>
        /// Adjusts one calibration type on one range through the Modbus tool. It returns true when
        /// GetAdjustSegm yields nothing, so an absent type is not treated as a failure. It returns
        /// false on an occupy, start, tool switch or tool end failure, and on any exception. The
        /// finally block closes the tool channel on every exit.
        /// </summary>
        private bool AdiustCaliType_IGBT(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            try
            {
                List<CaliSegmParamValue> listCaliSegm = new List<CaliSegmParamValue>();
                bool bRet = _caliPeriod.GetAdjustSegm(_configCali, caliChl.Box, nRangeIndex, byCaliType, out listCaliSegm);
                if (!bRet)
                {
                    return true;
                }
                //开始调整某量程
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.StartAdjustmentType, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex), CaliType.Text(CaliType.GetType(byCaliType))));
                // Occupation and channel start happen per type here, not once per channel as in
                // EquipAdjustOneChl.
                bRet = _chlQccupy.Qccupy(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                    return false;
                }
                bRet = _caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                    return false;
                }

                // bIsFirstCall gates the tool switch. It is passed by ref to SwitchTool_IGBT,
                // which may clear it so later segments skip the switch. bCaliLowPoint and
                // CaliDateTemp carry the previous segment's result, so its high point can serve as
                // the next low point.
                bool bIsFirstCall = true;    //第一次调整点
                bool bCaliLowPoint = true;
                CaliGridDate CaliDateTemp = new CaliGridDate();

                for (int i = 0; i < listCaliSegm.Count; i++) //遍历该量程的3个点
                {
                    string strError = "";
                    double low = listCaliSegm[i].Low;
                    double high = listCaliSegm[i].High;
                    // SegmID from the segment list is 1-based, while the rows use a 0-based
                    // segIndex; for example, SegmID 1 becomes 0.
                    int segmID = listCaliSegm[i].SegmID - 1;
                    CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                    CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);

                    // The high row keeps its segment's low set value, for example 5 for a 5→50
                    // segment.
                    highCaliDate.SetValue_Low = low;
                    // The KB reference points are updated to this segment's actual low and high
                    // before any point is set.
                    _reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segmID, byCaliType, low, high); //更新实际参考点
                    if (bIsFirstCall)
                    {
                        if (!_toolOperation.SwitchTool_IGBT(toolBox.ModbusMaster, byCaliType, caliChl, ref bIsFirstCall))
                        {
                            return false;
                        }
                    }
                    AutoAdjustOneMultMr_IGBT(ref lowCaliDate, ref highCaliDate, ref bCaliLowPoint, ref CaliDateTemp, out strError);
                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        _logInfo.SendTip(Leaver.Error, strError);
                    }
                    // Every segment, good or bad, is stored and queued for KB writing. A queued
                    // error string makes DealWithWriteKb skip the write for that segment.
                    EndCaliDateResult(lowCaliDate, highCaliDate, strError);//完成某一段校准
                }
                //工装关闭
                if (!_toolOperation.ToolChlEnd_IGBT(toolBox.ModbusMaster, byCaliType, caliChl, listCaliSegm[0].Low, nRangeIndex))
                {
                    return false;
                }
                // A failed shut is only logged, and the type still counts as done.
                bRet = _chlQccupy.ChlShut(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));  //整机关闭通道
                }

                return true;
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.Error, ex.ToString());
                return false;
            }
            finally
            {
                _toolOperation.ToolChlClose_IGBT(caliChl, toolBox);
            }
        }
        /// <summary>
        /// Sets the low point only when needed, then sets the high point and checks KB. The low
        /// point is measured when bCaliLowPoint is true or when the previous high's set value
        /// differs from this low; otherwise the previous high's readings are copied. Example:
        /// segments 5→50 then 50→100, with a good KB on the first, give CaliDateTemp.SetValue 50,
        /// equal to the next low, so 50 is not sampled again.
        /// </summary>
        private void AutoAdjustOneMultMr_IGBT(ref CaliGridDate lowCaliDate, ref CaliGridDate highCaliDate, ref bool bCaliLowPoint, ref CaliGridDate CaliDateTemp, out string strError)
        {

            strError = "";
            CaliChannel caliChl = lowCaliDate.caliChl;
            CailBox toolBox = lowCaliDate.toolBox;
            int nRangeIndex = lowCaliDate.nRangeIndex;
            int segmID = lowCaliDate.segIndex;
            byte byCaliType = lowCaliDate.byCaliType;
            double lowSetValue = lowCaliDate.SetValue;
            double highSetValue = highCaliDate.SetValue;
            string CalType = string.Empty;
            DateTime time = DateTime.Now;
            lowCaliDate.StartTime = time;
            highCaliDate.StartTime = time;
            // Both rows get the same start time, plus the lab temperature and humidity from the
            // config.
            lowCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
            lowCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
            highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
            highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
            bool bIsCmdModeCurrent = false;
            // GetStepAndMeterMode fills each row's modes before the point is set. The rows are
            // then published to _lowCaliDate and _highCaliDate for the sample callback.
            CaliWorkType.GetStepAndMeterMode(ref lowCaliDate);
            CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
            _lowCaliDate = lowCaliDate;
            _highCaliDate = highCaliDate;
            if (bCaliLowPoint || !CalRange.DoubleEquals(CaliDateTemp.SetValue, lowSetValue))//1个量程3个点，1号点是下采样点，2号点，3号点是上采样点，
            {//当1号点或者1号点经计算不满足误差范围则下采以及上采后面的两个点；若1号点满足了误差范围，不需要调整1号点下采样2号、3号上采样
                //设置低点              
                if (!AdjustAPoint_IGBT(ref lowCaliDate, bIsCmdModeCurrent))
                {
                    strError = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                    lowCaliDate.err_code = (short)(CaliCode.SettingLow);
                    // Results are uploaded only when the ini holds a non-empty Token, and each
                    // early return uploads the failed row first.
                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                        CaliRTData_Upload.AddUploadRTData(lowCaliDate);
                    return;
                }

                bIsCmdModeCurrent = true;
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);

            }
            else
            {//1号点满足误差不再下采样，把下采样的数据赋给上采样的lowCaliDate
                // Only ShowValue and MeterValue are copied; the row keeps its own set value, times
                // and keys.
                lowCaliDate.ShowValue = CaliDateTemp.ShowValue;
                lowCaliDate.MeterValue = CaliDateTemp.MeterValue;
            }
            //设置高点
            if (!AdjustAPoint_IGBT(ref highCaliDate, bIsCmdModeCurrent))
            {
                strError = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                highCaliDate.err_code = (short)(CaliCode.SettingHigh);
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(highCaliDate);
                return;
            }

            // The high row becomes the candidate low for the next segment before KB is checked. A
            // failed KB sets bCaliLowPoint, which forces a fresh low measurement anyway.
            CaliDateTemp = highCaliDate;
            //计算KB
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.CalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID)));
            // CalculateKB with true is the final calculation on both rows; only the high row
            // receives the error code here.
            if (!_doCalculateKB.CalculateKB(lowCaliDate, highCaliDate, true))
            {
                strError = string.Format(Resource2.FailedToCalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID), _doCalculateKB.errStr);
                highCaliDate.err_code = _doCalculateKB.err_code;
                bCaliLowPoint = true;
            }
            else
            {
                bCaliLowPoint = false;
            }
            if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                CaliRTData_Upload.AddUploadRTData(highCaliDate);
        }
        /// <summary>
        /// Sets one point through the Modbus tool and samples it. It returns false for an
        /// unsupported tool range (-1), a failed channel work-state set or a failed
        /// discharge-current setup. Once sampling starts, it returns true.
        /// </summary>
        private bool AdjustAPoint_IGBT(ref CaliGridDate cgd, bool bIsFirstCall)
        {
            CaliChannel caliChl = cgd.caliChl;
            CailBox toolBox = cgd.toolBox;
            CailBox multiBox = cgd.multiBox;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;
            double setValue = cgd.SetValue;
            double actualReleaseValue = cgd.ActualReleaseValue;
            int segmID = cgd.segIndex;
            PointLoc loc = cgd.loc;
            Modbus.Device.ModbusIpMaster master = toolBox.ModbusMaster;


            string strError = string.Empty;
            int toolRange = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
            if (toolRange == -1)
            {
                string strErr = Resource.ToolCCRangeUnsupportedTheXwj;
                _logInfo.SendTip(Leaver.Error, strErr);
                return false;
            }
            // The multimeter is configured for this channel, type and tool range before anything
            // is output.
            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange);

            // For CV, the tool voltage is written before the channel work state is set, and the
            // tool current mode is set after it.
            if (byCaliType == (int)CaliType.Type.CV)//恒压
            {
                _toolOperation.WirteToolVoltValue_IGBT(setValue, master);
            }
            //设置通道工作状态
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID)), cgd.cmdMode.ToString()));
            bool bRet = _doSetChlWorkPro.DoSetChl(cgd.cmdMode, caliChl.Box, caliChl.ChlID, nRangeIndex, actualReleaseValue);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ToString(), cgd.cmdMode.ToString()));
                return false;
            }

            if (byCaliType == (int)CaliType.Type.CV)//恒压
            {
                //设置工装工作状态以及输出电流
                if (!_toolOperation.SetToolStatusDisChargeCurMode(master, caliChl, cgd))
                {
                    return false;
                }
            }
            //判断热启动电压稳定时间是否需要修改
            int voltOutputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
            // The writer thread is started if it is not running. ThredWriteKb handles at most one
            // queued segment per start, so each set point gives it another chance to write one.
            if (_thredWriteKb == null || !_thredWriteKb.IsAlive)
            {
                _thredWriteKb = new Thread(new ThreadStart(ThredWriteKb));
                CaliCallMethod.ThreadUpdateLanguage(_thredWriteKb, _configCali);
                _thredWriteKb.IsBackground = true;
                _thredWriteKb.Start();
            }
            // The wait from GetVoltOutputWait lets the output settle. _cgdTemp is set just before
            // sampling because the sample callbacks read it.
            Thread.Sleep((int)voltOutputWait);
            _cgdTemp = cgd;
            _Multimeter.StartMeasurement();
            _sample.DlgSampleMr_IGBT(ref cgd, toolRange);
            return true;
        }

        /// <summary>
        /// Non-IGBT per-channel sequence. The channel is occupied and the tool and channel enter
        /// calibration, and a NewMutillTool partner channel is started. Self boxes then run CV, DV,
        /// and CC/DC per selected range; Aux boxes run AuxDV. Finally KB is flushed, an optional
        /// wire check runs, and the channel is ended, released and followed by a wait. Setup
        /// failures and a false type result return without the end and release steps.
        /// </summary>
        private void EquipAdjustOneChl(CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            if (!_configCali.NoToolAutoCaliMode)
            {
                // The tool channel comes from the map and, in MultiToolMode, is replaced by the
                // matched multi-tool channel.
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                if (_configCali.MultiToolMode)
                {
                    toolBox.toolTempChlID = _toolMatchup.GetMultiToolChlID(caliChl);
                }
            }
            //通道占用
            bool bRet = _chlQccupy.Qccupy(caliChl);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                return;
            }

            if (!_configCali.NoToolAutoCaliMode)
            {
                //工装进入调整
                bRet = _toolOperation.ToolChlStartCali(toolBox);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolEnterAdjustFailEndAdjust, toolBox));  //工装进入调整失败，结束调整
                    return;
                }
            }

            //通道启动调整       
            bRet = _caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                return;
            }
            // For a NewMutillTool on a Self box, the partner (channel 1 for channel 2, otherwise
            // channel 2) is occupied and started as well. Its failures are only logged, and
            // adjustment goes on.
            if (toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)//新工装-自切换
            {
                if (caliChl.ChlID == 2)
                {
                    bRet = _chlQccupy.Qccupy_caliMutualChl(caliChl, 1);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 1));
                    }
                    bRet = _caliFunction.ChlStartCali(caliChl.Box, 1);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, 1));
                    }
                }
                else
                {
                    bRet = _chlQccupy.Qccupy_caliMutualChl(caliChl, 2);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 2));
                    }
                    bRet = _caliFunction.ChlStartCali(caliChl.Box, 2);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, 2));
                    }
                }
            }
            if (caliChl.Box.boxType == CailEnum.BoxType.Self)
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCV)
                {
                    // With ToolErrPassAdjust on, a type whose key exists in DicOneCaliErr is
                    // skipped; a true value adds a tip, and a false value skips silently. Without
                    // the flag or the key, the type is adjusted.
                    string str = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.Type.CV);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(str))
                    {
                        if (_dicOneCaliErr[str])
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.chlCaliPreciseExceptFormat, str));
                        }
                    }
                    else
                    {
                        bool isOk = AdiustCaliType(caliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.CV));
                        if (!isOk)
                        {
                            return;
                        }
                    }


                }
                // DV follows CV on range 0, and GetNoCaliDV can skip it with a tip.
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDV)
                {
                    string str = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.Type.DV);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(str))
                    {
                        if (_dicOneCaliErr[str])
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.chlCaliPreciseExceptFormat, str));
                        }
                    }
                    else
                    {
                        if (Oter.GetNoCaliDV(_configCali, toolBox))
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDVDvCopeCV, caliChl.ToString()));
                        }
                        else
                        {
                            bool isOk = AdiustCaliType(caliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.DV));
                            if (!isOk)
                            {
                                return;
                            }
                        }
                    }

                }
                // CC ranges come from the box's CCRangeHigh keys. Each key k is adjusted only when
                // k+1 is listed, and within a range CC runs before DC.
                foreach (KeyValuePair<int, double> items in caliChl.Box.CCRangeHigh)
                {
                    int nRangeIndex = items.Key;
                    if (_configCali.listEquipAdjustNeedCaliRange.Contains(nRangeIndex + 1))//程序设置了该量程需要调整
                    {
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCC)  //对所有量程需要调整cc
                        {
                            string str = BoxCalc.AutoCaliTypeToString(caliChl, nRangeIndex, (byte)CaliType.Type.CC);
                            if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(str))
                            {
                                if (_dicOneCaliErr[str])
                                {
                                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.chlCaliPreciseExceptFormat, str));
                                }
                            }
                            else
                            {
                                bool isOk = AdiustCaliType(caliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.CC)); //调整CC类型
                                if (!isOk)
                                {
                                    return;
                                }
                            }

                        }
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDC)
                        {
                            string str = BoxCalc.AutoCaliTypeToString(caliChl, nRangeIndex, (byte)CaliType.Type.DC);
                            if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(str))
                            {
                                if (_dicOneCaliErr[str])
                                {
                                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.chlCaliPreciseExceptFormat, str));
                                }
                            }
                            else
                            {
                                if (Oter.GetNoCaliDC(_configCali, toolBox))
                                {
                                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDCDCIsCopemCC, caliChl.ToString()));
                                }
                                else
                                {
                                    bool isOk = AdiustCaliType(caliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.DC));
                                    if (!isOk)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (caliChl.Box.boxType == CailEnum.BoxType.Aux)//无双功率工装
            {
                // Aux boxes get only AuxDV on range 0. Any other box type logs and ends this
                // channel without the cleanup steps.
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bAuxDV)
                {
                    string str = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.Type.AuxDV);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(str))
                    {
                        if (_dicOneCaliErr[str])
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.chlCaliPreciseExceptFormat, str));
                        }
                    }
                    else
                    {
                        bool isOk = AdiustCaliType(caliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.AuxDV));
                        if (!isOk)
                        {
                            return;
                        }
                    }


                }
            }
            else
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.chlNoAdjustEndAdjust, caliChl.ToString(), BoxCalc.GetBoxTypeStr(caliChl.Box)));
                return;
            }

            //写Kb结束
            EndWriteKb();
            // Wire check: the channel is set to CV at 2 V in base units, sampled after the output
            // wait, and converted back to volts. A reading strictly between 1.9 and 2.1 V, such as
            // 2.05, raises the error tip and the message box; a reading of 1.5 does not. Only a
            // failed work-state set returns early.
            if (_configCali.ToolRelayVoltWireCheck)
            {
                // The condition is true for every Self box, and for other boxes when
                // CalTypeDefault or CV is selected.
                if (caliChl.Box.boxType == CailEnum.BoxType.Self || _configCali.CalTypeDefault || _configCali.CaliTypeSel.bCV)//V
                {
                    double value = SystemUnit.ToBaseValue((Single)2, Common.Unit.UnitIndex.V);
                    if (!_doSetChlWorkPro.DoSetChl((Common.Cail.CaliWorkType.WorkProcessType.SetCV), caliChl.Box, caliChl.ChlID, (int)0, value))
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ToString(), Common.Cail.CaliWorkType.WorkProcessType.SetCV.ToString()));
                        return;
                    }
                    double dVoltage = 0;
                    System.Threading.Thread.Sleep(ToolWaitTime.GetVoltOutputWait(_configCali));
                    _sample.torsaLixDoSampleMr(caliChl, (int)CaliType.Type.CV, (int)0, ref dVoltage);
                    dVoltage = SystemUnit.ToDisplayValue(dVoltage, Common.Unit.UnitIndex.V);
                    if (dVoltage > 1.9 && dVoltage < 2.1)
                    {
                        string strErr = Resource.ToolRelayOrVoltWireError;
                        _logInfo.SendTip(Leaver.Error, string.Format(strErr));
                        MessageboxShowEvent.Invoke(strErr);
                    }
                }
            }
            //通道停止调整
            bRet = _chlQccupy.ChlShut(caliChl);
            // Shut and end failures are only logged, while a failed tool exit returns before
            // release.
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));  //整机关闭通道
            }
            bRet = _caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, caliChl.ToString()));  //整机通道终止调整
            }
            if (!_configCali.NoToolAutoCaliMode)
            {
                // IsCESixDev adds a 1000 ms pause between channel end and tool exit.
                if (_configCali.IsCESixDev)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                bRet = _toolOperation.ToolChlEndCali(toolBox);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox));
                    return;
                }
            }
            //通道释放       
            bRet = _chlQccupy.Release(caliChl);
            if (!bRet)
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }
            // Partner cleanup mirrors the start: the partner is shut, ended and released, and each
            // failure is logged.
            if (toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)
            {
                if (caliChl.ChlID == 2)
                {
                    bRet = _chlQccupy.MutualChlShut(caliChl, 1);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, 1));
                    }
                    bRet = _caliFunction.ChlEndCali(caliChl.Box, 1);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, 1));
                    }
                    bRet = _chlQccupy.Release_caliMutualChl(caliChl, 1);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 1));
                    }
                }
                else
                {
                    bRet = _chlQccupy.MutualChlShut(caliChl, 2);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, 2));
                    }
                    bRet = _caliFunction.ChlEndCali(caliChl.Box, 2);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, 2));
                    }
                    bRet = _chlQccupy.Release_caliMutualChl(caliChl, 2);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 2));
                    }
                    // Only IDs other than 2 reach this branch, so channel 1 waits an extra 1000 ms
                    // for the relay change between the two channels.
                    if (caliChl.ChlID == 1)//两通道继电器切换时间
                    {
                        _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), 1000));
                        Thread.Sleep(1000);
                    }
                }
            }
            //整检间隔等待时间
            int waitSecond = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), waitSecond));
            Thread.Sleep(waitSecond);
        }
        /// <summary>
        /// Adjusts one type on one range, segment by segment, leaving the tool switches to
        /// AutoAdjustOneMultMr. Both return statements give true, so per-segment failures reach the
        /// caller only through the result rows.
        /// </summary>
        public bool AdiustCaliType(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {

            List<CaliSegmParamValue> listCaliSegm = new List<CaliSegmParamValue>();
            bool bRet = _caliPeriod.GetAdjustSegm(_configCali, caliChl.Box, nRangeIndex, byCaliType, out listCaliSegm);
            if (!bRet)
            {
                return true;
            }
            //开始调整某量程
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.StartAdjustmentType, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex), CaliType.Text(CaliType.GetType(byCaliType))));
            // This flag is passed as the low-point flag of AutoAdjustOneMultMr. It is true for the
            // first segment, then left true or false by the previous segment's KB result.
            bool bIsFirstCall = true;

            CaliGridDate CaliDateTemp = new CaliGridDate();//定义量程校准数据（用于复制5->50时的采样数据）
            for (int i = 0; i < listCaliSegm.Count; i++) //遍历该量程的3个点
            {
                string strError = "";
                double low = listCaliSegm[i].Low;
                double high = listCaliSegm[i].High;
                int segmID = listCaliSegm[i].SegmID - 1;
                CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);

                highCaliDate.SetValue_Low = low;
                _reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segmID, byCaliType, low, high); //更新实际参考点

                // For each segment, low and high rows are built from the segment's set values, the
                // KB points are updated, the point pair is run, and the result is stored and
                // queued.
                AutoAdjustOneMultMr(ref lowCaliDate, ref highCaliDate, ref bIsFirstCall, ref CaliDateTemp, out strError);
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    _logInfo.SendTip(Leaver.Error, strError);
                }
                EndCaliDateResult(lowCaliDate, highCaliDate, strError);//完成某一段校准
            }
            return true;
        }
        /// <summary>
        /// 调整仪某个通道单个量程，常规测试以及调整一个段位点
        /// </summary>
        private void AutoAdjustOneMultMr(ref CaliGridDate lowCaliDate, ref CaliGridDate highCaliDate, ref bool bCaliLowPoint, ref CaliGridDate CaliDateTemp, out string strError)
        {
            // The low point is set when the low-point flag is true or the previous high's set
            // value differs from this low; otherwise the previous readings are copied. The tool is
            // switched once for the low point and, on multi-channel tools, again for the high. KB
            // is computed last, and its outcome sets the flag for the next segment.
            strError = "";
            CaliChannel caliChl = lowCaliDate.caliChl;
            CailBox toolBox = lowCaliDate.toolBox;
            int nRangeIndex = lowCaliDate.nRangeIndex;
            int segmID = lowCaliDate.segIndex;
            byte byCaliType = lowCaliDate.byCaliType;
            double lowSetValue = lowCaliDate.SetValue;
            double highSetValue = highCaliDate.SetValue;
            string CalType = string.Empty;
            DateTime time = DateTime.Now;
            lowCaliDate.StartTime = time;
            highCaliDate.StartTime = time;
            lowCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
            lowCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
            highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
            highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
            // bIsFirstCall is true while the low point is set and false for the high point.
            // bIsCmdModeCurrent starts true and is passed by ref to SwitchTool, which may change
            // it.
            bool bIsFirstCall = true;
            bool bIsCmdModeCurrent = true;
            CaliWorkType.GetStepAndMeterMode(ref lowCaliDate);
            CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
            _lowCaliDate = lowCaliDate;
            _highCaliDate = highCaliDate;
            if (bCaliLowPoint || !CalRange.DoubleEquals(CaliDateTemp.SetValue, lowSetValue))//1个量程3个点，1号点是下采样点，2号点，3号点是上采样点，
            {//当1号点或者1号点经计算不满足误差范围则下采以及上采后面的两个点；若1号点满足了误差范围，不需要调整1号点下采样2号、3号上采样
                if (!_configCali.NoToolAutoCaliMode)
                {
                    bIsCmdModeCurrent = true;
                    // A failed low switch puts the SwitchTool error code on the low row, stores
                    // and queues the pair, and returns.
                    if (!_toolOperation.SwitchTool(caliChl, toolBox, nRangeIndex, byCaliType, false, ref bIsCmdModeCurrent, lowCaliDate.SetValue))
                    {
                        strError = Resource.FailedToSwitchTooling;
                        lowCaliDate.err_code = (short)(CaliCode.SwitchTool);
                        EndCaliDateResult(lowCaliDate, highCaliDate, strError);
                        return;
                    }
                }
                //设置低点              
                if (!AdjustAPoint(ref lowCaliDate, bIsFirstCall))
                {
                    strError = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                    lowCaliDate.err_code = (short)(CaliCode.SettingLow);
                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                        CaliRTData_Upload.AddUploadRTData(lowCaliDate);
                    return;
                }

                // IsCESixDev re-checks the low point up to 100 times. When the ratio of the
                // absolute meter reading to the set value falls outside 0.7–1.3, the point is set
                // again. Example: set 10 with meter 12 gives 1.2 and nothing happens; meter 14
                // gives 1.4 and the point is reset. In-band passes do nothing, so the loop runs
                // all 100 passes unless a reset fails.
                if (_configCali.IsCESixDev)
                {
                    for (int i = 1; i <= 100; i++)
                    {
                        double fstandard = CaliType.byCaliTypeDisplayValue(byCaliType, lowCaliDate.SetValue),
                               fsample = Math.Abs(CaliType.byCaliTypeDisplayValue(byCaliType, lowCaliDate.MeterValue)),
                               xValue = fsample / fstandard;
                        if (xValue < 0.7)
                        {
                            _logInfo.SendTip(Leaver.Warn, string.Format(Resource1.equipAdjustSentTip1, i));
                            if (!AdjustAPoint(ref lowCaliDate, bIsFirstCall))
                            {
                                strError = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                                lowCaliDate.err_code = (short)(CaliCode.SettingLow);
                                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);
                                return;
                            }
                        }
                        else if (xValue > 1.3)
                        {
                            _logInfo.SendTip(Leaver.Warn, string.Format(Resource1.equipAdjustSentTip2, i));
                            if (!AdjustAPoint(ref lowCaliDate, bIsFirstCall))
                            {
                                strError = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                                lowCaliDate.err_code = (short)(CaliCode.SettingLow);
                                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {//1号点满足误差不再下采样，把下采样的数据赋给上采样的lowCaliDate
                lowCaliDate.ShowValue = CaliDateTemp.ShowValue;
                lowCaliDate.MeterValue = CaliDateTemp.MeterValue;
            }
            // From here on, point sets are for the high point.
            bIsFirstCall = false;

            // On a multi-channel tool the command-mode flag for the high switch depends on the
            // type. DV types force true when the box lacks DV support, AuxDV with AutoCali_NoCCDC
            // forces false, and all other types force false. A DV type on a supporting box keeps
            // the value left by the earlier switch, or the initial true when the low point was
            // copied.
            if (!_configCali.NoToolAutoCaliMode && toolBox.MutiChlTool)
            {
                switch (byCaliType)
                {
                    case (int)CaliType.Type.DV:
                    case (int)CaliType.Type.AuxDV:
                    case (int)CaliType.Type.DV2:
                        if (!BoxCalc.DVSupport(caliChl.Box))//有些型号不支持工装上的DV
                        {
                            bIsCmdModeCurrent = true;  //该型号不支持DV且该工装是多通道工装
                        }
                        if (byCaliType == (int)CaliType.Type.AuxDV && _configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoCali_NoCCDC)
                        {
                            bIsCmdModeCurrent = false;  //设置是辅通道只调整AUX_DV时不采用恒流模式
                        }
                        break;
                    default:
                        bIsCmdModeCurrent = false;
                        break;
                }
                // The high switch uses the high set value; a failure stores the pair with a
                // SwitchTool error and returns.
                if (!_toolOperation.SwitchTool(caliChl, toolBox, nRangeIndex, byCaliType, false, ref bIsCmdModeCurrent, highCaliDate.SetValue))
                {
                    strError = Resource.FailedToSwitchTooling;
                    lowCaliDate.err_code = (short)(CaliCode.SwitchTool);
                    EndCaliDateResult(lowCaliDate, highCaliDate, strError);
                    return;
                }
            }

            //设置高点   
            if (!AdjustAPoint(ref highCaliDate, bIsFirstCall))
            {
                strError = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                highCaliDate.err_code = (short)(CaliCode.SettingHigh);
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(highCaliDate);
                return;
            }
            //计算KB
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.CalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID)));
            // On failure, both rows get the error code, the next segment must measure its own low
            // point, and the low row is uploaded. On success, the low row is uploaded unless its
            // set value equals the previous high, which was already uploaded as that high. For
            // example, the 50 low of a 50→100 segment is not uploaded twice.
            if (!_doCalculateKB.CalculateKB(lowCaliDate, highCaliDate, true))
            {
                strError = string.Format(Resource2.FailedToCalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID), _doCalculateKB.errStr);
                lowCaliDate.err_code = (short)_doCalculateKB.err_code;
                highCaliDate.err_code = (short)_doCalculateKB.err_code;
                bCaliLowPoint = true;
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);
            }
            else
            {
                bCaliLowPoint = false;
                if (!CalRange.DoubleEquals(CaliDateTemp.SetValue, lowSetValue)) //用于计算没过的情况下，量程点等于设置值、说明该设置点已经计算过算了，不需要再上传
                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                        CaliRTData_Upload.AddUploadRTData(lowCaliDate);
            }
            // The high row is kept as the candidate low of the next segment.
            CaliDateTemp = highCaliDate;
            //添加量程校准完成数据,备份用
            if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                CaliRTData_Upload.AddUploadRTData(highCaliDate);
        }
        /// <summary>
        /// 调整第n段,根据工装线路，量程，调整段位，调整类型，完成调整的工作点的综合处理
        /// </summary>
        /// <returns></returns>
        private bool AdjustAPoint(ref CaliGridDate cgd, bool bIsFirstCall)
        {
            // Prepares the tooling and the channel for one point, waits, and samples. With tooling
            // it configures the meter for the tool range, sets the aux DV calibration mode and the
            // DV tool voltage, and drives partner channels for CC and DC. Without tooling only the
            // meter is configured, and toolRange stays -1 when passed to the sampler.
            CaliChannel caliChl = cgd.caliChl;
            CailBox toolBox = cgd.toolBox;
            CailBox multiBox = cgd.multiBox;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;
            double setValue = cgd.SetValue;
            double actualReleaseValue = cgd.ActualReleaseValue;
            int segmID = cgd.segIndex;
            PointLoc loc = cgd.loc;
            int toolRange = -1;
            string strError = string.Empty;
            if (!_configCali.NoToolAutoCaliMode)
            {
                // A tool range of -1 means the tool cannot cover this channel range, so the point
                // fails.
                toolRange = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                if (toolRange == -1)
                {
                    string strErr = Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Leaver.Error, strErr);
                    return false;
                }
                _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange);
                //DCCV切换调整模式
                if (!_toolOperation.SwitchToolCaliModeInCaliAuxDV(caliChl, toolBox, byCaliType, nRangeIndex, (byte)toolRange, setValue, bIsFirstCall))
                {
                    return false;
                }
                //DV调整恒压模式输出电压   
                if (!SetToolVoltageInCaliMainDV(caliChl, toolBox, byCaliType, nRangeIndex, (byte)toolRange, setValue, bIsFirstCall))
                {
                    return false;
                }
                // The NewMutillTool partner (channel 1 for channel 2, otherwise channel 2) is set
                // to SetCC for CC or SetCV for DC. The value is half the largest CVRangeHigh value
                // of the box; for example, values 5 and 10 give 5. Each set is followed by a 50 ms
                // pause.
                if (toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)//新工装
                {
                    if (byCaliType == (int)CaliType.Type.CC)
                    {
                        double valueCurrTemp = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                        if (caliChl.ChlID == 2)
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(ResourceN.CaliAccuTipFormat1, caliChl, 1, CaliWorkType.WorkProcessType.SetCC));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCC, caliChl.Box, 1, 0, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, 1, CaliWorkType.WorkProcessType.SetCC.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                        else
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(ResourceN.CaliAccuTipFormat1, caliChl, 2, CaliWorkType.WorkProcessType.SetCC));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCC, caliChl.Box, 2, 0, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, 2, CaliWorkType.WorkProcessType.SetCC.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    else if (byCaliType == (int)CaliType.Type.DC)
                    {
                        double valueCurrTemp = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                        if (caliChl.ChlID == 2)
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(ResourceN.CaliAccuTipFormat2, caliChl, 1, CaliWorkType.WorkProcessType.SetCV));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCV, caliChl.Box, 1, 0, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, 1, CaliWorkType.WorkProcessType.SetCV.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                        else
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(ResourceN.CaliAccuTipFormat2, caliChl, 2, CaliWorkType.WorkProcessType.SetCV));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCV, caliChl.Box, 2, 0, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, 2, CaliWorkType.WorkProcessType.SetCV.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }
                // Common multi-channel tool: the partner with the same ChlID in
                // _currListMutualCaliChl gets the same SetCC or SetCV treatment. Its value is half
                // its own box's largest CVRangeHigh, on this range index.
                if (toolBox.RangeType == CailEnum.eToolRangeType.CommonMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self && _currListMutualCaliChl != null)//通用多通道工装
                {
                    List<CaliChannel> listCaliChlTemp = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                    if (listCaliChlTemp.Count > 0)
                    {
                        if (byCaliType == (int)CaliType.Type.CC)
                        {
                            double valueCurrTemp = listCaliChlTemp[0].Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, listCaliChlTemp[0], CaliWorkType.WorkProcessType.SetCC.ToString()));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCC, listCaliChlTemp[0].Box, listCaliChlTemp[0].ChlID, nRangeIndex, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, listCaliChlTemp[0], CaliWorkType.WorkProcessType.SetCC.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                        else if (byCaliType == (int)CaliType.Type.DC)
                        {
                            double valueCurrTemp = listCaliChlTemp[0].Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, listCaliChlTemp[0], CaliWorkType.WorkProcessType.SetCV.ToString()));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCV, listCaliChlTemp[0].Box, listCaliChlTemp[0].ChlID, nRangeIndex, valueCurrTemp))
                            {
                                _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, listCaliChlTemp[0], CaliWorkType.WorkProcessType.SetCV.ToString()));
                                return false;
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }
            }
            else
            {
                // Without tooling, the meter is configured from channel, range and type alone.
                _Multimeter.Config(caliChl, nRangeIndex, byCaliType, false);
            }

            // On IsCESixDev, the first CV point is pre-set with the fixed value 30000 in the
            // command mode and held for 3000 ms before the real set value is applied. The output
            // wait for this point is then 3000 ms as well.
            if (_configCali.IsCESixDev & bIsFirstCall && byCaliType == (int)CaliType.Type.CV)
            {
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID)), cgd.cmdMode.ToString()));
                bool bRet = _doSetChlWorkPro.DoSetChl(cgd.cmdMode, caliChl.Box, caliChl.ChlID, nRangeIndex, 30000);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ToString(), cgd.cmdMode.ToString()));
                    return false;
                }
                System.Threading.Thread.Sleep(3000);
            }
            // Aux channels are not given a work state here; only other box types receive the set
            // value.
            if (caliChl.Box.boxType != CailEnum.BoxType.Aux)
            {
                //设置通道工作状态
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID)), cgd.cmdMode.ToString()));
                bool bRet = _doSetChlWorkPro.DoSetChl(cgd.cmdMode, caliChl.Box, caliChl.ChlID, nRangeIndex, actualReleaseValue);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ToString(), cgd.cmdMode.ToString()));
                    return false;
                }
            }

            //判断热启动电压稳定时间是否需要修改
            int voltOutputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
            if (_configCali.IsCESixDev & bIsFirstCall && byCaliType == (int)CaliType.Type.CV)
            {
                voltOutputWait = 3000;
            }
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
            if (_thredWriteKb == null || !_thredWriteKb.IsAlive)
            {
                _thredWriteKb = new Thread(new ThreadStart(ThredWriteKb));
                CaliCallMethod.ThreadUpdateLanguage(_thredWriteKb, _configCali);
                _thredWriteKb.IsBackground = true;
                _thredWriteKb.Start();
            }
            System.Threading.Thread.Sleep((int)voltOutputWait);
            _cgdTemp = cgd;
            // ForestTwoTool and CommonMutillTool also put the tool channel into calibration mode
            // 11 on this range and wait the tool switch time before sampling.
            if (toolBox.RangeType == CailEnum.eToolRangeType.ForestTwoTool || toolBox.RangeType == CailEnum.eToolRangeType.CommonMutillTool)//工装切换额外操作
            {
                bool bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                if (!bRet)
                {
                    strError = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                    _logInfo.SendTip(Leaver.Error, strError);
                    return false;
                }
                else
                {
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                    int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                    Thread.Sleep(waitTime);
                }
            }

            //启动采样线程
            _Multimeter.StartMeasurement();
            _sample.DlgSampleMr(ref cgd, toolRange);
            return true;
        }

        #region 2个需要自动调整的通道
        /// <summary>
        /// ForestTwoTool batch path. Every channel is prepared first: map, repeat count, occupy,
        /// tool and channel start, and shut. Each type then runs over all channels at once through
        /// AdiustCaliType_SelfCali, after which KB is flushed and every channel is ended and
        /// released. A preparation failure returns at once, leaving channels prepared earlier
        /// without the end steps.
        /// </summary>
        private void EquipAdjustAllChl(List<CaliChannel> listCaliChl, CailBox toolBox, CailBox multiBox)
        {
            //所有通道占用
            foreach (CaliChannel caliChl in listCaliChl)
            {
                // toolTempChlID is pointed at each channel before ToolChlStartCali, so the tool
                // enters calibration on every channel's tool channel.
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                // Add throws for a channel string already counted in this run.
                dicRepeatChl.Add(caliChl.ToString(), 1);
                bool bRet = _chlQccupy.Qccupy(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                    return;
                }

                if (!_configCali.NoToolAutoCaliMode)
                {
                    //工装进入调整
                    bRet = _toolOperation.ToolChlStartCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolEnterAdjustFailEndAdjust, toolBox));  //工装进入调整失败，结束调整
                        return;
                    }
                }

                //通道启动调整                
                bRet = _caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                    return;
                }

                //整机关闭通道
                bRet = _chlQccupy.ChlShut(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }


            }

            // The first channel's box decides the box type and the CC ranges for the whole list.
            if (listCaliChl[0].Box.boxType == CailEnum.BoxType.Self) //设备允许调整且处于CV状态
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCV)
                {
                    bool isOk = AdiustCaliType_SelfCali(listCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.CV));
                    if (!isOk)
                    {
                        return;
                    }
                }

                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDV)
                {
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDVDvCopeCV, listCaliChl[0].ToString()));
                    }
                    else
                    {
                        bool isOk = AdiustCaliType_SelfCali(listCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.DV));
                        if (!isOk)
                        {
                            return;
                        }
                    }
                }
                foreach (KeyValuePair<int, double> items in listCaliChl[0].Box.CCRangeHigh)
                {
                    int nRangeIndex = items.Key;
                    if (_configCali.listEquipAdjustNeedCaliRange.Contains(nRangeIndex + 1))//程序设置了该量程需要调整
                    {
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCC)  //对所有量程需要调整cc
                        {
                            bool isOk = AdiustCaliType_SelfCali(listCaliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.CC)); //调整CC类型
                            if (!isOk)
                            {
                                return;
                            }
                        }
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDC)
                        {
                            if (Oter.GetNoCaliDC(_configCali, toolBox))
                            {
                                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDCDCIsCopemCC, listCaliChl[0].ToString()));
                            }
                            else
                            {
                                bool isOk = AdiustCaliType_SelfCali(listCaliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.DC));
                                if (!isOk)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else if (listCaliChl[0].Box.boxType == CailEnum.BoxType.Aux)//无双功率工装
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bAuxDV)
                {
                    bool isOk = AdiustCaliType_SelfCali(listCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.AuxDV));
                    if (!isOk)
                    {
                        return;
                    }
                }
            }
            //写Kb结束
            EndWriteKb();
            //整机关闭通道
            foreach (CaliChannel chl in listCaliChl)
            {
                // Each channel is cleaned up in order: shut, end calibration, tool exit, release.
                // Every failure is only logged, so all channels are cleaned.
                bool bRet = _chlQccupy.ChlShut(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, chl.ToString()));  //整机关闭通道
                }
                //通道终止调整
                bRet = _caliFunction.ChlEndCali(chl.Box, chl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, chl.ToString()));  //整机通道终止调整
                }
                // toolTempChlID is remapped per channel before the tool exits, because the shared
                // toolBox still holds the last channel used.
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[chl.ToString()];
                if (!_configCali.NoToolAutoCaliMode)
                {
                    bRet = _toolOperation.ToolChlEndCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox));
                    }
                }
                //通道释放       
                bRet = _chlQccupy.Release(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, chl.ToString()));
                }
            }


        }
        /// <summary>
        /// Adjusts one type over all channels of a ForestTwoTool in lockstep. When the low-point
        /// flag is set, each segment sets the low point on all channels, waits once, then samples
        /// each channel in turn; the high point follows the same way, then KB. Otherwise only the
        /// high point is set and sampled, and the low readings come from the previous segment's
        /// high. A tool switch failure records switch-fail rows for all channels and returns true,
        /// skipping the remaining segments.
        /// </summary>
        public bool AdiustCaliType_SelfCali(List<CaliChannel> listCaliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            // The first channel's tool channel is used because the tool switches act through
            // listCaliChl[0].
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[0].ToString()];
            List<CaliSegmParamValue> listCaliSegm = new List<CaliSegmParamValue>();
            bool bRet = _caliPeriod.GetAdjustSegm(_configCali, listCaliChl[0].Box, nRangeIndex, byCaliType, out listCaliSegm);
            if (!bRet)
            {
                return true;
            }
            //开始调整某量程
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.StartAdjustmentType, CaliCallMethod.EquiCaliPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex), CaliType.Text(CaliType.GetType(byCaliType))));
            string strErr = string.Empty;


            // bCaliLowPoint is shared by every channel, so the KB result of the last channel that
            // reaches the KB step decides which branch all channels take for the next segment.
            bool bIsFirstCall = true;
            bool bCaliLowPoint = true;
            CaliGridDate CaliDateTemp = new CaliGridDate();//定义量程校准数据（用于复制5->50时的采样数据）
            // dicPointCaliDate stores high rows under EquiAdjustPrint with the segment index plus
            // 1, so the next segment finds them under its own index. For example, segment 0's high
            // is stored at print(..., 1) and read back as segment 1's low.
            Dictionary<string, CaliGridDate> dicPointCaliDate = new Dictionary<string, CaliGridDate>();
            for (int i = 0; i < listCaliSegm.Count; i++)            //遍历该量程的3个点
            {
                int voltOutputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
                int segmID = listCaliSegm[i].SegmID - 1;
                double low = listCaliSegm[i].Low;
                double high = listCaliSegm[i].High;
                foreach (CaliChannel caliChl in listCaliChl)
                {
                    _reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segmID, byCaliType, low, high); //更新实际参考点
                }
                if (bCaliLowPoint)
                {
                    Dictionary<CaliChannel, CaliGridDate> dicHighCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                    Dictionary<CaliChannel, CaliGridDate> dicLowCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                    // The low branch resets the first-call flag, so the low switch is treated as a
                    // first switch.
                    bIsFirstCall = true;
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }

                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                        DateTime time1 = DateTime.Now;
                        lowCaliDate.StartTime = time1;
                        lowCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        lowCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref lowCaliDate);
                        // A failed point set is logged, but the row is still kept and sampled
                        // later.
                        if (!AdjustAPoint_MultiChl(ref lowCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicLowCaliDate.Add(caliChl, lowCaliDate);

                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        // Channels are sampled one after another. For each, the tool is pointed at
                        // the channel's tool channel in mode 11, the meter is configured and the
                        // stored low row is sampled, with the channel-switch wait between
                        // channels. A failed mode set skips sampling for that channel.
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            // _lowCaliDate is a fresh row here, while _cgdTemp is the stored row
                            // being sampled.
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate lowSampleDate = dicLowCaliDate[caliChl];
                            _cgdTemp = lowSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref lowSampleDate, toolRange1);

                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                        DateTime time2 = DateTime.Now;
                        highCaliDate.StartTime = time2;
                        highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
                        if (!AdjustAPoint_MultiChl(ref highCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicHighCaliDate.Add(caliChl, highCaliDate);
                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);
                    // The long-running writer drains the queue every second while these segments
                    // finish.
                    if (_thredWriteKb == null || !_thredWriteKb.IsAlive)
                    {
                        _thredWriteKb = new Thread(new ThreadStart(ThredWriteKb_MultiChl));
                        CaliCallMethod.ThreadUpdateLanguage(_thredWriteKb, _configCali);
                        _thredWriteKb.IsBackground = true;
                        _thredWriteKb.Start();
                    }
                    // The first-call flag is reused as the command-mode flag for the high switch,
                    // with the same type rules as AutoAdjustOneMultMr. DV types without DV support
                    // give true, AuxDV with AutoCali_NoCCDC gives false, and other types give
                    // false. A tool that is not multi-channel always gives false.
                    if (toolBox.MutiChlTool)
                    {
                        switch (byCaliType)
                        {
                            case (int)CaliType.Type.DV:
                            case (int)CaliType.Type.AuxDV:
                            case (int)CaliType.Type.DV2:
                                if (!BoxCalc.DVSupport(listCaliChl[0].Box))
                                {
                                    bIsFirstCall = true;  //该型号不支持DV且该工装是多通道工装
                                }
                                if (byCaliType == (int)CaliType.Type.AuxDV && _configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoCali_NoCCDC)
                                {
                                    bIsFirstCall = false;  //设置是辅通道只调整AUX_DV时不采用恒流模式
                                }
                                break;
                            default:
                                bIsFirstCall = false;
                                break;
                        }
                    }
                    else
                    {
                        bIsFirstCall = false;
                    }
                    // The high switch is again done once, through the first channel, for all
                    // channels.
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            // On a failed mode set the unsampled high row is still stored, so the
                            // next segment's low for this channel reads from it.
                            dicPointCaliDate.Add(strKey, dicHighCaliDate[caliChl]);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);
                            // The low row for the acceptance check carries the sampled low
                            // readings. _highCaliDate is a separate fresh row, which the sample
                            // callback fills for its KB check.
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicLowCaliDate[caliChl].ShowValue, dicLowCaliDate[caliChl].MeterValue);
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            _highCaliDate = highCaliDate;
                            CaliGridDate highSampleDate = dicHighCaliDate[caliChl];
                            _cgdTemp = highSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref highSampleDate, toolRange1);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, highSampleDate);

                            string strError1 = "";
                            CaliGridDate lowResultDate = dicLowCaliDate[caliChl];
                            CaliGridDate highResultDate = dicHighCaliDate[caliChl];
                            // The KB pair is the stored low and high rows, and the high row is
                            // given the segment's low set value.
                            highResultDate.SetValue_Low = low; //设置获得实际的设定点为高点
                            AutoAdjustOneMultMr_MultiChl(ref lowResultDate, ref highResultDate, ref bCaliLowPoint, ref CaliDateTemp, out strError1);
                            if (!string.IsNullOrWhiteSpace(strError1))
                            {
                                _logInfo.SendTip(Leaver.Error, strError1);
                            }
                            EndCaliDateResult(lowResultDate, highResultDate, strError1);
                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }
                    }
                }
                else
                {
                    // With the low-point flag false, the previous segment's high stands in for
                    // this low, so only the high point is switched, set and sampled.
                    if (toolBox.MutiChlTool)
                    {
                        switch (byCaliType)
                        {
                            case (int)CaliType.Type.DV:
                            case (int)CaliType.Type.AuxDV:
                            case (int)CaliType.Type.DV2:
                                if (!BoxCalc.DVSupport(listCaliChl[0].Box))
                                {
                                    bIsFirstCall = true;  //该型号不支持DV且该工装是多通道工装
                                }
                                if (byCaliType == (int)CaliType.Type.AuxDV && _configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoCali_NoCCDC)
                                {
                                    bIsFirstCall = false;  //设置是辅通道只调整AUX_DV时不采用恒流模式
                                }
                                break;
                            default:
                                bIsFirstCall = false;
                                break;
                        }
                    }
                    else
                    {
                        bIsFirstCall = false;
                    }

                    Dictionary<CaliChannel, CaliGridDate> dicHighCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                        DateTime time2 = DateTime.Now;
                        highCaliDate.StartTime = time2;
                        highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
                        if (!AdjustAPoint_MultiChl(ref highCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicHighCaliDate.Add(caliChl, highCaliDate);
                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);


                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, dicHighCaliDate[caliChl]);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);

                            string strLowKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID));
                            // The low readings are looked up under this segment's index, where the
                            // previous segment stored its high. A missing key throws
                            // KeyNotFoundException.
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicPointCaliDate[strLowKey].ShowValue, dicPointCaliDate[strLowKey].MeterValue);
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high, dicHighCaliDate[caliChl].ShowValue, dicHighCaliDate[caliChl].MeterValue);
                            _highCaliDate = highCaliDate;
                            CaliGridDate highSampleDate = dicHighCaliDate[caliChl];
                            _cgdTemp = highSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref highSampleDate, toolRange1);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, highSampleDate);

                            string strError1 = "";
                            CaliGridDate lowResultDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicPointCaliDate[strLowKey].ShowValue, dicPointCaliDate[strLowKey].MeterValue);
                            // The low result row takes its start time from that stored high row.
                            lowResultDate.StartTime = dicPointCaliDate[strLowKey].StartTime;
                            CaliGridDate highResultDate = dicHighCaliDate[caliChl];
                            highResultDate.SetValue_Low = low; //设置获得实际的设定点为高点
                            AutoAdjustOneMultMr_MultiChl(ref lowResultDate, ref highResultDate, ref bCaliLowPoint, ref CaliDateTemp, out strError1);
                            if (!string.IsNullOrWhiteSpace(strError1))
                            {
                                _logInfo.SendTip(Leaver.Error, strError1);
                            }
                            EndCaliDateResult(lowResultDate, highResultDate, strError1);
                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// KB step for one channel of a batch segment. It computes KB from the sampled rows, sets
        /// both error codes and the low-point flag on failure, and uploads both rows when a Token
        /// is configured.
        /// </summary>
        private void AutoAdjustOneMultMr_MultiChl(ref CaliGridDate lowCaliDate, ref CaliGridDate highCaliDate, ref bool bCaliLowPoint, ref CaliGridDate CaliDateTemp, out string strError)
        {
            strError = "";
            CaliChannel caliChl = lowCaliDate.caliChl;
            int nRangeIndex = lowCaliDate.nRangeIndex;
            double lowSetValue = lowCaliDate.SetValue;
            int segmID = lowCaliDate.segIndex;
            byte byCaliType = lowCaliDate.byCaliType;

            string CalType = string.Empty;

            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.CalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID)));
            if (!_doCalculateKB.CalculateKB(lowCaliDate, highCaliDate, true))
            {
                strError = string.Format(Resource2.FailedToCalculateKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID), _doCalculateKB.errStr);
                lowCaliDate.err_code = (short)_doCalculateKB.err_code;
                highCaliDate.err_code = (short)_doCalculateKB.err_code;
                bCaliLowPoint = true;
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);
            }
            else
            {
                bCaliLowPoint = false;
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                    CaliRTData_Upload.AddUploadRTData(lowCaliDate);
            }
            //添加量程校准完成数据,备份用
            if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token")))
                CaliRTData_Upload.AddUploadRTData(highCaliDate);
        }

        /// <summary>
        /// 调整第n段,根据工装线路，量程，调整段位，调整类型，完成调整的工作点的综合处理
        /// </summary>
        /// <returns></returns>
        private bool AdjustAPoint_MultiChl(ref CaliGridDate cgd)
        {
            // Sets one point's work state without waiting or sampling; the batch callers wait once
            // for all channels and sample afterwards. The command-mode flag passed to the tool
            // helpers is always false here.
            CaliChannel caliChl = cgd.caliChl;
            CailBox toolBox = cgd.toolBox;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;
            double setValue = cgd.SetValue;
            double actualReleaseValue = cgd.ActualReleaseValue;
            int segmID = cgd.segIndex;
            PointLoc loc = cgd.loc;
            int toolRange = -1;
            bool bIsCmdModeCurrent = false;
            if (!_configCali.NoToolAutoCaliMode)
            {
                toolRange = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                if (toolRange == -1)
                {
                    string strErr = Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Leaver.Error, strErr);
                    return false;
                }
                //DCCV切换调整模式
                if (!_toolOperation.SwitchToolCaliModeInCaliAuxDV(caliChl, toolBox, byCaliType, nRangeIndex, (byte)toolRange, setValue, bIsCmdModeCurrent))
                {
                    return false;
                }
                //DV调整恒压模式输出电压   
                if (!SetToolVoltageInCaliMainDV(caliChl, toolBox, byCaliType, nRangeIndex, (byte)toolRange, setValue, bIsCmdModeCurrent))
                {
                    return false;
                }
            }
            if (caliChl.Box.boxType != CailEnum.BoxType.Aux)
            {
                //设置通道工作状态
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID)), cgd.cmdMode.ToString()));
                bool bRet = _doSetChlWorkPro.DoSetChl(cgd.cmdMode, caliChl.Box, caliChl.ChlID, nRangeIndex, actualReleaseValue);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ToString(), cgd.cmdMode.ToString()));
                    return false;
                }
            }
            return true;
        }


        #endregion
        #region 2个通道通用多通道工装
        /// <summary>
        /// Common multi-channel tool path, like the ForestTwoTool path with three additions.
        /// Partner channels from listMutualCaliChl are also occupied, started and shut, the polling
        /// timer is started, and every type runs through AdiustCaliType_MutualCali. The timer is
        /// stopped only after all types finish, so an early return leaves it running until Stop.
        /// </summary>
        private void EquipAdjustAllChl_Mutual(List<CaliChannel> listCaliChl, List<CaliChannel> listMutualCaliChl, CailBox toolBox, CailBox multiBox)
        {
            //所有通道占用
            foreach (CaliChannel caliChl in listCaliChl)
            {
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                dicRepeatChl.Add(caliChl.ToString(), 1);

                bool bRet = _chlQccupy.Qccupy(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                    return;
                }

                if (!_configCali.NoToolAutoCaliMode)
                {
                    //工装进入调整
                    bRet = _toolOperation.ToolChlStartCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolEnterAdjustFailEndAdjust, toolBox));  //工装进入调整失败，结束调整
                        return;
                    }
                }

                //通道启动调整                
                bRet = _caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                    return;
                }

                //整机关闭通道
                bRet = _chlQccupy.ChlShut(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }
            }
            // The timer starts after the listed channels are prepared and before the partner
            // channels are.
            InitTimer();
            foreach (CaliChannel chl in listMutualCaliChl)
            {
                //通道启动调整
                bool bRet = _chlQccupy.Qccupy(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, chl.ToString()));
                    return;
                }
                bRet = _caliFunction.ChlStartCali(chl.Box, chl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, chl.ToString()));
                    return;
                }
                bRet = _chlQccupy.ChlShut(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, chl.ToString()));
                }
            }

            // The type order matches the ForestTwoTool path: CV, DV, then CC and DC per selected
            // range on Self boxes, or AuxDV on Aux boxes.
            if (listCaliChl[0].Box.boxType == CailEnum.BoxType.Self) //设备允许调整且处于CV状态
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCV)
                {
                    bool isOk = AdiustCaliType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.CV));
                    if (!isOk)
                    {
                        return;
                    }
                }

                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDV)
                {
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDVDvCopeCV, listCaliChl[0].ToString()));
                    }
                    else
                    {
                        bool isOk = AdiustCaliType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.DV));
                        if (!isOk)
                        {
                            return;
                        }
                    }
                }
                foreach (KeyValuePair<int, double> items in listCaliChl[0].Box.CCRangeHigh)
                {
                    int nRangeIndex = items.Key;
                    if (_configCali.listEquipAdjustNeedCaliRange.Contains(nRangeIndex + 1))//程序设置了该量程需要调整
                    {
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bCC)  //对所有量程需要调整cc
                        {
                            bool isOk = AdiustCaliType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.CC)); //调整CC类型
                            if (!isOk)
                            {
                                return;
                            }
                        }
                        if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bDC)
                        {
                            if (Oter.GetNoCaliDC(_configCali, toolBox))
                            {
                                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.DoNotDoDCDCIsCopemCC, listCaliChl[0].ToString()));
                            }
                            else
                            {
                                bool isOk = AdiustCaliType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, (int)nRangeIndex, (byte)(CaliType.Type.DC));
                                if (!isOk)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else if (listCaliChl[0].Box.boxType == CailEnum.BoxType.Aux)//无双功率工装
            {
                if (_configCali.CalTypeDefault || _configCali.CaliTypeSel.bAuxDV)
                {
                    bool isOk = AdiustCaliType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, (int)0, (byte)(CaliType.Type.AuxDV));
                    if (!isOk)
                    {
                        return;
                    }
                }
            }
            //释放定时器
            if (timer != null) { timer.Stop(); }
            //写Kb结束
            EndWriteKb();
            //整机关闭通道
            foreach (CaliChannel chl in listCaliChl)
            {
                // The listed channels are cleaned up as in the ForestTwoTool path, and each
                // failure is only logged.
                bool bRet = _chlQccupy.ChlShut(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, chl.ToString()));  //整机关闭通道
                }
                //通道终止调整
                bRet = _caliFunction.ChlEndCali(chl.Box, chl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, chl.ToString()));  //整机通道终止调整
                }
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[chl.ToString()];
                //工装退出调整
                if (!_configCali.NoToolAutoCaliMode)
                {
                    bRet = _toolOperation.ToolChlEndCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox));
                    }
                }
                //通道释放       
                bRet = _chlQccupy.Release(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, chl.ToString()));
                }
            }
            //关闭通用多通道工装两通道
            foreach (CaliChannel chl in listMutualCaliChl)
            {
                // Partner channels are shut, ended and released after the listed channels, without
                // a tool exit.
                bool bRet = _chlQccupy.ChlShut(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, chl.ToString()));  //整机关闭通道
                }
                bRet = _caliFunction.ChlEndCali(chl.Box, chl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, chl.ToString()));  //整机通道终止调整
                }
                //通道释放       
                bRet = _chlQccupy.Release(chl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, chl.ToString()));
                }
            }
        }
        /// <summary>
        /// Runs the same segment loop as AdiustCaliType_SelfCali. Before it, every partner channel
        /// is set to SetCC for CC or SetCV for DC at half its box's largest CVRangeHigh, with a 50
        /// ms pause each; a failed partner set returns false and ends the path. Unlike the
        /// ForestTwoTool version, the first-call flag is set true once before the segments and is
        /// not reset in the low branch.
        /// </summary>
        public bool AdiustCaliType_MutualCali(List<CaliChannel> listCaliChl, List<CaliChannel> listMutualCaliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[0].ToString()];
            List<CaliSegmParamValue> listCaliSegm = new List<CaliSegmParamValue>();
            bool bRet = _caliPeriod.GetAdjustSegm(_configCali, listCaliChl[0].Box, nRangeIndex, byCaliType, out listCaliSegm);
            if (!bRet)
            {
                return true;
            }
            //开始调整某量程
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.StartAdjustmentType, CaliCallMethod.EquiCaliPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex), CaliType.Text(CaliType.GetType(byCaliType))));
            string strErr = string.Empty;
            foreach (CaliChannel chl in listMutualCaliChl)
            {
                if (byCaliType == (int)CaliType.Type.CC)
                {
                    double valueCurrTemp = chl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, chl, CaliWorkType.WorkProcessType.SetCC));
                    if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCC, chl.Box, chl.ChlID, nRangeIndex, valueCurrTemp))
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, chl.ChlID, CaliWorkType.WorkProcessType.SetCC));
                        return false;
                    }
                    System.Threading.Thread.Sleep(50);
                }
                else if (byCaliType == (int)CaliType.Type.DC)
                {
                    double valueCurrTemp = chl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.SetChannelWorkingStatus, chl, CaliWorkType.WorkProcessType.SetCV));
                    if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SetCV, chl.Box, chl.ChlID, nRangeIndex, valueCurrTemp))
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, chl.ChlID, CaliWorkType.WorkProcessType.SetCV));
                        return false;
                    }
                    System.Threading.Thread.Sleep(50);
                }
            }
            bool bCaliLowPoint = true;//第下采样点
            bool bIsFirstCall = true;  //第一次调整点           
            CaliGridDate CaliDateTemp = new CaliGridDate();//定义量程校准数据（用于复制5->50时的采样数据）
            Dictionary<string, CaliGridDate> dicPointCaliDate = new Dictionary<string, CaliGridDate>();
            for (int i = 0; i < listCaliSegm.Count; i++)            //遍历该量程的3个点
            {
                int voltOutputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
                // SegmID is turned into the 0-based segment index.
                int segmID = listCaliSegm[i].SegmID;
                segmID--;
                double low = listCaliSegm[i].Low;
                double high = listCaliSegm[i].High;
                foreach (CaliChannel chl in listCaliChl)
                {
                    _reSetSegKBHighLowPoint.ReSetKBPoint(chl, nRangeIndex, segmID, byCaliType, low, high); //更新实际参考点
                }
                if (bCaliLowPoint)
                {
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }
                    Dictionary<CaliChannel, CaliGridDate> dicHighCaliDate = new Dictionary<CaliChannel, CaliGridDate>();//高点
                    Dictionary<CaliChannel, CaliGridDate> dicLowCaliDate = new Dictionary<CaliChannel, CaliGridDate>();//低点

                    foreach (CaliChannel chl in listCaliChl)
                    {
                        CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(chl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                        DateTime time1 = DateTime.Now;
                        lowCaliDate.StartTime = time1;
                        lowCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        lowCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref lowCaliDate);
                        if (!AdjustAPoint_MultiChl(ref lowCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetLowPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(chl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicLowCaliDate.Add(chl, lowCaliDate);
                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate lowSampleDate = dicLowCaliDate[caliChl];
                            _cgdTemp = lowSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref lowSampleDate, toolRange1);

                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                        DateTime time2 = DateTime.Now;
                        highCaliDate.StartTime = time2;
                        highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
                        if (!AdjustAPoint_MultiChl(ref highCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicHighCaliDate.Add(caliChl, highCaliDate);
                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);
                    if (_thredWriteKb == null || !_thredWriteKb.IsAlive)
                    {
                        _thredWriteKb = new Thread(new ThreadStart(ThredWriteKb_MultiChl));
                        CaliCallMethod.ThreadUpdateLanguage(_thredWriteKb, _configCali);
                        _thredWriteKb.IsBackground = true;
                        _thredWriteKb.Start();
                    }
                    if (toolBox.MutiChlTool)
                    {
                        switch (byCaliType)
                        {
                            case (int)CaliType.Type.DV:
                            case (int)CaliType.Type.AuxDV:
                            case (int)CaliType.Type.DV2:
                                if (!BoxCalc.DVSupport(listCaliChl[0].Box))
                                {
                                    bIsFirstCall = true;  //该型号不支持DV且该工装是多通道工装
                                }
                                if (byCaliType == (int)CaliType.Type.AuxDV && _configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoCali_NoCCDC)
                                {
                                    bIsFirstCall = false;  //设置是辅通道只调整AUX_DV时不采用恒流模式
                                }
                                break;
                            default:
                                bIsFirstCall = false;
                                break;
                        }
                    }
                    else
                    {
                        bIsFirstCall = false;
                    }
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, dicHighCaliDate[caliChl]);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicLowCaliDate[caliChl].ShowValue, dicLowCaliDate[caliChl].MeterValue);
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            _highCaliDate = highCaliDate;
                            CaliGridDate highSampleDate = dicHighCaliDate[caliChl];
                            _cgdTemp = highSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref highSampleDate, toolRange1);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, highSampleDate);

                            string strError1 = "";
                            CaliGridDate lowResultDate = dicLowCaliDate[caliChl];
                            CaliGridDate highResultDate = dicHighCaliDate[caliChl];
                            highResultDate.SetValue_Low = low; //设置获得实际的设定点为高点
                            AutoAdjustOneMultMr_MultiChl(ref lowResultDate, ref highResultDate, ref bCaliLowPoint, ref CaliDateTemp, out strError1);
                            if (!string.IsNullOrWhiteSpace(strError1))
                            {
                                _logInfo.SendTip(Leaver.Error, strError1);
                            }
                            EndCaliDateResult(lowResultDate, highResultDate, strError1);
                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }
                    }
                }
                else
                {
                    if (toolBox.MutiChlTool)
                    {
                        switch (byCaliType)
                        {
                            case (int)CaliType.Type.DV:
                            case (int)CaliType.Type.AuxDV:
                            case (int)CaliType.Type.DV2:
                                if (!BoxCalc.DVSupport(listCaliChl[0].Box))
                                {
                                    bIsFirstCall = true;  //该型号不支持DV且该工装是多通道工装
                                }
                                if (byCaliType == (int)CaliType.Type.AuxDV && _configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoCali_NoCCDC)
                                {
                                    bIsFirstCall = false;  //设置是辅通道只调整AUX_DV时不采用恒流模式
                                }
                                break;
                            default:
                                bIsFirstCall = false;
                                break;
                        }
                    }
                    else
                    {
                        bIsFirstCall = false;
                    }

                    Dictionary<CaliChannel, CaliGridDate> dicHighCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                    if (!_toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bIsFirstCall, low))
                    {
                        foreach (CaliChannel caliChl in listCaliChl)
                        {
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low);
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                            highCaliDate.SetValue_Low = low;
                            strErr = Resource.FailedToSwitchTooling;
                            EndCaliDateResult(lowCaliDate, highCaliDate, strErr);
                        }
                        return true;
                    }
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high);
                        DateTime time2 = DateTime.Now;
                        highCaliDate.StartTime = time2;
                        highCaliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                        highCaliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                        CaliWorkType.GetStepAndMeterMode(ref highCaliDate);
                        if (!AdjustAPoint_MultiChl(ref highCaliDate))
                        {
                            strErr = string.Format(Resource1.FailedToSetHighPointEndTheAdjustmentOfThisSegment, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)segmID));
                            _logInfo.SendTip(Leaver.Error, strErr);
                        }
                        dicHighCaliDate.Add(caliChl, highCaliDate);
                    }
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.EquiAdjustPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)segmID), voltOutputWait));
                    System.Threading.Thread.Sleep((int)voltOutputWait);


                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

                        bRet = _caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, 11, (byte)nRangeIndex, 0, 0);
                        if (!bRet)
                        {
                            strErr = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                            _logInfo.SendTip(Leaver.Error, strErr);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, dicHighCaliDate[caliChl]);
                        }
                        else
                        {

                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                            int waitTime = ToolWaitTime.GetToolWaitTime(_configCali); //工装切换等待时间
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, waitTime));
                            Thread.Sleep(waitTime);

                            string strLowKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID));
                            CaliGridDate lowCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicPointCaliDate[strLowKey].ShowValue, dicPointCaliDate[strLowKey].MeterValue);
                            _lowCaliDate = lowCaliDate;
                            CaliGridDate highCaliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.HighPoint, high, dicHighCaliDate[caliChl].ShowValue, dicHighCaliDate[caliChl].MeterValue);
                            _highCaliDate = highCaliDate;
                            CaliGridDate highSampleDate = dicHighCaliDate[caliChl];
                            _cgdTemp = highSampleDate;
                            int toolRange1 = _toolOperation.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
                            _Multimeter.Config(caliChl, toolBox, multiBox, nRangeIndex, byCaliType, toolRange1);
                            //启动采样线程
                            _Multimeter.StartMeasurement();
                            _sample.DlgSampleMr(ref highSampleDate, toolRange1);
                            string strKey = CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, (byte)nRangeIndex, (byte)(segmID + 1));
                            dicPointCaliDate.Add(strKey, highSampleDate);

                            string strError1 = "";
                            CaliGridDate lowResultDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segmID, byCaliType, PointLoc.LowPoint, low, dicPointCaliDate[strLowKey].ShowValue, dicPointCaliDate[strLowKey].MeterValue);
                            lowResultDate.StartTime = dicPointCaliDate[strLowKey].StartTime;
                            CaliGridDate highResultDate = dicHighCaliDate[caliChl];
                            highResultDate.SetValue_Low = low; //设置获得实际的设定点为高点
                            AutoAdjustOneMultMr_MultiChl(ref lowResultDate, ref highResultDate, ref bCaliLowPoint, ref CaliDateTemp, out strError1);
                            if (!string.IsNullOrWhiteSpace(strError1))
                            {
                                _logInfo.SendTip(Leaver.Error, strError1);
                            }
                            EndCaliDateResult(lowResultDate, highResultDate, strError1);
                            int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                            Thread.Sleep(chlSwitchWaitTime);
                        }

                    }
                }
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Closes a segment. Both rows get the same end time and are stored, then one KB job is
        /// queued with the error text. The job is keyed by the low row's channel, type, range,
        /// segment and tool. The lock guards the queue against the writer thread draining it.
        /// </summary>
        private void EndCaliDateResult(CaliGridDate lowCaliDate, CaliGridDate highCaliDate, string strError)
        {
            DateTime time = DateTime.Now;
            lowCaliDate.EndTime = time;
            UpdatelistCaliGridDate(lowCaliDate);
            highCaliDate.EndTime = time;
            UpdatelistCaliGridDate(highCaliDate);

            ThredWriteKbClass thredWriteKbClass = new ThredWriteKbClass();
            thredWriteKbClass.caliChl = lowCaliDate.caliChl;
            thredWriteKbClass.byCaliType = lowCaliDate.byCaliType;
            thredWriteKbClass.nRangeIndex = lowCaliDate.nRangeIndex;
            thredWriteKbClass.segIndex = lowCaliDate.segIndex;
            thredWriteKbClass.strError = strError;
            thredWriteKbClass.toolBox = lowCaliDate.toolBox;
            lock (_listThredWriteKbClass)
            {
                _listThredWriteKbClass.Add(thredWriteKbClass);
            }

        }
        /// <summary>
        /// Inserts or replaces a row by its EquipAdjustToString_PointLoc value. A match is replaced
        /// in place, keeping its position in the grid, and a new key is appended. For a high row,
        /// _updateLocation becomes its index.
        /// </summary>
        private void UpdatelistCaliGridDate(CaliGridDate cgd)
        {
            int findIndex = -1;
            for (int i = 0; i < _listCaliGridDate.Count; i++)
            {
                if (_listCaliGridDate[i].EquipAdjustToString_PointLoc() == cgd.EquipAdjustToString_PointLoc())
                {
                    findIndex = i;
                    break;
                }
            }
            if (findIndex < 0)
            {
                _listCaliGridDate.Add(cgd);
            }
            else
            {
                _listCaliGridDate[findIndex] = cgd;
            }
            if (cgd.loc == PointLoc.HighPoint)
            {
                _updateLocation = _listCaliGridDate.FindIndex(f => f.EquipAdjustToString_PointLoc() == cgd.EquipAdjustToString_PointLoc());
            }
        }
        /// <summary>
        /// Queue of segments awaiting KB writing, filled by EndCaliDateResult and drained by the
        /// writer threads and EndWriteKb.
        /// </summary>
        List<ThredWriteKbClass> _listThredWriteKbClass = new List<ThredWriteKbClass>();
        /// <summary>
        /// One KB write job: where to write, what was adjusted, and any error that should stop the
        /// write.
        /// </summary>
        private class ThredWriteKbClass
        {
            public CaliChannel caliChl { get; set; }
            public byte byCaliType { get; set; }
            public int nRangeIndex { get; set; }
            public int segIndex { get; set; }
            public string strError { get; set; }
            public CailBox toolBox { get; set; }
        }

        #region 采样
        /// <summary>
        /// Builds the status text for each sample reading from _cgdTemp. It shows the type and set
        /// value with units, the channel ID, the 1-based segment and point number (1 low, 2 high),
        /// then the sampled and meter values. Example: segIndex 0 on a high point prints segment 1,
        /// point 2.
        /// </summary>
        private void _sample_actSampleEvent(double dshow, double dMeter)
        {

            // Runs on the sampler's thread, so the language is set on it first.
            CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            string strTip = "----------------" + Resource.status + "----------------\r\n";
            strTip += string.Format(Resource.CaliType + "：{0} ---- {1}\r\n", CaliType.Text(CaliType.GetType(_cgdTemp.byCaliType)), CaliType.byCaliTypeDisplayValue_Unit(_cgdTemp.byCaliType, _cgdTemp.SetValue));
            strTip += string.Format(ResourceN.CalibrationChannelNumberChannelParagraphPoint + "\r\n", _cgdTemp.caliChl.ChlID, _cgdTemp.segIndex + 1, (_cgdTemp.loc == PointLoc.LowPoint ? 1 : 2));
            strTip += "----------------" + Resource.Sampling + "----------------\r\n";
            strTip += string.Format(Resource2.SamplingValueMultimeterValue, CaliType.byCaliTypeDisplayValue_Unit(_cgdTemp.byCaliType, dshow), CaliType.byCaliTypeDisplayValue_Unit(_cgdTemp.byCaliType, dMeter));

            actEquipAdjustSamp?.Invoke(strTip);
        }
        /// <summary>
        /// Accepts or rejects a reading pair for the sampler. Any zero value is rejected, and a low
        /// point is accepted as is. A high point is accepted only when KB computed against
        /// _lowCaliDate with false succeeds. The high readings are written into _highCaliDate,
        /// which in the per-channel paths is the row being sampled itself.
        /// </summary>
        private bool _sample_fucIsOK_show_Meter(double dshow, double dMeter)
        {
            if (dMeter == 0 || dshow == 0)
            {
                return false;
            }
            if (_cgdTemp.loc == PointLoc.LowPoint)
            {
                return true;
            }
            _highCaliDate.ShowValue = dshow;
            _highCaliDate.MeterValue = dMeter;
            return _doCalculateKB.CalculateKB(_lowCaliDate, _highCaliDate, false);
        }
        #endregion

        /// <summary>
        /// Writes the KB of the job at the head of the queue, updates its rows, removes the head
        /// and exits. The next point set starts the writer again.
        /// </summary>
        private void ThredWriteKb()
        {
            try
            {
                Common.BTS.RefreshLanguage(_configCali.Language, null);
                // An empty queue ends the thread at once.
                if (_listThredWriteKbClass.Count < 1)
                {
                    return;
                }
                CaliChannel caliChl = _listThredWriteKbClass[0].caliChl;
                byte byCaliType = _listThredWriteKbClass[0].byCaliType;
                int nRangeIndex = _listThredWriteKbClass[0].nRangeIndex;
                int segIndex = _listThredWriteKbClass[0].segIndex;
                string strError = _listThredWriteKbClass[0].strError;
                CailBox toolBox = _listThredWriteKbClass[0].toolBox;

                DealWithWriteKb(caliChl, toolBox, byCaliType, (byte)nRangeIndex, (byte)segIndex, ref strError);
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    _logInfo.SendTip(Leaver.Error, strError);
                }
                UpdateCaliGridDateResult(caliChl, byCaliType, (byte)nRangeIndex, (byte)segIndex, strError);
                // The queue is checked again before RemoveAt, since EndWriteKb on another thread
                // can clear it in the meantime.
                if (_listThredWriteKbClass.Count > 0)
                {
                    _listThredWriteKbClass.RemoveAt(0);
                }
                UpdateEvent?.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogNC.LogErr("ThredWriteKb Exception:" + ex.ToString());
            }
        }
        /// <summary>
        /// Drains the whole queue about once a second and writes each job, raising UpdateEvent
        /// after each batch. It loops until the thread is aborted and, being a background thread,
        /// does not keep the process alive.
        /// </summary>
        private void ThredWriteKb_MultiChl()
        {
            Common.BTS.RefreshLanguage(_configCali.Language, null);
            try
            {
                List<ThredWriteKbClass> listTemp = new List<ThredWriteKbClass>();
                while (true)
                {
                    if (_listThredWriteKbClass.Count > 0)
                    {
                        // Jobs are moved out under the lock and written outside it, so
                        // EndCaliDateResult is not blocked during device writes.
                        lock (_listThredWriteKbClass)
                        {
                            listTemp.AddRange(_listThredWriteKbClass);
                            _listThredWriteKbClass.Clear();
                        }

                    }
                    if (listTemp.Count > 0)
                    {
                        foreach (ThredWriteKbClass thredWriteKbClass in listTemp)
                        {
                            CaliChannel caliChl = thredWriteKbClass.caliChl;
                            byte byCaliType = thredWriteKbClass.byCaliType;
                            int nRangeIndex = thredWriteKbClass.nRangeIndex;
                            int segIndex = thredWriteKbClass.segIndex;
                            string strError = thredWriteKbClass.strError;
                            CailBox toolBox = thredWriteKbClass.toolBox;

                            DealWithWriteKb(caliChl, toolBox, byCaliType, (byte)nRangeIndex, (byte)segIndex, ref strError);
                            if (!string.IsNullOrWhiteSpace(strError))
                            {
                                _logInfo.SendTip(Leaver.Error, strError);
                            }
                            UpdateCaliGridDateResult(caliChl, byCaliType, (byte)nRangeIndex, (byte)segIndex, strError);
                        }
                        listTemp.Clear();
                        UpdateEvent?.BeginInvoke(null, null);
                    }
                    Thread.Sleep(1000);

                }

            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr("ThredWriteKb_MultiChl Exception:" + ex.ToString());
            }
        }
        /// <summary>
        /// Flags every row whose EquipAdjustToString equals the channel_range_type_segment key; a
        /// non-blank error sets bError, which the retest loop reads. The walk is over a copy of the
        /// list, but the rows are the same objects, so the flags land on the real rows. The match
        /// works only while this format agrees with EquipAdjustToString.
        /// </summary>
        private void UpdateCaliGridDateResult(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex, string strError)
        {
            string strCurr = string.Format("{0}_{1}_{2}_{3}", caliChl.ToString(), nRangeIndex, byCaliType, segIndex);
            List<CaliGridDate> listCaliGridDate = new List<CaliGridDate>();
            listCaliGridDate.AddRange(_listCaliGridDate);
            List<CaliGridDate> listTemp = listCaliGridDate.Where(f => f.EquipAdjustToString() == strCurr).ToList();
            foreach (CaliGridDate cgd in listTemp)
            {
                cgd.bError = !string.IsNullOrWhiteSpace(strError);
                cgd.strErr = strError;
            }
        }
        /// <summary>
        /// Writes one segment's KB unless the segment already carries an error, and a failed write
        /// sets the error through strError. On success the box records the tool and calibration
        /// software versions, the engineer name and the write time for EndWriteCaliInfo.
        /// </summary>
        private void DealWithWriteKb(CaliChannel caliChl, CailBox toolBox, byte byCaliType, byte nRangeIndex, byte segIndex, ref string strError)
        {
            if (!string.IsNullOrWhiteSpace(strError))
            {
                return;
            }
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.WriteKBValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, nRangeIndex, segIndex)));
            bool bRet = _doWriteKb.Write(caliChl, toolBox, byCaliType, nRangeIndex, segIndex);
            if (!bRet)
            {
                strError = string.Format(Resource1.FailedToWriteKbValue, CaliCallMethod.EquiAdjustPrint(caliChl, byCaliType, nRangeIndex, segIndex));
                return;
            }
            //设备adjust工具,工具版本
            caliChl.Box.ToolSoftVer = toolBox.SoftVer;
            caliChl.Box.CaliSoftVer = caliChl.Box.SoftVer;
            caliChl.Box.CaliPerson = _configCali.laboratoryConfig.CalibrationEngineer;
            // Later writes to the same box overwrite the time, so EndWriteCaliInfo sends the last
            // one.
            _dicCaliInfoTime[caliChl.Box] = DateTime.Now;
        }

        /// <summary>
        /// Writes every queued job on the calling thread and updates the rows. It is called at the
        /// end of each channel or batch, so no KB is left pending when channels are released.
        /// UpdateEvent is raised even when the queue was empty.
        /// </summary>
        private void EndWriteKb()
        {
            List<ThredWriteKbClass> listTemp = new List<ThredWriteKbClass>();
            lock (_listThredWriteKbClass)
            {
                listTemp.AddRange(_listThredWriteKbClass);
                _listThredWriteKbClass.Clear();
            }
            foreach (ThredWriteKbClass thredWriteKbClass in listTemp)
            {
                CaliChannel caliChl = thredWriteKbClass.caliChl;
                byte byCaliType = thredWriteKbClass.byCaliType;
                int nRangeIndex = thredWriteKbClass.nRangeIndex;
                int segIndex = thredWriteKbClass.segIndex;
                string strError = thredWriteKbClass.strError;
                CailBox toolBox = thredWriteKbClass.toolBox;

                DealWithWriteKb(caliChl, toolBox, byCaliType, (byte)nRangeIndex, (byte)segIndex, ref strError);
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    _logInfo.SendTip(Leaver.Error, strError);
                }
                UpdateCaliGridDateResult(caliChl, byCaliType, (byte)nRangeIndex, (byte)segIndex, strError);
            }
            UpdateEvent?.BeginInvoke(null, null);
        }

        /// <summary>
        /// Sends each box's write time, then reads the calibration info back. A failed send skips
        /// the read for that box, and the other boxes continue.
        /// </summary>
        private void EndWriteCaliInfo()
        {
            foreach (KeyValuePair<CailBox, DateTime> items in _dicCaliInfoTime)
            {
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ChannelSetTrimTime, items.Key.ToString()));
                bool bRet = _caliFunction.SetCaliInfo(items.Key, items.Value);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChannelFailedToSetTheTrimTime, items.Key.ToString()));
                    continue;
                }
                _logInfo.SendTip(Leaver.NC5000, string.Format(Resource1.ChannelGetAdjustmentInformation, items.Key.ToString()));
                bRet = _caliFunction.GetCaliInfo(items.Key);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChannelFailedToObtainAdjustmentInformation, items.Key.ToString()));
                    continue;
                }
            }
        }

        /// <summary>
        /// 调整类型为DV调整，调整工作点时设置工装输出电压
        /// </summary>
        /// <param name="byCaliType"></param>
        /// <returns></returns>
        private bool SetToolVoltageInCaliMainDV(CaliChannel caliChl, CailBox toolBox, byte byCaliType, int nRangeIndex, byte nToolRangeIndex, double setValue, bool bIsFirstCall)
        {
            // Acts only for DV and DV2 on a single-channel tool. A box without DV support gets the
            // set value as tool output with last argument 0. A supporting box gets it with 1, but
            // only when the tool supports spec power; otherwise nothing is written. Returns false
            // only when the tool write fails.
            switch (byCaliType)
            {
                case (int)CaliType.Type.DV:
                case (int)CaliType.Type.DV2:
                    if (!toolBox.MutiChlTool)
                    {
                        if (!BoxCalc.DVSupport(caliChl.Box))
                        {
                            if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, setValue, 0))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (toolBox.ToolSupportSpecPower)
                            {
                                if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, setValue, 1))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Retests failed segments, grouping the rows by channel. For each channel the repeat count
        /// goes up by one, the channel and tool enter calibration and partners are started. Each
        /// type/range/segment group with both a low and a high row then runs again through the IGBT
        /// or normal one-segment method. Finally KB is flushed and the channel ended and released;
        /// a failure in these steps skips the rest for that channel.
        /// </summary>
        public void StartEquipAdjustErrSegm(List<CaliGridDate> listCaliDateError)
        {
            Common.BTS.RefreshLanguage(_configCali.Language, null);
            if (listCaliDateError.Count < 1)
            {
                return;
            }
            CailBox multiBox = null;
            // Only boxes written during this retest get their times sent at the end.
            _dicCaliInfoTime.Clear();
            List<IGrouping<string, CaliGridDate>> listList1 = listCaliDateError.GroupBy(f => f.caliChl.ToString()).ToList();
            foreach (IGrouping<string, CaliGridDate> listGroup in listList1)
            {
                List<CaliGridDate> listEquipCali = listGroup.ToList();
                if (listEquipCali.Count < 1)
                {
                    continue;
                }
                if (!dicRepeatChl.ContainsKey(listEquipCali[0].caliChl.ToString()))
                {
                    dicRepeatChl.Add(listEquipCali[0].caliChl.ToString(), 1);
                }
                else
                {
                    // A channel seen before gets its count incremented; for example, after the
                    // first pass (1) and one retest it is 2.
                    dicRepeatChl[listEquipCali[0].caliChl.ToString()] = (byte)(dicRepeatChl[listEquipCali[0].caliChl.ToString()] + 1);
                }

                #region 通道占用及工装进入调整
                CaliChannel caliChl = listEquipCali[0].caliChl;
                CailBox toolBox = null;
                if (_configCali.NoToolAutoCaliMode)
                {
                    toolBox = new CailBox(Common.DevType.type.unknow, 1, 1, new Device()); //无工装模式       
                }
                else
                {
                    // Outside no-tool mode, the tool recorded on the failed row is reused.
                    toolBox = listEquipCali[0].toolBox;
                }

                bool bRet = _chlQccupy.Qccupy(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                    continue;
                }

                if (!_configCali.NoToolAutoCaliMode)
                {
                    //工装进入调整
                    bRet = _toolOperation.ToolChlStartCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolEnterAdjustFailEndAdjust, toolBox));  //工装进入调整失败，结束调整
                        continue;
                    }
                }
                //通道启动调整
                bRet = _caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, listEquipCali[0].caliChl.ToString()));
                    continue;
                }
                if (toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)
                {
                    if (caliChl.ChlID == 2)
                    {
                        bRet = _chlQccupy.Qccupy_caliMutualChl(caliChl, 1);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 1));
                        }
                        bRet = _caliFunction.ChlStartCali(caliChl.Box, 1);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, 1));
                        }
                    }
                    else
                    {
                        bRet = _chlQccupy.Qccupy_caliMutualChl(caliChl, 2);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 2));
                        }
                        bRet = _caliFunction.ChlStartCali(caliChl.Box, 2);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, 2));
                        }
                    }
                }
                // For a common multi-channel tool, the partner with the same ChlID is occupied and
                // started, and its failures are only logged.
                if (toolBox.RangeType == CailEnum.eToolRangeType.CommonMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self && _currListMutualCaliChl != null)
                {
                    List<CaliChannel> list = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                    if (list.Count > 0)
                    {
                        bRet = _chlQccupy.Qccupy(list[0]);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedOccupyEndAdjustment, list[0]));
                        }
                        bRet = _caliFunction.ChlStartCali(list[0].Box, list[0].ChlID);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlFailedEnterEndAdjustment, list[0]));
                        }
                    }
                }
                #endregion

                #region 调整
                //遍历所有待调整的错误数据的量程调整类型
                foreach (IGrouping<string, CaliGridDate> cgdList in listEquipCali.GroupBy(p => p.EquipAdjustToString()))
                {
                    CaliGridDate lowCaliDate = null;
                    CaliGridDate highCaliDate = null;
                    foreach (CaliGridDate cgd in cgdList)
                    {
                        if (cgd.loc == PointLoc.LowPoint)
                        {
                            lowCaliDate = cgd;
                        }
                        if (cgd.loc == PointLoc.HighPoint)
                        {
                            highCaliDate = cgd;
                        }
                    }
                    // A group missing its low or high row is skipped.
                    if (null == lowCaliDate || null == highCaliDate)
                    {
                        continue;
                    }
                    multiBox = lowCaliDate.multiBox;
                    // The current-pass fields are updated so Stop can end this retest.
                    _currCaliChl = caliChl;
                    _currToolBox = toolBox;
                    // cali_count on both rows records how many times this channel has been
                    // adjusted.
                    lowCaliDate.cali_count = dicRepeatChl[caliChl.ToString()];
                    highCaliDate.cali_count = dicRepeatChl[caliChl.ToString()];
                    if (toolBox.ModbusMaster != null)
                    {
                        EquipAdjustErrSegmOne_IGBT(lowCaliDate, highCaliDate, caliChl, toolBox, multiBox);
                    }
                    else
                    {
                        EquipAdjustErrSegmOne(lowCaliDate, highCaliDate, caliChl, toolBox, multiBox);
                    }



                    int chlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                    _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), chlSwitchWaitTime));
                    Thread.Sleep(chlSwitchWaitTime);
                }
                //写Kb结束
                EndWriteKb();


                //通道停止调整
                bRet = _chlQccupy.ChlShut(caliChl);
                // From here, each failed step logs and continues with the next channel, skipping
                // the rest of this channel's cleanup.
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                    continue;
                }
                if (!_configCali.NoToolAutoCaliMode)
                {
                    //工装退出调整
                    bRet = _toolOperation.ToolChlEndCali(toolBox);
                    if (!bRet)
                    {
                        _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox));  //工装退出调整失败，结束调整
                        continue;
                    }
                }
                //通道终止调整
                bRet = _caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, caliChl.ToString()));
                    continue;
                }
                //通道释放       
                bRet = _chlQccupy.Release(caliChl);
                if (!bRet)
                {
                    _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                    continue;
                }
                if (toolBox.RangeType == CailEnum.eToolRangeType.NewMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self)
                {
                    if (caliChl.ChlID == 2)
                    {
                        bRet = _chlQccupy.MutualChlShut(caliChl, 1);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, 1));
                        }
                        bRet = _caliFunction.ChlEndCali(caliChl.Box, 1);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, 1));
                        }
                        bRet = _chlQccupy.Release_caliMutualChl(caliChl, 1);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 1));
                        }
                    }
                    else
                    {
                        bRet = _chlQccupy.MutualChlShut(caliChl, 2);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlShutEndAdjust, 2));
                        }
                        bRet = _caliFunction.ChlEndCali(caliChl.Box, 2);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, 2));
                        }
                        bRet = _chlQccupy.Release_caliMutualChl(caliChl, 2);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 2));
                        }
                        if (caliChl.ChlID == 1)//两通道继电器切换时间
                        {
                            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), 1000));
                            Thread.Sleep(1000);
                        }
                    }
                }
                // The common multi-channel tool partner with the same ChlID is shut, ended and
                // released, and only the end result is logged.
                if (toolBox.RangeType == CailEnum.eToolRangeType.CommonMutillTool && caliChl.Box.boxType == CailEnum.BoxType.Self && _currListMutualCaliChl != null)
                {
                    List<CaliChannel> list = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                    if (list.Count > 0)
                    {
                        bRet = _chlQccupy.ChlShut(list[0]);
                        bRet = _caliFunction.ChlEndCali(list[0].Box, list[0].ChlID);
                        if (!bRet)
                        {
                            _logInfo.SendTip(Leaver.Error, string.Format(Resource1.ChlEndCaliEndAdjus, list[0].ToString()));
                        }
                        bRet = _chlQccupy.Release(list[0]);
                    }
                }
                #endregion
            }

            // Calibration times are sent once after all channels, then the multimeter is stopped.
            EndWriteCaliInfo();

            _Multimeter.Stop();
            _logInfo.SendTip(Leaver.NC5000, string.Format(Resource.rightMenuFunction + ":" + Resource.AdjustFinish));
        }
        /// <summary>
        /// Retests one segment through the Modbus tool. If DV or DC is disabled by GetNoCaliDV or
        /// GetNoCaliDC, or the meter connect fails, it returns false before the tool is switched;
        /// the finally block still closes the tool channel. The rows passed in are the existing
        /// grid rows, so the new readings and errors replace the old ones.
        /// </summary>
        private bool EquipAdjustErrSegmOne_IGBT(CaliGridDate lowCaliDate, CaliGridDate highCaliDate, CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            try
            {
                int nRangeIndex = lowCaliDate.nRangeIndex;
                int segIndex = lowCaliDate.segIndex;
                byte byCaliType = lowCaliDate.byCaliType;
                if (byCaliType == (int)CaliType.Type.DV)
                {
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        return false;
                    }
                }
                else if (byCaliType == (int)CaliType.Type.DC)
                {
                    if (Oter.GetNoCaliDC(_configCali, toolBox))
                    {
                        return false;
                    }
                }
                if (!_Multimeter.Connect(multiBox))
                {
                    return false;
                }
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                _reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segIndex, byCaliType, lowCaliDate.SetValue, highCaliDate.SetValue); //更新实际参考点


                // bRet starts true, so the tool switch is always attempted, and it is passed by
                // ref as the switch's first-call flag.
                bool bRet = true;
                if (bRet)
                {
                    //工装进入调整
                    if (!_toolOperation.SwitchTool_IGBT(toolBox.ModbusMaster, byCaliType, caliChl, ref bRet))
                    {
                        return false;
                    }
                }
                // True is passed as the low-point flag and CaliDateTemp is new, so the low point
                // is always measured again.
                bool bIsCmdModeCurrent = true;
                string strError = "";
                CaliGridDate CaliDateTemp = new CaliGridDate();
                AutoAdjustOneMultMr_IGBT(ref lowCaliDate, ref highCaliDate, ref bIsCmdModeCurrent, ref CaliDateTemp, out strError);
                EndCaliDateResult(lowCaliDate, highCaliDate, strError);
                return true;
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.Error, ex.Message);
                return false;
            }
            finally
            {
                //工装关闭
                _toolOperation.ToolChlClose_IGBT(caliChl, toolBox);
            }

        }
        /// <summary>
        /// Retests one segment without the Modbus tool. It connects the meter, skips disabled DV or
        /// DC, sets the tool channel as in EquipAdjustOneChl and resets the KB reference points. It
        /// then runs the point pair with the low-point flag true, so both points are set again.
        /// Returns false only for a failed connect or a skipped type.
        /// </summary>
        private bool EquipAdjustErrSegmOne(CaliGridDate lowCaliDate, CaliGridDate highCaliDate, CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            int nRangeIndex = lowCaliDate.nRangeIndex;
            int segIndex = lowCaliDate.segIndex;
            byte byCaliType = lowCaliDate.byCaliType;
            if (!_Multimeter.Connect(multiBox))
            {
                return false;
            }


            if (byCaliType == (int)CaliType.Type.DV)
            {
                if (Oter.GetNoCaliDV(_configCali, toolBox))
                {
                    return false;
                }
            }
            else if (byCaliType == (int)CaliType.Type.DC)
            {
                if (Oter.GetNoCaliDC(_configCali, toolBox))
                {
                    return false;
                }
            }

            if (!_configCali.NoToolAutoCaliMode)
            {
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                if (_configCali.MultiToolMode)
                {
                    toolBox.toolTempChlID = _toolMatchup.GetMultiToolChlID(caliChl);
                }
            }
            _reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segIndex, byCaliType, lowCaliDate.SetValue, highCaliDate.SetValue); //更新实际参考点
            bool bIsCmdModeCurrent = true;
            string strError = "";
            CaliGridDate CaliDateTemp = new CaliGridDate();
            AutoAdjustOneMultMr(ref lowCaliDate, ref highCaliDate, ref bIsCmdModeCurrent, ref CaliDateTemp, out strError);

            EndCaliDateResult(lowCaliDate, highCaliDate, strError);

            return true;
        }

        /// <summary>
        /// Exports only the high-point rows from a snapshot of the results, together with the run
        /// start and end times. An empty result list fails with a message. The end time is
        /// DateTime.MinValue when the last run did not finish.
        /// </summary>
        public bool ExportCaliDate(string strPath, CailEnum.eExportType etype, out string strError)
        {
            strError = "";
            _logInfo.SendTip(Leaver.NC5000, Resource.StartExportingAdjustmentData);
            List<CaliGridDate> listCaliGridDateTemp = new List<CaliGridDate>();
            listCaliGridDateTemp.AddRange(_listCaliGridDate);
            if (listCaliGridDateTemp.Count < 1)
            {
                strError = Resource.ExportFailedNoDeviceAdjustmentData;
                _logInfo.SendTip(Leaver.Error, strError);
                return false;
            }
            //设置为高点
            List<CaliGridDate> listCaliGridDateHigh = listCaliGridDateTemp.Where(f => f.loc == PointLoc.HighPoint).ToList();
            ExpEquipAdjust expEquipAdjust = new ExpEquipAdjust(_configCali, _logInfo);
            return expEquipAdjust.ExportEquipAdjustData(listCaliGridDateHigh, strPath, _startEquipAdjustTime, _endEquipAdjustTime, etype, out strError);
        }
    }
}
