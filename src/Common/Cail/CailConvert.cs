/*
 * Provides shared unit wrappers for displayed values, and an enum whose members are multimeter
 * range calibration-type bytes, so they can be used wherever a calibration type byte is expected.
 */
using Common.Unit;

namespace Common.Cail
{
    /// <summary>
    /// 显示单位
    /// </summary>
    public static class CailConvert
    {
        public class UnitConv
        {
            public UnitIndex _unit;
            public UnitConv(UnitIndex unit) { _unit = unit; }
        }

        /// <summary>
        /// Shared static instances; _unit is a public field, so a change through one reference
        /// affects every user.
        /// </summary>
        public static readonly UnitConv VoltV = new UnitConv(UnitIndex.V);
        public static readonly UnitConv CurrA = new UnitConv(UnitIndex.A);
        public static readonly UnitConv CurrmA = new UnitConv(UnitIndex.Ma);
    }

    /// <summary>
    /// LAB数据用的万用表量程类型（当作校准类型使用）
    /// </summary>
    public enum CailMainIndex : byte
    {
        /// <summary>
        /// Each value is taken from a CaliType constant, so it equals that calibration type byte.
        /// </summary>
        Multimeter_Volt_1V_Rng = CaliType.TYPE_MULT_VOLT_1V,
        Multimeter_Volt_10V_Rng = CaliType.TYPE_MULT_VOLT_10V,
        Multimeter_Curr_1mA_Rng = CaliType.TYPE_MULT_CURR_1MA,
        Multimeter_Curr_10mA_Rng = CaliType.TYPE_MULT_CURR_10MA,
    }
}
