/*
 * Lists display units as numbered values, with alias names sharing a number so that different
 * spellings pick the same unit and the same scale factor in SystemUnit.
 */
namespace Common.Unit
{
    /// <summary>
    /// 显示单位（不同版本的写法取相同的值）
    /// 基本单位：V、A、Ω、s、℃、sccm
    /// </summary>
    public enum UnitIndex
    {
        V = 0,
        Volt = V,
        Volt_V = V,
        Volt_DC = V,
        Voltage = V,
        VoltageName = V,
        PrecisionCaliName = V,

        A = 1,
        Amp = A,
        Amps_DCA = A,
        Current = A,
        Current_A = A,
        AUXCurrentName = A,

        Ma = 2,
        MilliAmp = Ma,
        AuxCurrPrecisionCaliName = Ma,

        R_Ohm = 3,
        mOhm = 4,

        s = 5,
        UI_s = s,

        UI_C113 = 6,
        AuxTempCaliName = UI_C113,

        Flow_Sccm = 7,
    }
}
