/*
 * Computes the error of one calibration point from a grid row. The output error compares the meter
 * reading with the set value, and the readback error compares the channel's shown value with the
 * meter. Each error is given as an absolute difference, as a percent of the reading, or as a
 * permille of the range. The ratio methods return false and report 0 when their divisor is zero.
 */
using System;

namespace Common.Cail.Calculate
{
    /// <summary>
    /// 一个精度点的误差计算（同 DoCalculatePrec：输出误差 = |表值| - 设定值，回检误差 = |显示值| - |表值|）
    /// </summary>
    public static class PreciCalc
    {
        /// <summary>输出误差（基本单位）</summary>
        public static double CalcMeterDiff(CaliGridDate cgd)
        {
            // Compares magnitudes, so the sign of discharge values drops out. Example: set −2,
            // meter −2.01 gives an error of 0.01.
            return Math.Abs(cgd.MeterValue) - Math.Abs(cgd.SetValue);
        }

        /// <summary>回检误差（基本单位）</summary>
        public static double CalcSampleDiff(CaliGridDate cgd)
        {
            return Math.Abs(cgd.ShowValue) - Math.Abs(cgd.MeterValue);
        }

        /// <summary>输出误差占读数的百分比</summary>
        public static bool CalcMeterPrecisDiff(CaliGridDate cgd, out double pct)
        {
            pct = 0;
            if (cgd.SetValue == 0) return false;
            // Example: set 2, meter 2.01 gives 0.01 / 2 × 100 = 0.5 %.
            pct = CalcMeterDiff(cgd) / Math.Abs(cgd.SetValue) * 100;
            return true;
        }

        /// <summary>回检误差占读数的百分比</summary>
        public static bool CalcSamplePrecisDiff(CaliGridDate cgd, out double pct)
        {
            pct = 0;
            if (cgd.MeterValue == 0) return false;
            // The divisor is the meter reading, because the readback error is measured against the
            // meter.
            pct = CalcSampleDiff(cgd) / Math.Abs(cgd.MeterValue) * 100;
            return true;
        }

        /// <summary>输出误差占满量程的千分比</summary>
        public static bool CalcMeterFullRangePrecis(CaliGridDate cgd, out double permille)
        {
            permille = 0;
            if (cgd.dRangeVal == 0) return false;
            // Example: an error of 0.01 on a range of 5 gives 0.01 / 5 × 1000 = 2 ‰.
            permille = CalcMeterDiff(cgd) / Math.Abs(cgd.dRangeVal) * 1000;
            return true;
        }

        /// <summary>回检误差占满量程的千分比</summary>
        public static bool CalcSampleFullRangePrecis(CaliGridDate cgd, out double permille)
        {
            permille = 0;
            if (cgd.dRangeVal == 0) return false;
            permille = CalcSampleDiff(cgd) / Math.Abs(cgd.dRangeVal) * 1000;
            return true;
        }
    }
}
