/*
 * Checks whether one calibration point's readings are within the accuracy window for the channel,
 * range and calibration type most recently set by UpdateInitSeg. CalculatePrec clears the previous
 * result and reads the range full-scale value. It runs a sign check through
 * JudgePrecPlusMinusHaveErr and, only if that passes, hands the comparison to CalculatePrecValue.
 * The outcome is left in strError and Err_code, where 0 means the point passed. When tool-error
 * handling is enabled, an out-of-window point is also flagged by its key in the caller's
 * dictionary.
 */
using System;
using System.Collections.Generic;
using static DorveMex.Methods.CaliMethodsEx;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;

namespace DorveMex.BLL
{
    /// <summary>
    /// 计算精度
    /// </summary>
    public class DoCalculatePrec
    {
        /// <summary>
        /// Supplies the device-mode flag, the tool-error switch and the per-type precision
        /// coefficients used by every judgement.
        /// </summary>
        private CaliSystemConfig _configCali;
        private int _rangeIndex;

        private string _strError;
        public string strError { get { return _strError; } set { _strError = value; } }

        /// <summary>
        /// Set only by this class's methods to 0 (passed), 12 (outside accuracy), 17 (setpoint too
        /// far from meter), 18 (positive reading on a DC type) or 19 (negative reading on a charge
        /// or voltage type).
        /// </summary>
        private short _Err_code;
        public short Err_code { get { return _Err_code; } set { _Err_code = value; } }

        public DoCalculatePrec(CaliSystemConfig configCali)
        {
            _configCali = configCali;
        }

        private CaliChannel _caliChl;
        private byte _byCaliType;
        /// <summary>
        /// 调用Caculate等函数之前需先更新 caliChl和段号。
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="caliType"></param>
        /// <param name="rangeIndex"></param>
        public void UpdateInitSeg(CaliChannel caliChl, byte caliType, int rangeIndex)
        {
            // These three fields are read by every other method, so this must run first; with
            // _caliChl still null, AutobyCaliTypeToString and CalculatePrec dereference it and
            // throw NullReferenceException.
            _caliChl = caliChl;
            _byCaliType = caliType;
            _rangeIndex = rangeIndex;
        }

        /// <summary>
        /// 自动校准时，为误差显示做准备
        /// </summary>
        /// <returns></returns>
        public string AutobyCaliTypeToString()
        {

            string strRangeValue = BoxCalc.GetRangeValstr(_caliChl.Box, _rangeIndex, _byCaliType);
            string strCaliType = CaliType.Text(CaliType.GetType(_byCaliType));

            // Builds the key in the form device_channel_range_type.
            return $"{_caliChl.DevID}_{_caliChl.ChlID}_{strRangeValue}_{strCaliType}";
        }
        /// <summary>
        /// 计算精度
        /// </summary>
        /// <param name="setValue">通道设置/发送数据：所设的值，单位直接为 A</param>
        /// <param name="meterValue">备表Smbus值经处理：获取的备表值，单位直接为 A</param>
        /// <param name="showValue">通道实时反馈值：获取的通道值直接保存了，单位直接为 A</param>
        public void CalculatePrec(double setValue, double meterValue, double showValue
            , ref Dictionary<string, bool> _dicOneCaliErr, bool isToolErr = false)
        {
            double rangeValue = BoxCalc.GetRangeVal(_caliChl.Box, _rangeIndex, _byCaliType);
            // Cleared on every call so an error from the previous point never carries over to this
            // one.
            _strError = "";
            _Err_code = 0;

            // For DV_SEQ and type code 65 the setpoint is made positive, so it lines up with the
            // absolute meter value used later; for example -5 becomes 5.
            if (_byCaliType == CaliType.TYPE_DV_SEQ || _byCaliType == 65)
                setValue = Math.Abs(setValue); // 取绝对值处理

            // The sign check is skipped entirely when IsCESixDev is set. When the check fails, it
            // has already written error 18 or 19, the precision comparison is skipped, and only
            // the optional tool-error flagging below runs.
            if (!_configCali.IsCESixDev && !JudgePrecPlusMinusHaveErr(meterValue, showValue))
            {
                //out：反馈值或备表值 额外和设值正负相反 或 丢弃本次计算

                if (_configCali.ToolErrPassAdjust & isToolErr) //去除外围干扰后的精度判断
                {
                    double rangeJudgeValue = _configCali.OneCaliPrecisRange * rangeValue;
                    double absMeterValue = (Math.Abs(meterValue) - setValue) * 1000;
                    double absShowValue = (Math.Abs(showValue) - Math.Abs(meterValue)) * 1000;

                    // This is the same tool-error test as in CalculatePrecValue, repeated here
                    // because that method is never reached on this path.
                    if (Math.Abs(absMeterValue) > rangeJudgeValue || Math.Abs(absShowValue) > rangeJudgeValue)
                    {
                        string cStr = BoxCalc.AutoCaliTypeToString(_caliChl, _rangeIndex, _byCaliType);
                        // Adding or overwriting keeps a repeated key from throwing on Add and
                        // leaves the flag set to true.
                        if (!_dicOneCaliErr.ContainsKey(cStr))
                        {
                            _dicOneCaliErr.Add(cStr, true);
                        }
                        else
                        {
                            _dicOneCaliErr[cStr] = true;
                        }
                        LogNC.LogErr($"{cStr}精度超出范围，判定工装异常，跳过该类型调整与②校");
                    }
                }

                return;
            }

            // Passes the caller's isToolErr explicitly, so the private method's default of true
            // never takes effect from this call.
            CalculatePrecValue(rangeValue, setValue, meterValue, showValue, ref _dicOneCaliErr, isToolErr);
        }

