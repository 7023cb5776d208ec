/*
 * Provides a double extension that formats a number in exponent notation, and a check that two
 * range tables match key by key within a tolerance.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// 数值比较、格式化
    /// </summary>
    public static class ValueValidate
    {
        /// <summary>
        /// 科学计数法，如 1.234E-05
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="digits">小数位数</param>
        /// <param name="expDigits">指数最少位数</param>
        public static string ScientificCountingMethod(this double value, int digits, int expDigits = 2)
        {
            // For digits 3 and expDigits 2 the format is 0.000E+00, so 0.00001234 gives 1.234E-05;
            // the invariant culture keeps a dot as the decimal separator.
            string format = "0." + new string('0', Math.Max(0, digits)) + "E+" + new string('0', Math.Max(1, expDigits));
            return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 两个量程表是否相同（键相同，值相差小于 1e-6）
        /// </summary>
        public static bool IsEquaDic(Dictionary<int, double> dic1, Dictionary<int, double> dic2)
        {
            // Two null tables count as equal, and one null against a non-null table counts as
            // different.
            if (dic1 == null || dic2 == null)
                return dic1 == dic2;
            if (dic1.Count != dic2.Count)
                return false;
            foreach (var item in dic1)
            {
                double value;
                // A difference of exactly 1e-6 still counts as equal.
                if (!dic2.TryGetValue(item.Key, out value) || Math.Abs(value - item.Value) > 1e-6)
                    return false;
            }
            return true;
        }
    }
}
