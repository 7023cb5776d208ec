/*
 * Runs a wire-sequence check on paired channels: each selected main channel is driven through its
 * tooling and sampled, and the readings are judged against configured limits. StartLine splits the
 * selected channels into main (Std box) and auxiliary (T box) lists and pairs them by position.
 * For each pair it calls one per-channel routine: CaliOneChnl (voltage), CaliOneChnlCC (current
 * with aux) or CaliOneChnlCCNoAux (current without aux). The shared field _caliDateTemp holds the
 * record being built. The routine fills it, the sample callbacks read it to report progress, and
 * fucIsOK_show_Meter judges it. EndCaliDateResult then merges it into listCaliGridDate, which
 * ExportLineSequence2 writes out together with the run's start and end times.
 */
using Common.Cail;
using DorveMex.BLL.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DorveMex.BLL
{
    /// <summary>
    /// Holds per-run state between calls, so one instance should run one StartLine at a time.
    /// _caliDateTemp, DicChlLineErr and the grid list are shared by the channel routines, the
    /// sample callbacks and the export.
    /// </summary>
    public class LineSequence2
    {
        #region 定义局部变量

        /// <summary>
        /// 服务端集合
        /// </summary>
        private List<Network.Client> _listClient;

        /// <summary>
        /// GirdView DataSource
        /// </summary>
        private List<CaliGridDate> _listCaliGridDate = new List<CaliGridDate>();

        /// <summary>
        /// Rows persist across StartLine runs: a row is replaced when its AutoPrecToString key
        /// matches and added otherwise, and nothing here clears the list. Assigning a new list
        /// redirects both later updates and the export.
        /// </summary>
        public List<CaliGridDate> listCaliGridDate
        {
            get { return _listCaliGridDate; }
            set { _listCaliGridDate = value; }
        }

        /// <summary>
        /// 系统配置
        /// </summary>
        private CaliSystemConfig _configCali;
        /// <summary>
        /// 设备通道配置
        /// </summary>
        public CaliSystemConfig configCali
        {
            get { return _configCali; }
            set { _configCali = value; }
        }

        /// <summary>
        /// 日志
        /// </summary>
        private Common.ITipLog _logInfo;

        /// <summary>
        /// 工装操作类
        /// </summary>
        private ToolOperation _toolOperation;

        /// <summary>
        /// 通道占用类
        /// </summary>
        private ChlOperation _chlQccupy;

        /// <summary>
        /// 校准命令
        /// </summary>
        private CaliFunction _caliFunction;

        /// <summary>
        /// 采样类
        /// </summary>
        private Sample _sample;

        /// <summary>
        /// 校准处理
        /// </summary>
        private DoSetChlWorkPro _doSetChlWorkPro;

        /// <summary>
        /// 当前校准数据
        /// </summary>
        private CaliGridDate _caliDateTemp;

        /// <summary>
        /// updateRow
        /// </summary>
        private int _updateLocation;

        /// <summary>
        /// 数据更新的位置
        /// </summary>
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
        /// 自动通道校准进度事件
        /// </summary>
        public event Action<string> actAutoCaliSamp;

        #endregion 定义局部变量

        #region 构造函数

        /// <summary>
        /// Last error text per ChlID from the most recent test of that channel, with an empty
        /// string meaning it passed. StartLine overwrites entries on every run, and
        /// EndCaliDateResult reads them back.
        /// </summary>
        private Dictionary<int, string> DicChlLineErr = new Dictionary<int, string>();

        /// <summary>
        /// 校准线序取样连接工装法-开始时间
        /// </summary>
        private DateTime _startLineSequenceTime = DateTime.MinValue;

        /// <summary>
        /// 校准线序取样连接工装法-结束时间
        /// </summary>
        private DateTime _endLineSequenceTime = DateTime.MinValue;


        /// <summary>
        /// 工装接入检查
        /// </summary>
        private ToolMatchup _toolMatchup = new ToolMatchup();

        /// <summary>
        /// 校 准状态
        /// </summary>
        public System.Action UpdateEvent;


        /// <summary>
        ///初始化,线序测试连接工装法
        /// </summary>
        /// <param name="listClient">服务端</param>
        /// <param name="torsalixConfig">系统配置</param>
        /// <param name="caliFunction">校准命令</param>
        /// <param name="logInfo">日志</param>
        public LineSequence2(List<Network.Client> listClient, Common.Cail.CaliSystemConfig torsalixConfig,
            CaliFunction caliFunction, Common.ITipLog logInfo)
        {
            _configCali = torsalixConfig;
            _caliFunction = caliFunction;
            _listClient = listClient;
            // DoSetChlWorkPro, ToolOperation, Sample and ChlOperation are all given the same
            // CaliFunction instance, so every device command in this class goes through one
            // command object.
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);
            _toolOperation = new ToolOperation(listClient, torsalixConfig, _caliFunction, logInfo);
            _logInfo = logInfo;
            _sample = new Sample(configCali, _caliFunction, _logInfo, false, null);
            // Both sampling callbacks report progress only while _caliDateTemp is non-null, that
            // is, while a channel record is being built.
            _sample.actSampleEvent += _sample_actSampleEvent;
            _sample.actSampleEventForTemp += _sample_actSampleEventTemp;
            _chlQccupy = new ChlOperation(torsalixConfig, listClient, _caliFunction, logInfo);

        }
        #endregion 构造函数

        #region 线序校准过程 连接工装线法进行线序校准
        /// <summary>
        /// 线序校准-连接工装线法-开始
        /// </summary>
        /// <param name="listCaliChl">线序校准装选中的通道</param>
        /// <param name="dicToolBox">工装</param>
        /// <param name="listCaliMainChlUncheck">开线序辅助通道，未选择的通道</param>
        /// <param name="strErr">错误</param>
        public void StartLine(List<CaliChannel> listCaliChl, Dictionary<string, CailBox> dicToolBox,
            List<CaliChannel> listCaliMainChlUncheck, ref string strErr)
        {
            // Voltage mode runs two CaliOneChnl calls per main channel. Current mode runs
            // CaliOneChnlCC with the paired aux channel. Exceptions thrown inside the routines end
            // the whole loop in the catch below.
            try
            {
                _startLineSequenceTime = DateTime.Now;
                // The end time goes back to MinValue at start and is set only after every channel
                // finishes, so an export taken during or after an aborted run sees MinValue as the
                // end.
                _endLineSequenceTime = DateTime.MinValue;

                 _logInfo.SendTip(Common.Log.Leaver.Info, Common.Resource.Resource.StartLineSequenceDetection);
                // mainBoxList stays a deferred query and is enumerated both by Count() and by the
                // foreach. auxBoxList is materialized because it is indexed by position to pair
                // with each main channel.
                var mainBoxList = listCaliChl.Where(q => q.Box.boxType == CailEnum.BoxType.Std);
                var auxBoxList = listCaliChl.Where(q => q.Box.boxType == CailEnum.BoxType.T).ToList();
                // Pairing by index needs equal counts: for example, 3 main and 2 aux channels stop
                // the run before any channel is touched. With no channels of either type, the
                // counts match and the loop simply does nothing.
                if (auxBoxList.Count() != mainBoxList.Count())
                {
                    _logInfo.SendTip(Common.Log.Leaver.Err, Common.Resource.Resource.mainAuxChlNotEqual);
                    strErr = strErr + Common.Resource.Resource.mainAuxChlNotEqual;
                    return;
                }

                double setV = _configCali.WireSeqVoltSetValue;
                int iPrecIndex = 0;
                foreach (var caliChl in mainBoxList)
                {
                    string strError = string.Empty;
                    // Reset per channel, because the aux step and the evaluation below decide what
                    // to do by whether the current channel produced a record.
                    _caliDateTemp = null;

                    // The configuration flag picks the method: current mode sets
                    // WireSeqCurSetValue on the main channel and samples the aux within the same
                    // call, while voltage mode uses WireSeqVoltSetValue.
                    if (_configCali.CheckWireSeqTestByCC)
                    {
                        setV = _configCali.WireSeqCurSetValue;
                        CaliOneChnlCC(caliChl, auxBoxList[iPrecIndex], dicToolBox, setV, (byte)CaliType.EnumType.StdCurr, iPrecIndex, ref strError);
                    }
                    else
                    {
                        setV = _configCali.WireSeqVoltSetValue;
                        // Order matters: the StdVolt call creates _caliDateTemp, and the Aux call
                        // that follows returns at once if it is null and otherwise reuses that
                        // record for the aux channel.
                        CaliOneChnl(caliChl, dicToolBox, setV, (byte)CaliType.EnumType.StdVolt, iPrecIndex,listCaliMainChlUncheck);
                        CaliOneChnl(auxBoxList[iPrecIndex], dicToolBox, setV, (byte)CaliType.EnumType.Aux, iPrecIndex,listCaliMainChlUncheck);
                    }
             
                    // When a record exists, the limit check result replaces any error text the
                    // routine set through strError, so its outcome becomes the channel's recorded
                    // error.
                    if (_caliDateTemp != null)
                    {
                        strError = fucIsOK_show_Meter(_caliDateTemp);
                    }
                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        strErr += strError;
                    }

                    // Keyed by the main channel's ChlID; a repeat run of the same channel
                    // overwrites the previous text.
                    if (!DicChlLineErr.ContainsKey(caliChl.ChlID))
                    {
                        DicChlLineErr.Add(caliChl.ChlID, strError);
                    }
                    else
                    {
                        DicChlLineErr[caliChl.ChlID] = strError;
                    }
                    // A channel whose routine failed before creating a record gets an error entry
                    // but no grid row.
                    if (_caliDateTemp != null)
                    {
                        EndCaliDateResult(_caliDateTemp, strError);
                    }
                    iPrecIndex++;
                }

                _endLineSequenceTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // The exception is logged in full and appended to strErr. Channels after the
                // failing one are not tested, and the end time stays MinValue.
                Common.LogNC.LogErr("LineSequence Exception:" + ex.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, ex.Message);
                strErr += ex.ToString();
            }
        }

        /// <summary>
        /// 线序校准-连接工装线法-开始
        /// </summary>
        /// <param name="listCaliChl">线序校准装选中的通道</param>
        /// <param name="dicToolBox">工装</param>
        /// <param name="strErr">错误</param>
        public void StartLine(List<CaliChannel> listCaliChl, Dictionary<string, CailBox> dicToolBox, ref string strErr)
        {
            // Current-mode variant that runs with or without aux channels, whatever
            // CheckWireSeqTestByCC says; the aux channels are only required to match the main
            // count when there are any.
            try
            {
                _startLineSequenceTime = DateTime.Now;
                _endLineSequenceTime = DateTime.MinValue;

                 _logInfo.SendTip(Common.Log.Leaver.Info, Common.Resource.Resource.StartLineSequenceDetection);
                var mainBoxList = listCaliChl.Where(q => q.Box.boxType == CailEnum.BoxType.Std);
                var auxBoxList = listCaliChl.Where(q => q.Box.boxType == CailEnum.BoxType.T).ToList();
                // An empty aux list is allowed here: every main channel then goes through
                // CaliOneChnlCCNoAux. A non-empty aux list must match one to one, as in the other
                // overload.
                if (auxBoxList.Count() != 0)
                {
                    if (auxBoxList.Count() != mainBoxList.Count())
                    {
                        _logInfo.SendTip(Common.Log.Leaver.Err, Common.Resource.Resource.mainAuxChlNotEqual);
                        strErr = strErr + Common.Resource.Resource.mainAuxChlNotEqual;
                        return;
                    }
                }

                double setV = _configCali.WireSeqCurSetValue;
                int iPrecIndex = 0;
                foreach (var caliChl in mainBoxList)
                {
                    // The set value is always the current setting in this overload, and the type
                    // is always StdCurr.
                    setV = _configCali.WireSeqCurSetValue;
                    string strError = String.Empty;
                    _caliDateTemp = null;
                    if (auxBoxList.Count == 0)
                    {
                        CaliOneChnlCCNoAux(caliChl, dicToolBox, setV, (byte)CaliType.EnumType.StdCurr, iPrecIndex, ref strError);
                    }
                    else
                    {
                        CaliOneChnlCC(caliChl, auxBoxList[iPrecIndex], dicToolBox, setV, (byte)CaliType.EnumType.StdCurr, iPrecIndex, ref strError);
                    }

                    // As in the other overload, an existing record's limit check result replaces
                    // any error text the routine reported.
                    if (_caliDateTemp != null)
                    {
                        strError = fucIsOK_show_Meter(_caliDateTemp);
                    }

                    if (!string.IsNullOrWhiteSpace(strError))
                    {
                        strErr += strError;
                    }

                    if (!DicChlLineErr.ContainsKey(caliChl.ChlID))
                    {
                        DicChlLineErr.Add(caliChl.ChlID, strError);
                    }
                    else
                    {
                        DicChlLineErr[caliChl.ChlID] = strError;
                    }
                    if (_caliDateTemp != null)
                    {
                        EndCaliDateResult(_caliDateTemp, strError);
                    }
                    iPrecIndex++;
                }

                // Reached only when every channel finished without an exception.
                _endLineSequenceTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Common.LogNC.LogErr("LineSequence Exception:" + ex.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, ex.Message);
                strErr += ex.ToString();
            }
        }


        /// <summary>
        /// 一个通道开始校准 metrhod 1
        /// </summary>
        /// <param name="caliChl">校准通道</param>
        private void CaliOneChnl(Common.Cail.CaliChannel caliChl,
           Dictionary<string, CailBox> dicToolBox,
           double setValue, byte caliType,
           int precIndex, List<CaliChannel> listCaliMainChlUncheck
           )
        {
            // When the StdVolt step for the same main channel failed before creating a record,
            // there is nothing to attach aux data to, so the aux step is skipped.
            if (caliType == (byte)CaliType.EnumType.Aux && _caliDateTemp == null)
            {
                return;
            }

            // A return of -1 means the box has no range covering this type and set value; the
            // channel is skipped before any device is touched.
            int chlRange = Common.Cail.Calculate.BoxCalc.
                GetUserRange(caliChl.Box, (int)caliType, setValue);
            if (chlRange == -1)
            {
                _logInfo.SendTip(Common.Log.Leaver.Err,
                    Common.Resource.Resource.currRangeEmpty);
                return;
            }

            // Tooling boxes and the device-to-tool channel map are both keyed by the channel's
            // ToString text, so both must contain an entry for this channel.
            if (!dicToolBox.ContainsKey(caliChl.ToString()))
            {
                _logInfo.SendTip(Common.Log.Leaver.Err,
                    String.Format(Common.Resource.Resource1.needXwjDevNotFoundDev, caliChl.ToString()));
                return;
            }

            CailBox toolBoxTemp = dicToolBox[caliChl.ToString()];
            // Stores the tool-side channel on the box object from the dictionary; later tool
            // commands in this method pass toolBoxTemp.toolTempChlID.
            toolBoxTemp.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

            // After a successful occupy, every path out of the try below shuts and releases the
            // channel, either explicitly or in the finally.
            if (!_chlQccupy.Qccupy(caliChl))
            {
                _logInfo.SendTip(Common.Log.Leaver.Err, string.
                    Format(Common.Resource.Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString()));
                return;
            }

            // Stays true until the normal shut and release near the end. Any early return or
            // exception therefore leaves cleanup to the finally.
            bool chlOccupied = true;
            try
            {
                // The channel must leave calibration mode before the tool is switched and its work
                // step set; if that fails, the channel is skipped.
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    _logInfo.SendTip(Common.Log.Leaver.Err, string.Format(Common.Resource.Resource1.
                        TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString()));
                    return;
                }

                bool multTool = true;
                if (!_toolOperation.SwitchTool(caliChl,
                    toolBoxTemp, chlRange, caliType, true, ref multTool, setValue))
                {
                    _logInfo.SendTip(Common.Log.Leaver.Err, string.Format(Common.Resource.Resource.FailedToSwitchTooling, caliChl.ToString()));
                    return;
                }

                double RangeSetValue = 0.0;
                // Keeps the voltage just under the box's top voltage range. With a maximum of 5
                // and a set value of 5, RangeSetValue is about 4.999; with a set value of 3.7 it
                // stays 3.7. Only the Aux2Std branch uses it.
                if (setValue >= Common.Cail.Calculate.BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box))
                    RangeSetValue = Common.Cail.Calculate.BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box) - 0.001f;
                else
                    RangeSetValue = setValue;

                // The tool range is derived from the channel range and type; -1 means the tool
                // cannot measure at this range.
                int toolRange = _toolOperation.GetToolRange(caliChl, toolBoxTemp, chlRange, caliType);
                if (toolRange == -1)
                {
                    string strError = Common.Resource.Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Common.Log.Leaver.Err, strError);
                    return;
                }
                // Multi-range tools skip this step. Other tools are put into calibration mode at
                // toolRange and then given the configured settling time before the channel is
                // driven.
                if (!Common.Cail.Calculate.BoxCalc.IsMultRangeTool(toolBoxTemp))
                {
                    if (!_caliFunction.
                            SetToolCaliModelByCaliType(toolBoxTemp,
                            toolBoxTemp.toolTempChlID,
                            (byte)toolRange,
                            caliType,
                            -2.147483648e+10,
                            0))
                    {
                        throw new Exception(Common.Resource.Resource.FailedToSetToolingCalibrationMode);
                    }
                    System.Threading.Thread.Sleep(ToolWaitTime.GetToolWaitTime(_configCali));
                }

                // For a StdVolt step on a box that passes DVSupport, a single-channel tool is also
                // told to output the set value. A failure here throws and aborts the whole
                // StartLine loop.
                if (caliType == (byte)CaliType.EnumType.StdVolt && Common.Cail.Calculate.BoxCalc.DVSupport(caliChl.Box))
                {
                    if (!toolBoxTemp.MutiChlTool)
                    {
                        if (!_caliFunction.SetToolOutputVolt(toolBoxTemp, toolBoxTemp.toolTempChlID, setValue, 1))
                        {
                            throw new Exception(Common.Resource.Resource.FailedToSetOutputVoltageOfTooling);
                        }
                    }
                }

                // The aux step does not make a new record. It reuses the StdVolt record, relabels
                // it as Aux and points it at the aux channel and tool, so both readings end up in
                // one grid row.
                if (caliType == (byte)CaliType.EnumType.Aux)
                {
                    _caliDateTemp.byCaliType = (byte)CaliType.EnumType.Aux;
                    _caliDateTemp.caliChl = caliChl;
                    _caliDateTemp.toolBox = toolBoxTemp;
                }
                else
                {
                    _caliDateTemp = Common.Cail.CaliCallMethod.GetInitCaliDate(caliChl,
                        toolBoxTemp, null, chlRange, precIndex, caliType, setValue);
                    _caliDateTemp.StartTime = DateTime.Now;
                }

                // Derives the step and meter settings on the record, including cmdMode, which the
                // DoSetChl call below uses for the main channel.
                Common.Cail.CaliWorkType.GetStepAndMeterMode(ref _caliDateTemp);

                if (caliType == (byte)CaliType.EnumType.Aux)
                {
                    // Aux2Std: the tool supplies the voltage, clamped to RangeSetValue, and is
                    // then switched to StdVolt mode. The result of the output command is not
                    // checked in this branch.
                    if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Aux2Std)
                    {
                        // Takes the smaller of the two: a set value of 5 against a RangeSetValue
                        // of about 4.999 outputs about 4.999.
                        double VoltValue = (setValue > RangeSetValue) ? RangeSetValue : setValue;
                        if (!toolBoxTemp.MutiChlTool)
                        {
                            _caliFunction.SetToolOutputVolt(toolBoxTemp,
                                toolBoxTemp.toolTempChlID, VoltValue, 0);
                        }

                        if (!Common.Cail.Calculate.BoxCalc.IsMultRangeTool(toolBoxTemp))
                        {
                            if (!_caliFunction.
                             SetToolCaliModelByCaliType(toolBoxTemp,
                             toolBoxTemp.toolTempChlID,
                             (byte)toolRange,
                             (byte)CaliType.EnumType.StdVolt,
                             -2.147483648e+10,
                             0))
                            {
                                throw new Exception(Common.Resource.Resource.FailedToSetToolingCalibrationMode);
                            }
                            System.Threading.Thread.Sleep(ToolWaitTime.GetToolWaitTime(_configCali));
                        }
                    }
                    else if (_configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.Std2Aux)
                    {
                        // Std2Aux: the main channel linked to this aux channel, looked up through
                        // the client for the box's server IP, is driven in the Standard work
                        // process at the set value. If no main channel is found, the method
                        // returns and the finally releases the aux channel.
                        var caliMainChl = Oter.GetMainChl(DorveMex.Methods.CaliMethodsEx.ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                        if (caliMainChl == null)
                        {
                            return;
                        }
                        if (!_doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.Standard,
                           caliMainChl.Box, caliMainChl.ChlID, chlRange, setValue))
                        {
                            throw new Exception(Common.Resource.Resource.FailedSetTheToolVoltageValueCorrespondMainChlCharging);
                        }
                    }
                }
                else
                {
                    // Driving the main channel with the record's cmdMode; a failure ends this
                    // channel's test with only a log message.
                    if (!_doSetChlWorkPro.DoSetChl(_caliDateTemp.cmdMode, caliChl.Box, caliChl.ChlID, chlRange, setValue))
                    {
                        _logInfo.SendTip(Common.Log.Leaver.Err, string.Format(Common.Resource.
                            Resource1.FailedToSetChannelWorkingStatus, default(CaliWorkType.WorkProcessType)));
                        return;
                    }
                }


                // The output is given the configured time to settle before sampling. The sampler
                // then fills the shared record, raising the progress callbacks while it runs.
                int VoltOuputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Common.Log.Leaver.Info, string.
                    Format(Common.Resource.Resource2.VoltageStabilizationTimeMs, caliChl.ToString(), VoltOuputWait));
                //true延时等待通道输出稳定
                Thread.Sleep(VoltOuputWait);
                _sample.DlgSampleMr_LineSequence2(ref _caliDateTemp, caliType);

                // For voltage runs, each channel in listCaliMainChlUncheck is occupied, sampled
                // into the same record and released one at a time, while the tested channel stays
                // occupied.
                if (caliType == (byte)CaliType.EnumType.StdVolt)
                {
                    foreach (var meterCaliChl in listCaliMainChlUncheck)
                    {
                        // If an unchecked channel cannot be occupied, the method returns; the
                        // finally then shuts and releases the tested channel, and the switch wait
                        // is skipped.
                        if (!_chlQccupy.Qccupy(meterCaliChl))
                        {
                            _logInfo.SendTip(Common.Log.Leaver.Err, string.
                                Format(Common.Resource.Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString()));
                            return;
                        }
                        _sample.DlgSampleMr_LineSequence2_UncheckChls(ref _caliDateTemp, meterCaliChl);
                        if (!_chlQccupy.Release(meterCaliChl))
                        {
                            _logInfo.SendTip(Common.Log.Leaver.Err, string.
                                Format(Common.Resource.Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                        }
                    }
                }

                // Cleared before the explicit shutdown so the finally does not shut and release
                // the channel a second time.
                chlOccupied = false;
                _chlQccupy.ChlShut(caliChl);
                if (!_chlQccupy.Release(caliChl))
                {
                    _logInfo.SendTip(Common.Log.Leaver.Err,
                        string.Format(Common.Resource.Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                }
            }
            finally
            {
                // Runs on early returns and on exceptions. The channel is shut and released
                // without checking the results, and the exception still reaches StartLine.
                if (chlOccupied)
                {
                    _chlQccupy.ChlShut(caliChl);
                    _chlQccupy.Release(caliChl);
                }
            }

            // Reached only when the try block completes normally; every early return skips this
            // pause between channels.
            int iChlSwitchTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(Common.Resource.Resource2.
                ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), iChlSwitchTime));
            Thread.Sleep(iChlSwitchTime);
        }

        /// <summary>
        /// 一个通道开始校准 metrhod 2
        /// </summary>
        /// <param name="caliChl">校准通道</param>
        private void CaliOneChnlCC(Common.Cail.CaliChannel caliChl,
            CaliChannel caliChlAux,
            Dictionary<string, CailBox> dicToolBox,
            double setValue, byte caliType,
            int precIndex, ref string strErr
           )
        {
            // Current-mode routine for a main channel and its paired aux channel. Unlike
            // CaliOneChnl, it reports each failure through strErr as well as the log.
            int chlRange = Common.Cail.Calculate.BoxCalc.
                GetUserRange(caliChl.Box, (int)caliType, setValue);
            if (chlRange == -1)
            {
                strErr = Common.Resource.Resource.currRangeEmpty;
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            if (!dicToolBox.ContainsKey(caliChl.ToString()))
            {
                strErr = String.Format(Common.Resource.Resource1.needXwjDevNotFoundDev, caliChl.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            CailBox toolBoxTemp = dicToolBox[caliChl.ToString()];
            toolBoxTemp.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

            // Both channels must be occupied. If only the main one succeeds, it is released at
            // once, so a failed start never leaves a channel held.
            bool chlOccupied = _chlQccupy.Qccupy(caliChl);
            if (!chlOccupied || !_chlQccupy.Qccupy(caliChlAux))
            {
                if (chlOccupied)
                {
                    _chlQccupy.Release(caliChl);
                }
                strErr = string.Format(Common.Resource.Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            try
            {

                // Both channels leave calibration mode. Because of the short-circuit, the aux
                // channel is not asked when the main one fails, and either failure is reported
                // against the main channel.
                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID) ||
                   !_caliFunction.ChlEndCali(caliChlAux.Box, caliChlAux.ChlID))
                {
                    strErr = string.Format(Common.Resource.Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString());
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }

                bool multTool = true;
                if (!_toolOperation.SwitchTool(caliChl,
                    toolBoxTemp, chlRange, caliType, true, ref multTool, setValue))
                {
                    strErr = Common.Resource.Resource.FailedToSwitchTooling;
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }

                int ToolChl2Rang = _toolOperation.GetToolRange(caliChl, toolBoxTemp, chlRange, caliType);
                if (ToolChl2Rang == -1)
                {
                    strErr = Common.Resource.Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }
                // The same tool mode setup as the voltage routine: multi-range tools skip it, and
                // other tools are set to the derived range and then given the settling time.
                if (!Common.Cail.Calculate.BoxCalc.IsMultRangeTool(toolBoxTemp))
                {
                    if (!_caliFunction.
                             SetToolCaliModelByCaliType(toolBoxTemp,
                             toolBoxTemp.toolTempChlID,
                             (byte)ToolChl2Rang,
                             caliType,
                             -2.147483648e+10,
                             0))
                    {
                        throw new Exception(Common.Resource.Resource.FailedToSetToolingCalibrationMode);
                    }
                    System.Threading.Thread.Sleep(ToolWaitTime.GetToolWaitTime(_configCali));
                }

                // A fresh record is created for the main channel; the aux channel goes only to the
                // sampler and never becomes the record's channel.
                _caliDateTemp = Common.Cail.CaliCallMethod.GetInitCaliDate(caliChl,
                    toolBoxTemp, null, chlRange, precIndex, caliType, setValue);
                _caliDateTemp.StartTime = DateTime.Now;

                Common.Cail.CaliWorkType.GetStepAndMeterMode(ref _caliDateTemp);

                if (!_doSetChlWorkPro.DoSetChl(_caliDateTemp.cmdMode, caliChl.Box, caliChl.ChlID, chlRange, setValue))
                {
                    strErr = string.Format(Common.Resource.Resource1.FailedToSetChannelWorkingStatus, default(CaliWorkType.WorkProcessType));
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }


                int VoltOuputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(
                    Common.Resource.Resource2.VoltageStabilizationTimeMs, caliChl.ToString(), VoltOuputWait));
                //true延时等待通道输出稳定
                Thread.Sleep(VoltOuputWait);

                // The sampler gets the aux channel and the channel range along with the record and
                // fills in the readings used by fucIsOK_show_Meter.
                _sample.DlgSampleMr_LineSequence2CC(ref _caliDateTemp, caliChlAux, chlRange);
                // Cleared before explicit cleanup so the finally does not repeat it. A release
                // failure sets strErr and returns, which skips the switch wait.
                chlOccupied = false;
                _chlQccupy.ChlShut(caliChl);
                _chlQccupy.ChlShut(caliChlAux);
                if (!_chlQccupy.Release(caliChl) || !_chlQccupy.Release(caliChlAux))
                {
                    strErr = string.Format(Common.Resource.Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString());
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }
            }
            finally
            {
                // Used on early returns and exceptions once both channels are held: both are shut
                // and released without checking results.
                if (chlOccupied)
                {
                    _chlQccupy.ChlShut(caliChl);
                    _chlQccupy.ChlShut(caliChlAux);
                    _chlQccupy.Release(caliChl);
                    _chlQccupy.Release(caliChlAux);
                }
            }

            // The pause between channels only happens after the try completes normally.
            int iChlSwitchTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(
                Common.Resource.Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), iChlSwitchTime));

            Thread.Sleep(iChlSwitchTime);
        }

        /// <summary>
        /// 一个通道开始校准 metrhod 2
        /// </summary>
        /// <param name="caliChl">校准通道</param>
        private void CaliOneChnlCCNoAux(Common.Cail.CaliChannel caliChl,
            Dictionary<string, CailBox> dicToolBox,
            double setValue, byte caliType,
            int precIndex, ref string strErr
           )
        {
            // Current-mode routine for a main channel with no aux partner. Its checks and cleanup
            // match CaliOneChnlCC, but only one channel is occupied.
            int chlRange = Common.Cail.Calculate.BoxCalc.
                GetUserRange(caliChl.Box, (int)caliType, setValue);
            if (chlRange == -1)
            {
                strErr = Common.Resource.Resource.currRangeEmpty;
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            if (!dicToolBox.ContainsKey(caliChl.ToString()))
            {
                strErr = String.Format(Common.Resource.Resource1.needXwjDevNotFoundDev, caliChl.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            CailBox toolBoxTemp = dicToolBox[caliChl.ToString()];
            toolBoxTemp.toolTempChlID = _configCali.dicDevChlAndToolChlMap[caliChl.ToString()];

            if (!_chlQccupy.Qccupy(caliChl))
            {
                strErr = string.Format(Common.Resource.Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString());
                _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                return;
            }

            bool chlOccupied = true;
            try
            {

                if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                {
                    strErr = string.Format(Common.Resource.Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString());
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }

                bool multTool = true;
                if (!_toolOperation.SwitchTool(caliChl,
                    toolBoxTemp, chlRange, caliType, true, ref multTool, setValue))
                {
                    strErr = Common.Resource.Resource.FailedToSwitchTooling;
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }

                int ToolChl2Rang = _toolOperation.GetToolRange(caliChl, toolBoxTemp, chlRange, caliType);
                if (ToolChl2Rang == -1)
                {
                    strErr = Common.Resource.Resource.ToolCCRangeUnsupportedTheXwj;
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }

                // Unlike the other two routines, this path does not put the tool into calibration
                // mode after GetToolRange; it goes straight to building the record.
                _caliDateTemp = Common.Cail.CaliCallMethod.GetInitCaliDate(caliChl,
                    toolBoxTemp, null, chlRange, precIndex, caliType, setValue);
                _caliDateTemp.StartTime = DateTime.Now;

                Common.Cail.CaliWorkType.GetStepAndMeterMode(ref _caliDateTemp);

                if (!_doSetChlWorkPro.DoSetChl(_caliDateTemp.cmdMode, caliChl.Box, caliChl.ChlID, chlRange, setValue))
                {
                    strErr = string.Format(Common.Resource.Resource1.FailedToSetChannelWorkingStatus, default(CaliWorkType.WorkProcessType));
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }


                int VoltOuputWait = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(
                    Common.Resource.Resource2.VoltageStabilizationTimeMs, caliChl.ToString(), VoltOuputWait));
                //true延时等待通道输出稳定
                Thread.Sleep(VoltOuputWait);

                CaliChannel caliChlAux = null;

                // The sampler is passed a null aux channel, so only the main channel's readings
                // reach the record.
                _sample.DlgSampleMr_LineSequence2CC(ref _caliDateTemp, caliChlAux, chlRange);
                // Cleared before the explicit shutdown; a failed release sets strErr and returns,
                // which skips the switch wait.
                chlOccupied = false;
                _chlQccupy.ChlShut(caliChl);
                if (!_chlQccupy.Release(caliChl))
                {
                    strErr = string.Format(Common.Resource.Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString());
                    _logInfo.SendTip(Common.Log.Leaver.Err, strErr);
                    return;
                }
            }
            finally
            {
                if (chlOccupied)
                {
                    _chlQccupy.ChlShut(caliChl);
                    _chlQccupy.Release(caliChl);
                }
            }

            int iChlSwitchTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
            _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(
                Common.Resource.Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), iChlSwitchTime));

            Thread.Sleep(iChlSwitchTime);
        }
        #endregion 线序校准过程 连接工装线法进行线序校准

        #region 

        /// <summary>
        ///采样回调函数  1
        /// </summary>
        /// <param name="dVolValue"></param>
        /// <param name="dAuxVolValue"></param>
        void _sample_actSampleEvent(double dVolValue, double dAuxVolValue)
        {
            // Called by the Sample during sampling. With no record in progress, nothing is
            // reported.
            if (_caliDateTemp == null)
            {
                return;
            }
            // Applies the configured language to the calling thread before the resource strings
            // below are read.
            Common.Cail.CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            // The header is the localized status text between two runs of 16 dashes, followed by
            // CRLF.
            string strTest = "".PadLeft(16, '-') + Common.Resource.Resource.status + "".PadLeft(16, '-') + "\r\n";

            // In current mode, both the main voltage and aux voltage readings are shown. In
            // voltage mode, only the reading for the record's current channel is shown; during the
            // aux step that channel is a T box.
            if (_configCali.CheckWireSeqTestByCC)
            {
                strTest += String.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType((byte)CaliType.EnumType.StdVolt)), Common.Cail.CaliType.byCaliTypeDisplayValue_Unit((byte)CaliType.EnumType.StdVolt, dVolValue));
                strTest += String.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType((byte)CaliType.EnumType.Aux)), Common.Cail.CaliType.byCaliTypeDisplayValue_Unit((byte)CaliType.EnumType.Aux, dAuxVolValue));
            }
            else
            {
                if (_caliDateTemp.caliChl.Box.boxType == CailEnum.BoxType.T)
                {
                    strTest += String.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType((byte)CaliType.EnumType.Aux)), Common.Cail.CaliType.byCaliTypeDisplayValue_Unit((byte)CaliType.EnumType.Aux, dAuxVolValue));
                }
                else
                {
                    strTest += String.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType((byte)CaliType.EnumType.StdVolt)), Common.Cail.CaliType.byCaliTypeDisplayValue_Unit((byte)CaliType.EnumType.StdVolt, dVolValue));
                }
            }

            // Subscribers get the whole formatted block, one line per reading.
            if (actAutoCaliSamp != null)
            {
                actAutoCaliSamp(strTest);
            }
        }

        /// <summary>
        /// Single-reading variant: formats the value as a StdVolt reading under the same header and
        /// raises actAutoCaliSamp.
        /// </summary>
        void _sample_actSampleEventTemp(double dVolValue)
        {
            if (_caliDateTemp == null)
            {
                return;
            }
            Common.Cail.CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            string strTest = "".PadLeft(16, '-') + Common.Resource.Resource.status + "".PadLeft(16, '-') + "\r\n";

            strTest += String.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType((byte)CaliType.EnumType.StdVolt)), Common.Cail.CaliType.byCaliTypeDisplayValue_Unit((byte)CaliType.EnumType.StdVolt, dVolValue));

            if (actAutoCaliSamp != null)
            {
                actAutoCaliSamp(strTest);
            }
        }




        #endregion CCCCC

        /// <summary>
        /// Judges a finished record in up to three checks and returns the concatenated error text.
        /// An empty string means the channel passed. Each failing check adds one "chlID:n ...;"
        /// entry.
        /// </summary>
        private string fucIsOK_show_Meter(CaliGridDate _caliDateTemp)
        {
            double StandardLowRangeLimit = 0;
            double StandardHighRangeLimit = 0;
            double MeterPort_VolValue = _caliDateTemp.VolSampleValue;
            double AutoPoint_VolValue = _caliDateTemp.AuxVolSampleValue;
            string ReturnError = string.Empty;
            if (_configCali.CheckWireSeqTestByCC)
            {
                StandardLowRangeLimit = _configCali.WireSeq2LowRangeLimitValueCC;
                StandardHighRangeLimit = _configCali.WireSeq2HighRangeLimitValueCC;
            }
            else
            {
                StandardLowRangeLimit = _configCali.WireSeqLowRangeLimitValue;
                StandardHighRangeLimit = _configCali.WireSeqHighRangeLimitValue;
            }

            // The difference between the main and aux voltage samples must lie within the mode's
            // low and high limits. For example, 3.70 − 3.62 = 0.08 fails against limits of −0.05
            // to 0.05.
            double ltq = MeterPort_VolValue - AutoPoint_VolValue;
            if (ltq < StandardLowRangeLimit || ltq > StandardHighRangeLimit)
            {
                ReturnError += Common.Resource.Resource.chlID +
                                   string.Format(":{0} ", _caliDateTemp.ChlID) +
                                   Common.Resource.Resource.VoltValueOverLimitValue + ";";
            }

            //检查，通道线序都测到了0A值查
            if (_caliDateTemp.DicChlId2Value.Count > 0)
            {
                // The threshold is SetValue × WireSeqLimitScale; with a set value of 3.7 and a
                // scale of 0.1, any reading above 0.37 in magnitude is flagged. Only the first
                // offending channel is reported.
                foreach (var item in _caliDateTemp.DicChlId2Value)
                {
                    double diffVal = _caliDateTemp.SetValue * _configCali.WireSeqLimitScale;
                    if (Math.Abs(item.Value) > diffVal)
                    {
                        ReturnError += Common.Resource.Resource.chlID + string.Format(":{0} ", item.Key) + Common.Resource.Resource.VoltValueOverLimitValue + ";";
                        break;
                    }
                }
            }

            if (_caliDateTemp.DicChlIdCurrValue.Count > 0)
            {
                foreach (var item in _caliDateTemp.DicChlIdCurrValue)
                {
                    // Each current reading may differ from the set value by at most
                    // Seq2CurrJudgePerc percent of it. With a set value of 10 and 5 percent, the
                    // limit is 0.5, so a reading of 9.3 (difference 0.7) fails. Only the first
                    // failure is reported.
                    double diffVal = Math.Abs(item.Value - _caliDateTemp.SetValue);
                    double diffJudge = _caliDateTemp.SetValue * _configCali.Seq2CurrJudgePerc / 100;
                    if (diffVal > diffJudge)
                    {
                        ReturnError += Common.Resource.Resource.chlID + string.Format(":{0} ", item.Key) + Common.Resource.Resource.OpenCurrentDiff + ";";
                        break;
                    }
                }
            }
            return ReturnError;
        }

        /// <summary>
        /// 校准数据整理
        /// </summary>
        /// <param name="caliDate"></param>
        /// <param name="strError"></param>
        private void EndCaliDateResult(CaliGridDate caliDate, string strError)
        {
            // The error text is read from DicChlLineErr by the record's ChlID rather than from the
            // strError argument, so StartLine must store the entry before calling this method.
            caliDate.EndTime = DateTime.Now;
            caliDate.bError = !string.IsNullOrWhiteSpace(DicChlLineErr[caliDate.ChlID]);
            caliDate.strErr = DicChlLineErr[caliDate.ChlID];

            UpdatelistCaliGridDate(caliDate);
        }

        /// <summary>
        /// 同客户端同通道GridView列表显示数据唯一的及时更新，不存在时新增等序最优化处理
        /// </summary>
        /// <param name="cgd">校准参数</param>
        private void UpdatelistCaliGridDate(CaliGridDate cgd)
        {
            // Linear search for an existing row with the same AutoPrecToString key. The first
            // match is replaced; with no match, the record is appended.
            int id = -1;
            for (int i = 0; i < _listCaliGridDate.Count; i++)
            {
                if (_listCaliGridDate[i].AutoPrecToString() == cgd.AutoPrecToString())
                {
                    id = i;
                    break;
                }
            }
            if (id < 0)
            {
                _listCaliGridDate.Add(cgd);
            }
            else
            {
                _listCaliGridDate[id] = cgd;
            }
            // Recomputes the row index after the change. A replacement gives the matched index,
            // and an append of a new key gives Count − 1.
            _updateLocation = _listCaliGridDate.FindIndex(f => f.AutoPrecToString() == cgd.AutoPrecToString());
            if (UpdateEvent != null)
            {
                // The handler is started with BeginInvoke and not awaited, so subscribers run on
                // another thread and read the list and UpdateLocation while the test loop
                // continues.
                UpdateEvent.BeginInvoke(null, null);
            }
        }
        #region 导出数据
        /// <summary>
        /// 导出线序校准数据 
        /// </summary>
        public Boolean ExportLineSequence2(string strPath, out string strError)
        {
            // Exports the current grid rows with the last run's start and end times. An end time
            // of MinValue means that run did not finish.
            ExpLineSequence _expLineSeq = new ExpLineSequence(_configCali, _logInfo );
            return _expLineSeq.ExportLineSequence2(_listCaliGridDate, strPath, _startLineSequenceTime, _endLineSequenceTime , out strError);
        }
        #endregion
    }
}
