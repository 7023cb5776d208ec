/*
 * Sends a channel's computed K/B calibration values for one range and segment to the device. Write
 * selects, by calibration type, which of the CV, CC, DV and DC writers run. Oter.GetNoCaliDV and
 * GetNoCaliDC decide whether the voltage or current value is written alongside CV or CC, or on its
 * own. Each writer fetches its KBValue from BoxKBCalc, passes it through bKBValueStatus and sends
 * it with SetCurrRangeChlCaliData using a type-specific code pair. It calls the save-copy methods
 * only when the send succeeds. Setting IsImportKBValue to false makes the gate copy values instead
 * of validating them.
 */
using static DorveMex.Methods.CaliMethodsEx;
using Common;
using Common.Cail;
using static Common.Cail.CailEnum;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;

namespace DorveMex.BLL
{
    /// <summary>
    /// 将KB值通过网络包写入通道
    /// </summary>
    public class DoWriteKb
    {
        private CaliSystemConfig _configCali;

        private CaliFunction _caliFunction;
        private ITipLog _logInfo;

        /// <summary>
        /// 是否导入KB值
        /// </summary>
        public bool IsImportKBValue { set { _bImportKBValue = value; } }
        /// <summary>
        /// Starts as true and is set to true again by the constructor; it can be changed only
        /// through the write-only property.
        /// </summary>
        private bool _bImportKBValue = true;

        public DoWriteKb(CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
        {
            _configCali = configCali;
            _caliFunction = caliFunction;
            _logInfo = logInfo;
            _bImportKBValue = true;
        }

        /// <summary>
        /// 将KB值通过网络包写入通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="toolBox">CopyCC时获取连接的超级电容那一块板子。获取o.No_Cali_DC状态。</param>
        /// <param name="byCaliType"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="segIndex"></param>
        /// <returns></returns>
        public bool Write(CaliChannel caliChl, CailBox toolBox, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            // Both flags start true, so a write that is skipped counts as success; the result is
            // the AND of the two.
            bool bWriteKb = true;
            bool bWriteDKb = true;
            switch (byCaliType)
            {
                case CaliType.TYPE_CV:
                case CaliType.TYPE_CV_MULTI:
                    // CV is always written. DV is also written in the same pass when GetNoCaliDV
                    // is true, from either the tool box's DVCopyCV flag or the config's NoCaliDV.
                    bWriteKb = DoSetAdjust_CV(caliChl, byCaliType, nRangeIndex, segIndex);
                    if (Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        bWriteDKb = DoSetAdjust_DV(caliChl, byCaliType, nRangeIndex, segIndex);
                    }
                    break;
                case CaliType.TYPE_CC:
                    bWriteKb = DoSetAdjust_CC(caliChl, byCaliType, nRangeIndex, segIndex);
                    if (Oter.GetNoCaliDC(_configCali, toolBox))
                    {
                        bWriteDKb = DoSetAdjust_DC(caliChl, byCaliType, nRangeIndex, segIndex);
                    }
                    break;
                case CaliType.TYPE_DV:
                case CaliType.TYPE_DV_MULTI:
                    // DV is written here only when GetNoCaliDV is false; when it is true, DV is
                    // written in the CV case instead, and this call leaves bWriteKb true.
                    if (!Oter.GetNoCaliDV(_configCali, toolBox))
                    {
                        bWriteKb = DoSetAdjust_DV(caliChl, byCaliType, nRangeIndex, segIndex);
                    }
                    break;
                case CaliType.TYPE_DV_SEQ:
                    // DV_SEQ writes DV unconditionally, regardless of the copy setting.
                    bWriteKb = DoSetAdjust_DV(caliChl, byCaliType, nRangeIndex, segIndex);
                    break;
                case CaliType.TYPE_DC:
                    // DC mirrors DV: it is written standalone only when GetNoCaliDC is false, and
                    // otherwise during the CC case.
                    if (!Oter.GetNoCaliDC(_configCali, toolBox))
                    {
                        bWriteKb = DoSetAdjust_DC(caliChl, byCaliType, nRangeIndex, segIndex);
                    }
                    break;
                default:
                    // Unsupported types are logged and fail without anything being sent.
                    _logInfo.SendTip(Leaver.POINT_ERR, $"{Resource.NotCurrentlySupportedSetKBInfo}： {byCaliType}");
                    return false;
            }
            return bWriteKb && bWriteDKb;
        }

        private bool DoSetAdjust_CV(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            KBValue kbTemp = BoxKBCalc.GetChlCVKBVal(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex);
            if (!bKBValueStatus(kbTemp, caliChl, byCaliType, nRangeIndex, segIndex))
            { return false; }

            string strError = "";
            // The code pair is 2 and 3 normally and switches to 11 and 12 when the box's
            // ReverseCalibrationStatus is set. The boolean argument is false for the CV and DV
            // writers and true for the CC and DC writers.
            byte KByte = 2;
            byte DKByte = 3;
            if (caliChl.Box.ReverseCalibrationStatus)
            {
                KByte = 11;
                DKByte = 12;
            }
            if (_caliFunction.SetCurrRangeChlCaliData(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, kbTemp, KByte, DKByte, false, out strError, _configCali.IsCESixDev))
            {
                // The save-copy calls run only after the device has accepted the write.
                kbTemp.l_Save_Copy();
                kbTemp.f_Save_Copy();
                return true;
            }
            else
            {
                // On failure the tip log receives the channel and the error text returned by
                // SetCurrRangeChlCaliData.
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource2.ChlFailedToWriteBkValue, caliChl.ToString(), strError));
                return false;
            }
        }

