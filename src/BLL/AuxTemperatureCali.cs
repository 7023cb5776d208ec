/*
 * Runs an auxiliary temperature calibration over a list of channels. StartLine connects to the
 * temperature tool at the box's IP and builds the point list with GetListCaliPointValue. For each
 * channel it occupies the channel, then for each point drives the tool to the set value, samples
 * and records the result. It then shuts and releases the channel and waits before the next one.
 * Each result goes through EndCaliDateResult into listCaliGridDate, and UpdateEvent is raised.
 * _caliDateTemp, the point in progress, is shared with the sample callback that formats status
 * text for actAutoCaliSamp.
 */
using Common;
using Common.Cail;
using ComMySql;
using Common.Log;
using Network;
using BTSDALib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Data;
using static Common.Cail.CailEnum;
using System.Windows.Forms;

namespace DorveMex.BLL
{
    /// <summary>
    /// 辅助校准 温度采集校准
    /// </summary>
    public class AuxTemperatureCali
    {
        #region 属性

        private Common.Cail.CaliSystemConfig _configCali; /// NWCali配置 配置文件 及界面控件
        List<Client> _listClient;
        ITipLog _logInfo;
        ChlOperation _chlQccupy;
        CaliFunction _caliFunction;
        Sample _sample;
        TemperatureCaliTool _TemperatureCaliTool;
        /// <summary>
        /// Result rows, at most one per AutoPrecToString key; a new result for the same key
        /// replaces the old row in place.
        /// </summary>
        List<CaliGridDate> _listCaliGridDate = new List<CaliGridDate>();
        /// <summary>
        /// Index in listCaliGridDate of the row written last, set just before UpdateEvent is
        /// raised.
        /// </summary>
        int _updateLocation;

        public List<CaliGridDate> listCaliGridDate { get => _listCaliGridDate; set => _listCaliGridDate = value; }
        public CaliSystemConfig configCali { get => _configCali; set => _configCali = value; }
        public event Action<string> actAutoCaliSamp;
        public int UpdateLocation { get => _updateLocation; set => _updateLocation = value; }
        public Action UpdateEvent;
        /// <summary>
        /// Point being sampled; set per point in StartLine and read by the sample callback, which
        /// does nothing while it is null.
        /// </summary>
        CaliGridDate _caliDateTemp;
        #endregion

        #region 构造函数
        public AuxTemperatureCali(List<Client> listClient, CaliSystemConfig torsalixConfig, CaliFunction caliFunction, ITipLog logInfo)
        {
            _configCali = torsalixConfig;
            _caliFunction = caliFunction;
            _listClient = listClient;
            _logInfo = logInfo;
            _TemperatureCaliTool = new TemperatureCaliTool(_configCali, _logInfo);
            _sample = new Sample(configCali, _caliFunction, _logInfo, false, null);
            // The sample's temperature event is routed here with a fixed 0 as the second argument,
            // which the handler does not read.
            _sample.actSampleEventForTemp += t => _sample_actSampleEvent(t, 0);
            _chlQccupy = new ChlOperation(torsalixConfig, listClient, _caliFunction, logInfo);
        }

        private void _sample_actSampleEvent(double tempValue, double arg2)
        {
            if (_caliDateTemp == null)
                return;
            // Switches the calling thread's language to the configured one, so the resource
            // strings below match the UI.
            CaliCallMethod.ThreadUpdateLanguage(Thread.CurrentThread, _configCali);
            string str = "----------------" + Common.Resource.Resource.status + "----------------\r\n";
            str += string.Format(Common.Resource.Resource.CaliType + "：{0} ---- {1}\r\n", CaliType.Text(CaliType.eStepType.AuxTemp), Math.Round(_caliDateTemp.SetValue, 2).ToString("f2") + "℃");
            // precIndex is zero-based, so +1 shows the first point as 1.
            str += string.Format(Common.Resource.Resource2.CalibrationChannelNumberChannelPoint + "\r\n", _caliDateTemp.caliChl.ChlID, (_caliDateTemp.precIndex + 1));
            str += "----------------" + Common.Resource.Resource.Sampling + "----------------\r\n";
            str += $"采样值:{ Math.Round(tempValue, 2).ToString("f2") + "℃"}";
            actAutoCaliSamp?.Invoke(str);
        }

        #endregion

