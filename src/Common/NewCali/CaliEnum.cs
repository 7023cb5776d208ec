/*
 * Collects the byte codes and option sets used by calibration, plus small mappers over them. The
 * online checks decide which device categories a search type covers. The tool checks read a tool
 * or range type byte. Text gives display names for segment types, and ConvertToolCaliModes maps
 * the CaliType constants onto tool modes.
 */
using System.Collections.Generic;

namespace Common.NewCali
{
    /// <summary>
    /// 新校准接口的枚举与判断
    /// </summary>
    public static class CaliEnum
    {
        /// <summary>
        /// 下位机类型
        /// </summary>
        public enum XwjTypes : byte
        {
            /// <summary>
            /// CaliXwjBox.GetVoltStepADTypes treats Main differently from every other value.
            /// </summary>
            Main = 0,
            Aux = 1,
            CaliTool = 2,
            HR_MULTI = 3,
            IGBT_TOOL = 4,
            CaliBoxTool = 5,
            CaliBoxSmall = 6,
            Multimeter = 7,
        }

        /// <summary>
        /// 校准段类型（下位机协议中的类型码）
        /// </summary>
        public enum StepADTypes : byte
        {
            /// <summary>充电电流DA</summary>
            CurrFactor = 0,
            /// <summary>充电电流AD</summary>
            AdCurrFactor = 1,
            /// <summary>
            /// Alias of AdCurrFactor with the same code, 1.
            /// </summary>
            AdCurrFactory = AdCurrFactor,
            /// <summary>充电电压DA</summary>
            VoltFactor = 2,
            /// <summary>充电电压AD</summary>
            AdVoltFactor = 3,
            /// <summary>放电电流DA</summary>
            DisCurrFactor = 4,
            /// <summary>放电电流AD</summary>
            AdDisCurrFactor = 5,
            /// <summary>放电电压DA</summary>
            DisVoltFactor = 6,
            /// <summary>放电电压AD</summary>
            AdDisVoltFactor = 7,
            /// <summary>反接电压输出</summary>
            CurrOut = 11,
            /// <summary>辅助通道</summary>
            AuxCurrFactor = 15,
            /// <summary>降容下位机：电压段（所有电压类型共用）</summary>
            Volt = VoltFactor,
            /// <summary>降容下位机：电流段（所有电流类型共用）</summary>
            Curr = CurrFactor,
        }

        /// <summary>
        /// 固有信息类型
        /// </summary>
        public enum GetXwjFixInfoTypes : byte
        {
            WaveFixInfo = 1,
            DigitalFixInfo = 2,
            XiaoleiAutoEmpty = 3,
            XiaoleiAutoFindVoltSteps = 4,
            XiaoleiAutoFindCurrSteps = 5,
        }

        /// <summary>
        /// 辅助温度偏移/压力命令
        /// </summary>
        public enum CaliXwjPressTempCmdTypes : byte
        {
            获取诧瓤赡 = 1,
            设置鸹瓤赡 = 2,
        }

        /// <summary>
        /// 工装校准模式
        /// </summary>
        public enum ToolCaliModes : byte
        {
            /// <summary>
            /// These values 1 to 3 are what ConvertToolCaliModes hands back.
            /// </summary>
            Volt = 1,
            ChargeCurr = 2,
            DisChargeCurr = 3,
        }

        /// <summary>
        /// 辅助温度元件类型
        /// </summary>
        public enum TempComponentTypes : byte
        {
            Thermocouple = 0,
            Thermistor = 1,
        }

        /// <summary>
        /// 工装信息设置类型
        /// </summary>
        public enum XwjInfoSetTypes : byte
        {
            CaliInfo = 1,
        }

        /// <summary>
        /// 搜索设备的范围
        /// </summary>
        public enum CaliOnlineTypes
        {
            /// <summary>
            /// These members have no explicit values, so they number 0 to 5 in order. All and
            /// AllPing select every category in the online checks, and each other value selects
            /// only its own.
            /// </summary>
            All,
            DevManage,
            AllPing,
            MultimeterManage,
            TempInstrumentManage,
            IGBT_ToolManage,
        }

        /// <summary>
        /// 设备树节点类型
        /// </summary>
        public enum CaliNodeTypes
        {
            /// <summary>
            /// Numbered 0 to 6 in declaration order.
            /// </summary>
            CaliInfo,
            DevInfo,
            ManageInfo,
            MultimeterManage,
            MultimeterInfo,
            TempInstrumentManage,
            IGBT_Tool,
        }

