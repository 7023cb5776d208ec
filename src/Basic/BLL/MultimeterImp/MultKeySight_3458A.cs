/*
 * Drives a multimeter through VISA formatted I/O. Connect opens a session from the configured
 * interface ID and address, clears it and sends a setup string that holds triggering. Config picks
 * the function and range from the calibration settings, and CaliDVConfig and CaliDCConfig record
 * the integration time in _CurNPLC. The reading thread sends a single trigger, reads one ASCII
 * number, sleeps for a time scaled by _CurNPLC and stores the result in _dActualMultValue. Stop
 * ends measurement, then closes the session and releases the COM objects; ResourceRelease sets
 * both fields to null so the next Connect recreates them.
 */
using System;
using System.Threading;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using Ivi.Visa.Interop;

namespace DorveMex.BLL
{
    /// <summary>
    /// 万用表直连类
    /// 校准系统通过该类与KeySight 3458型万用表通信,进行校准/监视
    /// 该类基于Ivi.Visa.Interop.11.3.0 接口开发
    /// </summary>
    public class MultKeySight_3458A : MultimeterImp
    {
        /// <summary>
        /// 多用表管理器
        /// </summary>
        ResourceManager _ResourceManager;
        /// <summary>
        /// 格式化的输入输出
        /// </summary>
        FormattedIO488 _MultimeterImp;
        /// <summary>
        /// 当前NPLC,默认1
        /// </summary>
        double _CurNPLC = 1;
        /// <summary>
        /// 大套多通道用表类构造
        /// </summary>
        /// <param name="configCali">校准配置</param>
        /// <param name="caliFunction">校准功能</param>
        /// <param name="logInfo">日志打印机</param>
        public MultKeySight_3458A(Common.Cail.CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
            : base(configCali, caliFunction, logInfo)
        {
            // Both objects are created here, and Connect creates them again if ResourceRelease has
            // set them to null.
            _ResourceManager = new ResourceManager();
            _MultimeterImp = new FormattedIO488();
        }
        
        /// <summary>
        /// Checks in this order: voltage type, then no-tool shunt reading, then direct current when
        /// IsGetDCI is set; otherwise a voltage sized by the split-flow value.
        /// </summary>
        public override void Config(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType, int nToolRangeIndex)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Voltage)
            {//获取电压量程                
                var meterVolRange = GetAppropMeterVoltRange(caliChl.Box.GetBoxMaxVoltRangeVal());
                CaliDVConfig(meterVolRange, _configCali.DVPrecision);
            }
            else
            {
                if (_configCali.NoToolAutoCaliMode&&_configCali.MultReadShuntVolt)
                {//无工装模式下..采用读取分流电阻时,电压: 
                    var boxCaliRangeVal = caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    // Impedance set for this range index; with the box current range it decides
                    // the voltage range read across the shunt.
                    var dImpedanceVal = _configCali.DicNoToolImpedance[nRangeIndex];
                    var meterVolRange = GetAppropMeterVoltRange(boxCaliRangeVal, dImpedanceVal);
                    CaliDVConfig(meterVolRange, _configCali.DVPrecision);
                }
                else if (_configCali.IsGetDCI)
                {//获取电流量程
                    var meterCurrRange = GetAppropMeterCurRange(caliChl.Box.GetBoxCurrRangeVal(nRangeIndex));
                    CaliDCConfig(meterCurrRange, _configCali.DVPrecision);
                }
                else
                {//获取电压量程
                    var boxCaliRangeVal = caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    // Split-flow taken from the tool box and the multimeter box for the tool range
                    // index and channel.
                    var dSplitflow = GetSplitFlow(toolBox, multiBox, nToolRangeIndex, caliChl.ChlID);
                    var meterVolRange = GetAppropMeterVoltRange(boxCaliRangeVal, dSplitflow);
                    CaliDVConfig(meterVolRange, _configCali.DVPrecision);
                }
            }
        }

