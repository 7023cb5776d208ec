/*
 * Defines the enums for meter model, AC or DC, measured quantity, range and NPLC. Static helpers
 * turn each value into display text or SCPI command text, and turn display text back into a value.
 * KeySight_34461A builds its CONF and NPLC commands from TextCmd and Text, and gets its read
 * timeout from GetWaitTime. Each Default* property exposes a process-wide static array of the
 * values to offer. The parsers compare exact, case-sensitive strings and fall back to a fixed
 * value when nothing matches or the input is null.
 */
using System;

namespace DorveMex
{
    public class MultimeterEnum
    {
        #region 万用表

        #region 万用表类型
        /// <summary>
        /// Undefined is 0 and Count is 3, one past the last model. Text maps both to an empty
        /// string.
        /// </summary>
        public enum MeterTypes
        {
            Undefined = 0,
            KeySight_34461A, // Keysight(Agilent) 万用表
            KeySight_3458A,
            Count,
        }

        /// <summary>
        /// The getter hands out this same array, so a caller that changes its elements changes them
        /// for everyone. The setter swaps in a new array for the whole process.
        /// </summary>
        private static MeterTypes[] _defaultMeterTypes = { MeterTypes.KeySight_34461A, MeterTypes.KeySight_3458A }; // 默认万用表类型

        public static MeterTypes[] DefaultMeterTypes
        {
            get { return MultimeterEnum._defaultMeterTypes; }
            set { MultimeterEnum._defaultMeterTypes = value; }
        }

        // 万用表类型转换为字符串
        public static string Text(MeterTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case MeterTypes.KeySight_34461A:
                        {
                            str = "KeySight_34461A";
                            break;
                        }
                    case MeterTypes.KeySight_3458A:
                        {
                            str = "KeySight_3458A";
                            break;
                        }
                }
                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 字符串转换为万用表类型
        public static MeterTypes GetMeterTypes(string str)
        {
            MeterTypes t = MeterTypes.KeySight_34461A;
            try
            {
                if (str.Equals("KeySight_34461A"))
                {
                    t = MeterTypes.KeySight_34461A;
                }
                else if (str.Equals("KeySight_3458A"))
                {
                    t = MeterTypes.KeySight_3458A;
                }

                return t;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return t;
            }
        }
        #endregion 万用表类型

        #region 电流类型
        /// <summary>
        /// DC is 0 and AC is 1; Count is not a current type and has no text.
        /// </summary>
        public enum ElectricityTypes
        {
            DC = 0,// DC
            AC,// AC
            Count,
        }

        /// <summary>
        /// Shared the same way as _defaultMeterTypes: one static array for the whole process.
        /// </summary>
        private static ElectricityTypes[] _defaultElectricityTypes = { ElectricityTypes.DC, ElectricityTypes.AC }; // 默认电压类型

        public static ElectricityTypes[] DefaultElectricityTypes
        {
            get { return MultimeterEnum._defaultElectricityTypes; }
            set { MultimeterEnum._defaultElectricityTypes = value; }
        }

        // 电流类型转换为字符串
        public static string Text(ElectricityTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case ElectricityTypes.DC:
                        {
                            str = "DC";
                            break;
                        }
                    case ElectricityTypes.AC:
                        {
                            str = "AC";
                            break;
                        }
                }
                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 字符串转换为电流类型
        public static ElectricityTypes GetElectricityTypes(string str)
        {
            ElectricityTypes t = ElectricityTypes.DC;
            try
            {
                if (str.Equals("AC"))
                {
                    t = ElectricityTypes.AC;
                }
                else if (str.Equals("DC"))
                {
                    t = ElectricityTypes.DC;
                }

                return t;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return t;
            }
        }
        #endregion

        #region 电压电流类型
        /// <summary>
        /// Volt and Curr are the measured quantities; Undefined and Count have no text in either
        /// helper.
        /// </summary>
        public enum MeasureTypes
        {
            Undefined = 0,
            Volt,
            Curr, 
            Count,
        }