        private bool DoSetAdjust_CC(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            KBValue kbTemp = BoxKBCalc.GetChlCCKBVal(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex);
            if (!bKBValueStatus(kbTemp, caliChl, byCaliType, nRangeIndex, segIndex))
            { return false; }

            string strError = "";
            // CC uses the fixed pair 0 and 1, with no reverse variant.
            if (_caliFunction.SetCurrRangeChlCaliData(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, kbTemp, 0, 1, true, out strError, _configCali.IsCESixDev))
            {
                kbTemp.l_Save_Copy();
                kbTemp.f_Save_Copy();
                return true;
            }
            else
            {
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource2.ChlFailedToWriteBkValue, caliChl.ToString(), strError));
                return false;
            }
        }

        private bool DoSetAdjust_DV(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            KBValue kbTemp = BoxKBCalc.GetChlDVKBVal(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex);
            if (!bKBValueStatus(kbTemp, caliChl, byCaliType, nRangeIndex, segIndex))
            { return false; }

            string strError = "";
            // DV uses 6 and 7, switching to 13 and 14 under ReverseCalibrationStatus.
            byte KByte = 6;
            byte DKByte = 7;
            if (caliChl.Box.ReverseCalibrationStatus)
            {
                KByte = 13;
                DKByte = 14;
            }
            if (_caliFunction.SetCurrRangeChlCaliData(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, kbTemp, KByte, DKByte, false, out strError, _configCali.IsCESixDev))
            {
                kbTemp.l_Save_Copy();
                kbTemp.f_Save_Copy();
                return true;
            }
            else
            {
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource2.ChlFailedToWriteBkValue, caliChl.ToString(), strError));
                return false;
            }
        }

        private bool DoSetAdjust_DC(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            KBValue kbTemp = BoxKBCalc.GetChlDCKBVal(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex);
            if (!bKBValueStatus(kbTemp, caliChl, byCaliType, nRangeIndex, segIndex))
            { return false; }
            
            string strError = "";
            // DC uses the fixed pair 4 and 5, with no reverse variant.
            if (_caliFunction.SetCurrRangeChlCaliData(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, kbTemp, 4, 5, true, out strError, _configCali.IsCESixDev))
            {
                kbTemp.l_Save_Copy();
                kbTemp.f_Save_Copy();
                return true;
            }
            else
            {
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(Resource2.ChlFailedToWriteBkValue, caliChl.ToString(), strError));
                return false;
            }
        }
        /// <summary>
        /// 判断Kb值是否可以写入
        /// </summary>
        /// <param name="kbTemp"></param>
        /// <param name="caliChl"></param>
        /// <returns></returns>
        private bool bKBValueStatus(KBValue kbTemp,CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            // With import disabled, values are copied back via the two copy methods and the gate
            // passes without checking state and without SetKBWritten. The caller still sends
            // kbTemp to the device.
            if (_bImportKBValue == false)
            {
                kbTemp.Before_Copy_After();
                kbTemp.f_Before_Copy_After();
                return true;
            }

            // Refused when the value was never calibrated, or when its state is KB_VALUE_ERR
            // unless WriteErrorKB is set. The message shows the range and segment numbered from 1.
            if (!kbTemp.bIsCalibrate || ((kbTemp.nState == KBValueStatus.KB_VALUE_ERR) && !_configCali.WriteErrorKB))
            {
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(ResourceN.RangeParagraphDidNotCalculateTheKbValueDoNotWrite, caliChl.ToString(), nRangeIndex + 1, segIndex + 1, CaliType.GetType(byCaliType)));
                return false;
            }
            else if (kbTemp.nState == KBValueStatus.KB_VALUE_UNINIT)
            {
                // An uninitialised value is always refused, regardless of WriteErrorKB.
                _logInfo.SendTip(Leaver.POINT_ERR, string.Format(ResourceN.RangeParagraphUninitializedKbValueCalculationDoNotWrite, caliChl.ToString(), nRangeIndex + 1, segIndex + 1, CaliType.GetType(byCaliType)));
                return false;
            }

            // Marked as written here, before the device send, so a send that fails afterwards
            // still leaves the mark in place.
            kbTemp.SetKBWritten();
            return true;
        }
    }
}
