// Stand-in program, the bench: plays on 127.0.0.x the hosts the calibration program talks to
// (BTS server with its units, boxes and channels; multimeters; IGBT fixture; temperature calibrator; MES/ERP web API).
// Every reply comes from the simulated state; everything received is written to bench.log beside the exe.
using System;
using System.IO;
using System.Threading;

namespace Bench
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string cfg = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.json");
            Start(cfg);
            BenchLog.Write("bench", "started from " + cfg + "; Ctrl+C to stop");
            new ManualResetEvent(false).WaitOne();
        }

        /// <summary>Starts every part of the bench from its settings file (tests call this in-process).</summary>
        public static void Start(string cfgPath)
        {
            var settings = BenchSettings.Load(cfgPath);
            WebApi.Start(settings);
            Instruments.Start(settings);
            BtsServer.Start(settings["bts"]);
        }
    }

    /// <summary>What the bench received, for a person to read: console and bench.log.</summary>
    public static class BenchLog
    {
        private static readonly object _lock = new object();
        public static string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bench.log");

        public static void Write(string part, string msg)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + part + "] " + msg;
            lock (_lock)
            {
                Console.WriteLine(line);
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
    }
}