        public void StartLine(List<CaliChannel> listCaliChl, CailBox tempBox)
        {
            CaliChannel occupiedChl = null;
            try
            {
                _logInfo.SendTip(Leaver.I, Common.Resource.Resource.StartTempCali);
                // A failed connection returns before any channel is occupied, so nothing needs
                // releasing.
                if (!_TemperatureCaliTool.Connect(tempBox.conTempIP))
                    return;
                List<PrecisionPoint> _listCaliPointValue = GetListCaliPointValue();
                foreach (CaliChannel chl in listCaliChl)
                {
                    // An occupy failure ends the whole run, not just this channel.
                    if (!_chlQccupy.Qccupy(chl))
                    {
                        _logInfo.SendTip(Leaver.E, string.Format(Common.Resource.Resource1.FailToOccupyChannelEndTypeOfCalibration, chl.ToString()));
                        return;
                    }
                    // Remembered so the catch block can shut and release a channel left occupied
                    // by an exception.
                    occupiedChl = chl;
                    int indPoints = 0;
                    foreach (PrecisionPoint cpt in _listCaliPointValue)
                    {
                        _caliDateTemp = CaliCallMethod.GetInitCaliDate(chl, tempBox, 0, indPoints, 0x51, cpt.dValue);
                        _caliDateTemp.StartTime = DateTime.Now;
                        _TemperatureCaliTool.SetTempValue(cpt.dValue);
                        // Sampling fills _caliDateTemp through ref, including ShowValue, which is
                        // checked next.
                        _sample.DlgSampleMr_TempCali(ref _caliDateTemp, out string strErr);
                        // Tolerance is 1 ℃ either side: set 25 and read 26.3 gives 1.3, which is
                        // flagged. A difference of exactly 1 passes.
                        if (Math.Abs(cpt.dValue - _caliDateTemp.ShowValue) > 1)
                        {
                            _caliDateTemp.strErr = Common.Resource.Resource.JudgmentExceedsAccuracy;
                        }
                        // Called for every point, pass or fail, so each point gets a row.
                        EndCaliDateResult(_caliDateTemp);
                        indPoints++;
                    }
                    _chlQccupy.ChlShut(chl);
                    if (!_chlQccupy.Release(chl))
                    {
                        _logInfo.SendTip(Leaver.E, string.Format(Common.Resource.Resource1.QccupyReleaseFailedEndAdjus, chl.ToString()));
                    }
                    // Cleared after release so a later exception doesn't shut and release this
                    // channel again.
                    occupiedChl = null;
                    int _waitTime = ToolWaitTime.GetChlSwitchWaitTime(_configCali);
                    _logInfo.SendTip(Leaver.I, string.Format(Common.Resource.Resource2.ChannelSwitchingWaitingTimeBetweenChannelsMs, chl.ToString(), _waitTime));
                    // Blocks the calling thread for the configured switch time after every
                    // channel, including the last.
                    System.Threading.Thread.Sleep(_waitTime);
                }
                _TemperatureCaliTool.Close();
            }
            catch (Exception ex)
            {
                LogNC.LogErr("LineSequence Exception:" + ex.ToString());
                _logInfo.SendTip(Leaver.E, ex.Message);
                try
                {
                    if (occupiedChl != null)
                    {
                        _chlQccupy.ChlShut(occupiedChl);
                        _chlQccupy.Release(occupiedChl);
                    }
                    _TemperatureCaliTool.Close();
                }
                catch (Exception exClean)
                {
                    LogNC.LogErr("LineSequence Exception:" + exClean.ToString());
                }
            }
        }

        public List<PrecisionPoint> GetListCaliPointValue()
        {
            List<PrecisionPoint> _listCaliPointValue = new List<PrecisionPoint>();
            // Any select type other than Standard or Custom yields an empty list. Channels are
            // then occupied, shut and released with no points sampled.
            if (_configCali.precisionSelectType == SelectType.Standard)
            {
                List<double> valueList = new List<double>() { -40, -20, 0, 25, 45, 60, 85 };
                foreach (var prec in valueList)
                {
                    PrecisionPoint precPoint = new PrecisionPoint();
                    precPoint.IsSelect = true;
                    precPoint.CaliStepType = CaliType.eStepType.AuxTemp;
                    precPoint.nRangeID = 1;
                    // Maps the value onto a 0–100 scale over -200…260: 25 gives 225/460*100 ≈
                    // 48.91, rounded to 48.9; -40 gives 34.8.
                    var proportion = (prec + 200) / 460 * 100;
                    precPoint.dProportion = Math.Round(proportion, 1);
                    precPoint.dValue = prec;
                    _listCaliPointValue.Add(precPoint);
                }
            }
            else if (_configCali.precisionSelectType == SelectType.Custom)
            {
                // Custom points come from the configuration, keeping only selected AuxTemp entries
                // in their stored order.
                _listCaliPointValue = _configCali.listPrecisionPointCustom.Where(f => f.CaliStepType == CaliType.eStepType.AuxTemp && f.IsSelect).ToList();
            }
            return _listCaliPointValue;
        }

        /// <summary>
        /// 工件结束显示
        /// </summary>
        /// <param name="caliDate"></param>
        private void EndCaliDateResult(CaliGridDate caliDate)
        {
            caliDate.EndTime = DateTime.Now;
            // Whitespace-only error text counts as no error.
            caliDate.bError = !string.IsNullOrWhiteSpace(caliDate.strErr);
            UpdatelistCaliGridDate(caliDate);
        }

        private void UpdatelistCaliGridDate(CaliGridDate cgd)
        {
            // Rows are matched on AutoPrecToString. If several share the key, only the first is
            // replaced.
            List<CaliGridDate> caliGridlist = this._listCaliGridDate.Where(f => f.AutoPrecToString() == cgd.AutoPrecToString()).ToList();
            if (caliGridlist.Count < 1)
            {
                this._listCaliGridDate.Add(cgd);
            }
            else
            {
                this._listCaliGridDate[this._listCaliGridDate.IndexOf(caliGridlist[0])] = cgd;
            }
            // Looked up again after the insert or replace, so it points at the row just written.
            this._updateLocation = _listCaliGridDate.FindIndex(f => f.AutoPrecToString() == cgd.AutoPrecToString());
            // BeginInvoke runs the handlers asynchronously without waiting. By the time they read
            // UpdateLocation, later points may already have changed it.
            UpdateEvent?.BeginInvoke(null, null);
        }
    }
}