        /// <summary>
        /// 校准类型（线序、量程），与 Common.Cail.CaliType.EnumType 取相同的值
        /// </summary>
        public enum CaliType : byte
        {
            /// <summary>
            /// Each member takes its value from a Common.Cail.CaliType constant, which must be a
            /// compile-time value that fits in a byte.
            /// </summary>
            CaliType_LineSquence_Vol = Common.Cail.CaliType.EnumType.StdVolt,
            CaliType_LineSquence_Curr = Common.Cail.CaliType.EnumType.StdCurr,
            CaliType_LineSquence_AuxVol = Common.Cail.CaliType.EnumType.Aux,
            CaliType_Range_Volt = Common.Cail.CaliType.TYPE_CV,
            CaliType_Range_Curr = Common.Cail.CaliType.TYPE_CC,
        }

        public static bool IsDevOnline(CaliOnlineTypes t)
        {
            return t == CaliOnlineTypes.All || t == CaliOnlineTypes.DevManage || t == CaliOnlineTypes.AllPing;
        }

        public static bool IsMultimeterOnline(CaliOnlineTypes t)
        {
            return t == CaliOnlineTypes.All || t == CaliOnlineTypes.AllPing || t == CaliOnlineTypes.MultimeterManage;
        }

        public static bool IsTempInstrumentOnline(CaliOnlineTypes t)
        {
            return t == CaliOnlineTypes.All || t == CaliOnlineTypes.AllPing || t == CaliOnlineTypes.TempInstrumentManage;
        }

        public static bool IsIGBT_Online(CaliOnlineTypes t)
        {
            return t == CaliOnlineTypes.All || t == CaliOnlineTypes.AllPing || t == CaliOnlineTypes.IGBT_ToolManage;
        }

        /// <summary>
        /// 工装类型：0 单量程，1 多量程，2 多通道多量程
        /// </summary>
        public static bool IsMultRangeTool(byte toolOrRangType)
        {
            // Any value of 1 or more counts as multi-range, so a multi-channel tool (2) is
            // multi-range as well.
            return toolOrRangType >= 1;
        }

        public static bool IsMultiChlCaliTool(byte toolOrRangType)
        {
            // Only 2 qualifies; 1 is multi-range but has a single channel.
            return toolOrRangType == 2;
        }

        /// <summary>
        /// Returns English labels; CaliXwjKB.ToString prints this text first.
        /// </summary>
        public static string Text(StepADTypes t)
        {
            // Aliases share values, so Text(Volt) returns "Charge voltage DA" and Text(Curr)
            // returns "Charge current DA". Codes without a member, such as (StepADTypes)9, fall to
            // default and print as the number 9.
            switch (t)
            {
                case StepADTypes.VoltFactor: return "Charge voltage DA";
                case StepADTypes.AdVoltFactor: return "Charge voltage AD";
                case StepADTypes.CurrFactor: return "Charge current DA";
                case StepADTypes.AdCurrFactor: return "Charge current AD";
                case StepADTypes.DisVoltFactor: return "Discharge voltage DA";
                case StepADTypes.AdDisVoltFactor: return "Discharge voltage AD";
                case StepADTypes.DisCurrFactor: return "Discharge current DA";
                case StepADTypes.AdDisCurrFactor: return "Discharge current AD";
                case StepADTypes.CurrOut: return "Reverse voltage";
                case StepADTypes.AuxCurrFactor: return "Aux";
                default: return t.ToString();
            }
        }

        /// <summary>
        /// 校准类型转工装校准模式
        /// </summary>
        public static bool ConvertToolCaliModes(byte caliType, out ToolCaliModes mode)
        {
            // Charge and discharge voltage map to one Volt mode, while current keeps charge and
            // discharge apart.
            switch (caliType)
            {
                case Common.Cail.CaliType.TYPE_CV:
                case Common.Cail.CaliType.TYPE_DV:
                    mode = ToolCaliModes.Volt;
                    return true;
                case Common.Cail.CaliType.TYPE_CC:
                    mode = ToolCaliModes.ChargeCurr;
                    return true;
                case Common.Cail.CaliType.TYPE_DC:
                    mode = ToolCaliModes.DisChargeCurr;
                    return true;
                default:
                    // mode must be assigned on every path, so Volt here is only filler; callers
                    // must check the returned false.
                    mode = ToolCaliModes.Volt;
                    return false;
            }
        }
    }
}
