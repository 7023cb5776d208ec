/*
 * Calculates a channel's calibration gain (K) and offset (B) from a low and a high calibration
 * point, checks the results against limits and writes them into the box's KB tables. CalculateKB
 * copies both points into the shared fields, then sends type 33 to an auxiliary path that fits
 * only the AD pair, and every other type to the main path that fits both the DA and AD pairs. Each
 * check reads the shared fields and reports through bError, err_code and errStr, and marks the
 * matching KB entry ERR through SetKBStateByCalType. The public results describe only the latest
 * CalculateKB call, because each call overwrites them.
 */
using System;

namespace DorveMex.BLL
{
    /// <summary>
    /// 计算校准值并保存
    /// </summary>
    public class DoCalculateKB
    {
        /// <summary>
        /// Given once by the constructor. Its IsCESixDev flag chooses between signed float
        /// coefficients and absolute-valued integer coefficients, and it is passed to the Oter and
        /// precision-range lookups.
        /// </summary>
        Common.Cail.CaliSystemConfig _configCali;
        /// <summary>
        /// The channel and tool box are taken from the low point on each CalculateKB call; the high
        /// point's own channel and tool box are never read.
        /// </summary>
        Common.Cail.CaliChannel _caliChl;
        Common.Cail.CailBox _toolBox;

        /// <summary>
        /// The set, shown and meter values of the two points are copied on each call. Every check
        /// and formula reads them from these fields rather than from the arguments.
        /// </summary>
        private double _lowSetValue;
        private double _higSetValue;

        private double _lowShowValue;
        private double _higShowValue;

        private double _lowMeterValue;
        private double _higMeterValue;

        /// <summary>
        /// Zero-based segment index. It selects the KB entry, segment index 2 also runs the DA
        /// overflow check, and uploaded records carry it plus one.
        /// </summary>
        public int _segIndex;
        /// <summary>
        /// Chooses the path (33 takes the auxiliary one), the KB table that is written and the sign
        /// rule that applies. A type missing from a setter's switch makes that setter throw.
        /// </summary>
        private byte _caliType;
        private int _rangeIndex;
        /// <summary>
        /// Message of the last failed check. CalculateKB resets err_code but not this string, so
        /// read it only when err_code is non-zero.
        /// </summary>
        public string errStr;
        /// <summary>
        /// 0 when no check failed, otherwise the code of the last check that failed: 4 DA overflow,
        /// 5 reading too far from its set value, 6 B clamped, 7 K out of range, 8 positive reading
        /// on type 20, 9 negative reading on a positive type, 10 equal readings. A later check
        /// overwrites an earlier code.
        /// </summary>
        public short err_code;

        public double lowSetValue { get { return _lowSetValue; } }
        public double higSetValue { get { return _higSetValue; } }
        public double lowShowValue { get { return _lowShowValue; } }
        public double higShowValue { get { return _higShowValue; } }
        public double lowMeterValue { get { return _lowMeterValue; } }
        public double higMeterValue { get { return _higMeterValue; } }
        public DoCalculateKB(Common.Cail.CaliSystemConfig configCali)
        {
            _configCali = configCali;
        }
        /// <summary>
        /// Set by the checks that let the calculation go on. It decides the OK/ERR state stored
        /// with the values and the final return value. The checks that stop the calculation (K out
        /// of range, equal readings) return false without setting it.
        /// </summary>
        public bool bError = false;