        /// <summary>
        /// 计算精度
        /// </summary>
        private void CalculatePrecValue(double rangeValue, double setValue, double meterValue, double showValue
            , ref Dictionary<string, bool> _dicOneCaliErr, bool isToolErr = true)
        {

            byte byCaliTypeTemp = _byCaliType;

            // Both operands of & are bools, so both are evaluated and the result equals &&. For
            // example, with OneCaliPrecisRange 0.5 and rangeValue 10 the limit is 5; a meter of
            // 10.008 against a set of 10 gives 8, so the point is flagged. Flagging does not
            // return, and the normal judgement below still runs.
            if (_configCali.ToolErrPassAdjust & isToolErr) //去除外围干扰后的精度判断
            {
                double rangeJudgeValue = _configCali.OneCaliPrecisRange * rangeValue;
                double absMeterValue = (Math.Abs(meterValue) - setValue) * 1000;
                double absShowValue = (Math.Abs(showValue) - Math.Abs(meterValue)) * 1000;

                if (Math.Abs(absMeterValue) > rangeJudgeValue || Math.Abs(absShowValue) > rangeJudgeValue)
                {
                    string cStr = BoxCalc.AutoCaliTypeToString(_caliChl, _rangeIndex, _byCaliType);
                    if (!_dicOneCaliErr.ContainsKey(cStr))
                    {
                        _dicOneCaliErr.Add(cStr, true);
                    }
                    else
                    {
                        _dicOneCaliErr[cStr] = true;
                    }
                    LogNC.LogErr($"{cStr}精度超出范围，判定工装异常，跳过该类型调整与②校");
                }
            }

            // DV and DV_MULTI take this branch only when the box lacks DV support. DV_SEQ and type
            // codes 35 and 36 always take it.
            if (((byCaliTypeTemp == CaliType.TYPE_DV || byCaliTypeTemp == CaliType.TYPE_DV_MULTI)
                //设置： 保护电压过 仅做数据分析  
                && !BoxCalc.DVSupport(_caliChl.Box))
                || byCaliTypeTemp == CaliType.TYPE_DV_SEQ || byCaliTypeTemp == 35 || byCaliTypeTemp == 36)
            {
                //设值：DV外校电压精度判断 规则统计表中DV外校电压时，设值与备表值接近 且 精度判断与误差无关         
                if ((Math.Abs(setValue - meterValue) < (setValue/2)) || (Math.Abs(setValue - meterValue) < (setValue/2)))
                {
                    // The limit is the range share plus a reading share, compared with |show −
                    // meter| × 1000. For example, 0.2 × 5 plus 4 × 0.5 gives 3.0, and show 4.002
                    // against meter 4.000 gives 2, which passes.
                    double DVrangeJudgeValue = CaliCallMethod.GetCaliTypePrecisRange(_configCali, _byCaliType) * rangeValue //当前量程乘以精度判断系数
                      + Math.Abs(showValue) * CaliCallMethod.GetCaliTypePrecisSegRange(_configCali, _byCaliType); //得到当前精度判断值

                    if (Math.Abs((showValue - meterValue) * 1000) <= DVrangeJudgeValue)
                    {
                        //精度判断无错误
                        return;
                    }
                    _strError = Resource.JudgmentExceedsAccuracy;
                    _Err_code = 12;
                    return;
                }
                else
                {
                    _strError = Resource.MultSampSetValueExceedJudgment;
                    _Err_code = 17;
                    return;
                }
            }

            // Two limits are used: the first scales with the setpoint and bounds d1, the second
            // scales with the feedback value and bounds d2.
            double rangeJudgeValueTemp = CaliCallMethod.GetCaliTypePrecisRange(_configCali, _byCaliType) * rangeValue
                    + Math.Abs(setValue) * CaliCallMethod.GetCaliTypePrecisSegRange(_configCali, _byCaliType);

            double rangeJudgeValueTemp2 = CaliCallMethod.GetCaliTypePrecisRange(_configCali, _byCaliType) * rangeValue
                + Math.Abs(showValue) * CaliCallMethod.GetCaliTypePrecisSegRange(_configCali, _byCaliType);

            

            // d1 is the gap from setpoint to the meter magnitude and d2 the gap from meter to
            // feedback magnitude, both scaled by 1000. The parameter docs give values in A, so
            // these come out in thousandths of an amp.
            double d1 = (Math.Abs(meterValue) - setValue) * 1000;
            double d2 = (Math.Abs(showValue) - Math.Abs(meterValue)) * 1000;

            //设值-smbus，返回值-smbus
            if (Math.Abs(d1) <= rangeJudgeValueTemp && Math.Abs(d2) <= rangeJudgeValueTemp2)
            {
                //精度判断无错误
                return;
            }
            // Reached when either gap exceeds its own limit.
            _strError = Resource.JudgmentExceedsAccuracy;
            _Err_code = 12;
            return;
        }

