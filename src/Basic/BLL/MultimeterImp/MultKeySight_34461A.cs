/*
 * Talks to a multimeter over a TCP socket using text commands, and gets the replies through a
 * receive event. Config picks a voltage or current range from the channel's box and the
 * calibration settings, then sends it through CaliDVConfig or CaliDCConfig. Every TcpSend clears
 * the shared _strRecv field, and _TcpNega_ClientAppEvent fills it when a reply arrives.
 * GetMultValue sends a read query and polls that field until a reply comes or a timeout set by the
 * precision runs out, and GetMultValueThread loops on it into _dActualMultValue. Connect must run
 * first to create the client, and Stop unhooks the event and stops receiving.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;

namespace DorveMex.BLL
{
    /// <summary>
    /// 直连万用表(KeySight 34461A调试直连万用表)命令说明:
    ///  1 设备与电脑连接时最好使用直连线
    ///  2 设备之前的VISA软件建议不要安装    
    /// </summary>
    public class MultKeySight_34461A : MultimeterImp 
    { 
        /// <summary>
        /// TCP client that Connect creates when there is none or it is disconnected; GetMultValue
        /// replaces it when it reports isBreak.
        /// </summary>
        private TcpNega _TcpNega;
        /// <summary>
        /// Latest reply text; it is volatile because the receive event writes it while polling
        /// threads read it, and null means no reply has arrived since the last send.
        /// </summary>
        private volatile string _strRecv;
        /// <summary>
        /// Address saved by Connect so GetMultValue can rebuild the client; while it is null, no
        /// reconnect is attempted.
        /// </summary>
        private string _multiBoxIP;

        /// <summary>
        ///  大套多通道用表类构造
        /// </summary>
        /// <param name="configCali">校准配置</param>
        /// <param name="caliFunction">校准功能</param>
        /// <param name="logInfo">日志打印机</param>
        public MultKeySight_34461A(Common.Cail.CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
                                             :base(configCali,caliFunction,logInfo)
        {
        }

        /// <summary>
        /// Voltage calibration sizes the range from the box's maximum voltage range. Current
        /// calibration reads current directly when IsGetDCI is set; otherwise it reads a voltage
        /// whose range comes from the box current range and the split-flow value.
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
                if (_configCali.IsGetDCI)
                {//获取电流量程
                    var meterCurrRange = GetAppropMeterCurRange(caliChl.Box.GetBoxCurrRangeVal(nRangeIndex));
                    CaliDCConfig(meterCurrRange, _configCali.DVPrecision);
                }
                else
                {//获取电压量程
                    var boxCaliRangeVal = caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    // The split-flow value comes from the tool box and the multimeter box at the
                    // tool range index and channel, and with the current range it fixes the
                    // voltage range to select.
                    var dSplitflow = GetSplitFlow(toolBox, multiBox, nToolRangeIndex, caliChl.ChlID);
                    var meterVolRange = GetAppropMeterVoltRange(boxCaliRangeVal, dSplitflow);
                    CaliDVConfig(meterVolRange, _configCali.DVPrecision);
                }
            }
        }        

        /// <summary>
        /// Checks in this order: voltage type, then no-tool shunt reading, then the caller's
        /// split-flow flag, then direct current reading.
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
                    var boxCaliRangeVal=caliChl.Box.GetBoxCurrRangeVal(nRangeIndex);
                    // Impedance configured for this range index; with the box current range it
                    // sizes the voltage range read across the shunt.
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

        /******************************万用表命令通讯部分*****************************/
        public override bool Connect(CailBox multiBox)
        {
            /********TCP********/
            if (_TcpNega == null||!_TcpNega.IsTcpConnect)
            {
                _multiBoxIP = multiBox.conMultIP;
                // A connected client is reused as is; a new one starts receiving and then gets the
                // reply handler attached.
                _TcpNega = new TcpNega(multiBox.conMultIP, 5025);
                _TcpNega.StartRecv();
                _TcpNega.ClientAppEvent += new TcpNega.appMsg(_TcpNega_ClientAppEvent);
            }
            // Polls up to 60 times at 50 ms, about 3 seconds, and then throws with the IP instead
            // of returning false.
            for (int i = 0; i < 60; i++)
            {
                if (_TcpNega != null && _TcpNega.IsTcpConnect)
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            throw new Exception(string.Format(Resource1.IPTcpCantConnect,multiBox.conMultIP));
        }

        public bool GetMultValue(out double dMultValue)
        {
            dMultValue = 0;
            // Returns false with 0 when no reply arrives in time, and true with the parsed value
            // otherwise.
            TcpSend("READ?\n");
            decimal dc;
            // TcpSend has already paused 50 ms, so a reply that came during that pause skips the
            // wait.
            if (_strRecv == null)
            {
                var ctsTimeout = new CancellationTokenSource();
                // Background spin that ends when a reply lands or the token is cancelled; waiting
                // on it with a limit gives the timeout.
                Task taskTimeout = Task.Run(() =>
                {
                    while (_strRecv == null && !ctsTimeout.IsCancellationRequested)
                    {
                        Thread.Sleep(1);
                    }
                });
                // Broken link: builds a new client on the saved address and attaches the handler
                // again.
                if (_multiBoxIP != null&&_TcpNega.isBreak)
                {
                    _logInfo.SendTip(Leaver.Normal,string.Format(Resource1.IPTcpCantConnect+","+Resource.reconnect,_multiBoxIP));
                    _TcpNega = new TcpNega(_multiBoxIP, 5025);
                    _TcpNega.StartRecv();
                    _TcpNega.ClientAppEvent += new TcpNega.appMsg(_TcpNega_ClientAppEvent);
                }
                // Wait limit follows precision: 7000 ms for five digits, 2000 ms for four, 1200 ms
                // for anything else.
                if (_configCali.DVPrecision == CailEnum.MeterPrecision.FiveDigit)
                {
                    taskTimeout.Wait(7000);
                }
                else if (_configCali.DVPrecision == CailEnum.MeterPrecision.FourDigit)
                {
                    taskTimeout.Wait(2000);
                }
                else
                {
                    taskTimeout.Wait(1200);
                }
                // Cancels the spin task when Wait gave up before a reply came.
                ctsTimeout.Cancel();
            }
            /********TCP********/
            if (_strRecv == null)
            {
                _logInfo.SendTip(Leaver.Normal,Resource.DirConneMultiTimedOut);
                return false;
            }
            dc = ChangeDataToD(_strRecv);
            dMultValue = (double)dc;
            return true;
        }

        public override void Stop()
        {
            // Removing a newly built delegate works because delegate equality compares target and
            // method. StopMeasurement from the base class runs last.
            _TcpNega?.StopRecvThread();
            if (_TcpNega != null)
            {
                _TcpNega.ClientAppEvent -= new TcpNega.appMsg(_TcpNega_ClientAppEvent);
            }
            StopMeasurement();
        }
        /// <summary>
        /// 设置电压指令
        /// </summary>
        /// <param name="mvr">万用表电压量程</param>
        /// <param name="mp">万用表精度</param>
        public void CaliDVConfig(CailEnum.MeterVolRange mvr, CailEnum.MeterPrecision mp)
        {
            // With IsCESixDev the configure command carries no range argument; otherwise the range
            // enum's value is appended. Integration time is always sent as a second command.
            if (_configCali.IsCESixDev)
            {
                var msg2 = "CONF:VOLT:DC \n";
                TcpSend(msg2);
            }
            else
            {
                var str = String.Format("CONF:VOLT:DC {0}\n", mvr.GetValue());
                TcpSend(str);
            }
            var strNPLC = String.Format("VOLT:DC:NPLC {0}\n", mp.GetValue());
            TcpSend(strNPLC);
        }
        /// <summary>
        /// 设置电流指令
        /// </summary>
        /// <param name="mcr">万用表电流量程</param>
        /// <param name="mp">万用表精度</param>
        private void CaliDCConfig(CailEnum.MeterCurrRange mcr, CailEnum.MeterPrecision mp)
        {
            if (_configCali.IsCESixDev)
            {
                var msg2 = "CONF:CURR:DC \n";
                TcpSend(msg2);
            }
            else
            {
                var str = String.Format("CONF:CURR:DC {0}\n", mcr.GetValue());
                TcpSend(str);
            }
            var strNPLC = String.Format("CURR:DC:NPLC {0}\n", mp.GetValue());
            TcpSend(strNPLC);
        }
        /// <summary>
        /// TCP发送接口
        /// </summary>
        /// <param name="str"></param>
        private void TcpSend(string str)
        {
            // Clearing before the send lets pollers treat any later value as a reply. The 50 ms
            // sleep spaces out back-to-back commands, and nothing is sent while the client is
            // null.
            _strRecv = null;
            _TcpNega?.Send(Encoding.Default.GetBytes(str));           
            Thread.Sleep(50);
        }
        /// <summary>
        /// TCP客户端接收事件函数
        /// </summary>
        /// <param name="msg"></param>
        void _TcpNega_ClientAppEvent(byte[] msg)
        {
            // Decodes the whole message with Encoding.Default, trailing newline included, and
            // overwrites any earlier reply.
            _strRecv = Encoding.Default.GetString(msg);
        }
        /// <summary>
        /// 万用表获取值换算
        /// </summary>
        /// <param name="strData"></param>
        decimal ChangeDataToD(string strData)
        {
            try
            {
                // Only this exact reply, newline included, maps to 0.
                if (strData == "+9.90000000E+37\n")
                {
                    return 0;
                }
                else
                {
                    decimal dNum = 0.0M;
                    // Exponent text is parsed as decimal with Float style, which allows the
                    // trailing newline, so "+1.23450000E-03\n" gives 0.0012345. Other text goes
                    // through double.TryParse, which leaves 0 on failure.
                    if (strData.Contains("E"))
                    {
                        dNum = Convert.ToDecimal(Decimal.Parse(strData, System.Globalization.NumberStyles.Float));
                    }
                    else
                    {
                        double dNum1 = 0;
                        double.TryParse(strData, out dNum1);
                        dNum = Convert.ToDecimal(dNum1);
                    }
                    return dNum;
                }
            }
            catch (OverflowException)
            {
                // Values outside decimal's range give 0 without logging, and any other exception
                // is logged and also gives 0.
                return 0;
            }
            catch (Exception ex)
            {
                LogNC.LogErr("DireConnMutl ChangeDataToD Exception:" + ex.ToString());
                return 0;
            }
        }
        /// <summary>
        /// 获取多用表数值线程函数
        /// </summary>
        protected override void GetMultValueThread()
        {
            // Runs until the thread is aborted. A timed-out read stores 0, because GetMultValue
            // sets its output to 0 before returning false. Any other exception ends the loop after
            // it is logged.
            try
            {
                while (true)
                {
                    double dMultValue = 0;
                    GetMultValue(out dMultValue);
                    _dActualMultValue = dMultValue;
                }
            }
            catch (ThreadAbortException)
            {//线程被Abort,正常退出,no handle
            }
            catch (Exception ex)
            {
                LogNC.LogErr("DireConnMutl GetMultValueThread Exception:" + ex.ToString());
            }
        }
    }
}
