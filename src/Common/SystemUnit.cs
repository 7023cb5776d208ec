/*
 * Converts values between display units and base units with a fixed factor per unit, and formats a
 * duration in seconds as text such as 1h2m3s.
 */
using Common.Unit;

namespace Common
{
    /// <summary>
    /// 单位换算：基本单位 V、A、Ω、s、℃、sccm
    /// </summary>
    public static class SystemUnit
    {
        /// <summary>
        /// 一个显示单位折合多少基本单位
        /// </summary>
        private static double Scale(UnitIndex unit)
        {
            switch (unit)
            {
                case UnitIndex.Ma:
                    return 0.001;
                case UnitIndex.mOhm:
                    return 0.001;
                // Every other unit, among them V, A, Ω, s, the temperature unit and sccm, converts
                // one to one.
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// 显示值 -> 基本单位值
        /// </summary>
        public static double ToBaseValue(double value, UnitIndex unit)
        {
            // Example: 5 in Ma gives 5 × 0.001 = 0.005 A, and ToDisplayValue divides by the same
            // factor, so 0.005 gives back 5.
            return value * Scale(unit);
        }

        /// <summary>
        /// 基本单位值 -> 显示值
        /// </summary>
        public static double ToDisplayValue(double baseValue, UnitIndex unit)
        {
            return baseValue / Scale(unit);
        }

        /// <summary>
        /// 时长显示，如 1h2m3s
        /// </summary>
        /// <param name="seconds">秒</param>
        /// <param name="bShowHour">显示小时</param>
        /// <param name="bShowMinute">显示分钟</param>
        public static string SetTimeDispaly(double seconds, bool bShowHour = true, bool bShowMinute = true)
        {
            // Math.Round rounds halves to even, so 2.5 s shows as 2s. Example: 3723.4 rounds to
            // 3723, giving 1h with 123 left, then 2m with 3 left, so 1h2m3s; with bShowHour false
            // the minutes take in the hours, giving 62m3s.
            long total = (long)System.Math.Round(seconds);
            long h = 0, m = 0;
            if (bShowHour)
            {
                h = total / 3600;
                total %= 3600;
            }
            if (bShowMinute)
            {
                m = total / 60;
                total %= 60;
            }
            string str = "";
            if (h > 0)
                str += h + "h";
            // Minutes appear whenever hours do, so 3605 s reads 1h0m5s.
            if (h > 0 || m > 0)
                str += m + "m";
            return str + total + "s";
        }
    }
}
