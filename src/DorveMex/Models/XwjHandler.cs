/*
 * Sends configuration, maintenance and calibration-support commands for a box through the injected
 * CaliCmdManage, and reports results through three optional callbacks that the caller subscribes
 * to: tips, log clearing and message boxes. Config modification, EEPROM initialisation,
 * per-channel reads and export each run on their own background thread, held in a field. Each
 * Start method aborts a live thread of its kind before creating a new one, and each thread body
 * clears its field in a finally block. Most device operations follow the same order: occupy the
 * channels, put them into adjustment mode with ChlStartCali, send commands, then call ChlEndCali
 * and release occupation. Shunt impedance, zero-point calibration, the occupancy query,
 * temperature offsets and the temperature table run on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common;
using Common.Log;
using Common.NewCali;
using Common.Resource;
using Common.Unit;
using SPTS.Enums;
using UtilMsg.Data.Enum;
using UtilMsg.Instruct;

namespace DorveMex.Models
{
    public class XwjHelper
    {
        /// <summary>
        /// Receives each status line with its Leaver level. SendTip calls it only when it is set,
        /// so with no subscriber every tip is dropped without error.
        /// </summary>
        public Action<Leaver, string> SendTipEvent;
        /// <summary>
        /// Raised only through ClearLogOutput, which does nothing when no handler is attached.
        /// </summary>
        public Action ClearLogOutputEvent;
        /// <summary>
        /// Receives every CaliMsgShow built here. QueryXwjOccupy reads GetResult on the same object
        /// right after raising this, so its Yes branch only works if the handler has shown the
        /// dialog and stored the answer before it returns.
        /// </summary>
        public Action<CaliMsgShow> ShowMessageBoxEvent;
        /// <summary>
        /// Command layer used by every device operation. It is assigned once in the constructor,
        /// and only SetAuxTempOffset and GetAuxTempOffset check it for null.
        /// </summary>
        CaliCmdManage _cmdManage;
        /// <summary>
        /// One background thread per long operation. Both the Start/Stop methods on the caller's
        /// side and the thread body in its finally block write these fields.
        /// </summary>
        Thread _threadModifyXwjConf;
        Thread _threadReadXwjKB;
        Thread _threadReadChlKB;
        Thread _threadClearEE;
        Thread _threadExportKB;

        public XwjHelper(CaliCmdManage caliCmd)
        {
            this._cmdManage = caliCmd;
        }

        /// <summary>
        /// Each worker thread body calls this before it formats any Resource text, so the strings
        /// built on that thread go through BTS.RefreshLanguage with the current BTS.Language.
        /// </summary>
        private void RefreshThreadLanguage()
        {
            BTS.RefreshLanguage(BTS.Language);
        }

        /// <summary>
        /// All progress and result lines go through here. The null check means the operations run
        /// the same way whether or not a UI is listening.
        /// </summary>
        private void SendTip(Leaver leaver, string strMsg)
        {
            if (SendTipEvent != null)
            {
                SendTipEvent(leaver, strMsg);
            }
        }

        private void ClearLogOutput()
        {
            if (ClearLogOutputEvent != null)
            {
                ClearLogOutputEvent();
            }
        }

        /// <summary>
        /// Every dialog goes through here. With no handler the CaliMsgShow is built but never
        /// shown, and GetResult callers get whatever default it holds.
        /// </summary>
        private void MessageBoxShow(CaliMsgShow msg)
        {
            if (ShowMessageBoxEvent != null)
            {
                ShowMessageBoxEvent(msg);
            }
        }

        /// <summary>
        /// 修改采集箱分流阻抗
        /// </summary>
        public void ModifyImpedance(CaliXwjBox box, Dictionary<int, double> dicImpedance)
        {
            // Sets each range's shunt impedance, then reads it back, and appends every outcome to
            // strInfo. The full report is sent once as an Operation tip and once as an information
            // box at the end. It is sent even when some ranges failed.
            try
            {
                string strInfo = Resource.FinishSettingTheShuntImpedance;

                // Multi-range tools treat each dictionary key as a range index and always address
                // channel 1. The read-back value comes from list 0 of DicChlSplitFlowList, which
                // is the list for that channel.
                if (CaliEnum.IsMultRangeTool(box.ToolOrRangType))
                {
                    int currIdx = 0;
                    foreach (var pair in dicImpedance)
                    {
                        ++currIdx;

                        // The key is cast to byte, so in the default unchecked context a key of
                        // 256 would be sent as range 0. Negative keys wrap the same way.
                        bool bSetSuccess = this._cmdManage.SetBoxResisValue(box, (byte)pair.Key, pair.Value, 1);
                        if (!bSetSuccess)
                        {
                            // Ranges are numbered from 1 in the text, so key 0 is reported as
                            // range 1. The "\r\n" puts each range on its own line of the tip and
                            // of the box.
                            strInfo = strInfo + "\r\n" + string.Format(Resource1.RangeSettingTheShuntImpedanceFailed + ";", pair.Key + 1);
                        }
                        else
                        {
                            strInfo = strInfo + "\r\n" + string.Format(Resource1.RangeSetTheShuntImpedanceSuccessfully + ";", pair.Key + 1);
                            // A failed read-back appends its message to the same line as the set
                            // success. The continue then skips both the value display and the
                            // pause.
                            bool bResisGet = this._cmdManage.GetBoxResisValue(box, (byte)pair.Key, 1);
                            if (!bResisGet)
                            {
                                strInfo = strInfo + Resource.FailedToObtainShuntImpedance + ";";
                                continue;
                            }
                            // After a successful GetBoxResisValue the value is read from the box
                            // model and converted with UnitIndex.R_Ohm for display, not taken from
                            // the input dictionary.
                            double dKbResistValue = SystemUnit.ToDisplayValue(box.DicChlSplitFlowList[0][pair.Key], UnitIndex.R_Ohm);
                            strInfo += string.Format(Resource1.ObtainTheShuntImpedanceSuccessfullyTheValueIs + ";", dKbResistValue);

                            // The 100 ms pause runs only after a set and read-back that both
                            // succeeded, and only while more pairs remain. With three pairs that
                            // all succeed it sleeps twice; a failed step moves straight on.
                            if (currIdx < dicImpedance.Count)
                            {
                                Thread.Sleep(100);
                            }
                        }
                    }
                }
                else
                {
                    // Single-range boxes use only key 0, and all other keys are ignored. If key 0
                    // is missing the method stops with a warning box, and no tip or summary is
                    // sent.
                    if (!dicImpedance.ContainsKey(0))
                    {
                        CaliMsgShow showNoImpe = new CaliMsgShow(Resource.FailedToSetTheShuntImpedanceNoValue, Resource.error,
                            CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                        this.MessageBoxShow(showNoImpe);
                        return;
                    }

                    if (_cmdManage.SetBoxResisValue(box, 0, dicImpedance[0], 1))
                    {
                        strInfo = strInfo + "\r\n" + Resource.SetTheShuntImpedanceSuccessfully;
                        if (_cmdManage.GetBoxResisValue(box, 0, 1))
                        {
                            // In the single-range case the read-back value is box.SplitFlow, not
                            // an entry of DicChlSplitFlowList.
                            double dKbResistValue = SystemUnit.ToDisplayValue(box.SplitFlow, UnitIndex.R_Ohm);
                            strInfo += string.Format(Resource1.ObtainTheShuntImpedanceSuccessfullyTheValueIs + ";", dKbResistValue);
                        }
                        else
                        {
                            strInfo = strInfo + Resource.FailedToObtainShuntImpedance + ";";
                        }
                    }
                    else
                    {
                        strInfo = strInfo + "\r\n" + Resource.FailedToSetTheShuntImpedance + ";";
                    }
                }
                //提示
                this.SendTip(Leaver.Operation, strInfo);
                // 弹窗提醒
                CaliMsgShow pop = new CaliMsgShow(strInfo, Resource.tipMsg, CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                this.MessageBoxShow(pop);
            }
            catch (Exception ex)
            {
                // An exception is only logged. No tip or box is raised, so the user gets no report
                // for that run.
                LogNC.LogErr(ex.ToString());
            }
        }
        /// <summary>
        /// 修改采集箱分流阻抗
        /// </summary>
        public void ModifyImpedance(CaliXwjBox box, Dictionary<int, Dictionary<int, double>> dicChlImpedance)
        {
            // The outer key is a zero-based channel index, sent to the command layer as key+1. The
            // inner key is the range index. Each channel's ranges are set and read back in turn,
            // and each value is taken from DicChlSplitFlowList[channel][range].
            try
            {
                string strInfo = Resource.FinishSettingTheShuntImpedance;
                int currIdx = 0;
                foreach (var item in dicChlImpedance)
                {
                    ++currIdx;
                    foreach (var pair in item.Value)
                    {
                        bool bSetSuccess = this._cmdManage.SetBoxResisValue(box, (byte)pair.Key, pair.Value, item.Key + 1);
                        if (!bSetSuccess)
                        {
                            // Each line is prefixed with the channel label and its 1-based number,
                            // so channel key 0 with range key 2 reads as channel 1, range 3.
                            strInfo = strInfo + "\r\n" + Resource.chl + (item.Key + 1) + string.Format(Resource1.RangeSettingTheShuntImpedanceFailed + ";", pair.Key + 1);
                        }
                        else
                        {
                            strInfo = strInfo + "\r\n" + Resource.chl + (item.Key + 1) + string.Format(Resource1.RangeSetTheShuntImpedanceSuccessfully + ";", pair.Key + 1);
                            bool bResisGet = this._cmdManage.GetBoxResisValue(box, (byte)pair.Key, item.Key + 1);
                            if (!bResisGet)
                            {
                                strInfo = strInfo + Resource.FailedToObtainShuntImpedance + ";";
                            }
                            else
                            {
                                // This indexes the list with the zero-based outer key. So channel
                                // key k, sent to the device as k+1, is read back from list k.
                                double dKbResistValue = SystemUnit.ToDisplayValue(box.DicChlSplitFlowList[item.Key][pair.Key], UnitIndex.R_Ohm);
                                strInfo = strInfo + Resource.chl + (item.Key + 1) + string.Format(Resource1.ObtainTheShuntImpedanceSuccessfullyTheValueIs + ";", dKbResistValue);
                            }
                        }
                    }
                    // Here the pause comes after each channel, whatever its results. With channels
                    // 0, 1 and 2 it sleeps after 0 and 1 but not after 2.
                    if (currIdx < dicChlImpedance.Count)
                    {
                        Thread.Sleep(100);
                    }
                }
                //提示
                this.SendTip(Leaver.Operation, strInfo);
                // 弹窗提醒
                CaliMsgShow pop = new CaliMsgShow(strInfo, Resource.tipMsg, CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                this.MessageBoxShow(pop);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        public bool StartModifyThread(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // A new request first aborts any modify thread that is still running. The aborted
                // thread's ThreadAbortException handler then ends adjustment mode and releases the
                // channels.
                this.StopModifyThread();
                // ParameterizedThreadStart passes one object, so box and config go in a two-item
                // list. RunThreadModifyXwj unpacks it by position, box first.
                var pms = new List<object>() { box, boxConfig };
                if (this._threadModifyXwjConf == null || !this._threadModifyXwjConf.IsAlive)
                {
                    this._threadModifyXwjConf = new Thread(new ParameterizedThreadStart(this.RunThreadModifyXwj));
                    this._threadModifyXwjConf.IsBackground = true;
                    this._threadModifyXwjConf.Start(pms);
                }
                // True only means no exception happened while starting the thread. The result of
                // the modification arrives later through tips and message boxes.
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        private void StopModifyThread()
        {
            try
            {
                if (this._threadModifyXwjConf != null && this._threadModifyXwjConf.IsAlive)
                {
                    // Abort raises ThreadAbortException inside the worker, where a dedicated catch
                    // block handles it before the finally clears the field.
                    this._threadModifyXwjConf.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 运行修改下位机处理的线程
        /// </summary>
        private void RunThreadModifyXwj(object obj)
        {
            this.RefreshThreadLanguage();

            // Returns silently if the argument is not the two-item list built by
            // StartModifyThread. These returns happen before the try, so the field still points at
            // the finished thread. The IsAlive checks in the Start and Stop methods then treat it
            // as not running.
            List<object> pms = obj as List<object>;
            if (pms == null || pms.Count != 2)
            {
                return;
            }
            CaliXwjBox box = pms[0] as CaliXwjBox;
            CaliXwjConfig boxConfig = pms[1] as CaliXwjConfig;

            if (box == null || boxConfig == null)
            {
                return;
            }
            try
            {
                // CaliBoxTool boxes skip occupation and adjustment mode, and also skip leaving
                // them afterwards. Every other type is occupied, switched, modified, then switched
                // back and released on success, on failure, on abort and on exception.
                if (box.XwjType != CaliEnum.XwjTypes.CaliBoxTool)
                {
                    //占用通道
                    if (!_cmdManage.QccupyXwjAllChl(box, true))
                    {
                        this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                        CaliMsgShow showOccChl = new CaliMsgShow(Resource.modifyErrPleaseCheck, Resource.error,
                            CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                        this.MessageBoxShow(showOccChl);
                        return;
                    }
                    //设置下位机进入修改模式
                    this.ChlStartCali(box);
                }
                //修改行为开始
                bool bModifyResult = this.StartModify(boxConfig, box);
                if (bModifyResult)
                {
                    if (box.XwjType != CaliEnum.XwjTypes.CaliBoxTool)
                    {
                        //设置下位机退出修改
                        this.ChlEndCali(box);
                        //释放通道
                        _cmdManage.QccupyXwjAllChl(box, false);
                    }

                    // Both outcomes restore the box before reporting. The result only chooses
                    // between the restart notice and the error warning.
                    this.SendTip(Leaver.Operation, string.Format(Resource.ModifCompletedPleaseRestart));
                    CaliMsgShow showModifySucc = new CaliMsgShow(Resource.ModifCompletedPleaseRestart, Resource.tipMsg,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                    this.MessageBoxShow(showModifySucc);
                }
                else
                {
                    if (box.XwjType != CaliEnum.XwjTypes.CaliBoxTool)
                    {
                        //设置下位机退出修改
                        this.ChlEndCali(box);
                        //释放通道
                        _cmdManage.QccupyXwjAllChl(box, false);
                    }

                    this.SendTip(Leaver.Warnning, string.Format(Resource.modifyErrPleaseCheck));
                    CaliMsgShow showModifyFailed = new CaliMsgShow(Resource.modifyErrPleaseCheck, Resource.error,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showModifyFailed);
                }
            }
            catch (ThreadAbortException)
            {
                // ThreadAbortException is thrown again automatically at the end of this catch,
                // after the finally has run. This block can tidy up the box but cannot stop the
                // thread from ending.
                LogNC.LogHit("Stop RunThreadModifyXwj");
                if (box.XwjType != CaliEnum.XwjTypes.CaliBoxTool)
                {
                    //设置下位机退出修改
                    this.ChlEndCali(box);
                    //释放通道
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
            }
            catch (Exception ex)
            {
                // Other exceptions also take the box out of adjustment mode and release it before
                // logging. No tip or box is shown on this path.
                if (box.XwjType != CaliEnum.XwjTypes.CaliBoxTool)
                {
                    //设置下位机退出修改
                    this.ChlEndCali(box);
                    //释放通道
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
                LogNC.LogErr(string.Format("RunThreadModifyXwj  {0}", ex.ToString()));
            }
            finally
            {
                // Cleared on every exit from the try, whether it completes, fails or is aborted,
                // so a later Start sees no thread.
                this._threadModifyXwjConf = null;
            }
        }

        /// <summary>
        /// 修改下位机编号
        /// </summary>
        private bool ModifyBoxID(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // Writes boxConfig.BoxID as the box number. The success or failure tip uses
                // box.ToString() as it is when this call returns.
                bool bResult = this._cmdManage.SetBoxCartonNo(box, boxConfig.BoxID);
                if (bResult)
                {
                    this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.ModifyTheBoxNumberSuccessfully);
                }
                else
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.FailedToModifyTheBoxNumber);
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改电压范围
        /// </summary>
        private bool ModifyVoltRange(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                bool bResult = false;
                // Only entry 0 of DicVoltRange is sent, and the other SetVolMaxMinLimit arguments
                // are fixed at 0. A missing key 0 gives a warning and counts as failure, because
                // bResult stays false.
                if (boxConfig.DicVoltRange.ContainsKey(0))
                {
                    bResult = this._cmdManage.SetVolMaxMinLimit(box, boxConfig.DicVoltRange[0], 0, 0, 0);
                    if (bResult)
                    {
                        this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.TheVoltageRangeIsModifiedSuccessfully);
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.VoltageRangeModificationFailed);
                    }
                }
                else
                {
                    this.SendTip(Leaver.Warnning, Resource.VoltageRangeDoesNotExist);
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改电流范围个数
        /// </summary>
        private bool ModifyCurrRangeNum(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // 修改当前使用电流范围
                bool bResult = this._cmdManage.SetBoxValidRangeNum(box, 1, boxConfig.CurrRangeNum);
                if (bResult)
                {
                    this.SendTip(Leaver.Operation, string.Format(Resource2.CurrentEffectiveRangeModifiedSuccessfully, box.ToString(), boxConfig.CurrRangeNum));
                }
                else
                {
                    this.SendTip(Leaver.Warnning, string.Format(Resource2.FailedToModifyCurrentEffectiveRange, box.ToString(), boxConfig.CurrRangeNum));
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改电流范围
        /// </summary>
        private bool ModifyCurrRange(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                bool bResult = true;
                // Every entry is attempted even after a failure, and any failure makes the result
                // false. An empty DicCurrRange sends nothing and returns true. Keys are cast to
                // byte as range indexes, and tips report them as key+1.
                foreach (var pair in boxConfig.DicCurrRange)
                {
                    bool bTemp = this._cmdManage.SetCCDCMaxMinLimit(box, pair.Value, 0, (byte)pair.Key, 0);
                    if (bTemp)
                    {
                        this.SendTip(Leaver.Operation, string.Format(Resource2.RangeModifiedSuccessfully, box.ToString(), pair.Key + 1));
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, string.Format(Resource2.RangeModificationFailed, box.ToString(), pair.Key + 1));
                        bResult = false;
                    }
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改电压分段
        /// </summary>
        private bool ModifyVoltSection(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                bool bResult = true;
                // Boxes whose SpecialFun has IsReducedXwjDateContent get one Volt command on
                // channel LogicStart+1. All other boxes get one command per channel for each type
                // from GetVoltStepADTypes. A null SpecialFun takes the full path.
                if (box.SpecialFun != null && box.SpecialFun.IsReducedXwjDateContent)
                {
                    string strReturnMsg = string.Empty;
                    int chlIndex = box.LogicStart + 1;
                    bResult = this._cmdManage.SetCaliSegmen(box, chlIndex, CaliEnum.StepADTypes.Volt, (byte)boxConfig.VoltSegNum, 0, 0, out strReturnMsg);
                    if (bResult)
                    {
                        this.SendTip(Leaver.Operation, string.Format(ResourceN.ChlVolitSegmSetSucc, box.ToString(), chlIndex, boxConfig.VoltSegNum));
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, string.Format(ResourceN.ChlVolitSegmSetFail, box.ToString(), chlIndex, boxConfig.VoltSegNum, strReturnMsg));
                    }
                }
                else
                {
                    List<CaliEnum.StepADTypes> listSetVoltTemp = box.GetVoltStepADTypes();
                    // Every type except CaliBoxSmall uses a fixed count of 8 channels. A
                    // CaliBoxSmall with ChlCount 4 gets channels 1 to 4; any other box gets
                    // channels 1 to 8, whatever its ChlCount.
                    int channelCount = box.XwjType != CaliEnum.XwjTypes.CaliBoxSmall ? 8 : box.ChlCount;
                    for (int i = 0; i < channelCount; i++)
                    {
                        foreach (CaliEnum.StepADTypes stepad in listSetVoltTemp)
                        {
                            string strReturnMsg = string.Empty;
                            // The segment count is cast to byte, and range index and the last
                            // argument are fixed at 0. A failure is reported and cleared from
                            // bResult, but the loops carry on through every channel and type.
                            bool bResultTemp = this._cmdManage.SetCaliSegmen(box, i + 1, stepad, (byte)boxConfig.VoltSegNum, 0, 0, out strReturnMsg);
                            if (bResultTemp)
                            {
                                this.SendTip(Leaver.Operation, string.Format(ResourceN.ChlVolitSegmSetTypeSucc, box.ToString(), i + 1, stepad.ToString(), boxConfig.VoltSegNum));
                            }
                            else
                            {
                                this.SendTip(Leaver.Warnning, string.Format(ResourceN.ChlVolitSegmSetTypeFail, box.ToString(), i + 1, stepad.ToString(), boxConfig.VoltSegNum, strReturnMsg));
                                bResult = false;
                            }
                        }
                    }
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改电流分段
        /// </summary>
        private bool ModifyCurrSection(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                bool bResult = true;
                // The reduced path sends one Curr command on channel LogicStart+1 and does not
                // loop over current ranges. The full path sends ChlCount × types × ranges
                // commands, for example 8 channels × 2 types × 3 ranges = 48.
                if (box.SpecialFun != null && box.SpecialFun.IsReducedXwjDateContent)
                {
                    string strReturnMsg = string.Empty;
                    int chlIndex = box.LogicStart + 1;
                    bResult = this._cmdManage.SetCaliSegmen(box, chlIndex, CaliEnum.StepADTypes.Curr, (byte)boxConfig.CurrSegNum, 0, 0, out strReturnMsg);
                    if (bResult)
                    {
                        this.SendTip(Leaver.Operation, string.Format(ResourceN.ChlCurrSegmSetSucc, box.ToString(), chlIndex, boxConfig.CurrSegNum));
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, string.Format(ResourceN.ChlCurrSegmSetFail, box.ToString(), chlIndex, boxConfig.CurrSegNum, strReturnMsg));
                    }
                }
                else
                {
                    List<CaliEnum.StepADTypes> curStepADTypes = box.GetCurrStepADTypes();
                    for (int i = 0; i < box.ChlCount; i++)
                    {
                        foreach (CaliEnum.StepADTypes stepad in curStepADTypes)
                        {
                            // Range indexes here are positions 0 to DicCurrRange.Count-1, not the
                            // dictionary's keys, and the tips show them as index+1.
                            for (int index = 0; index < boxConfig.DicCurrRange.Count; index++)
                            {
                                string strReturnMsg = string.Empty;
                                bool bResultTemp = _cmdManage.SetCaliSegmen(box, i + 1, stepad, (byte)boxConfig.CurrSegNum, (byte)index, 0, out strReturnMsg);
                                if (bResultTemp)
                                {
                                    this.SendTip(Leaver.Operation, string.Format(ResourceN.ChlCurrSegmSetTypeSucc, box.ToString(), i + 1, stepad.ToString(), index + 1, boxConfig.CurrSegNum));
                                }
                                else
                                {
                                    this.SendTip(Leaver.Warnning, string.Format(ResourceN.ChlCurrSegmSetTypeFail, box.ToString(), i + 1, stepad.ToString(), index + 1, boxConfig.CurrSegNum, strReturnMsg));
                                    bResult = false;
                                }
                            }
                        }
                    }
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改主采集箱配置
        /// </summary>
        private bool ModifyMainXwjSet(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // Sample rate and logic start from the config are cast to byte. Channel count and
                // DvSupport also come from the config, but the design channel number is
                // box.DesignChlNum.
                bool bResult = this._cmdManage.SetConfigMultimeterXwjInfo(box, (byte)boxConfig.SampleRate,
                    boxConfig.DvSupport, boxConfig.ChlCount, (byte)boxConfig.LogicStart, box.DesignChlNum);
                if (bResult)
                {
                    this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.MainXWJModifSucce );
                }
                else
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.MainXWJModifFailed);
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 修改辅助箱温度类型
        /// </summary>
        private bool ModifyAuxTempType(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // Sends boxConfig.TempType unchanged. The result feeds StartModify's overall flag
                // like the other steps.
                bool bResult = this._cmdManage.SetBoxAuxTempType(box, boxConfig.TempType);
                if (bResult)
                {
                    this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.AuxTemperTypeSetSucce);
                }
                else
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.AuxTemperTypeSetFailed);
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        private bool ModifyToolChlSet(CaliXwjBox box, CaliXwjConfig boxConfig)
        {
            try
            {
                // The tool counterpart of ModifyMainXwjSet. It sends ToolLogicChlNum and
                // box.ToolDesignChlNum instead of the main counts, and reports with the same
                // MainXWJModif texts.
                bool bResult = this._cmdManage.SetConfigToolXwjInfo(box, (byte)boxConfig.SampleRate, boxConfig.DvSupport, boxConfig.ToolLogicChlNum, (byte)boxConfig.LogicStart, box.ToolDesignChlNum);
                if (bResult)
                {
                    this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.MainXWJModifSucce);
                }
                else
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.MainXWJModifFailed);
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        private bool StartModify(CaliXwjConfig boxConfig, CaliXwjBox box)
        {
            try
            {
                /*修改标志*/
                bool bResult = true;
                // Only settings listed by NeedModify are written, in this fixed order: box number,
                // voltage range, current range count, current ranges, voltage sections, current
                // sections, main settings, tool channel settings, aux temperature type.
                List<CaliXwjConfig.ConfTypes> NeedModifyList = boxConfig.NeedModify(box);
                //修改下位机编号
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.EddyBoxNum))
                {
                    // The Modify call comes before "&& bResult", so each needed step still runs
                    // after an earlier one failed. Swapping the operands would skip every later
                    // step once bResult was false.
                    bResult = this.ModifyBoxID(box, boxConfig) && bResult;
                }
                //修改电压范围
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.VoltRange))
                {
                    bResult = this.ModifyVoltRange(box, boxConfig) && bResult;
                }
                //修改电流范围个数
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.CurrRangeNum))
                {
                    bResult = this.ModifyCurrRangeNum(box, boxConfig) && bResult;
                }
                // 修改电流范围
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.CurrRange))
                {
                    bResult = this.ModifyCurrRange(box, boxConfig) && bResult;
                }
                //修改电压分段
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.VoltSectionNum))
                {
                    bResult = this.ModifyVoltSection(box, boxConfig) && bResult;
                }
                //修改电流分段
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.CurrSectionNum))
                {
                    bResult = this.ModifyCurrSection(box, boxConfig) && bResult;
                }
                //修改主采集箱配置
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.MainXwjSet))
                {
                    bResult = this.ModifyMainXwjSet(box, boxConfig) && bResult;
                }
                //修改工装通道配置
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.ToolChlSet))
                {
                    bResult = this.ModifyToolChlSet(box, boxConfig) && bResult;
                }
                //设置辅助箱温度类型
                if (NeedModifyList.Contains(CaliXwjConfig.ConfTypes.AuxTempType))
                {
                    bResult = this.ModifyAuxTempType(box, boxConfig) && bResult;
                }
                return bResult;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        #region 初始化EEPROM

        public bool StartClearEEThread(CaliXwjBox box)
        {
            try
            {
                // Same replace-then-start pattern as StartModifyThread. Here the box itself is the
                // thread argument.
                this.StopClearEEThread();
                if (this._threadClearEE == null || !this._threadClearEE.IsAlive)
                {
                    this._threadClearEE = new Thread(new ParameterizedThreadStart(this.RunClearEEThread));
                    this._threadClearEE.IsBackground = true;
                    this._threadClearEE.Start(box);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        private void StopClearEEThread()
        {
            try
            {
                if (this._threadClearEE != null && this._threadClearEE.IsAlive)
                {
                    this._threadClearEE.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 运行清EE的线程
        /// </summary>
        private void RunClearEEThread(object obj)
        {
            this.RefreshThreadLanguage();
            // A non-box argument returns before the try, so the field is left set. The Start
            // method's IsAlive check still allows a new thread.
            CaliXwjBox box = obj as CaliXwjBox;
            if (box == null)
            {
                return;
            }
            try
            {
                //占用通道
                if (!_cmdManage.QccupyXwjAllChl(box, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                    CaliMsgShow showOccChl = new CaliMsgShow(Resource.modifyErrPleaseCheck, Resource.error,
                       CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showOccChl);
                    return;
                }

                this.ChlStartCali(box);

                string strInfo = string.Empty;
                // Both outcomes first end adjustment mode and release the box. They then show the
                // same ClearEERestartSearchAgain text with strInfo filled in; only the tip level,
                // caption and icon differ.
                if (this.SetBoxInitEEPROM(box, out strInfo))
                {
                    //设置下位机退出修改
                    this.ChlEndCali(box);
                    //释放下位机通道
                    _cmdManage.QccupyXwjAllChl(box, false);

                    this.SendTip(Leaver.Operation, string.Format(Resource1.ClearEERestartSearchAgain, strInfo));
                    CaliMsgShow showInitSucc = new CaliMsgShow(string.Format(Resource1.ClearEERestartSearchAgain, strInfo), Resource.tipMsg,
                       CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.OkCircle);
                    this.MessageBoxShow(showInitSucc);
                }
                else
                {
                    //设置下位机退出修改
                    this.ChlEndCali(box);
                    //释放下位机通道
                    _cmdManage.QccupyXwjAllChl(box, false);

                    this.SendTip(Leaver.Warnning, string.Format(Resource1.ClearEERestartSearchAgain, strInfo));
                    CaliMsgShow showInitFailed = new CaliMsgShow(string.Format(Resource1.ClearEERestartSearchAgain, strInfo), Resource.error,
                       CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showInitFailed);
                }
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("Stop RunClearEEThread");
                //设置下位机退出修改
                this.ChlEndCali(box);
                //释放下位机通道
                _cmdManage.QccupyXwjAllChl(box, false);
            }
            catch (Exception ex)
            {
                //设置下位机退出修改
                this.ChlEndCali(box);
                //释放下位机通道
                _cmdManage.QccupyXwjAllChl(box, false);
                LogNC.LogErr(string.Format("RunClearEEThread  {0}", ex.ToString()));
            }
            finally
            {
                this._threadClearEE = null;
            }
        }

        private bool SetBoxInitEEPROM(CaliXwjBox box, out string strInfo)
        {
            // strInfo is set before the try, so callers get an empty string rather than an
            // unassigned value when an exception occurs.
            strInfo = string.Empty;
            try
            {
                this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.StartInitialNVRAM);
                if (!_cmdManage.SetInitEEPROM(box))
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.InitialNVRAMFailed);
                    strInfo = Resource.InitialNVRAMFailed;
                    return false;
                }
                else
                {
                    this.SendTip(Leaver.Operation, box.ToString() + " " + Resource.InitialNVRAMQueryTimeEstimatedBe10S + "……");
                    // Up to 20 rounds of up to 5000 ms each, about 100 s in all. After each round
                    // without success it sends a tip numbered i+1 and stores the query-failure
                    // text in strInfo.
                    for (int i = 0; i < 20; i++)
                    {
                        bool bResultTemp = false;
                        DateTime dtStart = DateTime.Now;
                        DateTime dtNow = DateTime.Now;
                        // The inner loop has no sleep, so GetBoxCheckOperaResult is called back to
                        // back until it returns true or 5 s have passed.
                        while (((dtNow - dtStart).TotalMilliseconds < 5000))
                        {
                            bResultTemp = _cmdManage.GetBoxCheckOperaResult(box);
                            if (bResultTemp)
                            {
                                break;
                            }
                            dtNow = DateTime.Now;
                        }
                        if (bResultTemp)
                        {
                            strInfo = Resource.InitialNVRAMSucceeded + ";";
                            break;
                        }
                        this.SendTip(Leaver.Operation, string.Format(Resource2.InitialNVRAMQueryTimes, box.ToString(), i + 1));
                        strInfo = Resource.InitialNVRAMQueryResultFailed;
                    }
                }
                //重设箱号
                if (!_cmdManage.SetBoxCartonNo(box, box.XwjID))
                {
                    this.SendTip(Leaver.Warnning, box.ToString() + " " + Resource.FailedToReserveBoxNumber);
                    strInfo += Resource.FailedToReserveBoxNumber;
                    return false;
                }
                strInfo += Resource.TheBoxNumberIsReservedSuccessfully;
                this.SendTip(Leaver.Operation, box.ToString() + "(" + box.GetGuidStr() + ") " + strInfo);
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        #endregion

        #region 读KB值

        public bool StartReadKB(CaliXwjBox box)
        {
            try
            {
                // Aborts a running box read before starting a new one. The per-channel read has
                // its own thread, so the two can run at the same time.
                this.StopReadXwjKB();
                if (this._threadReadXwjKB == null || !this._threadReadXwjKB.IsAlive)
                {
                    this._threadReadXwjKB = new Thread(new ParameterizedThreadStart(this.ReadXwjBoxKB));
                    this._threadReadXwjKB.IsBackground = true;
                    this._threadReadXwjKB.Start(box);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        private void StopReadXwjKB()
        {
            try
            {
                if (this._threadReadXwjKB != null && this._threadReadXwjKB.IsAlive)
                {
                    this._threadReadXwjKB.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        public bool StartReadKB(CaliChannel chl)
        {
            try
            {
                this.StopReadChlKB();
                if (this._threadReadChlKB == null || !this._threadReadChlKB.IsAlive)
                {
                    this._threadReadChlKB = new Thread(new ParameterizedThreadStart(this.ReadCaliChlKB));
                    this._threadReadChlKB.IsBackground = true;
                    this._threadReadChlKB.Start(chl);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        private void StopReadChlKB()
        {
            try
            {
                if (this._threadReadChlKB != null && this._threadReadChlKB.IsAlive)
                {
                    this._threadReadChlKB.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 读下位机KB值的线程
        /// </summary>
        private void ReadXwjBoxKB(object obj)
        {
            this.RefreshThreadLanguage();
            CaliXwjBox box = obj as CaliXwjBox;
            try
            {
                // This null check is inside the try, unlike in the modify and clear threads, so a
                // null argument still reaches the finally and clears the field.
                if (box == null)
                {
                    return;
                }
                /*占用*/
                if (!_cmdManage.QccupyXwjAllChl(box, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                    CaliMsgShow showOccChl = new CaliMsgShow(Resource.FailedToOccupyChannel, Resource.tipMsg, 
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showOccChl);
                    return;
                }
                this.ChlStartCali(box);

                // Goes through channel indexes 0 to ChlCount-1. For each it builds a
                // readKbValFinal tip from the CaliChannel returned by LookForCaliChl, while the
                // channels are still in adjustment mode.
                for (int chlIndex = 0; chlIndex < box.ChlCount; chlIndex++)
                {
                    CaliChannel chl = _cmdManage.LookForCaliChl(box, chlIndex);
                    this.SendTip(Leaver.Operation, string.Format(Resource1.readKbValFinal, chl));
                }

                /*取消占用*/
                this.ChlEndCali(box);
                _cmdManage.QccupyXwjAllChl(box, false);
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("手动停止读下位机KB值线程");
                // box can only be null here if the abort landed before the null check returned, so
                // the guard stops a NullReferenceException in cleanup.
                if (box != null)
                {
                    this.ChlEndCali(box);
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("ReadXwjBoxKB  {0}", ex.ToString()));

                if (box != null)
                {
                    this.ChlEndCali(box);
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
            }
            finally
            {
                this._threadReadXwjKB = null;
            }
        }


        private void ReadCaliChlKB(object obj)
        {
            this.RefreshThreadLanguage();
            CaliChannel chl = obj as CaliChannel;
            try
            {
                if (chl == null)
                {
                    return;
                }
                /*占用*/
                if (!_cmdManage.QccupyXwjChl(chl.Xwj, chl.ChlID, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                    CaliMsgShow showOccChl = new CaliMsgShow(Resource.FailedToOccupyChannel, Resource.tipMsg, 
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showOccChl);
                    return;
                }
                // Start and end are sent back to back, and occupation is released before the tip
                // is formatted from chl.
                this._cmdManage.ChlStartCali(chl.Xwj, chl.ChlID);
                this._cmdManage.ChlEndCali(chl.Xwj, chl.ChlID);
                /*取消占用*/
                _cmdManage.QccupyXwjChl(chl.Xwj, chl.ChlID, false);

                this.SendTip(Leaver.Operation, string.Format(Resource1.readKbValFinal, chl));
            }
            catch (ThreadAbortException)
            {
                // On this path abort and other exceptions are only logged. No end or release
                // command is sent.
                LogNC.LogHit("手动停止读通道KB值线程");
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("ReadCaliChlKB  {0}", ex.ToString()));
            }
            finally
            {
                this._threadReadChlKB = null;
            }
        }

        #endregion

        #region 箱体温度校正

        public bool SetAuxTempOffset(CaliXwjBox box, short[] arrayChnlOffset)
        {
            // Returns false without sending anything when no command manager was given. Otherwise
            // it returns the command layer's result unchanged.
            if (this._cmdManage == null)
            {
                return false;
            }
            return this._cmdManage.SetAuxTempOffset(box, arrayChnlOffset);
        }

        public bool GetAuxTempOffset(CaliXwjBox box)
        {
            if (this._cmdManage == null)
            {
                return false;
            }
            return this._cmdManage.GetAuxTempOffset(box);
        }

        #endregion

        #region 导出KB值

        public bool StartExportKB(CaliXwjBox box, string strPath)
        {
            try
            {
                // The path travels with the box in a two-item list, box first, and ExportKB
                // unpacks it by position.
                var listPms = new List<object>() { box, strPath };
                this.StopExportKB();
                if (this._threadExportKB == null || !this._threadExportKB.IsAlive)
                {
                    this._threadExportKB = new Thread(new ParameterizedThreadStart(this.ExportKB));
                    this._threadExportKB.IsBackground = true;
                    this._threadExportKB.Start(listPms);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogFile.LogErr(ex.ToString());
                return false;
            }
        }

        private void StopExportKB()
        {
            try
            {
                if (this._threadExportKB != null && this._threadExportKB.IsAlive)
                {
                    this._threadExportKB.Abort();
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        private void ExportKB(object obj)
        {
            this.RefreshThreadLanguage();

            List<object> pms = obj as List<object>;
            if (pms == null || pms.Count != 2)
            {
                return;
            }
            CaliXwjBox box = pms[0] as CaliXwjBox;
            string strPath = pms[1] as string;
            // A non-box argument or a blank path ends the thread before any device work, outside
            // the try, so the field is not cleared.
            if (box == null || strPath == null || string.IsNullOrWhiteSpace(strPath))
            {
                return;
            }
            try
            {
                if (box == null)
                {
                    return;
                }
                /*占用*/
                if (!_cmdManage.QccupyXwjAllChl(box, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                    CaliMsgShow showOccChl = new CaliMsgShow(Resource.FailedToOccupyChannel, Resource.tipMsg, 
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showOccChl);
                    return;
                }
                this.ChlStartCali(box);

                // The same per-channel tip loop as ReadXwjBoxKB. The box is released before the
                // file is written, so a serialization exception sends end and release commands a
                // second time from the catch.
                for (int chlIndex = 0; chlIndex < box.ChlCount; chlIndex++)
                {
                    CaliChannel chl = _cmdManage.LookForCaliChl(box, chlIndex);
                    this.SendTip(Leaver.Operation, string.Format(Resource1.readKbValFinal, chl));
                }

                /*取消占用*/
                this.ChlEndCali(box);
                _cmdManage.QccupyXwjAllChl(box, false);

                /*导出KB值*/
                Serializer.SerializeBinary(box.DicChlKB, strPath);
                this.SendTip(Leaver.Operation, string.Format(Resource1.exportKbVal, strPath));
            }
            catch (ThreadAbortException)
            {
                LogNC.LogHit("手动停止导出KB值线程");
                if (box != null)
                {
                    this.ChlEndCali(box);
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("ExportKB  {0}", ex.ToString()));

                if (box != null)
                {
                    this.ChlEndCali(box);
                    _cmdManage.QccupyXwjAllChl(box, false);
                }
            }
            finally
            {
                this._threadExportKB = null;
            }
        }

        #endregion

        #region 设备占用

        /// <summary>
        /// 查询采集箱占用
        /// </summary>
        public void QueryXwjOccupy(CaliXwjBox box, List<CaliChannel> listChl)
        {
            try
            {
                // When QueryDevOccupied on box.Dev returns false, nothing is shown or sent. On
                // true, listChl's IsOccupy flags are checked, and the first true one stops the
                // scan.
                bool bFlag = false;
                bool bResult = this._cmdManage.QueryDevOccupied(box.Dev);
                if (bResult)
                {
                    foreach (var chl in listChl)
                    {
                        if (chl.IsOccupy)
                        {
                            bFlag = true;
                            break;
                        }
                    }
                    if (bFlag)
                    {
                        CaliMsgShow message = new CaliMsgShow(Resource.XwjIsOccupyReleaseOrNo, Resource.tip,
                            CaliMsgShow.MsgBoxBtnTypes.YesNo, CaliMsgShow.MsgBoxIconTypes.Information);
                        this.MessageBoxShow(message);
                        // On Yes, every channel in listChl is released, occupied or not. Any other
                        // answer, or a handler that never sets a result, leaves them as they are.
                        if (message.GetResult() == CaliMsgShow.ResultTypes.Yes)
                        {
                            foreach (var chl in listChl)
                            {
                                this._cmdManage.QccupyXwjChl(box, chl.ChlID, false);
                            }
                        }
                    }
                    else
                    {
                        this.SendTip(Leaver.Operation, string.Format(Resource.XwjOccupyIsNull));
                        CaliMsgShow message = new CaliMsgShow(Resource.XwjOccupyIsNull, Resource.tip,
                            CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                        this.MessageBoxShow(message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here become a warning box with the exception message and are not logged.
                // This differs from the other public methods.
                CaliMsgShow message = new CaliMsgShow(ex.Message, Resource.error,
                            CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                this.MessageBoxShow(message);
            }
        }

        #endregion

        #region 零点校准

        /// <summary>
        /// 开始零点校准
        /// </summary>
        public void StartZeroPointCali(CaliXwjBox box, byte ZeroCaliType)
        {
            // Runs on the caller's thread and blocks for as long as SetStartZeroPointCali polls,
            // up to 6 × 5000 ms = 30 s.
            try
            {
                /*占用*/
                if (!this._cmdManage.QccupyXwjAllChl(box, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToOccupyChannel);
                    CaliMsgShow showOccChl = new CaliMsgShow(Resource.modifyErrPleaseCheck, Resource.error,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(showOccChl);
                    return;
                }
                this.ChlStartCali(box);

                string strInfo = string.Empty;
                // Both outcomes end adjustment mode and release the box before strInfo is shown.
                // strInfo is used as a format string with no arguments.
                if (this.SetStartZeroPointCali(box, ZeroCaliType, out strInfo))
                {
                    /*取消占用*/
                    this.ChlEndCali(box);
                    this._cmdManage.QccupyXwjAllChl(box, false);
                    this.SendTip(Leaver.Operation, string.Format(strInfo));
                    CaliMsgShow message = new CaliMsgShow(string.Format(strInfo), Resource.tipMsg,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                    this.MessageBoxShow(message);
                }
                else
                {
                    /*取消占用*/
                    this.ChlEndCali(box);
                    this._cmdManage.QccupyXwjAllChl(box, false);
                    this.SendTip(Leaver.Warnning, string.Format(strInfo));
                    CaliMsgShow message = new CaliMsgShow(string.Format(strInfo), Resource.error,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(message);
                }
            }
            catch (Exception ex)
            {
                /*取消占用*/
                this.ChlEndCali(box);
                // Exceptions also end adjustment mode and release the box, even if the exception
                // came from the occupation step itself.
                this._cmdManage.QccupyXwjAllChl(box, false);
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 通知下位机进入零点校准状态
        /// </summary>
        public bool SetStartZeroPointCali(CaliXwjBox box, byte ZeroCaliType, out string strInfo)
        {
            strInfo = string.Empty;
            try
            {
                CaliCmdReplyMsg pBackMsg;
                // ZeroCaliType is passed through with the fixed 0x01, 0 and 0 arguments. If the
                // start command fails, polling is skipped and the flag is set false.
                bool bResult = this._cmdManage.GetStartZeroPointInfo(box, 0x01, ZeroCaliType, 0, 0, out pBackMsg);
                if (!bResult)
                {
                    this.SendTip(Leaver.Warnning, string.Format(Resource1.startZeroCaliFailTip, box));
                    strInfo = Resource.startZeroCaliFail;
                    // These writes need box.SpecialFun to be non-null. A null value is caught
                    // below as an exception and logged, and the success flag stays unchanged.
                    box.SpecialFun.IsZeroPointCaliSuccess = false;
                    return false;
                }
                this.SendTip(Leaver.Operation, string.Format(Resource1.searchZeroCaliResultWait10s, box));
                // Up to six rounds of back-to-back polling, 5000 ms each. The first true result
                // sets IsZeroPointCaliSuccess and returns at once; six failed rounds set it false.
                for (int i = 0; i < 6; i++)
                {
                    bool bResultTemp = false;
                    DateTime dtStart = DateTime.Now;
                    DateTime dtNow = DateTime.Now;
                    while (((dtNow - dtStart).TotalMilliseconds < 5000))
                    {
                        bResultTemp = this._cmdManage.GetBoxCheckOperaResult(box);
                        if (bResultTemp)
                        {
                            break;
                        }
                        dtNow = DateTime.Now;
                    }
                    if (bResultTemp)
                    {
                        strInfo = Resource.queryZeroCaliSuccess + ";";
                        box.SpecialFun.IsZeroPointCaliSuccess = true;
                        return true;
                    }
                    this.SendTip(Leaver.Operation, string.Format(Resource2.queryZeroCaliCountFormat, box, i + 1));
                    strInfo = Resource.queryZeroCaliFailure;
                }
                box.SpecialFun.IsZeroPointCaliSuccess = false;
                return false;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        #endregion

        #region 温度对照表

        public void SetComparisonTable(CaliXwjBox box, bool bThermocouple, List<Common.Cail.TempeTable> listTempeTable, double dTempeInterval)
        {
            try
            {
                // Thermocouple tables use sensor type 0 and others 1. Values are scaled by 100 for
                // thermocouples and by 1000 otherwise before packing.
                byte SensorType = bThermocouple ? (byte)0 : (byte)1;
                // The last and first entries are used as maximum and minimum. An empty list throws
                // and is only logged. Temperatures and the interval are scaled by 10: 150.5 gives
                // 1505 and an interval of 0.5 gives 5. Values outside the short or byte range
                // throw OverflowException.
                short MaxTemprature = Convert.ToInt16(listTempeTable[listTempeTable.Count - 1].Temperature * 10);
                short MinTemprature = Convert.ToInt16(listTempeTable[0].Temperature * 10);
                byte TempratuACKace = Convert.ToByte((dTempeInterval) * 10);
                // The scaling and conversions above happen before occupation. A conversion error
                // therefore leaves the box untouched.
                if (!this._cmdManage.QccupyXwjAllChl(box, true))
                {
                    this.SendTip(Leaver.Warnning, Resource.FailedToLoadTemperatureComparTable + ":" + Resource.FailedToOccupyChannel);
                    CaliMsgShow msg = new CaliMsgShow(Resource.FailedToLoadTemperatureComparTable, Resource.tipMsg,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(msg);
                    return;
                }
                this.ChlStartCali(box);
                bool bResult = true;
                // Package 0x01 carries the header: sensor type, scaled max, scaled min and
                // interval. Data packages follow only if it was accepted.
                if (!this.SetBoxTresistorTable(box, 0x01, SensorType, MaxTemprature, MinTemprature, TempratuACKace))
                {
                    bResult = false;
                }
                if (bResult)
                {
                    List<int[]> groupList = new List<int[]>();
                    int[] groupArray = null;
                    int unitRate = bThermocouple ? 100 : 1000;
                    for (int index = 0; index < listTempeTable.Count; index++)
                    {
                        // Values are packed seven per group. With 16 entries there are three
                        // groups, and the last holds entries 14 and 15 followed by five zeros from
                        // the new array.
                        if (index % 7 == 0)
                        {
                            groupArray = new int[7];
                            groupList.Add(groupArray);
                        }
                        // The cast truncates toward zero after scaling: 12.3456 at rate 1000 gives
                        // 12345.
                        groupArray[index % 7] = (int)(listTempeTable[index].value * unitRate);
                    }
                    short Min = 0;
                    for (int n = 0; n < groupList.Count; n++)
                    {
                        // Group n is sent as package 2+n with Res fixed at 0, and the loop stops
                        // at the first rejected package. The byte cast wraps once n reaches 254.
                        if (!this.SetBoxTresistorTable(box, (byte)(0x02 + n), SensorType, Min, groupList[n]))
                        {
                            bResult = false;//跳出循环
                            break;
                        }
                    }
                }
                if (bResult)
                {
                    /*取消占用*/
                    this.ChlEndCali(box);
                    this._cmdManage.QccupyXwjAllChl(box, false);
                    // The outcome is written to the log and shown in a box. No tip is sent for it,
                    // only the per-package tips.
                    LogNC.LogHit(Resource.CompleLoadingTempCompTable);
                    CaliMsgShow msg = new CaliMsgShow(Resource.CompleLoadingTempCompTable, Resource.tipMsg,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Information);
                    this.MessageBoxShow(msg);
                }
                else
                {
                    /*取消占用*/
                    this.ChlEndCali(box);
                    this._cmdManage.QccupyXwjAllChl(box, false);
                    LogNC.LogErr(Resource.FailedToLoadTemperatureComparTable);
                    CaliMsgShow msg = new CaliMsgShow(Resource.FailedToLoadTemperatureComparTable, Resource.tipMsg,
                        CaliMsgShow.MsgBoxBtnTypes.OK, CaliMsgShow.MsgBoxIconTypes.Warning);
                    this.MessageBoxShow(msg);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        public bool SetBoxTresistorTable(CaliXwjBox box, byte PackageNo, byte SensorType, short MaxTemprature, short MinTemprature, byte TempratuACKace)
        {
            try
            {
                // Sends the header package and tips its number either way. Command failures return
                // false, and exceptions are logged and also return false.
                if (!this._cmdManage.SetBoxTresistorTable(box, PackageNo, SensorType, MaxTemprature, MinTemprature, TempratuACKace))
                {
                    this.SendTip(Leaver.Warnning, string.Format(Resource2.FailedToSetUpComparisonTablePackage, box.ToString(), PackageNo));
                    return false;
                }
                this.SendTip(Leaver.Operation, string.Format(Resource2.SetUpTheComparisonTablePackageSuccessfully, box.ToString(), PackageNo));
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        public bool SetBoxTresistorTable(CaliXwjBox box, byte PackageNo, byte SensorType, short Res, int[] Data)
        {
            try
            {
                // Sends one seven-value data package with the same tip and false-on-failure
                // handling as the header overload.
                if (!this._cmdManage.SetBoxTresistorTable(box, PackageNo, SensorType, Res, Data))
                {
                    this.SendTip(Leaver.Warnning, string.Format(Resource2.FailedToSetUpComparisonTablePackage, box.ToString(), PackageNo));
                    return false;
                }
                this.SendTip(Leaver.Operation, string.Format(Resource2.SetUpTheComparisonTablePackageSuccessfully, box.ToString(), PackageNo));
                return true;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return false;
            }
        }

        #endregion

        /// <summary>
        ///  通道进入调整模式
        /// </summary>
        public void ChlStartCali(CaliXwjBox box)
        {
            //通知下位机设置通道进入调整
            try
            {
                /*通知通道进入调整模式*/
                for (int i = box.LogicStart; i < box.ChlCount; i++)
                {
                    // Channels LogicStart to ChlCount-1 are sent as 1-based numbers; LogicStart 2
                    // with ChlCount 8 gives channels 3 to 8. A failure is reported and the loop
                    // continues. Nothing is returned, so callers go on whether or not any channel
                    // entered the mode.
                    if (this._cmdManage.ChlStartCali(box, i + 1))
                    {
                        this.SendTip(Leaver.Operation, string.Format(Resource2.ChannelAdjustmentMode, box.ToString(), i + 1));
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, string.Format(Resource2.ChannelAdjustmentModeFailed, box.ToString(), i + 1));
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 通道退出调整模式
        /// </summary>
        public void ChlEndCali(CaliXwjBox box)
        {
            try
            {
                for (int i = box.LogicStart; i < box.ChlCount; i++)
                {
                    // Covers the same channel range as ChlStartCali. Callers use it on success,
                    // failure, abort and exception paths, so end commands reach channels whose
                    // start may have failed.
                    if (this._cmdManage.ChlEndCali(box, i + 1))
                    {
                        this.SendTip(Leaver.Operation, string.Format(Resource2.chlExitAdjustModeFormat, box, i + 1));
                    }
                    else
                    {
                        this.SendTip(Leaver.Warnning, string.Format(Resource2.chlExitAdjustModeFailFormat, box, i + 1));
                    }
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
    }
}
