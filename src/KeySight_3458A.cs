/*
 * Drives a GPIB multimeter through the VISA COM interop. Connect opens the resource built from the
 * board and address, clears its I/O and sends one setup string. SetVoltConf and SetCurrConf send
 * function, range and integration-time commands, and GetValue triggers one reading, waits a time
 * taken from the integration time, then reads it back as a double. Every device write goes through
 * Send, which refuses to write unless the connected flag is set. Disconnect closes the session,
 * releases and nulls the COM objects, and Connect recreates them on the next call.
 */
using Common;
using System;
using System.Text;
using System.Threading;
using Ivi;

namespace DorveMex
{
    /// <summary>
    /// keysight 3458a
    /// </summary>
    public class KeySight_3458A : IMultimeter
    {
        /// <summary>
        /// Sent by GetValue for each reading; the setup in Connect puts the trigger on hold, so
        /// each reading waits for this command.
        /// </summary>
        const string ReadCmd = "TRIG SGL";
        private Ivi.Visa.Interop.ResourceManager _resourceManager;
        private Ivi.Visa.Interop.FormattedIO488 _multimeterImp;
        /// <summary>
        /// Taken only in SendRecv, so one send, wait and read sequence is not interleaved with
        /// another.
        /// </summary>
        private readonly object _writeLock = new object();//发送指令锁
        private int _gpibId = 1;
        private int _address = 22;
        /// <summary>
        /// Built once in the constructors and used only in log text; setting GpibId or Address
        /// later does not change it, while Connect reads those fields directly.
        /// </summary>
        private string _id = string.Empty;
        /// <summary>
        /// Set true only when Connect's setup string is sent, and cleared by Disconnect.
        /// </summary>
        private bool _isConnected = false;
        private string _serialNumber = string.Empty;
        private string _assetNumber = string.Empty;
        public int GpibId { get { return _gpibId; } set { _gpibId = value; } }
        public int Address { get { return _address; } set { _address = value; } }

        public MultimeterEnum.MeterTypes MeterType { get { return MultimeterEnum.MeterTypes.KeySight_3458A; } }

        public string Ip { get { return string.Empty; } }

        public bool IsConnected { get { return _isConnected; } }

        public string SerialNumber { get { return _serialNumber; } set { _serialNumber = value; } }
        /// <summary>
        /// Reads _serialNumber: for example "  " or null gives false, and any non-whitespace text
        /// gives true.
        /// </summary>
        public bool HasAssetNumber {
            get
            {
                return string.IsNullOrWhiteSpace(_serialNumber) ? false : true;
            }
        }
        public string AssetNumber { get { return _assetNumber; } set { _assetNumber = value; } }

        /// <summary>
        /// Defaults to board 1, address 22; creates the COM objects but opens no session until
        /// Connect.
        /// </summary>
        public KeySight_3458A()
        {
            _resourceManager = new Ivi.Visa.Interop.ResourceManager();
            _multimeterImp = new Ivi.Visa.Interop.FormattedIO488();
            _gpibId = 1;
            _address = 22;
            _id = string.Format("GPIB{0}::{1}", _gpibId, _address);
            _isConnected = false;
        }

        /// <summary>
        /// Board and address are taken unchecked, so bad values only show up as a failed open in
        /// Connect.
        /// </summary>
        public KeySight_3458A(int nGPIB, int nAddress)
        {
            _resourceManager = new Ivi.Visa.Interop.ResourceManager();
            _multimeterImp = new Ivi.Visa.Interop.FormattedIO488();
            _gpibId = nGPIB;
            _address = nAddress;
            _id = string.Format("GPIB{0}::{1}", _gpibId, _address);
            _isConnected = false;
        }

