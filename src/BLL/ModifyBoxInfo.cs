/*
 * Applies a requested box configuration to a calibration box, sending only the items that differ
 * from the box's current state through the shared CaliFunction and reporting each outcome to the
 * logInfo sink. StartModify asks NeedModify for the list of changed items. It then handles each
 * item in a fixed order and combines every command result into one return value, so a single
 * failure makes the call return false without stopping later items. SetBoxInitEEPROM and
 * SetStartZeroPointCali start a device operation and then poll GetBoxCheckOperaResult in 5-second
 * rounds until it reports completion. The remaining methods forward single commands, some of them
 * with logging.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.BramedorCalculation;
using Common.Resource;
using System;
using System.Collections.Generic;

namespace DorveMex.BLL
{
    /// <summary>
    /// 修改盒子信息
    /// </summary>
    public class ModifyBoxInfo
    {
        /// <summary>
        /// 校准功能类
        /// </summary>
        private CaliFunction _caliFunction;

        /// <summary>
        /// 信息错误显示
        /// </summary>
        public ITipLog logInfo
        {
            get { return _logInfo; }
            set { _logInfo = value; }
        }

        /// <summary>
        /// Starts as a DefaultCaliInfo so every SendTip call in this class has a sink before a
        /// caller assigns logInfo; assigning null through the property would make those calls throw
        /// a NullReferenceException.
        /// </summary>
        private ITipLog _logInfo = new DefaultCaliInfo();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="caliFunction">校准功能</param>
        public ModifyBoxInfo(CaliFunction caliFunction)
        {
            // Every device command in this class goes through this instance, so it must be
            // non-null before any other method is called.
            _caliFunction = caliFunction;
        }

        /// <summary>
        /// 开始修改盒子配置
        /// </summary>
        public bool StartModify(boxModifyconfig boxConfig, CailBox box)
        {
            // allOk starts true and is combined with each result using the non-short-circuit &.
            // One failed command makes the method return false, but the commands after it are
            // still sent.
            bool allOk = true;
            // Only items that are both requested and different from the box's current values are
            // sent. An empty list means no command is sent and the method returns true.
            List<eboxConfig> needList = NeedModify(boxConfig, box);

            if (needList.Contains(eboxConfig.BoxID))
            {
                bool ok = _caliFunction.SetBoxCartonNo(box, boxConfig.nBoxiD);
                allOk = ok & allOk;
                if (ok)
                    logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.ModifyTheBoxNumberSuccessfully);
                else
                    logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.FailedToModifyTheBoxNumber);
            }

            if (needList.Contains(eboxConfig.VoltRange))
            {
                // Only key 0 of dicVoltRange is sent as the voltage limit; the three trailing
                // arguments are fixed zeros.
                if (boxConfig.dicVoltRange.ContainsKey(0))
                {
                    bool ok = _caliFunction.SetVolMaxMinLimit(box, boxConfig.dicVoltRange[0], 0, 0, 0);
                    allOk = ok & allOk;
                    if (ok)
                        logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.TheVoltageRangeIsModifiedSuccessfully);
                    else
                        logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.VoltageRangeModificationFailed);
                }
                else
                {
                    logInfo.SendTip(Leaver.Error, Resource.VoltageRangeDoesNotExist);
                }
            }

            if (needList.Contains(eboxConfig.CurrEffectiveRangeNumber))
            {
                // The second argument is the constant 1. The count is narrowed to a byte in an
                // unchecked cast, so a value above 255 wraps (257 becomes 1).
                bool ok = _caliFunction.SetBoxValidRangeNum(box, 1, (byte)boxConfig.currEffectiveRangeNumber);
                allOk = ok & allOk;
                if (ok)
                    logInfo.SendTip(Leaver.Info, string.Format(Resource2.CurrentEffectiveRangeModifiedSuccessfully, box.ToString(), boxConfig.currEffectiveRangeNumber));
                else
                    logInfo.SendTip(Leaver.Error, string.Format(Resource2.FailedToModifyCurrentEffectiveRange, box.ToString(), boxConfig.currEffectiveRangeNumber));
            }

            if (needList.Contains(eboxConfig.CurrRange))
            {
                // Every entry of dicCurrRange is written, not only the changed ones. The key is
                // the zero-based range index, cast to a byte, and the log shows it one-based (key
                // 0 is reported as range 1).
                foreach (var item in boxConfig.dicCurrRange)
                {
                    bool ok = _caliFunction.SetCCDCMaxMinLimit(box, item.Value, 0, (byte)item.Key, 0);
                    allOk = ok & allOk;
                    if (ok)
                        logInfo.SendTip(Leaver.Info, string.Format(Resource2.RangeModifiedSuccessfully, box.ToString(), item.Key + 1));
                    else
                        logInfo.SendTip(Leaver.Error, string.Format(Resource2.RangeModificationFailed, box.ToString(), item.Key + 1));
                }
            }

            if (needList.Contains(eboxConfig.VoltSection))
            {
                // When ReducedXwjDateContent is set, only one ChargeVoltAD segment write is made,
                // on the first logical channel (LogicStart + 1). Otherwise every channel is
                // written once for each voltage step type.
                if (box.ReducedXwjDateContent)
                {
                    string errInfo = "";
                    int chlNo = box.LogicStart + 1;
                    bool ok = _caliFunction.SetCaliSegmen(box, chlNo, CailEnum.StepADType.ChargeVoltAD, (byte)boxConfig.nVoltSection, 0, 0, out errInfo);
                    allOk = ok & allOk;
                    if (ok)
                        logInfo.SendTip(Leaver.Info, string.Format(ResourceN.ChlVolitSegmSetSucc, box.ToString(), chlNo, boxConfig.nVoltSection));
                    else
                        logInfo.SendTip(Leaver.Error, string.Format(ResourceN.ChlVolitSegmSetFail, box.ToString(), chlNo, boxConfig.nVoltSection, errInfo));
                }
                else
                {
                    var voltTypes = new List<CailEnum.StepADType>();
                    // Main boxes get the four charge/discharge AD and DA types, or their reverse
                    // counterparts when ReverseCalibrationStatus is set. Any other box type gets
                    // only the two discharge types.
                    if (box.boxType == CailEnum.BoxType.Main)
                    {
                        if (!box.ReverseCalibrationStatus)
                        {
                            voltTypes.Add(CailEnum.StepADType.ChargeVoltAD);
                            voltTypes.Add(CailEnum.StepADType.ChargeVoltDA);
                            voltTypes.Add(CailEnum.StepADType.DischargeVoltAD);
                            voltTypes.Add(CailEnum.StepADType.DischargeVoltDA);
                        }
                        else
                        {
                            voltTypes.Add(CailEnum.StepADType.ReverseChargeVoltAD);
                            voltTypes.Add(CailEnum.StepADType.ReverseChargeVoltDA);
                            voltTypes.Add(CailEnum.StepADType.ReverseDischargeVoltAD);
                            voltTypes.Add(CailEnum.StepADType.ReverseDischargeVoltDA);
                        }
                    }
                    else
                    {
                        voltTypes.Add(CailEnum.StepADType.DischargeVoltAD);
                        voltTypes.Add(CailEnum.StepADType.DischargeVoltDA);
                    }

                    // Non-main boxes loop over a fixed 8 channels whatever their LogicChannelNum;
                    // main boxes use LogicChannelNum. A main box with 4 channels and no reverse
                    // status gets 4 × 4 = 16 writes, each logged separately.
                    int chlCount = box.boxType != CailEnum.BoxType.Main ? 8 : box.LogicChannelNum;
                    for (int chl = 0; chl < chlCount; chl++)
                    {
                        foreach (var stepType in voltTypes)
                        {
                            string errInfo = "";
                            // The channel number sent is chl + 1, so channels run from 1 upward
                            // here regardless of LogicStart.
                            bool ok = _caliFunction.SetCaliSegmen(box, chl + 1, stepType, (byte)boxConfig.nVoltSection, 0, 0, out errInfo);
                            allOk = ok & allOk;
                            if (ok)
                                logInfo.SendTip(Leaver.Info, string.Format(ResourceN.ChlVolitSegmSetTypeSucc, box.ToString(), chl + 1, stepType.ToString(), boxConfig.nVoltSection));
                            else
                                logInfo.SendTip(Leaver.Error, string.Format(ResourceN.ChlVolitSegmSetTypeFail, box.ToString(), chl + 1, stepType.ToString(), boxConfig.nVoltSection, errInfo));
                        }
                    }
                }
            }

            if (needList.Contains(eboxConfig.CurrSection))
            {
                // Same single-write shortcut as for voltage segments, using ChargeCurrAD on
                // channel LogicStart + 1.
                if (box.ReducedXwjDateContent)
                {
                    string errInfo = "";
                    int chlNo = box.LogicStart + 1;
                    bool ok = _caliFunction.SetCaliSegmen(box, chlNo, CailEnum.StepADType.ChargeCurrAD, (byte)boxConfig.nCurrSection, 0, 0, out errInfo);
                    allOk = ok & allOk;
                    if (ok)
                        logInfo.SendTip(Leaver.Info, string.Format(ResourceN.ChlCurrSegmSetSucc, box.ToString(), chlNo, boxConfig.nCurrSection));
                    else
                        logInfo.SendTip(Leaver.Error, string.Format(ResourceN.ChlCurrSegmSetFail, box.ToString(), chlNo, boxConfig.nCurrSection, errInfo));
                }
                else
                {
                    var currTypes = new List<CailEnum.StepADType>();
                    currTypes.Add(CailEnum.StepADType.ChargeCurrAD);
                    currTypes.Add(CailEnum.StepADType.ChargeCurrDA);
                    currTypes.Add(CailEnum.StepADType.DischargeCurrAD);
                    currTypes.Add(CailEnum.StepADType.DischargeCurrDA);
                    // Current segments are written for each channel, each of the four step types
                    // and each range index from 0 to dicCurrRange.Count − 1. A box with 2 channels
                    // and 3 ranges gets 2 × 4 × 3 = 24 writes. The range index comes from the loop
                    // counter, not from the dictionary's keys.
                    for (int chl = 0; chl < box.LogicChannelNum; chl++)
                    {
                        foreach (var stepType in currTypes)
                        {
                            for (int rangeIndex = 0; rangeIndex < boxConfig.dicCurrRange.Count; rangeIndex++)
                            {
                                string errInfo = "";
                                bool ok = _caliFunction.SetCaliSegmen(box, chl + 1, stepType, (byte)boxConfig.nCurrSection, (byte)rangeIndex, 0, out errInfo);
                                allOk = ok & allOk;
                                if (ok)
                                    logInfo.SendTip(Leaver.Info, string.Format(ResourceN.ChlCurrSegmSetTypeSucc, box.ToString(), chl + 1, stepType.ToString(), rangeIndex + 1, boxConfig.nCurrSection));
                                else
                                    logInfo.SendTip(Leaver.Error, string.Format(ResourceN.ChlCurrSegmSetTypeFail, box.ToString(), chl + 1, stepType.ToString(), rangeIndex + 1, boxConfig.nCurrSection, errInfo));
                            }
                        }
                    }
                }
            }

            if (needList.Contains(eboxConfig.MultimeterXwjInfo))
            {
                // Sample rate and start index are narrowed to bytes. The design channel count
                // comes from the box itself rather than from boxConfig.
                bool ok = _caliFunction.SetConfigMultimeterXWJInfo(box, (byte)boxConfig.SampleRate, boxConfig.ByteDVSupport, boxConfig.btLogicChlNum, (byte)boxConfig.LogicStartIndex, box.DesignChlNum);
                allOk = ok & allOk;
                if (ok)
                    logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.MainXWJModifSucce);
                else
                    logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.MainXWJModifFailed);
            }

            if (needList.Contains(eboxConfig.ToolXwjInfo))
            {
                // Mirrors the multimeter write but with the tool channel counts. Its log messages
                // reuse the same MainXWJ resource strings.
                bool ok = _caliFunction.SetConfigToolXWJInfo(box, (byte)boxConfig.SampleRate, boxConfig.ByteDVSupport, boxConfig.ToolLogicChlNum, (byte)boxConfig.LogicStartIndex, box.ToolDesignChlNum);
                allOk = ok & allOk;
                if (ok)
                    logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.MainXWJModifSucce);
                else
                    logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.MainXWJModifFailed);
            }

            if (needList.Contains(eboxConfig.TempType))
            {
                bool ok = _caliFunction.SetBoxAuxTempType(box, boxConfig.TempType);
                allOk = ok & allOk;
                if (ok)
                    logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.AuxTemperTypeSetSucce);
                else
                    logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.AuxTemperTypeSetFailed);
            }
            return allOk;
        }

        /// <summary>
        /// 获取需要修改的配置项
        /// </summary>
        private List<eboxConfig> NeedModify(boxModifyconfig boxConfig, CailBox box)
        {
            // An item is returned only if GetListBoxConfig lists it and its target differs from
            // the box's current value. Items that are not listed are never returned, even when
            // they differ.
            var result = new List<eboxConfig>();
            List<eboxConfig> configList = boxConfig.GetListBoxConfig();

            if (configList.Contains(eboxConfig.BoxID) && boxConfig.nBoxiD != box.xwjID)
                result.Add(eboxConfig.BoxID);

            // Compared with CalRange.DoubleEquals against the box value from
            // GetBoxVoltRangeVal(box, -1). The item is skipped entirely when dicVoltRange has no
            // key 0.
            if (configList.Contains(eboxConfig.VoltRange) && boxConfig.dicVoltRange.ContainsKey(0)
                && !CalRange.DoubleEquals(BoxCalc.GetBoxVoltRangeVal(box, -1), boxConfig.dicVoltRange[0]))
                result.Add(eboxConfig.VoltRange);

            if (configList.Contains(eboxConfig.CurrRange))
            {
                // A charge box is compared only against its CC high ranges. Any other box type
                // counts as changed if the requested ranges differ from either its CC or its DC
                // high ranges.
                if (box.boxType == CailEnum.BoxType.Charge)
                {
                    if (!ValueValidate.IsEquaDic(boxConfig.dicCurrRange, box.CCRangeHigh))
                        result.Add(eboxConfig.CurrRange);
                }
                else if (!ValueValidate.IsEquaDic(boxConfig.dicCurrRange, box.CCRangeHigh)
                    || !ValueValidate.IsEquaDic(boxConfig.dicCurrRange, box.DCRangeHigh))
                {
                    result.Add(eboxConfig.CurrRange);
                }
            }

            // Plain inequality checks. A box already at the requested value is left out, so
            // StartModify sends nothing for it.
            if (configList.Contains(eboxConfig.CurrEffectiveRangeNumber) && box.CurrRangeNum != boxConfig.currEffectiveRangeNumber)
                result.Add(eboxConfig.CurrEffectiveRangeNumber);

            if (configList.Contains(eboxConfig.VoltSection) && box.VoltPeriodNumber != boxConfig.nVoltSection)
                result.Add(eboxConfig.VoltSection);

            if (configList.Contains(eboxConfig.CurrSection) && box.CurrPeriodNumber != boxConfig.nCurrSection)
                result.Add(eboxConfig.CurrSection);

            if (configList.Contains(eboxConfig.MultimeterXwjInfo))
            {
                // A difference in any one of sample rate, DV support, logic start or logic channel
                // count marks the whole multimeter item for rewriting. ByteDVSupport counts as
                // enabled only when it equals 1, so 2 compares the same as 0.
                if (boxConfig.SampleRate != box.SampleRate
                    || (boxConfig.ByteDVSupport == 1) != BoxCalc.DVSupport(box)
                    || boxConfig.LogicStartIndex != box.LogicStart
                    || boxConfig.btLogicChlNum != box.btLogicChlNum)
                    result.Add(eboxConfig.MultimeterXwjInfo);
            }

            if (configList.Contains(eboxConfig.ToolXwjInfo))
            {
                // The tool item compares only the start index and the tool channel count. A change
                // in sample rate or DV support alone does not select it, even though StartModify
                // sends both values with it.
                if (boxConfig.LogicStartIndex != box.LogicStart || boxConfig.ToolLogicChlNum != box.ToolLogicChlNum)
                    result.Add(eboxConfig.ToolXwjInfo);
            }

            if (configList.Contains(eboxConfig.TempType) && boxConfig.TempType != box.TempType)
                result.Add(eboxConfig.TempType);

            // Order here is irrelevant because StartModify tests membership with Contains and
            // follows its own fixed order.
            return result;
        }

        /// <summary>
        /// 初始化盒子存储区并保留盒号
        /// </summary>
        public bool SetBoxInitEEPROM(CailBox box, out string strInfo)
        {
            // strInfo accumulates a summary: the poll result text, then the box-number result.
            // Callers receive it on failure as well as on success.
            strInfo = "";
            logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.StartInitialNVRAM);
            // If the init command itself fails, the method returns at once without polling or
            // restoring the box number.
            if (!_caliFunction.SetInitEEPROM(box))
            {
                logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.InitialNVRAMFailed);
                strInfo = Resource.InitialNVRAMFailed;
                return false;
            }

            logInfo.SendTip(Leaver.Info, box.ToString() + " " + Resource.InitialNVRAMQueryTimeEstimatedBe10S + "……");
            // Up to 20 rounds of 5 seconds each, about 100 seconds at most. Each round calls
            // GetBoxCheckOperaResult repeatedly with no pause until it returns true or 5000 ms
            // have passed.
            for (int query = 0; query < 20; query++)
            {
                bool finished = false;
                DateTime start = DateTime.Now;
                TimeSpan elapsed = DateTime.Now - start;
                while (elapsed.TotalMilliseconds < 5000)
                {
                    finished = _caliFunction.GetBoxCheckOperaResult(box);
                    if (finished)
                        break;
                    elapsed = DateTime.Now - start;
                }
                if (finished)
                {
                    strInfo = Resource.InitialNVRAMSucceeded + ";";
                    break;
                }
                logInfo.SendTip(Leaver.Info, string.Format(Resource2.InitialNVRAMQueryTimes, box.ToString(), query + 1));
                // A timed-out round leaves the failure text in strInfo. If every round times out,
                // execution still continues to the box-number write below, so the return value
                // reflects only the init command and that write.
                strInfo = Resource.InitialNVRAMQueryResultFailed;
            }

            // The box's current xwjID is written back after initialisation so the box keeps its
            // number. This runs whether or not polling saw completion.
            if (!_caliFunction.SetBoxCartonNo(box, box.xwjID))
            {
                logInfo.SendTip(Leaver.Error, box.ToString() + " " + Resource.FailedToReserveBoxNumber);
                strInfo = strInfo + Resource.FailedToReserveBoxNumber;
                return false;
            }
            strInfo = strInfo + Resource.TheBoxNumberIsReservedSuccessfully;
            // BitConverter.ToString gives hyphen-separated hex pairs such as "0A-1B"; removing the
            // hyphens yields "0A1B".
            logInfo.SendTip(Leaver.Info, box.ToString() + "(" + BitConverter.ToString(box.UniqueGUID).Replace("-", "") + ") " + strInfo);
            return true;
        }

        /// <summary>
        /// 开始零点校准
        /// </summary>
        public bool SetStartZeroPointCali(CailBox box, byte ZeroCaliType, out string strInfo)
        {
            // IsZeroPointCaliSuccess on the box is set on every exit path: false when the start
            // command fails or all rounds time out, true when completion is seen.
            strInfo = "";
            CailMessage message;
            if (!_caliFunction.GetStartZeroPointInfo(box, 1, ZeroCaliType, 0, 0, out message))
            {
                _logInfo.SendTip(Leaver.Error, string.Format(Resource1.startZeroCaliFailTip, box));
                strInfo = Resource.startZeroCaliFail;
                box.IsZeroPointCaliSuccess = false;
                return false;
            }

            _logInfo.SendTip(Leaver.Info, string.Format(Resource1.searchZeroCaliResultWait10s, box));
            // Up to 6 rounds of 5 seconds each, about 30 seconds in total, using the same busy
            // polling as SetBoxInitEEPROM. Unlike that method, this one returns true as soon as
            // completion is seen.
            for (int query = 0; query < 6; query++)
            {
                bool finished = false;
                DateTime start = DateTime.Now;
                TimeSpan elapsed = DateTime.Now - start;
                while (elapsed.TotalMilliseconds < 5000)
                {
                    finished = _caliFunction.GetBoxCheckOperaResult(box);
                    if (finished)
                        break;
                    elapsed = DateTime.Now - start;
                }
                if (finished)
                {
                    strInfo = Resource.queryZeroCaliSuccess + ";";
                    box.IsZeroPointCaliSuccess = true;
                    return true;
                }
                _logInfo.SendTip(Leaver.Info, string.Format(Resource2.queryZeroCaliCountFormat, box, query + 1));
                // After the last timed-out round, strInfo holds this failure text and the method
                // returns false.
                strInfo = Resource.queryZeroCaliFailure;
            }
            box.IsZeroPointCaliSuccess = false;
            return false;
        }

        /// <summary>
        /// 设置盒子电阻值
        /// </summary>
        public bool SetBoxResisValue(CailBox box, byte iRangeIndex, double dImpedance, int chlID)
        {
            // Passes straight through to CaliFunction without logging, so the caller must report a
            // false result itself; the same holds for GetBoxResisValue and both Qccupy methods.
            return _caliFunction.SetBoxResisValue(box, iRangeIndex, dImpedance, chlID);
        }

        /// <summary>
        /// 获取盒子电阻值
        /// </summary>
        public bool GetBoxResisValue(CailBox box, byte iRangeIndex, int chlID)
        {
            return _caliFunction.GetBoxResisValue(box, iRangeIndex, chlID);
        }

        /// <summary>
        /// 配置万用表下位机信息
        /// </summary>
        public bool SetConfigMultimeterXWJInfo(CailBox multiBox)
        {
            // All configuration arguments are sent as zero here. StartModify instead sends the
            // values taken from boxModifyconfig.
            return _caliFunction.SetConfigMultimeterXWJInfo(multiBox, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// 占用下位机通道
        /// </summary>
        public bool QccupyXwjChl(CailBox box, int chlID, bool bOccupy)
        {
            return _caliFunction.QccupyXwjChl(box, chlID, bOccupy);
        }

        /// <summary>
        /// 占用下位机所有通道
        /// </summary>
        public bool QccupyAllXwjChl(CailBox box, bool bOccupy)
        {
            return _caliFunction.QccupyAllXwjChl(box, bOccupy);
        }

        /// <summary>
        /// 设置温度电阻对照表
        /// </summary>
        public bool SetBoxTresistorTable(CailBox box, byte PackageNo, byte SensorType, short MaxTemprature, short MinTemprature, byte TempratuACKace)
        {
            // Both overloads return the CaliFunction result unchanged and log it with the package
            // number. This one sends the sensor type and temperature limits; the overload below
            // sends Res and the Data array.
            if (!_caliFunction.SetBoxTresistorTable(box, PackageNo, SensorType, MaxTemprature, MinTemprature, TempratuACKace))
            {
                logInfo.SendTip(Leaver.Error, string.Format(Resource2.FailedToSetUpComparisonTablePackage, box.ToString(), PackageNo));
                return false;
            }
            logInfo.SendTip(Leaver.Info, string.Format(Resource2.SetUpTheComparisonTablePackageSuccessfully, box.ToString(), PackageNo));
            return true;
        }

        /// <summary>
        /// 设置温度电阻对照表数据
        /// </summary>
        public bool SetBoxTresistorTable(CailBox box, byte PackageNo, byte SensorType, short Res, int[] Data)
        {
            if (!_caliFunction.SetBoxTresistorTable(box, PackageNo, SensorType, Res, Data))
            {
                logInfo.SendTip(Leaver.Error, string.Format(Resource2.FailedToSetUpComparisonTablePackage, box.ToString(), PackageNo));
                return false;
            }
            logInfo.SendTip(Leaver.Info, string.Format(Resource2.SetUpTheComparisonTablePackageSuccessfully, box.ToString(), PackageNo));
            return true;
        }

        /// <summary>
        /// 通道进入校准模式
        /// </summary>
        public void ChlStartCali(CailBox box)
        {
            // Channels from LogicStart up to LogicChannelNum are switched one at a time, numbered
            // chl + 1. Failures are only logged and nothing is returned, so a caller cannot tell
            // whether every channel entered calibration mode.
            for (int chl = box.LogicStart; chl < box.LogicChannelNum; chl++)
            {
                if (_caliFunction.ChlStartCali(box, chl + 1))
                    logInfo.SendTip(Leaver.Info, string.Format(Resource2.ChannelAdjustmentMode, box.ToString(), chl + 1));
                else
                    logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChannelAdjustmentModeFailed, box.ToString(), chl + 1));
            }
        }

        /// <summary>
        /// 通道退出校准模式
        /// </summary>
        public void ChlEndCali(CailBox box)
        {
            // Same loop and channel numbering as ChlStartCali, but leaving calibration mode;
            // failures are again only logged.
            for (int chl = box.LogicStart; chl < box.LogicChannelNum; chl++)
            {
                if (_caliFunction.ChlEndCali(box, chl + 1))
                    logInfo.SendTip(Leaver.Info, string.Format(Resource2.chlExitAdjustModeFormat, box, chl + 1));
                else
                    logInfo.SendTip(Leaver.Error, string.Format(Resource2.chlExitAdjustModeFailFormat, box, chl + 1));
            }
        }
    }
}
