/*
 * Talks to one networked multimeter over a TCP socket using newline-terminated SCPI text. Connect
 * opens the TcpClient. SetVoltConf and SetCurrConf write a CONF command and then an NPLC command
 * through Send, using text from MultimeterEnum. GetValue writes READ? through SendRecv, which
 * holds _writeLock while it drains stale input, sends, and polls Receive. It stops when a reply
 * ending in a newline arrives or a timeout from MultimeterEnum.GetWaitTime expires, then parses
 * the reply with ChangeDataToDecimal. Send paces every write against the shared _lastSendTime.
 * Failures are logged and returned as false, null or zero instead of thrown.
 */
using System;
using System.Linq;
using System.Text;

namespace DorveMex
{
    public class KeySight_34461A : IMultimeter
    {
        #region 成员变量
        /// <summary>
        /// Only SendRecv takes this lock, so two request/reply exchanges cannot interleave their
        /// drain, write and read steps. SetConf and SetNPLC call Send directly without it.
        /// </summary>
        private readonly object _writeLock = new object();
        private string _ip = string.Empty;
        private int _port = 5025;
        private System.Net.Sockets.TcpClient _tcpClient = null;
        /// <summary>
        /// Holds the time of the last completed write, or of Connect. Send measures the gap since
        /// this moment to decide how long to sleep.
        /// </summary>
        private DateTime _lastSendTime = DateTime.MinValue;
        /// <summary>
        /// Send sleeps before each write according to this value; zero or a negative value means no
        /// sleep at all.
        /// </summary>
        private int _senIntervalTime = 50; // 发送数据的间隔时间 ms,防止对万用表字符串丢失
        /// <summary>
        /// SCPI query for one reading. The reply is a single line, and SendRecv treats its trailing
        /// newline as the end of the answer.
        /// </summary>
        private const string ReadCmd = "READ?\n";

        /// <summary>
        /// Used only to identify this meter in log messages.
        /// </summary>
        private string _id = string.Empty; // IP:Port


