/*
 * Answers range and tool questions about a CailBox. CaliType.GetMultType chooses between the
 * current and voltage range tables. A missing range index falls back to the largest range, and an
 * empty table gives 0. BoxCalcEx forwards a subset of these methods as extension methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Cail.Calculate
{
    /// <summary>
    /// 下位机量程查询
    /// </summary>
    public static class BoxCalc
    {
        /// <summary>电流量程值；序号不存在时取最大量程</summary>
        public static double GetBoxCurrRangeVal(CailBox box, int nRangeIndex)
        {
            // With CCRangeHigh {0:5, 1:50}, index 1 gives 50; index 2 or -1 is absent, so it gives
            // the maximum, 50.
            if (box.CCRangeHigh.ContainsKey(nRangeIndex))
                return box.CCRangeHigh[nRangeIndex];
            return GetBoxMaxCurrRangeVal(box);
        }

        /// <summary>电压量程值；序号不存在时取最大量程</summary>
        public static double GetBoxVoltRangeVal(CailBox box, int nRangeIndex)
        {
            if (box.CVRangeHigh.ContainsKey(nRangeIndex))
                return box.CVRangeHigh[nRangeIndex];
            return GetBoxMaxVoltRangeVal(box);
        }

        public static double GetBoxMaxCurrRangeVal(CailBox box)
        {
            // The Count check avoids Max throwing on an empty table and returns 0 instead.
            return box.CCRangeHigh.Count == 0 ? 0 : box.CCRangeHigh.Max(f => f.Value);
        }

        public static double GetBoxMaxVoltRangeVal(CailBox box)
        {
            return box.CVRangeHigh.Count == 0 ? 0 : box.CVRangeHigh.Max(f => f.Value);
        }

        /// <summary>校准类型对应的量程值</summary>
        public static double GetRangeVal(CailBox box, int nRangeIndex, byte byCaliType)
        {
            // Current types read the CC table, and auxiliary temperature reads only
            // TempRangeHigh[0] regardless of index. Everything else, including DV, reads the CV
            // table.
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Current)
                return GetBoxCurrRangeVal(box, nRangeIndex);
            if (byCaliType == CaliType.TYPE_AUX_TEMP)
                return box.TempRangeHigh.ContainsKey(0) ? box.TempRangeHigh[0] : 0;
            return GetBoxVoltRangeVal(box, nRangeIndex);
        }

        /// <summary>量程显示：校准类型对应量的量程值与单位（如 5V、6A），nRangeIndex &lt; 0 时取最大量程</summary>
        public static string GetRangeValstr(CailBox box, int nRangeIndex, byte byCaliType)
        {
            // The double is converted with the current culture, so 0.5 V may print as "0,5V".
            return GetRangeVal(box, nRangeIndex, byCaliType) + CaliType.Unit(byCaliType);
        }

        /// <summary>
        /// 覆盖设定值的最小量程序号，没有时 -1
        /// </summary>
        public static int GetUserRange(CailBox box, int caliType, double setValue)
        {
            // Every non-current type, including DV and auxiliary temperature, searches
            // CVRangeHigh.
            var ranges = CaliType.GetMultType((byte)caliType) == CailEnum.MultType.Current ? box.CCRangeHigh : box.CVRangeHigh;
            int ret = -1;
            double best = double.MaxValue;
            foreach (var kv in ranges)
            {
                // Picks the smallest range that covers |setValue|. With {0:5, 1:50, 2:500}, -30
                // gives key 1. A value above all ranges gives -1. For duplicate range values, the
                // first one enumerated wins because of the strict <.
                if (kv.Value >= Math.Abs(setValue) && kv.Value < best)
                {
                    best = kv.Value;
                    ret = kv.Key;
                }
            }
            return ret;
        }

        /// <summary>多量程工装</summary>
        public static bool IsMultRangeTool(CailBox box)
        {
            // Only these two range types count as multi-range.
            return box.RangeType == CailEnum.eToolRangeType.CommonMutillTool || box.RangeType == CailEnum.eToolRangeType.NewMutillTool;
        }

        public static bool DVSupport(CailBox box)
        {
            return box.ByteDVSupport == 1;
        }

        public static string GetBoxTypeStr(CailBox box)
        {
            return box.boxType.ToString();
        }

        /// <summary>量程显示值（上传平台用）</summary>
        public static double GetRangeVal2(CailBox box, int nRangeIndex, byte byCaliType)
        {
            return CaliType.byCaliTypeDisplayValue(byCaliType, GetRangeVal(box, nRangeIndex, byCaliType));
        }

        /// <summary>
        /// 校准类型对应的工装校准模式
        /// </summary>
        public static bool GetTypeFromMode(CailBox box, int caliType, byte nRangeIndex, ref byte calMode)
        {
            // Maps CV to 1, CC to 2, DV to 3, DC to 4, auxiliary DV to 5 and auxiliary temperature
            // to 11. For an unlisted type the method returns false and calMode is left unchanged.
            switch (caliType)
            {
                case CaliType.TYPE_CV:
                case CaliType.TYPE_CV_MULTI:
                    calMode = 1;
                    return true;
                case CaliType.TYPE_CC:
                    calMode = 2;
                    return true;
                case CaliType.TYPE_DV:
                case CaliType.TYPE_DV_MULTI:
                case CaliType.TYPE_DV2:
                    calMode = 3;
                    return true;
                case CaliType.TYPE_DC:
                    calMode = 4;
                    return true;
                case CaliType.TYPE_AUX_DV:
                    calMode = 5;
                    return true;
                case CaliType.TYPE_AUX_TEMP:
                    calMode = (byte)CailEnum.eSSPToolCaliModel.AuxSensorCali;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>多量程工装该量程该通道的分流器阻值，未配置时取工装的</summary>
        public static double GetSplitFlowMr(CailBox toolBox, int nToolRangeIndex, int chlID)
        {
            Dictionary<int, double> dic;
            double val;
            // Both the range and the channel must be present; otherwise the tool-wide SplitFlow is
            // returned.
            if (toolBox.DicChlSplitFlowList.TryGetValue(nToolRangeIndex, out dic) && dic.TryGetValue(chlID, out val))
                return val;
            return toolBox.SplitFlow;
        }

        /// <summary>下位机版本 a.b.c.d</summary>
        public static string GetBoxVersionName(CailBox box)
        {
            if (!string.IsNullOrEmpty(box.strVerStr))
                return box.strVerStr;
            uint v = box.SoftVer;
            return string.Format("{0}.{1}.{2}.{3}", (v >> 24) & 0xFF, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
        }

        /// <summary>通道_量程_类型，精度不合格记录的键</summary>
        public static string AutoCaliTypeToString(CaliChannel caliChl, int nRangeIndex, byte byCaliType)
        {
            // Joins the channel's ToString, the range index and the type byte with underscores;
            // range 1 and type 3 end in "_1_3".
            return string.Format("{0}_{1}_{2}", caliChl, nRangeIndex, byCaliType);
        }
    }
}

namespace Common.Cail.Calculate
{
    /// <summary>
    /// BoxCalc 的扩展写法 box.X(...)
    /// </summary>
    public static class BoxCalcEx
    {
        /// <summary>
        /// Each method forwards unchanged, so the fallbacks and defaults are those of BoxCalc.
        /// </summary>
        public static double GetBoxCurrRangeVal(this CailBox box, int nRangeIndex) { return BoxCalc.GetBoxCurrRangeVal(box, nRangeIndex); }
        public static double GetBoxVoltRangeVal(this CailBox box, int nRangeIndex) { return BoxCalc.GetBoxVoltRangeVal(box, nRangeIndex); }
        public static double GetBoxMaxCurrRangeVal(this CailBox box) { return BoxCalc.GetBoxMaxCurrRangeVal(box); }
        public static double GetBoxMaxVoltRangeVal(this CailBox box) { return BoxCalc.GetBoxMaxVoltRangeVal(box); }
        public static double GetRangeVal(this CailBox box, int nRangeIndex, byte byCaliType) { return BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType); }
        public static string GetRangeValstr(this CailBox box, int nRangeIndex, byte byCaliType) { return BoxCalc.GetRangeValstr(box, nRangeIndex, byCaliType); }
        public static bool DVSupport(this CailBox box) { return BoxCalc.DVSupport(box); }
    }
}
