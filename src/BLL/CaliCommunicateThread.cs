/*
 * Turns each calibration request into a blocking request and reply over a network Client, matched
 * by task ID and command ID. Every public command builds a send action and hands it to PerformCmd.
 * PerformCmd allocates a command ID and its lock, sends a CailMessage stamped with this instance's
 * task ID and that command ID, and waits up to 3000 ms. Replies come back on another path: the
 * OnLineMsg event that the constructor hooks on every client. _client_OnLineMsg keeps only
 * CailMessages carrying the same task ID, stores YES or NO under the command ID, and releases the
 * matching lock. The lock manager and the reply store are the state shared by the waiting caller
 * and the event handler, both keyed by command ID.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Cail;
using Network;
using DorveMex.Methods;
using Common.Local;
using static DorveMex.Methods.CaliMethodsEx;

namespace DorveMex.BLL
{
    /// <summary>
    /// 校准线程
    /// </summary>
    public class CaliCommunicateThread
    {
        /// <summary>
        /// Stamped into every outgoing CailMessage and compared against every incoming one; replies
        /// carrying any other task ID are ignored by the event handler.
        /// </summary>
        private int _nTaskID;
        /// <summary>
        /// ClientSelect picks one client from this list per command by the device's server IP, and
        /// each listed client's OnLineMsg event feeds replies back to this instance.
        /// </summary>
        private List<Client> _listClient;

        /// <summary>
        /// Hands out a fresh command ID with its lock in PerformCmd and is released by command ID
        /// from the event handler, so the caller's thread and the event source both touch it.
        /// </summary>
        private CaliLockManagement _caliLockManagement = new CaliLockManagement();
        /// <summary>
        /// Holds replies by command ID: the event handler writes an entry and PerformCmd reads it
        /// after its wait ends.
        /// </summary>
        private ReplyManagement _replyManagement = new ReplyManagement();

        /// <summary>
        /// The list is kept by reference rather than copied, so routing uses whatever it holds at
        /// send time, while OnLineMsg is hooked only on the clients present here.
        /// </summary>
        public CaliCommunicateThread(List<Client> listClient, int taskID)
        {
            _listClient = listClient;
            // Hooking every client lets a reply reach this instance whichever server sends it; the
            // task ID check in the handler then discards replies meant for other tasks.
            foreach (Client client in _listClient)
            {
                client.OnLineMsg += _client_OnLineMsg;
            }

            // Set after the event hooks, so a reply arriving in between is compared against the
            // default task ID.
            _nTaskID = taskID;
        }

        /// <summary>
        /// Carries both IDs so a reply can be matched to this instance and to the single pending
        /// call that sent it.
        /// </summary>
        private CailMessage GetCailMessage(int cmdID)
        {
            return new CailMessage
            {
                taskID = _nTaskID,
                cmdID = cmdID
            };
        }

        /// <summary>
        /// Channel numbers here are 1-based and converted before lookup: nChlID 1 becomes index 0,
        /// whereas the command methods below pass chlID through unchanged.
        /// </summary>
        public CaliChannel GetCailChannel(CailBox box, int nChlID)
        {
            // The client is chosen by the server IP of box.dev, the same routing key every command
            // uses.
            return ClientSelect.GetClient(_listClient, box.dev.SvrIP).GetCailChannel(box, nChlID - 1);
        }


        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="actSend"></param>
        /// <returns></returns>
        private CailEnum.Reply PerformCmd(Action<CailMessage> actSend)
        {
            int cmdID;
            // Allocates a new command ID together with the lock the reply will release; the ID
            // comes back through the out parameter.
            CaliLock caliLock = _caliLockManagement.GetCaliLock(out cmdID);

            // Arming the lock before the request goes out means a reply that arrives before
            // WaitOne is reached still has a lock to release.
            caliLock.StartLock();
            // The action receives the stamped message and must send it; with a null action nothing
            // is sent and the call simply waits out its timeout.
            actSend?.Invoke(GetCailMessage(cmdID));
            // Blocks the calling thread for at most 3000 ms; b is true when the handler released
            // the lock in time and false on timeout.
            bool b = caliLock.WaitOne(3000);

            // The entry is dropped whether or not a reply came, so a reply arriving after the 3000
            // ms has no pending lock under its command ID.
            _caliLockManagement.dicCaliLock_RemoveCmdID(cmdID);
            // The reply store settles the outcome from the command ID and whether the wait
            // succeeded; only the reply code is returned here and the reply message is not passed
            // on.
            return _replyManagement.GetReply(cmdID, b).reply;
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="actSend"></param>
        /// <returns></returns>
        private CailEnum.Reply PerformCmd(Action<CailMessage> actSend, out CailMessage cailMsg)
        {
            // Same exchange as the overload above, but it also hands back the stored reply message
            // so callers can read data carried in it.
            int cmdID;
            CaliLock caliLock = _caliLockManagement.GetCaliLock(out cmdID);

            caliLock.StartLock();
            actSend?.Invoke(GetCailMessage(cmdID));
            bool b = caliLock.WaitOne(3000);

            _caliLockManagement.dicCaliLock_RemoveCmdID(cmdID);
            // Read once so the reply code and the message come from the same stored entry.
            ReplyManagement.ReplyMessage replyMessage = _replyManagement.GetReply(cmdID, b);
            // For callers using this overload, this message is the only way reply content reaches
            // them.
            cailMsg = replyMessage.cailMessage;
            return replyMessage.reply;
        }

        /// <summary>
        /// 振文镜查询工作模式
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public CailEnum.Reply ZWJCheckWork(Device dev)
        {
            // PerformCmd runs this lambda with the stamped message, so the client lookup by server
            // IP happens when the command is sent, not when the action is built.
            Action<CailMessage> actSend = cailMessage =>
            {
                // The ZWJ commands address the device by its type and ID only; the box-based
                // commands further down also pass box.xwjID.
                ClientSelect.GetClient(_listClient, dev.SvrIP).CailZWJCheckWork(dev.DevType, dev.DevID, cailMessage);
            };
            // The caller blocks here for up to 3000 ms and gets only the reply code.
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 查询振文镜占用状态
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public CailEnum.Reply ZWJCheckOccupy(Device dev)
        {
            // Same pattern as ZWJCheckWork: route by dev.SvrIP, address by DevType and DevID, wait
            // for the reply code.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, dev.SvrIP).CailZWJCheckOccupy(dev.DevType, dev.DevID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发占用控制结果
        /// </summary>
        /// <param name="box"></param>
        /// <param name="byOccupy"></param>
        /// <param name="subDevChlID"></param>
        /// <returns></returns>
        public CailEnum.Reply ZWJOccupy(CailBox box, byte byOccupy, Dictionary<int, byte> subDevChlID)
        {
            // Routes by box.dev.SvrIP but addresses the device by box.DevType and box.DevID;
            // byOccupy and the subDevChlID map are forwarded as given.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).CailZWJOccupy(box.DevType, box.DevID, byOccupy, subDevChlID, cailMessage);
            };
            return PerformCmd(actSend);
        }
        #region 新振文镜
        /// <summary>
        /// 查询新振文镜连接设备数
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply GetXWJConnect(CailBox box)
        {
            // From here on every command is routed by the server IP of box.dev and addressed by
            // box.DevType, box.DevID and box.xwjID.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJConnect(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 设置箱子号
        /// </summary>
        /// <param name="box"></param>
        /// <param name="byCartonID"></param>
        /// <returns></returns>
        public CailEnum.Reply SetCartonNo(CailBox box, int byCartonID)
        {

            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliSetCartonNo(box.DevType, box.DevID, box.xwjID, byCartonID, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 获取新振文镜基础信息
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply GetBaseInfo(CailBox box)
        {
            // This uses the PerformCmd overload without an out message, so the caller learns only
            // whether the device answered YES, NO or not at all.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetBaseInfo(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(actSend);
        }
        #region 电压
        /// <summary>
        /// 下发获取电压量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply GetVoltBaseInfo(CailBox box, byte iRangeIndex)
        {
            // iRangeIndex is forwarded unchanged; this method applies no range check to it.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetVoltBaseInfo(box.DevType, box.DevID, box.xwjID, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 下发电压量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply SetVoltMaxMinLimit(CailBox box, double maxVal, double minVal, byte setOrNot, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // setOrNot travels beside both limits; this method does not compare maxVal with
                // minVal before sending.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetVoltMaxMinLimit(box.DevType, box.DevID, box.xwjID,
                    maxVal, minVal, setOrNot, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        #endregion

        #region 电流
        /// <summary>
        /// 获取电流量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply GetChgCurrBaseInfo(CailBox box, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Charge and discharge current limits use separate client methods but take the
                // same range index byte.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetChgCurrBaseInfo(box.DevType, box.DevID, box.xwjID, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 获取放电流量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply GetDisChgCurrBaseInfo(CailBox box, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetDisChgCurrBaseInfo(box.DevType, box.DevID, box.xwjID, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 设置获取电流量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply SetChgCurrMaxMinLimit(CailBox box, double maxVal, double minVal, byte setOrNot, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Mirrors SetVoltMaxMinLimit but through the charge current client method.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetChgCurrMaxMinLimit(box.DevType, box.DevID, box.xwjID,
                    maxVal, minVal, setOrNot, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        /// 设置放电流量程最大最小值限制
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="iRangeIndex">量程索引 00H电压I 01H电压II 02H大电流电压I 03H大电流电压II 04H 大电流电压III</param>
        /// <returns></returns>
        public CailEnum.Reply SetDisChgCurrMaxMinLimit(CailBox box, double maxVal, double minVal, byte setOrNot, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetDisChgCurrMaxMinLimit(box.DevType, box.DevID, box.xwjID,
                    maxVal, minVal, setOrNot, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }
        #endregion

        /// <summary>
        /// 获取校准分段
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="type">获取类型 </param>
        /// <param name="iRangeIndex">量程索引</param>
        /// <returns></returns>
        public CailEnum.Reply GetCaliSegment(CailBox box, int chlID, CailEnum.StepADType type, byte iRangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // The StepADType value chooses what kind of segment is read for the given channel
                // and range.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetCaliSegment(box.DevType, box.DevID, box.xwjID, chlID, type, iRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置校准值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="kbTemp"></param>
        /// <param name="IsAD">true为设置AD校准值,false为设置标准源校准值</param>
        /// <param name="IsfloatKB">浮点型kb校准值</param>
        public CailEnum.Reply SetCaliData(CailBox box, int chlID, Common.Cail.Calculate.KBValue kbTemp, bool IsAD, byte segIndex, byte type,
            bool isCurrentInfo, byte iRangeIndex, bool IsfloatKB = false)
        {
            // IsfloatKB defaults to false, so callers that omit it send false; IsAD, segIndex,
            // type and isCurrentInfo are passed through unchanged.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendSendCaliXWJSetCaliData(box.DevType, box.DevID, box.xwjID,
                    chlID, kbTemp, IsAD, segIndex, type, isCurrentInfo, iRangeIndex, cailMessage, IsfloatKB);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置校准过程信息
        /// </summary>
        public CailEnum.Reply SetCaliBaseInfo(CailBox box, byte[] CaliTime, uint CaliSoftVer, uint ToolSoftVer, string strCaliPersion)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // CaliTime is sent as a raw byte array, and the two versions as uint, together
                // with strCaliPersion, all forwarded without change.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetCaliBaseInfo(box.DevType, box.DevID, box.xwjID, CaliTime,
                    CaliSoftVer, ToolSoftVer, strCaliPersion, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发工装查询校准信息
        /// </summary>
        public CailEnum.Reply GetCaliBaseInfo(CailBox box)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetCaliBaseInfo(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// The four step setters differ only in the client method they call; each sends a channel,
        /// a range index byte and a raw uint set value.
        /// </summary>
        public CailEnum.Reply SetStepCV(CailBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetStepCV(box.DevType, box.DevID, box.xwjID, chlID, nRangeIndex, SetValue, cailMessage);
            };
            return PerformCmd(actSend);
        }

        public CailEnum.Reply SetStepDV(CailBox box, int chlID, byte CurRangeIndex, uint SetValue)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetStepDV(box.DevType, box.DevID, box.xwjID, chlID, CurRangeIndex, SetValue, cailMessage);
            };
            return PerformCmd(actSend);
        }

        public CailEnum.Reply SetStepCC(CailBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetStepCC(box.DevType, box.DevID, box.xwjID, chlID, nRangeIndex, SetValue, cailMessage);
            };
            return PerformCmd(actSend);
        }

        public CailEnum.Reply SetStepDC(CailBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetStepDC(box.DevType, box.DevID, box.xwjID, chlID, nRangeIndex, SetValue, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// A fixed 0 is passed after chlID; the device's reply message comes back through cailMsg.
        /// </summary>
        public CailEnum.Reply GetSampleInfo(CailBox box, int chlID, out CailMessage cailMsg)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetSampleInfo(box.DevType, box.DevID, box.xwjID, chlID, 0, cailMessage);
            };
            return PerformCmd(actSend, out cailMsg);
        }

        /// <summary>
        /// The three type bytes are forwarded as given, and the reply message is returned through
        /// cailMsg.
        /// </summary>
        public CailEnum.Reply GetStartZeroPointInfo(CailBox box, int chlID, byte ZeroCaliType, byte CurRangeType, byte VolRangeType, out CailMessage cailMsg)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJStartZeroPoint(box.DevType, box.DevID, box.xwjID, chlID, ZeroCaliType, CurRangeType, VolRangeType, cailMessage);
            };
            return PerformCmd(actSend, out cailMsg);
        }

        /// <summary>
        /// 下发读汇读电压电流
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="sampleType">0电压,1电流</param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public CailEnum.Reply GetVoltCurr(CailBox box, int chlID, byte sampleType, out CailMessage cailMsg)
        {
            // The reply message, returned through cailMsg, is where the caller finds the answer to
            // the voltage or current request.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetVoltCurr(box.DevType, box.DevID, box.xwjID, chlID, sampleType, cailMessage);
            };
            return PerformCmd(actSend, out cailMsg);
        }

        /// <summary>
        /// 下发校准分段
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="stCaliType">wd电流or电压</param>
        ///  /// <param name="CaliSegmentID">校准序号 量程索引</param>
        ///  /// <param name="CurRangeIndex">电流量程序号 02H为大电流,其他本项不起作用</param>
        ///  /// <param name="VolRangeIndex">电压量程序号 02H为大电流,其他本项不起作用</param>
        /// <returns></returns>
        public CailEnum.Reply SetCaliSegmen(CailBox box, int chlID, CailEnum.StepADType stCaliType, byte CaliSegmentID, byte CurRangeIndex, byte VolRangeIndex)
        {
            // CurRangeIndex and VolRangeIndex are always sent, including for segments where the
            // parameter notes say they have no effect.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetCaliSegment(box.DevType, box.DevID, box.xwjID, chlID, stCaliType,
                    CaliSegmentID, CurRangeIndex, VolRangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发读工装校准序号数据
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="stCaliType">类型WD,电流or电压</param>
        /// <param name="CaliSegmentIndex">校准序号</param>
        /// <param name="rangeIndex">量程索引</param>
        /// <returns></returns>
        public CailEnum.Reply GetCaliDataKB(CailBox box, int chlID, CailEnum.StepADType stCaliType, byte CaliSegmentIndex, byte rangeIndex)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // CaliSegmentIndex and rangeIndex go out unchanged; only the reply code returns,
                // not the KB values themselves.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetCaliData(box.DevType, box.DevID, box.xwjID, chlID,
                    stCaliType, CaliSegmentIndex, rangeIndex, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置整个通道关闭
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetChannelShut(CailBox box, int chlID)
        {
            // Sends one channel number; the reply code is all that comes back.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetChannelShut(box.DevType, box.DevID, box.xwjID, chlID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置获取不同时刻AUX通道值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        public CailEnum.Reply GetAucChannelValue(CailBox box, int chlID, out CailMessage cailMsg)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Uses the overload with an out message, so channel values from the reply reach
                // the caller through cailMsg.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetAucChannelValue(box.DevType, box.DevID, box.xwjID, chlID, cailMessage);
            };
            return PerformCmd(actSend, out cailMsg);
        }

        /// <summary>
        /// 设置获取两个温度点的AD校准值
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply GetTemperatureValue(CailBox box)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Takes no channel or range; the whole box is addressed.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetTemperatureValue(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置多采热敏电阻参数表 刷新多采热敏电阻公式
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetTresistorTable(CailBox box, byte PackageNo, byte SensorType, short MaxTemprature, short MinTemprature, byte TempratuACKace)
        {
            // Two overloads share this name: this one sends temperature bounds and a byte, the
            // next sends a short and an int array under the same package and sensor type.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetTresistorTable(box.DevType, box.DevID, box.xwjID,
                    PackageNo, SensorType, MaxTemprature, MinTemprature, TempratuACKace, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置多采热敏电阻参数表 刷新多采热敏电阻公式
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetTresistorTable(CailBox box, byte PackageNo, byte SensorType, short Res, int[] Data)
        {
            // Data is passed to the client as is; this method does not check its length.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetTresistorTable(box.DevType, box.DevID, box.xwjID, PackageNo, SensorType, Res, Data, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 查询操作结果
        /// </summary>
        /// <returns></returns>
        public CailEnum.Reply GetCheckOperaResult(CailBox box, int chlID = 0x01, byte checktype = 0x00)
        {
            // With only the box given, this checks channel 1 with check type 0; checktype goes
            // after the message in the client call.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJCheckOperaResult(box.DevType, box.DevID, box.xwjID, chlID, cailMessage,checktype);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置开始校准
        /// </summary>
        /// <returns></returns>
        public CailEnum.Reply SetBeginCali(CailBox box, int chlID)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Begin and end calibration are separate exchanges, each waiting for its own
                // reply.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJBeginCali(box.DevType, box.DevID, box.xwjID, chlID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置结束校准
        /// </summary>
        /// <returns></returns>
        public CailEnum.Reply SetEndCali(CailBox box, int chlID)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJEndCali(box.DevType, box.DevID, box.xwjID, chlID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 工装清校准数据
        /// </summary>
        /// <returns></returns>
        public CailEnum.Reply SetXWJInitEEPROM(CailBox box)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Addresses the whole box, with no channel argument.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJInitEEPROM(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发辅通道温度类型
        /// </summary>
        /// <param name="box"></param>
        /// <param name="auxTempType"></param>
        /// <returns></returns>
        public CailEnum.Reply SetAuxTempType(CailBox box, CailEnum.AuxTempType auxTempType)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // The AuxTempType enum value is forwarded for the client to encode.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetTempType(box.DevType, box.DevID, box.xwjID, auxTempType, cailMessage);
            };
            return PerformCmd(actSend);
        }
        /// <summary>
        ///设置配置最大量程序号 
        /// </summary>
        /// <param name="box"></param>
        /// <param name="VolRangeNum">电压量程数</param>
        /// <param name="CurRangeNum">电流量程数</param>
        /// <returns></returns>
        public CailEnum.Reply SetValidRangeNum(CailBox box, byte VolRangeNum, byte CurRangeNum)
        {
            Action<CailMessage> actSend = cailMessage =>
            {
                // Both range counts are single bytes, so each can be at most 255.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetValidRangeNum(box.DevType, box.DevID, box.xwjID, VolRangeNum, CurRangeNum, cailMessage);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发设置设备配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="readOrSet">读取或设置</param>
        /// <param name="btSampleRate">采样频率</param>
        /// <param name="btCVDSupport">支持采集量</param>
        /// <param name="btLogicChlNum">逻辑通道数</param>
        /// <param name="btLogicStart">逻辑起始</param>
        /// <param name="btDesignChlNum">设计通道数</param>
        /// <returns></returns>
        public CailEnum.Reply SetMultimeterDevConfig(CailBox box, byte readOrSet, byte btSampleRate = 0x00, byte btCVDSupport = 0x00, byte btLogicChlNum = 0,
            byte btLogicStart = 0, byte btDesignChlNum = 0)
        {
            // box is passed as well as its IDs; all byte settings default to 0 when omitted.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetDevConfig(box.DevType, box.DevID, box.xwjID, readOrSet,
                    box, cailMessage, btSampleRate, btCVDSupport, btLogicChlNum, btLogicStart, btDesignChlNum);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 下发工装设置设备配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="readOrSet">读取或设置</param>
        /// <param name="btSampleRate">采样频率</param>
        /// <param name="btCVDSupport">支持采集量</param>
        /// <param name="ToolLogicChlNum">工装逻辑通道数</param>
        /// <param name="btLogicStart">逻辑起始</param>
        /// <param name="ToolDesignChlNum">工装设计通道数</param>
        /// <returns></returns>
        public CailEnum.Reply SetToolDevConfig(CailBox box, byte readOrSet, byte btSampleRate = 0x00, byte btCVDSupport = 0x00, ushort ToolLogicChlNum = 0x00,
            byte btLogicStart = 0x00, ushort ToolDesignChlNum = 0x00)
        {
            // Same shape as SetMultimeterDevConfig but through SendCaliToolSetDevConfig, and the
            // channel counts are ushort, so values such as 300 fit where a byte would not.
            Action<CailMessage> actSend = cailMessage =>
            {
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliToolSetDevConfig(box.DevType, box.DevID, box.xwjID, readOrSet,
                    box, cailMessage, btSampleRate, btCVDSupport, ToolLogicChlNum, btLogicStart, ToolDesignChlNum);
            };
            return PerformCmd(actSend);
        }

        /// <summary>
        /// 设置多路采集器的中英文仪表标识
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetDevLanguage(CailBox box)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // box.FuncSet is sent together with box itself.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJModifyLanguage(box.DevType, box.DevID, box.xwjID, box.FuncSet, box, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发(ASCII码)设置夹具版本号，软件版本，计量日期，生产日期 设置夹具版本号，软件版本，计量日期，生产日期，夹具ID
        /// </summary>
        /// <param name="box"></param>
        /// <param name="eSetToolInfo">设置类型</param>
        /// <returns></returns>
        public CailEnum.Reply SetToolInfo(CailBox box, CailEnum.eSetToolInfo eSetToolInfo)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // eSetToolInfo selects which tool field the client sends from box.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliToolInfo(box.DevType, box.DevID, box.xwjID, box, eSetToolInfo, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发读取工装软硬件版本量程
        /// </summary>
        /// <param name="box"></param>
        /// <param name="InfoType"></param>
        /// <returns></returns>
        public CailEnum.Reply GetFixInfo(CailBox box, CailEnum.eGetFixInfo InfoType)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // InfoType selects which tool information the device is asked for.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetFixInfo(box.DevType, box.DevID, box.xwjID, InfoType, cailMessage);
            };
            return PerformCmd(act);
        }
        /// <summary>
        /// 下发控制工装上电或断电命令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="LayerID">层ID</param>
        /// <param name="plantPos">在层上位置序号，1为主板，2为子板</param>
        /// <param name="bPower">上下电标志</param>
        /// <returns></returns>
        public CailEnum.Reply GetCtrlPower(CailBox box, byte LayerID, byte plantPos, bool bPower)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // LayerID and plantPos pick the board, and bPower is forwarded as a bool.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendSendCaliXWJCtrlPower(box.DevType, box.DevID, box.xwjID, LayerID, plantPos, bPower, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发读取辅通道温度偏移值/压力值
        /// </summary>
        /// <returns></returns>
        public CailEnum.Reply GetAuxTempOffsetOrPresure(CailBox box, CailEnum.GetOrSetPresureOrTemp cmdType)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // cmdType decides whether offsets or pressure are read.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWGetAuxTempOffsetOrPresure(box.DevType, box.DevID, box.xwjID, cmdType, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        ///下发温度偏移值设置
        /// </summary>
        /// <param name="box"></param>
        /// <param name="arrayChnlOffset"></param>
        /// <returns></returns>
        public CailEnum.Reply SetAuxTempOffset(CailBox box, short[] arrayChnlOffset)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Setting offsets reuses the read method, chosen by the SetTemp_Offset command
                // type and given the offset array.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWGetAuxTempOffsetOrPresure(box.DevType, box.DevID, box.xwjID,
                    CailEnum.GetOrSetPresureOrTemp.SetTemp_Offset, arrayChnlOffset, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发查询特殊功能
        /// </summary>
        public CailEnum.Reply GetPeculiarFunction(CailBox box)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Addresses the whole box, without a channel.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJPeculiarFunction(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发设置工装的不同模式（输出电压/输出电流而非电压恒压源模式）
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetToolMode(CailBox box, int chlID, byte calmode, byte nRangeIndex, double Voltage, byte PwrSrcType)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // calmode, nRangeIndex, Voltage and PwrSrcType are all forwarded as given to the
                // channel.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetToolMode(box.DevType, box.DevID, box.xwjID, chlID, calmode, nRangeIndex, Voltage, PwrSrcType, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发设置工装输出电压值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="Voltage"></param>
        /// <returns></returns>
        public CailEnum.Reply SetToolOutPutVoltage(CailBox box, int chlID, double Voltage, byte PwrSrcType)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Voltage stays a double here; any conversion for sending is left to the client
                // method.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetToolOutPutVoltage(box.DevType, box.DevID, box.xwjID, chlID, Voltage, PwrSrcType, cailMessage);
            };
            return PerformCmd(act);
        }
        /// <summary>
        /// 25V/5A以下工装用于电池线组和外电流采集器提供输出电压和电流
        /// </summary>
        public CailEnum.Reply GetMeterValue(CailBox box, out CailMessage cailMsg)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // The reply message comes back through cailMsg, the only route for the meter
                // reading.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetMeterValue(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(act, out cailMsg);
        }

        /// <summary>
        /// 下发获取AD回检结果
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public CailEnum.Reply GetResisValue(CailBox box, byte iRangeIndex, int chlID)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // chlID is placed before iRangeIndex in the client call, the reverse of this
                // method's parameter order.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJGetResisValue(box.DevType, box.DevID, box.xwjID, chlID, iRangeIndex, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发设置工装电阻值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="iRangeIndex"></param>
        /// <param name="dImpedance"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public CailEnum.Reply SetResisValue(CailBox box, byte iRangeIndex, double dImpedance, int chlID)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Same reordering as GetResisValue, with dImpedance added after the range index.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetResisValue(box.DevType, box.DevID, box.xwjID, chlID, iRangeIndex, dImpedance, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发开路电压，中值，电阻上限值
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply SetResetValue(CailBox box)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Sends only the device address; this method supplies no values.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJSetResetValue(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(act);
        }

        /// <summary>
        /// 下发检查工装状态命令
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public CailEnum.Reply CheckDevStatus(CailBox box)
        {
            Action<CailMessage> act = cailMessage =>
            {
                // Like the other commands, a missing reply within 3000 ms is reported through the
                // reply code rather than an exception.
                ClientSelect.GetClient(_listClient, box.dev.SvrIP).SendCaliXWJCheckDevStatus(box.DevType, box.DevID, box.xwjID, cailMessage);
            };
            return PerformCmd(act);
        }
        #endregion


        /// <summary>
        /// Runs on whatever thread raises OnLineMsg, not the caller's thread, and is the only place
        /// in this class that releases a command lock.
        /// </summary>
        private void _client_OnLineMsg(NetEvent e)
        {
            // Events whose Msg1 is not a CailMessage are ignored.
            CailMessage cailMessage = e.Msg1 as CailMessage;
            if (cailMessage == null)
                return;
            // Replies for another task ID are left for the instance that sent them.
            if (cailMessage.taskID != _nTaskID)
                return;
            // Type 7000 is stored as REPLY_YES and 7001 as REPLY_NO; any other type returns before
            // the unlock, so the waiting call keeps waiting.
            if ((int)e.MsgType == 7000)
            {
                // The reply is stored before the lock is released, so the woken PerformCmd reads
                // the new entry when it calls GetReply.
                _replyManagement.UpdateReply(cailMessage.cmdID, CailEnum.Reply.REPLY_YES, cailMessage);
            }
            else if ((int)e.MsgType == 7001)
            {
                _replyManagement.UpdateReply(cailMessage.cmdID, CailEnum.Reply.REPLY_NO, cailMessage);
            }
            else
                return;
            // Releasing by command ID wakes only the PerformCmd waiting on that ID; if that call
            // already timed out, its lock entry has been removed.
            _caliLockManagement.CaliCmdThread_UnLock(cailMessage.cmdID);
        }
    }
}
