/*
 * Reads calibration samples from channels of calibration boxes through CaliFunction and turns the
 * raw voltage, current and temperature counts into values with BoxKBCalc, using the range picked
 * by BoxCalc. For detail calibration it also pairs each reading with a multimeter value. The
 * public DlgSampleMr* methods take a CaliGridDate, sample through the private helpers and write
 * the results back into that same object. Most wrap sampling in a retry loop driven by
 * CaliSystemConfig: the caller-supplied fucIsOK_show_Meter or fucIsOK_show_Meter_Temp judges each
 * attempt, consecutive passes are counted, and the loop stops once enough passes in a row are
 * seen. Readings are pushed to actSampleEvent or actSampleEventForTemp, so callers set these
 * delegates before sampling, and Thread.Sleep blocks the calling thread between attempts.
 */
using Common;
using Common.Cail;
using System;
using System.Threading;
using Common.Log;
using Common.Resource;
using static Common.Cail.Calculate.BoxCalc;
using static Common.Cail.CailEnum;
using CaliEnum = Common.NewCali.CaliEnum;

namespace DorveMex.BLL
{
    /// <summary>
    /// 采样类
    /// </summary>
    public class Sample
    {
        #region 属性
        /// <summary>
        /// 系统参数配置
        /// </summary>
        CaliSystemConfig _configCali;
        /// <summary>
        /// 校准功能
        /// </summary>
        CaliFunction _caliFunction;
        /// <summary>
        /// 每通道数据记录类
        /// </summary>
        ITipLog _logInfo;
        /// <summary>
        /// Source of the reference readings compared with the channel's own sample in DlgSampleMr
        /// and DlgSampleMr_IGBT; StopMeasurement is called on it when those methods finish.
        /// </summary>
        MultimeterImp _Multimeter;
        /// <summary>
        /// 是否是设备自动校准模式
        /// </summary>
        bool _bEquipmentAdjust;

        /// <summary>
        /// When true, DlgSampleMr collects extra readings for channel 1 whenever the set value
        /// equals the box's maximum voltage or current range, adding them to the ALDETOR lists in
        /// CaliGridDate.
        /// </summary>
        bool _repeatAccu_ALDETOR;
        public bool RepeatAccu_ALDETOR { get => _repeatAccu_ALDETOR; set => _repeatAccu_ALDETOR = value; }

        /// <summary>
        /// 采样事件
        /// </summary>
        public Action<double, double> actSampleEvent;

        /// <summary>
        /// 采样事件
        /// </summary>
        public Action<double> actSampleEventForTemp;

        /// <summary>
        /// 表显判断
        /// </summary>
        public Func<double, double, bool> fucIsOK_show_Meter;

        /// <summary>
        /// 温度表显判断
        /// </summary>
        public Func<double, double, bool> fucIsOK_show_Meter_Temp;

        /// <summary>
        /// 当前上、下限校准类型
        /// </summary>
        CailEnum.AutoCaliType _currAccuTestType = CailEnum.AutoCaliType.Max;
        /// <summary>
        /// Starts as AutoCaliType.Max; this class only stores and returns it.
        /// </summary>
        public CailEnum.AutoCaliType CurrAccuTestType { get => _currAccuTestType; set => _currAccuTestType = value; }

        /// <summary>
        /// When true, DlgSampleMr and DlgSampleMr_IGBT run nMoreSamplCount - 1 extra judged rounds
        /// after the first, so the default count of 1 adds none.
        /// </summary>
        public bool IsMoreSampling { get; set; } = false;
        public int nMoreSamplCount { get; set; } = 1;
        /// <summary>
        /// Milliseconds slept before each extra round, both for continuous sampling and for the
        /// ALDETOR repeats in DlgSampleMr.
        /// </summary>
        public int nMoreSamplInterval { get; set; } = 150;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="configCali">系统参数配置</param>
        /// <param name="caliFunction">校准功能</param>
        /// <param name="logInfo">每通道数据记录类</param>
        /// <param name="bEquipmentAdjust">是否是设备自动校准</param>
        /// <param name="multimeter"></param>
        public Sample(CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo, bool bEquipmentAdjust, MultimeterImp multimeter)
        {
            // Collaborators are stored as given and read by every sampling method;
            // _bEquipmentAdjust later picks which aux sample command is sent.
            _configCali = configCali;
            _caliFunction = caliFunction;
            _logInfo = logInfo;
            _Multimeter = multimeter;
            _bEquipmentAdjust = bEquipmentAdjust;
        }
        #endregion

        #region 自动校准采样

