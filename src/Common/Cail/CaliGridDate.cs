/*
 * One calibration grid row: a point for one channel, type and range, carrying set, released, shown
 * and meter values, sample lists, timing and error state. Channel, device and IP are read through
 * caliChl and become 0 or empty when links are missing. The row builds several string keys in
 * different field orders, used for precision points, equipment-adjust segments and export
 * grouping, so keys from different methods must not be mixed.
 */
using System;
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 校准表格的一行：一个通道一个类型一个量程的一个点
    /// </summary>
    public class CaliGridDate
    {
        public CaliGridDate() { }

        public CaliChannel caliChl;
        public CailBox toolBox;
        public CailBox multiBox;
        public int nRangeIndex;
        public int segIndex;
        public int precIndex;
        public byte byCaliType;
        public CaliType.eStepType RowType;
        public PointLoc loc;
        /// <summary>量程值（基本单位）</summary>
        public double dRangeVal;
        /// <summary>
        /// Converts the base-unit range to its display unit by way of the calibration type.
        /// </summary>
        public double nRangeVal { get { return CaliType.byCaliTypeDisplayValue(byCaliType, dRangeVal); } }
        /// <summary>设定值（基本单位）</summary>
        public double SetValue;
        public double SetValue_Low;
        /// <summary>下发给通道的值</summary>
        public double ActualReleaseValue;
        public CaliWorkType.WorkProcessType cmdMode;

        public double ShowValue;
        public double MeterValue;
        public double VolSampleValue;
        public double AuxVolSampleValue;
        public double CurrSampleValue;
        /// <summary>
        /// The collections start empty so sampling code can add to them without creating them
        /// first.
        /// </summary>
        public List<double> listshowValue = new List<double>();
        public List<double> listMeterValue = new List<double>();
        public List<double> listshowValue_ALDETOR_CV = new List<double>();
        public List<double> listMeterValue_ALDETOR_CV = new List<double>();
        public List<double> listshowValue_ALDETOR_CC = new List<double>();
        public List<double> listMeterValue_ALDETOR_CC = new List<double>();
        public Dictionary<int, double> DicChlId2Value = new Dictionary<int, double>();
        public Dictionary<int, double> DicChlIdCurrValue = new Dictionary<int, double>();

        public DateTime StartTime;
        public DateTime EndTime;
        public bool bError;
        public string strErr = string.Empty;
        public short err_code;
        public byte cali_action;
        public int cali_count;
        public bool IsMoreSampling;
        public double Temperature;
        public double Humidity;

        public int ChlID { get { return caliChl == null ? 0 : caliChl.ChlID; } }
        /// <summary>下位机号</summary>
        public int Dev { get { return caliChl == null ? 0 : caliChl.xwjID; } }
        /// <summary>
        /// Empty when the channel, its box or the box's device is missing.
        /// </summary>
        public string IP { get { return caliChl == null || caliChl.Box == null || caliChl.Box.dev == null ? string.Empty : caliChl.Box.dev.IP; } }
        /// <summary>子任务ID→点号</summary>
        public Dictionary<long, int> DicCaliTaskPoint = new Dictionary<long, int>();

        /// <summary>精度点的键：通道_类型_量程_点序号</summary>
        public string AutoPrecToString()
        {
            // Order is channel, type, range, point; the equipment-adjust key puts range before
            // type.
            return string.Format("{0}_{1}_{2}_{3}", caliChl, byCaliType, nRangeIndex, precIndex);
        }

        /// <summary>设备调整分段的键：通道_量程_类型_分段（与EquipAdjust拼出的相同）</summary>
        public string EquipAdjustToString()
        {
            return string.Format("{0}_{1}_{2}_{3}", caliChl, nRangeIndex, byCaliType, segIndex);
        }

        public string EquipAdjustToString_PointLoc()
        {
            // The point location is appended through its ToString, which separates the low and
            // high point of one segment.
            return EquipAdjustToString() + "_" + loc;
        }

        /// <summary>导出汇总的分组键：IP_下位机_通道</summary>
        public string CaliGridDateText()
        {
            // Rows from the same IP, device and channel share this key.
            return string.Format("{0}_{1}_{2}", IP, Dev, ChlID);
        }

        public override string ToString()
        {
            // String use of a row gives its precision-point key.
            return AutoPrecToString();
        }
    }
}