        /// <summary>
        /// Same checks as the other overload, except the caller supplies the split-flow flag and
        /// value in place of tool-box lookups.
        /// </summary>
        public override void Config(CaliChannel caliChl, int nRangeIndex, byte byCaliType, bool IsSplitflow = false, double dSplitFlow = 0)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Voltage)
            {//获取电压量程         
                var meterVolRange = GetAppropMeterVoltRange(caliChl.Box.GetBoxMaxVoltRangeVal());
                CaliDVConfig(meterVolRange, _configCali.DVPrecision);
            }
            else
            {//电流时
                if (_configCali.NoToolAutoCaliMode && _configCali.MultReadShuntVolt)
                {//无工装模式下..采用读取分流电阻时,电压: 
                    var boxCaliRangeVal = caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    var dImpedanceVal = _configCali.DicNoToolImpedance[nRangeIndex];
                    var meterVolRange = GetAppropMeterVoltRange(boxCaliRangeVal, dImpedanceVal);
                    CaliDVConfig(meterVolRange, _configCali.DVPrecision);
                }
                else if (IsSplitflow)
                {
                    var boxCaliRangeVal = caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    var meterVolRange = GetAppropMeterVoltRange(boxCaliRangeVal, dSplitFlow);
                    CaliDVConfig(meterVolRange, _configCali.DVPrecision);
                }
                else
                {
                    if (_configCali.IsGetDCI)
                    {//获取电流量程
                        var meterCurrRange = GetAppropMeterCurRange(caliChl.Box.GetBoxCurrRangeVal(nRangeIndex));
                        CaliDCConfig(meterCurrRange, _configCali.DVPrecision);
                    }
                    else
                    {//获取电流量程
                        var meterCurrRange = GetAppropMeterCurRange(caliChl.Box.GetBoxCurrRangeVal(nRangeIndex));
                        CaliDCConfig(meterCurrRange, _configCali.DVPrecision);
                    }
                }
            }
        }

        /// <summary>
        /// 设置电压量程/精度指令
        /// </summary>
        /// <param name="mvr">万用表电压量程</param>
        /// <param name="mp">万用表精度</param>
        private void CaliDVConfig(CailEnum.MeterVolRange mvr, CailEnum.MeterPrecision mp)
        {
            // Stores the integration time before writing so that reading pacing follows the latest
            // configuration. Function, range and integration time go in one write joined by ";".
            _CurNPLC = mp.GetValue();
            var sCmd = String.Format("FUNC DCV {0};", mvr.GetValue());
            sCmd += String.Format("NPLC {0}", _CurNPLC);
            _MultimeterImp.WriteString(sCmd);
        }
        /// <summary>
        /// 设置电流量程/精度指令
        /// </summary>
        /// <param name="mcr">万用表电流量程</param>
        /// <param name="mp">万用表精度</param>
        private void CaliDCConfig(CailEnum.MeterCurrRange mcr, CailEnum.MeterPrecision mp)
        {
            _CurNPLC = mp.GetValue();
            var sCMD = String.Format("FUNC DCI {0};", mcr.GetValue());
            sCMD += String.Format("NPLC {0}", _CurNPLC);
            _MultimeterImp.WriteString(sCMD);
        }

        /******************************万用表命令通讯部分*****************************/
        public override bool Connect(CailBox multiBox)
        {
            try
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new ResourceManager();
                }
                if (_MultimeterImp == null)
                {
                    _MultimeterImp = new FormattedIO488();
                }
                // Builds an address of the form "<interface>::<address>::INSTR" from the
                // calibration configuration.
                var strAddress = string.Format("{0}::{1}::INSTR", _configCali.VISA_InterfaceID, _configCali.VISA_Address);
                // Termination character 13 is carriage return; enabling it makes reads stop there.
                var accessMode = @"TerminationCharacter = 13 ; TerminationCharacterEnabled = TRUE";
                // Opens without a lock and with a 3000 ms open timeout.
                _MultimeterImp.IO = (IMessage)_ResourceManager.Open(strAddress, AccessMode.NO_LOCK, 3000, accessMode);
                // Clears the device before the setup string so earlier state does not affect it.
                _MultimeterImp.IO.Clear();
                // Setup asks for one reading per trigger, holds the trigger and sets ASCII output;
                // GetMultValue then sends a single trigger before each numeric read.
                var strCMD = "PRESET NORM;";
                strCMD += "NRDGS 1,AUTO;";
                strCMD += "TARM AUTO;";
                strCMD += "TRIG HOLD;";
                strCMD += "MEM FIFO;";
                strCMD += "MFORMAT DINT;";
                strCMD += "OFORMAT ASCII;";
                _MultimeterImp.WriteString(strCMD);
                return true;
            }
            catch (Exception ex)
            {
                // On any failure it logs, releases whatever was created and returns false rather
                // than throwing.
                _logInfo.SendTip(Leaver.IMP, "MultKeySight_3458A::Connect Exception:" + ex.Message);
                ResourceRelease();
                return false;
            }
        }
        /// <summary>
        /// 获取万用表值线程函数
        /// </summary>
        protected override void GetMultValueThread()
        {
            // Loops until the thread is aborted; failed reads store 0.
            try
            {
                while (true)
                {
                    double dMultValue;
                    GetMultValue(out dMultValue);
                    _dActualMultValue = dMultValue;
                }
            }
            catch (ThreadAbortException)
            {//线程被Abort,正常退出,no handle
            }
            catch (Exception ex)
            {
                LogNC.LogErr("MultKeySight_3458A::GetMultValueThread Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Errors set the output to 0 and are logged instead of thrown, so the reading loop keeps
        /// running.
        /// </summary>
        private void GetMultValue(out double dMultValue)
        {
            try
            {
                _MultimeterImp.WriteString("TRIG SGL");
                dMultValue = (double)_MultimeterImp.ReadNumber(IEEEASCIIType.ASCIIType_R8);
                // Pause after each read: NPLC below 0.2 sleeps 2 ms and then 20 ms, because the
                // second check is separate; up to 1 sleeps 20 ms; up to 10 sleeps 200 ms; above 10
                // sleeps 2000 ms.
                if (_CurNPLC < 0.2)
                {
                    Thread.Sleep(2);
                }
                if (_CurNPLC <= 1)
                {
                    Thread.Sleep(20);
                }
                else if (_CurNPLC <= 10)
                {
                    Thread.Sleep(200);
                }
                else
                {
                    Thread.Sleep(2000);
                }
            }
            catch (ThreadAbortException)
            {
                dMultValue = 0;
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.IMP, "MultKeySight_3458A::GetMultValue Exception:" + ex.Message);
                dMultValue = 0;
            }
        }

        public override void Stop()
        {
            // Measurement is stopped through the base class before the session and COM objects are
            // released.
            StopMeasurement();
            ResourceRelease();
        }

        private void ResourceRelease()
        {
            try
            {
                // COM objects are released only when a session was opened, but the finally block
                // sets both fields to null even if Close throws.
                if (_MultimeterImp != null)
                {
                    if (_MultimeterImp.IO != null)
                    {
                        _MultimeterImp.IO.Close();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_MultimeterImp);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_ResourceManager);
                    }
                }
            }
            catch (Exception ex)
            {
                _logInfo.SendTip(Leaver.IMP, "MultKeySight_3458A::ResourceRelease Exception:" + ex.Message);
            }
            finally
            {
                _ResourceManager = null;
                _MultimeterImp = null;
            }
        }
    }
}