        /// <summary>
        /// 校准采样下发+表显
        /// </summary>
        /// <param name="caliChl">校准通道</param>
        /// <param name="byCaliType">校准类型</param>
        /// <param name="nRangeIndex">量程序号</param>
        /// <param name="fShowValue">显示值</param>
        /// <returns></returns>
        public bool torsaLixDoSampleMr(CaliChannel caliChl, byte byCaliType, int nRangeIndex, ref double fShowValue)
        {
            // Takes one sample and converts it to a single display value; returns false and leaves
            // fShowValue unchanged if the sample command fails. Non-aux boxes use the main sample
            // command and GetShowValue, which yields current or voltage depending on the
            // calibration type, while aux boxes yield voltage only.
            CailMessage cailMsg = new CailMessage();
            if (caliChl.Box.boxType != CailEnum.BoxType.Aux)
            {
                if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
                {
                    return false;
                }
                fShowValue = GetShowValue(caliChl.Box, nRangeIndex, byCaliType, cailMsg);
            }
            else
            {
                // For aux boxes, _bEquipmentAdjust selects the auto-calibration sample command
                // instead of the precision one; the conversion afterwards is identical for both.
                if (_bEquipmentAdjust)
                {
                    if (!_caliFunction.GetAuxChlSample_AutoCali(caliChl.Box, caliChl.ChlID, out cailMsg))
                    {
                        return false;
                    }

                    fShowValue = GetShowValue_Aux(caliChl.Box, nRangeIndex, byCaliType, cailMsg);    //直接通过精密还是EMU采样的命令，不影响具体数据
                }
                else
                {
                    if (!_caliFunction.GetAuxChlSample_Precision(caliChl.Box, caliChl.ChlID, out cailMsg))
                    {
                        return false;
                    }
                    fShowValue = GetShowValue_Aux(caliChl.Box, nRangeIndex, byCaliType, cailMsg);
                }               
            }

            return true;
        }


        /// <summary>
        /// Like torsaLixDoSampleMr, but returns both voltage and current from the same sample
        /// message. On failure it returns false and leaves both ref values unchanged.
        /// </summary>
        public bool torsaLixDoSampleAllMr(CaliChannel caliChl, byte byCaliType, int nRangeIndex, ref double fVoltValue, ref double fCurValue)
        {
            CailMessage cailMsg = new CailMessage();
            if (caliChl.Box.boxType != CailEnum.BoxType.Aux)
            {
                if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
                {
                    return false;
                }

                // One range value serves both conversions, so voltage and current are each scaled
                // against the range chosen for nRangeIndex and byCaliType.
                double fChlRange = Common.Cail.Calculate.BoxCalc.GetRangeVal(caliChl.Box, nRangeIndex, byCaliType);
                fVoltValue = Common.Cail.Calculate.BoxKBCalc.VoltageLongToFloat(caliChl.Box, cailMsg.VolValue, fChlRange);
                fCurValue = Common.Cail.Calculate.BoxKBCalc.CurrentLongToFloat(caliChl.Box, cailMsg.CurrValue, fChlRange);
            }
            else
            {
                if (_bEquipmentAdjust)
                {
                    if (!_caliFunction.GetAuxChlSample_AutoCali(caliChl.Box, caliChl.ChlID, out cailMsg))
                    {
                        return false;
                    }

                    fVoltValue = GetShowValue_Aux(caliChl.Box, nRangeIndex, byCaliType, cailMsg);    //直接通过精密还是EMU采样的命令，不影响具体数据
                }
                else
                {
                    if (!_caliFunction.GetAuxChlSample_Precision(caliChl.Box, caliChl.ChlID, out cailMsg))
                    {
                        return false;
                    }
                    fVoltValue = GetShowValue_Aux(caliChl.Box, nRangeIndex, byCaliType, cailMsg);
                }

                // Aux boxes report voltage only; current is set to 0 so the caller never keeps a
                // value from an earlier call.
                fCurValue = 0;
            }
            return true;
        }

        /// <summary>
        /// 获取主箱子的采样显示值
        /// </summary>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        private double GetShowValue(CailBox box, int nRangeIndex, byte byCaliType, CailMessage cailMsg)
        {
            // The range depends on box, range index and calibration type. GetMultType then decides
            // whether the current or the voltage count of the same message is converted, e.g. a
            // current-type calibration returns CurrValue scaled by this range.
            double fChlRange = Common.Cail.Calculate.BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);
            //计算采样值
            MultType multType = Common.Cail.CaliType.GetMultType(byCaliType);
            if (multType == MultType.I)
            {
                return Common.Cail.Calculate.BoxKBCalc.CurrentLongToFloat(box, cailMsg.CurrValue, fChlRange);
            }
            return Common.Cail.Calculate.BoxKBCalc.VoltageLongToFloat(box, cailMsg.VolValue, fChlRange);
        }

