/*
 * Plain settings types: export entries, certificate template data, laboratory information, the
 * chosen calibration types, temperature table rows, upload step names, and lower-machine
 * configuration edits. boxModifyconfig carries the new values, and its listBoxConfig names which
 * eboxConfig items to apply.
 */
using System;
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 一项导出设置
    /// </summary>
    public class ExConfigpItem
    {
        /// <summary>
        /// New export entries start selected, exporting Excel with the NoCali template.
        /// </summary>
        public bool IsSelect = true;
        public CailEnum.CaliTestType caliTestType;
        public CailEnum.eExportType exportType = CailEnum.eExportType.Excel;
        public CailEnum.CustomExpTemplate customExpTemplate = CailEnum.CustomExpTemplate.NoCali;
        /// <summary>目录，可含 {变量}</summary>
        public string dirName = string.Empty;
        /// <summary>文件名（不含后缀），可含 {变量}</summary>
        public string fileName = string.Empty;
    }

    /// <summary>
    /// 证书模板（错表统一版）信息
    /// </summary>
    public class ExperTemplInfo_C
    {
        public string strReportNo = string.Empty;
        public string strEquipmentNo = string.Empty;
        public string strModelType = string.Empty;
        public string strPosition = string.Empty;
        public string strCaliPerson = string.Empty;
        public string strCheckPerson = string.Empty;
        /// <summary>
        /// Both dates are taken when the object is built; expiry is one year after the calibration
        /// date.
        /// </summary>
        public DateTime strCaliDate = DateTime.Now;
        public DateTime strExpiryDate = DateTime.Now.AddYears(1);
        public string MultiMeterName = string.Empty;
        public string MultiMeterNo = string.Empty;
        public string MultiMeterCertNo = string.Empty;
        /// <summary>"日期 时间"</summary>
        public string MultiMeterExpiryDate = string.Empty;
        public string CurrSensorName = string.Empty;
        public string CurrSensorNo = string.Empty;
        public string CurrSensorCertNo = string.Empty;
        public string CurrSensorExpiryDate = string.Empty;
        public double CurrStandards_A;
        public double CurrMPEV_A;
        public double VoltMPEV_V;
        public double CurrRange_A;
    }

    /// <summary>
    /// 实验室信息
    /// </summary>
    public class LaboratoryConfig
    {
        public string DeviceType = string.Empty;
        public string Place = string.Empty;
        /// <summary>
        /// The defaults are 25 for temperature and 50 for humidity.
        /// </summary>
        public double Temperature = 25;
        public double Humidity = 50;
        public string AccreditationCommittee = string.Empty;
        public string CertificationNumber = string.Empty;
        public string CaliEntity = string.Empty;
        public string CalibrationEngineer = string.Empty;
        public string CaliSerialNumber = string.Empty;
        public string Note1 = string.Empty;
        public string Note2 = string.Empty;
        public string Note3 = string.Empty;
        /// <summary>
        /// Default expansion factor is 2.
        /// </summary>
        public double ExpansionCoefficient = 2;
        /// <summary>复校间隔（年）</summary>
        public double RecheckInterval = 1;
        public CailEnum.eAcceptanceLimit AcceptanceLimitSet = CailEnum.eAcceptanceLimit.Zero;
        public double AcceptanceLimitSetCustom;
        public CailEnum.eTUR TURSet = CailEnum.eTUR.NouncertaintyWithout;
        public double TURCustom;
    }

    /// <summary>
    /// 选中的校准类型
    /// </summary>
    public class CaliTypeSelect
    {
        /// <summary>
        /// The four main types start selected; the auxiliary voltage and temperature types start
        /// unselected.
        /// </summary>
        public bool bCV = true;
        public bool bDV = true;
        public bool bCC = true;
        public bool bDC = true;
        public bool bAuxDV;
        public bool bAuxTemp;
    }

    /// <summary>
    /// 温度对照表的一行
    /// </summary>
    public class TempeTable
    {
        public double Temperature;
        public double value;
    }

    /// <summary>
    /// 上传平台的校准类型
    /// </summary>
    public enum CAIL_STEP_NAME : byte
    {
        /// <summary>
        /// Member values equal the CaliType constants, so a calibration type byte casts directly.
        /// Only these five types have named members; auxiliary temperature has none.
        /// </summary>
        CAIL_Step_Vol = CaliType.TYPE_CV,
        CAIL_Step_Cur = CaliType.TYPE_CC,
        CAIL_Step_DVol = CaliType.TYPE_DV,
        CAIL_Step_DCur = CaliType.TYPE_DC,
        CAIL_Step_AuxDigi = CaliType.TYPE_AUX_DV,
    }

    /// <summary>
    /// 下位机配置修改项
    /// </summary>
    public enum eboxConfig
    {
        BoxID,
        VoltRange,
        CurrEffectiveRangeNumber,
        CurrRange,
        VoltSection,
        CurrSection,
        MultimeterXwjInfo,
        ToolXwjInfo,
        TempType,
    }

    /// <summary>
    /// 下位机配置修改内容
    /// </summary>
    public class boxModifyconfig
    {
        public int nBoxiD;
        public Dictionary<int, double> dicVoltRange = new Dictionary<int, double>();
        public Dictionary<int, double> dicCurrRange = new Dictionary<int, double>();
        public int currEffectiveRangeNumber;
        public int nVoltSection;
        public int nCurrSection;
        public int SampleRate;
        /// <summary>
        /// Defaults to 1.
        /// </summary>
        public byte ByteDVSupport = 1;
        public byte btLogicChlNum;
        public int LogicStartIndex;
        public ushort ToolLogicChlNum;
        public CailEnum.AuxTempType TempType;
        /// <summary>勾选的修改项</summary>
        public List<eboxConfig> listBoxConfig = new List<eboxConfig>();

        /// <summary>
        /// Returns the live list itself, so changes made through it change this object.
        /// </summary>
        public List<eboxConfig> GetListBoxConfig()
        {
            return listBoxConfig;
        }
    }
}

namespace Common.Cail.Custom
{
    /// <summary>
    /// Empty type whose only effect is that this namespace is declared, so using directives for it
    /// compile.
    /// </summary>
    internal static class NamespaceHolder { }
}

namespace Common.Cail.TablAdjust
{
    internal static class NamespaceHolder { }
}
