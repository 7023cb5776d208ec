// Stand-in for the battery-test units behind the BTS server: units, boxes (下位机) and channels with their state.
// Each channel has a fixed error of its own (gain and offset) on its output path and on its sampling path; the K/B
// written to it corrects them (output: DA count * K / StdK + B; reading: AD count * K / StdK + B), except in
// calibration mode (SendCaliXWJBeginCali .. EndCali), where the raw paths are used. Counts: value = count * range / FullCount.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class BtsUnit
    {
        /// <summary>Channel the fixture switched to the meter last (see BtsServer).</summary>
        public static BtsChannel MeterChl;

        public string IP;
        public int DevID;
        public int DevType = 1;
        public bool Online = true;
        /// <summary>Middle-machine GUID and version (bench.json "zwjGuid", "zwjVer").</summary>
        public string ZwjGuid, ZwjVer;
        public List<BtsBox> Boxes = new List<BtsBox>();

        public static BtsUnit Load(JToken u)
        {
            var unit = new BtsUnit { IP = (string)u["ip"], DevID = (int)u["devID"], DevType = (int?)u["devType"] ?? 1 };
            unit.ZwjGuid = (string)u["zwjGuid"] ?? string.Concat(System.Net.IPAddress.Parse(unit.IP).GetAddressBytes().Select(f => f.ToString("X2"))) + unit.DevID.ToString("X4");
            unit.ZwjVer = (string)u["zwjVer"] ?? "1.0.0.8";
            foreach (JToken b in u["boxes"])
                unit.Boxes.Add(BtsBox.Load(unit, b));
            return unit;
        }

        public JObject ToJson()
        {
            return new JObject
            {
                ["IP"] = IP, ["DevID"] = DevID, ["DevType"] = DevType, ["IsOnline"] = Online,
                ["ZwjGuid"] = ZwjGuid, ["ZwjVer"] = ZwjVer,
                ["boxes"] = new JArray(Boxes.Select(f => f.XwjID))
            };
        }

        public BtsBox MainBox()
        {
            return Boxes.FirstOrDefault(f => f.BoxType == "Std");
        }

        /// <summary>Answers one command from the simulated state.</summary>
        public JObject Handle(JObject req)
        {
            string cmd = (string)req["cmd"];
            var reply = new JObject { ["ok"] = true };
            lock (this)
            {
                switch (cmd)
                {
                    case "CailZWJCheckWork":
                        return reply;
                    case "CailZWJCheckOccupy":
                        reply["occupy"] = OccupyJson();
                        return reply;
                    case "CailZWJOccupy":
                        bool occupy = (int)req["occupy"] == 1;
                        foreach (var p in (JObject)req["chls"])
                        {
                            var box = Boxes.FirstOrDefault(f => f.XwjID == int.Parse(p.Key));
                            if (box == null) { reply["ok"] = false; continue; }
                            int mask = (int)p.Value;
                            foreach (var c in box.Chls.Where(f => (mask & (1 << (f.ChlID - 1))) != 0))
                                c.Occupied = occupy;
                        }
                        reply["occupy"] = OccupyJson();
                        return reply;
                }
                var b = Boxes.FirstOrDefault(f => f.XwjID == (int)req["xwjID"]);
                if (b == null)
                {
                    reply["ok"] = false;
                    return reply;
                }
                if (!BtsNewCali.Handle(b, cmd, req, reply))
                    b.Handle(cmd, req, reply);
            }
            return reply;
        }

        private JObject OccupyJson()
        {
            var o = new JObject();
            foreach (var box in Boxes)
                o[box.XwjID.ToString()] = box.Chls.Where(f => f.Occupied).Sum(f => 1 << (f.ChlID - 1));
            return o;
        }
    }

    public class BtsBox
    {
        /// <summary>Counts at full range, and the standard K (no correction).</summary>
        public static long FullCount = 65535;
        public static int StdK = 1 << 15;

        public BtsUnit Unit;
        public int XwjID;
        public string BoxType = "Std";
        public List<BtsChannel> Chls = new List<BtsChannel>();
        public double[] VoltRanges = { 5.0 };
        public double[] ChgCurrRanges = { 6.0 };
        public double[] DisChgCurrRanges = { 6.0 };
        public double BatteryVolt = 3.7;
        public double Temperature = 25.0;
        /// <summary>Output of the temperature calibrator (°C), read by the aux channels' probes; null until it is set.</summary>
        public static double? ProbeC;
        public string[] Wires = new string[0];
        /// <summary>Serial number and unique GUID of the box (bench.json "serial", "guid" as hex).</summary>
        public string Serial;
        public byte[] Guid;
        /// <summary>Settings the PC writes and reads back.</summary>
        public JObject Info = new JObject();

        public static BtsBox Load(BtsUnit unit, JToken b)
        {
            var box = new BtsBox { Unit = unit, XwjID = (int)b["xwjID"], BoxType = (string)b["boxType"] ?? "Std" };
            if (b["voltRanges"] != null) box.VoltRanges = b["voltRanges"].ToObject<double[]>();
            if (b["chgCurrRanges"] != null) box.ChgCurrRanges = b["chgCurrRanges"].ToObject<double[]>();
            box.DisChgCurrRanges = b["disChgCurrRanges"] != null ? b["disChgCurrRanges"].ToObject<double[]>() : (double[])box.ChgCurrRanges.Clone();
            if (b["wires"] != null) box.Wires = b["wires"].ToObject<string[]>();
            if (b["batteryVolt"] != null) box.BatteryVolt = (double)b["batteryVolt"];
            box.Serial = (string)b["serial"] ?? string.Format("SN{0:D3}{1:D2}", unit.DevID, box.XwjID);
            string guid = (string)b["guid"];
            box.Guid = guid != null ? Enumerable.Range(0, guid.Length / 2).Select(i => Convert.ToByte(guid.Substring(i * 2, 2), 16)).ToArray()
                : BitConverter.GetBytes(((long)unit.DevID << 32) | (uint)box.XwjID);
            double gainErr = (double?)b["gainErr"] ?? 0.01, offsetErr = (double?)b["offsetErr"] ?? 0.003;
            int n = (int?)b["chls"] ?? 8;
            for (int i = 1; i <= n; i++)
                box.Chls.Add(new BtsChannel(box, i, gainErr, offsetErr));
            box.Info["SoftVer"] = 16777224;
            box.Info["CaliTime"] = new JArray(0, 0, 0, 0, 0, 0);
            box.Info["CaliSoftVer"] = 0;
            box.Info["ToolSoftVer"] = 0;
            box.Info["CaliPerson"] = "";
            box.Info["AuxTempOffset"] = new JArray(0, 0, 0, 0, 0, 0, 0, 0);
            return box;
        }

        public double RangeOf(string kind, int rng)
        {
            double[] r = kind == "CC" ? ChgCurrRanges : kind == "DC" ? DisChgCurrRanges : VoltRanges;
            return r[Math.Max(0, Math.Min(rng, r.Length - 1))];
        }

        public void Handle(string cmd, JObject req, JObject reply)
        {
            var box = new JObject();
            var msg = new JObject();
            int chl = (int?)req["chl"] ?? 1;
            BtsChannel c = chl >= 1 && chl <= Chls.Count ? Chls[chl - 1] : null;
            int rng = (int?)req["rng"] ?? 0;
            switch (cmd)
            {
                case "SendCaliXWJConnect":
                case "SendCaliXWJCheckOperaResult":
                case "SendCaliXWJCheckDevStatus":
                case "SendCaliXWJSetResetValue":
                case "SendCaliToolInfo":
                case "SendCaliXWJGetFixInfo":
                case "SendSendCaliXWJCtrlPower":
                case "SendCaliXWJSetToolOutPutVoltage":
                    break;
                case "SendCaliXWJGetBaseInfo":
                    box["_boxType"] = BoxType;
                    box["LogicChannelNum"] = Chls.Count;
                    box["VoltRangeNum"] = VoltRanges.Length;
                    box["CurrRangeNum"] = ChgCurrRanges.Length;
                    box["SoftVer"] = Info["SoftVer"];
                    box["MutiChlTool"] = BoxType == "NewToolIT6802" && Chls.Count > 1;
                    box["VoltPeriodNumber"] = (int?)Info["Seg_CV"] ?? 1;
                    box["CurrPeriodNumber"] = (int?)Info["Seg_CC"] ?? 1;
                    if (BoxType == "Aux" || BoxType == "T")
                    {
                        // temperature counts of 0.1 °C: range ±3276.75 °C over the 16-bit count
                        box["TempRangeHigh"] = new JObject { ["0"] = 3276.75 };
                        box["TempRangeLow"] = new JObject { ["0"] = -3276.75 };
                    }
                    box["SerialNumber"] = Serial;
                    box["UniqueGUID"] = new JArray(Guid.Select(f => (int)f));
                    break;
                case "SendCaliXWJGetVoltBaseInfo":
                    box["CVRangeHigh"] = new JObject { [rng.ToString()] = RangeOf("CV", rng) };
                    break;
                case "SendCaliXWJGetChgCurrBaseInfo":
                    box["CCRangeHigh"] = new JObject { [rng.ToString()] = RangeOf("CC", rng) };
                    break;
                case "SendCaliXWJGetDisChgCurrBaseInfo":
                    box["DCRangeHigh"] = new JObject { [rng.ToString()] = RangeOf("DC", rng) };
                    break;
                case "SendCaliXWJSetVoltMaxMinLimit":
                case "SendCaliXWJSetChgCurrMaxMinLimit":
                case "SendCaliXWJSetDisChgCurrMaxMinLimit":
                    Info[cmd + "_" + rng] = new JArray(req["max"], req["min"]);
                    break;
                case "SendCaliXWJSetCaliSegment":
                    Info["Seg_" + BtsChannel.Kind((int)req["type"])] = req["segs"];
                    break;
                case "SendCaliXWJGetCaliSegment":
                    string segKind = BtsChannel.Kind((int)req["type"]);
                    int segs = (int?)Info["Seg_" + segKind] ?? 1;
                    box[segKind == "CV" || segKind == "DV" ? "VoltPeriodNumber" : "CurrPeriodNumber"] = segs;
                    break;
                case "SendSendCaliXWJSetCaliData":
                    c.SetKb((int)req["type"], rng, (int)req["seg"], (bool)req["isAD"], (int)req["K"], (int)req["B"]);
                    BenchLog.Write("bts", string.Format("K/B written {0}-{1}-{2} chl {3} type {4} range {5} seg {6} {7} K={8} B={9}",
                        Unit.IP, Unit.DevID, XwjID, chl, req["type"], rng, req["seg"], (bool)req["isAD"] ? "AD" : "DA", req["K"], req["B"]));
                    break;
                case "SendCaliXWJGetCaliData":
                    int[] kb = c.GetKb((int)req["type"], rng, (int)req["seg"]);
                    reply["kb"] = new JObject { ["DA_K"] = kb[0], ["DA_B"] = kb[1], ["AD_K"] = kb[2], ["AD_B"] = kb[3] };
                    break;
                case "SendCaliXWJInitEEPROM":
                    foreach (var ch in Chls) ch.Kb.Clear();
                    BenchLog.Write("bts", "EEPROM cleared " + Unit.IP + "-" + XwjID);
                    break;
                case "SendCaliXWJSetCaliBaseInfo":
                    Info["CaliTime"] = req["time"];
                    Info["CaliSoftVer"] = req["caliSoftVer"];
                    Info["ToolSoftVer"] = req["toolSoftVer"];
                    Info["CaliPerson"] = req["person"];
                    break;
                case "SendCaliXWJGetCaliBaseInfo":
                    foreach (string k in new[] { "CaliTime", "CaliSoftVer", "ToolSoftVer", "CaliPerson" })
                        box[k] = Info[k];
                    break;
                case "SendCaliXWJSetStepCV": c.SetStep(17, rng, (long)req["da"]); break;
                case "SendCaliXWJSetStepCC": c.SetStep(18, rng, (long)req["da"]); break;
                case "SendCaliXWJSetStepDV": c.SetStep(19, rng, (long)req["da"]); break;
                case "SendCaliXWJSetStepDC": c.SetStep(20, rng, (long)req["da"]); break;
                case "SendCaliXWJSetChannelShut": c.SetStep(0, c.Range, 0); break;
                case "SendCaliXWJBeginCali": c.CaliMode = true; break;
                case "SendCaliXWJEndCali": c.CaliMode = false; break;
                case "SendCaliXWJGetSampleInfo":
                    msg["VolValue"] = c.SampleCount(false);
                    msg["CurrValue"] = c.SampleCount(true);
                    break;
                case "SendCaliXWJGetVoltCurr":
                case "SendCaliXWJGetAucChannelValue":
                    msg["VolValue"] = c.SampleCount(false);
                    // the aux channel's probe sits in the temperature calibrator once it has been set
                    msg["TempValue"] = (long)Math.Round(((ProbeC ?? Temperature) + c.Offset[2] * 10) * 10);
                    break;
                case "SendCaliXWJGetMeterValue":
                    var mc = BtsUnit.MeterChl;
                    msg["VolValue"] = mc == null ? 0 : (long)Math.Round(mc.TrueVoltage() / VoltRanges.Max() * FullCount);
                    msg["CurrValue"] = mc == null ? 0 : (long)Math.Round(mc.TrueCurrent() / ChgCurrRanges.Max() * FullCount);
                    break;
                case "SendCaliXWJGetTemperatureValue":
                    msg["TempValue"] = (long)(Temperature * 10);
                    break;
                case "SendCaliXWJStartZeroPoint":
                    Info["ZeroPoint"] = DateTime.Now.ToString("s");
                    BenchLog.Write("bts", "zero point " + Unit.IP + "-" + XwjID + " chl " + chl);
                    break;
                case "SendCaliXWJSetToolMode":
                    BtsUnit.MeterChl = WiredChl(chl);
                    Info["ToolMode"] = req["mode"];
                    BenchLog.Write("bts", string.Format("fixture {0}-{1} chl {2} mode {3}: meter on {4}", Unit.IP, XwjID, chl, req["mode"],
                        BtsUnit.MeterChl == null ? "-" : BtsUnit.MeterChl.ToString()));
                    break;
                case "SendCaliXWJGetResisValue":
                    box["SplitFlow"] = (double?)Info["Resis_" + chl + "_" + rng] ?? 0.001;
                    break;
                case "SendCaliXWJSetResisValue":
                    Info["Resis_" + chl + "_" + rng] = req["ohm"];
                    break;
                case "SendCaliXWGetAuxTempOffsetOrPresure":
                    if (req["offsets"] != null)
                        Info["AuxTempOffset"] = req["offsets"];
                    box["AuxTempOffset"] = Info["AuxTempOffset"];
                    break;
                case "SendCaliXWJSetDevConfig":
                case "SendCaliToolSetDevConfig":
                    if ((int)req["readOrSet"] == 1)
                        foreach (string k in new[] { "SampleRate", "CVDSupport", "LogicChlNum", "LogicStart", "DesignChlNum" })
                            Info[k] = req[k];
                    foreach (string k in new[] { "SampleRate", "LogicStart", "DesignChlNum" })
                        box[k] = Info[k] ?? 0;
                    break;
                default:
                    // settings stored as sent: carton no., temperature type, valid ranges, language, thermistor table, ...
                    Info[cmd] = new JObject(req.Properties().Where(f => !new[] { "cmd", "taskID", "cmdID", "devType", "devID", "xwjID" }.Contains(f.Name)));
                    break;
            }
            if (box.HasValues) reply["box"] = box;
            if (msg.HasValues) reply["msg"] = msg;
        }

        /// <summary>Channel wired to a fixture channel: wires[n-1] = "xwjID:chl", else channel n of the first main box.</summary>
        private BtsChannel WiredChl(int toolChl)
        {
            if (toolChl >= 1 && toolChl <= Wires.Length)
            {
                string[] w = Wires[toolChl - 1].Split(':');
                var b = Unit.Boxes.FirstOrDefault(f => f.XwjID == int.Parse(w[0]));
                int n = int.Parse(w[1]);
                return b != null && n <= b.Chls.Count ? b.Chls[n - 1] : null;
            }
            var main = Unit.MainBox();
            return main != null && toolChl >= 1 && toolChl <= main.Chls.Count ? main.Chls[toolChl - 1] : null;
        }
    }

    public class BtsChannel
    {
        public BtsBox Box;
        public int ChlID;
        public bool Occupied, CaliMode;
        /// <summary>0 shut, 17 CV, 18 CC, 19 DV, 20 DC</summary>
        public int Mode;
        public int Range, VoltRange, CurrRange;
        public long SetCount;
        /// <summary>errors: output V, output I, reading V, reading I (offsets as part of the range)</summary>
        public double[] Gain = new double[4], Offset = new double[4];
        /// <summary>"kind_range" -> {DA_K, DA_B, AD_K, AD_B} of the segment written last</summary>
        public Dictionary<string, int[]> Kb = new Dictionary<string, int[]>();

        public BtsChannel(BtsBox box, int chlID, double gainErr, double offsetErr)
        {
            Box = box;
            ChlID = chlID;
            for (int k = 0; k < 4; k++)
            {
                double f = Math.Sin(box.Unit.DevID * 12.9898 + box.XwjID * 78.233 + chlID * 37.719 + k * 4.581);
                Gain[k] = 1 + gainErr * (0.5 + 0.5 * Math.Abs(f)) * Math.Sign(f);
                Offset[k] = offsetErr * Math.Cos(chlID * 3.1 + k * 1.7 + box.XwjID);
            }
        }

        /// <summary>Type byte of SetCaliData / GetCaliData: 0/1 CC, 2/3 CV, 4/5 DC, 6/7 DV, 11/12 CV and 13/14 DV reversed.</summary>
        public static string Kind(int type)
        {
            switch (type)
            {
                case 0: case 1: return "CC";
                case 4: case 5: return "DC";
                case 6: case 7: case 13: case 14: return "DV";
                default: return "CV";
            }
        }

        private static string KindOfMode(int mode, bool current)
        {
            if (current) return mode == 20 ? "DC" : "CC";
            return mode == 19 ? "DV" : "CV";
        }

        public void SetKb(int type, int rng, int seg, bool isAD, int k, int b)
        {
            int[] kb = GetKb(type, rng, seg);
            kb[isAD ? 2 : 0] = k;
            kb[isAD ? 3 : 1] = b;
            Kb[Kind(type) + "_" + rng] = kb;
        }

        public int[] GetKb(int type, int rng, int seg)
        {
            int[] kb;
            return Kb.TryGetValue(Kind(type) + "_" + rng, out kb) ? (int[])kb.Clone() : new[] { BtsBox.StdK, 0, BtsBox.StdK, 0 };
        }

        private int[] KbOf(string kind, int rng)
        {
            int[] kb;
            return !CaliMode && Kb.TryGetValue(kind + "_" + rng, out kb) ? kb : new[] { BtsBox.StdK, 0, BtsBox.StdK, 0 };
        }

        public void SetStep(int mode, int rng, long da)
        {
            Mode = mode;
            Range = rng;
            SetCount = da;
            if (mode == 18 || mode == 20) CurrRange = rng;
            else if (mode != 0) { CurrRange = rng; VoltRange = 0; } // CV/DV: the range byte is that of the current limit
        }

        private bool CurrentMode { get { return Mode == 18 || Mode == 20; } }

        /// <summary>Output of the channel in its mode (the set point through the DA K/B and the output error).</summary>
        private double Output()
        {
            string kind = KindOfMode(Mode, CurrentMode);
            int rng = CurrentMode ? CurrRange : VoltRange;
            double range = Box.RangeOf(kind, rng);
            int[] kb = KbOf(kind, rng);
            double da = (double)SetCount * kb[0] / BtsBox.StdK + kb[1];
            int e = CurrentMode ? 1 : 0;
            return Gain[e] * da * range / BtsBox.FullCount + Offset[e] * range;
        }

        public double TrueVoltage()
        {
            if (Box.BoxType == "Aux" || Box.BoxType == "T")
            {
                var main = Box.Unit.MainBox();
                return main != null && ChlID <= main.Chls.Count ? main.Chls[ChlID - 1].TrueVoltage() : 0;
            }
            return Mode == 17 || Mode == 19 ? Output() : Box.BatteryVolt;
        }

        /// <summary>Current: negative when discharging (DC).</summary>
        public double TrueCurrent()
        {
            return Mode == 18 ? Output() : Mode == 20 ? -Output() : 0;
        }

        /// <summary>Reading of voltage or current in counts: reading error, then the AD K/B (on the magnitude).</summary>
        public long SampleCount(bool current)
        {
            string kind = KindOfMode(Mode, current);
            int rng = current ? CurrRange : VoltRange;
            double range = Box.RangeOf(kind, rng);
            int e = current ? 3 : 2;
            double t = current ? TrueCurrent() : TrueVoltage();
            double read = Gain[e] * Math.Abs(t) + Offset[e] * range;
            int[] kb = KbOf(kind, rng);
            double ad = read / range * BtsBox.FullCount;
            return (long)Math.Round((t < 0 ? -1 : 1) * (ad * kb[2] / BtsBox.StdK + kb[3]));
        }

        public override string ToString()
        {
            return Box.Unit.IP + "-" + Box.XwjID + "-" + ChlID;
        }
    }
}