        /// <summary>
        /// 获取辅助箱子的采样显示值
        /// </summary>
        /// <param name="cailMsg"></param>
        /// <returns></returns>
        private double GetShowValue_Aux(CailBox box, int nRangeIndex, byte byCaliType, CailMessage cailMsg)
        {
            // byCaliType is not used here: aux boxes are always read as voltage against the box's
            // voltage range for nRangeIndex.
            double fChlRange = Common.Cail.Calculate.BoxCalc.GetBoxVoltRangeVal(box, nRangeIndex);
            return Common.Cail.Calculate.BoxKBCalc.VoltageLongToFloat(box, cailMsg.VolValue, fChlRange);
        }

        /// <summary>
        /// 获取辅助箱温度值
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="TempValue"></param>
        /// <returns></returns>
        private bool GetAuxTempValue(CaliChannel caliChl, out double TempValue)
        {
            // TempValue is zeroed first, so a failed sample gives false with a temperature of 0.
            // The precision command is always used, whatever _bEquipmentAdjust is.
            TempValue = 0;
            CailMessage cailMsg = new CailMessage();
            if (!_caliFunction.GetAuxChlSample_Precision(caliChl.Box, caliChl.ChlID, out cailMsg))
            {
                return false;
            }

            // The span is the sum of the magnitudes of the first high and low temperature limits;
            // e.g. a high of 100 and a low of -40 give a span of 140 for the conversion.
            double dTempVRange = Math.Abs(caliChl.Box.TempRangeHigh[0]) + Math.Abs(caliChl.Box.TempRangeLow[0]);
            TempValue = Common.Cail.Calculate.BoxKBCalc.TempValueLongToDouble(caliChl.Box, cailMsg.TempValue, dTempVRange);
            return true;
        }
        #endregion

        #region 温度源采样
        /// <summary>
        /// 温度校准采样下发+表显
        /// </summary>
        /// <param name="cgd">校准数据</param>
        /// <param name="errStr">错误信息</param>
        public void DlgSampleMr_TempCali(ref CaliGridDate cgd, out string errStr)
        {
            // Retries temperature sampling up to MaxRetestCount times and stops once nTestOKCount
            // consecutive readings pass fucIsOK_show_Meter_Temp against cgd.SetValue.
            // cgd.ShowValue receives the last reading taken; with MaxRetestCount 0 nothing is
            // sampled, ShowValue becomes 0 and the accuracy error is set.
            CaliChannel caliChl = cgd.caliChl;
            double fShowValue = 0;
            int nTestOKCount = 0;
            errStr = "";
            for (int i = 0; i < _configCali.MaxRetestCount; ++i)
            {
                // A failed sample is logged with the 1-based attempt number, but the loop goes on:
                // fShowValue is 0 from GetAuxTempValue, and that 0 is still shown and judged.
                if (!GetAuxTempValue(caliChl, out fShowValue))
                {
                    errStr = Resource.SamplingErr;
                    _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                }

                // BeginInvoke runs the display callback asynchronously, so the sampling loop does
                // not wait for it to finish.
                actSampleEventForTemp?.BeginInvoke(fShowValue, null, null);

                // With no judgement delegate set, every attempt counts as a failure, the pass
                // count stays 0 and the accuracy message is returned.
                if (fucIsOK_show_Meter_Temp != null && fucIsOK_show_Meter_Temp(cgd.SetValue, fShowValue)) //设定值和测试值是否OK
                {
                    ++nTestOKCount;
                    if (nTestOKCount >= _configCali.nTestOKCount)
                    {
                        break;
                    }
                }
                else
                {
                    // Passes must be consecutive; any failure restarts the count. Example with
                    // nTestOKCount 2: pass, fail, pass, pass ends the loop after the fourth
                    // attempt.
                    nTestOKCount = 0;
                }

                // While a streak is running, the wait before the next confirming read is
                // nTestOKInterval; after a failure it is RetestWaitTimeInter. The final attempt
                // does not sleep.
                if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                {
                    if (nTestOKCount != 0)
                    {
                        Thread.Sleep(_configCali.nTestOKInterval);
                    }
                    else
                    {
                        Thread.Sleep(_configCali.RetestWaitTimeInter);
                    }
                }
            }

            // Only a count of zero at the end sets the accuracy message. A run that breaks on
            // success, or ends with a shorter streak than nTestOKCount, keeps errStr as last set,
            // which can still be SamplingErr from an earlier failed attempt.
            if (nTestOKCount < 1)
            {
                errStr = Resource.JudgmentExceedsAccuracy;
            }
            cgd.ShowValue = fShowValue;
        }
        #endregion

