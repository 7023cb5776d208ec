/*
 * Sends calibration commands to devices and their Xwj boxes and reports each outcome as a bool.
 * Every command follows the same path: the box or device is resolved through Dev and SvrIP to a
 * Client in the dictionary shared through the constructor, a fresh CaliCmdReplyMsg is built with
 * one of the two timeouts, the matching Client send method fills that reply, and the result is
 * reply.IsSendSuccess(). Commands that write settings then confirm them by polling
 * GetCheckOperaResult for up to five seconds, or forty seconds after a reset. The channel flags
 * IsOccupy and IsStartCali are kept on CaliChannel objects owned by the Client and are used to
 * skip commands already in effect. Exceptions are logged and become false, so callers see one
 * failure signal.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.NewCali;
using Network;
using Common.Resource;

namespace DorveMex.Models
{
    /// <summary>
    /// 校准命令管理
    /// </summary>
    public class CaliCmdManage
    {
        #region 命令超时时间
        /// <summary>
        /// Timeout given to the reply of the controller-level commands: work state, occupied query,
        /// and the occupy/release commands that address a box by DevType and DevID only.
        /// </summary>
        private const ushort CaliZwjCmdTimeOut = 2000;
        /// <summary>
        /// Timeout given to the reply of every command addressed to a specific box (DevType, DevID,
        /// XwjID), including each GetCheckOperaResult poll made while confirming a write.
        /// </summary>
        private const ushort CaliXwjCmdTimeOut = 3000;
        #endregion

        /// <summary>
        /// 客户端对象列表
        /// </summary>
        Dictionary<string, Client> _dicClient = new Dictionary<string, Client>();

        /// <summary>
        /// 校准指令管理构造
        /// </summary>
        /// <param name="dicClient"></param>
        public CaliCmdManage(Dictionary<string, Client> dicClient)
        {
            // Keeps the caller's dictionary object itself, so clients the caller adds or removes
            // later are seen by every lookup here. A null argument is allowed, because
            // LookForClient checks for a null dictionary and returns null.
            _dicClient = dicClient;
        }

        #region 查找客户端信息
        /// <summary>
        /// 通过识别器IP地址查找客户端
        /// </summary>
        /// <param name="strIP"></param>
        /// <returns></returns>
        Client LookForClient(string strIP)
        {
            // ContainsKey throws on a null key; the catch turns that into a logged error and a
            // null client instead of an exception.
            try
            {
                // A null dictionary or an IP that has no entry gives null without logging; the
                // public callers log "client null" themselves.
                if (_dicClient == null || !_dicClient.ContainsKey(strIP))
                {
                    return null;
                }

                // The key was just checked, so the indexer finds it unless the shared dictionary
                // is changed between the two calls; a KeyNotFoundException in that case is caught
                // below.
                return _dicClient[strIP];
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 查询识别器所属的客户端
        /// </summary>
        /// <param name="dev">设备对象</param>
        /// <returns></returns>
        Client LookForClient(Device dev)
        {
            // Devices are matched to clients only by the SvrIP string, so every device with the
            // same SvrIP resolves to the same Client.
            if (dev != null)
            {
                return LookForClient(dev.SvrIP);
            }
            return null;
        }
        #endregion

        #region 寻位机
        /// <summary>
        /// 根据盒子对象获取客户端对象
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        Client LookForClient(CaliXwjBox box)
        {
            // The lookup runs box -> box.Dev -> Dev.SvrIP -> client; a null box or a null Dev both
            // give null.
            if (box != null)
            {
                return LookForClient(box.Dev);
            }
            return null;
        }

        /// <summary>
        /// 根据盒子对象获取通道对象
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nChlIndex"></param>
        /// <returns></returns>
        public CaliChannel LookForCaliChl(CaliXwjBox box, int nChlIndex)
        {
            // Returns null when the box is null or has no client; otherwise the Client does the
            // channel search. nChlIndex is passed unchanged, so callers must give a zero-based
            // index, while the other methods in this class turn a one-based chlID into chlID - 1.
            if (box != null)
            {
                Client client = LookForClient(box);
                if (client != null)
                {
                    return client.LookForCaliChl(box, nChlIndex);
                }
                return null;
            }
            return null;
        }
        #endregion

        #region 控制器指令
        /// <summary>
        /// 查询控制器识别器工作状态
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool QueryDevWorkState(Device dev)
        {
            // Unlike the box methods, this reads dev.SvrIP directly, so a null dev raises a
            // NullReferenceException that the catch logs and turns into false.
            try
            {
                Client client = LookForClient(dev.SvrIP);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // A new reply object is made for every command and handed to the Client, which
                // records the outcome on it; only the send success flag is returned here, and the
                // reply is then dropped.
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliZwjCmdTimeOut);
                client.CailZwjCheckWork(dev.DevType, dev.DevID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 查询控制器识别器的占用状态
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool QueryDevOccupied(Device dev)
        {
            // Same flow as QueryDevWorkState, but the Client is asked for the occupied state; a
            // null dev also ends in the catch and returns false.
            try
            {
                Client client = LookForClient(dev.SvrIP);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliZwjCmdTimeOut);
                client.CailZwjQueryOccupy(dev.DevType, dev.DevID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 控制器占用/释放寻位机指定通道
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="bOccupy"></param>
        /// <returns></returns>
        public bool QccupyXwjChl(CaliXwjBox box, int chlID, bool bOccupy)
        {
            // chlID is one-based. It picks the channel object (index chlID - 1) and also the bit
            // that is set in the occupy mask.
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // The channel must exist on the Client; without it the local occupy flag could not
                // be updated, so the method fails before sending anything.
                CaliChannel chl = client.LookForCaliChl(box, chlID - 1);
                if (chl == null)
                {
                    LogNC.LogErr("CaliChl null");
                    return false;
                }

                // Only the local IsOccupy flag is consulted. When it already matches the request,
                // no command is sent and true is returned.
                if (chl.IsOccupy == bOccupy)
                {
                    return true;
                }

                // lockFlag: 1 asks for exclusive occupation, 2 asks for release, as the inline
                // comment says.
                byte lockFlag = (byte)(bOccupy ? 1 : 2);//1 为独占；2为释放
                Dictionary<int, byte> dicChlStatus = new Dictionary<int, byte>();
                // The mask has one bit per channel, keyed by the box's XwjIndex. Example: chlID 3
                // gives 1 << 2 = 0x04, so only the third channel is occupied or released. Channels
                // 1 to 8 map onto bits 0 to 7 of the byte.
                dicChlStatus[box.XwjIndex] = (byte)((1) << (chlID - 1));
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliZwjCmdTimeOut);
                // The controller command names the box only through the XwjIndex key of the
                // dictionary, together with DevType and DevID; XwjID is not passed.
                client.CailZwjOccupy(box.DevType, box.DevID, lockFlag, dicChlStatus, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                // The flag changes only after the send succeeded, so a failed command leaves the
                // local state as it was and a retry will send again.
                chl.IsOccupy = bOccupy;
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 控制器占用/释放寻位机所有通道
        /// </summary>
        /// <param name="box"></param>
        /// <param name="bOccupy"></param>
        /// <returns></returns>
        public bool QccupyXwjAllChl(CaliXwjBox box, bool bOccupy)
        {
            try
            {
                // No cached flags are checked here. The command is sent every time, even when all
                // channels already have the requested state.
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                byte lockFlag = (byte)(bOccupy ? 1 : 2);//1 为独占；2为释放
                Dictionary<int, byte> dicChlStatus = new Dictionary<int, byte>();
                // The mask covers every channel the box reports through ChlCount; see
                // QccupyAllXwjChlID for the mapping.
                dicChlStatus[box.XwjIndex] = QccupyAllXwjChlID(box);
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliZwjCmdTimeOut);
                client.CailZwjOccupy(box.DevType, box.DevID, lockFlag, dicChlStatus, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                // After a successful send, every channel the Client lists for this DevType, DevID
                // and XwjID is marked, whatever ChlCount gave for the mask.
                List<CaliChannel> lstChnl = client.LookForAllCaliChl(box.DevType, box.DevID, box.XwjID);
                foreach (CaliChannel chnl in lstChnl)
                {
                    chnl.IsOccupy = bOccupy;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取通道占用/释放 通道ID转换
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public byte QccupyAllXwjChlID(CaliXwjBox box)
        {
            try
            {
                // The result has the low ChlCount bits set, the same as (1 << n) - 1 for n from 1
                // to 8. Example: ChlCount 5 gives 0x1f, that is channels 1 to 5. Zero, negative or
                // larger counts fall to the default 0xff, meaning all eight bits. A null box
                // throws inside the try and also ends as 0xff.
                switch (box.ChlCount)
                {
                    case 1:
                        return 0x01;
                    case 2:
                        return 0x03;
                    case 3:
                        return 0x07;
                    case 4:
                        return 0x0f;
                    case 5:
                        return 0x1f;
                    case 6:
                        return 0x3f;
                    case 7:
                        return 0x7f;
                    case 8:
                        return 0xff;
                    default:
                        return 0xff;
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return 0xff;
            }
        }
        #endregion

        #region 寻位机指令
        /// <summary>
        /// 查询下位机操作结果数据
        /// 获取序列号为采集器序列号
        /// 搜索采集器ID号为0xff
        /// 通道ID为1
        /// 操作状态码为0
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="checkType"></param>
        /// <returns></returns>
        public bool GetCheckOperaResult(CaliXwjBox box, int chlID = 1, byte checkType = 0)
        {
            // Asks the box for the result of its last operation. The defaults (channel 1, check
            // type 0) are what most setters below use for confirmation. It returns true only when
            // the reply reports success, so it serves both as a single check and as the body of
            // the five-second polling loops.
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Note the argument order: the Client takes chlID before the reply and checkType
                // after it.
                client.SendCaliXwjCheckOperaResult(box.DevType, box.DevID, box.XwjID, chlID, reply, checkType);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 握手
        /// 收到这个握手命令，则认为校准软件正在对寻位机进行校准
        /// 寻位机准备好校准参数和数据，等待校准软件下一步命令
        /// 如果一段时间寻位机一直没有收到命令，它自动删除校准参数和数据
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetConnect(CaliXwjBox box)
        {
            // Sends the handshake described in the summary. Callers that need the box to keep its
            // calibration data ready have to send further commands before the box drops it.
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjConnect(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机基本信息
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxBaseInfo(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Only success is returned; any data the reply carries is not used by this class.
                client.SendCaliXwjGetBaseInfo(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机辅助温度偏移
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetAuxTempOffset(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The same Client method serves both reading and writing the offsets. The enum
                // member passed here selects the read, and SetAuxTempOffset passes another member
                // together with the offset array.
                client.SendCaliXwjGetAuxTempOffsetOrPresure(box.DevType, box.DevID, box.XwjID, CaliEnum.CaliXwjPressTempCmdTypes.获取诧瓤赡, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机辅助温度偏移
        /// </summary>
        /// <param name="box"></param>
        /// <param name="arrayChnlOffset"></param>
        /// <returns></returns>
        public bool SetAuxTempOffset(CaliXwjBox box, short[] arrayChnlOffset)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // Exactly eight channel offsets are required; any other length returns false
                // without logging or sending. A null array throws on Length, which the catch logs
                // and turns into false.
                if (arrayChnlOffset.Length != 8)
                {
                    return false;
                }

                var result = false;
                // The start time and a near-zero span set up the retry window below; the span is
                // measured with DateTime.Now, so a clock change while waiting moves the window.
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                // The set command is sent again until one send succeeds or 5000 ms have passed.
                // There is no pause between tries, so the number of tries depends only on how long
                // each send takes.
                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                    client.SendCaliXwjGetAuxTempOffsetOrPresure(box.DevType, box.DevID, box.XwjID, CaliEnum.CaliXwjPressTempCmdTypes.设置鸹瓤赡, arrayChnlOffset, reply);
                    result = reply.IsSendSuccess();
                    if (result)
                    {
                        break;
                    }
                    // The span is updated only after a failed try, and the check comes before the
                    // next send. A try that starts just before 5000 ms can therefore end after the
                    // window.
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                // result holds the outcome of the last try; the write itself is not confirmed with
                // GetCheckOperaResult here, unlike most setters.
                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机特殊功能情况
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxPeculiarFunction(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // A single send is made with no confirmation; the returned bool only says that the
                // query reached the box.
                client.SendCaliXwjPeculiarFunction(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机固有信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="infoType">获取信息类型</param>
        /// <returns></returns>
        public bool GetBoxFixInfo(CaliXwjBox box, CaliEnum.GetXwjFixInfoTypes infoType)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // infoType chooses which fixed information the box returns; the call is otherwise
                // the same for every type.
                client.SendCaliXwjGetFixInfo(box.DevType, box.DevID, box.XwjID, infoType, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 收到这个指令寻位机将通过IO扩展端口，控制接线转换板
        /// </summary>
        /// <param name="box"></param>
        /// <param name="LayerID"></param>
        /// <param name="plantPos"></param>
        /// <param name="bPower"></param>
        /// <returns></returns>
        public bool SetCtrlPower(CaliXwjBox box, byte LayerID, byte plantPos, bool bPower)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // LayerID and plantPos select the position on the wiring board and bPower switches
                // it on or off. The values go to the Client unchecked, and there is no
                // confirmation poll.
                client.SendCaliXwjCtrlPower(box.DevType, box.DevID, box.XwjID, LayerID, plantPos, bPower, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机电压量程信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxVoltBaseInfo(CaliXwjBox box,  byte nRangeIndex)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // nRangeIndex selects which voltage range is queried; the charge and discharge
                // current queries below use the same pattern with their own Client methods.
                client.SendCaliXwjGetVoltBaseInfo(box.DevType, box.DevID, box.XwjID, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机充电电流信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxChgCurrBaseInfo(CaliXwjBox box,  byte nRangeIndex)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Charge-current range query; it differs from the voltage and discharge versions
                // only in the Client method it calls.
                client.SendCaliXwjGetChgCurrBaseInfo(box.DevType, box.DevID, box.XwjID, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机放电电流信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxDisChgCurrBaseInfo(CaliXwjBox box, byte nRangeIndex)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjGetDisChgCurrBaseInfo(box.DevType, box.DevID, box.XwjID, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机指定类型手动校准段数据
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="type"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxCaliSegment(CaliXwjBox box, int chlID, CaliEnum.StepADTypes type, byte nRangeIndex)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Asks for one channel's manual calibration segment of the given StepADTypes in
                // the chosen range; chlID is passed as given (one-based) and not checked against
                // any channel object.
                client.SendCaliXwjGetCaliSegment(box.DevType, box.DevID, box.XwjID, chlID, type, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机阻值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool GetBoxResisValue(CaliXwjBox box, byte nRangeIndex, int chlID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Note that the method takes the range first and the channel second, but the
                // Client takes chlID before nRangeIndex.
                client.SendCaliXwjGetResisValue(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机稳定后的阻值与温度值
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetBoxTemperatureValue(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The reply returns only success or failure; any readings it holds are not read
                // here.
                client.SendCaliXwjGetTemperatureValue(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置更新温西表
        /// </summary>
        /// <param name="box"></param>
        /// <param name="PackageNo"></param>
        /// <param name="TempratuACKace"></param>
        /// <returns></returns>
        public bool SetBoxTresistorTable(CaliXwjBox box, byte PackageNo, byte SensorType, short MaxTemprature, short MinTemprature, byte TempratuACKace)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The temperature table header (package number, sensor type, temperature limits
                // and the last byte argument) is sent first; a failed send ends the method before
                // any confirmation is tried.
                client.SendCaliXwjSetTresistorTable(box.DevType, box.DevID, box.XwjID, PackageNo, SensorType,
                                                    MaxTemprature, MinTemprature, TempratuACKace, reply);
                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                /*等待5s*/
                bool result = false;
                // From here on the write is confirmed: GetCheckOperaResult is polled on channel 1
                // with check type 0 until it succeeds or 5000 ms have passed.
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                // Each pass sends a new query with its own reply, with no pause between passes;
                // the first success stops the loop.
                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                // false here means the header was sent but no confirmation arrived in the window.
                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机温度采样点电阻表
        /// </summary>
        /// <param name="box"></param>
        /// <param name="PackageNo"></param>
        /// <param name="SensorType"></param>
        /// <param name="Res"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public bool SetBoxTresistorTable(CaliXwjBox box, byte PackageNo, byte SensorType, short Res, int[] Data)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // This overload sends one package of sample points (Res with the Data array)
                // instead of the header values; the two overloads are told apart only by their
                // parameter types.
                client.SendCaliXwjSetTresistorTable(box.DevType, box.DevID, box.XwjID, PackageNo, SensorType, Res, Data, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    // Confirmation is the same as for the header: channel 1, check type 0, up to
                    // 5000 ms.
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true; ;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机温度阻抗
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="dImpedance"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool SetBoxResisValue(CaliXwjBox box, byte nRangeIndex, double dImpedance, int chlID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The method's parameters (range, impedance, channel) are passed to the Client in
                // a different order: chlID, nRangeIndex, dImpedance.
                client.SendCaliXwjSetResisValue(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, dImpedance, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    // The confirmation query always names channel 1, not the chlID that was
                    // written.
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机设备复位
        /// </summary>
        /// <param name="box"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetBoxResetValue(CaliXwjBox box, ref string strErr)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // strErr is a ref parameter and is written only on failure paths, so on success
                // the caller's earlier value is left as it was; a missing client also leaves it
                // unchanged.
                client.SendCaliXwjSetResetValue(box.DevType, box.DevID, box.XwjID, reply);
                if (!reply.IsSendSuccess())
                {
                    // A failed reset command stops before any waiting, and the message tells the
                    // caller to halt the test.
                    strErr = "设置设备复位失败,停止测试!";
                    return false;
                }

                /*等待40s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;
                // Check type 0x02 is passed to the result query here, in place of the 0 used by
                // the other confirmations in this class.
                byte checkType = 0x02;
                // The box is given up to 40000 ms to report that the reset has finished; the
                // result is queried again after each three-second pause.
                while (dateOpreSpan.TotalMilliseconds < 40000)
                {
                    result = GetCheckOperaResult(box, 1, checkType);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                    // Thread.Sleep blocks the calling thread for each pause, so a caller on a UI
                    // thread freezes for up to the whole wait.
                    System.Threading.Thread.Sleep(3000);
                }

                if (!result)
                {
                    strErr = "查询设备复位状态失败,停止测试!";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception text is returned to the caller through strErr as well as being
                // logged.
                strErr = ex.ToString();
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 检查下位机状态
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool CheckDevStatus(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Sends a single status query with no polling; the bool covers only whether the
                // box answered successfully.
                client.SendCaliXwjCheckDevStatus(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机校准k与b
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="stCaliType"></param>
        /// <param name="nSegmentIndex"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool GetBoxCaliDatKBa(CaliXwjBox box, int chlID, CaliEnum.StepADTypes stCaliType, byte nSegmentIndex, byte nRangeIndex)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Reads one pair of calibration coefficients, chosen by channel, calibration type,
                // segment index and range index.
                client.SendCaliXwjGetCaliData(box.DevType, box.DevID, box.XwjID, chlID, stCaliType, nSegmentIndex, nRangeIndex, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 通道开始校准指令,分为先结束在开始
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool ChlStartCali(CaliXwjBox box, int chlID)
        {
            try
            {
                // Starting calibration needs both the client and the channel object, because the
                // started state is kept on that channel.
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliChannel chl = client.LookForCaliChl(box, chlID - 1);
                if (chl == null)
                {
                    LogNC.LogErr("CaliChl null");
                    return false;
                }
                // The local IsStartCali flag short-circuits the command: a channel already marked
                // as started returns true without anything being sent.
                if (chl.IsStartCali)
                {
                    return true;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjBeginCali(box.DevType, box.DevID, box.XwjID, chlID, reply);

                // If the begin command fails, the channel may still be in a calibration on the
                // box. The method ends it and then begins again; if either of these two sends
                // fails, false is returned and the flag stays false.
                if (!reply.IsSendSuccess())
                {
                    CaliCmdReplyMsg reply2 = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                    client.SendCaliXwjEndCali(box.DevType, box.DevID, box.XwjID, chlID, reply2);
                    if (!reply2.IsSendSuccess())
                    {
                        return false;
                    }

                    CaliCmdReplyMsg reply3 = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                    client.SendCaliXwjBeginCali(box.DevType, box.DevID, box.XwjID, chlID, reply3);
                    if (!reply3.IsSendSuccess())
                    {
                        return false;
                    }
                }

                // The flag is set after the first begin succeeds or after the end-and-begin retry
                // succeeds, so later ChlStartCali calls skip the command and ChlEndCali will send
                // the end.
                chl.IsStartCali = true;
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 通道结束指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool ChlEndCali(CaliXwjBox box, int chlID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // The channel lookup uses chlID - 1, while the end command below is sent with the
                // one-based chlID.
                CaliChannel chl = client.LookForCaliChl(box, chlID - 1);
                if (chl == null)
                {
                    LogNC.LogErr("CaliChl null");
                    return false;
                }

                // A channel that is not marked as started is treated as already ended, and no
                // command is sent.
                if (!chl.IsStartCali)
                {
                    return true;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjEndCali(box.DevType, box.DevID, box.XwjID, chlID, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                // Clearing the flag only after a successful send keeps a failed end retryable by
                // the next call.
                chl.IsStartCali = false;
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 工装通道校准结束指令,无需判断是否开始校准为结束状态
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool ToolChlEndCali(CaliXwjBox box, int chlID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // The channel must still exist even though its flag is not checked, because the
                // flag is cleared after the send.
                CaliChannel chl = client.LookForCaliChl(box, chlID - 1);
                if (chl == null)
                {
                    LogNC.LogErr("CaliChl null");
                    return false;
                }

                //工装通道结束只需要进行操作并不需要校验是否已经开始校准
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // This end command is sent whether or not IsStartCali is set, which differs from
                // ChlEndCali.
                client.SendCaliXwjEndCali(box.DevType, box.DevID, box.XwjID, chlID, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                chl.IsStartCali = false;
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 通道关闭指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool ChlShut(CaliXwjBox box, int chlID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // This command neither looks up the channel object nor changes IsStartCali or
                // IsOccupy; those flags keep their values after the channel is shut.
                client.SendCaliXwjSetChannelShut(box.DevType, box.DevID, box.XwjID, chlID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置工装校准模式
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="toolCalimode"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool SetToolCaliModel(CaliXwjBox box, int chlID, CaliEnum.ToolCaliModes toolCalimode, byte nRangeIndex, double Voltage, byte PwrSrcType)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // After a successful send, one GetCheckOperaResult query on chlID decides the
                // result, with no five-second retry loop.
                client.SendCaliXwjSetToolMode(box.DevType, box.DevID, box.XwjID, chlID, toolCalimode, nRangeIndex, Voltage, PwrSrcType, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                return GetCheckOperaResult(box, chlID);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Maps a raw caliType byte to a tool calibration mode and applies it with
        /// SetToolCaliModel. An unmapped byte is logged together with its value and returns false
        /// without sending. box.SwitchToolCaliType is stored only after the mode was set and
        /// confirmed. Voltage and PwrSrcType are passed through unchanged, including their default
        /// values.
        /// </summary>
        public bool SetToolCaliModelByCaliType(CaliXwjBox box, int chlID, byte nRangeIndex, byte caliType, double Voltage = -2.147483648E10, byte PwrSrcType = 0)
        {
            try
            {
                CaliEnum.ToolCaliModes mode;
                if (!CaliEnum.ConvertToolCaliModes(caliType, out mode))
                {
                    LogNC.LogErr(Resource.SetTypesNotSupportedByToolingCalibrationMode + "：" + caliType);
                    return false;
                }
                if (!SetToolCaliModel(box, chlID, mode, nRangeIndex, Voltage, PwrSrcType))
                {
                    return false;
                }
                box.SwitchToolCaliType = caliType;
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置工装输出电压
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="voltage"></param>
        /// <param name="PwrSrcType"></param>
        /// <returns></returns>
        public bool SetToolOutputVolt(CaliXwjBox box, int chlID, double voltage, byte PwrSrcType)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The voltage is followed by one confirmation query on chlID, the same way as
                // SetToolCaliModel.
                client.SendCaliXwjSetToolOutPutVoltage(box.DevType, box.DevID, box.XwjID, chlID, voltage, PwrSrcType, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                return GetCheckOperaResult(box, chlID);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置电压电流校准段数
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="stCaliType"></param>
        /// <param name="CaliSegmentID"></param>
        /// <param name="CurRangeIndex">电流量程</param>
        /// <param name="VolRangeIndex">电压量程</param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetCaliSegmen(CaliXwjBox box, int chlID, CaliEnum.StepADTypes stCaliType, byte CaliSegmentID, byte CurRangeIndex, byte VolRangeIndex, out string strErr)
        {
            // strErr must be assigned because it is out. The missing-client and exception paths
            // leave it empty, so a false result with an empty strErr points to those cases and not
            // to the device.
            strErr = string.Empty;
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The current range index is passed before the voltage range index, the same order
                // as in this method's parameters.
                client.SendCaliXwjSetCaliSegment(box.DevType, box.DevID, box.XwjID, chlID, stCaliType, CaliSegmentID, CurRangeIndex, VolRangeIndex, reply);
                if (!reply.IsSendSuccess())
                {
                    strErr = Resource.SetCurrentRangeScaleChlCaliSegmentNumber + ":" + Resource.failed;
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                // The confirmation poll uses the written channel chlID, unlike the many setters
                // here that always query channel 1.
                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, chlID, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    // Failing after a successful send gives a message that names the result query,
                    // so the caller can tell a send failure from a confirmation failure.
                    strErr = Resource.QuerySettingOperationResult + ":" + Resource.failed;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置初始量程通道AD/DA校准数据
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="stCaliType"></param>
        /// <param name="nSegIndex"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="isCurrentInfo"></param>
        /// <param name="strErr"></param>
        /// <returns></returns>
        public bool SetInitRangeChlCaliData(CaliXwjBox box, int chlID, CaliEnum.StepADTypes stCaliType, byte nSegIndex, byte nRangeIndex, bool isCurrentInfo, out string strErr)
        {
            strErr = string.Empty;
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // Only AD_K of IntAfterKB is filled, taken from box.GetStandardKValue(); every
                // other field of the new CaliXwjKB keeps its default value.
                CaliXwjKB kbTemp = new CaliXwjKB();
                kbTemp.IntAfterKB.AD_K = box.GetStandardKValue();
                kbTemp.IntAfterKB.AD_K = box.GetStandardKValue();

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The true flag and the AD caliType match the first phase of
                // SetCurrRangeChlCaliData. The enum is cast to its byte value, and the trailing
                // false is passed for IsfloatKB.
                client.SendCaliXwjSetCaliData(box.DevType, box.DevID, box.XwjID, chlID, kbTemp, true, nSegIndex, (byte)stCaliType, isCurrentInfo, nRangeIndex, reply, false);

                if (!reply.IsSendSuccess())
                {
                    strErr = Resource.SetSetCaliData + ":" + Resource.failed;
                    return false;
                }

                // One confirmation query is made with no retry window, in contrast with the
                // five-second polling in SetCurrRangeChlCaliData.
                if (!GetCheckOperaResult(box, chlID))
                {
                    strErr = Resource.QuerySettingOperationResult + ":" + Resource.failed;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置电流量程各校准点数据(AD/DA)
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="nSegIndex"></param>
        /// <param name="kbTemp"></param>
        /// <param name="caliTypeAD"></param>
        /// <param name="caliTypeDA"></param>
        /// <param name="isCurrentInfo"></param>
        /// <param name="strErr"></param>
        /// <param name="IsfloatKB"></param>
        /// <returns></returns>
        public bool SetCurrRangeChlCaliData(CaliXwjBox box, int chlID, byte nRangeIndex, byte nSegIndex, CaliXwjKB kbTemp, byte caliTypeAD, byte caliTypeDA, bool isCurrentInfo, out string strErr, bool IsfloatKB)
        {
            // Writes the same kbTemp twice: first with the true flag and caliTypeAD, then with the
            // false flag and caliTypeDA. Each write is followed by a confirmation on chlID. The
            // _AD or _DA suffix in strErr shows which phase failed, and the DA write is never sent
            // if the AD phase fails.
            strErr = string.Empty;
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjSetCaliData(box.DevType, box.DevID, box.XwjID, chlID, kbTemp, true, nSegIndex, caliTypeAD, isCurrentInfo, nRangeIndex, reply, IsfloatKB);

                if (!reply.IsSendSuccess())
                {
                    strErr = Resource.SetSetCaliData + "_AD:" + Resource.failed;
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;
                // The AD write is confirmed by polling GetCheckOperaResult on chlID until it
                // succeeds or 5000 ms have passed.
                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, chlID);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    strErr = Resource.QuerySettingOperationResult + "_AD:" + Resource.failed;
                    return false;
                }

                CaliCmdReplyMsg reply2 = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The DA phase sends the same coefficients and range; only the flag (false) and
                // the caliType byte (caliTypeDA) differ from the AD send.
                client.SendCaliXwjSetCaliData(box.DevType, box.DevID, box.XwjID, chlID, kbTemp, false, nSegIndex, caliTypeDA, isCurrentInfo, nRangeIndex, reply2, IsfloatKB);

                if (!reply2.IsSendSuccess())
                {
                    strErr = Resource.SetSetCaliData + "_DA:" + Resource.failed;
                    return false;
                }

                /*等待5s*/
                result = false;
                var dateOpreStart2 = System.DateTime.Now;
                var dateOpreSpan2 = System.DateTime.Now - dateOpreStart2;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, chlID);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart2;
                }

                if (!result)
                {
                    strErr = Resource.QuerySettingOperationResult + "_DA:" + Resource.failed;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置步进电流充电指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetCCInstruction(CaliXwjBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // SetValue is passed as a raw uint with no scaling or range check. The charge and
                // discharge current and voltage step commands differ only in the Client method
                // they call.
                client.SendCaliXwjSetStepCC(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, SetValue, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置步进电流放电指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetDCInstruction(CaliXwjBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Discharge-current step; no confirmation is made, only the send result is
                // returned.
                client.SendCaliXwjSetStepDC(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, SetValue, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置步进电压充电指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetCVInstruction(CaliXwjBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Constant-voltage charge step; same flow and arguments as the current steps.
                client.SendCaliXwjSetStepCV(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, SetValue, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置步进电压放电指令
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="SetValue"></param>
        /// <returns></returns>
        public bool SetDVInstruction(CaliXwjBox box, int chlID, byte nRangeIndex, uint SetValue)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Discharge-voltage step, the last of the four step commands that share this flow.
                client.SendCaliXwjSetStepDV(box.DevType, box.DevID, box.XwjID, chlID, nRangeIndex, SetValue, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Stamps timeNow into the first six bytes of box.CaliTime, then sends it with the box's
        /// CaliSoftVer, ToolSoftVer and CaliPerson, and confirms the write. The box keeps the new
        /// timestamp even when the send or the confirmation fails.
        /// </summary>
        public bool SetCaliInfo(CaliXwjBox box, DateTime timeNow)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // The year is cut to its last two digits by % 100; the other five parts are the
                // month, day, hour, minute and second, each cast to a byte. CaliTime must have
                // room for at least six bytes, or the writes throw and the catch returns false.
                box.CaliTime[0] = (byte)(timeNow.Year % 100);
                box.CaliTime[1] = (byte)timeNow.Month;
                box.CaliTime[2] = (byte)timeNow.Day;
                box.CaliTime[3] = (byte)timeNow.Hour;
                box.CaliTime[4] = (byte)timeNow.Minute;
                box.CaliTime[5] = (byte)timeNow.Second;

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjSetCaliBaseInfo(box.DevType, box.DevID, box.XwjID, box.CaliTime, box.CaliSoftVer, box.ToolSoftVer, box.CaliPerson, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                //检查操作结果
                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                // Confirmation polling on channel 1, check type 0, for up to 5000 ms.
                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 向下位机查询校准信息
        /// 返回值是校准日期，校准用软件版本和操作员信息
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool GetCaliInfo(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Only the send result is returned; the date, software version and operator the
                // box sends back are not read in this class.
                client.SendCaliXwjGetCaliBaseInfo(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 向下位机设置充电电流的最大值最小值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool SetCCMaxMinLimit(CaliXwjBox box, double maxVal, double minVal, byte nRangeIndex, byte setOrNot)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The Client takes setOrNot before nRangeIndex, the reverse of this method's
                // parameters. One confirmation query with the default channel and type decides the
                // result.
                client.SendCaliXwjSetChgCurrMaxMinLimit(box.DevType, box.DevID, box.XwjID, maxVal, minVal, setOrNot, nRangeIndex, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                //检查操作结果
                return GetCheckOperaResult(box);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 向下位机设置充放电电流的最大值最小值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool SetCCDCMaxMinLimit(CaliXwjBox box, double maxVal, double minVal, byte nRangeIndex, byte setOrNot)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The charge limits are written first and confirmed by five-second polling; the
                // discharge limits may follow below.
                client.SendCaliXwjSetChgCurrMaxMinLimit(box.DevType, box.DevID, box.XwjID, maxVal, minVal, setOrNot, nRangeIndex, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                /*
                 * 当获取到降容字段并且是降容寻位时
                 * 设置放电电流范围
                */
                if ((box.XwjType != CaliEnum.XwjTypes.Multimeter) &&
                    box.SpecialFun != null &&
                    box.SpecialFun.IsReducedXwjDateContent)
                {
                    //当时降容寻位时,向寻位机发送设置放电电流指令
                    reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                    // The discharge limits are sent only when the box is not of Multimeter type
                    // and SpecialFun exists and reports IsReducedXwjDateContent. They use the same
                    // maxVal, minVal, setOrNot and range as the charge limits. Otherwise the
                    // method returns true after the charge confirmation.
                    client.SendCaliXwjSetDisChgCurrMaxMinLimit(box.DevType, box.DevID, box.XwjID, maxVal,
                                                               minVal, setOrNot, nRangeIndex, reply);
                    if (!reply.IsSendSuccess())
                    {
                        return false;
                    }

                    // The discharge write is confirmed by a single query with defaults, not by the
                    // polling loop used for the charge limits.
                    return GetCheckOperaResult(box);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 向下位机设置电压最大值与最小值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <param name="setOrNot"></param>
        /// <param name="nRangeIndex"></param>
        /// <returns></returns>
        public bool SetVolMaxMinLimit(CaliXwjBox box, double maxVal, double minVal, byte nRangeIndex, byte setOrNot)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The voltage limits use the same argument order as the current limits (setOrNot
                // before the range) and are confirmed by five-second polling.
                client.SendCaliXwjSetVoltMaxMinLimit(box.DevType, box.DevID, box.XwjID, maxVal, minVal, setOrNot, nRangeIndex, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                //检查操作结果
                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置万用表下位机配置信息
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate"></param>
        /// <param name="btCVDSupport"></param>
        /// <param name="btLogicChlNum"></param>
        /// <param name="btLogicStart"></param>
        /// <param name="btDesignChlNum"></param>
        /// <returns></returns>
        public bool GetConfigMultimeterXWJInfo(CaliXwjBox box, byte btSampleRate = 0, byte btCVDSupport = 0, byte btLogicChlNum = 0, byte btLogicStart = 0, byte btDesignChlNum = 0)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // The Client call passes 0 as the mode, together with the box and the five
                // configuration bytes. With mode 0 only the send result is checked and nothing is
                // polled; the Set version below passes 1 and confirms.
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);

                //0代表设置万用表寻位机
                client.SendCaliXwjSetDevConfig(box.DevType, box.DevID, box.XwjID, 0, box, reply,
                                                btSampleRate, btCVDSupport, btLogicChlNum, btLogicStart, btDesignChlNum);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置工装下位机配置
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate"></param>
        /// <param name="btCVDSupport"></param>
        /// <param name="ToolLogicChlNum"></param>
        /// <param name="btLogicStart"></param>
        /// <param name="ToolDesignChlNum"></param>
        /// <returns></returns>
        public bool GetConfigToolXWJInfo(CaliXwjBox box, byte btSampleRate = 0, byte btCVDSupport = 0, ushort ToolLogicChlNum = 0, byte btLogicStart = 0, ushort ToolDesignChlNum = 0)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);

                //0代表设置工装寻位机
                client.SendCaliToolSetDevConfig(box.DevType, box.DevID, box.XwjID, 0, box, reply,
                                                btSampleRate, btCVDSupport, ToolLogicChlNum, btLogicStart, ToolDesignChlNum);
                // The tool version sends channel counts as ushort rather than byte, through
                // SendCaliToolSetDevConfig; mode 0 with no confirmation, as for the multimeter
                // query.
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置万用表寻位机配置
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate"></param>
        /// <param name="btCVDSupport"></param>
        /// <param name="btLogicChlNum"></param>
        /// <param name="btLogicStart"></param>
        /// <param name="btDesignChlNum"></param>
        /// <returns></returns>
        public bool SetConfigMultimeterXwjInfo(CaliXwjBox box, byte btSampleRate = 0, byte btCVDSupport = 0, byte btLogicChlNum = 0, byte btLogicStart = 0, byte btDesignChlNum = 0)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // Mode 1 is passed to the same Client method as in GetConfigMultimeterXWJInfo; the
                // result is then confirmed by polling.
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);

                //1代表设置万用表寻位机
                client.SendCaliXwjSetDevConfig(box.DevType, box.DevID, box.XwjID, 1, box, reply,
                                                btSampleRate, btCVDSupport, btLogicChlNum, btLogicStart, btDesignChlNum);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                // Confirmation polling on channel 1, check type 0, for up to 5000 ms.
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置工装寻位机下位机配置
        /// </summary>
        /// <param name="box"></param>
        /// <param name="btSampleRate"></param>
        /// <param name="btCVDSupport"></param>
        /// <param name="ToolLogicChlNum"></param>
        /// <param name="btLogicStart"></param>
        /// <param name="ToolDesignChlNum"></param>
        /// <returns></returns>
        public bool SetConfigToolXwjInfo(CaliXwjBox box, byte btSampleRate = 0, byte btCVDSupport = 0, ushort ToolLogicChlNum = 0, byte btLogicStart = 0, ushort ToolDesignChlNum = 0)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // Tool configuration with mode 1, confirmed in the same way as
                // SetConfigMultimeterXwjInfo.
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);

                //1代表设置工装寻位机
                client.SendCaliToolSetDevConfig(box.DevType, box.DevID, box.XwjID, 1, box, reply,
                                                btSampleRate, btCVDSupport, ToolLogicChlNum, btLogicStart, ToolDesignChlNum);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取寻位机通道采样值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        public bool GetChlSample(CaliXwjBox box, int chlID, out CaliCmdReplyMsg reply)
        {
            // reply is created before the try so the out parameter is a real object on every path,
            // including a missing client or an exception. The caller reads the sample data from
            // it.
            reply = new CaliCmdReplyMsg();
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                // It is replaced by a reply with the box timeout before sending. The constant 0
                // passed after chlID is fixed for this call.
                reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjGetSampleInfo(box.DevType, box.DevID, box.XwjID, chlID, 0, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts a zero-point action on chlID with the given zero-calibration type and current and
        /// voltage range types. The reply is handed back through out and is created up front so it
        /// is never null, the same as in GetChlSample.
        /// </summary>
        public bool GetStartZeroPointInfo(CaliXwjBox box, int chlID, byte ZeroCaliType, byte CurRangeType, byte VolRangeType, out CaliCmdReplyMsg reply)
        {
            reply = new CaliCmdReplyMsg();
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjStartZeroPoint(box.DevType, box.DevID, box.XwjID, chlID, ZeroCaliType, CurRangeType, VolRangeType, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取辅助通道值
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="reply"></param>
        /// <returns></returns>
        public bool GetAuxChlSample_AutoCali(CaliXwjBox box, int chlID, out CaliCmdReplyMsg reply)
        {
            // Pre-created reply for the out parameter; it stays the untimed object if the client
            // is missing or an exception occurs.
            reply = new CaliCmdReplyMsg();
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The constant 3 is always passed as the type argument for this auxiliary-channel
                // read.
                client.SendCaliXwjGetVoltCurr(box.DevType, box.DevID, box.XwjID, chlID, 3, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 辅助温度高精度通道采样
        /// </summary>
        /// <param name="box"></param>
        /// <param name="chlID"></param>
        /// <param name="reply"></param>
        /// <returns></returns>
        public bool GetAuxChlSample_Precision(CaliXwjBox box, int chlID, out CaliCmdReplyMsg reply)
        {
            reply = new CaliCmdReplyMsg();
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The high-precision auxiliary read has no type argument; the data is read by the
                // caller from the returned reply.
                client.SendCaliXwjGetAucChannelValue(box.DevType, box.DevID, box.XwjID, chlID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 电能表获取电压通道
        /// </summary>
        /// <param name="box"></param>
        /// <param name="reply"></param>
        /// <returns></returns>
        public bool GetMeterValue(CaliXwjBox box, out CaliCmdReplyMsg reply)
        {
            reply = new CaliCmdReplyMsg();
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // Reads meter values for the whole box, so no channel is named; the reply is
                // handed back through out.
                client.SendCaliXwjGetMeterValue(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机箱号
        /// </summary>
        /// <param name="box"></param>
        /// <param name="byCartonID"></param>
        /// <returns></returns>
        public bool SetBoxCartonNo(CaliXwjBox box, int byCartonID)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The carton number is passed as an int; any narrowing to the device format
                // happens in the Client. The write is confirmed by polling channel 1 for up to
                // 5000 ms.
                client.SendCaliSetCartonNo(box.DevType, box.DevID, box.XwjID, byCartonID, reply);
                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }
                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Public wrapper that runs one result query with the defaults (channel 1, check type 0)
        /// and no retry.
        /// </summary>
        public bool GetBoxCheckOperaResult(CaliXwjBox box)
        {
            return GetCheckOperaResult(box);
        }

        /// <summary>
        /// 设置寻位机EEPROM初始化
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool SetInitEEPROM(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // EEPROM initialisation returns as soon as the send succeeds; no operation result
                // is queried.
                client.SendCaliXwjInitEEPROM(box.DevType, box.DevID, box.XwjID, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置寻位机电压，电流有效量程个数
        /// </summary>
        /// <param name="box"></param>
        /// <param name="VolRangeNum"></param>
        /// <param name="CurRangeNum"></param>
        /// <returns></returns>
        public bool SetBoxValidRangeNum(CaliXwjBox box, byte VolRangeNum, byte CurRangeNum)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                // The voltage range count is passed before the current range count; the write is
                // then confirmed by polling channel 1 for up to 5000 ms.
                client.SendCaliXwjSetValidRangeNum(box.DevType, box.DevID, box.XwjID, VolRangeNum, CurRangeNum, reply);
                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets the auxiliary temperature component type and confirms it with one query using the
        /// defaults, not with polling.
        /// </summary>
        public bool SetBoxAuxTempType(CaliXwjBox box, CaliEnum.TempComponentTypes auxTempType)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjSetTempType(box.DevType, box.DevID, box.XwjID, auxTempType, reply);
                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                return GetCheckOperaResult(box);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends box.FixedInfo.FuncSet together with the box. A null FixedInfo throws, and the
        /// catch logs it and returns false; only the send result is checked.
        /// </summary>
        public bool SetBoxLanguage(CaliXwjBox box)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }

                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliXwjModifyLanguage(box.DevType, box.DevID, box.XwjID, box.FixedInfo.FuncSet, box, reply);
                return reply.IsSendSuccess();
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// setToolInfo selects which tool information in the box is sent; the write is confirmed by
        /// polling channel 1, check type 0, for up to 5000 ms.
        /// </summary>
        public bool SetToolInfo(CaliXwjBox box, CaliEnum.XwjInfoSetTypes setToolInfo)
        {
            try
            {
                Client client = LookForClient(box);
                if (client == null)
                {
                    LogNC.LogErr("client null");
                    return false;
                }
                CaliCmdReplyMsg reply = new CaliCmdReplyMsg(CaliXwjCmdTimeOut);
                client.SendCaliToolInfo(box.DevType, box.DevID, box.XwjID, box, setToolInfo, reply);

                if (!reply.IsSendSuccess())
                {
                    return false;
                }

                //检查操作结果
                /*等待5s*/
                bool result = false;
                var dateOpreStart = System.DateTime.Now;
                var dateOpreSpan = System.DateTime.Now - dateOpreStart;

                while (dateOpreSpan.TotalMilliseconds < 5000)
                {
                    result = GetCheckOperaResult(box, 1, 0);
                    if (result)
                    {
                        break;
                    }
                    dateOpreSpan = System.DateTime.Now - dateOpreStart;
                }

                if (!result)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }
        #endregion
    }
}
