// Stand-in, part of the BTS server: the box commands of the second calibration interface (CaliCmdManage) over the
// simulated units of BtsUnit.cs. Box configuration changes take effect in what the box reports back; a change the box
// cannot apply is refused (reply ok=false): a box number used by another box or out of 1..255, a range above what the
// hardware has when the bench started, more valid current ranges than it has, logical channels beyond its channels,
// a shunt value that is not positive, a data package of the temperature table before its header.
// The begin-calibration reply carries the channel's K/B table; the temperature table is kept package by package.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public static class BtsNewCali
    {
        /// <summary>Answers the commands this part knows; false leaves the command to BtsBox.Handle.</summary>
        public static bool Handle(BtsBox box, string cmd, JObject req, JObject reply)
        {
            switch (cmd)
            {
                case "SendCaliXWJGetBaseInfo":
                    box.Handle(cmd, req, reply);
                    var b = (JObject)reply["box"];
                    b["CurrRangeNum"] = (int?)box.Info["ValidCurrRangeNum"] ?? box.ChgCurrRanges.Length;
                    b["GUID"] = new JArray(box.Guid.Select(f => (int)f));
                    b["LogicStart"] = (int?)box.Info["LogicStart"] ?? 0;
                    b["DesignChlNum"] = (int?)box.Info["DesignChlNum"] ?? box.Chls.Count;
                    b["LogicChlNum"] = (int?)box.Info["LogicChlNum"] ?? box.Chls.Count;
                    b["TempType"] = (int?)box.Info["TempType"] ?? 0;
                    b["ToolOrRangType"] = box.BoxType == "NewToolIT6802" ? 1 : 0;
                    return true;
                case "SendCaliSetCartonNo":
                    int no = (int)req["cartonNo"];
                    if (no < 1 || no > 255 || box.Unit.Boxes.Any(f => f != box && (f.XwjID == no || (int?)f.Info["CartonNo"] == no)))
                        return Refuse(box, reply, "box number " + no + " refused");
                    box.Info["CartonNo"] = no;
                    BenchLog.Write("bts", string.Format("{0}-{1} box number {2} (after restart)", box.Unit.IP, box.XwjID, no));
                    return true;
                case "SendCaliXWJSetVoltMaxMinLimit":
                    return SetRange(box, box.VoltRanges, "HwVolt", req, reply);
                case "SendCaliXWJSetChgCurrMaxMinLimit":
                    return SetRange(box, box.ChgCurrRanges, "HwChgCurr", req, reply);
                case "SendCaliXWJSetDisChgCurrMaxMinLimit":
                    return SetRange(box, box.DisChgCurrRanges, "HwDisChgCurr", req, reply);
                case "SendCaliXWJSetValidRangeNum":
                    int cur = (int)req["curRangeNum"];
                    if (cur < 1 || cur > box.ChgCurrRanges.Length)
                        return Refuse(box, reply, "valid current ranges " + cur + " refused");
                    box.Info["ValidCurrRangeNum"] = cur;
                    return true;
                case "SendCaliXWJSetTempType":
                    box.Info["TempType"] = req["tempType"];
                    return true;
                case "SendCaliXWJSetDevConfig":
                case "SendCaliToolSetDevConfig":
                    if ((int)req["readOrSet"] == 1 && (int)req["LogicStart"] + (int)req["LogicChlNum"] > box.Chls.Count)
                        return Refuse(box, reply, "logical channels " + req["LogicStart"] + "+" + req["LogicChlNum"] + " refused");
                    box.Handle(cmd, req, reply);
                    foreach (string k in new[] { "CVDSupport", "LogicChlNum" })
                        reply["box"][k] = box.Info[k] ?? (k == "LogicChlNum" ? box.Chls.Count : 0);
                    return true;
                case "SendCaliXWJSetResisValue":
                    if ((double)req["ohm"] <= 0)
                        return Refuse(box, reply, "shunt " + req["ohm"] + " refused");
                    return false;
                case "SendCaliXWJBeginCali":
                    box.Handle(cmd, req, reply);
                    int chl = (int)req["chl"];
                    // the channel's whole table: each type (CC, CV, DC, DV) and range, the standard K/B where none was written
                    if (chl >= 1 && chl <= box.Chls.Count)
                        reply["kbs"] = new JArray(new[] { 0, 2, 4, 6 }.SelectMany(t => Enumerable.Range(0, (t == 0 ? box.ChgCurrRanges : t == 4 ? box.DisChgCurrRanges : box.VoltRanges).Length)
                            .Select(r => KbJson(chl, t, r, box.Chls[chl - 1].GetKb(t, r, 0)))));
                    return true;
                case "SendCaliXWJSetTresistorTable":
                    return TresistorTable(box, req, reply);
            }
            return false;
        }

        private static bool Refuse(BtsBox box, JObject reply, string why)
        {
            reply["ok"] = false;
            BenchLog.Write("bts", box.Unit.IP + "-" + box.XwjID + " " + why);
            return true;
        }

        /// <summary>New full scale of a range: not above the range the hardware had at start.</summary>
        private static bool SetRange(BtsBox box, double[] ranges, string hwKey, JObject req, JObject reply)
        {
            if (box.Info[hwKey] == null)
                box.Info[hwKey] = new JArray(ranges);
            double[] hw = box.Info[hwKey].ToObject<double[]>();
            int rng = (int)req["rng"];
            double max = (double)req["max"];
            if (rng < 0 || rng >= ranges.Length || max <= 0 || max > hw[rng])
                return Refuse(box, reply, string.Format("{0} range {1} = {2} refused (hardware {3})", hwKey, rng, max,
                    rng >= 0 && rng < hw.Length ? hw[rng].ToString() : "-"));
            ranges[rng] = max;
            BenchLog.Write("bts", string.Format("{0}-{1} {2} range {3} = {4}", box.Unit.IP, box.XwjID, hwKey, rng, max));
            return true;
        }

        private static JObject KbJson(int chl, int type, int rng, int[] kb)
        {
            return new JObject
            {
                ["chl"] = chl, ["type"] = type, ["seg"] = 0, ["rng"] = rng,
                ["DA_K"] = kb[0], ["DA_B"] = kb[1], ["AD_K"] = kb[2], ["AD_B"] = kb[3]
            };
        }

        /// <summary>Package 1: max/min temperature and step (0.1 ℃); packages 2..: 7 values each.</summary>
        private static bool TresistorTable(BtsBox box, JObject req, JObject reply)
        {
            int pkg = (int)req["packageNo"];
            string key = "TempTable_" + req["sensorType"];
            if (pkg == 1)
            {
                box.Info[key] = new JObject { ["maxTemp"] = req["maxTemp"], ["minTemp"] = req["minTemp"], ["step"] = req["step"], ["values"] = new JArray() };
                return true;
            }
            var table = box.Info[key] as JObject;
            if (table == null)
                return Refuse(box, reply, "temperature table package " + pkg + " before its header");
            var values = (JArray)table["values"];
            foreach (var v in req["data"])
                values.Add(v);
            BenchLog.Write("bts", string.Format("{0}-{1} temperature table {2} package {3}: {4} values", box.Unit.IP, box.XwjID, key, pkg, values.Count));
            return true;
        }
    }
}