        /// <summary>
        /// Channel, tool box, type, range and segment come from lowCaliDate only; highCaliDate adds
        /// just its three values. Returns true only when no check failed. With bWriteKB false the
        /// checks still run and can still mark entries ERR, but no coefficients are stored or
        /// uploaded.
        /// </summary>
        public bool CalculateKB(Common.Cail.CaliGridDate lowCaliDate, Common.Cail.CaliGridDate highCaliDate, bool bWriteKB = true)
        {
            _caliChl = lowCaliDate.caliChl;
            _toolBox = lowCaliDate.toolBox;
            _caliType = lowCaliDate.byCaliType;
            _rangeIndex = lowCaliDate.nRangeIndex;
            _segIndex = lowCaliDate.segIndex;

            _lowSetValue = lowCaliDate.SetValue;
            _lowShowValue = lowCaliDate.ShowValue;
            _lowMeterValue = lowCaliDate.MeterValue;
            _higSetValue = highCaliDate.SetValue;
            _higShowValue = highCaliDate.ShowValue;
            _higMeterValue = highCaliDate.MeterValue;
            // Reset before any check so that a reused instance starts clean; errStr keeps its old
            // text.
            bError = false;
            err_code = 0;
            // Type 33 takes the auxiliary path, which fits only the AD pair and sets the DA pair
            // to the standard K with a zero offset.
            if (_caliType == 33)//对台式表的轻载进行校准数据处理
            {
                return DoAccountAuxKB(bWriteKB);
            }
            return DoAccountKB(bWriteKB);
        }
        /// <summary>
        /// 台式表系列 校准计算
        /// </summary>
        /// <returns></returns>
        private bool DoAccountKB(bool bWriteKB)
        {
            // The value of the current range, used later to convert the fitted offsets through
            // CurrentFloatToLong.
            double rangeVal = Common.Cail.Calculate.BoxCalc.GetRangeVal(_caliChl.Box, _rangeIndex, _caliType);
            // Stops before any division by zero, since both slopes divide by the difference of
            // these readings.
            if (!IsValueTooClose())//标准值与读数值 相近处理 
            {
                return false;
            }
            // CE six devices keep signed readings, so this sign rule is skipped for them.
            // Elsewhere a sign error only sets bError: the values are still calculated and stored
            // with ERR state, and the call then returns false.
            if (!_configCali.IsCESixDev) JudgePlusMinusHaveErr(_caliType);//判断电流值是否是正数 电压值是负数时  计算校准值没有意义   
            if (!CalculateKBValue(rangeVal, bWriteKB))//计算校准数据保存在内存中 
            {
                return false;
            }
            return true;
        }

        private bool DoAccountAuxKB(bool bWriteKB)
        {
            // Same guard as the main path. No sign rule runs on this path.
            double rangeVal = Common.Cail.Calculate.BoxCalc.GetRangeVal(_caliChl.Box, _rangeIndex, _caliType);
            if (!IsValueTooClose())//标准值与读数值 相近处理 
            {
                return false;
            }
            if (!CalculateAuxKBValue(rangeVal, bWriteKB))//计算校准数据保存在内存中 
            {
                return false;
            }
            return true;

        }

        private bool CalculateAuxKBValue(double rangeVal, bool bWriteKB)
        {
            try
            {
                // dK starts at the box's standard K and is scaled by the fitted slope, so a slope
                // of exactly 1 leaves it at the standard value.
                double dK = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                double dB = 0;

                double cur_B = 0;
                //33 轻载参考CURRENT 校准直接用高低 合起来的数值，因为轻载位置多少不好控制
                double k2 = (_higMeterValue - _lowMeterValue) / (_higShowValue - _lowShowValue);
                // k2 is narrowed to float only here; the scaling of dK below uses the full double
                // slope.
                cur_B = _lowMeterValue - (float)k2 * _lowShowValue;
                dK *= k2;
                // The offset is converted with the AD type and range value, and the limit check
                // below compares this converted value.
                dB = Common.Cail.Calculate.BoxKBCalc.CurrentFloatToLong(_caliChl.Box, cur_B, rangeVal, Common.Cail.CailEnum.DA_ADType.AD); ;
                double standardK = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                //判断 K 大于标准的2倍或小于0.5倍 认为是校准不正确
                if (dK < (standardK / 2) || dK > (standardK * 2))
                {
                    KValueError();
                    return false;
                }
                int maxBValue = Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.AD);
                // An out-of-range offset is not clamped on this path. The entry is marked ERR and
                // bError is set, but the value is still stored.
                if (dB > maxBValue || dB < -maxBValue)
                {
                    SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);
                    bError = true;
                }

                // Adding 0.5 before truncation rounds to the nearest integer; dK is positive here,
                // because it passed the lower bound.
                int calAD_K = (int)(dK + 0.5);

                if (!_caliChl.Box.HighPrecision_24_Compatibility)
                {
                    // Without 24-bit compatibility a negative offset is stored as its magnitude
                    // plus 128, so -5 becomes 133. This runs after the limit check, so that check
                    // saw the signed value.
                    if (dB < 0) dB = -dB + 128;
                }
                int iAD_KTemp = 0;
                byte ucAD_BTemp = 0;

