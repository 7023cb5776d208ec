/*
 * Models one calibration box on a device and holds its identity, ranges, segment counts, shunt
 * values and KB coefficients per channel. Dev supplies the device type, ID and IP, and ToString
 * names the box by that IP together with XwjID. The dictionaries per channel are indexed from 0,
 * which is how CaliChannel reads them with ChlID - 1. The step-type helpers choose, by box type,
 * which segment codes a voltage or current segment change covers.
 */
using System;
using System.Collections.Generic;

namespace Common.NewCali
{
    /// <summary>
    /// 下位机（寻位机）：校准箱、辅助箱、工装、万用表箱
    /// </summary>
    public class CaliXwjBox
    {
        /// <summary>整型K的放大倍数：K=1 写作 KScale</summary>
        public const int KScale = 1 << 15;

        /// <summary>
        /// dev is stored as given. DevType and DevID read through it and need it non-null, while
        /// ToString tolerates null.
        /// </summary>
        public CaliXwjBox(Device dev, int xwjID, int xwjIndex)
        {
            Dev = dev;
            XwjID = xwjID;
            XwjIndex = xwjIndex;
        }

        public Device Dev { get; private set; }
        public DevType.type DevType { get { return Dev.DevType; } }
        public ushort DevID { get { return Dev.DevID; } }
        /// <summary>箱号</summary>
        public int XwjID { get; set; }
        /// <summary>在中位机上的序号（占用时的键）</summary>
        public int XwjIndex { get; private set; }

        #region 基本信息
        public CaliEnum.XwjTypes XwjType { get; set; }
        public int ChlCount { get; set; }
        public int LogicStart { get; set; }
        public byte DesignChlNum { get; set; }
        public byte VoltRangeNum { get; set; }
        public byte CurrRangeNum { get; set; }
        public uint SoftwareVer { get; set; }
        /// <summary>
        /// Defaults to 8 zero bytes; GetGuidStr turns the array into hex.
        /// </summary>
        public byte[] GUID { get; set; } = new byte[8];
        /// <summary>工装类型/量程类型</summary>
        public byte ToolOrRangType { get; set; }
        /// <summary>
        /// SpecialFun has no initializer, so it stays null until set; FixedInfo, by contrast,
        /// starts as an empty object.
        /// </summary>
        public CaliXwjSpecialFun SpecialFun { get; set; }
        public CaliXwjFixedInfo FixedInfo { get; set; } = new CaliXwjFixedInfo();
        public byte SwitchToolCaliType { get; set; }
        #endregion

        #region 量程、分段、配置
        /// <summary>电压量程：量程序号→满量程(V)</summary>
        public Dictionary<int, double> DicVoltRange { get; set; } = new Dictionary<int, double>();
        /// <summary>充电电流量程：量程序号→满量程(A)</summary>
        public Dictionary<int, double> DicChgCurrRange { get; set; } = new Dictionary<int, double>();
        /// <summary>放电电流量程：量程序号→满量程(A)</summary>
        public Dictionary<int, double> DicDisChgCurrRange { get; set; } = new Dictionary<int, double>();
        public int VoltSegNum { get; set; }
        public int CurrSegNum { get; set; }
        public int SampleRate { get; set; }
        public byte DvSupport { get; set; }
        public byte LogicChlNum { get; set; }
        public ushort ToolLogicChlNum { get; set; }
        public ushort ToolDesignChlNum { get; set; }
        public CaliEnum.TempComponentTypes TempType { get; set; }
        /// <summary>辅助温度偏移（8通道，0.1℃）</summary>
        public short[] AuxTempOffset { get; set; } = new short[8];
        /// <summary>箱体温度(℃)</summary>
        public double Temperature { get; set; }
        #endregion

        #region 分流器与KB
        public double SplitFlow { get; set; }
        /// <summary>通道序号(0起)→量程序号→分流阻值(Ω)</summary>
        public Dictionary<int, Dictionary<int, double>> DicChlSplitFlowList { get; set; } = new Dictionary<int, Dictionary<int, double>>();
        /// <summary>通道序号(0起)→各段KB</summary>
        public Dictionary<int, List<CaliXwjKB>> DicChlKB { get; set; } = new Dictionary<int, List<CaliXwjKB>>();
        #endregion