        private string _serialNumber = string.Empty;
        /// <summary>
        /// 序列号   一般为条码
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        /// <summary>
        /// True when SerialNumber holds any non-whitespace text; null, empty or blank gives false.
        /// </summary>
        public bool HasAssetNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serialNumber))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private string _assetNumber = string.Empty;
        /// <summary>
        /// 资产编号
        /// </summary>
        public string AssetNumber
        {
            get { return _assetNumber; }
            set { _assetNumber = value; }
        }
        #endregion 成员变量

        #region 属性

        public string Ip
        {
            get { return _ip; }
        }

        public int Port
        {
            get { return _port; }
        }

        public int SendIntervalTime
        {
            get { return _senIntervalTime; }
            set { _senIntervalTime = value; }
        }

        public MultimeterEnum.MeterTypes MeterType
        {
            get { return MultimeterEnum.MeterTypes.KeySight_34461A; }
        }

        /// <summary>
        /// Relies on TcpClient.Connected, which reflects the socket state as of its last operation.
        /// A link that dropped silently can still read true until a write or read fails.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if ((_tcpClient != null) && _tcpClient.Connected)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion 属性

        #region 构造
        /// <summary>
        /// Only records the address and the default port 5025; no socket is opened until Connect.
        /// _id becomes the address, a colon and the port.
        /// </summary>
        public KeySight_34461A(string strIP)
        {
            _ip = strIP;
            _port = 5025;
            _tcpClient = null;

            _id = strIP + ":" + this._port.ToString();
        }

        public KeySight_34461A(string strIP, int nPort)
        {
            _ip = strIP;
            _port = nPort;
            _tcpClient = null;

            _id = strIP + ":" + this._port.ToString();
        }
        #endregion 构造

        #region Net 外部SCPI接口
        /// <summary>
        /// Returns at once when already connected, so repeated calls keep the existing socket. The
        /// TcpClient constructor connects synchronously and throws on an unreachable host or
        /// refused port; that exception is logged and becomes false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (IsConnected) // 已经连接,无需重复连接
                {
                    return true;
                }

                _tcpClient = new System.Net.Sockets.TcpClient(_ip, _port);
                // Starting the pacing clock here makes the first Send after connecting be paced as
                // if a write had just happened.
                _lastSendTime = DateTime.Now;
                return IsConnected;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }
        #endregion 外部SCPI接口

        #region Net 内部接口
        /// <summary>
        /// Returns false without writing for null or empty data or when there is no connection.
        /// Otherwise it sleeps n ms first. n starts at the full interval and is cut to the
        /// remainder only when the last write was less than one interval ago. With the default 50
        /// ms, a last write 20 ms ago gives a 30 ms sleep. A last write 100 ms ago leaves n at 50,
        /// so the sleep is 50 ms, and a zero or negative gap also gives 50.
        /// </summary>
        protected bool Send(byte[] data)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    return false;
                }

                if (!IsConnected)
                {
                    return false;
                }

                int n = _senIntervalTime;
                double dTemp = (System.DateTime.Now - _lastSendTime).TotalMilliseconds; // 上较最近发送数据的间隔时间
                if ((dTemp > 0) && (dTemp < _senIntervalTime))
                {
                    n = (int)(_senIntervalTime - dTemp);
                }

                if (n > 0)
                {
                    System.Threading.Thread.Sleep(n);
                }

                _tcpClient.GetStream().Write(data, 0, data.Length);
                // Stamped after the write finishes, so the next gap is measured from the end of
                // this write.
                _lastSendTime = DateTime.Now;
                return true;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(string.Format("向万用表{0}发送数据异常:{1}", _id, ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Non-blocking poll: returns null when there is no socket or no bytes are buffered.
        /// Otherwise it reads at most the bytes already available, so Read does not wait for more.
        /// If Read returns fewer than Available, the array is cut to the count read. Errors are
        /// logged and give null.
        /// </summary>
        protected byte[] Receive()
        {
            try
            {
                if ((_tcpClient == null) || (_tcpClient?.Available == 0))
                {
                    return null;
                }

                int nAvailable = _tcpClient.Available;
                byte[] data = new byte[nAvailable];
                int nRead = _tcpClient.GetStream().Read(data, 0, nAvailable);
                return (nRead == nAvailable) ? data : data.Take(nRead).ToArray();
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(string.Format("从万用表{0}接收数据异常:{1}", _id, ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Returns the whole reply, or null when the write fails, the timeout passes or an
        /// exception occurs. Polling repeats every 10 ms, and each new chunk is appended. With
        /// nReceiveTimeOut 2000, a reply that never ends in a newline is abandoned after a little
        /// over 2000 ms, and its partial bytes are dropped.
        /// </summary>
        protected byte[] SendRecv(byte[] sendData, int nReceiveTimeOut)
        {
            try
            {
                lock (_writeLock)
                {
                    // Bytes still buffered from an earlier command are read away and logged first,
                    // so they cannot be taken as the start of this command's reply.
                    byte[] temData = Receive();
                    if ((temData != null) && (temData.Length != 0))
                    {
                        Common.LogFile.LogHit(string.Format("万用表{0}发送数据前,清空接收数据缓冲区数据:{1}", _id, Encoding.ASCII.GetString(temData)));
                    }

                    if (Send(sendData))
                    {
                        System.DateTime startTime = DateTime.Now;
                        byte[] recvData = new byte[0];
                        for (; ; )
                        {
                            byte[] temData2 = Receive();
                            if ((temData2 != null) && (temData2.Length != 0))
                            {
                                recvData = recvData.Concat(temData2).ToArray();
                                // Only the last byte of everything gathered so far is checked, so
                                // a reply split across several reads keeps growing until a chunk
                                // ends with the newline.
                                if (recvData[recvData.Length - 1] == (byte)'\n')
                                {
                                    return recvData;
                                }
                            }

                            // The deadline is checked after each read, so data that arrives right
                            // at the deadline is still taken.
                            if ((DateTime.Now - startTime).TotalMilliseconds > nReceiveTimeOut)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(string.Format("向万用表{0}发送数据异常:{1}", _id, ex.ToString()));
                return null;
            }
        }
        #endregion Net 内部接口

        #region 数据转换
        /// <summary>
        /// Parses one reply line into a decimal. The one exact string compared first, trailing
        /// newline included, returns zero without parsing. Text containing an uppercase 'E' goes
        /// through decimal.Parse with NumberStyles.Float, which accepts a sign, an exponent and the
        /// trailing newline as whitespace; "-1.5E-03\n" gives -0.0015. Other text goes through
        /// double.TryParse, and unparsable text yields zero. An OverflowException from either
        /// branch returns zero without a log entry.
        /// </summary>
        private Decimal ChangeDataToDecimal(string strData)
        {
            try
            {
                if (strData == "+9.90000000E+37\n")
                {
                    return decimal.Zero;
                }
                else
                {
                    // 转为Double转为Decimal
                    Decimal d = new Decimal(0, 0, 0, false, 1);
                    if (strData.Contains("E"))
                    {
                        d = Convert.ToDecimal(decimal.Parse(strData, System.Globalization.NumberStyles.Float));
                    }
                    else
                    {
                        double dTem = 0;
                        double.TryParse(strData, out dTem);
                        d = Convert.ToDecimal(dTem);
                    }

                    return d;
                }
            }
            catch (System.OverflowException)
            {
                return decimal.Zero;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return decimal.Zero;
            }
        }
        #endregion 数据转换

        #region SCPI发送以及接收命令
        /// <summary>
        /// 发送设置万用表配置命令
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="et"></param>
        /// <param name="rt"></param>
        /// <returns></returns>
        public string GetWriteCmdConf(MultimeterEnum.MeasureTypes mt, MultimeterEnum.ElectricityTypes et, MultimeterEnum.RangeTypes rt)
        {
            try
            {
                return $"CONF:{MultimeterEnum.TextCmd(mt)}:{MultimeterEnum.Text(et)} {MultimeterEnum.TextCmd(rt)}\n";
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds an NPLC command; Curr, DC and NPLC_100 give "CURR:DC:NPLC 100\n".
        /// </summary>
        public string GetWriteStrCmdNPLC(MultimeterEnum.MeasureTypes mt, MultimeterEnum.ElectricityTypes et, MultimeterEnum.NplcTypes nt)
        {
            try
            {
                return $"{MultimeterEnum.TextCmd(mt)}:{MultimeterEnum.Text(et)}:NPLC {MultimeterEnum.Text(nt)}\n";
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        #region 万用表设置配置
        /// <summary>
        /// Write-only: no reply is read, so the result only tells whether the bytes were written.
        /// </summary>
        public bool SetConf(MultimeterEnum.MeasureTypes mt, MultimeterEnum.ElectricityTypes et, MultimeterEnum.RangeTypes rt)
        {
            try
            {
                // 发送配置命令
                string strCmd = GetWriteCmdConf(mt, et, rt); // "CONF:VOLT:DC 1.2\n"
                if (string.IsNullOrWhiteSpace(strCmd))
                {
                    Common.LogFile.LogErr("获取万用表设置CONF指令失败!");
                    return false;
                }

                return this.Send(Encoding.Default.GetBytes(strCmd));
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置万用表NPLC命令
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="et"></param>
        /// <param name="nt"></param>
        /// <returns></returns>
        public bool SetNPLC(MultimeterEnum.MeasureTypes mt, MultimeterEnum.ElectricityTypes et, MultimeterEnum.NplcTypes nt)
        {
            try
            {
                // 发送NPLC命令
                string strCmdNPLC = GetWriteStrCmdNPLC(mt, et, nt); // "VOLT:DC:NPLC 10\n"
                if (string.IsNullOrWhiteSpace(strCmdNPLC))
                {
                    Common.LogFile.LogErr("获取万用表设置NPLC指令失败!");
                    return false;
                }

                return this.Send(Encoding.Default.GetBytes(strCmdNPLC));
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置万用表电压配置
        /// </summary>
        /// <param name="rt"></param>
        /// <param name="nt"></param>
        /// <param name="et"></param>
        /// <returns></returns>
        public bool SetVoltConf(MultimeterEnum.RangeTypes rt, MultimeterEnum.NplcTypes nt, MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC)
        {
            try
            {
                // 发送配置配置
                if (!SetConf(MultimeterEnum.MeasureTypes.Volt, et, rt))
                {
                    return false;
                }

                // 发送配置NPLC
                return SetNPLC(MultimeterEnum.MeasureTypes.Volt, et, nt);
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Current counterpart of SetVoltConf, with the same CONF-then-NPLC order and early stop.
        /// </summary>
        public bool SetCurrConf(MultimeterEnum.RangeTypes rt, MultimeterEnum.NplcTypes nt, MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC)
        {
            try
            {
                // 发送配置配置
                if (!SetConf(MultimeterEnum.MeasureTypes.Curr, et, rt))
                {
                    return false;
                }

                // 发送配置NPLC
                return SetNPLC(MultimeterEnum.MeasureTypes.Curr, et, nt);
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }
        #endregion 万用表设置配置

        /// <summary>
        /// The NPLC argument only picks the reply timeout, using GetWaitTime with the default
        /// KeySight_34461A timings; NPLC_10 gives 2000 ms. It does not change the instrument's
        /// setting. Any non-empty reply returns true, even when parsing fell back to zero. On
        /// failure dValue stays 0 and the result is false.
        /// </summary>
        public bool GetValue(MultimeterEnum.NplcTypes t, out double dValue)
        {
            dValue = 0;
            try
            {
                int nTime = MultimeterEnum.GetWaitTime(t);
                byte[] data = SendRecv(Encoding.Default.GetBytes(ReadCmd), nTime);
                if ((data != null) && (data.Length > 0))
                {
                    decimal dTem = ChangeDataToDecimal(Encoding.Default.GetString(data));
                    dValue = (double)dTem;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return false;
            }
        }
        #endregion SCPI发送以及接收命令

        /// <summary>
        /// Closes and forgets the socket. Calling it again, or before Connect, only sets _tcpClient
        /// to null, and a later Connect opens a new socket.
        /// </summary>
        public void Disconnect() // SCPI结束命令
        {
            try
            {
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                }

                _tcpClient = null;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
            }
        }

    }
}
