/*
 * Turns calibration settings and a box's range into concrete numbers: the low/high bounds of the
 * adjustment segments, and the values used for precision checks. GetAdjustSegm picks one of three
 * segment gathers by the box's period count, then GetSegmlistCaliSegmParamValue filters and
 * converts its segments. GetAdjustPrec chooses between a fixed percentage table and custom points,
 * and task-specific settings win over the global ones. Values are either percentages of the range
 * value from BoxCalc.GetRangeVal, or absolute mA/V figures converted with SystemUnit.ToBaseValue.
 * GetListCaliPointValue separately builds the temperature point list.
 */
namespace DorveMex.BLL
{
    using Common;
    using Common.Cail;
    using Common.Cail.Calculate;
    using Common.Unit;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CaliPeriod
    {
        /// <summary>
        /// Returns false with an empty list when the period count is anything other than 1, 2 or 3;
        /// otherwise the result of the matching gather.
        /// </summary>
        public bool GetAdjustSegm(CaliSystemConfig configCali, CailBox box, int nRangeIndex, byte byCaliType, out List<CaliSegmParamValue> listCaliSegmParamValue)
        {
            listCaliSegmParamValue = new List<CaliSegmParamValue>();

            // Current-type calibrations use the box's current period count and all others use the
            // voltage count, so the same box can map to different gathers per type.
            CailEnum.MultType mul = CaliType.GetMultType(byCaliType);
            int num = box.VoltPeriodNumber;
            if (mul == CailEnum.MultType.Current)
            {
                num = box.CurrPeriodNumber;
            }

            CailEnum.CaliStype seg = CailEnum.GetCaliStype(byCaliType);
            if (num == 1)
            {
                return GetSegmlistCaliSegmParamValue(configCali.CaliSegmGather_1, box, nRangeIndex, seg, byCaliType, out listCaliSegmParamValue);
            }
            if (num == 2)
            {
                return GetSegmlistCaliSegmParamValue(configCali.CaliSegmGather_2, box, nRangeIndex, seg, byCaliType, out listCaliSegmParamValue);
            }
            if (num == 3)
            {
                return GetSegmlistCaliSegmParamValue(configCali.CaliSegmGather_3, box, nRangeIndex, seg, byCaliType, out listCaliSegmParamValue);
            }

            return false;
        }

        private bool GetSegmlistCaliSegmParamValue(CaliSegmGather caliSegmGather, CailBox box, int nRangeIndex, CailEnum.CaliStype caliStype, byte byCaliType, out List<CaliSegmParamValue> listCaliSegmParamValue)
        {
            listCaliSegmParamValue = new List<CaliSegmParamValue>();

            // RangeID is 1-based while nRangeIndex is 0-based, hence the +1; only selected
            // segments of the requested segment type are kept.
            List<CaliSegm> list = caliSegmGather.listCaliSegm.Where<CaliSegm>(f => f.sType == caliStype && f.RangeID == nRangeIndex + 1 && f.IsSelect == true).ToList<CaliSegm>();

            // No matching segment means failure, and the caller receives an empty list.
            if (list.Count<CaliSegm>() < 1)
            {
                return false;
            }

            if (caliSegmGather.selectValueWay == CailEnum.SelectValueWay.ByValueRatio)
            {
                // Ratios are percentages of the range value: a range value of 10 with
                // lowValueRatio 20 and HighValueRatio 50 gives Low 2 and High 5.
                double val = BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);
                foreach (CaliSegm cali in list)
                {
                    CaliSegmParamValue value = new CaliSegmParamValue()
                    {
                        Low = (val * cali.lowValueRatio) / 100.0,
                        High = (val * cali.HighValueRatio) / 100.0,
                        SegmID = cali.SegmID
                    };
                    listCaliSegmParamValue.Add(value);
                }
            }
            else if (caliSegmGather.selectValueWay == CailEnum.SelectValueWay.ByValueAbsolute)
            {
                // Absolute bounds are stored in mA for current types and in V otherwise, and are
                // converted to the base unit before use.
                CailEnum.MultType mul = CaliType.GetMultType(byCaliType);
                foreach (var item in list)
                {
                    if (mul == CailEnum.MultType.Current)
                    {
                        CaliSegmParamValue value = new CaliSegmParamValue()
                        {
                            Low = SystemUnit.ToBaseValue(item.lowValue, UnitIndex.MilliAmp),
                            High = SystemUnit.ToBaseValue(item.HighValue, UnitIndex.MilliAmp),
                            SegmID = item.SegmID
                        };

                        listCaliSegmParamValue.Add(value);
                    }
                    else
                    {
                        CaliSegmParamValue value = new CaliSegmParamValue()
                        {
                            Low = SystemUnit.ToBaseValue(item.lowValue, UnitIndex.Volt),
                            High = SystemUnit.ToBaseValue(item.HighValue, UnitIndex.Volt),
                            SegmID = item.SegmID
                        };
                        listCaliSegmParamValue.Add(value);
                    }
                }
            }
            else
            {
                // An unrecognised select way yields false with the list still empty.
                return false;
            }
            return true;
        }

