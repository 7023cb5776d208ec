/*
 * Runs a sequential line check over a list of calibration channels. For each channel it occupies
 * the channel, takes it out of calibration mode, drives a constant charge current at a set
 * percentage of the box's top current range, samples current and voltage, and records a pass or
 * fail row. StartLine stores the row being measured in _caliDateTemp before sampling, because the
 * two Sample callbacks read it to build status text and to judge readings. Finished rows are
 * merged into listCaliGridDate by their AutoPrecToString key, and UpdateLocation and UpdateEvent
 * tell listeners which row changed. ExportLineSequence1 passes the list and the run's start and
 * end times to ExpLineSequence.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using static Common.Cail.CaliWorkType;
using Common.Log;
using Common.BramedorCalculation;
using Common.Resource;
using Network;
using DorveMex.BLL.Export;
using static DorveMex.Methods.CaliMethodsEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DorveMex.BLL
{
    public class LineSequence
    {
        /// <summary>
        /// Result rows, one per AutoPrecToString key; a re-tested point replaces its old row
        /// instead of adding a duplicate.
        /// </summary>
        private List<CaliGridDate> _listCaliGridDate= new List<CaliGridDate>();
        public List<CaliGridDate> listCaliGridDate { get=>_listCaliGridDate; set=>_listCaliGridDate=value; }

        private CaliSystemConfig _configCali;
        public CaliSystemConfig configCali { get =>_configCali; set => _configCali=value; }

        private List<Client> _listClient;
        private ITipLog _logInfo;

        private ChlOperation _chlQccupy;
        private CaliFunction _caliFunction;

        private Sample _sample;
        private DoSetChlWorkPro _doSetChlWorkPro;
        
        /// <summary>
        /// Index in listCaliGridDate of the row most recently added or replaced.
        /// </summary>
        private int _updateLocation;
        /// <summary>
        /// 导出excel时检测是否都写入通道会用到
        /// </summary>
        private DateTime _startLineSequenceTime = DateTime.MinValue;
        /// <summary>
        /// 导出excel时检测是否都写入通道会用到
        /// </summary>
        private DateTime _endLineSequenceTime = DateTime.MinValue;

        public event Action<string> actAutoCaliSamp;
        public Action UpdateEvent;
        public int UpdateLocation { get => _updateLocation; set => _updateLocation=value; }
        
        /// <summary>
        /// Row currently being sampled. It is null until StartLine reaches its first sampling step,
        /// and afterwards it keeps the last row measured.
        /// </summary>
        private CaliGridDate _caliDateTemp;

        /// <summary>
        /// Subscribing to the Sample events here means both callbacks fire while
        /// DlgSampleMr_LineSequence runs inside StartLine.
        /// </summary>
        public LineSequence(List<Client> listClient, CaliSystemConfig torsalixConfig, CaliFunction caliFunction, ITipLog logInfo)
        {
            _configCali = torsalixConfig;
            _caliFunction = caliFunction;
            _listClient = listClient;
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);
            _logInfo = logInfo;
            _sample = new Sample(configCali, _caliFunction, _logInfo, false, null);
            _sample.actSampleEvent += _sample_actSampleEvent;
            _sample.fucIsOK_show_Meter += _sample_fucIsOK_show_Meter;
           
            _chlQccupy = new ChlOperation(torsalixConfig, listClient, _caliFunction, logInfo);
        }

        /// <summary>
        /// Channels are processed one at a time. Failing to occupy a channel, to end its
        /// calibration mode or to set its work state stops the whole run, but a failed sample only
        /// marks that row as an error.
        /// </summary>
        public void StartLine(List<CaliChannel> listCaliChl)
        {
            // Holds the channel that is occupied right now, so that finally can shut and release
            // it when a return or exception leaves the loop midway. It is cleared after a normal
            // release so the channel is not released twice.
            CaliChannel occupiedChl = null;
            try
            {
                _startLineSequenceTime = DateTime.Now;
                // The end time stays MinValue until at least one channel finishes its full pass.
                _endLineSequenceTime = DateTime.MinValue;
                _logInfo.SendTip(Leaver.INFO, Resource.StartLineSequenceDetection);
                foreach (CaliChannel caliChl in listCaliChl)
                {
                    //让通道进入校准模式
                    if (!_chlQccupy.Qccupy(caliChl))
                    {
                        _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource1.FailToOccupyChannelEndTypeOfCalibration, caliChl.ToString()));
                        return;
                    }
                    occupiedChl = caliChl;

                    if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
                    {
                        _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource1.TheChannelExitsCaliModeAndFailsTypeOfCaliEnds, caliChl.ToString()));
                        return;
                    }

                    // Max throws when CCRangeHigh is empty; the catch below reports that.
                    int iMaxRange = caliChl.Box.CCRangeHigh.Max(f => f.Key);
                    // Example: a top range value of 10 with WireSeqOutPutCurrPerc2 = 50 gives
                    // dSetCur = 10 * 50 / 100 = 5.
                    double dSetCur = BoxCalc.GetBoxMaxCurrRangeVal(caliChl.Box) * _configCali.WireSeqOutPutCurrPerc2 / 100;
                    CaliGridDate date = CaliCallMethod.GetInitCaliDate(caliChl, null, null, iMaxRange, 0, CaliType.TYPE_CC, dSetCur);
                    date.StartTime = DateTime.Now;
                    if (!_doSetChlWorkPro.DoSetChl(WorkProcessType.SETCONST_CURR_CHARGE, caliChl.Box, caliChl.ChlID, iMaxRange, dSetCur))
                    {
                        _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource1.FailedToSetChannelWorkingStatus, WorkProcessType.WORKMODE_CV.ToString()));
                        return;
                    }

                    int iDly = ToolWaitTime.GetVoltOutputWait(_configCali);
                    _logInfo.SendTip(Leaver.INFO, string.Format(Resource2.VoltageStabilizationTimeMs, caliChl.ToString(), iDly));
                    // Lets the output settle before any reading is taken.
                    Thread.Sleep(iDly);
                    // Must be set before sampling, since both sample callbacks read it.
                    _caliDateTemp = date;
                    bool bSampleOK = _sample.DlgSampleMr_LineSequence(ref date);
                    
                    // An empty string means pass; a failed sample records SamplingErr instead of a
                    // range message.
                    string strErr = bSampleOK ? fucIsOK_show_Meter(date.CurrSampleValue, date.VolSampleValue) : Resource.SamplingErr;
                    EndCaliDateResult(date, strErr);

                    // The output is shut before the channel is released.
                    _chlQccupy.ChlShut(caliChl);
                    if (!_chlQccupy.Release(caliChl))
                    {
                        _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
                    }
                    occupiedChl = null;

                    int iChlSwitchWaitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                    _logInfo.SendTip(Leaver.INFO, string.Format(Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, caliChl.ToString(), iChlSwitchWaitTime));
                    // Pause before the next channel is occupied.
                    Thread.Sleep(iChlSwitchWaitTime);
                    // Updated after each completed channel, so it marks when the last finished
                    // channel ended.
                    _endLineSequenceTime = DateTime.Now;

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and reported, not rethrown; finally still releases any
                // channel still held.
                LogNC.LogErr("LineSequence Exception:" + ex.ToString());
                _logInfo.SendTip(Leaver.POINT_ERR, ex.Message);
            }
            finally
            {
                if (occupiedChl != null)
                {
                    _chlQccupy.ChlShut(occupiedChl);
                    if (!_chlQccupy.Release(occupiedChl))
                    {
                        _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource1.QccupyReleaseFailedEndAdjus, occupiedChl.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Formats the set value and the live readings as status text for actAutoCaliSamp. Readings
        /// that arrive before any row exists are ignored.
        /// </summary>
        private void _sample_actSampleEvent(double dCurrValue, double dVolValue)
        {
            if (_caliDateTemp==null)
                    return;

            // Applies the configured language to the current thread before the Resource strings
            // below are read.
            CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            //显示状态
            string strTemp = "----------------" + Resource.status + "----------------" + "\r\n";
            strTemp += string.Format(Resource.CaliType +"：{0} ---- {1}" + "\r\n", CaliType.Text(CaliType.GetType(CaliType.TYPE_CC)), CaliType.byCaliTypeDisplayValue_Unit(CaliType.TYPE_CC, _caliDateTemp.SetValue));
            //显示采样
            strTemp = strTemp + "----------------" + Resource.Sampling + "----------------" + "\r\n";
            strTemp += string.Format(Resource2.CurrentValueVoltageValue,
                CaliType.byCaliTypeDisplayValue_Unit(CaliType.TYPE_CC, dCurrValue),
                CaliType.byCaliTypeDisplayValue_Unit(CaliType.TYPE_DV, dVolValue));


            actAutoCaliSamp?.Invoke(strTemp);
        }

        /// <summary>
        /// Adapts the string check to the bool that Sample expects: true only when no error text is
        /// returned.
        /// </summary>
        private bool _sample_fucIsOK_show_Meter(double dCurrValue, double dVolValue)
        {
            //判断是否采样成功
            string strError= fucIsOK_show_Meter(dCurrValue, dVolValue);
            return string.IsNullOrWhiteSpace(strError);
        }

        private string fucIsOK_show_Meter(double dCurrValue, double dVolValue)
        {
            if (_caliDateTemp == null) return "_caliDateTemp=null";
            // Current must lie within SetValue ± dRangeVal * SeqCurrJudgePerc2 / 100. For example,
            // SetValue 5, dRangeVal 10 and 2 % give 4.8 to 5.2. Current is checked first, so only
            // the first failing check's message is returned.
            if (!CalRange.RangeInside_LR(dCurrValue, _caliDateTemp.SetValue - _caliDateTemp.dRangeVal * _configCali.SeqCurrJudgePerc2 / 100,
               _caliDateTemp.SetValue + _caliDateTemp.dRangeVal * _configCali.SeqCurrJudgePerc2 / 100)
                 )
            {
                return Resource.NotWithinTheCurrentRange;
            }
            // Voltage is judged against the fixed protection limits, not the set value.
            if (!CalRange.RangeInside_LR(dVolValue, _configCali.ProtVoltMin2, _configCali.ProtVoltMax2))
            {
                return Resource.NotWithinVoltageRange;
            }
            return "";
        }

        private void EndCaliDateResult(CaliGridDate caliDate, string strError)
        {

            caliDate.EndTime = DateTime.Now;
            // Null, empty or whitespace-only text counts as a pass.
            caliDate.bError = !string.IsNullOrWhiteSpace(strError);
            caliDate.strErr = strError;
            UpdatelistCaliGridDate(caliDate);

        }

        /// <summary>
        /// 将新增或曾经有过的采样点更新至表格中
        /// </summary>
        private void UpdatelistCaliGridDate(CaliGridDate cgd)
        {
            // Linear search for an existing row with the same key; a match is replaced in place so
            // its position is kept, and a new key is appended.
            int index = -1;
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

            // Finds the row's position after the add or replace, which is the index listeners use
            // to locate it.
            _updateLocation = _listCaliGridDate.FindIndex(f => f.AutoPrecToString() == cgd.AutoPrecToString());
            // Raised through BeginInvoke, so listeners run asynchronously and the sampling thread
            // does not wait for them.
            UpdateEvent?.BeginInvoke(null, null);
        }

        /// <summary>
        /// Creates a new exporter on each call and returns its success flag, with the reason in
        /// strError.
        /// </summary>
        public bool ExportLineSequence1(string strPath,out string strError)
        {
            ExpLineSequence expLineSequence = new ExpLineSequence(_configCali, _logInfo);
            return expLineSequence.ExportLineSequence1(_listCaliGridDate, strPath, _startLineSequenceTime, _endLineSequenceTime, out strError);
        }
    }

}