        /// <summary>
        /// 获取采样数据，不需要取量程
        /// </summary>
        /// <param name="caliChl"></param>
        /// <returns></returns>
        private bool GetSampleValue(CaliChannel caliChl, out double currValue, out double volValue)
        {
            // Outputs are zeroed first, so a failed sample returns false with both values at 0.
            currValue = 0;
            volValue = 0;
            CailMessage cailMsg = new CailMessage();
            if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
            {
                return false;
            }

            CailBox box = caliChl.Box;
            // Current and voltage are each scaled against the box's maximum range rather than a
            // selected range index.
            double fChlRange = Common.Cail.Calculate.BoxCalc.GetBoxMaxCurrRangeVal(box);
            currValue = Common.Cail.Calculate.BoxKBCalc.CurrentLongToFloat(box, cailMsg.CurrValue, fChlRange);
            fChlRange = Common.Cail.Calculate.BoxCalc.GetBoxMaxVoltRangeVal(box);
            volValue = Common.Cail.Calculate.BoxKBCalc.VoltageLongToFloat(box, cailMsg.VolValue, fChlRange);
            return true;
        }

        /// <summary>
        /// 电流-电压线性序列-预采样-第二阶段
        /// 不需要匹配量程：因为电流电压序列总是采用最大量程
        /// </summary>
        /// <param name="cgd"></param>
        /// <param name="byCaliType"></param>
        /// <returns></returns>
        public bool DlgSampleMr_LineSequence2(ref CaliGridDate cgd, byte byCaliType)
        {
            // Samples once with no retry loop, using range index 0. Only the two line-sequence
            // voltage types sample anything; any other byCaliType returns true without touching
            // cgd.
            CaliChannel caliChl = cgd.caliChl;
            CailMessage cailMsg = new CailMessage();
            if (byCaliType == (byte)CaliEnum.CaliType.CaliType_LineSquence_Vol)
            {
                if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
                {
                    return false;
                }
                // Main-channel voltage goes in the first callback argument, with 0 in the second.
                cgd.VolSampleValue = GetShowValue(caliChl.Box, 0, byCaliType, cailMsg);
                //采样后显示采样值
                actSampleEvent?.BeginInvoke(cgd.VolSampleValue, 0, null, null);
            }
            else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_LineSquence_AuxVol)
            {
                // Aux voltage always uses the precision command, whatever _bEquipmentAdjust is,
                // and is reported in the second callback argument with 0 in the first.
                if (!_caliFunction.GetAuxChlSample_Precision(caliChl.Box, caliChl.ChlID, out cailMsg))
                {
                    return false;
                }
                cgd.AuxVolSampleValue = GetShowValue_Aux(caliChl.Box, 0, byCaliType, cailMsg);
                //采样后显示采样值
                actSampleEvent?.BeginInvoke(0, cgd.AuxVolSampleValue, null, null);
            }
            return true;
        }

        /// <summary>
        /// 通道解绑情况下：解绑的同时进行校准，仅仅校准电压
        /// </summary>
        /// <param name="cgd"></param>
        /// <param name="caliChl"></param>
        public bool DlgSampleMr_LineSequence2_UncheckChls(ref CaliGridDate cgd, CaliChannel caliChl)
        {
            // Samples the given channel once, stores its voltage in cgd.DicChlId2Value under the
            // channel ID and logs it. An earlier value for the same ID is replaced. If sampling
            // fails, false is returned and cgd is left unchanged.
            CailMessage cailMsg = new CailMessage();
            if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
            {
                return false;
            }
            // Range index 0 with the line-sequence voltage type makes GetShowValue treat this as a
            // voltage reading.
            double fVolSampleValue = GetShowValue(caliChl.Box, 0, (byte)CaliEnum.CaliType.CaliType_LineSquence_Vol, cailMsg);
            cgd.DicChlId2Value[caliChl.ChlID] = fVolSampleValue;

            // Log text combines the channel ID, the calibration type text and the value formatted
            // with its unit.
            string sValuePkt = string.Format(Resource.chlID + " :{0}" + Resource.CaliType + "：{1} ---- {2}", caliChl.ChlID.ToString(),
                    CaliType.Text(CaliType.GetType((byte)CaliEnum.CaliType.CaliType_LineSquence_Vol)),
                    CaliType.byCaliTypeDisplayValue_Unit((byte)CaliEnum.CaliType.CaliType_LineSquence_Vol, fVolSampleValue));
            _logInfo.SendTip(Leaver.Coder, sValuePkt);

            return true;
        }
        

        /// <summary>
        /// 电流-电压线性序列-预采样-第二阶段-恒流
        /// 不需要匹配量程：因为电流电压序列总是采用最大量程
        /// </summary>
        /// <param name="cgd"></param>
        /// <param name="caliChnl"></param>
        /// <param name="nRangeIndex"></param>
        public bool DlgSampleMr_LineSequence2CC(ref CaliGridDate cgd, CaliChannel caliChnl, int nRangeIndex)
        {
            // Two channels are sampled: cgd.caliChl for current and voltage, then the separate
            // caliChnl for aux voltage. A null caliChnl gives an aux value of 0 without sampling.
            CaliChannel caliChl = cgd.caliChl;
            CailMessage cailMsg = new CailMessage();
            if (!_caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMsg))
            {
                return false;
            }
            // Current and voltage both come from the one message: current uses nRangeIndex with
            // the range-current type, voltage uses index 0 with the line-sequence voltage type.
            cgd.CurrSampleValue = GetShowValue(caliChl.Box, nRangeIndex, (byte)CaliEnum.CaliType.CaliType_Range_Curr, cailMsg);   
            // Current is also stored per channel ID in DicChlIdCurrValue, replacing any earlier
            // value for that ID.
            cgd.DicChlIdCurrValue[caliChl.ChlID] = cgd.CurrSampleValue;
            cgd.VolSampleValue = GetShowValue(caliChl.Box, 0, (byte)CaliEnum.CaliType.CaliType_LineSquence_Vol, cailMsg);      

            //与绑定通道进行采样
            cailMsg = new CailMessage();
            if (caliChnl == null)
            {
                cgd.AuxVolSampleValue = 0;
            }
            else
            {
                // If the aux sample fails, false is returned after cgd's current and voltage
                // fields have already been written, and actSampleEvent is not raised.
                if (!_caliFunction.GetAuxChlSample_Precision(caliChnl.Box, caliChnl.ChlID, out cailMsg))
                {
                    return false;
                }
                cgd.AuxVolSampleValue = GetShowValue_Aux(caliChnl.Box, 0, (byte)CaliEnum.CaliType.CaliType_LineSquence_AuxVol, cailMsg);
            }
            

            //采样后显示采样值
            actSampleEvent?.BeginInvoke(cgd.VolSampleValue, cgd.AuxVolSampleValue, null, null);

            return true;
        }

        /// <summary>
        /// 电流电压校准之： 线性矫正序列
        /// </summary>
        /// <param name="cgd"></param>
        /// <returns>最后一次采样是否成功</returns>
        public bool DlgSampleMr_LineSequence(ref CaliGridDate cgd)
        {
            // Judged retry loop over current and voltage read at maximum ranges;
            // fucIsOK_show_Meter receives current first, then voltage. Wait times and the streak
            // rule match the temperature loop.
            CaliChannel caliChl = cgd.caliChl;

            double fCurrShowValue = 0;
            double fVolShowValue = 0;
            int nTestOKCount = 0;
            bool bSampleOK = false;

            for (int i = 0; i < _configCali.MaxRetestCount; ++i)
            {

                // Each attempt overwrites both values; on failure they are 0 and are still shown,
                // but the attempt counts as a failure and resets the streak.
                bSampleOK = GetSampleValue(caliChl, out fCurrShowValue, out fVolShowValue);
                if (!bSampleOK)
                {
                    _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                }

                //ui显示表显
                actSampleEvent?.BeginInvoke(fCurrShowValue, fVolShowValue, null, null);

                if (bSampleOK && fucIsOK_show_Meter != null && fucIsOK_show_Meter(fCurrShowValue, fVolShowValue)) //设定值和测试值是否OK
                {
                    ++nTestOKCount;
                    if (nTestOKCount >= _configCali.nTestOKCount)
                    {
                        break;
                    }
                }
                else
                {
                    nTestOKCount = 0;
                }


                if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                {
                    if (nTestOKCount != 0)
                    {
                        Thread.Sleep(_configCali.nTestOKInterval);
                    }
                    else
                    {
                        Thread.Sleep(_configCali.RetestWaitTimeInter);
                    }
                }
            }

            // cgd gets the values from the last attempt made. The return value reflects only that
            // attempt's sampling, not whether the required pass count was reached.
            cgd.CurrSampleValue = fCurrShowValue;
            cgd.VolSampleValue = fVolShowValue;
            return bSampleOK;
        }

        /// <summary>
        /// Detail校准
        /// </summary>
        /// <param name="cgd"></param>
        /// <param name="nToolRangeIndex"></param>
        public void DlgSampleMr(ref CaliGridDate cgd, int nToolRangeIndex)
        {
            // Detail calibration pairs each channel reading with a multimeter reading and judges
            // them with fucIsOK_show_Meter(show, meter). It then optionally takes extra
            // continuous-sampling rounds and ALDETOR repeats, appending the last pair of each
            // round.
            CaliChannel caliChl = cgd.caliChl;
            CailBox caliToolBox = cgd.toolBox;
            CailBox MultiBox = cgd.multiBox;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;
            double fShowValue = 0;
            double dSetValue = cgd.SetValue;    //设定值
            double fPLCValue = 0;
            // Both lists are created anew on every call, so they hold only this call's rounds.
            cgd.listshowValue = new System.Collections.Generic.List<double>();
            cgd.listMeterValue = new System.Collections.Generic.List<double>();
            //判断是否通过
            int nTestOKCount = 0;
            for (int i = 0; i < _configCali.MaxRetestCount; ++i)
            {

                // The result of the channel sample decides whether the attempt can pass; the meter
                // is still read even after a failed sample.
                bool bSampleOK = torsaLixDoSampleMr(caliChl, byCaliType, nRangeIndex, ref fShowValue);
                if (!bSampleOK)
                {
                    _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                }

                // With a tool, the multimeter reading goes through the tool box, the multimeter
                // box and the tool range index. In NoToolAutoCaliMode it is read against the
                // channel's own box and range index.
                if (!_configCali.NoToolAutoCaliMode)
                {
                    fPLCValue = _Multimeter.GetMultValues(caliToolBox, MultiBox, nToolRangeIndex, byCaliType, caliChl.ChlID);
                }
                else
                {
                    fPLCValue = _Multimeter.GetMultValues(caliChl.Box, nRangeIndex, byCaliType);
                }

                //减法器1或者减法器2为负电流,将万用表获取的电流值变成相反数
                if (_configCali.IsGetChl1OppositeMutiValue && caliToolBox.toolTempChlID == 1 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                {
                    // The two flags are tied to toolTempChlID 1 and 2, so at most one inversion
                    // applies to a current reading; voltage readings are never inverted.
                    fPLCValue = -fPLCValue;
                }
                if (_configCali.IsGetChl2OppositeMutiValue && caliToolBox.toolTempChlID == 2 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                {
                    fPLCValue = -fPLCValue;
                }

                //ui显示表显
                actSampleEvent?.BeginInvoke(fShowValue, fPLCValue, null, null);

                // A failed channel sample fails the attempt even if the meter value on its own
                // would pass.
                if (bSampleOK && fucIsOK_show_Meter != null && fucIsOK_show_Meter(fShowValue, fPLCValue)) //设定值和测试值是否OK
                {
                    ++nTestOKCount;
                    if (nTestOKCount >= _configCali.nTestOKCount)
                    {
                        break;
                    }
                }
                else
                {
                    nTestOKCount = 0;
                }


                if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                {
                    if (nTestOKCount != 0)
                    {
                        Thread.Sleep(_configCali.nTestOKInterval);
                    }
                    else
                    {
                        Thread.Sleep(_configCali.RetestWaitTimeInter);
                    }
                }

            }

            
            // The final pair of the first round is recorded before any extra rounds begin.
            cgd.listshowValue.Add(fShowValue);
            cgd.listMeterValue.Add(fPLCValue);

            //连续采样
            if (IsMoreSampling)
            {
                _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), 1));
                // Example: nMoreSamplCount 3 gives two extra rounds, log numbers 1, 2 and 3, and
                // three entries in each list; a count of 1 or less adds no rounds.
                int mscnt = nMoreSamplCount - 1;
                for (int j = 0; j < mscnt; j++)
                {
                    Thread.Sleep(nMoreSamplInterval);
                    // Each extra round restarts the pass count and repeats the same attempt,
                    // inversion and sleep rules as the first round; its last pair is appended to
                    // the lists.
                    nTestOKCount = 0;
                    for (int i = 0; i < _configCali.MaxRetestCount; ++i)
                    {

                        if (!torsaLixDoSampleMr(caliChl, byCaliType, nRangeIndex, ref fShowValue))
                        {
                            _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                        }
                        
                        if (!_configCali.NoToolAutoCaliMode)
                        {
                            fPLCValue = _Multimeter.GetMultValues(caliToolBox, MultiBox, nToolRangeIndex, byCaliType, caliChl.ChlID);
                        }
                        else
                        {
                            fPLCValue = _Multimeter.GetMultValues(caliChl.Box, nRangeIndex, byCaliType);
                        }

                        if (_configCali.IsGetChl1OppositeMutiValue && caliToolBox.toolTempChlID == 1 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                        {
                            fPLCValue = -fPLCValue;
                        }
                        if (_configCali.IsGetChl2OppositeMutiValue && caliToolBox.toolTempChlID == 2 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                        {
                            fPLCValue = -fPLCValue;
                        }

                        actSampleEvent?.BeginInvoke(fShowValue, fPLCValue, null, null);

                        if (fucIsOK_show_Meter != null && fucIsOK_show_Meter(fShowValue, fPLCValue)) //设定值和测试值是否OK
                        {
                            ++nTestOKCount;
                            if (nTestOKCount >= _configCali.nTestOKCount)
                            {
                                break;
                            }
                        }
                        else
                        {
                            nTestOKCount = 0;
                        }


                        if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                        {
                            if (nTestOKCount != 0)
                            {
                                Thread.Sleep(_configCali.nTestOKInterval);
                            }
                            else
                            {
                                Thread.Sleep(_configCali.RetestWaitTimeInter);
                            }
                        }

                    }
                    _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), j + 2));

                    cgd.listshowValue.Add(fShowValue);
                    cgd.listMeterValue.Add(fPLCValue);
                }
            }

            //ALDETOR，最大量程点连续采样9次取平均值
            if (_repeatAccu_ALDETOR && caliChl.ChlID == 1)
            {
                // Applies only to channel 1 with RepeatAccu_ALDETOR set. The set value must equal
                // the maximum voltage or current range exactly, as a double comparison, and other
                // calibration types never qualify.
                bool bMaxRange = false;
                if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Volt)
                {
                    double range = GetBoxMaxVoltRangeVal(caliChl.Box);
                    if(dSetValue== range)
                    {
                        bMaxRange = true;
                    }
                }
                else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Curr)
                {
                    double range = GetBoxMaxCurrRangeVal(caliChl.Box);
                    if (dSetValue == range)
                    {
                        bMaxRange = true;
                    }
                }

                if (bMaxRange)
                {
                    // The reading already taken is added first and nine more rounds follow, so
                    // each qualifying call adds ten pairs to either the CV or the CC lists. These
                    // lists are not reset here, so they grow across calls.
                    if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Volt)
                    {
                        cgd.listshowValue_ALDETOR_CV.Add(fShowValue);
                        cgd.listMeterValue_ALDETOR_CV.Add(fPLCValue);
                    }
                    else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Curr)
                    {
                        cgd.listshowValue_ALDETOR_CC.Add(fShowValue);
                        cgd.listMeterValue_ALDETOR_CC.Add(fPLCValue);
                    }

                    _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), 1));
                    // Nine rounds, each judged like a continuous-sampling round and preceded by a
                    // nMoreSamplInterval sleep.
                    int mscnt = 9;
                    for (int j = 0; j < mscnt; j++)
                    {
                        Thread.Sleep(nMoreSamplInterval);
                        nTestOKCount = 0;
                        for (int i = 0; i < _configCali.MaxRetestCount; ++i)
                        {

                            if (!torsaLixDoSampleMr(caliChl, byCaliType, nRangeIndex, ref fShowValue))
                            {
                                _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                            }

                            if (!_configCali.NoToolAutoCaliMode)
                            {
                                fPLCValue = _Multimeter.GetMultValues(caliToolBox, MultiBox, nToolRangeIndex, byCaliType, caliChl.ChlID);
                            }
                            else
                            {
                                fPLCValue = _Multimeter.GetMultValues(caliChl.Box, nRangeIndex, byCaliType);
                            }

                            if (_configCali.IsGetChl1OppositeMutiValue && caliToolBox.toolTempChlID == 1 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                            {
                                fPLCValue = -fPLCValue;
                            }
                            if (_configCali.IsGetChl2OppositeMutiValue && caliToolBox.toolTempChlID == 2 && CaliType.GetMultType(byCaliType) == CailEnum.MultType.I)
                            {
                                fPLCValue = -fPLCValue;
                            }

                            actSampleEvent?.BeginInvoke(fShowValue, fPLCValue, null, null);

                            if (fucIsOK_show_Meter != null && fucIsOK_show_Meter(fShowValue, fPLCValue)) //设定值和测试值是否OK
                            {
                                ++nTestOKCount;
                                if (nTestOKCount >= _configCali.nTestOKCount)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                nTestOKCount = 0;
                            }


                            if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                            {
                                if (nTestOKCount != 0)
                                {
                                    Thread.Sleep(_configCali.nTestOKInterval);
                                }
                                else
                                {
                                    Thread.Sleep(_configCali.RetestWaitTimeInter);
                                }
                            }
                        }
                        _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), j + 2));

                        if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Volt)
                        {
                            cgd.listshowValue_ALDETOR_CV.Add(fShowValue);
                            cgd.listMeterValue_ALDETOR_CV.Add(fPLCValue);
                        }
                        else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Curr)
                        {
                            cgd.listshowValue_ALDETOR_CC.Add(fShowValue);
                            cgd.listMeterValue_ALDETOR_CC.Add(fPLCValue);
                        }
                    }
                }
            }

            // cgd keeps the last pair taken in whichever phase ran last: the first round, the
            // continuous rounds or the ALDETOR rounds.
            cgd.ShowValue = fShowValue;
            cgd.MeterValue = fPLCValue;

            // Ends the multimeter measurement once all rounds are done.
            _Multimeter?.StopMeasurement();
        }

        public void DlgSampleMr_IGBT(ref CaliGridDate cgd, int nToolRangeIndex)
        {
            // Variant of DlgSampleMr that always reads the multimeter through the tool box. It has
            // no tool-less mode and no ALDETOR repeats, and it uses fixed sign rules instead of
            // the inversion flags.
            CaliChannel caliChl = cgd.caliChl;
            CailBox caliToolBox = cgd.toolBox;
            CailBox MultiBox = cgd.multiBox;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;
            double dSetValue = cgd.SetValue;    //设定值
            cgd.listshowValue = new System.Collections.Generic.List<double>();
            cgd.listMeterValue = new System.Collections.Generic.List<double>();
            double fShowValue = 0;
            double fPLCValue = 0;
            int nTestOKCount = 0;
            for (int i = 0; i < _configCali.MaxRetestCount; ++i)
            {

                bool bSampleOK = torsaLixDoSampleMr(caliChl, byCaliType, nRangeIndex, ref fShowValue);
                if (!bSampleOK)
                {
                    _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                }

                fPLCValue = _Multimeter.GetMultValues(caliToolBox, MultiBox, nToolRangeIndex, byCaliType, caliChl.ChlID);

                //IGBT专用
                if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Curr)
                {
                    // Range-current readings are forced non-negative and line-sequence current
                    // readings non-positive; e.g. -1.5 becomes 1.5 in the first case and 2.0
                    // becomes -2.0 in the second. Other types are left as read.
                    if (fPLCValue < 0)
                    {
                        fPLCValue = Math.Abs(fPLCValue);
                    }
                }
                else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_LineSquence_Curr)
                {
                    if (fPLCValue > 0)
                    {
                        fPLCValue = -fPLCValue;
                    }
                }

                //ui显示表显
                actSampleEvent?.BeginInvoke(fShowValue, fPLCValue, null, null);

                // Judging, streak counting and waits follow the same rules as DlgSampleMr.
                if (bSampleOK && fucIsOK_show_Meter != null && fucIsOK_show_Meter(fShowValue, fPLCValue)) //设定值和测试值是否OK
                {
                    ++nTestOKCount;
                    if (nTestOKCount >= _configCali.nTestOKCount)
                    {
                        break;
                    }
                }
                else
                {
                    nTestOKCount = 0;
                }
                

                if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                {
                    if (nTestOKCount != 0)
                    {
                        Thread.Sleep(_configCali.nTestOKInterval);
                    }
                    else
                    {
                        Thread.Sleep(_configCali.RetestWaitTimeInter);
                    }
                }

            }

            
            // As in DlgSampleMr, the first round's last pair is recorded, then nMoreSamplCount - 1
            // extra rounds follow when IsMoreSampling is set.
            cgd.listshowValue.Add(fShowValue);
            cgd.listMeterValue.Add(fPLCValue);

            //连续采样
            if (IsMoreSampling)
            {
                _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), 1));
                int mscnt = nMoreSamplCount - 1;
                for (int j = 0; j < mscnt; j++)
                {
                    Thread.Sleep(nMoreSamplInterval);
                    nTestOKCount = 0;
                    for (int i = 0; i < _configCali.MaxRetestCount; ++i)
                    {

                        if (!torsaLixDoSampleMr(caliChl, byCaliType, nRangeIndex, ref fShowValue))
                        {
                            _logInfo.SendTip(Leaver.ErrorDemo, string.Format(Resource2.ChannelNumberOfSamplingChannelSamplingFailed, caliChl.ToString(), i + 1));
                        }

                        // Extra rounds apply the same fixed sign rules as the first round.
                        fPLCValue = _Multimeter.GetMultValues(caliToolBox, MultiBox, nToolRangeIndex, byCaliType, caliChl.ChlID);

                        //IGBT专用
                        if (byCaliType == (byte)CaliEnum.CaliType.CaliType_Range_Curr)
                        {
                            if (fPLCValue < 0)
                            {
                                fPLCValue = Math.Abs(fPLCValue);
                            }
                        }
                        else if (byCaliType == (byte)CaliEnum.CaliType.CaliType_LineSquence_Curr)
                        {
                            if (fPLCValue > 0)
                            {
                                fPLCValue = -fPLCValue;
                            }
                        }

                        actSampleEvent?.BeginInvoke(fShowValue, fPLCValue, null, null);

                        if (fucIsOK_show_Meter != null && fucIsOK_show_Meter(fShowValue, fPLCValue)) //设定值和测试值是否OK
                        {
                            ++nTestOKCount;
                            if (nTestOKCount >= _configCali.nTestOKCount)
                            {
                                break;
                            }
                        }
                        else
                        {
                            nTestOKCount = 0;
                        }


                        if (i < _configCali.MaxRetestCount - 1)    //最后一次不需要等待
                        {
                            if (nTestOKCount != 0)
                            {
                                Thread.Sleep(_configCali.nTestOKInterval);
                            }
                            else
                            {
                                Thread.Sleep(_configCali.RetestWaitTimeInter);
                            }
                        }

                    }
                    _logInfo.SendTip(Leaver.Emulator, string.Format(Resource2.ChannelNumberOfRepetitions, caliChl.ToString(), j + 2));

                    cgd.listshowValue.Add(fShowValue);
                    cgd.listMeterValue.Add(fPLCValue);
                }
            }

            // cgd receives the last pair taken, from the first round or from the final extra
            // round.
            cgd.ShowValue = fShowValue;
            cgd.MeterValue = fPLCValue;

            // Ends the multimeter measurement after all rounds.
            _Multimeter?.StopMeasurement();
        }

    }
}
