// Bench: stands in for a Keysight 3458A multimeter behind a GPIB-to-LAN gateway (the VISA replacement maps its
// GPIB resource name to this TCP port). HP-IB commands separated by ';', one line per write; TRIG SGL takes one
// reading of the bench's meter input and answers it in ASCII ending in CR LF.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class Instr3458A
    {
        private const string Part = "3458A";
        private string _function = "DCV";
        private double _range;            // 0: auto range
        private double _nplc = 10;
        public TcpListener Listener;

        /// <summary>Starts the meter from its section of bench.json: ip, port.</summary>
        public static Instr3458A Start(JToken cfg)
        {
            var meter = new Instr3458A();
            meter.Listener = InstrTcp.Listen(Part, (string)cfg["ip"], (int)cfg["port"], meter.Serve);
            return meter;
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            string line;
            while ((line = InstrTcp.ReadLine(stream)) != null)
            {
                BenchLog.Write(Part, "received: " + line);
                foreach (var cmd in line.Split(';'))
                {
                    string reply = Execute(cmd.Trim());
                    if (reply != null)
                        InstrTcp.Reply(stream, reply + "\r\n");
                }
            }
        }

        /// <summary>One HP-IB command; returns the reply of a query or a triggered reading.</summary>
        public string Execute(string cmd)
        {
            string[] parts = cmd.ToUpperInvariant().Split(new[] { ' ' }, 2);
            string head = parts[0];
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (head)
            {
                case "":
                case "PRESET":
                case "NRDGS":
                case "TARM":
                case "MEM":
                case "MFORMAT":
                case "OFORMAT":
                    return null;
                case "ID?":
                    return "HP3458A";
                case "FUNC":
                    {
                        // FUNC DCV <range> / FUNC DCI <range>
                        string[] a = arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        _function = a.Length > 0 ? a[0] : "DCV";
                        double r;
                        _range = a.Length > 1 && double.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : 0;
                        return null;
                    }
                case "NPLC":
                    {
                        double n;
                        if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                            _nplc = n;
                        return null;
                    }
                case "TRIG":
                    if (arg != "SGL")
                        return null;
                    Thread.Sleep((int)(_nplc * 20));
                    return Measure().ToString("' '0.000000000E+00;-0.000000000E+00", CultureInfo.InvariantCulture);
            }
            BenchLog.Write(Part, "unknown command: " + cmd);
            return null;
        }

        private double Measure()
        {
            if (_function.StartsWith("AC"))
                return 0;
            double v = InstrMeterInput.Read(_function == "DCI" ? "CURR" : "VOLT");
            if (_range > 0 && Math.Abs(v) > _range * 1.2)
                return 1E38;
            return v;
        }
    }
}