                // Only when writing is a record built, queued for upload and applied to the DV
                // entry.
                if (bWriteKB)
                {

                    Common.Cail.Calculate.KBValue tempkbVal = new Common.Cail.Calculate.KBValue();
                    // The auxiliary record carries the standard DA K and a zero DA B; only the AD
                    // pair comes from the fit.
                    tempkbVal.lDA_K = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                    tempkbVal.lDA_B = 0;
                    tempkbVal.lAD_K = calAD_K;
                    tempkbVal.lAD_B = (int)dB;
                    tempkbVal.bError = bError;
                    tempkbVal.err_code = err_code;

                    tempkbVal.byCaliType = _caliType;
                    tempkbVal.rangeVal = rangeVal;
                    tempkbVal.dicCaliTaskID = _caliChl.Box.dicCaliTaskID;
                    tempkbVal.Devid = _caliChl.xwjID;
                    tempkbVal.ZwjId = _caliChl.DevID;
                    tempkbVal.ZwjIP = _caliChl.Box.dev.IP;
                    tempkbVal.Chlid = _caliChl.ChlID;

                    tempkbVal.StartTime = DateTime.Now;
                    tempkbVal.lowSetValue = _lowSetValue;
                    tempkbVal.highSetValue = _higSetValue;

                    // The record numbers segments from one, so segment index 0 is stored as 1.
                    tempkbVal.segment_id = _segIndex + 1;

                    // The record is queued for upload only when the Token setting read here is not
                    // blank.
                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        CaliKBValue_Upload.AddUploadKBValue(tempkbVal);

                    // Writes the result into the DV entry. The two ref locals only receive the
                    // entry's previous DA K and DA B.
                    SetAuxKBValueByCalType(ref iAD_KTemp, ref ucAD_BTemp, calAD_K, dB);
                }
                // False whenever the offset check set bError, even though the values were stored.
                return !bError;
            }
            catch (Exception)
            {
                // Any exception ends in false, and no error code or message is set here.
                return false;
            }
        }
        /// <summary>
        /// Accepts only types 19 and 33, and both read and write the DV entry of this channel,
        /// range and segment.
        /// </summary>
        private void SetAuxKBValueByCalType(ref int lDisplayShift1, ref byte ucK1, int dShift2, double K2)
        {
            Common.Cail.Calculate.KBValue kbValue = null;
            if (_caliType == 19 || _caliType == 33)//Current轻载 的单独处理
            {
                kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
            }
            else
            {
                throw new Exception(Common.Resource.Resource.SetTheTypeThatTheKBValueDoesNotSupport + _caliType.ToString());
            }
            // l_Save_Temp_Copy is called before any integer coefficient is overwritten.
            kbValue.l_Save_Temp_Copy();
            // The ref outputs get the existing DA K and DA B, the latter narrowed to a byte,
            // before they are replaced.
            lDisplayShift1 = kbValue.lDA_K;
            ucK1 = (byte)kbValue.lDA_B;
            // dShift2 becomes the AD K and K2 becomes the AD B.
            kbValue.lAD_K = dShift2;
            kbValue.lAD_B = (int)K2;
            kbValue.bIsCalibrate = true;
            if (bError)
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.ERR;
            else
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.OK;

            // Both accepted types reset the DA pair to the standard K and a zero offset.
            if (_caliType == 19)
            {
                kbValue.lDA_K = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                kbValue.lDA_B = 0;
            }
            else if (_caliType == 33)
            {
                kbValue.lDA_K = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                kbValue.lDA_B = 0;
            }
            // The changed entry is written back to the box table.
            Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);
        }
        /// <summary>
        /// 计算校准值 写入内存变量
        /// </summary>
        /// <returns></returns>
        private bool CalculateKBValue(double rangeVal, bool bWriteKB)
        {
            try
            {
                int calDA_K = 0;
                int calAD_K = 0;
                double calSetVal1 = 0;
                double calSetVal2 = 0;

                float dwCalDA_B = 0;
                float dwCalAD_B = 0;
                float fDA_B = 0;
                float fAD_B = 0;

                // Both gains start at the standard K and are later scaled by their fitted slopes.
                double DAK = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                double ADK = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                // Outside CE six mode the fit works on magnitudes, so a reading of -3 is treated
                // as 3.
                double lowMeterVal = Math.Abs(_lowMeterValue);
                double higMeterVal = Math.Abs(_higMeterValue);
                double lowShowVal = Math.Abs(_lowShowValue);
                double higShowVal = Math.Abs(_higShowValue);

                // CE six mode keeps the signs. For type 20 the set values are negated, so low 1
                // and high 5 give calSetVal1 = -5 and calSetVal2 = -1.
                if (_configCali.IsCESixDev)
                {
                    lowMeterVal = _lowMeterValue;
                    higMeterVal = _higMeterValue;
                    lowShowVal = _lowShowValue;
                    higShowVal = _higShowValue;
                    if (_caliType == 20)
                    {
                        calSetVal1 = -_higSetValue;
                        calSetVal2 = -_lowSetValue;
                    }
                    else
                    {
                        calSetVal1 = _higSetValue;
                        calSetVal2 = _lowSetValue;
                    }
                }
                else
                {
                    calSetVal1 = _higSetValue;
                    calSetVal2 = _lowSetValue;
                }




                // tempDk maps meter readings to set values and tempAK maps shown readings to meter
                // readings. For example, set 1 and 9, meter 1 and 9 and shown 2 and 10 give tempDk
                // = 1, fDA_B = 1 - 1*1 = 0, tempAK = 8/8 = 1 and fAD_B = 1 - 1*2 = -1.
                float tempDk = (float)(calSetVal1 - calSetVal2) / (float)(higMeterVal - lowMeterVal);
                float tempAK = (float)(higMeterVal - lowMeterVal) / (float)(higShowVal - lowShowVal);

                fDA_B = (float)calSetVal2 - (float)(tempDk * lowMeterVal);
                fAD_B = (float)lowMeterVal - (float)(tempAK * lowShowVal);
                // Scaling the standard K gives the integer-style gains. The raw float slopes stay
                // in tempDk and tempAK for CE six mode.
                DAK = DAK * tempDk;
                ADK = ADK * tempAK;
                // Offsets are converted per DA and AD type with the range value; only the
                // converted values are checked and stored as integers.
                dwCalDA_B = Common.Cail.Calculate.BoxKBCalc.CurrentFloatToLong(_caliChl.Box, fDA_B, rangeVal, Common.Cail.CailEnum.DA_ADType.DA);
                dwCalAD_B = Common.Cail.Calculate.BoxKBCalc.CurrentFloatToLong(_caliChl.Box, fAD_B, rangeVal, Common.Cail.CailEnum.DA_ADType.AD);

                // Each K must lie between half and twice the standard K, and the half is
                // integer-divided through uint. A failing K logs both values, sets code 7 and
                // returns false before anything is stored.
                int DA_Standard = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                int AD_Standard = Common.Cail.Calculate.BoxKBCalc.GetStandardKValue(_caliChl.Box);
                //判断DAK和AD_K是否合格
                if (DAK < ((uint)DA_Standard / 2) || DAK > (uint)(DA_Standard * 2)
                    || ADK < ((uint)AD_Standard / 2) || ADK > (uint)(AD_Standard * 2))
                {
                    Common.LogNC.LogErr(string.Format("DA_K:{0} AD_K:{1}", DAK, ADK));
                    KValueError();
                    return false;
                }
                // Offsets beyond the box's B limit are logged and clamped by ReplaceBValue. It
                // sets bError and code 6 and returns true, so the calculation goes on with the
                // clamped values.
                if (dwCalDA_B > Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.DA) || dwCalDA_B < -Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.DA)
                    || dwCalAD_B > Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.AD) || dwCalAD_B < -Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.AD))
                {
                    Common.LogNC.LogErr(string.Format("DA_B:{0} AD_B:{1}", dwCalDA_B, dwCalAD_B));
                    //判断DA_B和AD_B是否倒置
                    if (!ReplaceBValue(ref dwCalDA_B, ref dwCalAD_B, ref bError))

                        return false;
                }
                // Only segment index 2 runs the overflow check, using the rounded DA K, the
                // possibly clamped DA offset and the high set value.
                if (_segIndex == 2)
                {
                    if (ValIsOverflow14BIT((long)(DAK + 0.5), (int)dwCalDA_B, _higSetValue, rangeVal, Common.Cail.CailEnum.DA_ADType.DA))//判断DA低段是否超出最大值
                    {
                        errStr = string.Format(Common.Resource.Resource.XWJDAWillOverKBCalcuNotPass);
                        err_code = 4;
                        SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);
                        bError = true;
                    }
                }

                // Flags any reading that differs from its set value by more than half of that
                // value. For example, set 10 with meter 16 differs by 6 > 5 and sets code 5, but
                // the values are still stored with ERR state.
                if (Math.Abs(calSetVal2 - lowMeterVal) > Math.Abs(calSetVal2) / 2
                    || Math.Abs(calSetVal1 - higMeterVal) > Math.Abs(calSetVal1) / 2
                    || Math.Abs(calSetVal2 - lowShowVal) > Math.Abs(calSetVal2) / 2
                    || Math.Abs(calSetVal1 - higShowVal) > Math.Abs(calSetVal1) / 2)//判断设置值和显示值不能大于设置值的 50%
                {
                    SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);
                    errStr = string.Format(Common.Resource.Resource1.CaliModeGiveUpCalculation, Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType(_caliType)));
                    err_code = 5;
                    bError = true;
                }

                // Rounded the same way as in the auxiliary path; the gains are positive after the
                // K window check.
                calDA_K = (int)(DAK + 0.5);
                calAD_K = (int)(ADK + 0.5);
                // The record and the table write use the same rounded K and converted B; the
                // upload happens before the table write.
                if (bWriteKB)
                {
                    Common.Cail.Calculate.KBValue tempkbVal = new Common.Cail.Calculate.KBValue();
                    #region
                    tempkbVal.lDA_K = calDA_K;
                    tempkbVal.lAD_K = calAD_K;
                    tempkbVal.lDA_B = (int)dwCalDA_B;
                    tempkbVal.lAD_B = (int)dwCalAD_B;
                    tempkbVal.bError = bError;
                    tempkbVal.err_code = err_code;

                    tempkbVal.byCaliType = _caliType;
                    tempkbVal.rangeVal = rangeVal;
                    tempkbVal.dicCaliTaskID = _caliChl.Box.dicCaliTaskID;
                    tempkbVal.Devid = _caliChl.xwjID;
                    tempkbVal.ZwjId = _caliChl.DevID;
                    tempkbVal.ZwjIP = _caliChl.Box.dev.IP;
                    tempkbVal.Chlid = _caliChl.ChlID;

                    tempkbVal.StartTime = DateTime.Now;
                    tempkbVal.lowSetValue = _lowSetValue;
                    tempkbVal.highSetValue = _higSetValue;

                    tempkbVal.segment_id = _segIndex + 1;

                    if (!string.IsNullOrWhiteSpace(CaliRTData_Upload.ReadIni_GetCaliTaskID("Token", "")))
                        CaliKBValue_Upload.AddUploadKBValue(tempkbVal);
                    #endregion

                    // Non-CE six boxes get the rounded integer K and the converted B. CE six boxes
                    // get the raw float slopes and the unconverted float offsets, divided by 1000
                    // for Thousand-type types and by 10000 otherwise.
                    if (!_configCali.IsCESixDev)
                    {
                        SetKBValueByCalType(calDA_K, dwCalDA_B, calAD_K, dwCalAD_B);
                    }
                    else
                    {
                        if (Common.Cail.CaliType.GetMultType(_caliType) == Common.Cail.CailEnum.MultType.Thousand)
                        {
                            fDA_B /= 1000f;
                            fAD_B /= 1000f;
                        }
                        else
                        {
                            fDA_B /= 10000f;
                            fAD_B /= 10000f;
                        }

                        SetfKBValueByCalType(tempDk, fDA_B, tempAK, fAD_B);
                    }
                }
                // False whenever a check that lets the calculation go on set bError, even though
                // the values were stored.
                return !bError;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and end in false; this includes the unsupported-type throw
                // from the setters, for example for type 65. err_code is not set here.
                Common.LogNC.LogErr(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 根据类型 保存校准值
        /// </summary>
        /// <param name="DA_K"></param>
        /// <param name="DA_B"></param>
        /// <param name="AD_K"></param>
        /// <param name="AD_B"></param>
        private void SetKBValueByCalType(int DA_K, float DA_B, int AD_K, float AD_B)
        {
            // Routes by type: 17/49 go to the CV table, 18 to CC, 19/50 to DV and 20 to DC. For
            // 17/49 and 18 the DV or DC entry also gets the same values when the Oter flag is set,
            // and any other type throws.
            Common.Cail.Calculate.KBValue kbValue = null;
            Common.Cail.Calculate.KBValue kbValue2 = null;
            switch (_caliType)
            {
                case 17:
                case 49:
                    if (Oter.GetNoCaliDV(_configCali, _toolBox))
                    {
                        kbValue2 = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    }
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;

                case 18:
                    if (Oter.GetNoCaliDC(_configCali, _toolBox))
                    {
                        kbValue2 = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    }
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    break;
                case 19:
                case 50:
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;
                case 20:
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;
                default:
                    throw new Exception(Common.Resource.Resource.NotCurrentlySupportedSetKBInfo + "： " + _caliType.ToString());
            }
            // The state follows bError, so an entry flagged by a check that let the calculation go
            // on is stored as ERR.
            if (bError)
            {
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.ERR;
            }
            else
            {
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.OK;
            }
            // The copy is taken before the integer K and B are overwritten; the offsets are
            // truncated to int.
            kbValue.l_Save_Temp_Copy();
            kbValue.lDA_K = DA_K;
            kbValue.lAD_K = AD_K;
            kbValue.lDA_B = (int)DA_B;
            kbValue.lAD_B = (int)AD_B;
            kbValue.bIsCalibrate = true;

            // The secondary entry, fetched only when the Oter flag was set, receives exactly the
            // same coefficients and state.
            if (kbValue2 != null)
            {
                if (bError)
                {
                    kbValue2.nState = Common.Cail.CailEnum.KBValueStatus.ERR;
                }
                else
                {
                    kbValue2.nState = Common.Cail.CailEnum.KBValueStatus.OK;
                }
                kbValue2.l_Save_Temp_Copy();
                kbValue2.lDA_K = DA_K;
                kbValue2.lAD_K = AD_K;
                kbValue2.lDA_B = (int)DA_B;
                kbValue2.lAD_B = (int)AD_B;
                kbValue2.bIsCalibrate = true;
            }
            // Writes the secondary entry first and the primary entry last. The Oter flag is read
            // again, and the null test keeps an entry that was never fetched from being written.
            switch (_caliType)
            {
                case 17:
                case 49:
                    if (Oter.GetNoCaliDV(_configCali, _toolBox) && kbValue2 != null)
                    {
                        Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue2);
                    }
                    Common.Cail.Calculate.BoxKBCalc.SetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                case 18:
                    if (Oter.GetNoCaliDC(_configCali, _toolBox) && kbValue2 != null)
                    {
                        Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue2);
                    }
                    Common.Cail.Calculate.BoxKBCalc.SetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);
                    break;

                case 19:
                case 50:
                    Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                case 20:
                    Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                default:
                    throw new Exception(Common.Resource.Resource.NotCurrentlySupportedSetKBInfo + "： " + _caliType.ToString());
            }
            
        }
        /// <summary>
        /// 根据类型 保存校准值
        /// </summary>
        /// <param name="fDA_K"></param>
        /// <param name="fDA_B"></param>
        /// <param name="fAD_K"></param>
        /// <param name="fAD_B"></param>
        private void SetfKBValueByCalType(float fDA_K, float fDA_B, float fAD_K, float fAD_B)
        {
            Common.Cail.Calculate.KBValue kbValue = null;
            Common.Cail.Calculate.KBValue kbValue2 = null;
            // Same routing as the integer setter, but it fills the float K and B fields and calls
            // f_Save_Temp_Copy instead.
            switch (_caliType)
            {
                case 17:
                case 49:
                    if (Oter.GetNoCaliDV(_configCali, _toolBox))
                    {
                        kbValue2 = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    }
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;

                case 18:
                    if (Oter.GetNoCaliDC(_configCali, _toolBox))
                    {
                        kbValue2 = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    }
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    break;
                case 19:
                case 50:
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;
                case 20:
                    kbValue = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);

                    break;
                default:
                    throw new Exception(Common.Resource.Resource.NotCurrentlySupportedSetKBInfo + "： " + _caliType.ToString());
            }
            if (bError)
            {
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.ERR;
            }
            else
            {
                kbValue.nState = Common.Cail.CailEnum.KBValueStatus.OK;
            }
            // The float copy is taken before the float coefficients change; the integer fields are
            // left as they were.
            kbValue.f_Save_Temp_Copy();
            kbValue.fDA_K = fDA_K;
            kbValue.fAD_K = fAD_K;
            kbValue.fDA_B = fDA_B;
            kbValue.fAD_B = fAD_B;
            kbValue.bIsCalibrate = true;

            if (kbValue2 != null)
            {
                if (bError)
                {
                    kbValue2.nState = Common.Cail.CailEnum.KBValueStatus.ERR;
                }
                else
                {
                    kbValue2.nState = Common.Cail.CailEnum.KBValueStatus.OK;
                }
                kbValue2.f_Save_Temp_Copy();
                kbValue2.fDA_K = fDA_K;
                kbValue2.fAD_K = fAD_K;
                kbValue2.fDA_B = fDA_B;
                kbValue2.fAD_B = fAD_B;
                kbValue2.bIsCalibrate = true;
            }
            switch (_caliType)
            {
                case 17:
                case 49:
                    if (Oter.GetNoCaliDV(_configCali, _toolBox) && kbValue2 != null)
                    {
                        Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue2);
                    }
                    Common.Cail.Calculate.BoxKBCalc.SetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                case 18:
                    if (Oter.GetNoCaliDC(_configCali, _toolBox) && kbValue2 != null)
                    {
                        Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue2);
                    }
                    Common.Cail.Calculate.BoxKBCalc.SetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);
                    break;

                case 19:
                case 50:
                    Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                case 20:
                    Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue);

                    break;
                default:
                    throw new Exception(Common.Resource.Resource.NotCurrentlySupportedSetKBInfo + "： " + _caliType.ToString());
            }

        }
        /// <summary>
        /// 5%点位过近处理
        /// </summary>
        private void Judge5PercentValue()
        {

        }

        /// <summary>
        /// 判断DA低段是否超出
        /// </summary>
        /// <param name="dwFirst"></param>
        /// <param name="nShift"></param>
        /// <param name="fSetVal2"></param>
        /// <param name="nRange"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool ValIsOverflow14BIT(long dwFirst, int nShift, double fSetVal2, double nRange, Common.Cail.CailEnum.DA_ADType type)
        {
            // Estimates the largest DA code the fitted gain and offset would produce and compares
            // it with the full scale of a bitNum-bit converter.
            int bitNum = Common.Cail.Calculate.BoxKBCalc.GetBitNum(_caliChl.Box, type);
            // A bitNum of 14 gives 2^14 - 1 = 16383.
            long MaxRange = (long)Math.Pow(2, bitNum) - 1;
            long tempTotal = 0;

            double setValue = fSetVal2;
            // A set value of exactly 90 % of range is treated as full range; only an exact double
            // match triggers this.
            if (fSetVal2 == nRange * 0.9) setValue = (float)nRange;

            // The number of steps grows with the set value's share of the range. With bitNum 14,
            // full range gives (int)(14 + 0.9) = 14 and half range gives (int)(7 + 0.9) = 7.
            int calCount = (int)((setValue / nRange * bitNum) + 0.9);

            // Adds up the gain while halving it each step, so dwFirst 1000 over three steps gives
            // 1000 + 500 + 250 = 1750.
            for (int i = 0; i < calCount; i++)
            {
                tempTotal += dwFirst;

                dwFirst = dwFirst >> 1;

            }
            int tempNum = Common.Cail.Calculate.BoxKBCalc.GetBBitNum(_caliChl.Box, type);
            // The sum is shifted down by the box's B bit count, and the offset is added before the
            // limit test.
            tempTotal >>= tempNum;
            tempTotal += nShift;

            // Overflow means going past full scale widened by the type's precision range. For
            // example, a precision range of 0.1 with 16383 allows up to 16383 + 1638.3.
            return (tempTotal > (MaxRange + MaxRange * Common.Cail.CaliCallMethod.GetCaliTypePrecisRange(_configCali, _caliType)));


        }
        /// <summary>
        /// BValue 超出范围时 用临界值替换
        /// </summary>
        /// <param name="DA_B"></param>
        /// <param name="AD_B"></param>
        /// <param name="bError"></param>
        /// <returns></returns>
        private bool ReplaceBValue(ref float DA_B, ref float AD_B, ref bool bError)
        {
            // Code 6 and ERR state are always recorded before clamping.
            errStr = Common.Resource.Resource.CalculationResultIsMissingBitsUseCriticalValueToReplaceIt;
            err_code = 6;
            SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);

            int DAmaxBError = Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.DA);
            int ADmaxBError = Common.Cail.Calculate.BoxKBCalc.GetMaxJudgeBValue(_caliChl.Box, Common.Cail.CailEnum.DA_ADType.AD);
            // Each offset goes through GetFloatMin against its limit, then through GetFloatMax
            // against the negated limit.
            DA_B = Common.Cail.PublicDefine.GetFloatMin(DA_B, DAmaxBError);
            DA_B = Common.Cail.PublicDefine.GetFloatMax(DA_B, -DAmaxBError);

            AD_B = Common.Cail.PublicDefine.GetFloatMin(AD_B, ADmaxBError);
            AD_B = Common.Cail.PublicDefine.GetFloatMax(AD_B, -ADmaxBError);

            // bError arrives by ref as the field itself, so this flags the whole calculation.
            // Returning true lets the caller go on.
            bError = true;
            return true;
        }
        /// <summary>
        /// K值计算结果异常 设置错误状态
        /// </summary>
        private void KValueError()
        {
            // Sets code 7 and ERR state but not bError; both callers return false right after
            // this.
            errStr = Common.Resource.Resource.CalculaResultHasBitLossPleaseCheckTheDataOf2SamplingPointsCarefully;
            err_code = 7;
            SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);
        }

        private void JudgePlusMinusHaveErr(byte nType)
        {
            // Type 20 expects all four readings at or below zero, and any positive reading sets
            // code 8.
            if (nType == 20)//电流倒置
            {
                if (_lowMeterValue > 0 || _lowShowValue > 0 || _higMeterValue > 0 || _higShowValue > 0)
                {
                    errStr = string.Format(Common.Resource.ResourceN.CaliModeNegativeGiveUpCalcu, Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType(nType)), _lowShowValue, _higShowValue, _lowMeterValue, _higMeterValue);
                    err_code = 8;
                    bError = true;
                }
            }
            // These types expect all four readings at or above zero, and any negative reading sets
            // code 9. Zero passes both rules, and types outside both lists are not checked.
            if (nType == 17
                 || nType == 18
                 || nType == 19
                 || nType == 33
                 || nType == 49
                 || nType == 50
                 || nType == 65)//数值应为正
            {
                if (_lowMeterValue < 0 || _lowShowValue < 0 || _higMeterValue < 0 || _higShowValue < 0)
                {
                    errStr = string.Format(Common.Resource.ResourceN.CaliModePositiveGiveUpCalcu, Common.Cail.CaliType.Text(Common.Cail.CaliType.GetType(nType)), _lowShowValue, _higShowValue, _lowMeterValue, _higMeterValue);
                    err_code = 9;
                    bError = true;
                }
            }
        }

        /// <summary>
        /// 判断两个值是否相同 如果相同则不计算校准并提示
        /// </summary>
        /// <returns></returns>
        private bool IsValueTooClose()
        {
            // Equality is decided by DoubleEquals. Either equal pair would make a slope divide by
            // zero, so this returns false with code 10 and ERR state; true means the points can be
            // used.
            if (Common.BramedorCalculation.CalRange.DoubleEquals(_lowMeterValue, _higMeterValue) || Common.BramedorCalculation.CalRange.DoubleEquals(_lowShowValue, _higShowValue))
            {
                errStr = string.Format(Common.Resource.ResourceN.CaliModeSimilarGiveUpCalcu, _lowShowValue, _higShowValue, _lowMeterValue, _higMeterValue);
                err_code = 10;
                SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus.ERR);
                return false;
            }
            return true;
        }

        private void SetKBStateByCalType(Common.Cail.CailEnum.KBValueStatus nState)
        {
            // Changes only the state of the matching entry. 17/49 and 18 also update the DV or DC
            // entry when the Oter flag is set, 33 shares the DV entry with 19 and 50, and any
            // other type throws. IsValueTooClose calls this outside any try block, so that throw
            // reaches CalculateKB's caller.
            switch (_caliType)
            {
                case 17:
                case 49:
                    Common.Cail.Calculate.KBValue kbValue1 = Common.Cail.Calculate.BoxKBCalc.GetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    kbValue1.nState = nState;
                    Common.Cail.Calculate.BoxKBCalc.SetChlCVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue1);
                    if (Oter.GetNoCaliDV(_configCali, _toolBox))
                    {
                        Common.Cail.Calculate.KBValue kbValue2 = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                        kbValue2.nState = nState;
                        Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue2);
                    }

                    break;

                case 18:
                    Common.Cail.Calculate.KBValue kbValue3 = Common.Cail.Calculate.BoxKBCalc.GetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    kbValue3.nState = nState;
                    Common.Cail.Calculate.BoxKBCalc.SetChlCCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue3);
                    if (Oter.GetNoCaliDC(_configCali, _toolBox))
                    {
                        Common.Cail.Calculate.KBValue kbValue4 = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                        kbValue4.nState = nState;
                        Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue4);
                    }

                    break;
                case 19:
                case 33:
                case 50:
                    Common.Cail.Calculate.KBValue kbValue5 = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    kbValue5.nState = nState;
                    Common.Cail.Calculate.BoxKBCalc.SetChlDVKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue5);

                    break;
                case 20:
                    Common.Cail.Calculate.KBValue kbValue6 = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex);
                    kbValue6.nState = nState;
                    Common.Cail.Calculate.BoxKBCalc.SetChlDCKBVal(_caliChl.Box, _caliChl.ChlID, _rangeIndex, _segIndex, kbValue6);

                    break;
                default:
                    throw new Exception(Common.Resource.Resource.NotCurrentlySupportedSetKBInfo + "： " + _caliType.ToString());
            }
        }
    }
}
