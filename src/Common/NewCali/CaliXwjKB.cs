/*
 * Holds the calibration coefficients of one segment, keyed by step type, range and segment. The AD
 * and DA values of K and B are stored as integers scaled by KScale.
 */
using System;

namespace Common.NewCali
{
    /// <summary>
    /// 下位机一段的校准系数
    /// </summary>
    [Serializable]
    public class CaliXwjKB
    {
        public CaliXwjKB() { }

        public CaliEnum.StepADTypes StepType { get; set; }
        public byte RangeIndex { get; set; }
        public byte SegIndex { get; set; }

        /// <summary>写入下位机的整型KB（K、B放大 KScale 倍）</summary>
        public IntKB IntAfterKB { get; set; } = new IntKB();

        public override string ToString()
        {
            // Indexes are stored from 0 but print from 1, so RangeIndex 0 and SegIndex 2 show R1
            // S3; an AD_K of 32768 means K = 1.0.
            return string.Format("{0} R{1} S{2} AD K={3} B={4} DA K={5} B={6}", CaliEnum.Text(StepType), RangeIndex + 1, SegIndex + 1,
                IntAfterKB.AD_K, IntAfterKB.AD_B, IntAfterKB.DA_K, IntAfterKB.DA_B);
        }
    }

    [Serializable]
    public class IntKB
    {
        public int AD_K { get; set; }
        public int AD_B { get; set; }
        public int DA_K { get; set; }
        public int DA_B { get; set; }
    }
}
