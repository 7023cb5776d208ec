/*
 * Converts between physical values (current, voltage, temperature) and AD/DA counts on a full
 * scale of 2^bits − 1, and keeps each box's cache of calibration K/B records. The four conversion
 * wrappers all go through ValueToCount or CountToValue, so the type names differ but the linear
 * mapping is the same. The K/B accessors for CV, CC, DV and DC build one string key from kind,
 * channel, range and segment, and reach box.dicChlKB through GetKB or SetKB under a lock on that
 * dictionary. GetKB creates and stores a default record the first time a key is asked for. Because
 * of that, the segment-point setters always write into a record that is kept in the dictionary.
 */
using System;

namespace Common.Cail.Calculate
{
    /// <summary>
    /// 码值与物理量换算、通道KB表
    /// 码值 = 物理量 / 量程 * (2^位数 - 1)；通道按 码值' = 码值 * K / 标准K + B 修正
    /// </summary>
    public static class BoxKBCalc
    {
        /// <summary>DA/AD位数：24位兼容的下位机为24位，其余16位</summary>
        public static int GetBitNum(CailBox box, CailEnum.DA_ADType type)
        {
            // The width comes only from the box's 24-bit compatibility flag: 24 when it is set,
            // otherwise 16. Every count conversion, the standard K and the B limit scale with this
            // width.
            return box.HighPrecision_24_Compatibility ? 24 : 16;
        }

        /// <summary>B值的移位位数（B以码值为单位，不移位）</summary>
        public static int GetBBitNum(CailBox box, CailEnum.DA_ADType type)
        {
            // A result of 0 means B is shifted by nothing, so it stays in raw counts.
            return 0;
        }

        /// <summary>标准K值（增益为1）</summary>
        public static int GetStandardKValue(CailBox box)
        {
            // Half of the full code range: 1<<15 = 32768 at 16 bits, 1<<23 = 8388608 at 24 bits.
            // GetKB gives a fresh record this value as its integer DA and AD gain.
            return 1 << (GetBitNum(box, CailEnum.DA_ADType.DA) - 1);
        }

        /// <summary>B值允许的最大绝对值：满码值的1/16</summary>
        public static int GetMaxJudgeBValue(CailBox box, CailEnum.DA_ADType type)
        {
            // 16 bits gives 1<<12 = 4096 and 24 bits gives 1<<20 = 1048576, which is 1/16 of
            // 2^bits.
            return 1 << (GetBitNum(box, type) - 4);
        }

        private static double FullCount(CailBox box, CailEnum.DA_ADType type)
        {
            // Largest count for the width: 65535 at 16 bits, 16777215 at 24 bits. It is never
            // zero, so dividing by it is always defined.
            return Math.Pow(2, GetBitNum(box, type)) - 1;
        }

        /// <summary>
        /// Current and voltage use the same proportional mapping; only the caller's choice of range
        /// differs.
        /// </summary>
        public static int CurrentFloatToLong(CailBox box, double value, double rangeVal, CailEnum.DA_ADType type)
        {
            return ValueToCount(box, value, rangeVal, type);
        }

        public static int VoltageFloatToLong(CailBox box, double value, double rangeVal, CailEnum.DA_ADType type)
        {
            return ValueToCount(box, value, rangeVal, type);
        }

        /// <summary>
        /// The type defaults to AD, because counts read back from a channel are sample values.
        /// </summary>
        public static double CurrentLongToFloat(CailBox box, double count, double rangeVal, CailEnum.DA_ADType type = CailEnum.DA_ADType.AD)
        {
            return CountToValue(box, count, rangeVal, type);
        }

        public static double VoltageLongToFloat(CailBox box, double count, double rangeVal, CailEnum.DA_ADType type = CailEnum.DA_ADType.AD)
        {
            return CountToValue(box, count, rangeVal, type);
        }

        /// <summary>温度码值换算，range为温度量程跨度</summary>
        public static double TempValueLongToDouble(CailBox box, double count, double rangeVal)
        {
            // Uses the same linear scale with the temperature span as the range, and always uses
            // the AD width.
            return CountToValue(box, count, rangeVal, CailEnum.DA_ADType.AD);
        }

        private static int ValueToCount(CailBox box, double value, double rangeVal, CailEnum.DA_ADType type)
        {
            // A zero range returns count 0, so the division below never runs with a zero divisor.
            if (rangeVal == 0) return 0;
            // Example: value 2.5, range 5, 16 bits gives 0.5 × 65535 = 32767.5. Math.Round rounds
            // a midpoint to the even number, so the result is 32768. A negative value gives a
            // negative count.
            return (int)Math.Round(value / rangeVal * FullCount(box, type));
        }

        private static double CountToValue(CailBox box, double count, double rangeVal, CailEnum.DA_ADType type)
        {
            // Inverse of ValueToCount without rounding. Example: count 32768, range 5, 16 bits
            // gives 32768 × 5 / 65535 ≈ 2.50004.
            return count * rangeVal / FullCount(box, type);
        }