        #region 校准信息
        public byte[] CaliTime { get; set; } = new byte[6];
        public uint CaliSoftVer { get; set; }
        public uint ToolSoftVer { get; set; }
        public string CaliPerson { get; set; } = string.Empty;
        #endregion

        #region 序列号
        public string SerialNumber { get; set; } = string.Empty;
        public bool NormalFlag { get; set; } = true;
        public string AbnormalString { get; set; } = string.Empty;
        #endregion

        public string GetGuidStr()
        {
            // BitConverter writes uppercase hex pairs joined by hyphens, and Replace removes the
            // hyphens. So 8 bytes give 16 characters, and bytes 0x01, 0xAB start the text as 01AB.
            return BitConverter.ToString(GUID).Replace("-", "");
        }

        /// <summary>
        /// 下位机自带界面语言时序列号由下位机给出
        /// </summary>
        public bool HasInterfaceLang()
        {
            // Returns false when FixedInfo has been set to null. Otherwise only bit 0 of FuncSet
            // matters, so FuncSet 0x03 gives true and 0x02 gives false.
            return FixedInfo != null && (FixedInfo.FuncSet & 0x01) != 0;
        }

        /// <summary>
        /// Returns KScale, 32768, the integer that stands for K = 1.0; K = 1.5 would be 49152.
        /// </summary>
        public int GetStandardKValue()
        {
            return KScale;
        }

        /// <summary>
        /// 修改电压分段时的段类型
        /// </summary>
        public List<CaliEnum.StepADTypes> GetVoltStepADTypes()
        {
            // Main boxes change both charge and discharge voltage segments (codes 2, 3, 6, 7); any
            // other type changes only discharge voltage (codes 6, 7).
            if (XwjType == CaliEnum.XwjTypes.Main)
            {
                return new List<CaliEnum.StepADTypes>() { CaliEnum.StepADTypes.VoltFactor, CaliEnum.StepADTypes.AdVoltFactor,
                    CaliEnum.StepADTypes.DisVoltFactor, CaliEnum.StepADTypes.AdDisVoltFactor };
            }
            return new List<CaliEnum.StepADTypes>() { CaliEnum.StepADTypes.DisVoltFactor, CaliEnum.StepADTypes.AdDisVoltFactor };
        }

        /// <summary>
        /// 修改电流分段时的段类型
        /// </summary>
        public List<CaliEnum.StepADTypes> GetCurrStepADTypes()
        {
            // Gives the same four current codes (0, 1, 4, 5) for every box type; each call returns
            // a new list the caller may change.
            return new List<CaliEnum.StepADTypes>() { CaliEnum.StepADTypes.CurrFactor, CaliEnum.StepADTypes.AdCurrFactor,
                CaliEnum.StepADTypes.DisCurrFactor, CaliEnum.StepADTypes.AdDisCurrFactor };
        }

        public override string ToString()
        {
            // A null Dev leaves an empty prefix, giving -3 for box 3.
            return (Dev == null ? string.Empty : Dev.IP) + "-" + XwjID;
        }
    }

    /// <summary>
    /// 下位机特殊功能
    /// </summary>
    public class CaliXwjSpecialFun
    {
        public bool IsZeroPointCaliSuccess { get; set; }
        /// <summary>降容下位机（只存一组校准数据）</summary>
        public bool IsReducedXwjDateContent { get; set; }
        public bool IsMutiChlTool { get; set; }
        /// <summary>反接校准</summary>
        public bool ReverseStatus { get; set; }
    }

    /// <summary>
    /// 下位机固有信息
    /// </summary>
    public class CaliXwjFixedInfo
    {
        /// <summary>功能设置位：bit0 下位机界面语言</summary>
        public byte FuncSet { get; set; }
    }
}