        public bool Connect()
        {
            try
            {
                // An already connected instance returns at once without sending the setup again.
                if (IsConnected)
                {
                    return true;
                }

                // Disconnect nulls both objects, so they are recreated here to let the same
                // instance reconnect.
                if (null == _resourceManager)
                {
                    _resourceManager = new Ivi.Visa.Interop.ResourceManager();
                }
                if (null == _multimeterImp)
                {
                    _multimeterImp = new Ivi.Visa.Interop.FormattedIO488();
                }


                // For example board 1 and address 22 give "GPIB1::22::INSTR".
                string strResource = string.Format("GPIB{0}::{1}::INSTR", _gpibId, _address);
                // Reads end when character 13, a carriage return, arrives.
                string strInitOptions = "TerminationCharacter = 13 ; TerminationCharacterEnabled = TRUE";//回车符

                // Opens with a 3000 ms timeout and no lock; a failure throws into the catch below.
                _multimeterImp.IO = ((Ivi.Visa.Interop.IResourceManager3)_resourceManager).Open(strResource, Ivi.Visa.Interop.AccessMode.NO_LOCK, 3000, strInitOptions);
                _multimeterImp.IO.Clear();//清除发送缓存

                string strCmds = "PRESET NORM;";           // power on预设，非0状态;
                strCmds += "NRDGS 1,AUTO;";                // 设置测量数目为1,触发事件自动
                strCmds += "TARM AUTO;";                   // 自动触发
                strCmds += "TRIG HOLD;";                   // 多次测量保持
                strCmds += "MEM FIFO;";                   // 设置FIFO模式，测得值可以分组存放;
                strCmds += "MFORMAT DINT;";               // 内部存储格式只用于FIFO模式中，测得值可以系统转换 ;
                strCmds += "OFORMAT ASCII;";              // 测得值输出方式:ASCII or SREAL or DREAL or ASCII ;

                // Send refuses to write while the flag is false, so it is raised first and then
                // replaced by Send's result; if that send fails the flag ends false.
                _isConnected = true; // Send 只在已连接时发送
                _isConnected = Send(strCmds);
                return IsConnected;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(string.Format("万用表{0}初始化连接失败:{1}", _id, ex.ToString()));
                // Closes whatever was opened and nulls the COM objects, so a later Connect starts
                // fresh.
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// 向设备发送指令
        /// </summary>
        /// <param name="strCmd">设备发送的指令字符串</param>
        /// <returns>true:发送成功;false:发送失败</returns>
        protected bool Send(string strCmd)
        {
            try
            {
                // Empty or whitespace commands are rejected without touching the device.
                if (string.IsNullOrWhiteSpace(strCmd))
                {
                    return false;
                }
                if (false == IsConnected)
                {
                    return false;
                }

                // The true argument asks the formatter to flush and mark the end of the message.
                _multimeterImp.WriteString(strCmd, true);
                return true;
            }
            catch (Exception ex)
            {
                // Errors become false, so callers only see a failed send.
                LogFile.LogErr(String.Format("向万用表发送数据异常:{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// 从万用表接收数据
        /// </summary>
        /// <param name="bNumber">true:接收值是数字，false:接收值是字符串</param>
        /// <returns>返回设备接收内容</returns>
        protected byte[] Receive(bool bNumber = false)
        {
            try
            {
                if (false == IsConnected)
                {
                    return null;
                }

                
                {
                    if (bNumber)
                    {
                        return  BitConverter.GetBytes((double)_multimeterImp.ReadNumber(Ivi.Visa.Interop.IEEEASCIIType.ASCIIType_R8, true));
                    }
                    else
                    {
                        byte[] bytes = null;
                        // An empty or whitespace reply gives null rather than an empty array.
                        string strRecv = _multimeterImp.ReadString();
                        if (string.IsNullOrWhiteSpace(strRecv) == false)
                        {
                            bytes = System.Text.Encoding.Default.GetBytes(strRecv);
                        }
                        return bytes;
                    }
                }

            }
            catch (Exception ex)
            {
                LogFile.LogErr(string.Format("从万用表{0}接收数据异常:{1}", _id, ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// 发送接收数据
        /// </summary>
        /// <param name="strData">发送的指令字符串</param>
        /// <param name="nReceiveTime">等待设备接收数据时间,ms毫秒</param>
        /// <returns>接受到的指令字节数组</returns>
        protected byte[] SendRecv(string strData, int nReceiveTime)
        {
            try
            {
                // The lock spans send, sleep and read, so a concurrent caller waits until this
                // reading is returned.
                lock (_writeLock)
                {
                    if (Send(strData))
                    {
                        // Blocks the calling thread while holding the lock, giving the meter time
                        // to finish the reading.
                        Thread.Sleep(nReceiveTime);
                        // Always reads numerically, so the result is the 8 bytes of one double.
                        byte[] bytes = Receive(true);
                        if (null != bytes && bytes.Length > 0)
                        {
                            return bytes;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(string.Format("向万用表{0}发送数据异常:{1}", _id, ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// 设置万用表的电压配置
        /// </summary>
        /// <param name="rt">万用表量程</param>
        /// <param name="nt">积分时间</param>
        /// <param name="et">交直流设置</param>
        /// <returns>true:成功</returns>
        public bool SetVoltConf(MultimeterEnum.RangeTypes rt, 
            MultimeterEnum.NplcTypes nt, 
            MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC)
        {
            try
            {
                // Builds "FUNC <ac/dc text>V <range>;NPLC <integration text>" from the enum
                // helpers; only Send's result is returned, and no reply is read.
                string strCmd = string.Format("FUNC {0}V {1};NPLC {2}", MultimeterEnum.Text(et), MultimeterEnum.TextCmd(rt), MultimeterEnum.Text(nt));
                return Send(strCmd);
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置万用表的电流配置
        /// </summary>
        /// <param name="rt">万用表量程</param>
        /// <param name="nt">积分时间</param>
        /// <param name="et">交直流设置</param>
        /// <returns>true:成功</returns>
        public bool SetCurrConf(MultimeterEnum.RangeTypes rt, 
            MultimeterEnum.NplcTypes nt, MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC)
        {
            try
            {
                // Same as SetVoltConf but with I, selecting current instead of voltage.
                string strCmd = string.Format("FUNC {0}I {1};NPLC {2}", MultimeterEnum.Text(et), MultimeterEnum.TextCmd(rt), MultimeterEnum.Text(nt));
                return Send(strCmd);
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取万用表测量值
        /// </summary>
        /// <param name="t">万用表积分时间</param>
        /// <param name="dValue">万用表测量值</param>
        /// <returns>true:读取成功</returns>
        public bool GetValue(MultimeterEnum.NplcTypes t, out double dValue)
        {
            dValue = 0.0;
            try
            {
                // Longer integration times need a longer wait before the reading is read back.
                int nWaitTime = MultimeterEnum.GetWaitTime(t, MeterType);
                byte[] bytes = SendRecv(ReadCmd, nWaitTime);
                // Null covers not connected, failed send and failed or empty read alike; dValue
                // stays 0.0.
                if (null != bytes && bytes.Length > 0)
                {
                    // Bytes come from Receive(true), so they hold exactly one double.
                    dValue = BitConverter.ToDouble(bytes, 0);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 关闭万用表连接
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The COM objects are released only when a session exists; if Connect failed
                // before IO was set, they are just dropped in finally.
                if (null != _multimeterImp && null != _multimeterImp.IO)
                {
                    _multimeterImp.IO.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_multimeterImp);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_resourceManager);
                }
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
            }
            finally
            {
                // Runs even when Close throws, so the instance always ends disconnected with null
                // objects.
                _multimeterImp = null;

                _resourceManager = null;
                
                _isConnected = false;
            }
        }
    }
}
