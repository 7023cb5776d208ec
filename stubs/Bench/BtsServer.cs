// Stand-in for the BTS server (the maker's server between the calibration PCs and the battery-test units):
// one TCP listener per server IP of bench.json "bts"; each line is one JSON frame.
//   PC -> server: {"cmd":"<Client method>","taskID":..,"cmdID":..,"devType":..,"devID":..,"xwjID":.., <named args>}
//   server -> PC: {"type":"reply","ok":true|false,"taskID":..,"cmdID":..,"box":{..},"msg":{..},"kb":{..},"occupy":{..}}
//                 {"type":"devs","devs":[<unit>..]} on connect, {"type":"dev","dev":<unit>} when a unit goes on/offline.
// A unit that is offline does not answer (the PC's command times out).
// Console (bench stdin): "bts off 127.0.0.2" / "bts on 127.0.0.2" takes a unit offline and back.
// Meters: InstrMeterInput.Source = BtsServer.MeterReading: the true output of the channel the fixture last switched
// to the meter (SendCaliXWJSetToolMode on a tool box: tool channel n is wired to channel n of the unit's first main
// box, or to "wires"[n-1] = "xwjID:chl" of the tool box in bench.json; IGBT fixture channel n: channel n of the
// first unit's main box).
// BtsServer.TrueOutput(devIp, xwjID, chl, current) gives the true output of any channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class BtsServer
    {
        public static int DefaultPort = 9700;
        private static readonly List<BtsServer> _servers = new List<BtsServer>();
        private static bool _consoleStarted;

        public string IP;
        public int Port;
        public List<BtsUnit> Units = new List<BtsUnit>();
        private TcpListener _listener;
        private readonly List<Session> _sessions = new List<Session>();

        /// <summary>Starts the servers of the "bts" section (Program.Start).</summary>
        public static void Start(JToken section)
        {
            if (section == null)
                return;
            int port = (int?)section["port"] ?? DefaultPort;
            foreach (JToken s in section["servers"])
            {
                var srv = new BtsServer { IP = (string)s["ip"], Port = (int?)s["port"] ?? port };
                foreach (JToken u in s["units"])
                    srv.Units.Add(BtsUnit.Load(u));
                srv.Listen();
                lock (_servers) _servers.Add(srv);
                BenchLog.Write("bts", string.Format("server {0}:{1}, units {2}", srv.IP, srv.Port,
                    string.Join(", ", srv.Units.Select(f => f.IP))));
            }
            InstrMeterInput.Source = f => MeterReading(f == "CURR");
            if (!_consoleStarted)
            {
                // IGBT fixture channel n: channel n of the first unit's main box
                InstrMeterInput.FixtureSwitched += (ip, chl, side) =>
                {
                    var main = Servers().SelectMany(f => f.Units).Select(f => f.MainBox()).FirstOrDefault(f => f != null);
                    BtsUnit.MeterChl = side == 0 || main == null || chl < 1 || chl > main.Chls.Count ? null : main.Chls[chl - 1];
                };
                _consoleStarted = true;
                new Thread(ConsoleLoop) { IsBackground = true }.Start();
            }
        }

        /// <summary>Takes a unit offline or back; the servers push the change.</summary>
        public static bool SetOnline(string devIp, bool online)
        {
            foreach (var srv in Servers())
                foreach (var unit in srv.Units.Where(f => f.IP == devIp))
                {
                    unit.Online = online;
                    BenchLog.Write("bts", "unit " + devIp + (online ? " online" : " offline"));
                    srv.Push(new JObject { ["type"] = "dev", ["dev"] = unit.ToJson() });
                    return true;
                }
            return false;
        }

        /// <summary>True output of a channel: volts, or amps when current.</summary>
        public static double TrueOutput(string devIp, int xwjID, int chl, bool current)
        {
            var c = FindChl(devIp, xwjID, chl);
            return c == null ? 0 : (current ? c.TrueCurrent() : c.TrueVoltage());
        }

        /// <summary>What a meter wired to the fixture reads: the channel last switched to it (0 when none).</summary>
        public static double MeterReading(bool current)
        {
            var c = BtsUnit.MeterChl;
            return c == null ? 0 : (current ? c.TrueCurrent() : c.TrueVoltage());
        }

        public static BtsChannel FindChl(string devIp, int xwjID, int chl)
        {
            foreach (var srv in Servers())
                foreach (var unit in srv.Units.Where(f => f.IP == devIp))
                {
                    var box = unit.Boxes.FirstOrDefault(f => f.XwjID == xwjID);
                    if (box != null && chl >= 1 && chl <= box.Chls.Count)
                        return box.Chls[chl - 1];
                }
            return null;
        }

        private static List<BtsServer> Servers()
        {
            lock (_servers) return _servers.ToList();
        }

        private static void ConsoleLoop()
        {
            try
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (a.Length == 3 && a[0] == "bts" && (a[1] == "on" || a[1] == "off"))
                    {
                        if (!SetOnline(a[2], a[1] == "on"))
                            BenchLog.Write("bts", "no unit " + a[2]);
                    }
                }
            }
            catch (Exception) { }
        }

        private void Listen()
        {
            _listener = new TcpListener(IPAddress.Parse(IP), Port);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var tcp = _listener.AcceptTcpClient();
                        var ss = new Session(this, tcp);
                        lock (_sessions) _sessions.Add(ss);
                        ss.Send(new JObject { ["type"] = "devs", ["devs"] = new JArray(Units.Select(f => f.ToJson())) });
                        new Thread(ss.Run) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private void Push(JObject frame)
        {
            lock (_sessions)
                foreach (var ss in _sessions.ToList()) ss.Send(frame);
        }

        private class Session
        {
            private readonly BtsServer _srv;
            private readonly TcpClient _tcp;
            private readonly StreamWriter _writer;

            public Session(BtsServer srv, TcpClient tcp)
            {
                _srv = srv;
                _tcp = tcp;
                _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            }

            public void Send(JObject frame)
            {
                try
                {
                    lock (_writer) _writer.WriteLine(frame.ToString(Formatting.None));
                }
                catch (Exception) { }
            }

            public void Close()
            {
                _tcp.Close();
            }

            public void Run()
            {
                try
                {
                    var reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        JObject req = JObject.Parse(line);
                        BenchLog.Write("bts", _srv.IP + " <- " + line);
                        var unit = _srv.Units.FirstOrDefault(f => f.DevID == (int)req["devID"] && f.DevType == (int)req["devType"]);
                        if (unit == null || !unit.Online)
                            continue;
                        JObject reply = unit.Handle(req);
                        reply["type"] = "reply";
                        reply["seq"] = req["seq"];
                        reply["taskID"] = req["taskID"];
                        reply["cmdID"] = req["cmdID"];
                        Send(reply);
                    }
                }
                catch (Exception ex)
                {
                    BenchLog.Write("bts", "session closed: " + ex.Message);
                }
                lock (_srv._sessions) _srv._sessions.Remove(this);
            }
        }
    }
}