        private static MeasureTypes[] _defaultMeasureTypes = { MeasureTypes.Volt, MeasureTypes.Curr }; // 默认电压电流类型

        public static MeasureTypes[] DefaultMeasureTypes
        {
            get { return MultimeterEnum._defaultMeasureTypes; }
            set { MultimeterEnum._defaultMeasureTypes = value; }
        }

        // 电压电流类型转换为CMD字符串
        public static string TextCmd(MeasureTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case MeasureTypes.Volt:
                        {
                            str = "VOLT";
                            break;
                        }
                    case MeasureTypes.Curr:
                        {
                            str = "CURR";
                            break;
                        }
                }
                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 电压电流类型转换为字符串
        public static string Text(MeasureTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case MeasureTypes.Volt:
                        {
                            str = Common.Resource.Resource.volt;
                            break;
                        }
                    case MeasureTypes.Curr:
                        {
                            str = Common.Resource.Resource.curr;
                            break;
                        }
                }
                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 字符串转换为电压电流类型
        public static MeasureTypes GetMeasureTypes(string str)
        {
            MeasureTypes t = MeasureTypes.Volt;
            try
            {
                if (str.Equals(Common.Resource.Resource.volt))
                {
                    t = MeasureTypes.Volt;
                }
                else if (str.Equals(Common.Resource.Resource.curr))
                {
                    t = MeasureTypes.Curr;
                }

                return t;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return t;
            }
        }
        #endregion

        #region 万用表量程类型
        /// <summary>
        /// VoltRangeTypeStart is 1, the voltage ranges run 2 to 6, and VoltRangeTypeEnd is 7.
        /// CurrRangeTypeStart is set to 1000, so the current ranges run 1001 to 1007,
        /// CurrRangeTypeEnd is 1008 and Count is 1009. A value strictly between a Start marker and
        /// its End marker belongs to that group; R_10V (4) lies between 1 and 7.
        /// </summary>
        public enum RangeTypes
        {
            Undefined = 0,
            VoltRangeTypeStart, // 用于判断范围
            R_100mV,
            R_1V,
            R_10V,
            R_100V,
            R_1000V,
            VoltRangeTypeEnd,
            CurrRangeTypeStart = 1000, // 用于判断范围
            R_100uA,
            R_1mA,
            R_10mA,
            R_100mA,
            R_1A,
            R_3A,
            R_10A,
            CurrRangeTypeEnd,
            Count,
        }

        /// <summary>
        /// Voltage ranges offered by default, in ascending order; shared process-wide like the
        /// other default arrays.
        /// </summary>
        private static RangeTypes[] _defaultVoltRangeTypes = { RangeTypes.R_100mV, RangeTypes.R_1V, RangeTypes.R_10V, RangeTypes.R_100V, RangeTypes.R_1000V }; // 默认电压量程

        public static RangeTypes[] DefaultVoltRangeTypes
        {
            get { return MultimeterEnum._defaultVoltRangeTypes; }
            set { MultimeterEnum._defaultVoltRangeTypes = value; }
        }

        /// <summary>
        /// Current ranges offered by default, ascending from R_100uA to R_10A.
        /// </summary>
        private static RangeTypes[] _defaultCurrRangeTypes = { RangeTypes.R_100uA, RangeTypes.R_1mA, RangeTypes.R_10mA, RangeTypes.R_100mA, RangeTypes.R_1A, RangeTypes.R_3A, RangeTypes.R_10A }; // 默认电流量程

        public static RangeTypes[] DefaultCurrRangeTypes
        {
            get { return MultimeterEnum._defaultCurrRangeTypes; }
            set { MultimeterEnum._defaultCurrRangeTypes = value; }
        }

