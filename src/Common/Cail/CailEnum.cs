/*
 * Calibration enums in which alias members share one value, so different spellings compare equal.
 * Extension methods turn multimeter range and precision members into numbers. Helpers map a
 * calibration type byte to its adjustment category and an export type to a file suffix.
 */
using System;

namespace Common.Cail
{
    /// <summary>
    /// 校准用枚举（各版本的不同写法取相同的值）
    /// </summary>
    public static class CailEnum
    {
        /// <summary>下位机/工装类型</summary>
        public enum BoxType
        {
            /// <summary>
            /// unknow is 0, so it is the default for an uninitialized value and for
            /// CailBox._boxType.
            /// </summary>
            unknow = 0,
            /// <summary>
            /// Std has seven aliases. .NET ToString may return any of the names that share a value,
            /// so BoxCalc.GetBoxTypeStr can show any alias for 1.
            /// </summary>
            Std = 1,
            Main = Std,
            MainBox = Std,
            MainChl = Std,
            Self = Std,
            COMMON = Std,
            Charge = Std,
            T = 2,
            Aux = 3,
            AIDV = Aux,
            /// <summary>
            /// No member has value 4 or 6; such casts print as numbers.
            /// </summary>
            BOX_SOLE = 5,
            CT4000 = Std,
            NewToolIT6802 = 7,
            OKIGBTProbeBox = 8,
            GangBox = 9,
            BACK_UP = 10,
            CCCV_BOX = 11,
            TOOL_ERR_BOX = 12,
        }

        public enum DA_ADType
        {
            DA = 0,
            AD = 1,
        }

        public enum KBValueStatus
        {
            /// <summary>
            /// default(KBValueStatus) is the uninitialized state.
            /// </summary>
            KB_VALUE_UNINIT = 0,
            UNINIT = KB_VALUE_UNINIT,
            OK = 1,
            KB_VALUE_OK = OK,
            ERR = 2,
            KB_VALUE_ERR = ERR,
        }

        /// <summary>万用表测量类型</summary>
        public enum MultType
        {
            Voltage = 0,
            Volt = Voltage,
            Volts = Voltage,
            /// <summary>
            /// BoxCalc checks for Current to choose the current range table; every other member
            /// selects the voltage table.
            /// </summary>
            Current = 1,
            I = Current,
            Cur = Current,
            Curr = Current,
            Amps = Current,
            Thousand = 2,
            SumModeMult = 3,
        }

        public enum Reply
        {
            PC_ReplyNone = 0,
            PC_ReplyWork = 1,
            REPLY_YES = PC_ReplyWork,
            PC_ReplyRefuse = 2,
            REPLY_NO = PC_ReplyRefuse,
            Timeout = 3,
        }

        public enum SelectType
        {
            Default = 0,
            eAuto = Default,
            Standard = Default,
            Custom = 1,
            eCustom = Custom,
        }

        public enum SelectValueWay
        {
            ByValueRatio = 0,
            Proportion = ByValueRatio,
            eRatio = ByValueRatio,
            ByValueAbsolute = 1,
            Value = ByValueAbsolute,
            eValue = ByValueAbsolute,
        }

        /// <summary>调整分段所属类型</summary>
        public enum CaliStype
        {
            CV = 0,
            CC = 1,
            DV = 2,
            DC = 3,
            AuxDV = 4,
            AuxTemp = 5,
            /// <summary>
            /// GetCaliStype returns Unknow for any type byte it does not list.
            /// </summary>
            Unknow = 6,
        }

        /// <summary>辅助通道设备调整方式</summary>
        public enum AuxAutoCali
        {
            Tool = 0,
            Aux2Std = 1,
            Std2Aux = 2,
            Mc = 3,
            AutoDmm = 4,
            ManualDmm = 5,
            AutoCali_NoCCDC = 6,
            NOUSE_MAIN_TOOL_CALI = 7,
        }

        public enum AuxCaliType
        {
            Volt = 0,
            Curr = 1,
            Calordin = 2,
        }

        public enum AutoCaliType
        {
            FirstCaliAccu = 0,
            Retest = 1,
            Max = 2,
        }

        public enum eToolRangeType
        {
            FirstUncertRange = 0,
            FirstSelfCaliTool = 1,
            SecondMutualCali = 2,
            CommonMutillTool = 3,
            NewMutillTool = 4,
            ForestTwoTool = 5,
            IGBT = 6,
        }

