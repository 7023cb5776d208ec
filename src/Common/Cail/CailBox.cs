/*
 * Describes one lower-level unit on a Device: its identity, channel counts, range tables,
 * calibration history and tool settings. BoxCalc reads the range dictionaries and tool fields.
 * dicChlKB and dicCaliTaskID hold per-channel results under composite string keys. CaliTimeEx
 * formats the 6-byte calibration timestamps.
 */
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 下位机（校准箱），也用于工装、万用表、温度仪等节点
    /// </summary>
    public class CailBox
    {
        /// <summary>
        /// Sets only the identity; every other member keeps its default until it is filled in.
        /// </summary>
        public CailBox(DevType.type devType, ushort devId, int xwjId, Device dev)
        {
            DevType = devType;
            DevID = devId;
            xwjID = xwjId;
            this.dev = dev;
        }

        public DevType.type DevType { get; set; }
        public ushort DevID { get; set; }
        public int xwjID { get; set; }
        public Device dev { get; set; }

        /// <summary>
        /// A public field, so boxType is read-only only through the property.
        /// </summary>
        public CailEnum.BoxType _boxType = CailEnum.BoxType.unknow;
        public CailEnum.BoxType boxType { get { return _boxType; } }

        /// <summary>下位机在中位机上的序号（占用时的键）</summary>
        public int XwjIndex { get { return xwjID; } }
        public int LogicChannelNum { get; set; }
        public byte FuncSet { get; set; }

        /// <summary>下位机信息</summary>
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// An empty array rather than null, so callers can read Length without a null check.
        /// </summary>
        public byte[] UniqueGUID { get; set; } = new byte[0];
        public string strVerStr { get; set; } = string.Empty;
        public int LogicStart { get; set; }
        /// <summary>
        /// In an unchecked context the cast truncates, so LogicChannelNum 300 becomes 44.
        /// </summary>
        public byte btLogicChlNum { get { return (byte)LogicChannelNum; } }
        public byte DesignChlNum { get; set; }
        public ushort ToolLogicChlNum { get; set; }
        public ushort ToolDesignChlNum { get; set; }
        public int SampleRate { get; set; }
        public CailEnum.AuxTempType TempType { get; set; }
        public bool IsZeroPointCaliSuccess { get; set; }
        /// <summary>设备语言：0中文 其他英文</summary>
        public byte Language { get; set; }
        /// <summary>自检结果</summary>
        public bool NormalFlag { get; set; } = true;
        public string AbnormalString { get; set; } = string.Empty;
        /// <summary>DV/DC的KB取自CV/CC</summary>
        public bool DVCopyCV { get; set; }
        public bool DCCopyCC { get; set; }

        public string DeviceLanguageIsChinese()
        {
            // Any non-zero Language value reports "EN".
            return Language == 0 ? "CN" : "EN";
        }

        /// <summary>工装信息</summary>
        public Modbus.Device.ModbusIpMaster ModbusMaster { get; set; }
        /// <summary>多量程工装：量程→通道→分流器阻值</summary>
        public Dictionary<int, Dictionary<int, double>> DicChlSplitFlowList = new Dictionary<int, Dictionary<int, double>>();
        public CailEnum.eToolRangeType RangeType { get; set; }
        public uint SoftVer { get; set; }
        public double SplitFlow { get; set; }
        public bool MutiChlTool { get; set; }
        public bool ToolSupportSpecPower { get; set; }
        public byte SwitchTool_caliType { get; set; }
        public int toolTempChlID { get; set; }
        /// <summary>直连万用表IP / 温度仪IP</summary>
        public string conMultIP { get; set; } = string.Empty;
        public string conTempIP { get; set; } = string.Empty;

        /// <summary>量程表：量程序号→满量程（基本单位）</summary>
        public Dictionary<int, double> CCRangeHigh = new Dictionary<int, double>();
        public Dictionary<int, double> CVRangeHigh = new Dictionary<int, double>();
        public Dictionary<int, double> DCRangeHigh = new Dictionary<int, double>();
        public Dictionary<int, double> TempRangeHigh = new Dictionary<int, double>();
        public Dictionary<int, double> TempRangeLow = new Dictionary<int, double>();
        public int CurrRangeNum { get; set; }
        public int VoltRangeNum { get; set; }
        public int CurrPeriodNumber { get; set; }
        public int VoltPeriodNumber { get; set; }

        /// <summary>1 = 支持DV</summary>
        public byte ByteDVSupport { get; set; } = 1;
        public bool HighPrecision_24_Compatibility { get; set; }
        public bool HighPrecision_24 { get; set; }
        /// <summary>16位兼容版本</summary>
        public bool HighPrecVer { get; set; }
        public bool ReverseCalibrationStatus { get; set; }
        public bool ReducedXwjDateContent { get; set; }

        /// <summary>校准过程信息</summary>
        public byte[] CaliTime = new byte[6];
        public byte[] FirstCaliTime = new byte[6];
        /// <summary>KB修改次数</summary>
        public int KBChangeTime { get; set; }
        public uint CaliSoftVer { get; set; }
        public uint ToolSoftVer { get; set; }
        public string CaliPerson { get; set; } = string.Empty;

        /// <summary>MES校准任务：键 "IP_xwj[_chl]"</summary>
        public Dictionary<string, long> dicCaliTaskID = new Dictionary<string, long>();

        /// <summary>通道KB表：键 类型_通道_量程_分段</summary>
        public Dictionary<string, Calculate.KBValue> dicChlKB = new Dictionary<string, Calculate.KBValue>();

        public override string ToString()
        {
            // With dev null, DevID 3 and xwjID 2, this gives "-3-2".
            return (dev == null ? string.Empty : dev.IP) + "-" + DevID + "-" + xwjID;
        }
    }
}

namespace Common.Cail
{
    public static class CaliTimeEx
    {
        /// <summary>校准时间 byte[6]{年,月,日,时,分,秒} 转 "20YY-MM-DD hh:mm:ss"</summary>
        public static string GetDateString(this byte[] t)
        {
            // A null or short array yields an empty string instead of throwing.
            if (t == null || t.Length < 6) return string.Empty;
            // The year byte is an offset after "20". Each byte is padded to two digits, but a byte
            // above 99 prints three, so year 123 gives "20123".
            return string.Format("20{0:D2}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", t[0], t[1], t[2], t[3], t[4], t[5]);
        }
    }
}