        // 万用表量程类型转换为Cmd字符串
        public static string TextCmd(RangeTypes t)
        {
            string str = string.Empty;
            switch (t)
            {
                case RangeTypes.R_100mV:
                    {
                        str = "0.1";
                        break;
                    }
                case RangeTypes.R_1V:
                    {
                        str = "1";
                        break;
                    }
                case RangeTypes.R_10V:
                    {
                        str = "10";
                        break;
                    }
                case RangeTypes.R_100V:
                    {
                        str = "100";
                        break;
                    }
                case RangeTypes.R_1000V:
                    {
                        str = "1000";
                        break;
                    }
                case RangeTypes.R_100uA:
                    {
                        str = "0.0001";
                        break;
                    }
                case RangeTypes.R_1mA:
                    {
                        str = "0.001";
                        break;
                    }
                case RangeTypes.R_10mA:
                    {
                        str = "0.01";
                        break;
                    }
                case RangeTypes.R_100mA:
                    {
                        str = "0.1";
                        break;
                    }
                case RangeTypes.R_1A:
                    {
                        str = "1";
                        break;
                    }
                case RangeTypes.R_3A:
                    {
                        str = "3";
                        break;
                    }
                case RangeTypes.R_10A:
                    {
                        str = "10";
                        break;
                    }
            }

            return str;
        }

        // 万用表量程类型转换为字符串
        public static string Text(RangeTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case RangeTypes.R_100mV:
                        {
                            str = "0.1V";
                            break;
                        }
                    case RangeTypes.R_1V:
                        {
                            str = "1V";
                            break;
                        }
                    case RangeTypes.R_10V:
                        {
                            str = "10V";
                            break;
                        }
                    case RangeTypes.R_100V:
                        {
                            str = "100V";
                            break;
                        }
                    case RangeTypes.R_1000V:
                        {
                            str = "1000V";
                            break;
                        }
                    case RangeTypes.R_100uA:
                        {
                            str = "0.0001A";
                            break;
                        }
                    case RangeTypes.R_1mA:
                        {
                            str = "0.001A";
                            break;
                        }
                    case RangeTypes.R_10mA:
                        {
                            str = "0.01A";
                            break;
                        }
                    case RangeTypes.R_100mA:
                        {
                            str = "0.1A";
                            break;
                        }
                    case RangeTypes.R_1A:
                        {
                            str = "1A";
                            break;
                        }
                    case RangeTypes.R_3A:
                        {
                            str = "3A";
                            break;
                        }
                    case RangeTypes.R_10A:
                        {
                            str = "10A";
                            break;
                        }
                }

                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 字符串转换万用表量程类型
        public static RangeTypes GetRangeTypes(string str)
        {
            RangeTypes t = RangeTypes.Undefined;
            try
            {
                if (str.Equals("0.1V"))
                {
                    t = RangeTypes.R_100mV;
                }
                else if (str.Equals("1V"))
                {
                    t = RangeTypes.R_1V;
                }
                else if (str.Equals("10V"))
                {
                    t = RangeTypes.R_10V;
                }
                else if (str.Equals("100V"))
                {
                    t = RangeTypes.R_100V;
                }
                else if (str.Equals("1000V"))
                {
                    t = RangeTypes.R_1000V;
                }
                else if (str.Equals("0.0001A"))
                {
                    t = RangeTypes.R_100uA;
                }
                else if (str.Equals("0.001A"))
                {
                    t = RangeTypes.R_1mA;
                }
                else if (str.Equals("0.01A"))
                {
                    t = RangeTypes.R_10mA;
                }
                else if (str.Equals("0.1A"))
                {
                    t = RangeTypes.R_100mA;
                }
                else if (str.Equals("1A"))
                {
                    t = RangeTypes.R_1A;
                }
                else if (str.Equals("3A"))
                {
                    t = RangeTypes.R_3A;
                }
                else if (str.Equals("10A"))
                {
                    t = RangeTypes.R_10A;
                }

                return t;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return t;
            }
        }
        #endregion

        #region 万用表NPLC类型
        /// <summary>
        /// NPLC_1, NPLC_10 and NPLC_100 are 0, 1 and 2. Text gives "1", "10" and "100", the value
        /// written after ":NPLC " in the command.
        /// </summary>
        public enum NplcTypes
        {
            NPLC_1 = 0,
            NPLC_10,
            NPLC_100,
            Count,
        }