        public enum eSSPToolCaliModel
        {
            /// <summary>
            /// BoxCalc.GetTypeFromMode sends 11 as the tool mode for auxiliary temperature.
            /// </summary>
            AuxSensorCali = 11,
        }

        /// <summary>下位机KB数据类型</summary>
        /// <summary>与DoWriteKb写KB的类型字节一致：CC 0/1，CV 2/3，DC 4/5，DV 6/7，反向CV 11/12、DV 13/14（AD/DA）</summary>
        public enum StepADType
        {
            ChargeCurrAD = 0,
            ChargeCurrDA = 1,
            ChargeVoltAD = 2,
            ChargeVoltDA = 3,
            DischargeCurrAD = 4,
            DischargeCurrDA = 5,
            DischargeVoltAD = 6,
            DischargeVoltDA = 7,
            /// <summary>
            /// The reverse group flips the parity used in 0–7 (AD odd, DA even here), so parity
            /// alone cannot tell AD from DA; values 8–10 have no member.
            /// </summary>
            ReverseChargeVoltAD = 11,
            ReverseChargeVoltDA = 12,
            ReverseDischargeVoltAD = 13,
            ReverseDischargeVoltDA = 14,
        }

        public enum AuxTempType
        {
            NTC = 0,
            PT100 = 1,
            PT1000 = 2,
        }

        public enum eSetToolInfo
        {
            Read = 0,
            Set = 1,
        }

        public enum eGetFixInfo
        {
            BaseInfo = 0,
            RangeInfo = 1,
        }

        public enum GetOrSetPresureOrTemp
        {
            TEMP = 0,
            GetTemp_Offset = TEMP,
            SetTemp_Offset = 1,
            Presure = 2,
            SetPresure = 3,
        }

        public enum TempCaliProbetype
        {
            PT100Ohm = 0,
            PT1000Ohm = 1,
        }

        /// <summary>校准测试类型（导出按此区分）</summary>
        public enum CaliTestType
        {
            AutoCalibrationAccuracy = 0,
            AutoCalibrationAccuracy_2 = 1,
            AutoAdjust = 2,
            AutoCaliDebugCali = 3,
            AutoCaliLab = 4,
            AutoUncertainty = 5,
            AutoCalibrationRepetitive = 6,
            AutoCalibrationStability = 7,
            LineSequence1 = 8,
            LineSequence2 = 9,
        }

        public enum eExportType
        {
            Excel = 0,
            Txt = 1,
            CSV = 2,
            Pdf = 3,
            Mdb = 4,
        }

        public enum CustomExpTemplate
        {
            NoCali = 0,
            EG = 1,
            Ape = 2,
            BramedorRawTemplate = 3,
            CALI_C = 4,
            Experiment = 5,
            /// <summary>
            /// Chinese identifiers are valid member names, and ToString returns them unchanged.
            /// </summary>
            年检 = 6,
            错表统一版 = 7,
        }

        /// <summary>导出路径/文件名中可用的变量 {名称}</summary>
        public enum CustomVariableItem
        {
            /// <summary>
            /// ToString gives the Chinese name, which is the text placed inside {…} in export
            /// paths.
            /// </summary>
            当前日期时间 = 0,
            当前日期 = 1,
            任务序号 = 2,
            电压电流量程 = 3,
            校准装置机号 = 4,
            校准装置型号 = 5,
            校准装置编号 = 6,
            量程个数 = 7,
            通道数 = 8,
            校准装置UID = 9,
            证书编号 = 10,
            证书完成日期 = 11,
        }

        public enum eTUR
        {
            NouncertaintyWithout = 0,
            NouncertaintyWith = 1,
            Three = 2,
            Four = 3,
            Custom = 4,
        }

        public enum eAcceptanceLimit
        {
            Zero = 0,
            One = 1,
            M = 2,
            Custom = 3,
        }

        /// <summary>线序导出的采样类型</summary>
        public enum CaliTypeDefine : byte
        {
            /// <summary>
            /// Values equal CaliType constants, so a calibration type byte can be cast directly to
            /// this enum.
            /// </summary>
            VolDataV128_1 = CaliType.TYPE_CV,
            I = CaliType.TYPE_CC,
            VolDataV10_1 = CaliType.TYPE_AUX_DV,
        }

        /// <summary>万用表电压量程</summary>
        public enum MeterVolRange
        {
            diafVR100mV = 0,
            diafVR1V = 1,
            diafVR10V = 2,
            diafVR100V = 3,
            diafVR1000V = 4,
        }

