using System;

namespace Common.NewareCalculation
{
    /// <summary>
    /// 范围、相等判断
    /// </summary>
    public class CalRange
    {
        public const double EPSILON = 1e-9;

        /// <summary>
        /// 两数相等（差小于 EPSILON）
        /// </summary>
        public static bool DoubleEquals(double a, double b)
        {
            return Math.Abs(a - b) < EPSILON;
        }

        /// <summary>
        /// low ≤ value ≤ high
        /// </summary>
        public static bool RangeInside_LR(double value, double low, double high)
        {
            return value >= low && value <= high;
        }
    }
}
