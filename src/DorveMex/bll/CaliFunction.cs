/*
 * Serves as the calibration facade over one CaliCommunicateThread, turning its CailEnum.Reply
 * results into booleans, where true means PC_ReplyWork came back. Read calls are single round
 * trips. Most write calls follow a two-step protocol: send the set command, then confirm it with
 * GetCheckOperaResult, often re-polled for up to 5 seconds. Channel occupation and calibration
 * start/end also keep IsOccupy and IsStartCali flags on the CaliChannel objects returned by
 * GetCailChannel, and use them to skip commands. Some methods also write onto the CailBox itself,
 * such as CaliTime and SwitchTool_caliType.
 */
using Common.Cail;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DorveMex.BLL
{
    /// <summary>
    /// 该类为校准应用功能类
    /// </summary>
    public class CaliFunction
    {
        /// <summary>
        /// The only collaborator of this class. Every public method goes through it, so channel
        /// lookups, commands and result checks for all boxes share this one instance.
        /// </summary>
        private CaliCommunicateThread _caliCommunicateThread = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="listClient">设备端口列表</param>
        /// <param name="taskID">工控机标识ID号</param>
        public CaliFunction(List<Network.Client> listClient, int taskID)
        {
            // Built once per CaliFunction from the device client list and the task ID. The field
            // is never reassigned afterwards, so there is no way to switch to other clients
            // without creating a new CaliFunction.
            _caliCommunicateThread = new BLL.CaliCommunicateThread(listClient, taskID);
        }

        /// <summary>
        /// 得到校准通道对象
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <param name="nChlID">位置编号</param>
        /// <returns></returns>
        public Common.Cail.CaliChannel GetCailChannel(Common.Cail.CailBox box, int nChlID)
        {
            // Channel IDs here are 1-based, as the occupation bit mask and the loop in
            // QccupyAllXwjChl both assume.
            return _caliCommunicateThread.GetCailChannel(box, nChlID);
        }

        /// <summary>
        /// 判断单相机是否空闲状态
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool QueryDevWorkState(Common.Device dev)
        {
            // Any reply other than PC_ReplyWork, including a timeout or an error code, yields
            // false, so false cannot tell "busy" apart from "no answer".
            return (_caliCommunicateThread.ZWJCheckWork(dev) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 判断单相机是否处于被占用状态
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool QueryDevOccupied(Common.Device dev)
        {
            // Succeeds on the same PC_ReplyWork value as QueryDevWorkState, so the result is only
            // as specific as the command that ZWJCheckOccupy sends.
            return (_caliCommunicateThread.ZWJCheckOccupy(dev) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 占用温箱的通道
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="bOccupy"></param>
        /// <returns></returns>
        public bool QccupyXwjChl(Common.Cail.CailBox box, int chlID, bool bOccupy)
        {
            // The channel object is fetched first because its cached IsOccupy flag decides whether
            // any command is sent at all, and it is updated after success.
            Common.Cail.CaliChannel chan = _caliCommunicateThread.GetCailChannel(box, chlID);
            // Skips the device round trip when the cached state already matches. If the device
            // state changed without this flag being updated, no command is sent to correct it.
            if (chan.IsOccupy == bOccupy)
                return true;

            // Code 0x01 is sent to occupy and 0x02 to release; the same pair is used by
            // QccupyAllXwjChl.
            byte btSetValue = (byte)((bOccupy) ? 0x01 : 0x02);

            Dictionary<int, byte> dict = new Dictionary<int, byte>();
            // One bit per channel, keyed by the box's XwjIndex. For example, chlID 3 gives 0x01 <<
            // 2 = 0x04. Only chlID 1 to 8 places the bit inside the byte, and chlID is not
            // range-checked here.
            dict[box.XwjIndex] = (byte)(0x01 << (chlID - 1));

            // On failure the cached flag stays unchanged, so a later call tries the command again.
            if (_caliCommunicateThread.ZWJOccupy(box, btSetValue, dict) != CailEnum.Reply.PC_ReplyWork)
                return false;

            // The cache is updated only after the device replied PC_ReplyWork, keeping the flag in
            // step with the last confirmed state.
            chan.IsOccupy = bOccupy;
            return true;
        }

        /// <summary>
        /// 占用/释放通道格位
        /// </summary>
        /// <param name="box">温箱</param>
        /// <param name="bOccupy">占用/释放标记符,单相机没有占用功能</param>
        /// <returns></returns>
        public bool QccupyAllXwjChl(Common.Cail.CailBox box, bool bOccupy)
        {
            // Unlike QccupyXwjChl there is no cached-state short cut here, so the command is
            // always sent, even if every channel already has the requested state.
            byte btSetValue = (byte)((bOccupy) ? 0x01 : 0x02);

            Dictionary<int, byte> dict = new Dictionary<int, byte>();
            // The mask covers every logical channel of the box at once; see QccupyAllXwjChlID for
            // how LogicChannelNum maps to the bits.
            dict[box.XwjIndex] = QccupyAllXwjChlID(box);

            // A single combined command for all channels. If it fails, none of the cached flags
            // are touched.
            if (_caliCommunicateThread.ZWJOccupy(box, btSetValue, dict) != CailEnum.Reply.PC_ReplyWork)
                return false;

            // The loop index is 0-based, and chlID + 1 turns it into the 1-based channel ID that
            // GetCailChannel expects. For example, LogicChannelNum 4 updates channels 1 to 4.
            for (int chlID = 0; chlID < box.LogicChannelNum; chlID++)
            {
                CaliChannel chan = GetCailChannel(box, chlID + 1);
                chan.IsOccupy = bOccupy;
            }
            return true;
        }

        /// <summary>
        /// 得到要占用温箱通道格位标识位
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public byte QccupyAllXwjChlID(Common.Cail.CailBox box)
        {
            // Returns a mask with the lowest LogicChannelNum bits set, equal to (1 << n) - 1. For
            // example, 3 channels give 0x07 (binary 111) and 8 give 0xFF.
            switch (box.LogicChannelNum)
            {
                case 1: return 0x01;
                case 2: return 0x03;
                case 3: return 0x07;
                case 4: return 0x0F;
                case 5: return 0x1F;
                case 6: return 0x3F;
                case 7: return 0x7F;
                case 8: return 0xFF;
                // Zero, negative or more than 8 channels all fall back to 0xFF, the same mask as 8
                // channels, so a box without a valid count still has all eight bits addressed.
                default:
                    return 0xff;
            }
        }

        /// <summary>
        /// 读取连接信息
        /// </summary>
        /// <param name="box">温箱</param>
        /// <returns>成功或失败</returns>
        public bool GetConnect(Common.Cail.CailBox box)
        {
            // Reports only whether the connection query returned PC_ReplyWork; whatever
            // GetXWJConnect reads into the box is not inspected here.
            return (_caliCommunicateThread.GetXWJConnect(box) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取盒子通用基本信息
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxBaseInfo(Common.Cail.CailBox box)
        {
            return (_caliCommunicateThread.GetBaseInfo(box) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 温箱，读取辅助温度通道的温度偏差
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetAuxTempOffset(Common.Cail.CailBox box)
        {
            // Uses the shared temperature/pressure reader with the TEMP selector; there is no
            // pressure counterpart in this class.
            return (_caliCommunicateThread.GetAuxTempOffsetOrPresure(box, CailEnum.GetOrSetPresureOrTemp.TEMP) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 温箱特有参数设置（辅助温度和辅助气压参数设置）
        /// </summary>
        /// <param name="box"></param>
        /// <param name="arrayChnlOffset">8个辅助通道</param>
        /// <returns></returns>
        public bool SetAuxTempOffset(Common.Cail.CailBox box, Int16[] arrayChnlOffset)
        {
            // Exactly eight offsets are required. Any other length, including an empty array,
            // returns false before anything is sent. A null array throws on .Length.
            if (arrayChnlOffset.Length != 8)
                return false;

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            // Unlike most setters, this loop resends the set command itself instead of polling
            // GetCheckOperaResult, and there is no pause between attempts.
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // The elapsed time is measured after each attempt, so the command is always sent at
            // least once even if one call takes longer than 5000 ms.
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.SetAuxTempOffset(box, arrayChnlOffset);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            // rly holds the reply of the last attempt, so false means no attempt within the window
            // returned PC_ReplyWork.
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取温箱特有参数
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxPeculiarFunction(Common.Cail.CailBox box)
        {
            // The peculiar (box-specific) parameters are read by GetPeculiarFunction; only its
            // reply code reaches the caller.
            return (_caliCommunicateThread.GetPeculiarFunction(box) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取温箱维护信息
        /// </summary>
        /// <param name="box">温箱</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxFixInfo(Common.Cail.CailBox box, CailEnum.eGetFixInfo InfoType)
        {
            // InfoType selects which maintenance record is read and is passed through unchanged.
            return (_caliCommunicateThread.GetFixInfo(box, InfoType) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 控制电源
        /// </summary>
        /// <param name="box">温箱</param>
        /// <param name="LayerID">层号</param>
        /// <param name="plantPos">位置</param>
        /// <param name="bPower">上电或断电</param>
        /// <returns>成功或失败</returns>
        public bool SetCtrlPower(Common.Cail.CailBox box, byte LayerID, byte plantPos, bool bPower)
        {
            // Despite the Get prefix of the called method, this sends the power on/off command for
            // one layer and position. bPower chooses on or off. No GetCheckOperaResult
            // confirmation follows.
            return (_caliCommunicateThread.GetCtrlPower(box, LayerID, plantPos, bPower) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取电压基本信息
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <param name="iRangeIndex">档位序号</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxVoltBaseInfo(Common.Cail.CailBox box, byte iRangeIndex)
        {
            // The three range readers that follow (voltage, charge current, discharge current)
            // each pass the range index unchanged and differ only in the device call.
            return (_caliCommunicateThread.GetVoltBaseInfo(box, iRangeIndex) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取充电电流基本信息
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <param name="iRangeIndex">档位序号</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxChgCurrBaseInfo(Common.Cail.CailBox box, byte iRangeIndex)
        {
            return (_caliCommunicateThread.GetChgCurrBaseInfo(box, iRangeIndex) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取放电电流基本信息
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <param name="iRangeIndex">档位序号</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxDisChgCurrBaseInfo(Common.Cail.CailBox box, byte iRangeIndex)
        {
            return (_caliCommunicateThread.GetDisChgCurrBaseInfo(box, iRangeIndex) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 查询校段节点
        /// </summary>
        /// <param name="box">温箱XWJ对象</param>
        /// <param name="iRangeIndex">档位序号</param>
        /// <returns>成功或失败</returns>
        public bool GetBoxCaliSegment(Common.Cail.CailBox box, int chlID, CailEnum.StepADType type, byte iRangeIndex)
        {
            // The channel, AD type and range index select which segment node is queried; only
            // success or failure comes back here.
            return _caliCommunicateThread.GetCaliSegment(box, chlID, type, iRangeIndex) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 読取阻抗數据
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxResisValue(Common.Cail.CailBox box, byte iRangeIndex, int chlID)
        {
            // Note that the parameter order differs between this wrapper (range, channel) and the
            // underlying call, which takes the same order; keep them aligned when changing either.
            return (_caliCommunicateThread.GetResisValue(box, iRangeIndex, chlID) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 读取温度大小
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxTemperatureValue(Common.Cail.CailBox box)
        {
            // A single read with no retry; a transient failure is reported as false directly.
            return (_caliCommunicateThread.GetTemperatureValue(box) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 设置热敏电阻
        /// </summary>
        /// <param name="box"></param>
        /// <param name="PackageNo"></param>
        /// <param name="SensorType"></param>
        /// <param name="MaxTemprature"></param>
        /// <param name="MinTemprature"></param>
        /// <param name="TempratuACKace"></param>
        /// <returns></returns>
        public bool SetBoxTresistorTable(Common.Cail.CailBox box, byte PackageNo, byte SensorType, short MaxTemprature, short MinTemprature, byte TempratuACKace)
        {
            // Step one of the write: if the device does not accept the table command, the
            // confirmation poll below is skipped.
            if (_caliCommunicateThread.SetTresistorTable(box, PackageNo, SensorType, MaxTemprature, MinTemprature, TempratuACKace) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            // Step two: polls the outcome of the last operation for up to 5000 ms, back to back
            // with no sleep. The second argument 1 is the value used by box-level setters in this
            // class.
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // As in the other 5-second polls, elapsed time is checked after each call, so at least
            // one query is always made.
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 设置热敏电阻
        /// </summary>
        /// <param name="box">盒子</param>
        /// <param name="PackageNo">包编号</param>
        /// <param name="SensorType">热敏电阻类型</param>
        /// <param name="Res">25度时候的值大小</param>
        /// <param name="Data">映射值，以100为基础单位的映射值</param>        
        /// <returns></returns>
        public bool SetBoxTresistorTable(Common.Cail.CailBox box, byte PackageNo, byte SensorType, Int16 Res, int[] Data)
        {
            // Same send-then-confirm sequence as the other overload. Here a 25-degree value and a
            // mapping array are sent instead of a temperature range and step.
            if (_caliCommunicateThread.SetTresistorTable(box, PackageNo, SensorType, Res, Data) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // Confirmation uses channel argument 1 even though this is a table write, matching the
            // other box-level setters.
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置阻抗
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex"></param>
        /// <param name="dImpedance"></param>
        /// <returns></returns>
        public bool SetBoxResisValue(Common.Cail.CailBox box, byte iRangeIndex, double dImpedance, int chlID)
        {
            // The impedance is written for a single channel, but the confirmation below queries
            // with argument 1 rather than chlID.
            if (_caliCommunicateThread.SetResisValue(box, iRangeIndex, dImpedance, chlID) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // Returns true as soon as any poll reports PC_ReplyWork; otherwise returns false after
            // about 5 seconds.
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 机务恢复出厂值
        /// </summary>
        /// <param name="box">箱子对象</param>
        /// <param name="strErr">错误信息</param>
        /// <returns></returns>
        public bool SetBoxResetValue(Common.Cail.CailBox box, ref string strErr)
        {
            // If the device rejects the reset command, strErr gets the set-failure resource text,
            // so the caller can tell this case apart from a confirmation timeout.
            if (_caliCommunicateThread.SetResetValue(box) != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.setDevResetFailStopTest;
                return false;
            }
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // Passed as the second argument of GetCheckOperaResult, where other box-level setters
            // pass 1.
            byte TimeAdd = 2;
            // Reset gets a longer 40000 ms budget, polled about every 3 seconds. Elapsed time is
            // taken before each sleep, so one more query may run and the method can return a few
            // seconds past 40 seconds.
            while (ts.TotalMilliseconds < 40000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, TimeAdd, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
                // The pause keeps queries spaced while the device is busy with the reset; the
                // other polling loops have no such pause.
                Thread.Sleep(3000);
            }
            // A timeout yields a separate query-failure message in strErr, distinct from the send
            // failure above.
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.queryDevResetFailStopTest;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查设备的工作状态
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool CheckDevStatus(Common.Cail.CailBox box)
        {
            // One status query with no retry; any reply other than PC_ReplyWork counts as failure.
            if (_caliCommunicateThread.CheckDevStatus(box) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取指定量程的校准档位的KB值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxCaliDatKBa(Common.Cail.CailBox box, int chlID, CailEnum.StepADType stCaliType, byte CaliSegmentIndex, byte rangeIndex)
        {
            return _caliCommunicateThread.GetCaliDataKB(box, chlID, stCaliType, CaliSegmentIndex, rangeIndex) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 启动盒子某通道
        /// </summary>
        /// <param name="box">盒子</param>
        /// <param name="chlID">通道号</param>
        /// <returns>成功或失败</returns>
        public bool ChlStartCali(Common.Cail.CailBox box, int chlID)
        {
            // The cached IsStartCali flag on the channel makes this call idempotent: a repeated
            // start on an already started channel sends nothing.
            CaliChannel cali = _caliCommunicateThread.GetCailChannel(box, chlID);
            if (cali.IsStartCali)
                return true;

            // If begin is refused, the channel is ended and begun again once. This handles a
            // device that still holds a calibration session the cached flag did not know about.
            if (_caliCommunicateThread.SetBeginCali(box, chlID) != CailEnum.Reply.PC_ReplyWork)
            {
                // If the end command also fails, the method gives up without a further begin
                // attempt, and IsStartCali stays false.
                if (_caliCommunicateThread.SetEndCali(box, chlID) != CailEnum.Reply.PC_ReplyWork)
                {
                    return false;
                }
                // Only one retry is made; a second refusal returns false.
                if (_caliCommunicateThread.SetBeginCali(box, chlID) != CailEnum.Reply.PC_ReplyWork)
                {
                    return false;
                }
            }
            // Set only after a begin was accepted, either at once or after the end-and-retry path.
            cali.IsStartCali = true;
            return true;
        }

        /// <summary>
        /// 结束盒子某通道
        /// </summary>
        /// <param name="box">盒子</param>
        /// <param name="chlID">通道号</param>
        /// <returns>成功或失败</returns>
        public bool ChlEndCali(Common.Cail.CailBox box, int chlID)
        {
            // Mirrors ChlStartCali: a channel whose cached flag says it was never started is
            // treated as already ended, with no command sent.
            CaliChannel cali = _caliCommunicateThread.GetCailChannel(box, chlID);
            if (!cali.IsStartCali)
                return true;

            // On failure IsStartCali stays true, so a later call tries the end command again.
            if (_caliCommunicateThread.SetEndCali(box, chlID) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            cali.IsStartCali = false;
            return true;
        }

        /// <summary>
        /// 结束工装盒子某通道
        /// </summary>
        /// <param name="box">盒子</param>
        /// <param name="chlID">通道号</param>
        /// <returns>成功或失败</returns>
        public bool ToolChlEndCali(Common.Cail.CailBox box, int chlID)
        {
            // Unlike ChlEndCali there is no cached-flag check: the end command is always sent.
            // This matters for tool boxes whose flag may not match the device.
            CaliChannel cali = _caliCommunicateThread.GetCailChannel(box, chlID);

            if (_caliCommunicateThread.SetEndCali(box, chlID) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            // The flag is cleared only after the device accepts the end command.
            cali.IsStartCali = false;
            return true;
        }

        /// <summary>
        /// 盒子某通道保护
        /// </summary>
        /// <param name="box">盒子</param>
        /// <param name="chlID">通道号</param>
        /// <returns>成功或失败</returns>
        public bool ChlShut(Common.Cail.CailBox box, int chlID)
        {
            // Sends the channel protection command directly; no cached flag changes and no result
            // confirmation follows.
            return _caliCommunicateThread.SetChannelShut(box, chlID) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置工装校准模式
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="calmode"></param>
        /// <returns></returns>
        public bool SetToolCaliModel(Common.Cail.CailBox box, int chlID, byte calmode, byte nRangeIndex, double Voltage, byte PwrSrcType)
        {
            // Sends mode, range, voltage and power-source type together. The confirmation is a
            // single query with the channel ID, with no retry window.
            if (_caliCommunicateThread.SetToolMode(box, chlID, calmode, nRangeIndex, Voltage, PwrSrcType) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            // Unlike the 5-second polls elsewhere, one non-PC_ReplyWork reply here fails the whole
            // call.
            if (_caliCommunicateThread.GetCheckOperaResult(box, chlID, 0) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据校准类型设置工装校准模式
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="caliType"></param>
        /// <param name="Voltage"></param>
        /// <param name="PwrSrcType"></param>
        /// <returns></returns>
        public bool SetToolCaliModelByCaliType(Common.Cail.CailBox box, int chlID, byte nRangeIndex, byte caliType, double Voltage = -2.147483648E+10, byte PwrSrcType = 0)
        {
            byte bCalmode = 0;
            // Maps the calibration type and range to the tool mode byte, filling bCalmode. The
            // mapping rules live in BoxCalc.GetTypeFromMode.
            if (!Common.Cail.Calculate.BoxCalc.GetTypeFromMode(box, (int)caliType, nRangeIndex, ref bCalmode))
            {
                // An unsupported type raises an exception instead of returning false, so callers
                // must handle both outcomes.
                throw new Exception(Common.Resource.Resource.SetTypesNotSupportedByToolingCalibrationMode + "：" + caliType.ToString());
            }
            if (!SetToolCaliModel(box, chlID, bCalmode, nRangeIndex, Voltage, PwrSrcType))
                return false;
            // The box records the last type that was applied successfully; when the mode write
            // fails, the previous value is kept.
            box.SwitchTool_caliType = caliType;
            return true;
        }

        /// <summary>
        /// 模式设置之后的工装输出电压
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="Voltage"></param>
        /// <returns></returns>
        public bool SetToolOutputVolt(Common.Cail.CailBox box, int chlID, double Voltage, byte PwrSrcType)
        {
            // Output voltage goes out as a separate command, with its own single confirmation
            // query on the same channel.
            if (_caliCommunicateThread.SetToolOutPutVoltage(box, chlID, Voltage, PwrSrcType) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            if (_caliCommunicateThread.GetCheckOperaResult(box, chlID, 0) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 设置校准段数和档位信息命令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="CaliSegmentID"></param>
        /// <param name="CurRangeIndex"></param>
        /// <param name="VolRangeIndex"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetCaliSegmen(Common.Cail.CailBox box, int chlID, Common.Cail.CailEnum.StepADType stCaliType, byte CaliSegmentID, byte CurRangeIndex, byte VolRangeIndex, out string strErr)
        {
            strErr = "";
            // The reply enum is kept so that its name can be added to the error text on failure.
            CailEnum.Reply rly = _caliCommunicateThread.SetCaliSegmen(box, chlID, stCaliType, CaliSegmentID, CurRangeIndex, VolRangeIndex);
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                // strErr is built as resource text plus ':' plus the Reply name, so the exact
                // device reply is visible to the caller.
                strErr = Common.Resource.Resource.SetCurrentRangeScaleChlCaliSegmentNumber + ":" + rly.ToString();
                return false;
            }
            // Reset before polling so that a timeout reports the last confirmation reply rather
            // than the earlier set reply.
            rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            // Polls confirmation for the given channel for up to 5000 ms, with no delay between
            // queries.
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, chlID, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                // Separate message text tells a confirmation timeout apart from a refused set
                // command.
                strErr = Common.Resource.Resource.QuerySettingOperationResult + ":" + rly.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 恢复出厂KB值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="segIndex"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="isCurrentInfo"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetInitRangeChlCaliData(Common.Cail.CailBox box, int chlID, Common.Cail.CailEnum.StepADType stCaliType, byte segIndex, byte nRangeIndex, bool isCurrentInfo, out string strErr)
        {
            Common.Cail.Calculate.KBValue kbTemp = new Common.Cail.Calculate.KBValue();
            //获得标准KB值，厂家回复要求一律设成标准KB
            kbTemp.lAD_K = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(box);
            kbTemp.lDA_K = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(box);


            strErr = "";
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            // One write with the boolean true, the same flag SetCurrRangeChlCaliData uses for its
            // AD write, and stCaliType cast to byte as the type code. No second write with false
            // follows.
            rly = _caliCommunicateThread.SetCaliData(box, chlID, kbTemp, true, segIndex, (byte)stCaliType,
               isCurrentInfo, nRangeIndex);
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.SetSetCaliData + ":" + rly.ToString();
                return false;
            }
            // The channel ID is cast to byte for the query, and there is a single check with no
            // retry window, unlike SetCurrRangeChlCaliData.
            rly = _caliCommunicateThread.GetCheckOperaResult(box, (byte)chlID, 0);
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.QuerySettingOperationResult + ":" + rly.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置当前某段KB值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex">当前或电压档位</param>
        /// <param name="segIndex"></param>
        /// <param name="kbTemp"></param>
        /// <param name="caliTypeAD"></param>
        /// <param name="caliTypeDA"></param>
        /// <param name="isCurrentInfo"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetCurrRangeChlCaliData(Common.Cail.CailBox box, int chlID, byte nRangeIndex, byte segIndex, Common.Cail.Calculate.KBValue kbTemp, byte caliTypeAD, byte caliTypeDA, bool isCurrentInfo, out string strErr, bool IsfloatKB)
        {
            strErr = "";
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;

            // First of two phases: the KB values are written with the flag true and caliTypeAD.
            // IsfloatKB is passed through to choose how the values are encoded.
            rly = _caliCommunicateThread.SetCaliData(box, chlID, kbTemp, true, segIndex, caliTypeAD,
                    isCurrentInfo, nRangeIndex, IsfloatKB);
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                // The _AD/_DA suffixes in strErr show which phase failed. If DA fails after AD
                // succeeded, the AD write is not rolled back.
                strErr = Common.Resource.Resource.SetSetCaliData + "_AD:" + rly.ToString();
                return false;
            }

            rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, chlID, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.QuerySettingOperationResult + "_AD:" + rly.ToString();
                return false;
            }

            // Second phase: the same kbTemp is written with the flag false and caliTypeDA. It runs
            // only after the AD write was confirmed.
            rly = _caliCommunicateThread.SetCaliData(box, chlID, kbTemp, false, segIndex, caliTypeDA,
                    isCurrentInfo, nRangeIndex, IsfloatKB);
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.SetSetCaliData + "_DA:" + rly.ToString();
                return false;
            }

            // A fresh start time and span give the DA confirmation its own full 5000 ms window,
            // independent of how long AD took.
            rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start1 = DateTime.Now;
            TimeSpan ts1 = DateTime.Now - start1;
            while (ts1.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, chlID, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts1 = DateTime.Now - start1;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                strErr = Common.Resource.Resource.QuerySettingOperationResult + "_DA:" + rly.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置恒流值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetCCInstruction(Common.Cail.CailBox box, int chlID, byte nRangeIndex, UInt32 SetValue)
        {
            // The four step instructions below (CC, DC, CV, DV) each send one command without
            // confirmation, passing SetValue unchanged as UInt32.
            return _caliCommunicateThread.SetStepCC(box, chlID, nRangeIndex, SetValue) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置恒流放电值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="CurRangeType"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetDCInstruction(Common.Cail.CailBox box, int chlID, byte CurRangeType, UInt32 SetValue)
        {
            return _caliCommunicateThread.SetStepDC(box, chlID, CurRangeType, SetValue) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置恒压值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetCVInstruction(Common.Cail.CailBox box, int chlID, byte nRangeIndex, UInt32 SetValue)
        {
            return _caliCommunicateThread.SetStepCV(box, chlID, nRangeIndex, SetValue) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置恒压放电值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="CurRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetDVInstruction(Common.Cail.CailBox box, int chlID, byte CurRangeIndex, UInt32 SetValue)
        {
            return _caliCommunicateThread.SetStepDV(box, chlID, CurRangeIndex, SetValue) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 盒子设置校准时间
        /// </summary>
        /// <param name="box">箱子</param>
        /// <param name="timeNow">校准时间</param>
        /// <returns>成功或失败</returns>
        public bool SetCaliInfo(Common.Cail.CailBox box, DateTime timeNow)
        {
            // The six CaliTime bytes are year modulo 100, month, day, hour, minute and second; a
            // four-digit year keeps only its last two digits. The box is changed before sending,
            // so CaliTime holds the new time even if the write fails.
            box.CaliTime[0] = (byte)(timeNow.Year % 100);
            box.CaliTime[1] = (byte)(timeNow.Month);
            box.CaliTime[2] = (byte)(timeNow.Day);
            box.CaliTime[3] = (byte)(timeNow.Hour);
            box.CaliTime[4] = (byte)(timeNow.Minute);
            box.CaliTime[5] = (byte)(timeNow.Second);
            // Sends the time together with the box's current software versions and person fields,
            // so those must already be filled in on the box.
            if (_caliCommunicateThread.SetCaliBaseInfo(box, box.CaliTime, box.CaliSoftVer, box.ToolSoftVer, box.CaliPerson) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            // Confirmation uses box-level argument 1 and the usual 5-second poll.
            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取校准时间
        /// </summary>
        /// <param name="box">箱子</param>
        /// <returns>成功或失败</returns>
        public bool GetCaliInfo(Common.Cail.CailBox box)
        {
            // GetCaliBaseInfo fills the box from the device; only the reply status is returned
            // here.
            return (_caliCommunicateThread.GetCaliBaseInfo(box) == CailEnum.Reply.PC_ReplyWork);
        }

        /// <summary>
        /// 盒子设置充电电流最大值与最小值
        /// </summary>
        /// <param name="box">箱子</param>
        /// <param name="maxVal">最大值</param>
        /// <param name="minVal">最小值</param>
        /// <param name="iRangeIndex">档位</param>
        /// <param name="setOrNot">是否使能</param>
        /// <returns>成功或失败</returns>
        public bool SetCCMaxMinLimit(Common.Cail.CailBox box, double maxVal, double minVal, byte iRangeIndex, byte setOrNot)
        {
            // Argument order changes here: this method takes range then enable flag, while the
            // call takes enable flag then range.
            if (_caliCommunicateThread.SetChgCurrMaxMinLimit(box, maxVal, minVal, setOrNot, iRangeIndex) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            // A single confirmation query, whereas SetCCDCMaxMinLimit polls for 5 seconds with the
            // same command.
            if (_caliCommunicateThread.GetCheckOperaResult(box, 1, 0) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 盒子设置恒流充电电流最大值与最小值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="iRangeIndex"></param>
        /// <param name="setOrNot"></param>
        /// <returns></returns>
        public bool SetCCDCMaxMinLimit(Common.Cail.CailBox box, double maxVal, double minVal, byte iRangeIndex, byte setOrNot)
        {
            // Writes the charge limits first; the discharge limits below reuse the same max, min,
            // flag and range.
            if (_caliCommunicateThread.SetChgCurrMaxMinLimit(box, maxVal, minVal, setOrNot, iRangeIndex) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            // Discharge limits are written only for boxes that are neither GangBox nor marked
            // ReducedXwjDateContent; for those, success of the charge write alone returns true.
            if (CailEnum.BoxType.GangBox != box.boxType && !box.ReducedXwjDateContent)
            {
                // If the charge write succeeded and this discharge write fails, the charge limits
                // stay set on the device.
                if (_caliCommunicateThread.SetDisChgCurrMaxMinLimit(box, maxVal, minVal, setOrNot, iRangeIndex) != CailEnum.Reply.PC_ReplyWork)
                {
                    return false;
                }

                // The discharge confirmation is a single query, not the 5-second poll used for the
                // charge limits.
                if (_caliCommunicateThread.GetCheckOperaResult(box, 1, 0) != CailEnum.Reply.PC_ReplyWork)
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// 盒子设置电压最大值与最小值
        /// </summary>
        /// <param name="box">箱子</param>
        /// <param name="maxVal">最大值</param>
        /// <param name="minVal">最小值</param>
        /// <param name="iRangeIndex">档位</param>
        /// <param name="setOrNot">是否使能</param>
        /// <returns>成功或失败</returns>
        public bool SetVolMaxMinLimit(Common.Cail.CailBox box, double maxVal, double minVal, byte iRangeIndex, byte setOrNot)
        {
            // Voltage limits follow the same send-then-poll pattern, with the same argument
            // reordering as the current-limit setters.
            if (_caliCommunicateThread.SetVoltMaxMinLimit(box, maxVal, minVal, setOrNot, iRangeIndex) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取温箱对应功能配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate">采样频率0:20HZ 1:200HZ</param>
        /// <param name="btCVDSupport">CV/CD功能 0:不支持 1:支持</param>
        /// <param name="btLogicChlNum">逻辑通道数</param>
        /// <param name="btLogicStart">逻辑通道起始ID</param>
        /// <param name="btDesignChlNum">设计逻辑通道数</param>
        public bool GetConfigMultimeterXWJInfo(Common.Cail.CailBox box, byte btSampleRate = 0, byte btCVDSupport = 0, byte btLogicChlNum = 0, byte btLogicStart = 0, byte btDesignChlNum = 0)
        {
            // Reads through the same SetMultimeterDevConfig call as SetConfigMultimeterXWJInfo;
            // the two differ only in the second argument, 0 here and 1 there. The default zero
            // parameters are sent as given.
            return _caliCommunicateThread.SetMultimeterDevConfig(box, 0, btSampleRate, btCVDSupport, btLogicChlNum, btLogicStart, btDesignChlNum)
                == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 读取工装机对应功能配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate">采样频率0:20HZ 1:200HZ</param>
        /// <param name="btCVDSupport">CV/CD功能 0:不支持 1:支持</param>
        /// <param name="ToolLogicChlNum">逻辑通道数</param>
        /// <param name="btLogicStart">逻辑通道起始ID</param>
        /// <param name="ToolDesignChlNum">设计逻辑通道数</param>
        /// <returns></returns>
        public bool GetConfigToolXWJInfo(Common.Cail.CailBox box, byte btSampleRate = 0, byte btCVDSupport = 0, UInt16 ToolLogicChlNum = 0, byte btLogicStart = 0, UInt16 ToolDesignChlNum = 0)
        {
            // Tool counterpart of GetConfigMultimeterXWJInfo. Channel counts are UInt16 here,
            // where the multimeter version uses byte.
            return _caliCommunicateThread.SetToolDevConfig(box, 0, btSampleRate, btCVDSupport, ToolLogicChlNum, btLogicStart, ToolDesignChlNum)
                == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置工控机对应温箱功能配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate">采样频率0:20HZ 1:200HZ</param>
        /// <param name="btCVDSupport">CV/CD功能 0:不支持 1:支持</param>
        /// <param name="btLogicChlNum">逻辑通道数</param>
        /// <param name="btLogicStart">逻辑通道起始ID</param>
        /// <param name="btDesignChlNum">设计逻辑通道数</param>
        public bool SetConfigMultimeterXWJInfo(Common.Cail.CailBox box, byte btSampleRate = 0, byte btCVDSupport = 0, byte btLogicChlNum = 0, byte btLogicStart = 0, byte btDesignChlNum = 0)
        {
            // Write direction, second argument 1. Unlike the read, it is confirmed by a 5-second
            // poll.
            if (_caliCommunicateThread.SetMultimeterDevConfig(box, 1, btSampleRate, btCVDSupport, btLogicChlNum, btLogicStart, btDesignChlNum)
                != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置工控机对应工装功能配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate">采样频率0:20HZ 1:200HZ</param>
        /// <param name="btCVDSupport">CV/CD功能 0:不支持 1:支持</param>
        /// <param name="ToolLogicChlNum">逻辑通道数</param>
        /// <param name="btLogicStart">逻辑通道起始ID</param>
        /// <param name="ToolDesignChlNum">设计逻辑通道数</param>
        /// <returns></returns>
        public bool SetConfigToolXWJInfo(Common.Cail.CailBox box, byte btSampleRate = 0, byte btCVDSupport = 0, UInt16 ToolLogicChlNum = 0, byte btLogicStart = 0, UInt16 ToolDesignChlNum = 0)
        {
            // Tool write with the same direction argument 1 and the same confirmation pattern as
            // the multimeter setter.
            if (_caliCommunicateThread.SetToolDevConfig(box, 1, btSampleRate, btCVDSupport, ToolLogicChlNum, btLogicStart, ToolDesignChlNum)
                != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获得工装采样值（单通道）
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public bool GetChlSample(Common.Cail.CailBox box, int chlID, out CailMessage cailMsg)
        {
            // cailMsg is whatever GetSampleInfo sets. Callers should check the return value before
            // trusting its contents.
            return _caliCommunicateThread.GetSampleInfo(box, chlID, out cailMsg) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 获取起始零点
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="ZeroCaliType"></param>
        /// <param name="CurRangeType"></param>
        /// <param name="VolRangeType"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public bool GetStartZeroPointInfo(Common.Cail.CailBox box, int chlID, byte ZeroCaliType, byte CurRangeType, byte VolRangeType, out CailMessage cailMsg)
        {
            // The zero-point type and the current and voltage range bytes are passed through
            // unchanged; the result comes back in cailMsg.
            return _caliCommunicateThread.GetStartZeroPointInfo(box, chlID, ZeroCaliType, CurRangeType, VolRangeType, out cailMsg) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 得到辅助值（不包含温度通道）
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public bool GetAuxChlSample_AutoCali(Common.Cail.CailBox box, int chlID, out CailMessage cailMsg)
        {
            // Uses the Calordin auxiliary type, cast to int, in the combined voltage/current read.
            // Compare GetAuxChlSample_Precision, which uses a different device call.
            return _caliCommunicateThread.GetVoltCurr(box, chlID, (int)Common.Cail.CailEnum.AuxCaliType.Calordin, out cailMsg) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 获得辅助值（不包含温度通道）
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public bool GetAuxChlSample_Precision(Common.Cail.CailBox box, int chlID, out CailMessage cailMsg)
        {
            // Reads auxiliary channel values through GetAucChannelValue, not through the
            // GetVoltCurr path used by the auto-calibration variant.
            return _caliCommunicateThread.GetAucChannelValue(box, chlID, out cailMsg) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 读取表值
        /// </summary>
        /// <param name="ToolBox"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public bool GetMeterValue(Common.Cail.CailBox ToolBox, out CailMessage cailMsg)
        {
            // The parameter is named ToolBox, but any CailBox is forwarded; the meter reading
            // comes back in cailMsg.
            return _caliCommunicateThread.GetMeterValue(ToolBox, out cailMsg) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置工序卡片号
        /// </summary>
        /// <param name="box"></param>
        /// <param name="byCartonID"></param>
        /// <returns></returns>
        public bool SetBoxCartonNo(Common.Cail.CailBox box, int byCartonID)
        {
            // The card number is sent as int, then confirmed with the usual box-level 5-second
            // poll.
            if (_caliCommunicateThread.SetCartonNo(box, byCartonID) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查询上一次的操作结果(带超时检查)
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxCheckOperaResult(Common.Cail.CailBox box)
        {
            // One query with arguments 1 and 0, with no polling loop; a single non-PC_ReplyWork
            // reply returns false.
            return _caliCommunicateThread.GetCheckOperaResult(box, 1, 0) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 擦除EEPROM
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool SetInitEEPROM(Common.Cail.CailBox box)
        {
            // No confirmation query follows, so true only means the erase command was accepted.
            return _caliCommunicateThread.SetXWJInitEEPROM(box) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置温箱的校准档位数量
        /// </summary>
        /// <param name="box"></param>
        /// <param name="VolRangeNum"></param>
        /// <param name="CurRangeNum"></param>
        /// <returns></returns>
        public bool SetBoxValidRangeNum(Common.Cail.CailBox box, byte VolRangeNum, byte CurRangeNum)
        {
            // Voltage and current range counts are written in one command, then confirmed by a
            // 5-second poll.
            if (_caliCommunicateThread.SetValidRangeNum(box, VolRangeNum, CurRangeNum) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// 设置芯维箱辅助温度的温度计型号
        /// </summary>
        /// <param name="box"></param>
        /// <param name="auxTempType"></param>
        /// <returns></returns>
        public bool SetBoxAuxTempType(Common.Cail.CailBox box, CailEnum.AuxTempType auxTempType)
        {
            // Confirmed with one query and no retry window, like SetCCMaxMinLimit.
            if (_caliCommunicateThread.SetAuxTempType(box, auxTempType) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            if (_caliCommunicateThread.GetCheckOperaResult(box, 1, 0) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 设置盒子语言
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool SetBoxLanguage(Common.Cail.CailBox box)
        {
            // The language value is taken from the box inside SetDevLanguage; no confirmation
            // query follows.
            return _caliCommunicateThread.SetDevLanguage(box) == CailEnum.Reply.PC_ReplyWork;
        }

        /// <summary>
        /// 设置工装基准档位等基本信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="eSetToolInfo"></param>
        /// <returns></returns>
        public bool SetToolInfo(Common.Cail.CailBox box, CailEnum.eSetToolInfo eSetToolInfo)
        {
            // eSetToolInfo selects which tool information is written. It is then confirmed with
            // the usual 5-second box-level poll.
            if (_caliCommunicateThread.SetToolInfo(box, eSetToolInfo) != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }

            CailEnum.Reply rly = CailEnum.Reply.PC_ReplyNone;
            DateTime start = DateTime.Now;
            TimeSpan ts = DateTime.Now - start;
            while (ts.TotalMilliseconds < 5000)
            {
                rly = _caliCommunicateThread.GetCheckOperaResult(box, 1, 0);
                if (rly == CailEnum.Reply.PC_ReplyWork)
                    break;
                ts = DateTime.Now - start;
            }
            if (rly != CailEnum.Reply.PC_ReplyWork)
            {
                return false;
            }
            return true;
        }
    }
}
