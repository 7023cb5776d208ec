/*
 * Plain data classes describing reference instruments. They cover a digital meter's specification,
 * its per-NPLC noise terms and certificates, and a shunt's specification with certificates per
 * current range. Nothing here computes. The classes carry values with defaults such as a coverage
 * factor of 2, a 23 ℃ calibration temperature, and empty strings and lists, so members absent from
 * a file keep non-null values. ResisMeterInfo bundles one description of each kind.
 */
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 证书不确定度的表示：Urel 为相对值（万用表 %，分流器 ppm），U 为绝对值（V / Ω）
    /// </summary>
    public enum UncType
    {
        Urel = 0,
        U = 1,
    }

    /// <summary>
    /// 数字万用表技术指标（devinfo/*.dinfo，JSON）
    /// </summary>
    public class DigitalMeterDevInfo
    {
        public string Model = "";
        /// <summary>技术指标的包含因子</summary>
        public double KFactor = 2;
        /// <summary>温度允许偏离校准温度的范围 ℃</summary>
        public double DeltaTCal = 5;
        /// <summary>
        /// A second allowed temperature deviation alongside DeltaTCal; both default to 5 ℃.
        /// </summary>
        public double DeltaTCal_Cur = 5;
        /// <summary>指标单位：true 为 ppm，false 为 %</summary>
        public bool UnitIsPPM = true;
        public List<UncDCVItem> UncDCV = new List<UncDCVItem>();
        public List<VoltNPLCItem> VoltNPLC = new List<VoltNPLCItem>();
        public List<CurNPLCItem> CurNPLC = new List<CurNPLCItem>();
        /// <summary>校准证书</summary>
        public List<MeterCalInfo> lCalInfo = new List<MeterCalInfo>();
    }

    /// <summary>
    /// 直流电压档指标：读数项、量程项、温度系数（每℃）
    /// </summary>
    public class UncDCVItem
    {
        public double Range;
        /// <summary>分辨力 V</summary>
        public double Resolution;
        /// <summary>
        /// The units of the reading and range terms follow UnitIsPPM on the owning
        /// DigitalMeterDevInfo.
        /// </summary>
        public double Reading;
        public double RangeV;
        /// <summary>固定项 V</summary>
        public double Fixation;
        public double ReadingT;
        public double RangeT;
        public double ReadingT_ACAL;
        public double RangeT_ACAL;
    }

    /// <summary>
    /// 积分时间（NPLC）引入的噪声附加项
    /// </summary>
    public class VoltNPLCItem
    {
        /// <summary>
        /// Value is the NPLC setting this row applies to; the remaining fields are the voltage
        /// terms for that setting.
        /// </summary>
        public double Value;
        public double DCVResSubtractor;
        public double DCVReadUnc;
        public double DCVUncAdder;
        public double DCVFixation;
    }

    /// <summary>
    /// The current counterpart of VoltNPLCItem, with DCI fields in the same roles.
    /// </summary>
    public class CurNPLCItem
    {
        public double Value;
        public double DCIResSubtractor;
        public double DCIReadUnc;
        public double DCIUncAdder;
        public double DCIFixation;
    }

    /// <summary>
    /// 万用表校准证书
    /// </summary>
    public class MeterCalInfo
    {
        public string Model = "";
        public string AssetNumber = "";
        public string SerialNumber = "";
        public string Certifiedby = "";
        public string CertificateNumber = "";
        public string DueDate = "";
        /// <summary>证书包含因子</summary>
        public double KFactor = 2;
        /// <summary>校准温度 ℃</summary>
        public double Tcal = 23;
        /// <summary>
        /// Selects how CUncV in the lists below is read: relative for Urel, absolute for U.
        /// </summary>
        public UncType UncType = UncType.Urel;
        public List<CUncItem> CUncDCV = new List<CUncItem>();
        public List<CUncItem> CUncDCC = new List<CUncItem>();
    }

    public class CUncItem
    {
        public double Range;
        public double CUncV;
    }

    /// <summary>
    /// 分流器技术指标（devinfo/*.rinfo，JSON）
    /// </summary>
    public class ResisDevInfo
    {
        public string Model = "";
        public double KFactor = 2;
        public double DeltaTCal = 5;
        /// <summary>功率系数取法："Direct" 或其他</summary>
        public string PowerCoMethod = "Direct";
        public List<UncRItem> UncR = new List<UncRItem>();
        /// <summary>校准证书（按电流档）</summary>
        public List<ResisCalInfo> lCalInfo = new List<ResisCalInfo>();
    }

    /// <summary>
    /// 分流器指标（ppm）：年稳定性、温度系数（每℃）、功率系数（满电流时）
    /// </summary>
    public class UncRItem
    {
        public double Range;
        /// <summary>
        /// Spelled Stablity as stored; renaming it would change the JSON member name that is read.
        /// </summary>
        public double Stablity;
        public double TempCo;
        public double PowerCo;
    }

    /// <summary>
    /// 分流器校准证书
    /// </summary>
    public class ResisCalInfo
    {
        public string Model = "";
        public string AssetNumber = "";
        public string SerialNumber = "";
        public string Certifiedby = "";
        public string CertificateNumber = "";
        public string DueDate = "";
        public double KFactor = 2;
        /// <summary>实测阻值 Ω</summary>
        public double MeasureR;
        public double Tcal = 23;
        /// <summary>额定电流 A</summary>
        public double Range;
        /// <summary>证书不确定度 ppm</summary>
        public double CUncR;
        public UncType UncType = UncType.Urel;
    }

    /// <summary>
    /// 标准器信息（CaliSystemConfig.listResisMeterInfo）
    /// </summary>
    public class ResisMeterInfo
    {
        /// <summary>
        /// digitalMeterDevInfo and resisDevInfo have no initializer and stay null unless set, so a
        /// reader must check the one it uses.
        /// </summary>
        public bool bResisMeter;
        public DigitalMeterDevInfo digitalMeterDevInfo;
        public ResisDevInfo resisDevInfo;
    }
}