        #region KB表
        /// <summary>
        /// Keys look like "CC_3_0_1" (kind_channel_range_segment). The method returns the stored
        /// instance, so changes made by callers go straight into the box's table.
        /// </summary>
        private static KBValue GetKB(CailBox box, string kind, int chlID, int range, int seg)
        {
            string key = kind + "_" + chlID + "_" + range + "_" + seg;
            lock (box.dicChlKB)
            {
                KBValue kb;
                if (!box.dicChlKB.TryGetValue(key, out kb))
                {
                    kb = new KBValue();
                    // A new record starts at unit gain: integer K is the standard K, float K is 1,
                    // and both B values stay 0.
                    kb.lDA_K = kb.lAD_K = GetStandardKValue(box);
                    kb.fDA_K = kb.fAD_K = 1;
                    box.dicChlKB[key] = kb;
                }
                return kb;
            }
        }

        /// <summary>
        /// The whole entry is replaced. Records fetched earlier by callers are no longer the ones
        /// in the table.
        /// </summary>
        private static void SetKB(CailBox box, string kind, int chlID, int range, int seg, KBValue kb)
        {
            lock (box.dicChlKB)
            {
                box.dicChlKB[kind + "_" + chlID + "_" + range + "_" + seg] = kb;
            }
        }

        /// <summary>
        /// All four kinds share one dictionary and are kept apart only by their "CV"/"CC"/"DV"/"DC"
        /// prefix.
        /// </summary>
        public static KBValue GetChlCVKBVal(CailBox box, int chlID, int range, int seg) { return GetKB(box, "CV", chlID, range, seg); }
        public static KBValue GetChlCCKBVal(CailBox box, int chlID, int range, int seg) { return GetKB(box, "CC", chlID, range, seg); }
        public static KBValue GetChlDVKBVal(CailBox box, int chlID, int range, int seg) { return GetKB(box, "DV", chlID, range, seg); }
        public static KBValue GetChlDCKBVal(CailBox box, int chlID, int range, int seg) { return GetKB(box, "DC", chlID, range, seg); }

        public static void SetChlCVKBVal(CailBox box, int chlID, int range, int seg, KBValue kb) { SetKB(box, "CV", chlID, range, seg, kb); }
        public static void SetChlCCKBVal(CailBox box, int chlID, int range, int seg, KBValue kb) { SetKB(box, "CC", chlID, range, seg, kb); }
        public static void SetChlDVKBVal(CailBox box, int chlID, int range, int seg, KBValue kb) { SetKB(box, "DV", chlID, range, seg, kb); }
        public static void SetChlDCKBVal(CailBox box, int chlID, int range, int seg, KBValue kb) { SetKB(box, "DC", chlID, range, seg, kb); }
        #endregion

        #region 分段高低点
        /// <summary>
        /// Each setter fetches through GetKB, creating a default record if none exists. The field
        /// is then written after the lock has been released.
        /// </summary>
        public static void SetCCKBDALowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCCKBVal(box, chlID, range, seg).nDALowPoint = count; }
        public static void SetCCKBDAHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCCKBVal(box, chlID, range, seg).nDAHighPoint = count; }
        public static void SetCCKBADLowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCCKBVal(box, chlID, range, seg).nADLowPoint = count; }
        public static void SetCCKBADHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCCKBVal(box, chlID, range, seg).nADHighPoint = count; }

        public static void SetDCKBDALowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDCKBVal(box, chlID, range, seg).nDALowPoint = count; }
        public static void SetDCKBDAHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDCKBVal(box, chlID, range, seg).nDAHighPoint = count; }
        public static void SetDCKBADLowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDCKBVal(box, chlID, range, seg).nADLowPoint = count; }
        public static void SetDCKBADHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDCKBVal(box, chlID, range, seg).nADHighPoint = count; }

        public static void SetCVKBDALowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCVKBVal(box, chlID, range, seg).nDALowPoint = count; }
        public static void SetCVKBDAHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCVKBVal(box, chlID, range, seg).nDAHighPoint = count; }
        public static void SetCVKBADLowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCVKBVal(box, chlID, range, seg).nADLowPoint = count; }
        public static void SetCVKBADHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlCVKBVal(box, chlID, range, seg).nADHighPoint = count; }

        public static void SetDVKBDALowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDVKBVal(box, chlID, range, seg).nDALowPoint = count; }
        public static void SetDVKBDAHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDVKBVal(box, chlID, range, seg).nDAHighPoint = count; }
        public static void SetDVKBADLowPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDVKBVal(box, chlID, range, seg).nADLowPoint = count; }
        public static void SetDVKBADHighPoint(CailBox box, int chlID, int range, int seg, int count) { GetChlDVKBVal(box, chlID, range, seg).nADHighPoint = count; }
        #endregion
    }
}
