// Bench: what the instruments' inputs are wired to. The BTS part of the bench supplies the true output of the
// channel the fixture has switched to the meter; the IGBT fixture reports which of its channels it switched.
using System;

namespace Bench
{
    public static class InstrMeterInput
    {
        /// <summary>The true value at the meter's input for a function ("VOLT" or "CURR"), in V or A; set by the BTS part.</summary>
        public static Func<string, double> Source;

        /// <summary>Raised when the IGBT fixture switches: (fixture ip, channel id, side: 1 current, 2 voltage, 0 off).</summary>
        public static event Action<string, int, int> FixtureSwitched;

        public static double Read(string function)
        {
            var src = Source;
            return src == null ? 0 : src(function);
        }

        internal static void OnFixtureSwitched(string ip, int chlID, int side)
        {
            FixtureSwitched?.Invoke(ip, chlID, side);
        }
    }
}

namespace Bench
{
    /// <summary>The bench's instruments, each started when bench.json has its section.</summary>
    public static class Instruments
    {
        public static InstrMeter34461A Meter34461A;
        public static Instr3458A Meter3458A;
        public static InstrIgbtFixture IgbtFixture;
        public static InstrTempCalibrator TempCalibrator;

        public static void Start(BenchSettings settings)
        {
            if (settings["meter34461A"] != null)
                Meter34461A = InstrMeter34461A.Start(settings["meter34461A"], (string)settings["meterSerial"]);
            if (settings["meter3458A"] != null)
                Meter3458A = Instr3458A.Start(settings["meter3458A"]);
            if (settings["igbtFixture"] != null)
                IgbtFixture = InstrIgbtFixture.Start(settings["igbtFixture"]);
            if (settings["tempCalibrator"] != null)
                TempCalibrator = InstrTempCalibrator.Start(settings["tempCalibrator"]);
        }
    }
}