        /// <summary>
        /// Smbus值异常：SMbus值异常时，反馈值与备表值正负相反
        /// </summary>
        /// <param name="meterValue"></param>
        /// <param name="showValue"></param>
        /// <returns></returns>
        private bool JudgePrecPlusMinusHaveErr(double meterValue, double showValue)
        {
            byte byCaliTypeTemp = _byCaliType;

            // Returns true when the signs are acceptable. A DC type must read non-positive, so a
            // positive meter or feedback value sets error 18 and returns false.
            if (byCaliTypeTemp == CaliType.TYPE_DC)
            {
                if (meterValue > 0 || showValue > 0)
                {
                    _strError = string.Format(ResourceN.AccuracyPositiveGiveUpCalculat, CaliType.Text(CaliType.GetType(byCaliTypeTemp)), showValue, meterValue);
                    _Err_code = 18;
                    return false;
                }
            }
            else if (byCaliTypeTemp == CaliType.TYPE_CV || byCaliTypeTemp == CaliType.TYPE_CV_MULTI ||
                byCaliTypeTemp == CaliType.TYPE_CC || byCaliTypeTemp == CaliType.TYPE_DV ||
                byCaliTypeTemp == CaliType.TYPE_DV_MULTI || byCaliTypeTemp == CaliType.TYPE_DV_SEQ)
            {
                // Charge and voltage types must read non-negative, so any negative value sets
                // error 19.
                if (meterValue < 0 || showValue < 0)
                {
                    _strError = string.Format(ResourceN.AccuracyNegativeGiveUpCalculat, CaliType.Text(CaliType.GetType(byCaliTypeTemp)), showValue, meterValue);
                    _Err_code = 19;
                    return false;
                }
            }

            // Any type not listed above, such as type codes 65, 35 and 36, is not sign-checked.
            return true;
        }
    }
}