        /// <summary>
        /// For a taskID other than 1, the first SubPrecisionPoint with that TaskId is checked. If
        /// one exists and is not IsDefault, its own select type decides and the method returns at
        /// once without using the global settings. If that select type is neither Default nor
        /// Custom, the method returns false. Otherwise the global precisionSelectType applies.
        /// </summary>
        public bool GetAdjustPrec(CaliSystemConfig configCali, CailBox box, int nRangeIndex, byte byCaliType, out List<double> listAdjustValue, int taskID = 1)
        {
            bool b = false;
            listAdjustValue = new List<double>();

            if (taskID != 1)
            {
                List<SubPrecisionPoint> list = configCali.listSubPrecisionPointCustom.Where<SubPrecisionPoint>(f => f.TaskId == taskID).ToList();
                if (list.Count > 0)
                {
                    if (!list[0].IsDefault)
                    {
                        if (list[0].precisionSelectType == CailEnum.SelectType.Default)
                        {
                            b = GetAdjustPrecValue(box, nRangeIndex, byCaliType, out listAdjustValue);
                        }
                        else if (list[0].precisionSelectType == CailEnum.SelectType.Custom)
                        {
                            b = GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, out listAdjustValue, taskID);
                        }
                        return b;
                    }
                }
            }

            if (configCali.precisionSelectType == CailEnum.SelectType.Default)
            {
                b = GetAdjustPrecValue(box, nRangeIndex, byCaliType, out listAdjustValue);
            }
            else if (configCali.precisionSelectType == CailEnum.SelectType.Custom)
            {
                // No taskID is passed here, so the callee's default of 0 applies, and a
                // SubPrecisionPoint with TaskId 0, if present, is used ahead of the global custom
                // list.
                b = GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, out listAdjustValue);
            }
            return b;
        }

        private bool GetAdjustPrecValue(CailBox box, int nRangeIndex, byte byCaliType, out List<double> listAdjustValue)
        {
            listAdjustValue = new List<double>();

            double val = BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);
            // Fixed percentages of the range value: with a range value of 10 this gives 0.7, 2,
            // 4.5, 7 and 10.
            double[] dd = { 7, 20, 45, 70, 100 };
            foreach (var d in dd)
            {
                listAdjustValue.Add((val * d) / 100.0);
            }

            return true;
        }

        private bool GetAdjustPrecValueCustom(CaliSystemConfig _configCali, CailBox box, int nRangeIndex, byte byCaliType, out List<double> listAdjustValue, int taskID = 0)
        {
            listAdjustValue = new List<double>();

            // When a task-specific entry exists, its result is final even when it fails; the
            // global list is only reached when no entry matches the task.
            if (taskID != 1)
            {
                List<SubPrecisionPoint> list = _configCali.listSubPrecisionPointCustom.Where<SubPrecisionPoint>(f => f.TaskId == taskID).ToList();
                if (list.Count > 0)
                {
                    if (GetAdjustPrecValueCustomFromConfig(list[0].listPrecisionPointCustom, list[0].precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, out listAdjustValue))
                    {
                        return true;
                    }
                    return false;
                }
            }

            if (GetAdjustPrecValueCustomFromConfig(_configCali.listPrecisionPointCustom, _configCali.precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, out listAdjustValue))
            {
                return true;
            }

            return false;
        }

        private bool GetAdjustPrecValueCustomFromConfig(List<PrecisionPoint> listPrecisionPointCustom, CailEnum.SelectValueWay precisionSelectValueWayCustom, CailBox box, int nRangeIndex, byte byCaliType, out List<double> listAdjustValue)
        {
            listAdjustValue = new List<double>();

            CaliType.eStepType caliType = CaliType.GetType(byCaliType);
            // Points must match the exact step type, be selected, and belong to the 1-based range
            // ID.
            List<PrecisionPoint> listPrecisionPoint = listPrecisionPointCustom.Where<PrecisionPoint>(f => f.CaliStepType == caliType && f.IsSelect == true && f.nRangeID == nRangeIndex + 1).ToList<PrecisionPoint>();
            if (listPrecisionPoint.Count<PrecisionPoint>() < 1)
            {
                return false;
            }

            if (precisionSelectValueWayCustom == CailEnum.SelectValueWay.ByValueRatio)
            {
                double val = BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);
                foreach (var item in listPrecisionPoint)
                {
                    // dProportion is a percentage, so a proportion of 45 on a range value of 10
                    // adds 4.5.
                    listAdjustValue.Add((val * item.dProportion) / 100.0);
                }
            }
            else if (precisionSelectValueWayCustom == CailEnum.SelectValueWay.ByValueAbsolute)
            {
                CailEnum.MultType mul = CaliType.GetMultType(byCaliType);
                foreach (var item in listPrecisionPoint)
                {
                    if (mul == CailEnum.MultType.Current)
                    {
                        // Current-type values are taken as mA and converted to the base unit; all
                        // other types are taken as V.
                        listAdjustValue.Add(SystemUnit.ToBaseValue(item.dValue, UnitIndex.MilliAmp));
                    }
                    else
                    {
                        listAdjustValue.Add(SystemUnit.ToBaseValue(item.dValue, UnitIndex.Volt));
                    }
                }
            }
            else
            {
                // An unknown select way fails with an empty list.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the temperature point list, either from a fixed table or from the selected custom
        /// Temperature_SimuValue points. Any other select type returns an empty list.
        /// </summary>
        public static List<PrecisionPoint> GetListCaliPointValue(CaliSystemConfig _configCali)
        {
            List<PrecisionPoint> listPre = new List<PrecisionPoint>();
            if (_configCali.precisionSelectType == CailEnum.SelectType.Default)
            {
                double[] doubleValues = 
                {-40, -20, 0, 25, 45, 60, 85};
                foreach (var item in doubleValues)
                {
                    PrecisionPoint point = new PrecisionPoint();
                    point.IsSelect = true;

                    point.CaliStepType = CaliType.eStepType.Temperature_SimuValue;
                    point.nRangeID = 1;

                    // Shifts by 200 and scales by 460 to get a percentage: 25 gives 225/460*100 ≈
                    // 48.913, which is rounded to 48.9, and -40 gives 34.8.
                    double d = (item + 200) / (460) * 100;
                    point.dProportion = Math.Round(d, 1);
                    point.dValue = item;
                    listPre.Add(point);
                }
            }
            else if (_configCali.precisionSelectType == CailEnum.SelectType.Custom)
            {
                // Custom temperature points are not filtered by range ID, unlike the other point
                // lookups.
                listPre = _configCali.listPrecisionPointCustom.Where<PrecisionPoint>(f => f.CaliStepType == CaliType.eStepType.Temperature_SimuValue && f.IsSelect == true).ToList();
            }
            return listPre;
        }
    }
}