        private static NplcTypes[] _defaultNplcTypes = { NplcTypes.NPLC_1, NplcTypes.NPLC_10, NplcTypes.NPLC_100}; // 默认Nplc集合

        /// <summary>
        /// Lists all three NPLC values and is shared like the other default arrays.
        /// </summary>
        public static NplcTypes[] DefaultNplcTypes
        {
            get { return MultimeterEnum._defaultNplcTypes; }
            set { MultimeterEnum._defaultNplcTypes = value; }
        }

        // 万用表NPLC类型转换为字符串
        public static string Text(NplcTypes t)
        {
            try
            {
                string str = string.Empty;
                switch (t)
                {
                    case NplcTypes.NPLC_1:
                        {
                            str = "1";
                            break;
                        }
                    case NplcTypes.NPLC_10:
                        {
                            str = "10";
                            break;
                        }
                    case NplcTypes.NPLC_100:
                        {
                            str = "100";
                            break;
                        }
                }
                return str;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return string.Empty;
            }
        }

        // 字符串转转万用表NPLC类型
        public static NplcTypes GetNplcTypes(string str)
        {
            NplcTypes t = NplcTypes.NPLC_10;
            try
            {
                if (str.Equals("1"))
                {
                    t = NplcTypes.NPLC_1;
                }
                else if (str.Equals("10"))
                {
                    t = NplcTypes.NPLC_10;
                }
                else if (str.Equals("100"))
                {
                    t = NplcTypes.NPLC_100;
                }

                return t;
            }
            catch (Exception ex)
            {
                Common.LogFile.LogErr(ex.ToString());
                return t;
            }
        }

        /// <summary>
        /// Returns the reply timeout in ms that KeySight_34461A.GetValue passes to SendRecv. For
        /// KeySight_34461A, NPLC_1 gives 7000, NPLC_10 gives 2000, NPLC_100 gives 1200, and
        /// anything else gives 2000. For KeySight_3458A the values are 20, 200 and 2000, and
        /// anything else gives 2. Any other meter type is logged and gets 50. GetValue omits mt, so
        /// only the KeySight_34461A table is used there.
        /// </summary>
        public static int GetWaitTime(NplcTypes t, MultimeterEnum.MeterTypes mt = MultimeterEnum.MeterTypes.KeySight_34461A)
        {
            if (mt == MultimeterEnum.MeterTypes.KeySight_34461A)
            {
                // This starting value is kept for Count or any cast integer outside the three
                // cases.
                int n = 2000;
                switch (t)
                {
                    case MultimeterEnum.NplcTypes.NPLC_1:
                        {
                            n = 7000;
                            break;
                        }
                    case MultimeterEnum.NplcTypes.NPLC_10:
                        {
                            n = 2000;
                            break;
                        }
                    case MultimeterEnum.NplcTypes.NPLC_100:
                        {
                            n = 1200;
                            break;
                        }
                }

                return n;
            }
            else if (mt == MultimeterEnum.MeterTypes.KeySight_3458A)
            {
                // Kept when t matches none of the three cases.
                int n = 2;
                switch (t)
                {
                    case MultimeterEnum.NplcTypes.NPLC_1:
                        {
                            n = 20;
                            break;
                        }
                    case MultimeterEnum.NplcTypes.NPLC_10:
                        {
                            n = 200;
                            break;
                        }
                    case MultimeterEnum.NplcTypes.NPLC_100:
                        {
                            n = 2000;
                            break;
                        }
                }

                return n;
            }
            else
            {
                // Text(mt) is empty for Undefined and Count, so this log line then names no model.
                Common.LogFile.LogErr($"暂不支持对{MultimeterEnum.Text(mt)}获取等待时间");
                return 50;
            }
        }
        #endregion 
        #endregion 万用表
    }
}
