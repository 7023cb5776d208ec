// Bench: stands in for a Keysight 34461A multimeter on the LAN: SCPI over raw TCP (port 5025) and its web page
// (port 80) showing the serial number. READ? measures the bench's meter input (InstrMeterInput) in the configured
// function and range, after the integration time the NPLC gives (50 Hz line).
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class InstrMeter34461A
    {
        private const string Part = "34461A";
        private readonly string _serial;
        private string _function = "VOLT";
        private string _acdc = "DC";
        private double _range;            // 0: auto range
        private double _nplc = 10;
        public TcpListener ScpiListener, WebListener;

        public InstrMeter34461A(string serial)
        {
            _serial = serial;
        }

        /// <summary>Starts the meter from its section of bench.json (ip, port, webPort) with its serial number.</summary>
        public static InstrMeter34461A Start(JToken cfg, string serial)
        {
            var meter = new InstrMeter34461A(serial);
            string ip = (string)cfg["ip"];
            meter.ScpiListener = InstrTcp.Listen(Part, ip, (int?)cfg["port"] ?? 5025, meter.ServeScpi);
            meter.WebListener = InstrTcp.Listen(Part, ip, (int?)cfg["webPort"] ?? 80, meter.ServeWeb);
            return meter;
        }

        private void ServeScpi(TcpClient client)
        {
            var stream = client.GetStream();
            string line;
            while ((line = InstrTcp.ReadLine(stream)) != null)
            {
                BenchLog.Write(Part, "received: " + line);
                string reply = Execute(line.Trim());
                if (reply != null)
                    InstrTcp.Reply(stream, reply + "\n");
            }
        }

        /// <summary>One SCPI command; returns the reply of a query, null for a setting.</summary>
        public string Execute(string cmd)
        {
            string upper = cmd.ToUpperInvariant();
            string[] parts = upper.Split(new[] { ' ' }, 2);
            string head = parts[0];
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (head == "*IDN?")
                return "Keysight Technologies,34461A," + _serial + ",A.02.14-02.40-02.14-00.49-01-01";
            if (head == "*RST")
            {
                _function = "VOLT"; _acdc = "DC"; _range = 0; _nplc = 10;
                return null;
            }
            if (head.StartsWith("CONF:"))
            {
                // CONF:VOLT:DC <range> / CONF:CURR:DC <range>
                string[] f = head.Split(':');
                _function = f.Length > 1 && f[1].StartsWith("CURR") ? "CURR" : "VOLT";
                _acdc = f.Length > 2 ? f[2] : "DC";
                _range = ParseRange(arg);
                return null;
            }
            if (head.EndsWith(":NPLC"))
            {
                double n;
                if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                    _nplc = n;
                return null;
            }
            if (head == "READ?")
            {
                Thread.Sleep((int)(_nplc * 20));
                return Format(Measure());
            }
            BenchLog.Write(Part, "unknown command: " + cmd);
            return null;
        }

        private static double ParseRange(string arg)
        {
            double r;
            if (arg.Length == 0 || arg == "AUTO" || arg == "DEF")
                return 0;
            if (arg == "MAX")
                return 1000;
            return double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : 0;
        }

        /// <summary>The reading in the configured function; over range gives the overload value.</summary>
        private double Measure()
        {
            double v = _acdc == "AC" ? 0 : InstrMeterInput.Read(_function);
            if (_range > 0 && Math.Abs(v) > _range * 1.2)
                return 9.9E37;
            return v;
        }

        public static string Format(double v)
        {
            return v.ToString("+0.00000000E+00;-0.00000000E+00", CultureInfo.InvariantCulture);
        }

        /// <summary>The web page: "/" is the frame shell, the home pages show the serial number.</summary>
        private void ServeWeb(TcpClient client)
        {
            var stream = client.GetStream();
            string request = InstrTcp.ReadLine(stream);
            if (request == null)
                return;
            string header;
            while (!string.IsNullOrEmpty(header = InstrTcp.ReadLine(stream))) { }
            BenchLog.Write(Part, "web: " + request);
            string[] p = request.Split(' ');
            string path = p.Length > 1 ? p[1] : "/";
            string body, status = "200 OK";
            if (path == "/" || path == "/index.html")
                body = "<html><head><title>34461A</title></head><frameset rows=\"100%\"><frame src=\"/home.asp\"></frameset></html>";
            else if (path == "/home.asp" || path == "/dynamicWebFile/home.php")
                body = "<html><body><table><tr><td>Instrument:</td><td>34461A</td></tr><tr><td>Serial Number:</td><td>"
                    + _serial + "</td></tr></table></body></html>";
            else
            {
                status = "404 Not Found";
                body = "<html><body>Not Found</body></html>";
            }
            InstrTcp.Reply(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length
                + "\r\nConnection: close\r\n\r\n" + body);
        }
    }
}
