/*
 * Runs automatic accuracy tests of device channels against multimeter readings. StartPrecisCali
 * looks at the tool box mapped to the first channel and picks one of three paths: a per-channel
 * path, a shared self-calibration path or a mutual path. Each path walks the selected voltage and
 * current types, ranges and set points. For each point it sets channel and tool outputs,
 * configures the meter, samples through Sample, judges the samples with DoCalculatePrec and stores
 * the outcome via EndCaliDateResult. Points left with bError are then re-run for a configured
 * number of rounds. _caliDateTemp holds the current point for the sampling callbacks, and Stop
 * tears down whatever the run holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using static Common.DevType;
using Common.Log;
using Common.Resource;
using Common.Unit;
using Modbus.Device;
using Network;
using Newtonsoft.Json;
using DorveMex;
using DorveMex.BLL;
using static DorveMex.Methods.CaliMethodsEx;
using static DorveMex.Methods.ToolCognition;
using Timer = System.Timers.Timer;

namespace DorveMex.BLL
{
    /// <summary>
    /// Holds the state of one accuracy run: the result lists for the first test and the retest, the
    /// channels and tool currently in use (which Stop reads), the per-type error flags and the
    /// retest counts per channel. The methods block the calling thread on Thread.Sleep and device
    /// calls. The polling timer reads _listCaliChl from a thread-pool thread under
    /// _lockMutualCaliChl.
    /// </summary>
    public class CaliAccu
    {
        /// <summary>
        /// Used only to look up the tool channel when MultiToolMode is on, replacing the id taken
        /// from dicDevChlAndToolChlMap.
        /// </summary>
        private ToolMatchup _toolMatchup = new ToolMatchup();
        private List<Client> _listClient;
        private CaliSystemConfig _configCali;
        private CaliFunction _caliFunction;
        private ToolOperation _toolOperation;
        /// <summary>
        /// Passed unchanged to every CaliPeriod.GetAdjustPrec call that produces the set points of
        /// a type.
        /// </summary>
        private int _nTaskID = 0;
        private ITipLog _logInfo;
        private CaliPeriod _caliPeriod;
        private DoSetChlWorkPro _doSetChlWorkPro;
        private Sample _sample;
        /// <summary>
        /// Results of the FirstCaliAccu test; every other test type writes to
        /// _listSecondCaliGridDate instead. Rows are matched by AutoPrecToString, so re-testing a
        /// point replaces its row rather than adding a new one.
        /// </summary>
        private List<CaliGridDate> _listCaliGridDate = new List<CaliGridDate>();
        private DoCalculatePrec _doCalculatePrec;
        private ChlOperation _chlQccupy;
        /// <summary>
        /// Raised after every stored result; the handlers can read UpdateLocation to find the row
        /// that changed.
        /// </summary>
        public Action UpdateEvent;
        /// <summary>
        /// Index of the row last written by UpdatelistCaliGridDate, in whichever list the current
        /// test type uses.
        /// </summary>
        private int _updateLocation;
        /// <summary>
        /// Seconds from the start of StartPrecisCali to its finally block; reset to zero at each
        /// start.
        /// </summary>
        private double _totalTime_s = 0;
        private string _caliAccuExportPath;
        private CaliRTData_Upload caliRTData_Upload;
        private CaliTaskFinished_Up caliTaskFinished_Up;
        /// <summary>
        /// Replacing the config here does not reach the helpers built in the constructor, which
        /// hold the object passed in at construction.
        /// </summary>
        public CaliSystemConfig configCali
        {
            get
            {
                return _configCali;
            }
            set
            {
                _configCali = value;
            }
        }
        /// <summary>
        /// Temperature chamber connection info. Its conTempIP is used to connect the chamber, and
        /// the box itself is passed as the box of each temperature point.
        /// </summary>
        public CailBox Tempbox { get; set; }
        public List<CaliGridDate> listCaliGridDate
        {
            get
            {
                return _listCaliGridDate;
            }
            set
            {
                _listCaliGridDate = value;
            }
        }
        private MultimeterImp _Multimeter;
        /// <summary>
        /// Chooses which result list is written and which list the retest rounds read. It also
        /// limits bDoPass to the first test.
        /// </summary>
        CailEnum.AutoCaliType _currAccuTestType = CailEnum.AutoCaliType.FirstCaliAccu;
        public CailEnum.AutoCaliType CurrAccuTestType
        {
            get
            {
                return _currAccuTestType;
            }

            set
            {
                _currAccuTestType = value;
            }
        }

        /// <summary>
        /// Results for every test type other than FirstCaliAccu. This list is cleared at start only
        /// for a lab Retest run with a tool.
        /// </summary>
        public List<CaliGridDate> listSecondCaliGridDate
        {
            get
            {
                return _listSecondCaliGridDate;
            }

            set
            {
                _listSecondCaliGridDate = value;
            }
        }
        /// <summary>
        /// Chamber controller for TemperatureCali points: it is connected at run start, set to each
        /// point's temperature, and closed at the end when bAuxTemp is selected.
        /// </summary>
        private TemperatureCaliTool _TemperatureCaliTool;
        List<CaliGridDate> _listSecondCaliGridDate = new List<CaliGridDate>();
        /// <summary>
        /// Both stamps start at MinValue. _endCaliAccuTime is set only when StartPrecisCali
        /// finishes its retest rounds without returning early or throwing, so MinValue there means
        /// the last run did not complete normally.
        /// </summary>
        DateTime _startCaliAccuTime = DateTime.MinValue;
        DateTime _endCaliAccuTime = DateTime.MinValue;
        public int UpdateLocation
        {
            get
            {
                return _updateLocation;
            }

            set
            {
                _updateLocation = value;
            }
        }

        /// <summary>
        /// Creates a repeating 2-second timer that calls TimerUp on a thread-pool thread. The
        /// shared and mutual multi-channel paths start it, and it is stopped at their end or in
        /// Stop. Each call assigns a new timer to the field.
        /// </summary>
        private void InitTimer()
        {
            int iTime = 2000;//设置定时间隔(毫秒为单位)

            //创建定时器
            timer = new System.Timers.Timer(iTime);

            // With AutoReset true, Elapsed fires every 2000 ms until the timer is stopped. Setting
            // Enabled and calling Start both start it.
            timer.AutoReset = true;
            //回调函数由线程池中的线程执行 
            timer.Enabled = true;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerUp);
            timer.Start();
        }

        /// <summary>
        /// Reads a sample from every channel in _listCaliChl while a shared run is in progress.
        /// Main channels use GetChlSample and AIDV channels use the auxiliary sampler. The returned
        /// message is discarded. Exceptions are logged, and the next tick tries again.
        /// </summary>
        private void TimerUp(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The count is read outside the lock. Only CaliAccuAllChl assigns _listCaliChl, so
                // before that it is the empty initial list and nothing is polled.
                if (_listCaliChl.Count > 0) //防止采两遍
                {
                    // This is the same lock CaliAccuAllChl takes when it replaces _listCaliChl.
                    lock (_lockMutualCaliChl)
                    {
                        foreach (CaliChannel caliChl in _listCaliChl)
                        {
                            // A new message object is created for each channel and dropped after
                            // the call.
                            CailMessage msg = new CailMessage();
                            if (caliChl.Box.boxType != CailEnum.BoxType.AIDV)
                            {
                                _caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out msg);
                            }
                            else
                            {
                                _caliFunction.GetAuxChlSample_AutoCali(caliChl.Box, caliChl.ChlID, out msg);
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

        //通道,互校通道,
        CaliChannel _currCaliChl = null;
        /// <summary>
        /// Partner channel picked in StartPrecisCali for a CT4000 channel on a FirstUncertRange
        /// tool. _currCaliChl is the single channel that Stop ends and releases.
        /// </summary>
        CaliChannel _currMutualCaliChl = null;

        /// <summary>
        /// Ends the current run in this order: the tool first (a register write for a tool with a
        /// Modbus master, otherwise ToolChlEndCali unless running without a tool); then the current
        /// channel and its FirstUncertRange partner; then every channel of a shared or mutual run;
        /// then the meter and the polling timer. It works from fields left by the last run, so
        /// channels of a run that already finished are ended again.
        /// </summary>
        public void Stop()
        {
            if (_currToolBox != null)
            {
                if (_currToolBox.ModbusMaster != null)
                {
                    //停止校准 
                    ushort chlNum = (ushort)_currCaliChl.ChlID;
                    // Writes the current channel number to holding register 40000 of the tool,
                    // which requires _currCaliChl to be set whenever a Modbus tool is current.
                    _currToolBox.ModbusMaster.WriteSingleRegister(40000, chlNum);
                }
                else if (!_configCali.NoToolAutoCaliMode)
                {
                    _toolOperation.ToolChlEndCali(_currToolBox);
                }
            }
            //主通道关闭当前的
            if (_currCaliChl != null)
            {
                _caliFunction.ChlEndCali(_currCaliChl.Box, _currCaliChl.ChlID);

                _chlQccupy.ChlShut(_currCaliChl);
                _chlQccupy.Release(_currCaliChl);
                // Partner of a FirstUncertRange pair: channel 2 pairs with 1, and every other
                // channel pairs with 2. This is the same rule CaliAccuOneChl uses when it occupies
                // the partner.
                if (_currToolBox != null && _currToolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange)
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
            //两个通道都要关闭
            if (_currListCaliChl != null)
            {
                foreach (CaliChannel caliChl in _currListCaliChl)
                {
                    _caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID);
                    _chlQccupy.ChlShut(caliChl);
                    _chlQccupy.Release(caliChl);
                }
            }
            if (_currListMutualCaliChl != null)//当前互校通道
            {
                foreach (CaliChannel mcaliChl in _currListMutualCaliChl)
                {
                    _chlQccupy.ChlShut(mcaliChl);
                    _caliFunction.ChlEndCali(mcaliChl.Box, mcaliChl.ChlID);
                    _chlQccupy.Release(mcaliChl);
                }
            }
            // Null-conditional, so Stop also works when no multimeter object was supplied.
            _Multimeter?.Stop();

            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// When set during a FirstCaliAccu test, CalculatePrec receives bDoPass true for measured
        /// samples. Retests and the Sample quality callback always judge with false.
        /// </summary>
        public bool _IsToolErrPassCali;
        /// <summary>
        /// When true, StartPrecisCali empties _dicOneCaliErr, so type skips recorded by an earlier
        /// run no longer apply.
        /// </summary>
        public bool _IsClearOneCaliErr = true;
        /// <summary>
        /// Turned into _repeatAccu_ALDETOR by StartPrecisCali, for the lab Retest or for the
        /// non-lab first test.
        /// </summary>
        private bool _CTemplate_ALDETOR = false;
        public bool CTemplate_ALDETOR
        {
            get
            {
                return _CTemplate_ALDETOR;
            }

            set
            {
                _CTemplate_ALDETOR = value;
            }
        }
        /// <summary>
        /// When true, channel 1 gets an extra top-of-range point for CV and for the last CC range,
        /// and its second sample lists are judged as well. StartPrecisCali only ever sets it to
        /// true, so it stays on for later runs of this instance.
        /// </summary>
        private bool _repeatAccu_ALDETOR = false;
        /// <summary>
        /// Created by InitTimer. It is null until the first shared or mutual run, which is why Stop
        /// checks it.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Builds the helpers around the same config, CaliFunction and log, and hooks the four
        /// Sample callbacks that report progress and judge samples against _caliDateTemp. The
        /// multimeter object is shared between this class and Sample.
        /// </summary>
        public CaliAccu(List<Client> listClient, CaliSystemConfig torsalixConfig, int taskID, CaliFunction caliFunction, MultimeterImp multimeter, ITipLog logInfo)
        {
            _configCali = torsalixConfig;
            _caliFunction = caliFunction;
            _nTaskID = taskID;
            _listClient = listClient;
            _Multimeter = multimeter;
            _toolOperation = new ToolOperation(listClient, torsalixConfig, _caliFunction, logInfo);
            _logInfo = logInfo;

            // CaliPeriod supplies set points per type and range, DoSetChlWorkPro drives channel
            // outputs, DoCalculatePrec judges samples, and ChlOperation occupies, shuts and
            // releases channels.
            _caliPeriod = new CaliPeriod();
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);

            _sample = new Sample(torsalixConfig, _caliFunction, logInfo, false, _Multimeter);
            _sample.actSampleEvent += _sample_actSampleEvent;
            _sample.actSampleEventForTemp += _sample_actSampleEventForTemp;
            _sample.fucIsOK_show_Meter += _sample_fucIsOK_show_Meter;
            _sample.fucIsOK_show_Meter_Temp += _sample_fucIsOK_show_Meter_Temp;

            _doCalculatePrec = new DoCalculatePrec(torsalixConfig);
            _chlQccupy = new ChlOperation(torsalixConfig, listClient, _caliFunction, logInfo);
            _TemperatureCaliTool = new TemperatureCaliTool(_configCali, _logInfo);
            caliRTData_Upload = new CaliRTData_Upload(logInfo);
            caliTaskFinished_Up = new CaliTaskFinished_Up(logInfo);
        }

        private List<CaliChannel> _currListCaliChl = null;
        private List<CaliChannel> _currListMutualCaliChl = null;
        private CailBox _currToolBox = null;
        CaliGridDate _caliDateTemp = null;

        /// <summary>
        /// 自动精度校准
        /// 如果是电池老化，要按组来
        /// </summary>
        public void StartPrecisCali(List<CaliChannel> listCaliChl, Dictionary<string, CailBox> dicToolBox, CailBox multiBox, List<CaliChannel> listMutualCaliChl = null)
        {
            // The stamps are reset first, so startCaliAccuTime and totalTime_s describe this run
            // even if it fails early.
            _startCaliAccuTime = DateTime.Now;
            _endCaliAccuTime = DateTime.MinValue;
            _totalTime_s = 0;
            //判断是否第二个模板的精试校准和复校
            if (_CTemplate_ALDETOR)
            {
                // Lab runs apply the ALDETOR handling to the Retest pass, and non-lab runs apply
                // it to the first test. Any other combination leaves the flag as it was.
                if (IsCaliLab && _currAccuTestType == CailEnum.AutoCaliType.Retest)
                {
                    _repeatAccu_ALDETOR = true;
                }
                else if (!IsCaliLab && _currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                {
                    _repeatAccu_ALDETOR = true;
                }
            }

            // The sampling options are copied into Sample once per run. Changing IsMoreSampling,
            // nMoreSamplCount or nMoreSamplInterval during a run has no effect until the next
            // start.
            _sample.IsMoreSampling = IsMoreSampling;
            _sample.nMoreSamplCount = nMoreSamplCount;
            _sample.nMoreSamplInterval = nMoreSamplInterval;

            _sample.RepeatAccu_ALDETOR = _repeatAccu_ALDETOR;
            _sample.CurrAccuTestType = _currAccuTestType;

            try
            {
                _logInfo.SendTip(Leaver.Normal, Resource.StartCalibrationAccuracy);

                // Each channel of this run is added below with count 1. Add throws on a repeated
                // channel key; the outer catch turns that into a warning and the run ends.
                dicRepeatChl.Clear();
                // Result lists are cleared only in lab mode with a tool: the first list for
                // FirstCaliAccu, the second for Retest. Otherwise earlier rows stay and are
                // overwritten one by one through AutoPrecToString matching.
                if (!_configCali.NoToolAutoCaliMode && IsCaliLab)
                {
                    if (_currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                    {
                        _listCaliGridDate.Clear();
                    }
                    else if(_currAccuTestType == CailEnum.AutoCaliType.Retest)
                    {
                        _listSecondCaliGridDate.Clear();
                    }
                }
                if (_IsClearOneCaliErr)
                {
                    _dicOneCaliErr.Clear();
                }
                //如果没连过表就提示连接，连过后就正常检测，no exception
                try
                {
                    // The first Connect failure shows an enforced tip and retries once. A second
                    // failure throws to the outer catch, which logs it and ends the run.
                    _Multimeter.Connect(multiBox);
                }
                catch
                {
                    _logInfo.SendTip(Leaver.Enforce, string.Format(Resource1.IPTcpCantConnect + "," + Resource.reconnect, multiBox.conMultIP));
                    _Multimeter.Connect(multiBox);
                }
                // With IsTempcali set, a failed chamber connection ends the run here. The finally
                // block still logs the elapsed time, and _endCaliAccuTime stays MinValue.
                if (IsTempcali && !_TemperatureCaliTool.Connect(Tempbox.conTempIP))
                {
                    return;
                }

                // The tool box of the first channel decides the path for the whole list. In
                // no-tool mode it stays null, and short-circuit evaluation sends control to the
                // per-channel branch.
                CailBox toolBox = null;
                if (!_configCali.NoToolAutoCaliMode)
                {
                    // Indexing throws when the first channel has no tool box; the outer catch logs
                    // that and ends the run.
                    toolBox = dicToolBox[listCaliChl[0].ToString()];
                }

                // FirstSelfCaliTool: all channels are tested together on one tool. They are
                // recorded as the current list for Stop before testing starts.
                if (!_configCali.NoToolAutoCaliMode && toolBox.RangeType == CailEnum.eToolRangeType.FirstSelfCaliTool)
                {
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        dicRepeatChl.Add(caliChl.ToString(), 1);
                    }
                    _currListCaliChl = listCaliChl;
                    // 2合1都要校准
                    CaliAccuAllChl(listCaliChl, toolBox, multiBox);
                }
                else if (!_configCali.NoToolAutoCaliMode && toolBox.RangeType == CailEnum.eToolRangeType.SecondMutualCali)
                {
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        dicRepeatChl.Add(caliChl.ToString(), 1);
                    }
                    // Both lists are kept for Stop and for CaliAccuTestOneMultMr, which looks up
                    // the mutual channel with the same ChlID.
                    _currListCaliChl = listCaliChl;
                    _currListMutualCaliChl = listMutualCaliChl;
                    // 电池老化校准
                    CaliAccuAllChl_Mutual(listCaliChl, listMutualCaliChl, toolBox, multiBox);
                }
                else
                {
                    // Per-channel path: each channel looks up its own tool box, and channels
                    // without one get a warning and are skipped. _currToolBox follows the channel
                    // so that Stop ends the right tool.
                    foreach (CaliChannel caliChl in listCaliChl)
                    {
                        if (_configCali.NoToolAutoCaliMode)
                        {
                            // Without a tool, each channel gets a new CT4000 CailBox with ids 1
                            // and 1. It has no Modbus master, so the generic CaliAccuOneChl runs.
                            toolBox = new CailBox(type.CT4000, 1, 1, new Device());
                        }
                        else
                        {
                            if (dicToolBox.ContainsKey(caliChl.ToString()))
                            {
                                toolBox = dicToolBox[caliChl.ToString()];
                                _currToolBox = toolBox;
                            }
                            else
                            {
                                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.needXwjDevNotFoundDev, caliChl.ToString()));
                                continue;
                            }
                        }
                        // Partner lookup for a two-channel CT4000 on a FirstUncertRange tool. For
                        // channel 2 it takes the first listed channel 1; for any other channel it
                        // takes the first listed channel 2. For example, channel 3 pairs with
                        // channel 2. With no match the field keeps its earlier value.
                        if (!_configCali.NoToolAutoCaliMode && toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange && caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                        {
                            //此设备是配置有两通道的
                            List<CaliChannel> lcc = listCaliChl.Where(f => ((f.ChlID == 1 && caliChl.ChlID == 2) || (f.ChlID == 2 && caliChl.ChlID != 2))).ToList();
                            if (lcc.Count > 0)
                            {
                                _currMutualCaliChl = lcc[0];
                            }
                        }
                        // The channel is recorded before testing so Stop can end it if the run is
                        // aborted partway.
                        dicRepeatChl.Add(caliChl.ToString(), 1);
                        _currCaliChl = caliChl;
                        // A tool box with a Modbus master takes the IGBT path. Every other tool
                        // box, including the no-tool one, takes the generic path.
                        if (toolBox.ModbusMaster != null)
                        {
                            CaliAccuOneChl_IGBT(caliChl, toolBox, multiBox);
                        }
                        else
                        {
                            CaliAccuOneChl(caliChl, toolBox, multiBox);
                        }
                    }
                }
                // The normal pass is finished. The meter is stopped, and the chamber is closed
                // when bAuxTemp is selected; StartCaliAccuErrSegm reconnects both for every
                // retested point.
                _Multimeter.Stop();
                if (_configCali.PrecTypeSel.bAuxTemp)
                {
                    _TemperatureCaliTool.Close();
                }
                _logInfo.SendTip(Leaver.Normal, Resource.NormalTestAccuracyCompleted);
                //错误复测,前台可设置复测次数
                int nCranialCount = _configCali.nCranialCount;
                _logInfo.SendTip(Leaver.Normal, string.Format(string.Format(Resource1.NumberOfErrorRetests, nCranialCount)));
                for (int i = 0; i < nCranialCount; i++)
                {
                    List<CaliGridDate> listCaliDateError = new List<CaliGridDate>();
                    if (_currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                    {
                        listCaliDateError = _listCaliGridDate.Where(f => f.bError == true).ToList();
                    }
                    else
                    {
                        listCaliDateError = _listSecondCaliGridDate.Where(f => f.bError == true).ToList();
                    }
                    if (listCaliDateError.Count < 1)
                    {
                        //无复测项
                        break;
                    }
                    else
                    {
                        {
                            if (OnlyCaliAccuErr)
                            {
                                StartCaliAccuErrSegm(listCaliDateError);
                            }
                            else
                            {
                                if (actStartCaliAccuErrSegmEvent != null)
                                {
                                    actStartCaliAccuErrSegmEvent.Invoke(listCaliDateError);
                                }
                            }
                        }
                    }
                    // Logged only for rounds that had rows to retest, because the empty case
                    // breaks out first.
                    _logInfo.SendTip(Leaver.Normal, string.Format(string.Format(Resource1.RoundErrorRetestEnds, (i + 1))));
                }

                _endCaliAccuTime = DateTime.Now;
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // An abort is not logged as an error. The finally block still reports the elapsed
                // time, and the runtime raises the abort again after this block.
                return;
            }
            catch (Exception ex)
            {
                LogNC.LogErr("StartPrecisCali Exception:" + ex.ToString());
                _logInfo.SendTip(Leaver.Warning, ex.Message);
            }
            finally
            {
                // The time is measured from _startCaliAccuTime on every exit path, including early
                // returns and exceptions. It is converted from seconds into the display format.
                _totalTime_s = (DateTime.Now - _startCaliAccuTime).TotalSeconds;
                string strTime = string.Format(Resource1.TimeConsumingAccuracyTest, SystemUnit.SetTimeDispaly(SystemUnit.ToBaseValue(_totalTime_s, UnitIndex.UI_s), true, true));
                LogNCTemp.LogHit(strTime);
                _logInfo.SendTip(Leaver.Normal, strTime);
            }
        }


        /// <summary>
        /// Runs every temperature point for one auxiliary channel. The channel is occupied, and
        /// each point is built with Tempbox as its box and kept in _caliDateTemp, because the
        /// temperature branch of CaliAccuTestOneMultMr samples into that field. Then the channel is
        /// shut and released, and the channel switch wait follows. If occupying fails, nothing is
        /// tested.
        /// </summary>
        private void CaliAccuTemp(CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            try
            {
                _logInfo.SendTip(Leaver.Normal, Resource.StartTempCali);
                // The points come from the config through CaliPeriod. An empty list leaves only
                // the occupy, shut, release and wait steps.
                List<PrecisionPoint> listCaliPoint = CaliPeriod.GetListCaliPointValue(_configCali);
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString()));
                    return;
                }
                int precIndex = 0;
                foreach (PrecisionPoint caliDot in listCaliPoint)
                {
                    string strError = "";

                    // The point's value is converted to base units with the temperature unit, and
                    // CaliAccuTestOneMultMr converts it back when it sets the chamber.
                    double showStepVal = SystemUnit.ToBaseValue(caliDot.dValue, UnitIndex.UI_C113);

                    // This overload takes Tempbox and range 0. precIndex numbers the points from
                    // 0.
                    _caliDateTemp = CaliCallMethod.GetInitCaliDate(caliChl, Tempbox, 0, precIndex, (byte)CaliType.eStepType.TemperatureCali, showStepVal);
                    _caliDateTemp.StartTime = DateTime.Now;
                    _caliDateTemp.toolBox = toolBox;
                    _caliDateTemp.multiBox = multiBox;

                    // _caliDateTemp is passed by ref, so the temperature branch samples into this
                    // same point object.
                    CaliAccuTestOneMultMr(ref _caliDateTemp, out strError);
                    EndCaliDateResult(_caliDateTemp, strError);
                    precIndex++;
                }
                _chlQccupy.ChlShut(caliChl);
                if (!_chlQccupy.Release(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                }

                // The switch wait comes after the release, so the next channel starts only after
                // the configured gap.
                int nWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), nWaitTime));
                Thread.Sleep(nWaitTime);
            }
            catch (Exception ex)
            {
                LogNC.LogErr("CaliAccuTemp Exception:" + ex.ToString());
                _logInfo.SendTip(Leaver.Warning, ex.Message);
            }
        }

        /// <summary>
        /// Builds temperature points from the config. The Default selection gives seven fixed
        /// temperatures, each with range 1 and a percentage of ((value + 200) / 460) * 100 rounded
        /// to one decimal: 25 gives 225 / 460 * 100 = 48.91, stored as 48.9, and -40 gives 34.8.
        /// The Custom selection returns the selected TemperatureCali points of
        /// listPrecisionPointCustom. Any other selection returns an empty list.
        /// </summary>
        private List<PrecisionPoint> GetListCaliPointValue()
        {
            List<PrecisionPoint> listCaliPoint = new List<PrecisionPoint>();

            if (_configCali.precisionSelectType == CailEnum.SelectType.Default)
            {
                double[] dTempValue = new double[] { -40, -20, 0, 25, 45, 60, 85 };
                foreach (double value in dTempValue)
                {
                    PrecisionPoint caliPoint = new PrecisionPoint();
                    caliPoint.IsSelect = true;
                    caliPoint.CaliStepType = CaliType.eStepType.TemperatureCali;
                    caliPoint.nRangeID = 1;
                    double dproportion = ((value + 200) / 460) * 100;
                    caliPoint.dProportion = Math.Round(dproportion, 1);
                    caliPoint.dValue = value;
                    listCaliPoint.Add(caliPoint);
                }
            }
            else if (_configCali.precisionSelectType == CailEnum.SelectType.Custom)
            {
                listCaliPoint = _configCali.listPrecisionPointCustom.Where(f => f.CaliStepType == CaliType.eStepType.TemperatureCali && f.IsSelect == true).ToList();
            }
            return listCaliPoint;
        }

        /// <summary>
        /// 校准单通道的精度
        /// </summary>
        /// <param name="caliChl"></param>
        private void CaliAccuOneChl_IGBT(CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            // Tests one CT4000 channel on a Modbus tool: CV at range 0, then charge and discharge
            // current for each selected current range. Voltage discharge is not tested on this
            // path. The mapped tool channel id is stored on the shared tool box first, and a
            // channel missing from dicDevChlAndToolChlMap throws. A false result from any type
            // ends the channel at once, which skips the release, relay close and switch wait
            // below.
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

            if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
            {
                //CV
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCV)
                {
                    if (!CaliAccuType_IGBT(caliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.Volt_CC))
                    {
                        return;
                    }

                }

                //CC
                foreach (KeyValuePair<int, double> dic in caliChl.Box.CCRangeHigh)
                {
                    // Range keys start at 0, but listCaliAccuNeedCaliRange holds numbers starting
                    // at 1. With keys 0, 1, 2 and a selection of {1, 3}, only keys 0 and 2 are
                    // tested.
                    int index = dic.Key;
                    //只有在客户端选了量程才会测量，否则测试太慢
                    if (_configCali.listCaliAccuNeedCaliRange.Contains(index + 1))
                    {
                        //CC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCC)
                        {
                            if (!CaliAccuType_IGBT(caliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrCharg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }

                        //DC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDC)
                        {
                            if (!CaliAccuType_IGBT(caliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrDischg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }
                    }
                }
            }
            else
            {
                // Box types other than CT4000 return here, before any tool action.
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource2.ChlDoesNotSupportCaliEndCaliOfThisChannel, caliChl.ToString(), BoxCalc.GetBoxTypeStr(caliChl.Box)));
                return;
            }

            //工装关闭通道，
            if (!_chlQccupy.Release(caliChl))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }
            //工装关闭
            _toolOperation.ToolChlRelayClose_IGBT(toolBox, caliChl);

            //通道关闭等待时间
            int nWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), nWaitTime));
            Thread.Sleep(nWaitTime);

        }

        /// <summary>
        /// Tests all set points of one type and range on a Modbus tool. GetAdjustPrec fills
        /// show_list. When it returns false, or when occupying or leaving calibration mode fails,
        /// the method returns true and the caller goes on to the next type. It returns false only
        /// when switching or ending the tool fails or an exception occurs, and then the caller
        /// stops the channel. The finally block always closes the tool channel.
        /// </summary>
        private bool CaliAccuType_IGBT(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            try
            {
                List<double> show_list = new List<double>();//work
                                                            //如果精度有设置就进行此步骤，否则默认
                if (!_caliPeriod.GetAdjustPrec(_configCali, caliChl.Box, nRangeIndex, byCaliType, out show_list, _nTaskID))
                {
                    return true;//默认参数
                }
                else
                {
                    _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.StartCalibration, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
                }
                //占用
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
                    return true;
                }
                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
                    return true;
                }


                // The tool is switched before the first point only. SwitchTool_IGBT receives
                // bFirstIn by ref and can clear it; while it stays true, the switch is repeated
                // for the next point.
                bool bFirstIn = true;
                for (int i = 0; i < show_list.Count; i++)
                {
                    string strError = "";
                    double showStepVal = show_list[i];

                    CaliGridDate caliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, i, byCaliType, showStepVal);

                    //工装IGBT
                    if (bFirstIn)
                    {
                        if (!_toolOperation.SwitchTool_IGBT(toolBox.ModbusMaster, byCaliType, caliChl, ref bFirstIn))
                        {
                            //有一次设置工装不成功则整个误差段的结果全部为不成功
                            return false;
                        }
                    }

                    // An error on one point is logged and stored but does not stop the remaining
                    // points.
                    CaliAccuTestOneMultMr_IGBT(ref caliDate, out strError);
                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        _logInfo.SendTip(Leaver.Warning, CaliCallMethod.CaliAccuPrint(caliChl, byCaliType, (byte)nRangeIndex, i) + " " + strError);
                    }
                    EndCaliDateResult(caliDate, strError);

                    {
                        // Lab runs are tagged as first accuracy tests and carry the multi-sampling
                        // flag; other runs are tagged as second tests. The tag is set after
                        // EndCaliDateResult, on the object already stored in the result list.
                        if (IsCaliLab)
                        {
                            caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.FirstCaliAccu;
                            if (IsMoreSampling)
                            {
                                caliDate.IsMoreSampling = true;
                            }
                        }
                        else
                        {
                            caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.SecondCaliAccu;
                        }
                    }

                    caliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                    caliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                    // The point is queued for upload only when the ini value read for Token is not
                    // blank.
                    if(!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                    {
                        CaliRTData_Upload.AddUploadRTData(caliDate);
                    }
                }

                //关闭工装
                if (!_toolOperation.ToolChlEnd_IGBT(toolBox.ModbusMaster, byCaliType, caliChl, show_list[0], nRangeIndex))
                {
                    return false;
                }

                // Reached only after the tool end succeeds. The end call uses the first set point,
                // so an empty show_list throws there and the catch returns false.
                _chlQccupy.ChlShut(caliChl);
                return true;
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.Warning, ex.ToString());
                return false;
            }
            finally
            {
                _toolOperation.ToolChlClose_IGBT(caliChl, toolBox);
            }
        }

        /// <summary>
        /// Measures one set point on a Modbus tool and reports the error text through strError. For
        /// CV, the tool voltage is written before the channel output is set. GetStepAndMeterMode
        /// fills the mode and release value that DoSetChl uses. After the output wait the meter
        /// starts, DlgSampleMr_IGBT fills the show and meter lists, and CalculatePrec judges each
        /// pair. _caliDateTemp is set before sampling so the Sample callbacks describe this point.
        /// </summary>
        private void CaliAccuTestOneMultMr_IGBT(ref CaliGridDate caliDate, out string strError)
        {
            strError = "";
            CaliChannel caliChl = caliDate.caliChl;
            CailBox toolBox = caliDate.toolBox;
            CailBox multiBox = caliDate.multiBox;
            int curr_rangeIndex = caliDate.nRangeIndex;
            byte curr_caliType = caliDate.byCaliType;
            double curr_setStepVal = caliDate.SetValue;//界面显示的值
            int curr_precTime = caliDate.precIndex;
            ModbusIpMaster ipMaster = toolBox.ModbusMaster;
            if (curr_caliType == (byte)CaliType.eStepType.Volt_CC)
            {
                _toolOperation.WirteToolVoltValue_IGBT(curr_setStepVal, ipMaster);
            }
            caliDate.StartTime = DateTime.Now;
            CaliWorkType.GetStepAndMeterMode(ref caliDate);

            if (!_doSetChlWorkPro.DoSetChl(caliDate.cmdMode, caliChl.Box, caliChl.ChlID, curr_rangeIndex, caliDate.ActualReleaseValue))
            {
                strError = string.Format(Resource1.FailedToSetChannelWorkingStatus, caliDate.cmdMode.ToString());
                return;
            }
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus, CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime), caliDate.cmdMode.ToString()));
            if (curr_caliType == (byte)CaliType.eStepType.Volt_CC)
            {
                // For CV, the tool is switched to discharge-current mode only after the channel
                // output is set. A failure ends the point with Tool_CALI_FAIL before the meter is
                // configured.
                if (!_toolOperation.SetToolStatusDisChargeCurMode(ipMaster, caliChl, caliDate))
                {
                    strError = Resource.FailedToSwitchTooling;
                    caliDate.err_code = (short)ErrCode.Tool_CALI_FAIL;
                    return;
                }
            }
            // This path passes 0 as the tool current range, where the generic path passes the
            // value from GetToolRange.
            _Multimeter.Config(caliChl, toolBox, multiBox, curr_rangeIndex, curr_caliType, 0);

            int nWaitTime = ToolWaitTime.GetVoltOutputWait(_configCali);

            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, (byte)curr_precTime), nWaitTime));
            Thread.Sleep(nWaitTime);
            _doCalculatePrec.UpdateInitSeg(caliChl, curr_caliType, curr_rangeIndex);
            _caliDateTemp = caliDate;
            _Multimeter.StartMeasurement();
            _sample.DlgSampleMr_IGBT(ref caliDate, 0);
            // listshowValue and listMeterValue are paired by index, so the meter list must hold at
            // least as many values as the show list.
            for (int i = 0; i < caliDate.listshowValue.Count(); i++)
            {
                bool bDoPass = false;
                // bDoPass is true only for the first test with _IsToolErrPassCali set, so retests
                // always judge strictly.
                if (_IsToolErrPassCali && _currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                {
                    bDoPass = true;
                }
                _doCalculatePrec.CalculatePrec(curr_setStepVal, caliDate.listMeterValue[i], caliDate.listshowValue[i], ref _dicOneCaliErr, bDoPass);
                if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                {
                    //只取出现的第一个错误
                    strError = _doCalculatePrec.strError;
                    caliDate.err_code = _doCalculatePrec.Err_code;
                }
            }

        }

        /// <summary>
        /// 校准单通道的精度
        /// </summary>
        /// <param name="caliChl"></param>
        private void CaliAccuOneChl(CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            //占用通道
            if (!_chlQccupy.Qccupy(caliChl))
            {
                // Unlike the IGBT path, a failed occupy or calibration exit is only logged, and
                // the channel is still tested.
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
            }

            //通道退出校准模式
            if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString()));
            }

            // In tool mode, the tool channel comes from dicDevChlAndToolChlMap, or from
            // ToolMatchup when MultiToolMode is on. A channel missing from the map throws.
            if (!_configCali.NoToolAutoCaliMode)
            {
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                if (_configCali.MultiToolMode)
                {
                    toolBox.toolTempChlID = _toolMatchup.GetMultiToolChlID(caliChl);
                }
            }

            //通道切换工装校准模式
            if (toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange)
            {
                // The partner of the pair is occupied and switched into calibration mode before
                // testing: channel 2 pairs with 1, and every other channel pairs with 2. Failures
                // are only logged.
                if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                {

                    if (caliChl.ChlID == 2)
                    {
                        //占用并进入
                        if (!_chlQccupy.Qccupy_caliMutualChl(caliChl, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 1));
                        }
                        if (!_caliFunction.ChlStartCali(caliChl.Box, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, 1));
                        }
                    }
                    else
                    {
                        //占用并进入
                        if (!_chlQccupy.Qccupy_caliMutualChl(caliChl, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 2));
                        }
                        if (!_caliFunction.ChlStartCali(caliChl.Box, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, 2));
                        }
                    }
                }
            }
            // Types run in the order CV, DV, then CC and DC for each selected current range, each
            // one only if selected or if PrecisDefault is set. With ToolErrPassAdjust on, a type
            // whose key is already in _dicOneCaliErr is skipped, and a tip is shown only when the
            // stored value is true. CaliAccuType returns true on every path, so these checks never
            // end the channel early.
            if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
            {
                //CV
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCV)
                {
                    string strAutoCaliType = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.eStepType.Volt_CC);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(strAutoCaliType))//如果前面的类型已经不符合校准，下面的也跳过
                    {
                        if (_dicOneCaliErr[strAutoCaliType])
                        {
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.chlCaliPreciseExceptFormat, strAutoCaliType));
                        }
                    }
                    else if (!CaliAccuType(caliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.Volt_CC)) return;
                }
                //DV
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDV)
                {
                    string strAutoCaliType = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.eStepType.VoltDischg);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(strAutoCaliType))//如果前面的类型已经不符合校准，下面的也跳过
                    {
                        if (_dicOneCaliErr[strAutoCaliType])
                        {
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.chlCaliPreciseExceptFormat, strAutoCaliType));
                        }
                    }
                    else if (!CaliAccuType(caliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.VoltDischg)) return;
                }
                //CC
                foreach (KeyValuePair<int, double> dic in caliChl.Box.CCRangeHigh)
                {
                    int index = dic.Key;
                    //只有在客户端选了量程才会测量，否则测试太慢
                    if (_configCali.listCaliAccuNeedCaliRange.Contains(index + 1))
                    {
                        //CC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCC)
                        {
                            string strAutoCaliType = BoxCalc.AutoCaliTypeToString(caliChl, index, (byte)CaliType.eStepType.CurrCharg);
                            if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(strAutoCaliType))//如果前面的类型已经不符合校准，下面的也跳过
                            {
                                if (_dicOneCaliErr[strAutoCaliType])
                                {
                                    _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.chlCaliPreciseExceptFormat, strAutoCaliType));
                                }
                            }
                            else if (!CaliAccuType(caliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrCharg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }

                        //DC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDC)
                        {
                            string strAutoCaliType = BoxCalc.AutoCaliTypeToString(caliChl, index, (byte)CaliType.eStepType.CurrDischg);
                            if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(strAutoCaliType))//如果前面的类型已经不符合校准，下面的也跳过
                            {
                                if (_dicOneCaliErr[strAutoCaliType])
                                {
                                    _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.chlCaliPreciseExceptFormat, strAutoCaliType));
                                }
                            }
                            else if (!CaliAccuType(caliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrDischg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }
                    }
                }
            }
            //副通道
            else if (caliChl.Box.boxType == CailEnum.BoxType.AIDV)
            {
                // Auxiliary channels test the aux voltage first, then the temperature points when
                // bAuxTemp is selected. The temperature points do their own occupy and release.
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bAuxDV)
                {
                    string strAutoCaliType = BoxCalc.AutoCaliTypeToString(caliChl, 0, (byte)CaliType.eStepType.ToolDVCali);
                    if (_configCali.ToolErrPassAdjust && _dicOneCaliErr.ContainsKey(strAutoCaliType))//如果前面的类型已经不符合校准，下面的也跳过
                    {
                        if (_dicOneCaliErr[strAutoCaliType])
                        {
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.chlCaliPreciseExceptFormat, strAutoCaliType));
                        }
                    }
                    else if (!CaliAccuType(caliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.ToolDVCali)) return;
                }
                if (_configCali.PrecTypeSel.bAuxTemp)
                {
                    CaliAccuTemp(caliChl, toolBox, multiBox);
                }
            }
            else
            {
                // Any other box type gets a warning and returns before the shutdown steps below.
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource2.ChlDoesNotSupportCaliEndCaliOfThisChannel
                    , caliChl.ToString(), BoxCalc.GetBoxTypeStr(caliChl.Box)));
                return;
            }

            //通道关闭
            if (!_chlQccupy.ChlShut(caliChl))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
            }

            //工装关闭
            if (!_configCali.NoToolAutoCaliMode)
            {
                // CE six devices get an extra second before the tool leaves calibration mode.
                if (_configCali.IsCESixDev)
                {
                    Thread.Sleep(1000);
                }
                if (!_toolOperation.ToolChlEndCali(toolBox))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox.ToString()));
                }
            }

            //工装关闭通道，
            if (!_chlQccupy.Release(caliChl))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }
            // Partner teardown mirrors the setup above: shut, leave calibration mode, release.
            // When the main channel is 1, an extra 1000 ms wait follows.
            if (toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange)
            {
                if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                {
                    if (caliChl.ChlID == 2)
                    {
                        if (!_chlQccupy.MutualChlShut(caliChl, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, 1));
                        }
                        if (!_caliFunction.ChlEndCali(caliChl.Box, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlEndCaliEndAdjus, 1));
                        }
                        if (!_chlQccupy.Release_caliMutualChl(caliChl, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 1));
                        }
                    }
                    else
                    {
                        if (!_chlQccupy.MutualChlShut(caliChl, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, 2));
                        }
                        if (!_caliFunction.ChlEndCali(caliChl.Box, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlEndCaliEndAdjus, 2));
                        }
                        if (!_chlQccupy.Release_caliMutualChl(caliChl, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 2));
                        }

                        if (caliChl.ChlID == 1)
                        {
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), 1000));
                            Thread.Sleep(1000);
                        }
                    }
                }
            }

            //通道切换工装等待时间
            int nWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), nWaitTime));
            Thread.Sleep(nWaitTime);
        }

        /// <summary>
        /// Tests every set point of one type and range on the generic path. When GetAdjustPrec
        /// yields no points, the type counts as done. A tool switch failure records that point as
        /// an error and moves on to the next point. The method returns true on every path.
        /// </summary>
        private bool CaliAccuType(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            List<double> show_list = new List<double>();//work
            //如果精度有设置就进行此步骤，否则默认
            if (!_caliPeriod.GetAdjustPrec(_configCali, caliChl.Box, nRangeIndex, byCaliType, out show_list, _nTaskID))
            {
                return true;//默认参数 
            }
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.StartCalibration, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
            //工装切档位的设置值要与当前最大一路相同 20200824
            if (_repeatAccu_ALDETOR && caliChl.ChlID == 1)
            {
                // With the ALDETOR repeat on channel 1, the box's top voltage is appended for CV.
                // The top current is appended for CC only on the last range index, for example
                // index 2 when CCRangeHigh has three entries. A value already in the list is not
                // added twice.
                if (byCaliType == (byte)CaliType.eStepType.Volt_CC || byCaliType == (byte)CaliType.eStepType.CurrCharg)
                {
                    double tempValue = 0;
                    if (byCaliType == (byte)CaliType.eStepType.Volt_CC)
                    {
                        tempValue = BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box);
                        if (!show_list.Contains(tempValue))
                        {
                            show_list.Add(tempValue);
                        }
                    }
                    else if (byCaliType == (byte)CaliType.eStepType.CurrCharg)
                    {
                        if (nRangeIndex == caliChl.Box.CCRangeHigh.Count - 1)
                        {
                            tempValue = BoxCalc.GetBoxMaxCurrRangeVal(caliChl.Box);
                            if (!show_list.Contains(tempValue))
                            {
                                show_list.Add(tempValue);
                            }
                        }
                    }
                }
            }
            // bCALOK is passed by ref to each SwitchTool call and is shared across all points of
            // this type.
            bool bCALOK = true;
            for (int i = 0; i < show_list.Count; i++)
            {
                string strError = "";
                double showStepVal = show_list[i];

                CaliGridDate caliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, i, byCaliType, showStepVal);

                //工装
                if (!_configCali.NoToolAutoCaliMode)
                {
                    if (!_toolOperation.SwitchTool(caliChl, toolBox, nRangeIndex, byCaliType, true, ref bCALOK, caliDate.SetValue))
                    {
                        // The failed point is still stored with bError set, so the retest rounds
                        // pick it up.
                        strError = Resource.FailedToSwitchTooling;
                        EndCaliDateResult(caliDate, strError);
                        continue;
                    }
                }

                CaliAccuTestOneMultMr(ref caliDate, out strError);
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    _logInfo.SendTip(Leaver.Warning, CaliCallMethod.CaliAccuPrint(caliChl, byCaliType, (byte)nRangeIndex, i) + " " + strError);
                }
                EndCaliDateResult(caliDate, strError);

                {
                    if (IsCaliLab)
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.FirstCaliAccu;
                        if (IsMoreSampling)
                        {
                            caliDate.IsMoreSampling = true;
                        }
                    }
                    else
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.SecondCaliAccu;
                    }
                }

                caliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                caliDate.Humidity = _configCali.laboratoryConfig.Humidity;
                if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                {
                    CaliRTData_Upload.AddUploadRTData(caliDate);
                }
            }

            return true;
        }


        /// <summary>
        /// Measures one set point on the generic path. It drives the channel and any partner,
        /// mutual or main channel the tool type needs, and sets tool voltages for voltage steps. It
        /// then configures the meter, waits for the output to settle, switches self-calibrating
        /// tools into AuxSensorCali mode, samples, and judges each sample. A setup failure returns
        /// at once, with strError and err_code set, before sampling.
        /// </summary>
        private void CaliAccuTestOneMultMr(ref CaliGridDate caliDate, out string strError)
        {
            strError = "";
            CaliChannel caliChl = caliDate.caliChl;
            CailBox toolBox = caliDate.toolBox;
            CailBox multiBox = caliDate.multiBox;
            int curr_rangeIndex = caliDate.nRangeIndex;
            byte curr_caliType = caliDate.byCaliType;
            double curr_setStepVal = caliDate.SetValue;//界面显示的值
            // Without a tool, curr_rangeCC stays -1, and Sample receives that value.
            int curr_rangeCC = -1;
            int curr_precTime = caliDate.precIndex;
            caliDate.StartTime = DateTime.Now;
            // Temperature path: the chamber is set in display units, the method waits
            // RetestWaitTimeInter, then samples into _caliDateTemp. Callers must have stored the
            // point there first, because the ref argument is not sampled here.
            if (curr_caliType == (byte)CaliType.eStepType.TemperatureCali)
            {
                _TemperatureCaliTool.SetTempValue(SystemUnit.ToDisplayValue(curr_setStepVal, UnitIndex.UI_C113));
                Thread.Sleep(_configCali.RetestWaitTimeInter);
                //sample 包含采集控温箱值显示,采集统一万用表温度
                _sample.DlgSampleMr_TempCali(ref _caliDateTemp, out strError);
                return;
            }

            // The DoSetChl calls below read cmdMode and ActualReleaseValue from the date after
            // this call.
            CaliWorkType.GetStepAndMeterMode(ref caliDate);
            // dAVGVolt keeps voltage steps just under the box's top range. With a top range of 5
            // and a set value of 5 it becomes 5 - 0.001f, about 4.999; below the top it equals the
            // set value. It stays 0 for other types.
            double dAVGVolt = 0;
            if (curr_caliType == (byte)CaliType.eStepType.ToolDVCali || curr_caliType == (byte)CaliType.eStepType.VoltDischg)
            {
                if (curr_setStepVal >= BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box))
                {
                    dAVGVolt = BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box) - 0.001f;
                }
                else
                {
                    dAVGVolt = curr_setStepVal;
                }
            }

            if (!_configCali.NoToolAutoCaliMode)
            {
                // A result of -1 from GetToolRange means the tool has no range for this current.
                // The point ends with that error before any output is set.
                curr_rangeCC = _toolOperation.GetToolRange(caliChl, toolBox, curr_rangeIndex, curr_caliType);
                if (curr_rangeCC == -1)
                {
                    strError = Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Leaver.Warning, strError);
                    return;
                }

                //通道的特殊
                if (toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange && caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                {
                    // On a FirstUncertRange CT4000, current steps need the partner channel to
                    // drive a voltage: channel 2 drives channel 1, and any other channel drives
                    // channel 2. The mode is CV for charge and DCDischg for discharge. For a
                    // largest CV range of 5 the partner is set to 2.5, then a 50 ms pause follows.
                    if (curr_caliType == (byte)CaliType.eStepType.CurrCharg)
                    {
                        double dvoltStep = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5; //为0.5V 采集电压时工装2路输出电压, 0.5 是设计需求
                        if (caliChl.ChlID == 2)
                        {
                            //主
                            _logInfo.SendTip(Leaver.Normal, string.Format(ResourceN.CaliAccuTipFormat1, caliChl, 1, CaliWorkType.WorkProcessType.CV));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.CV, caliChl.Box, 1, 0, dvoltStep))
                            {
                                //工作模式停止
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, 1, CaliWorkType.WorkProcessType.CV.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                        else
                        {
                            //副通道
                            _logInfo.SendTip(Leaver.Normal, string.Format(ResourceN.CaliAccuTipFormat1, caliChl, 2, CaliWorkType.WorkProcessType.CV));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.CV, caliChl.Box, 2, 0, dvoltStep))
                            {
                                //工作模式停止
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, 2, CaliWorkType.WorkProcessType.CV.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                    }
                    else if (curr_caliType == (byte)CaliType.eStepType.CurrDischg)
                    {
                        double dvoltStep = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;  //为0.5V 采集电压时工装2路输出电压，0.5 是设计需求
                        if (caliChl.ChlID == 2)
                        {
                            //主
                            _logInfo.SendTip(Leaver.Normal, string.Format(ResourceN.CaliAccuTipFormat2, caliChl, 1, CaliWorkType.WorkProcessType.DCDischg));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, caliChl.Box, 1, 0, dvoltStep))
                            {
                                //工作模式停止
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, 1, CaliWorkType.WorkProcessType.DCDischg.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                        else
                        {
                            //副通道
                            _logInfo.SendTip(Leaver.Normal, string.Format(ResourceN.CaliAccuTipFormat2, caliChl, 2, CaliWorkType.WorkProcessType.DCDischg));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, caliChl.Box, 2, 0, dvoltStep))
                            {
                                //工作模式停止
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, 2, CaliWorkType.WorkProcessType.DCDischg.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                    }
                }

                //互校通道
                if (toolBox.RangeType == CailEnum.eToolRangeType.SecondMutualCali && caliChl.Box.boxType == CailEnum.BoxType.CT4000 && _currListMutualCaliChl != null)
                {
                    // Mutual tool: the mutual channel with the same ChlID is driven at half of its
                    // own largest CV range, CV for charge and DCDischg for discharge. With no
                    // match, nothing is set.
                    List<CaliChannel> lcc = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                    if (lcc.Count > 0)
                    {
                        if (curr_caliType == (byte)CaliType.eStepType.CurrCharg)
                        {
                            double workSetVal = lcc[0].Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus, lcc[0].ToString(), CaliWorkType.WorkProcessType.CV.ToString()));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.CV, lcc[0].Box, lcc[0].ChlID, curr_rangeIndex, workSetVal))
                            {
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, lcc[0].ToString(), CaliWorkType.WorkProcessType.CV.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                        else if (curr_caliType == (byte)CaliType.eStepType.CurrDischg)
                        {
                            double workSetVal = lcc[0].Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus, lcc[0].ToString(), CaliWorkType.WorkProcessType.DCDischg.ToString()));
                            if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, lcc[0].Box, lcc[0].ChlID, curr_rangeIndex, workSetVal))
                            {
                                strError = string.Format(Resource2.ChlSetWork + " " + Resource.failed, lcc[0].ToString(), CaliWorkType.WorkProcessType.DCDischg.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                _logInfo.SendTip(Leaver.Warning, strError);
                                return;
                            }
                            Thread.Sleep(50);
                        }
                    }
                }
            }

            //辅助电压
            if (curr_caliType == (byte)CaliType.eStepType.ToolDVCali)
            {
                if (!_configCali.NoToolAutoCaliMode)
                {
                    // Tool mode sets the aux voltage on the tool itself, capped at dAVGVolt;
                    // multi-channel tools skip this step. Mc mode instead drives the main channel
                    // found by Oter.GetMainChl in DCDischg at the set value.
                    if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Tool)
                    {
                        //直接控制工装实现
                        double setAuxVolt = (curr_setStepVal > dAVGVolt) ? dAVGVolt : curr_setStepVal;
                        if (!toolBox.MutiChlTool)
                        {
                            if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, setAuxVolt, 0))
                            {
                                strError = Resource.FailedToSetOutputVoltageOfTooling;
                                caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                return;
                            }
                        }

                    }
                    else if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Mc)
                    {
                        //通过通道输出控制实现
                        CaliChannel mainChl = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                        if (mainChl == null)
                        {
                            return;
                        }

                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, mainChl.Box, mainChl.ChlID, curr_rangeIndex, curr_setStepVal))
                        {
                            strError = Resource.FailedSetTheToolVoltageValueCorrespondMainChlCharging;
                            caliDate.err_code = (short)ErrCode.WORK_PARAM_SET_DAC;
                            return;
                        }
                    }
                }
                else
                {
                    // 无工装时没有控制VDV方式，只有通过输出
                    if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Mc)
                    {
                        //通过通道输出控制实现
                        CaliChannel mainChl = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                        if (mainChl == null)
                        {
                            return;
                        }

                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, mainChl.Box, mainChl.ChlID, curr_rangeIndex, curr_setStepVal))
                        {
                            strError = Resource.FailedSetTheToolVoltageValueCorrespondMainChlCharging;
                            caliDate.err_code = (short)ErrCode.WORK_PARAM_SET_DAC;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Non-aux steps: the tool voltage is set first where needed, then the optional CE
                // six pre-steps run, then the real channel setting.
                if (!_configCali.NoToolAutoCaliMode)
                {
                    //输出VDV有点不同
                    if (curr_caliType == (byte)CaliType.eStepType.VoltDischg || curr_caliType == (byte)CaliType.eStepType.Volt_CC_positive)
                    {
                        // Voltage discharge and positive CV steps on a single-channel tool: a box
                        // without DV support gets the tool voltage with mode 0. A DV-capable box
                        // gets it with mode 1 only when the tool has ToolSupportSpecPower;
                        // otherwise the tool voltage is not set.
                        if (!toolBox.MutiChlTool)
                        {
                            if (!BoxCalc.DVSupport(caliChl.Box))
                            {
                                if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, curr_setStepVal, 0))
                                {
                                    strError = Resource.FailedToSetOutputVoltageOfTooling;
                                    caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                    return;
                                }
                            }
                            else if (toolBox.ToolSupportSpecPower)
                            {
                                if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, curr_setStepVal, 1))
                                {
                                    strError = Resource.FailedToSetOutputVoltageOfTooling;
                                    caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                    return;
                                }
                            }
                        }
                    }

                }

                if (_configCali.IsCESixDev)
                {
                    // CE six devices at full scale: when the displayed set value equals the
                    // range's current, the channel is first driven at 0.85 of ActualReleaseValue
                    // for one second before the real value is applied below. For example, a
                    // release value of 10 is preceded by 8.5.
                    if (curr_caliType == (byte)CaliType.eStepType.CurrCharg || curr_caliType == (byte)CaliType.eStepType.CurrDischg)
                    {
                        double curr = BoxCalc.GetBoxCurrRangeVal(caliChl.Box, curr_rangeIndex);
                        if (CaliType.byCaliTypeDisplayValue(curr_caliType, caliDate.SetValue) == curr)
                        {
                            //先设到0.85*满量程整，再输出以上电流，在下调以上电流
                            if (!_doSetChlWorkPro.DoSetChl(caliDate.cmdMode, caliChl.Box, caliChl.ChlID, curr_rangeIndex, caliDate.ActualReleaseValue * 0.85))
                            {
                                strError = string.Format(Resource1.FailedToSetChannelWorkingStatus, caliDate.cmdMode.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                return;
                            }
                            Thread.Sleep(1000);
                        }
                    }
                }

                if (_configCali.IsCESixDev)
                {
                    // On CE six devices, the first CV point is preceded by a fixed setting of
                    // 30000 held for 3 s. The settle wait after the real setting is also raised to
                    // 3000 ms for that point.
                    if (curr_precTime == 0)
                    {
                        if (curr_caliType == (byte)CaliType.eStepType.Volt_CC)
                        {
                            if (!_doSetChlWorkPro.DoSetChl(caliDate.cmdMode, caliChl.Box, caliChl.ChlID, curr_rangeIndex, 30000))
                            {
                                strError = string.Format(Resource1.FailedToSetChannelWorkingStatus, caliDate.cmdMode.ToString());
                                caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                                return;
                            }
                            Thread.Sleep(3000);
                        }

                    }
                }


                // The real setting uses the mode and value from GetStepAndMeterMode. A failure
                // marks CHLSETWORK_DAC.
                if (!_doSetChlWorkPro.DoSetChl(caliDate.cmdMode, caliChl.Box, caliChl.ChlID, curr_rangeIndex, caliDate.ActualReleaseValue))
                {
                    strError = string.Format(Resource1.FailedToSetChannelWorkingStatus, caliDate.cmdMode.ToString());
                    caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                    return;
                }
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus,
                    CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime), caliDate.cmdMode.ToString()));
            }

            // With a tool, the meter is configured with the tool's current range; without one, a
            // separate overload is used.
            if (!_configCali.NoToolAutoCaliMode)
            {
                _Multimeter.Config(caliChl, toolBox, multiBox, curr_rangeIndex, curr_caliType, curr_rangeCC);
            }
            else
            {
                _Multimeter.Config(caliChl, curr_rangeIndex, curr_caliType, false, 0);
            }
            int nWaitTime = ToolWaitTime.GetVoltOutputWait(_configCali);
            if (_configCali.IsCESixDev)
            {
                if (curr_precTime == 0)
                {
                    if (curr_caliType == (byte)CaliType.eStepType.Volt_CC)
                    {
                        nWaitTime = 3000;
                    }

                }
            }
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, (byte)curr_precTime), nWaitTime));
            Thread.Sleep(nWaitTime);
            _doCalculatePrec.UpdateInitSeg(caliChl, curr_caliType, curr_rangeIndex);
            // _caliDateTemp must point at this date before sampling starts, so the Sample
            // callbacks report and judge this point.
            _caliDateTemp = caliDate;

            // Self-calibrating and mutual tools are switched into AuxSensorCali mode for this
            // range after the output wait, followed by the tool wait. A failure ends the point
            // with Tool_CALI_FAIL.
            if (toolBox.RangeType == CailEnum.eToolRangeType.FirstSelfCaliTool || toolBox.RangeType == CailEnum.eToolRangeType.SecondMutualCali)
            {
                //工装要设置的是自校准模式
                if (!_caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, (byte)CailEnum.eSSPToolCaliModel.AuxSensorCali, (byte)curr_rangeIndex, 0, 0))
                {
                    strError = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                    _logInfo.SendTip(Leaver.Warning, strError);
                    caliDate.err_code = (short)ErrCode.Tool_CALI_FAIL;
                    return;
                }

                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                nWaitTime = ToolWaitTime.GetToolWaitTime(_configCali);
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, nWaitTime));
                Thread.Sleep(nWaitTime);
            }


            _Multimeter.StartMeasurement();
            // DlgSampleMr fills the paired show and meter lists. Each pair is judged against the
            // set value, and a failing sample leaves its text and code on the point.
            _sample.DlgSampleMr(ref caliDate, curr_rangeCC);
            for (int i = 0; i < caliDate.listshowValue.Count(); i++)
            {
                bool bDoPass = false;
                if (_IsToolErrPassCali && _currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                {
                    bDoPass = true;
                }
                _doCalculatePrec.CalculatePrec(curr_setStepVal, caliDate.listMeterValue[i], caliDate.listshowValue[i], ref _dicOneCaliErr, bDoPass);
                if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                {
                    //只取出现的第一个错误
                    strError = _doCalculatePrec.strError;
                    caliDate.err_code = _doCalculatePrec.Err_code;
                }
            }

            // ALDETOR repeat on channel 1: CV and CC points have a second pair of lists, which is
            // also judged, always with bDoPass false.
            if (_repeatAccu_ALDETOR && caliChl.ChlID == 1)
            {
                //第二次采样,CV或者CC时需要再次计算
                if (curr_caliType == (byte)CaliType.eStepType.Volt_CC)
                {
                    for (int i = 0; i < caliDate.listshowValue_ALDETOR_CV.Count(); i++)
                    {
                        bool bDoPass = false;
                        _doCalculatePrec.CalculatePrec(curr_setStepVal, caliDate.listMeterValue_ALDETOR_CV[i], caliDate.listshowValue_ALDETOR_CV[i], ref _dicOneCaliErr, bDoPass);
                        if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                        {
                            //只取出现的第一个错误
                            strError = _doCalculatePrec.strError;
                            caliDate.err_code = _doCalculatePrec.Err_code;
                        }
                    }
                    return;
                }
                if (curr_caliType == (byte)CaliType.eStepType.CurrCharg)
                {
                    for (int i = 0; i < caliDate.listshowValue_ALDETOR_CC.Count(); i++)
                    {
                        bool bDoPass = false;
                        _doCalculatePrec.CalculatePrec(curr_setStepVal, caliDate.listMeterValue_ALDETOR_CC[i], caliDate.listshowValue_ALDETOR_CC[i], ref _dicOneCaliErr, bDoPass);
                        if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                        {
                            //只取出现的第一个错误
                            strError = _doCalculatePrec.strError;
                            caliDate.err_code = _doCalculatePrec.Err_code;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// <para>校准多通道的精度</para>
        /// </summary>
        private void CaliAccuAllChl(List<CaliChannel> listCaliChl, CailBox toolBox, CailBox multiBox)
        {
            // Shared self-calibration run over all channels of one tool. First each channel is
            // occupied, taken out of calibration mode, has its tool channel ended and is shut;
            // failures are only logged. The list is then handed to the polling timer. Each type
            // runs across all channels at once via CaliAccuType_SelfCali, and the first channel's
            // box decides types and ranges. At the end the timer stops, and each channel is shut,
            // has its tool channel ended and is released.
            foreach (CaliChannel caliChl in listCaliChl)
            {
                // toolTempChlID on the shared tool box is switched to each channel's mapping
                // before any tool call for that channel.
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                }

                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString()));
                }

                //工装关闭
                if (!_toolOperation.ToolChlEndCali(toolBox))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox.ToString()));
                }

                //通道关闭
                if (!_chlQccupy.ChlShut(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }
            }

            // The list is published under the lock TimerUp holds while polling.
            lock (_lockMutualCaliChl)
            {
                _listCaliChl = listCaliChl;
            }

            InitTimer();

            // Type order and selection follow the single-channel path, except that GetNoCaliDV and
            // GetNoCaliDC can skip the discharge types for this tool. CaliAccuType_SelfCali
            // returns true on every path, so the returns below do not trigger.
            if (listCaliChl[0].Box.boxType == CailEnum.BoxType.CT4000)
            {

                //CV
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCV)
                {
                    if (!CaliAccuType_SelfCali(listCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.Volt_CC))
                    {
                        return;
                    }
                }

                //DV
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDV)
                {
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.DoNotDoDVDvCopeCV, listCaliChl[0].ToString()));
                    }
                    else if (!CaliAccuType_SelfCali(listCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.VoltDischg))
                    {
                        return;
                    }
                }


                //CC
                foreach (KeyValuePair<int, double> dic in listCaliChl[0].Box.CCRangeHigh)
                {
                    // Current ranges come from the first channel's box and apply to every channel
                    // in the list.
                    int index = dic.Key;
                    //只有在客户端选了量程才会测量，否则测试太慢
                    if (_configCali.listCaliAccuNeedCaliRange.Contains(index + 1))
                    {
                        //CC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCC)
                        {
                            if (!CaliAccuType_SelfCali(listCaliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrCharg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }

                        //DC
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDC)
                        {
                            if (Oter.GetNoCaliDC(_configCali, toolBox))
                            {
                                _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.DoNotDoDCDCIsCopemCC, listCaliChl[0].ToString()));
                            }
                            else if (!CaliAccuType_SelfCali(listCaliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrDischg))
                            {
                                return;//如果一个类型出错停止
                            }
                        }
                    }
                }
            }

            //副通道
            else if (listCaliChl[0].Box.boxType == CailEnum.BoxType.AIDV)
            {
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bAuxDV)
                {
                    if (!CaliAccuType_SelfCali(listCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.ToolDVCali))
                    {
                        return;
                    }
                }
            }
            // Reached after all types. The cleanup below ends each channel in turn.
            if (timer != null)
            {
                timer.Stop();
            }
            //结束
            foreach (CaliChannel caliChl in listCaliChl)
            {
                //通道关闭
                if (!_chlQccupy.ChlShut(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }

                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                //工装关闭
                if (!_configCali.NoToolAutoCaliMode)
                {
                    if (!_toolOperation.ToolChlEndCali(toolBox))
                    {
                        _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox.ToString()));
                    }
                }

                //工装关闭通道，
                if (!_chlQccupy.Release(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                }
            }

        }

        /// <summary>
        /// For each set point, the tool is switched once for all channels, every channel's output
        /// is set, and one shared settle wait follows. The channels are then measured one by one:
        /// map the tool channel, set AuxSensorCali mode, wait, configure tool range and meter,
        /// sample, judge, store, upload, and wait the channel switch time. Set values come from the
        /// first channel's box.
        /// </summary>
        public bool CaliAccuType_SelfCali(List<CaliChannel> listCaliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[0].ToString()];
            List<double> show_list = new List<double>();//work
                                                         //如果精度有设置就进行此步骤，否则默认
            if (!_caliPeriod.GetAdjustPrec(_configCali, listCaliChl[0].Box, nRangeIndex, byCaliType, out show_list, _nTaskID))
            {
                return true;//默认参数 
            }

            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.StartCalibration, CaliCallMethod.EquiCaliPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex)));

            bool bCALOK = true;
            for (int i = 0; i < show_list.Count; i++)
            {
                // Per-point dates are keyed by channel, so the same channel listed twice makes Add
                // throw.
                Dictionary<CaliChannel, CaliGridDate> dicCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                double dSetValue = show_list[i];

                //要统一切换工装范围
                _toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bCALOK, dSetValue);

                foreach (CaliChannel caliChl in listCaliChl)
                {
                    string strError = "";
                    CaliGridDate caliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, i, byCaliType, dSetValue);
                    CaliAccuTestOneMultMr_MultiChlSelfCali(ref caliDate, out strError);
                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        // An output error is kept on the date, and the channel is still sampled
                        // later. Judging overwrites strErr only when a sample fails.
                        caliDate.strErr = strError;
                        _logInfo.SendTip(Leaver.Warning, CaliCallMethod.CaliAccuPrint(caliChl, byCaliType, (byte)nRangeIndex, i) + " " + strError);
                    }
                    //加入字典只是下一步计算用
                    dicCaliDate.Add(caliChl, caliDate);
                }

                int nWaitTime = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.CaliAccuPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)i), nWaitTime));
                Thread.Sleep(nWaitTime);

                for (int c = 0; c < listCaliChl.Count; c++)
                {
                    toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[c].ToString()];
                    CaliGridDate caliDate = dicCaliDate[listCaliChl[c]];

                    if (IsCaliLab)
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.FirstCaliAccu;
                        if (IsMoreSampling)
                        {
                            caliDate.IsMoreSampling = true;
                        }
                    }
                    else
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.SecondCaliAccu;
                    }

                    caliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                    caliDate.Humidity = _configCali.laboratoryConfig.Humidity;

                    if (!_caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, (byte)CailEnum.eSSPToolCaliModel.AuxSensorCali, (byte)nRangeIndex, 0, 0))
                    {
                        string strError = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                        _logInfo.SendTip(Leaver.Warning, strError);
                        EndCaliDateResult(caliDate, strError);
                        if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        {
                            CaliRTData_Upload.AddUploadRTData(caliDate);
                        }
                        // Example with two channels: a mode failure on channel index 0 fails only
                        // that point, and control moves to index 1. A failure on index 1 returns,
                        // so the later set points of this type are not tested.
                        if (c == listCaliChl.Count - 1)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                        int nToolWaitTime = ToolWaitTime.GetToolWaitTime(_configCali);
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, nToolWaitTime));
                        Thread.Sleep(nToolWaitTime);

                        //设置完成工装档位和万用表档位
                        int curr_rangeCC = _toolOperation.GetToolRange(listCaliChl[c], toolBox, nRangeIndex, byCaliType);
                        _Multimeter.Config(listCaliChl[c], toolBox, multiBox, nRangeIndex, byCaliType, curr_rangeCC);

                        _doCalculatePrec.UpdateInitSeg(listCaliChl[c], byCaliType, nRangeIndex);
                        _caliDateTemp = caliDate;
                        _Multimeter.StartMeasurement();
                        _sample.DlgSampleMr(ref caliDate, curr_rangeCC);
                        for (int j = 0; j < caliDate.listshowValue.Count(); j++)
                        {
                            bool bDoPass = false;
                            if (_IsToolErrPassCali && _currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                            {
                                bDoPass = true;
                            }
                            _doCalculatePrec.CalculatePrec(caliDate.SetValue, caliDate.listMeterValue[j], caliDate.listshowValue[j], ref _dicOneCaliErr, bDoPass);
                            if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                            {
                                //只取出现的第一个错误
                                caliDate.strErr = _doCalculatePrec.strError;
                                caliDate.err_code = _doCalculatePrec.Err_code;
                            }
                        }
                        // The stored error is either the output error from the first phase or the
                        // text of the latest failing sample.
                        EndCaliDateResult(caliDate, caliDate.strErr);

                        if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        {
                            CaliRTData_Upload.AddUploadRTData(caliDate);
                        }

                        //通道间切换时间
                        int nChlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, listCaliChl[c].ToString(), nChlSwitchWaitTime));
                        Thread.Sleep(nChlSwitchWaitTime);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// 多通道校准时设置单个通道的输出
        /// </summary>
        private void CaliAccuTestOneMultMr_MultiChlSelfCali(ref CaliGridDate caliDate, out string strError)
        {
            // Only sets the outputs for one channel of a multi-channel point; the caller does the
            // meter setup, sampling and judging. It follows the generic single-point setup without
            // the tool range check, the partner or mutual channels, or the CE six pre-steps. A
            // DV-capable box always gets the tool voltage with mode 1.
            strError = "";
            CaliChannel caliChl = caliDate.caliChl;
            CailBox toolBox = caliDate.toolBox;
            int curr_rangeIndex = caliDate.nRangeIndex;
            byte curr_caliType = caliDate.byCaliType;
            double curr_setStepVal = caliDate.SetValue;//界面显示的值
            int curr_precTime = caliDate.precIndex;
            caliDate.StartTime = DateTime.Now;
            // Temperature points set the chamber and sample into _caliDateTemp here, as in the
            // single-channel path.
            if (curr_caliType == (byte)CaliType.eStepType.TemperatureCali)
            {
                _TemperatureCaliTool.SetTempValue(SystemUnit.ToDisplayValue(curr_setStepVal, UnitIndex.UI_C113));
                Thread.Sleep(_configCali.RetestWaitTimeInter);
                _sample.DlgSampleMr_TempCali(ref _caliDateTemp, out strError);
                return;
            }

            CaliWorkType.GetStepAndMeterMode(ref caliDate);
            double dAVGVolt = 0;
            if (curr_caliType == (byte)CaliType.eStepType.ToolDVCali || curr_caliType == (byte)CaliType.eStepType.VoltDischg)
            {
                if (curr_setStepVal >= BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box))
                {
                    dAVGVolt = BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box) - 0.001f;
                }
                else
                {
                    dAVGVolt = curr_setStepVal;
                }
            }

            //辅助电压
            if (curr_caliType == (byte)CaliType.eStepType.ToolDVCali)
            {
                if (!_configCali.NoToolAutoCaliMode)
                {
                    if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Tool)
                    {
                        //直接控制工装实现
                        double setAuxVolt = (curr_setStepVal > dAVGVolt) ? dAVGVolt : curr_setStepVal;
                        if (!toolBox.MutiChlTool)
                        {
                            if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, setAuxVolt, 0))
                            {
                                strError = Resource.FailedToSetOutputVoltageOfTooling;
                                caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                return;
                            }
                        }
                    }
                    else if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Mc)
                    {
                        //通过通道输出控制实现
                        CaliChannel mainChl = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                        if (mainChl == null)
                        {
                            return;
                        }

                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, mainChl.Box, mainChl.ChlID, curr_rangeIndex, curr_setStepVal))
                        {
                            strError = Resource.FailedSetTheToolVoltageValueCorrespondMainChlCharging;
                            caliDate.err_code = (short)ErrCode.WORK_PARAM_SET_DAC;
                            return;
                        }
                    }
                }
                else
                {
                    // 无工装时没有控制VDV方式，只有通过输出
                    if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Mc)
                    {
                        CaliChannel mainChl = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                        if (mainChl == null)
                        {
                            return;
                        }

                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, mainChl.Box, mainChl.ChlID, curr_rangeIndex, curr_setStepVal))
                        {
                            strError = Resource.FailedSetTheToolVoltageValueCorrespondMainChlCharging;
                            caliDate.err_code = (short)ErrCode.WORK_PARAM_SET_DAC;
                            return;
                        }
                    }
                }
            }
            else
            {
                if (!_configCali.NoToolAutoCaliMode)
                {
                    //输出VDV有点不同
                    if (curr_caliType == (byte)CaliType.eStepType.VoltDischg || curr_caliType == (byte)CaliType.eStepType.Volt_CC_positive)
                    {
                        if (!toolBox.MutiChlTool)
                        {
                            if (!BoxCalc.DVSupport(caliChl.Box))
                            {
                                if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, curr_setStepVal, 0))
                                {
                                    strError = Resource.FailedToSetOutputVoltageOfTooling;
                                    caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                    return;
                                }
                            }
                            else
                            {
                                if (!_caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, curr_setStepVal, 1))
                                {
                                    strError = Resource.FailedToSetOutputVoltageOfTooling;
                                    caliDate.err_code = (short)ErrCode.OUTPUT_VOLT_SET;
                                    return;
                                }
                            }
                        }
                    }
                }

                if (!_doSetChlWorkPro.DoSetChl(caliDate.cmdMode, caliChl.Box, caliChl.ChlID, curr_rangeIndex, caliDate.ActualReleaseValue))
                {
                    strError = string.Format(Resource1.FailedToSetChannelWorkingStatus, caliDate.cmdMode.ToString());
                    caliDate.err_code = (short)ErrCode.CHLSETWORK_DAC;
                    return;
                }
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus,
                    CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime), caliDate.cmdMode.ToString()));
            }
        }



        /// <summary>
        /// 互校方式校准多通道的精度
        /// </summary>
        private void CaliAccuAllChl_Mutual(List<CaliChannel> listCaliChl, List<CaliChannel> listMutualCaliChl,
            CailBox toolBox, CailBox multiBox)
        {
            // Mutual run. The main channels are occupied and taken out of calibration mode. The
            // mutual channels are occupied, put into calibration mode and shut. Types run through
            // CaliAccuType_MutualCali in the same order as the shared path. At the end the timer
            // stops, main channels are shut, tool-ended and released, and mutual channels are
            // shut, taken out of calibration mode and released. A false result from a type returns
            // before this cleanup.
            foreach (CaliChannel caliChl in listCaliChl)
            {
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                }

                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString()));
                }
            }

            // The mutual channels stay in calibration mode after being shut.
            // CaliAccuType_MutualCali drives them for current types.
            foreach (CaliChannel caliChl in listMutualCaliChl)
            {
                //通道进入校准模式
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                }
                if (!_caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                }
                //通道关闭
                if (!_chlQccupy.ChlShut(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }
            }

            // The timer polls _listCaliChl, which this path does not assign.
            InitTimer();

            if (listCaliChl[0].Box.boxType == CailEnum.BoxType.CT4000)
            {
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCV)
                {
                    if (!CaliAccuType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.Volt_CC))
                    {
                        return;
                    }
                }
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDV)
                {
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.DoNotDoDVDvCopeCV, listCaliChl[0].ToString()));
                    }
                    else if (!CaliAccuType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.VoltDischg))
                    {
                        return;
                    }
                }

                foreach (KeyValuePair<int, double> dic in listCaliChl[0].Box.CCRangeHigh)
                {
                    int index = dic.Key;
                    //只有在客户端选了量程才会测量，否则测试太慢
                    if (_configCali.listCaliAccuNeedCaliRange.Contains(index + 1))
                    {
                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bCC)
                        {
                            if (!CaliAccuType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrCharg))
                            {
                                return;
                            }
                        }

                        if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bDC)
                        {
                            if (Oter.GetNoCaliDC(_configCali, toolBox))
                            {
                                _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.DoNotDoDCDCIsCopemCC, listCaliChl[0].ToString()));
                            }
                            else if (!CaliAccuType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, index, (byte)CaliType.eStepType.CurrDischg))
                            {
                                return;
                            }
                        }
                    }
                }
            }
            else if (listCaliChl[0].Box.boxType == CailEnum.BoxType.AIDV)
            {
                if (_configCali.PrecisDefault || _configCali.PrecTypeSel.bAuxDV)
                {
                    if (!CaliAccuType_MutualCali(listCaliChl, listMutualCaliChl, toolBox, multiBox, 0, (byte)CaliType.eStepType.ToolDVCali))
                    {
                        return;
                    }
                }
            }
            if (timer != null)
            {
                timer.Stop();
            }
            //结束
            foreach (CaliChannel caliChl in listCaliChl)
            {
                //通道关闭
                if (!_chlQccupy.ChlShut(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }

                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                //工装关闭
                if (!_configCali.NoToolAutoCaliMode)
                {
                    if (!_toolOperation.ToolChlEndCali(toolBox))
                    {
                        _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox.ToString()));
                    }
                }


                //工装关闭通道，
                if (!_chlQccupy.Release(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                }
            }
            foreach (CaliChannel mcaliChl in listMutualCaliChl)
            {
                //通道关闭
                if (!_chlQccupy.ChlShut(mcaliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, mcaliChl.ToString()));
                }
                //关闭通道自校准
                if (!_caliFunction.ChlEndCali(mcaliChl.Box, mcaliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, mcaliChl.ToString()));
                }

                //工装关闭通道，
                if (!_chlQccupy.Release(mcaliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, mcaliChl.ToString()));
                }
            }
        }



        /// <summary>
        /// Works like CaliAccuType_SelfCali. Before the points, for current types, it drives every
        /// mutual channel at half of its largest CV range: CV for charge and DCDischg for
        /// discharge, with a 50 ms pause after each. For a largest range of 5, each mutual channel
        /// is set to 2.5. A failure there returns false, which makes CaliAccuAllChl_Mutual stop
        /// before its cleanup.
        /// </summary>
        public bool CaliAccuType_MutualCali(List<CaliChannel> listCaliChl, List<CaliChannel> listMutualCaliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType)
        {
            toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[0].ToString()];
            List<double> show_list = new List<double>();//work
            if (!_caliPeriod.GetAdjustPrec(_configCali, listCaliChl[0].Box, nRangeIndex, byCaliType, out show_list, _nTaskID))
            {
                return true;//默认参数
            }
            _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.StartCalibration, CaliCallMethod.EquiCaliPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex)));
            // This drive setup runs once per type, before the set-point loop, and stays in place
            // for every point.
            foreach (CaliChannel caliChl in listMutualCaliChl)
            {
                if (byCaliType == (byte)CaliType.eStepType.CurrCharg)
                {
                    double workSetVal = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus, caliChl.ToString(), CaliWorkType.WorkProcessType.CV.ToString()));
                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.CV, caliChl.Box, caliChl.ChlID, nRangeIndex, workSetVal))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ChlID, CaliWorkType.WorkProcessType.CV.ToString()));
                            return false;
                        }
                        Thread.Sleep(50);
                    }
                }
                else if (byCaliType == (byte)CaliType.eStepType.CurrDischg)
                {
                    double workSetVal = caliChl.Box.CVRangeHigh.Max(f => f.Value) * 0.5;
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.SetChannelWorkingStatus, caliChl.ToString(), CaliWorkType.WorkProcessType.DCDischg.ToString()));
                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.DCDischg, caliChl.Box, caliChl.ChlID, nRangeIndex, workSetVal))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl.ChlID, CaliWorkType.WorkProcessType.DCDischg.ToString()));
                            return false;
                        }
                        Thread.Sleep(50);
                    }
                }
            }

            // The per-point loop below matches CaliAccuType_SelfCali, including the return when
            // setting the mode fails on the last channel.
            bool bCALOK = true;
            for (int i = 0; i < show_list.Count; i++)
            {
                Dictionary<CaliChannel, CaliGridDate> dicCaliDate = new Dictionary<CaliChannel, CaliGridDate>();
                double dSetValue = show_list[i];

                //要统一切换工装范围
                _toolOperation.SwitchTool_MultiChlCali(listCaliChl[0], toolBox, nRangeIndex, byCaliType, ref bCALOK, dSetValue);

                foreach (CaliChannel caliChl in listCaliChl)
                {
                    string strError = "";
                    CaliGridDate caliDate = CaliCallMethod.GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, i, byCaliType, dSetValue);
                    CaliAccuTestOneMultMr_MultiChlSelfCali(ref caliDate, out strError);
                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        caliDate.strErr = strError;
                        _logInfo.SendTip(Leaver.Warning, CaliCallMethod.CaliAccuPrint(caliChl, byCaliType, (byte)nRangeIndex, i) + " " + strError);
                    }
                    //加入字典只是下一步计算用
                    dicCaliDate.Add(caliChl, caliDate);
                }

                int nWaitTime = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.VoltageStabilizationTimeMs, CaliCallMethod.CaliAccuPrint(listCaliChl[0], byCaliType, (byte)nRangeIndex, (byte)i), nWaitTime));
                Thread.Sleep(nWaitTime);

                for (int c = 0; c < listCaliChl.Count; c++)
                {
                    toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[listCaliChl[c].ToString()];
                    CaliGridDate caliDate = dicCaliDate[listCaliChl[c]];

                    if (IsCaliLab)
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.FirstCaliAccu;
                        if (IsMoreSampling)
                        {
                            caliDate.IsMoreSampling = true;
                        }
                    }
                    else
                    {
                        caliDate.cali_action = (byte)CaliAction.EnumCaliAccu.SecondCaliAccu;
                    }

                    caliDate.Temperature = _configCali.laboratoryConfig.Temperature;
                    caliDate.Humidity = _configCali.laboratoryConfig.Humidity;

                    if (!_caliFunction.SetToolCaliModel(toolBox, toolBox.toolTempChlID, (byte)CailEnum.eSSPToolCaliModel.AuxSensorCali, (byte)nRangeIndex, 0, 0))
                    {
                        string strError = string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, "SwitchChl");
                        _logInfo.SendTip(Leaver.Warning, strError);
                        EndCaliDateResult(caliDate, strError);
                        if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        {
                            CaliRTData_Upload.AddUploadRTData(caliDate);
                        }
                        if (c == listCaliChl.Count - 1)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, "SwitchChl"));
                        int nToolWaitTime = ToolWaitTime.GetToolWaitTime(_configCali);
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, nToolWaitTime));
                        Thread.Sleep(nToolWaitTime);

                        //设置完成工装档位和万用表档位
                        int curr_rangeCC = _toolOperation.GetToolRange(listCaliChl[c], toolBox, nRangeIndex, byCaliType);
                        _Multimeter.Config(listCaliChl[c], toolBox, multiBox, nRangeIndex, byCaliType, curr_rangeCC);

                        _doCalculatePrec.UpdateInitSeg(listCaliChl[c], byCaliType, nRangeIndex);
                        _caliDateTemp = caliDate;
                        _Multimeter.StartMeasurement();
                        _sample.DlgSampleMr(ref caliDate, curr_rangeCC);
                        for (int j = 0; j < caliDate.listshowValue.Count(); j++)
                        {
                            bool bDoPass = false;
                            if (_IsToolErrPassCali && _currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
                            {
                                bDoPass = true;
                            }
                            _doCalculatePrec.CalculatePrec(caliDate.SetValue, caliDate.listMeterValue[j], caliDate.listshowValue[j], ref _dicOneCaliErr, bDoPass);
                            if (!string.IsNullOrWhiteSpace(_doCalculatePrec.strError))
                            {
                                //只取出现的第一个错误
                                caliDate.strErr = _doCalculatePrec.strError;
                                caliDate.err_code = _doCalculatePrec.Err_code;
                            }
                        }
                        EndCaliDateResult(caliDate, caliDate.strErr);

                        if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        {
                            CaliRTData_Upload.AddUploadRTData(caliDate);
                        }

                        //通道间切换时间
                        int nChlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                        _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, listCaliChl[c].ToString(), nChlSwitchWaitTime));
                        Thread.Sleep(nChlSwitchWaitTime);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Re-runs a list of failed points. For each point it reconnects the meter and chamber and
        /// re-measures on the IGBT or generic path, depending on the tool box. The point is then
        /// stored again with environment, action tag and the channel's retest count, and uploaded.
        /// A connection failure returns at once, which skips the chamber close and meter stop.
        /// Exceptions are only logged.
        /// </summary>
        public void StartCaliAccuErrSegm(List<CaliGridDate> listCaliDateError)
        {
            try
            {
                // The configured language is applied before any resource strings are built.
                Common.BTS.RefreshLanguage(_configCali.Language);
                if (listCaliDateError.Count < 1)
                {
                    return;
                }
                CailBox multiBox = null;
                // Each channel's count in dicRepeatChl rises by one per call, not per point: three
                // failing points on channel A and one on channel B add one to each. A channel not
                // seen before starts at 1. The byte counter wraps past 255 in the default
                // unchecked context.
                var groupedBy = listCaliDateError.GroupBy(f => f.caliChl.ToString());
                foreach (var group in groupedBy)
                {
                    List<CaliGridDate> lscgd = group.ToList();
                    if (lscgd.Count >= 1)
                    {
                        if (!dicRepeatChl.ContainsKey(lscgd[0].caliChl.ToString()))
                        {
                            dicRepeatChl.Add(lscgd[0].caliChl.ToString(), 1);
                        }
                        else
                        {
                            dicRepeatChl[lscgd[0].caliChl.ToString()]++;
                        }
                    }
                }

                foreach (CaliGridDate cgd in listCaliDateError)
                {
                    CaliChannel caliChl = cgd.caliChl;
                    CailBox toolBox = cgd.toolBox;
                    multiBox = cgd.multiBox;
                    // The point's channel and tool become the current ones, so Stop can end them
                    // during a retest.
                    _currCaliChl = caliChl;
                    _currToolBox = toolBox;
                    _caliDateTemp = cgd;

                    if (!_Multimeter.Connect(multiBox))
                    {
                        return;
                    }
                    // The chamber is connected only when bAuxTemp is selected and Tempbox exists.
                    // A failure returns from the whole retest.
                    if (_configCali.PrecTypeSel.bAuxTemp && Tempbox != null && !_TemperatureCaliTool.Connect(Tempbox.conTempIP))
                    {
                        return;
                    }

                    if (cgd.toolBox.ModbusMaster != null)
                    {
                        CaliAccuErrSegmOne_IGBT(cgd, caliChl, toolBox, multiBox);
                    }
                    else
                    {
                        CaliAccuErrSegmOne(cgd, caliChl, toolBox, multiBox);
                    }
                    // Environment, action tag and count are set after the re-measurement and
                    // EndCaliDateResult, on the object already in the result list.
                    cgd.Temperature = _configCali.laboratoryConfig.Temperature;
                    cgd.Humidity = _configCali.laboratoryConfig.Humidity;
                    //通道切换时间
                    int nChlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                    _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), nChlSwitchWaitTime));
                    Thread.Sleep(nChlSwitchWaitTime);

                    if (IsCaliLab)
                    {
                        cgd.cali_action = (byte)CaliAction.EnumCaliAccu.FirstCaliAccu;
                        if (IsMoreSampling)
                        {
                            cgd.IsMoreSampling = true;
                        }
                    }
                    else
                    {
                        cgd.cali_action = (byte)CaliAction.EnumCaliAccu.SecondCaliAccu;
                    }
                    // The key exists because the grouping step added every channel of this list.
                    cgd.cali_count = dicRepeatChl[caliChl.ToString()];
                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                    {
                        CaliRTData_Upload.AddUploadRTData(cgd);
                    }
                }

                if (_configCali.PrecTypeSel.bAuxTemp)
                {
                    _TemperatureCaliTool.Close();
                }

                _Multimeter.Stop();
                _logInfo.SendTip(Leaver.Normal, string.Format(Resource.rightMenuFunction + ":" + Resource.calied));
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// 一段误差
        /// </summary>
        /// <param name="cgd"></param>
        /// <param name="caliChl"></param>
        /// <param name="toolBox"></param>
        /// <param name="multiBox"></param>
        private bool CaliAccuErrSegmOne(CaliGridDate cgd, CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            // Re-measures one failed point on the generic path. Temperature points are only
            // occupied and taken out of calibration mode. Other points also get the tool channel
            // mapping, a tool switch for the point's type, range and value, and partner or mutual
            // channel setup as in CaliAccuOneChl. A tool switch failure returns false before
            // measuring or teardown.
            int curr_rangeIndex = cgd.nRangeIndex;
            int curr_precTime = cgd.precIndex;
            byte curr_caliType = cgd.byCaliType;
            if (curr_caliType == (byte)CaliType.eStepType.TemperatureCali)
            {
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }

                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }

            }
            else
            {
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }

                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }

                //工装
                if (!_configCali.NoToolAutoCaliMode)
                {
                    toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                    if (_configCali.MultiToolMode)
                    {
                        toolBox.toolTempChlID = _toolMatchup.GetMultiToolChlID(caliChl);
                    }

                    //通道切换工装校准模式
                    bool bCALOK = true;
                    if (!_toolOperation.SwitchTool(caliChl, toolBox, curr_rangeIndex, curr_caliType, true, ref bCALOK, cgd.SetValue))
                    {
                        _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailedToSwitchToolingEndTheCalibrationOfThisSegment,
                            CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                        return false;
                    }
                }
                if (toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange)
                {
                    if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                    {
                        if (caliChl.ChlID == 2)
                        {
                            //占用并进入
                            if (!_chlQccupy.Qccupy_caliMutualChl(caliChl, 1))
                            {
                                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 1));
                            }
                            if (!_caliFunction.ChlStartCali(caliChl.Box, 1))
                            {
                                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, 1));
                            }
                        }
                        else
                        {
                            //占用并进入
                            if (!_chlQccupy.Qccupy_caliMutualChl(caliChl, 2))
                            {
                                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, 2));
                            }
                            if (!_caliFunction.ChlStartCali(caliChl.Box, 2))
                            {
                                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, 2));
                            }
                        }
                    }
                }
                // The mutual channel with the same ChlID is occupied and put into calibration mode
                // for this point, and ended again below.
                if (toolBox.RangeType == CailEnum.eToolRangeType.SecondMutualCali && caliChl.Box.boxType == CailEnum.BoxType.CT4000 && _currListMutualCaliChl != null)
                {
                    List<CaliChannel> lcc = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                    if (lcc.Count > 0)
                    {
                        //占用并进入
                        if (!_chlQccupy.Qccupy(lcc[0]))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedOccupyEndAdjustment, lcc[0].ToString()));
                        }
                        if (!_caliFunction.ChlStartCali(lcc[0].Box, lcc[0].ChlID))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlFailedEnterEndAdjustment, lcc[0].ToString()));
                        }
                    }
                }
            }

            string strError = "";
            // For temperature points, sampling writes to _caliDateTemp, which StartCaliAccuErrSegm
            // set to this same row object.
            CaliAccuTestOneMultMr(ref cgd, out strError);
            if (!string.IsNullOrWhiteSpace(strError))
            {
                _logInfo.SendTip(Leaver.Warning, strError);
            }

            EndCaliDateResult(cgd, strError);

            // Temperature points never entered tool mode, so the tool end is skipped for them.
            if (!_configCali.NoToolAutoCaliMode && curr_caliType != (byte)CaliType.eStepType.TemperatureCali)
            {
                //工装结束
                if (_configCali.IsCESixDev)
                {
                    Thread.Sleep(1000);
                }
                if (!_toolOperation.ToolChlEndCali(toolBox))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ToolExitAdjusFailEndAdjust, toolBox.ToString()));
                }
            }

            //通道关闭
            if (!_chlQccupy.ChlShut(caliChl))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
            }
            //工装关闭通道，
            if (!_chlQccupy.Release(caliChl))
            {
                _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }
            if (toolBox.RangeType == CailEnum.eToolRangeType.FirstUncertRange)
            {
                if (caliChl.Box.boxType == CailEnum.BoxType.CT4000)
                {
                    if (caliChl.ChlID == 2)
                    {
                        if (!_chlQccupy.MutualChlShut(caliChl, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, 1));
                        }
                        if (!_caliFunction.ChlEndCali(caliChl.Box, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlEndCaliEndAdjus, 1));
                        }
                        if (!_chlQccupy.Release_caliMutualChl(caliChl, 1))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 1));
                        }
                    }
                    else
                    {
                        if (!_chlQccupy.MutualChlShut(caliChl, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, 2));
                        }
                        if (!_caliFunction.ChlEndCali(caliChl.Box, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlEndCaliEndAdjus, 2));
                        }
                        if (!_chlQccupy.Release_caliMutualChl(caliChl, 2))
                        {
                            _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, 2));
                        }

                        if (caliChl.ChlID == 1)
                        {
                            _logInfo.SendTip(Leaver.Normal, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), 1000));
                            Thread.Sleep(1000);
                        }
                    }
                }
            }

            if (toolBox.RangeType == CailEnum.eToolRangeType.SecondMutualCali && caliChl.Box.boxType == CailEnum.BoxType.CT4000 && _currListMutualCaliChl != null)
            {
                //关闭对应的互校通道
                List<CaliChannel> lcc = _currListMutualCaliChl.Where(f => f.ChlID == caliChl.ChlID).ToList();
                if (lcc.Count > 0)
                {
                    //通道关闭
                    _chlQccupy.ChlShut(lcc[0]);
                    if (!_caliFunction.ChlEndCali(lcc[0].Box, lcc[0].ChlID))
                    {
                        _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlEndCaliEndAdjus, lcc[0].ToString()));
                    }
                    _chlQccupy.Release(lcc[0]);
                }
            }
            return true;
        }
        /// <summary>
        /// Modbus tool version of the single-point retest. It occupies the channel, leaves
        /// calibration mode, switches the tool for the type, re-measures with
        /// CaliAccuTestOneMultMr_IGBT, stores the result, then shuts and releases the channel. A
        /// switch failure or an exception returns false. The finally block always closes the tool
        /// channel.
        /// </summary>
        private bool CaliAccuErrSegmOne_IGBT(CaliGridDate cgd, CaliChannel caliChl, CailBox toolBox, CailBox multiBox)
        {
            try
            {
                int curr_rangeIndex = cgd.nRangeIndex;
                int curr_precTime = cgd.precIndex;
                byte curr_caliType = cgd.byCaliType;
                toolBox.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];
                //占用通道
                if (!_chlQccupy.Qccupy(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }

                //通道退出校准模式
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                }
                //通道切换工装校准模式
                bool bCALOK = true;
                // bCALOK starts true for every retest, so the tool is switched for every retested
                // point.
                if (!_toolOperation.SwitchTool_IGBT(toolBox.ModbusMaster, curr_caliType, caliChl, ref bCALOK))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.FailedToSwitchToolingEndTheCalibrationOfThisSegment,
                        CaliCallMethod.CaliAccuPrint(caliChl, curr_caliType, (byte)curr_rangeIndex, curr_precTime)));
                    return false;
                }



                string strError = "";
                CaliAccuTestOneMultMr_IGBT(ref cgd, out strError);
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    _logInfo.SendTip(Leaver.Warning, strError);
                }

                EndCaliDateResult(cgd, strError);

                //通道关闭
                if (!_chlQccupy.ChlShut(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
                }

                //工装关闭通道，
                if (!_chlQccupy.Release(caliChl))
                {
                    _logInfo.SendTip(Leaver.Warning, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                }
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.Warning, ex.Message);
                return false;
            }
            finally
            {
                _toolOperation.ToolChlClose_IGBT(caliChl, toolBox);
            }
            return true;
        }

        /// <summary>
        /// Makes StartPrecisCali connect the chamber at Tempbox before testing.
        /// </summary>
        public bool IsTempcali { get; set; }

        /// <summary>
        /// Lab mode: points are tagged FirstCaliAccu together with the multi-sampling flag, result
        /// lists are cleared at start in tool mode, and the ALDETOR repeat applies to the Retest
        /// pass. Outside lab mode, points are tagged SecondCaliAccu.
        /// </summary>
        public bool IsCaliLab { get; set; }

        public bool IsMoreSampling { get; set; }

        /// <summary>
        /// Defaults for Sample's extra sampling. StartPrecisCali copies them into Sample at every
        /// start.
        /// </summary>
        public int nMoreSamplCount { get; set; } = 1;
        public int nMoreSamplInterval { get; set; } = 150;

        /// <summary>
        /// Receives the multi-line progress text built by the two sample handlers below.
        /// </summary>
        public event Action<string> actAutoCaliSamp;

        /// <summary>
        /// Builds a status block from _caliDateTemp (type, set value, channel and point number) and
        /// the sampled and meter values, each formatted in the type's display unit. Nothing is sent
        /// before the first point is set. The configured language is applied to the calling thread
        /// first, so the resource strings match.
        /// </summary>
        private void _sample_actSampleEvent(double dshow, double dMeter)
        {
            if (_caliDateTemp == null)
            {
                return;
            }
            CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            string strMsg = "----------------" + Resource.status + "----------------\r\n";
            strMsg += string.Format(Resource.CaliType + "：{0} ---- {1}\r\n", CaliType.Text(CaliType.GetType(_caliDateTemp.byCaliType)), CaliType.byCaliTypeDisplayValue_Unit(_caliDateTemp.byCaliType, _caliDateTemp.SetValue));
            // precIndex counts from 0, so the first point shows as 1.
            strMsg += string.Format(Resource2.CalibrationChannelNumberChannelPoint + "\r\n", _caliDateTemp.caliChl.ChlID, _caliDateTemp.precIndex + 1);
            strMsg += "----------------" + Resource.Sampling + "----------------\r\n";
            strMsg += string.Format(Resource2.SamplingValueMultimeterValue, CaliType.byCaliTypeDisplayValue_Unit(_caliDateTemp.byCaliType, dshow),
                CaliType.byCaliTypeDisplayValue_Unit(_caliDateTemp.byCaliType, dMeter));
            actAutoCaliSamp?.Invoke(strMsg);
        }

        /// <summary>
        /// Temperature version: the set and sampled values are converted from base units for
        /// display and shown with two decimals and ℃, for example 25 as 25.00℃.
        /// </summary>
        private void _sample_actSampleEventForTemp(double tempValue)
        {
            if (_caliDateTemp == null)
            {
                return;
            }
            CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            string strMsg = "----------------" + Resource.status + "----------------\r\n";
            double dTemp = SystemUnit.ToDisplayValue(_caliDateTemp.SetValue, UnitIndex.UI_C113);
            strMsg += string.Format(Resource.CaliType + "：{0} ---- {1}\r\n", CaliType.Text(CaliType.eStepType.TemperatureCali), Math.Round(dTemp, 2).ToString("f2") + "℃");
            strMsg += string.Format(Resource2.CalibrationChannelNumberChannelPoint + "\r\n", _caliDateTemp.caliChl.ChlID, _caliDateTemp.precIndex + 1);
            strMsg += "----------------" + Resource.Sampling + "----------------\r\n";
            dTemp = SystemUnit.ToDisplayValue(tempValue, UnitIndex.UI_C113);
            strMsg += string.Format("采样值:{0}", Math.Round(dTemp, 2).ToString("f2") + "℃");
            actAutoCaliSamp?.Invoke(strMsg);
        }
        /// <summary>
        /// Lets Sample check one sample pair against the current set value; true means the
        /// calculator reported no error. It always judges strictly and also updates _dicOneCaliErr.
        /// It returns false when no point is set.
        /// </summary>
        private bool _sample_fucIsOK_show_Meter(double dshow, double dMeter)
        {
            if (_caliDateTemp == null)
            {
                return false;
            }
            _doCalculatePrec.CalculatePrec(_caliDateTemp.SetValue, dMeter, dshow, ref _dicOneCaliErr, false);
            return string.IsNullOrWhiteSpace(_doCalculatePrec.strError) ? true : false;
        }

        /// <summary>
        /// Compares the chamber reading with its set value: the absolute difference is converted to
        /// display units and must not exceed TemperaturePrecisRange. With a range of 0.5, a
        /// difference that converts to 0.3 passes and one that converts to 0.6 fails. It returns
        /// false when no point is set.
        /// </summary>
        private bool _sample_fucIsOK_show_Meter_Temp(double setValue, double showValue)
        {
            if (_caliDateTemp == null)
            {
                return false;
            }
            //设置值差别更精确，设置值的差别不大于设定的温度精度范围
            if (SystemUnit.ToDisplayValue(Math.Abs(showValue - setValue), UnitIndex.UI_C113) > _configCali.TemperaturePrecisRange)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stamps the end time, sets bError when the error text is not blank, and stores the date
        /// in the current result list. bError is the flag the retest rounds select on.
        /// </summary>
        private void EndCaliDateResult(CaliGridDate caliDate, string strError)
        {
            caliDate.EndTime = DateTime.Now;
            caliDate.bError = string.IsNullOrWhiteSpace(strError) ? false : true;
            caliDate.strErr = strError;
            UpdatelistCaliGridDate(caliDate);
        }

        /// <summary>
        /// Replaces the row whose AutoPrecToString matches this date, or appends it. The first-test
        /// list is used for FirstCaliAccu and the retest list for every other type. UpdateLocation
        /// is then set to that row index, and UpdateEvent is started through BeginInvoke without
        /// waiting. For example, a retest of an existing point overwrites its row in place, so the
        /// list length does not change.
        /// </summary>
        private void UpdatelistCaliGridDate(CaliGridDate cgd)
        {
            int index = -1;
            if (_currAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu)
            {
                for (int i = 0; i < _listCaliGridDate.Count; i++)
                {
                    if (_listCaliGridDate[i].AutoPrecToString() == cgd.AutoPrecToString())
                    {
                        index = i;
                        break;
                    }
                }
                if (index < 0)
                {
                    _listCaliGridDate.Add(cgd);
                }
                else
                {
                    _listCaliGridDate[index] = cgd;
                }

                _updateLocation = _listCaliGridDate.FindIndex(f => f.AutoPrecToString() == cgd.AutoPrecToString());
            }
            else
            {
                for (int i = 0; i < _listSecondCaliGridDate.Count; i++)
                {
                    if (_listSecondCaliGridDate[i].AutoPrecToString() == cgd.AutoPrecToString())
                    {
                        index = i;
                        break;
                    }
                }
                if (index < 0)
                {
                    _listSecondCaliGridDate.Add(cgd);
                }
                else
                {
                    _listSecondCaliGridDate[index] = cgd;
                }

                _updateLocation = _listSecondCaliGridDate.FindIndex(f => f.AutoPrecToString() == cgd.AutoPrecToString());
            }
            UpdateEvent?.BeginInvoke(null, null);
        }

        /// <summary>
        /// Raised with the failing rows of each retest round when OnlyCaliAccuErr is false.
        /// StartPrecisCali moves on to the next round once Invoke returns.
        /// </summary>
        public event Action<List<CaliGridDate>> actStartCaliAccuErrSegmEvent;

        /// <summary>
        /// Per-type error flags, filled through CalculatePrec and read by CaliAccuOneChl with keys
        /// from BoxCalc.AutoCaliTypeToString to skip types under ToolErrPassAdjust.
        /// </summary>
        public Dictionary<string, bool> DicOneCaliErr { get { return _dicOneCaliErr; } set { _dicOneCaliErr = value; } }
        /// <summary>
        /// Test count per channel string: 1 after the normal pass, plus one per retest call. It is
        /// copied into cali_count of retested points.
        /// </summary>
        private Dictionary<string, byte> dicRepeatChl = new Dictionary<string, byte>();
        /// <summary>
        /// When true, the retest rounds call StartCaliAccuErrSegm directly; otherwise they raise
        /// actStartCaliAccuErrSegmEvent.
        /// </summary>
        public bool OnlyCaliAccuErr { get; set; }
        private Dictionary<string, bool> _dicOneCaliErr = new Dictionary<string, bool>();
        /// <summary>
        /// Channels polled by TimerUp, assigned by CaliAccuAllChl under _lockMutualCaliChl.
        /// </summary>
        private List<CaliChannel> _listCaliChl = new List<CaliChannel>();
        private object _lockMutualCaliChl = new object();

        public string CaliAccuExportPath
        {
            get
            {
                return _caliAccuExportPath;
            }

            set
            {
                _caliAccuExportPath = value;
            }
        }

        /// <summary>
        /// Settable, but StartPrecisCali overwrites it at the start and the end of each run.
        /// </summary>
        public double totalTime_s
        {
            get
            {
                return _totalTime_s;
            }

            set
            {
                _totalTime_s = value;
            }
        }

        public DateTime startCaliAccuTime
        {
            get
            {
                return _startCaliAccuTime;
            }
        }

        public DateTime endCaliAccuTime
        {
            get
            {
                return _endCaliAccuTime;
            }
        }

    }
}
