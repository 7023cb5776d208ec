/*
 * Builds CaliGridDate rows for calibration points, then settles the shared details around them:
 * thread UI language, precision coefficients by calibration type, log labels, and {variable}
 * replacement in text. The GetInitCaliDate overloads chain to the first one, which fills in the
 * common fields; the later overloads add segment, location or already measured values on top.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Common.Cail.Calculate;

namespace Common.Cail
{
    /// <summary>
    /// 校准通用方法
    /// </summary>
    public static class CaliCallMethod
    {
        public static CaliGridDate GetInitCaliDate(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, int precIndex, byte byCaliType, double setValue)
        {
            CaliGridDate cgd = new CaliGridDate();
            cgd.caliChl = caliChl;
            cgd.toolBox = toolBox;
            cgd.multiBox = multiBox;
            cgd.nRangeIndex = nRangeIndex;
            cgd.precIndex = precIndex;
            cgd.byCaliType = byCaliType;
            cgd.RowType = CaliType.GetType(byCaliType);
            cgd.SetValue = setValue;
            // The value released to the channel starts equal to the set value; callers can change
            // it later.
            cgd.ActualReleaseValue = setValue;
            // Without a channel box, dRangeVal stays 0, and the full-range permille calculations
            // then return false.
            if (caliChl != null && caliChl.Box != null)
                cgd.dRangeVal = BoxCalc.GetRangeVal(caliChl.Box, nRangeIndex, byCaliType);
            cgd.StartTime = DateTime.Now;
            return cgd;
        }

        /// <summary>温度仪等单独一个箱子的点</summary>
        public static CaliGridDate GetInitCaliDate(CaliChannel caliChl, CailBox box, int nRangeIndex, int precIndex, byte byCaliType, double setValue)
        {
            // One box acts as both tool box and meter box.
            return GetInitCaliDate(caliChl, box, box, nRangeIndex, precIndex, byCaliType, setValue);
        }

        /// <summary>设备调整分段的高/低点</summary>
        public static CaliGridDate GetInitCaliDate(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, int segIndex, byte byCaliType, PointLoc loc, double setValue)
        {
            // The point index is fixed at 0; segment and location identify the point instead.
            CaliGridDate cgd = GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, 0, byCaliType, setValue);
            cgd.segIndex = segIndex;
            cgd.loc = loc;
            return cgd;
        }

        /// <summary>带已测得的显示值与备表值</summary>
        public static CaliGridDate GetInitCaliDate(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, int segIndex, byte byCaliType, PointLoc loc, double setValue, double showValue, double meterValue)
        {
            CaliGridDate cgd = GetInitCaliDate(caliChl, toolBox, multiBox, nRangeIndex, segIndex, byCaliType, loc, setValue);
            cgd.ShowValue = showValue;
            cgd.MeterValue = meterValue;
            return cgd;
        }

        /// <summary>工作线程使用配置的界面语言</summary>
        public static void ThreadUpdateLanguage(Thread thread, CaliSystemConfig config)
        {
            try
            {
                if (thread == null || config == null) return;
                // Only Chinese maps to zh-CN; every other language setting gets en-US.
                thread.CurrentUICulture = new CultureInfo(config.Language == LanguageType.Chinese ? "zh-CN" : "en-US");
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the thread keeps its current culture.
                LogNC.LogErr("ThreadUpdateLanguage:" + ex.Message);
            }
        }

        /// <summary>精度判断系数（量程的千分比）</summary>
        public static double GetCaliTypePrecisRange(CaliSystemConfig config, byte byCaliType)
        {
            // CC and DC share the current coefficient. CV, DV and any type not listed fall through
            // to the voltage coefficient.
            switch (byCaliType)
            {
                case CaliType.TYPE_CC:
                case CaliType.TYPE_DC:
                    return config.currentPrecisRange;
                case CaliType.TYPE_AUX_DV:
                    return config.auxVoltPrecisRange;
                case CaliType.TYPE_AUX_TEMP:
                    return config.TemperaturePrecisRange;
                default:
                    return config.voltagePrecisRange;
            }
        }

        /// <summary>精度判断系数（读数的千分比）</summary>
        public static double GetCaliTypePrecisSegRange(CaliSystemConfig config, byte byCaliType)
        {
            switch (byCaliType)
            {
                case CaliType.TYPE_CC:
                case CaliType.TYPE_DC:
                    return config.currentPrecisSegRange;
                case CaliType.TYPE_AUX_DV:
                    return config.auxVoltPrecisSegRange;
                case CaliType.TYPE_AUX_TEMP:
                    // Temperature has no reading-based coefficient, so 0 is returned.
                    return 0;
                default:
                    return config.voltagePrecisSegRange;
            }
        }

        /// <summary>日志：通道-类型-量程-点</summary>
        public static string CaliAccuPrint(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, int precIndex)
        {
            // Indices are shown counting from 1: range index 0 and point index 2 print as "R1 P3".
            return string.Format("{0} {1} R{2} P{3}", caliChl, CaliType.Text(CaliType.GetType(byCaliType)), nRangeIndex + 1, precIndex + 1);
        }

        /// <summary>日志：通道-类型-量程-分段</summary>
        public static string EquiAdjustPrint(CaliChannel caliChl, byte byCaliType, byte nRangeIndex, byte segIndex)
        {
            return string.Format("{0} {1} R{2} S{3}", caliChl, CaliType.Text(CaliType.GetType(byCaliType)), nRangeIndex + 1, segIndex + 1);
        }

        /// <summary>日志：通道-类型-量程</summary>
        public static string EquiCaliPrint(CaliChannel caliChl, byte byCaliType, byte nRangeIndex)
        {
            return string.Format("{0} {1} R{2}", caliChl, CaliType.Text(CaliType.GetType(byCaliType)), nRangeIndex + 1);
        }

        /// <summary>把 {变量名} 替换为变量值</summary>
        public static string CustomVariableReplace(Dictionary<CailEnum.CustomVariableItem, string> dic, string str)
        {
            // Null or empty text is returned unchanged; the dictionary itself must not be null.
            if (string.IsNullOrEmpty(str)) return str;
            foreach (var kv in dic)
            {
                // The placeholder is the enum member name in braces. A null value removes the
                // placeholder.
                str = str.Replace("{" + kv.Key + "}", kv.Value ?? string.Empty);
            }
            return str;
        }
    }
}
