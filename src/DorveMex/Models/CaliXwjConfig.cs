/*
 * Holds the target settings for one lower-level box and reports which ticked settings differ from
 * that box. The box constructor copies the box's current values as the starting point. The UI then
 * edits them, with the two dictionaries exposed through VoltRange and CurrRanges. NeedModify
 * compares against a box and lists only items that are both in ListSelect and different from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using Common.BramedorCalculation;
using Common.NewCali;

namespace DorveMex.Models
{
    /// <summary>
    /// 下位机目标配置：勾选的项与下位机不同时才修改
    /// </summary>
    public class CaliXwjConfig
    {
        public enum ConfTypes
        {
            EddyBoxNum,
            VoltRange,
            CurrRangeNum,
            CurrRange,
            VoltSectionNum,
            CurrSectionNum,
            MainXwjSet,
            ToolChlSet,
            AuxTempType,
        }

        public CaliXwjConfig() { }

        /// <summary>
        /// 以下位机当前配置为初值
        /// </summary>
        public CaliXwjConfig(CaliXwjBox box)
        {
            BoxID = box.XwjID;
            // New dictionaries are created so that editing this config does not alter the box's
            // own range tables. Current ranges start from the charge table only.
            DicVoltRange = new Dictionary<int, double>(box.DicVoltRange);
            CurrRangeNum = box.CurrRangeNum;
            DicCurrRange = new Dictionary<int, double>(box.DicChgCurrRange);
            VoltSegNum = box.VoltSegNum;
            CurrSegNum = box.CurrSegNum;
            SampleRate = box.SampleRate;
            DvSupport = box.DvSupport;
            ChlCount = box.LogicChlNum;
            LogicStart = box.LogicStart;
            ToolLogicChlNum = box.ToolLogicChlNum;
            TempType = box.TempType;
        }

        /// <summary>勾选要修改的项</summary>
        public List<ConfTypes> ListSelect { get; set; } = new List<ConfTypes>();

        public int BoxID { get; set; }
        /// <summary>电压范围：键0</summary>
        [Browsable(false)]
        public Dictionary<int, double> DicVoltRange { get; set; } = new Dictionary<int, double>();
        public byte CurrRangeNum { get; set; }
        /// <summary>电流范围：量程序号→满量程</summary>
        [Browsable(false)]
        public Dictionary<int, double> DicCurrRange { get; set; } = new Dictionary<int, double>();

        /// <summary>界面编辑：电压范围(V)</summary>
        public double VoltRange
        {
            // A missing key 0 reads as 0. Setting adds or overwrites key 0 and leaves any other
            // keys alone.
            get { return DicVoltRange.ContainsKey(0) ? DicVoltRange[0] : 0; }
            set { DicVoltRange[0] = value; }
        }

        /// <summary>界面编辑：各电流量程(A)，以;分隔</summary>
        public string CurrRanges
        {
            // Values are sorted by key and joined with ";", so {1: 1, 0: 10} reads as "10;1".
            get { return string.Join(";", DicCurrRange.OrderBy(f => f.Key).Select(f => f.Value)); }
            // Keys are reassigned by position from 0, so "5;0.5" gives {0: 5, 1: 0.5}. Parsing
            // uses the current culture. An empty part, such as one from a trailing ";", or any
            // non-number makes double.Parse throw, and the old dictionary stays.
            set { DicCurrRange = value.Split(';').Select((f, i) => new { i, v = double.Parse(f) }).ToDictionary(f => f.i, f => f.v); }
        }
        public int VoltSegNum { get; set; }
        public int CurrSegNum { get; set; }
        public int SampleRate { get; set; }
        public byte DvSupport { get; set; }
        public byte ChlCount { get; set; }
        public int LogicStart { get; set; }
        public ushort ToolLogicChlNum { get; set; }
        public CaliEnum.TempComponentTypes TempType { get; set; }

        /// <summary>
        /// 勾选且与下位机不同的项
        /// </summary>
        public List<ConfTypes> NeedModify(CaliXwjBox box)
        {
            var result = new List<ConfTypes>();
            // With an empty ListSelect every check fails and the result is empty.
            if (ListSelect.Contains(ConfTypes.EddyBoxNum) && BoxID != box.XwjID)
                result.Add(ConfTypes.EddyBoxNum);

            // The box's largest voltage range is compared with key 0. A box with no voltage ranges
            // always counts as different, while a config without key 0 never lists VoltRange.
            if (ListSelect.Contains(ConfTypes.VoltRange) && DicVoltRange.ContainsKey(0)
                && !(box.DicVoltRange.Count > 0 && CalRange.DoubleEquals(box.DicVoltRange.Values.Max(), DicVoltRange[0])))
                result.Add(ConfTypes.VoltRange);

            if (ListSelect.Contains(ConfTypes.CurrRangeNum) && box.CurrRangeNum != CurrRangeNum)
                result.Add(ConfTypes.CurrRangeNum);

            if (ListSelect.Contains(ConfTypes.CurrRange))
            {
                // Equality is judged by ValueValidate.IsEquaDic against the charge table, and also
                // against the discharge table unless the box is a CaliTool.
                if (!ValueValidate.IsEquaDic(DicCurrRange, box.DicChgCurrRange)
                    || (box.XwjType != CaliEnum.XwjTypes.CaliTool && !ValueValidate.IsEquaDic(DicCurrRange, box.DicDisChgCurrRange)))
                    result.Add(ConfTypes.CurrRange);
            }

            if (ListSelect.Contains(ConfTypes.VoltSectionNum) && box.VoltSegNum != VoltSegNum)
                result.Add(ConfTypes.VoltSectionNum);

            if (ListSelect.Contains(ConfTypes.CurrSectionNum) && box.CurrSegNum != CurrSegNum)
                result.Add(ConfTypes.CurrSectionNum);

            // ChlCount is compared with the box's LogicChlNum. LogicStart is also checked for
            // ToolChlSet, so a difference there can list both items when both are ticked.
            if (ListSelect.Contains(ConfTypes.MainXwjSet)
                && (SampleRate != box.SampleRate || DvSupport != box.DvSupport || LogicStart != box.LogicStart || ChlCount != box.LogicChlNum))
                result.Add(ConfTypes.MainXwjSet);

            if (ListSelect.Contains(ConfTypes.ToolChlSet)
                && (LogicStart != box.LogicStart || ToolLogicChlNum != box.ToolLogicChlNum))
                result.Add(ConfTypes.ToolChlSet);

            if (ListSelect.Contains(ConfTypes.AuxTempType) && TempType != box.TempType)
                result.Add(ConfTypes.AuxTempType);

            return result;
        }
    }
}