        /// <summary>万用表电流量程</summary>
        public enum MeterCurrRange
        {
            diaf100uA = 0,
            diaf1mA = 1,
            diaf10mA = 2,
            diaf100mA = 3,
            diaf1A = 4,
            diaf3A = 5,
            diaf10A = 6,
        }

        /// <summary>万用表精度（积分时间）</summary>
        public enum MeterPrecision
        {
            FourDigit = 0,
            FiveDigit = 1,
            SixDigit = 2,
        }

        /// <summary>
        /// Members are listed in ascending order, so each member's value equals its array index.
        /// The array is readonly, but its elements can still be changed.
        /// </summary>
        public static readonly MeterVolRange[] defMeterVolRange =
        {
            MeterVolRange.diafVR100mV, MeterVolRange.diafVR1V, MeterVolRange.diafVR10V, MeterVolRange.diafVR100V, MeterVolRange.diafVR1000V
        };

        public static readonly MeterCurrRange[] defMeterCurrRange =
        {
            MeterCurrRange.diaf100uA, MeterCurrRange.diaf1mA, MeterCurrRange.diaf10mA, MeterCurrRange.diaf100mA,
            MeterCurrRange.diaf1A, MeterCurrRange.diaf3A, MeterCurrRange.diaf10A
        };

        /// <summary>电压量程(V)</summary>
        public static double GetValue(this MeterVolRange r)
        {
            // default also covers diafVR1000V, so any undefined cast value reports 1000 V.
            switch (r)
            {
                case MeterVolRange.diafVR100mV: return 0.1;
                case MeterVolRange.diafVR1V: return 1;
                case MeterVolRange.diafVR10V: return 10;
                case MeterVolRange.diafVR100V: return 100;
                default: return 1000;
            }
        }

        /// <summary>电流量程(A)</summary>
        public static double GetValue(this MeterCurrRange r)
        {
            switch (r)
            {
                // diaf100uA gives 0.0001 A; the default covers diaf10A and any undefined value as
                // 10 A.
                case MeterCurrRange.diaf100uA: return 0.0001;
                case MeterCurrRange.diaf1mA: return 0.001;
                case MeterCurrRange.diaf10mA: return 0.01;
                case MeterCurrRange.diaf100mA: return 0.1;
                case MeterCurrRange.diaf1A: return 1;
                case MeterCurrRange.diaf3A: return 3;
                default: return 10;
            }
        }

        /// <summary>精度对应的NPLC</summary>
        public static double GetValue(this MeterPrecision p)
        {
            switch (p)
            {
                // Unlisted precisions, including SixDigit, use 10 NPLC.
                case MeterPrecision.FourDigit: return 0.2;
                case MeterPrecision.FiveDigit: return 1;
                default: return 10;
            }
        }

        /// <summary>
        /// 校准类型所属的调整分段类型
        /// </summary>
        public static CaliStype GetCaliStype(byte caliType)
        {
            // Variants fold into their base category; for example, TYPE_DV2 and TYPE_DV_MULTI both
            // return DV.
            switch (caliType)
            {
                case CaliType.TYPE_CV:
                case CaliType.TYPE_CV_MULTI:
                    return CaliStype.CV;
                case CaliType.TYPE_CC:
                    return CaliStype.CC;
                case CaliType.TYPE_DV:
                case CaliType.TYPE_DV_MULTI:
                case CaliType.TYPE_DV2:
                    return CaliStype.DV;
                case CaliType.TYPE_DC:
                    return CaliStype.DC;
                case CaliType.TYPE_AUX_DV:
                    return CaliStype.AuxDV;
                case CaliType.TYPE_AUX_TEMP:
                    return CaliStype.AuxTemp;
                default:
                    return CaliStype.Unknow;
            }
        }

        public static string Text(CaliTestType t)
        {
            // Returns the member name, such as "AutoAdjust", or the number for an undefined value.
            return t.ToString();
        }

        /// <summary>导出文件后缀</summary>
        public static string TextExportSuffix(eExportType t)
        {
            // Excel and any undefined value give ".xlsx".
            switch (t)
            {
                case eExportType.Txt: return ".txt";
                case eExportType.CSV: return ".csv";
                case eExportType.Pdf: return ".pdf";
                case eExportType.Mdb: return ".mdb";
                default: return ".xlsx";
            }
        }
    }
}
