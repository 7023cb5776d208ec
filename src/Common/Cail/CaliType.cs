/*
 * Maps byte calibration-type codes to enums, text and measurement kind. eStepType, Type and
 * EnumType are all declared from the byte constants, and several eStepType names share one code.
 * Converting between a byte and any of these enums is therefore a plain cast. The extension
 * helpers classify a code as main channel, charge, current or voltage, give its unit, and format a
 * value with that unit.
 */
namespace Common.Cail
{
    /// <summary>
    /// 校准类型（byte 码值与工步类型一一对应）
    /// </summary>
    public static class CaliType
    {
        public const byte TYPE_CV = 17;
        public const byte TYPE_CC = 18;
        public const byte TYPE_DV = 19;
        public const byte TYPE_DC = 20;
        /// <summary>辅助电压（台式表轻载）</summary>
        public const byte TYPE_DV_SEQ = 33;
        /// <summary>
        /// TYPE_DV_SEQ and TYPE_AUX_DV share the value 33, so code holding only the byte cannot
        /// tell them apart.
        /// </summary>
        public const byte TYPE_AUX_DV = 33;
        public const byte TYPE_AUX_TEMP = 0x51;
        public const byte TYPE_RES_CV = 35;
        public const byte TYPE_RES_DV = 36;
        public const byte TYPE_CV_MULTI = 49;
        public const byte TYPE_DV_MULTI = 50;
        /// <summary>正向放电电压</summary>
        public const byte TYPE_DV2 = 65;
        /// <summary>LAB数据：万用表量程</summary>
        public const byte TYPE_MULT_VOLT_1V = 0x61;
        public const byte TYPE_MULT_VOLT_10V = 0x62;
        public const byte TYPE_MULT_CURR_1MA = 0x63;
        public const byte TYPE_MULT_CURR_10MA = 0x64;

        /// <summary>工步类型（各版本的不同写法取相同的值）</summary>
        public enum eStepType : byte
        {
            Unknow = 0,
            Volt_CC = TYPE_CV,
            CV = TYPE_CV,
            Voltage = TYPE_CV,
            CurrCharg = TYPE_CC,
            CC = TYPE_CC,
            Current = TYPE_CC,
            VoltDischg = TYPE_DV,
            DV = TYPE_DV,
            Communication_Decimal = TYPE_DV,
            CurrDischg = TYPE_DC,
            DC = TYPE_DC,
            Power = TYPE_DC,
            ToolDVCali = TYPE_AUX_DV,
            AuxDV = TYPE_AUX_DV,
            Resistor = TYPE_AUX_DV,
            TemperatureCali = TYPE_AUX_TEMP,
            AuxTemp = TYPE_AUX_TEMP,
            AuxTemperature = TYPE_AUX_TEMP,
            Temp = TYPE_AUX_TEMP,
            Temperature_SimuValue = TYPE_AUX_TEMP,
            ResCV = TYPE_RES_CV,
            PA = TYPE_RES_CV,
            ResDV = TYPE_RES_DV,
            Touch_Voltage = TYPE_CV_MULTI,
            Frequency = TYPE_DV_MULTI,
            Volt_CC_positive = TYPE_DV2,
        }

        /// <summary>同 eStepType 的简写</summary>
        public enum Type : byte
        {
            CV = TYPE_CV,
            CC = TYPE_CC,
            DV = TYPE_DV,
            DC = TYPE_DC,
            AuxDV = TYPE_AUX_DV,
            AuxTemp = TYPE_AUX_TEMP,
            DV2 = TYPE_DV2,
        }

        /// <summary>线序测试用的类型</summary>
        public enum EnumType : byte
        {
            StdVolt = TYPE_CV,
            StdCurr = TYPE_CC,
            Aux = TYPE_AUX_DV,
        }

        /// <summary>
        /// This is a bare cast that accepts any byte. A code with no named member, such as 99,
        /// yields an unnamed eStepType value rather than an error.
        /// </summary>
        public static eStepType GetType(byte byCaliType)
        {
            return (eStepType)byCaliType;
        }

        public static string Text(eStepType type)
        {
            // Because aliases share values, Text(eStepType.Voltage) returns "CV" and
            // Text(eStepType.Resistor) returns "AuxDV". Codes with no case, including Unknow, fall
            // to their numeric text, so 0 gives "0".
            switch (type)
            {
                case eStepType.CV: return "CV";
                case eStepType.CC: return "CC";
                case eStepType.DV: return "DV";
                case eStepType.DC: return "DC";
                case eStepType.AuxDV: return "AuxDV";
                case eStepType.AuxTemp: return "AuxTemp";
                case eStepType.ResCV: return "ResCV";
                case eStepType.ResDV: return "ResDV";
                case eStepType.Touch_Voltage: return "CV_Multi";
                case eStepType.Frequency: return "DV_Multi";
                case eStepType.Volt_CC_positive: return "DV+";
                default: return ((byte)type).ToString();
            }
        }

        /// <summary>主通道类型（非辅助）</summary>
        public static bool IsMainDevType(this eStepType type)
        {
            // Seven codes count as main: 17 to 20, 49, 50 and 65. The aux, temperature, ResCV and
            // ResDV codes do not.
            return type == eStepType.CV || type == eStepType.CC || type == eStepType.DV || type == eStepType.DC
                || type == eStepType.Touch_Voltage || type == eStepType.Frequency || type == eStepType.Volt_CC_positive;
        }

        public static string TextNoUnit(this eStepType type)
        {
            // Identical to Text; neither one appends a unit.
            return Text(type);
        }

        /// <summary>万用表测量类型：电流或电压</summary>
        public static CailEnum.MultType GetMultType(this byte byCaliType)
        {
            // Only these four codes count as current. Every other byte, including TYPE_AUX_TEMP
            // and unknown codes, counts as voltage.
            if (byCaliType == TYPE_CC || byCaliType == TYPE_DC || byCaliType == TYPE_MULT_CURR_1MA || byCaliType == TYPE_MULT_CURR_10MA)
                return CailEnum.MultType.Current;
            return CailEnum.MultType.Voltage;
        }

        /// <summary>充电类型</summary>
        public static bool IsRecharge(this byte byCaliType)
        {
            // The charge codes are CV, CC and CV_MULTI; DV2 (65) is not included.
            return byCaliType == TYPE_CV || byCaliType == TYPE_CC || byCaliType == TYPE_CV_MULTI;
        }

        /// <summary>基本单位 -> 显示值（V、A、℃）</summary>
        public static double byCaliTypeDisplayValue(this byte byCaliType, double value)
        {
            // Returns the value unchanged, so the display value equals the base-unit value for
            // every code.
            return value;
        }

        /// <summary>基本单位 -> 显示值，电流以A表示</summary>
        public static double byCaliTypeDisplayValue_A(byte byCaliType, double value)
        {
            return value;
        }

        public static string byCaliTypeDisplayValue_Unit(byte byCaliType, double value)
        {
            // Formats to four decimals and then appends Unit. For example, TYPE_CC with 1.5 gives
            // "1.5000A", and TYPE_AUX_TEMP with 25 gives "25.0000℃".
            return byCaliTypeDisplayValue(byCaliType, value).ToString("f4") + Unit(byCaliType);
        }

        public static string Unit(byte byCaliType)
        {
            // Temperature is tested first because GetMultType would report it as voltage and yield
            // "V".
            if (byCaliType == TYPE_AUX_TEMP) return "℃";
            return GetMultType(byCaliType) == CailEnum.MultType.Current ? "A" : "V";
        }
    }
}
