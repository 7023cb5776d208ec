/*
 * Plain data for calibration segments and precision points. Each CaliSegm gives a segment's low
 * and high points both as a share of range and as an absolute value. CaliSegmGather keeps a list
 * of them with a selectValueWay that defaults to ByValueRatio. CaliSegmParamValue carries resolved
 * low/high values in base units with the segment id. PrecisionPoint and SubPrecisionPoint do the
 * same for precision points, the latter once per TaskId.
 */
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 设备调整的一个分段（按量程比例或绝对值给出高低点）
    /// </summary>
    public class CaliSegm
    {
        public CailEnum.CaliStype sType;
        /// <summary>量程号，从1开始</summary>
        public int RangeID = 1;
        public int SegmID;
        public bool IsSelect = true;
        /// <summary>低点占量程的百分比</summary>
        public double lowValueRatio;
        public double HighValueRatio;
        /// <summary>绝对值：电压V，电流mA</summary>
        public double lowValue;
        public double HighValue;
    }

    /// <summary>
    /// 分段设置（按下位机分段数各一组）
    /// </summary>
    public class CaliSegmGather
    {
        public List<CaliSegm> listCaliSegm = new List<CaliSegm>();
        public CailEnum.SelectValueWay selectValueWay = CailEnum.SelectValueWay.ByValueRatio;
    }

    /// <summary>
    /// 分段的高低点（基本单位）
    /// </summary>
    public class CaliSegmParamValue
    {
        public double Low;
        public double High;
        public int SegmID;
    }

    /// <summary>
    /// 精度点
    /// </summary>
    public class PrecisionPoint
    {
        public CaliType.eStepType CaliStepType;
        public bool IsSelect = true;
        /// <summary>量程号，从1开始</summary>
        public int nRangeID = 1;
        /// <summary>占量程百分比</summary>
        public double dProportion;
        /// <summary>绝对值：电压V，电流mA，温度℃</summary>
        public double dValue;
    }

    /// <summary>
    /// 子任务的精度点设置
    /// </summary>
    public class SubPrecisionPoint
    {
        public int TaskId;
        public bool IsDefault = true;
        public CailEnum.SelectType precisionSelectType = CailEnum.SelectType.Default;
        public CailEnum.SelectValueWay precisionSelectValueWayCustom = CailEnum.SelectValueWay.ByValueRatio;
        /// <summary>
        /// A new instance has IsDefault true, precisionSelectType Default and an empty custom list;
        /// the list does not prevent duplicate points.
        /// </summary>
        public List<PrecisionPoint> listPrecisionPointCustom = new List<PrecisionPoint>();
    }
}
