// Bench: stands in for the temperature calibrator (resistance/thermocouple simulator) on TCP 8080. It takes the
// 10-byte set frame 01 03 00 T v v v v 00 00 (T: 3 PT100, 4 other probe, +0x20 with compensation; v: 0.01 °C,
// big-endian, sign in the top bit) and outputs that temperature; it sends no reply.
using System;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class InstrTempCalibrator
    {
        private const string Part = "TempCali";
        public TcpListener Listener;

        /// <summary>The temperature output now (°C), the probe type (3 PT100, 4 other) and compensation.</summary>
        public double OutputC;
        public int Probe;
        public bool Compensation;

        /// <summary>Starts the calibrator from its section of bench.json: ip, port.</summary>
        public static InstrTempCalibrator Start(JToken cfg)
        {
            var t = new InstrTempCalibrator();
            t.Listener = InstrTcp.Listen(Part, (string)cfg["ip"], (int?)cfg["port"] ?? 8080, t.Serve);
            return t;
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var frame = new byte[10];
            while (true)
            {
                int read = 0;
                while (read < frame.Length)
                {
                    int n = stream.Read(frame, read, frame.Length - read);
                    if (n <= 0)
                        return;
                    read += n;
                }
                BenchLog.Write(Part, "received: " + BitConverter.ToString(frame));
                Execute(frame);
            }
        }

        public void Execute(byte[] frame)
        {
            if (frame[0] != 1 || frame[1] != 3)
            {
                BenchLog.Write(Part, "unknown frame");
                return;
            }
            uint raw = (uint)(frame[4] << 24 | frame[5] << 16 | frame[6] << 8 | frame[7]);
            double value = (raw & 0x7FFFFFFF) / 100.0;
            OutputC = (raw & 0x80000000) != 0 ? -value : value;
            BtsBox.ProbeC = OutputC;
            Probe = frame[3] & 0x1F;
            Compensation = (frame[3] & 0x20) != 0;
            BenchLog.Write(Part, string.Format("output {0} °C, probe {1}, compensation {2}", OutputC, Probe == 3 ? "PT100" : "other", Compensation));
        }
    }
}
