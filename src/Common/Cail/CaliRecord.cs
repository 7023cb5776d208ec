/*
 * Holds record-related types: a class with no members, the low/high point enum where each value
 * has two names, and a low/high pair of grid dates.
 */
namespace Common.Cail
{
    /// <summary>
    /// 校准记录用的定义
    /// </summary>
    public class CaliRecord
    {
    }

    /// <summary>调整分段的高低点</summary>
    public enum PointLoc
    {
        LowPoint = 0,
        POINT_LOW = LowPoint,
        HighPoint = 1,
        POINT_HIGH = HighPoint,
    }

    /// <summary>
    /// 手动设备调整的高低两点
    /// </summary>
    public class ManualEquipAdjustData
    {
        public CaliGridDate lowCaliDate;
        public CaliGridDate highCaliDate;
    }
}
