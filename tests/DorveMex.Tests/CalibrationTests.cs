/*
 * Runs the calibration jobs (automatic accuracy, equipment adjustment, manual accuracy and
 * adjustment, two line-sequence checks and auxiliary temperature) against an in-process bench and
 * checks the rows they produce. StartBench starts the simulated meter, temperature calibrator and
 * BtsServer once, brings the device online and keeps its four boxes in static fields shared by
 * every test that calls it. Each bench test builds a fresh config with NewConfig and picks a
 * channel with Chl. It passes fixture maps from Tools and a meter box from MultBox to the job,
 * then compares results with what BtsServer.FindChl and TrueOutput report. The last two tests
 * build an offline channel with RuleChl and need no bench.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Bench;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using DorveMex.BLL;
using DorveMex.BLL.Export;
using Network;
using Newtonsoft.Json.Linq;
using Xunit;
using static Common.Cail.CaliRecord;

namespace DorveMex.Tests
{
    /// <summary>
    /// 校准作业：精度测试、设备调整、手动、线序、辅助温度，对台架运行
    /// </summary>
    public class CalibrationTests
    {
        /// <summary>
        /// UnitIP must match the unit ip in the bench JSON, because FindChl, TrueOutput and
        /// SetOnline look the unit up by this address.
        /// </summary>
        const string SvrIP = "127.0.0.190", UnitIP = "127.0.0.191", MeterIP = "127.0.0.192", TempIP = "127.0.0.193";
        /// <summary>
        /// Written both into the bench JSON and into Client.Port, so the client and the bench
        /// listener agree on the port.
        /// </summary>
        const int BtsPort = 19790;
        /// <summary>
        /// Guards the one-time start so two callers cannot start the bench twice.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// Non-null only after a complete start, so it doubles as the started flag.
        /// </summary>
        static List<Client> _listClient;
        static CaliFunction _caliFunction;
        /// <summary>
        /// Boxes taken from the bench by xwjID: 1 main, 2 aux, 3 fixture, 4 the T box.
        /// </summary>
        static CailBox _mainBox, _auxBox, _toolBox, _tBox;

        /// <summary>
        /// Keeps every tip so failing asserts can print the job's log, and lets a test react to tip
        /// text through OnTip while a job runs.
        /// </summary>
        class Tips : ITipLog
        {
            public List<string> Lines = new List<string>();
            public Action<string> OnTip;
            /// <summary>
            /// Lines is locked because jobs may send tips from other threads; OnTip is called after
            /// the line is stored and outside the lock.
            /// </summary>
            public void SendTip(Leaver level, string msg) { lock (Lines) Lines.Add(level + " " + msg); OnTip?.Invoke(msg); }
        }

        /// <summary>台架：一台中位机（主通道4个、辅助通道2个、工装），万用表，温度校准仪</summary>
        static void StartBench()
        {
            // The check runs inside the lock, so a second caller waits for the first start to
            // finish and then returns.
            lock (_lock)
            {
                // Later calls return at once, so state a test leaves on the bench, such as KB
                // written to a channel, persists into later tests in the same run.
                if (_listClient != null) return;
                // 这些测试不上传MES（有Token时每个点都进上传队列）
                CaliRTData_Upload.WriteIni_GetCaliTaskID("Token", "");
                // MultBox later points the meter driver at this same MeterIP.
                InstrMeter34461A.Start(JToken.Parse("{'ip':'" + MeterIP + "','port':5025,'webPort':18092}"), "MY60012399");
                // AuxTemperature reaches this calibrator through a box whose conTempIP is TempIP.
                InstrTempCalibrator.Start(JToken.Parse("{'ip':'" + TempIP + "','port':8080}"));
                // One server, one unit (devID 5), four boxes. The main box has gainErr and
                // offsetErr, so its unadjusted channels read off from their true output, which the
                // first accuracy test relies on. The T box has smaller errors, and box 3 is the
                // fixture that Tools returns.
                BtsServer.Start(JToken.Parse("{'port':" + BtsPort + ",'servers':[{'ip':'" + SvrIP + "','units':[{'ip':'" + UnitIP + "','devID':5,'boxes':[" +
                    "{'xwjID':1,'boxType':'Std','chls':4,'voltRanges':[5.0],'chgCurrRanges':[0.5,6.0],'gainErr':0.01,'offsetErr':0.003}," +
                    "{'xwjID':2,'boxType':'Aux','chls':2,'voltRanges':[5.0]}," +
                    "{'xwjID':3,'boxType':'NewToolIT6802','chls':4,'voltRanges':[5.0],'chgCurrRanges':[6.0]}," +
                    "{'xwjID':4,'boxType':'T','chls':2,'voltRanges':[5.0],'gainErr':0.001,'offsetErr':0.0005}]}]}]}"));
                // Set before the client is created and brought online.
                Client.Port = BtsPort;
                var list = new List<Client> { new Client(SvrIP) };
                _caliFunction = new CaliFunction(list, 41);
                // Single throws unless exactly one ZWJ device is found, so a bench change that
                // adds or drops a device fails here.
                Device dev = list[0].LookForAllDev(DevType.type.ZWJ).Single();
                new CaliOnline(list, NewConfig(), _caliFunction, new Tips()).Online_Dev(dev);
                List<CailBox> boxes = list[0].LookForBox(dev.DevType, dev.DevID);
                // Each Single throws if that xwjID is missing or repeated in the box list.
                _mainBox = boxes.Single(f => f.xwjID == 1);
                _auxBox = boxes.Single(f => f.xwjID == 2);
                _toolBox = boxes.Single(f => f.xwjID == 3);
                _tBox = boxes.Single(f => f.xwjID == 4);
                // Assigned last: if any step above throws, the field stays null and the next test
                // retries the whole start.
                _listClient = list;
            }
        }

        /// <summary>短等待、1个调整段（10%~90%）、第2电流量程、万用表直接测电流</summary>
        static CaliSystemConfig NewConfig()
        {
            // Zero tool and channel-switch waits keep runs short, while MaxRetestCount and
            // RetestWaitTimeInter bound retests. Range 2 is the only range listed for both the
            // accuracy test and equipment adjustment.
            var cfg = new CaliSystemConfig
            {
                ToolWaitTime = 0, VoltOutputWait = 500, ChlSwitchWaitTime = 0, RetestWaitTimeInter = 150, nTestOKInterval = 50,
                MaxRetestCount = 4, nCranialCount = 0, IsGetDCI = true,
                listCaliAccuNeedCaliRange = new List<int> { 2 }, listEquipAdjustNeedCaliRange = new List<int> { 2 },
            };
            cfg.PrecisDefault = false;
            cfg.CalTypeDefault = false;
            // Both selection sets turn on CV and CC and turn off DV, DC, aux voltage and aux
            // temperature.
            foreach (var sel in new[] { cfg.PrecTypeSel, cfg.CaliTypeSel })
            {
                sel.bCV = sel.bCC = true;
                sel.bDV = sel.bDC = sel.bAuxDV = sel.bAuxTemp = false;
            }
            // One segment per type from 10% to 90% of range, with CV on range 1 and CC on range 2.
            // The asserts below expect 5 accuracy points per type (10 rows) and a low and high
            // adjustment point per type (4 rows).
            foreach (var t in new[] { CailEnum.CaliStype.CV, CailEnum.CaliStype.CC })
                cfg.CaliSegmGather_1.listCaliSegm.Add(new CaliSegm { sType = t, RangeID = t == CailEnum.CaliStype.CV ? 1 : 2, SegmID = 1, IsSelect = true, lowValueRatio = 10, HighValueRatio = 90 });
            return cfg;
        }

        static CailBox MultBox()
        {
            // Only carries MeterIP through conMultIP so the jobs reach the simulated meter.
            return new CailBox(DevType.type.unknow, 1, 1, new Device { IP = MeterIP }) { conMultIP = MeterIP };
        }

        static CaliChannel Chl(CailBox box, int chlID)
        {
            // Takes 1-based channel numbers, as FindChl does, and converts them to the 0-based
            // index GetCailChannel takes, so Chl(box, 1) is index 0.
            return _listClient[0].GetCailChannel(box, chlID - 1);
        }

        static Dictionary<string, CailBox> Tools(CaliSystemConfig cfg, params CaliChannel[] chls)
        {
            // Maps each device channel's key to its own ChlID, so device channel n uses fixture
            // channel n. Every key gets the same fixture box, and a repeated channel makes
            // ToDictionary throw.
            foreach (var c in chls) cfg.dicDevChlAndToolChlMap[c.ToString()] = c.ChlID;
            return chls.ToDictionary(c => c.ToString(), c => _toolBox);
        }

        static CaliAccu NewCaliAccu(CaliSystemConfig cfg, ITipLog log)
        {
            // Each call builds a new job and a new meter driver on the shared clients, using the
            // given config and log.
            return new CaliAccu(_listClient, cfg, 41, _caliFunction, new MultKeySight_34461A(cfg, _caliFunction, log), log);
        }

        /// <summary>
        /// Polls every 20 ms and returns false once ms has passed, so asserts fail instead of
        /// hanging. The condition is checked before the first sleep, so one that already holds
        /// returns at once.
        /// </summary>
        static bool WaitFor(Func<bool> cond, int ms = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs with OnlyCaliAccuErr on main channel 1, which has not been adjusted. The bench gain
        /// and offset errors therefore put every CV and CC point out of tolerance.
        /// </summary>
        [Fact]
        public void AccuracyCheck_FreshChannelFailsOnItsOwnError_AndRetestKeepsIt()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            CaliChannel chl = Chl(_mainBox, 1);
            var accu = NewCaliAccu(cfg, log);
            accu.OnlyCaliAccuErr = true;
            // Raised from the 0 in NewConfig; the last assert ties this to cali_count 2 on every
            // row.
            cfg.nCranialCount = 1;

            accu.StartPrecisCali(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox());

            // CV、CC各5个点，都超差：通道读数与万用表之差就是台架上该通道的误差
            Assert.True(10 == accu.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(accu.listCaliGridDate, r => Assert.True(r.bError, r.ShowValue + " " + r.MeterValue));
            CaliGridDate cv = accu.listCaliGridDate.First(r => r.byCaliType == CaliType.TYPE_CV);
            // A zero meter value would mean the meter was never read, so the failure would not
            // prove the channel's own error.
            Assert.NotEqual(0, cv.MeterValue);
            // A gap above 1 mV shows the shown and meter values really differ, as the main box's
            // bench error makes them.
            Assert.True(Math.Abs(cv.ShowValue - cv.MeterValue) > 0.001, cv.ShowValue + " " + cv.MeterValue);
            // 复测了一轮
            Assert.All(accu.listCaliGridDate, r => Assert.Equal(2, r.cali_count));
        }

        /// <summary>
        /// Adjusts main channel 2 and checks that the KB the bench received equals the KB stored on
        /// the box. It then reruns accuracy in Retest mode, where every point must now pass, and
        /// exports the second table.
        /// </summary>
        [Fact]
        public void EquipAdjust_WritesKBTheBenchReceives_ThenAccuracyPasses()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            CaliChannel chl = Chl(_mainBox, 2);
            var adjust = new EquipAdjust(_listClient, cfg, 41, _caliFunction, new MultKeySight_34461A(cfg, _caliFunction, log), log);

            adjust.StartEquipAdjust(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox());

            Assert.True(4 == adjust.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(adjust.listCaliGridDate, r => Assert.False(r.bError, r.strErr));
            // FindChl takes unit IP, xwjID and the 1-based channel. CV_0 and CC_1 match CV on
            // config range 1 and CC on config range 2.
            BtsChannel benchChl = BtsServer.FindChl(UnitIP, 1, 2);
            Assert.True(benchChl.Kb.ContainsKey("CV_0") && benchChl.Kb.ContainsKey("CC_1"));
            // Box KB for channel 2, range index 0. The bench must hold the same four values in DA
            // K, DA B, AD K, AD B order.
            KBValue kb = BoxKBCalc.GetChlCVKBVal(chl.Box, 2, 0, 0);
            Assert.Equal(new[] { kb.lDA_K, kb.lDA_B, kb.lAD_K, kb.lAD_B }, benchChl.Kb["CV_0"]);

            // 调整后的复校（窗口的精度测试选项 Retest）：结果进第二张表，导出 Accuracy2
            var accu = NewCaliAccu(cfg, log);
            // The parameter object is filled from accu, and SetTo writes the Retest type back. The
            // rows then go to listSecondCaliGridDate and listCaliGridDate stays empty, as the
            // asserts check.
            var p = new CaliAccuParam(accu) { CurrAccuTestType = CailEnum.AutoCaliType.Retest };
            p.SetTo(accu);
            accu.StartPrecisCali(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox());
            Assert.True(10 == accu.listSecondCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.Empty(accu.listCaliGridDate);
            Assert.All(accu.listSecondCaliGridDate, r => Assert.False(r.bError, r.strErr + " " + r.SetValue + " " + r.ShowValue + " " + r.MeterValue));

            // A fresh folder per run keeps a file left by an earlier run from satisfying the
            // File.Exists check.
            string dir = Path.Combine(Path.GetTempPath(), "recheck_" + Guid.NewGuid().ToString("N"));
            cfg.listExConfigpItem.Add(new ExConfigpItem { caliTestType = CailEnum.CaliTestType.AutoCalibrationAccuracy_2, dirName = dir, fileName = "accu2" });
            // The export gets both jobs and the channel list, and writes dirName/fileName with an
            // .xlsx extension for the Accuracy2 item added above.
            var exp = new ExpMain(41, cfg, log, adjust, accu, null, null) { listCaliChl = new List<CaliChannel> { chl } };
            exp.StartExport(CailEnum.CaliTestType.AutoCalibrationAccuracy_2);
            Assert.True(File.Exists(Path.Combine(dir, "accu2.xlsx")), string.Join("\n", log.Lines));
        }

        /// <summary>
        /// Runs accuracy on a worker thread, stops it mid-way, then checks that rows stop growing
        /// and that the bench channel was released.
        /// </summary>
        [Fact]
        public void AccuracyCheck_StopEndsTheRunMidway()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            CaliChannel chl = Chl(_mainBox, 3);
            var accu = NewCaliAccu(cfg, log);
            var thread = new Thread(() => accu.StartPrecisCali(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox()));
            thread.Start();
            // Two rows out of the 10 expected means the run has started but is not finished.
            Assert.True(WaitFor(() => accu.listCaliGridDate.Count >= 2));

            accu.Stop();
            thread.Abort();
            Assert.True(thread.Join(5000));

            // The count is taken after Join, and the 500 ms sleep gives leftover work time to add
            // rows. InRange accepts no fewer than that count and at most 9, so a run that reached
            // all 10 points fails.
            int rows = accu.listCaliGridDate.Count;
            Thread.Sleep(500);
            Assert.InRange(accu.listCaliGridDate.Count, rows, 9);
            BtsChannel benchChl = BtsServer.FindChl(UnitIP, 1, 3);
            // The bench channel must end unoccupied and in mode 0.
            Assert.False(benchChl.Occupied);
            Assert.Equal(0, benchChl.Mode);
        }

        /// <summary>操作员读万用表：台架上通道的真实输出</summary>
        static double MeterRead(CaliChannel chl, bool current)
        {
            // Stands in for the operator's meter reading by taking the channel's true output from
            // the bench: current when true, voltage when false.
            return BtsServer.TrueOutput(UnitIP, chl.Box.xwjID, chl.ChlID, current);
        }

        /// <summary>
        /// Runs a manual 3 V CV point on main channel 3 and fills in the meter value by hand. The
        /// main box's error must fail the point with a non-zero code.
        /// </summary>
        [Fact]
        public void ManualAccuracy_FreshChannelPointFailsWithErrorCode()
        {
            StartBench();
            var cfg = NewConfig();
            CaliChannel chl = Chl(_mainBox, 3);
            var manual = new ManualCaliAccuracy(_listClient, cfg, _caliFunction, new Tips());
            var shown = new List<string>();
            manual.actAutoCaliSamp += f => { lock (shown) shown.Add(f); };
            CaliGridDate cgd = CaliCallMethod.GetInitCaliDate(chl, null, null, 0, 0, CaliType.TYPE_CV, 3.0);
            try
            {
                manual.Run(cgd);
                // Waits both for a shown value and for at least one sample event from
                // actAutoCaliSamp.
                Assert.True(WaitFor(() => cgd.ShowValue != 0 && shown.Count > 0));
                cgd.MeterValue = MeterRead(chl, false);
                // A non-empty string is the failure; Error_code must also be set.
                string err = manual.CalculatePrec(cgd);
                Assert.False(string.IsNullOrEmpty(err), cgd.ShowValue + " " + cgd.MeterValue);
                Assert.NotEqual(0, manual.Error_code());
            }
            finally
            {
                // In finally so a failing assert still frees channel 3, which the Occupied check
                // below depends on.
                manual.Stop(chl);
            }
            Assert.False(BtsServer.FindChl(UnitIP, 1, 3).Occupied);
        }

        /// <summary>
        /// Two-point CV adjustment on main channel 4 at 1 V and 4 V, then a manual 3 V accuracy
        /// point that must pass with the new KB.
        /// </summary>
        [Fact]
        public void ManualAdjust_TwoPointKBIsWritten_ThenManualAccuracyPasses()
        {
            StartBench();
            var cfg = NewConfig();
            CaliChannel chl = Chl(_mainBox, 4);
            var adjust = new ManualEquipAdjust(_listClient, cfg, _caliFunction, new Tips());
            var data = new ManualEquipAdjustData
            {
                lowCaliDate = CaliCallMethod.GetInitCaliDate(chl, null, null, 0, 0, CaliType.TYPE_CV, PointLoc.LowPoint, 1.0),
                highCaliDate = CaliCallMethod.GetInitCaliDate(chl, null, null, 0, 0, CaliType.TYPE_CV, PointLoc.HighPoint, 4.0),
            };
            string err = string.Empty;
            // The low point is read, given the true output as its meter value and stopped before
            // the high point runs.
            adjust.RunLow(data, ref err);
            Assert.True(WaitFor(() => data.lowCaliDate.ShowValue != 0), err);
            data.lowCaliDate.MeterValue = MeterRead(chl, false);
            adjust.Stop(null);
            adjust.RunHigh(data, ref err);
            // Waits for more than 2 rather than non-zero, so a leftover reading near the 1 V low
            // point is not taken as the 4 V reading.
            Assert.True(WaitFor(() => data.highCaliDate.ShowValue > 2), err);
            data.highCaliDate.MeterValue = MeterRead(chl, false);
            adjust.Stop(null);
            // KB comes from the two rows. The assert below checks that it reached the bench as
            // CV_0 with the same values as the box.
            adjust.CalculateKB(data);
            adjust.Stop(chl);

            KBValue kb = BoxKBCalc.GetChlCVKBVal(chl.Box, 4, 0, 0);
            Assert.Equal(new[] { kb.lDA_K, kb.lDA_B, kb.lAD_K, kb.lAD_B }, BtsServer.FindChl(UnitIP, 1, 4).Kb["CV_0"]);

            var manual = new ManualCaliAccuracy(_listClient, cfg, _caliFunction, new Tips());
            CaliGridDate cgd = CaliCallMethod.GetInitCaliDate(chl, null, null, 0, 0, CaliType.TYPE_CV, 3.0);
            manual.Run(cgd);
            Assert.True(WaitFor(() => cgd.ShowValue != 0));
            cgd.MeterValue = MeterRead(chl, false);
            manual.Stop(chl);
            // A pass may come back as null or empty; ?? turns both into "".
            Assert.Equal("", manual.CalculatePrec(cgd) ?? "");
        }

        /// <summary>
        /// A first pass checks channels 1 and 2. A second pass takes the unit offline once output
        /// stabilises and brings it back when sampling fails, so the row must carry SamplingErr
        /// instead of passing on a zeroed sample.
        /// </summary>
        [Fact]
        public void LineSequence1_EachChannelOutputsItsCurrent()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            var line = new LineSequence(_listClient, cfg, _caliFunction, log);
            line.StartLine(new List<CaliChannel> { Chl(_mainBox, 1), Chl(_mainBox, 2) });

            Assert.True(2 == line.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(line.listCaliGridDate, r => Assert.False(r.bError, r.strErr + " " + r.CurrSampleValue + " " + r.VolSampleValue));
            Assert.InRange(line.listCaliGridDate[0].CurrSampleValue, 0.5, 0.7);

            // 输出稳定后中位机不应答：采样失败记为错误，不把清零的值当采样值判合格
            cfg.MaxRetestCount = 1;
            // Driven by tip text during StartLine, so the offline window falls between the
            // stabilisation and sampling-failed tips.
            log.OnTip = msg =>
            {
                if (msg.Contains("stabilization")) BtsServer.SetOnline(UnitIP, false);
                if (msg.Contains("sampling failed")) BtsServer.SetOnline(UnitIP, true);
            };
            line.StartLine(new List<CaliChannel> { Chl(_mainBox, 1) });
            // The handler is cleared and the unit forced online even if the sampling-failed tip
            // never came, so later tests find the unit online.
            log.OnTip = null;
            BtsServer.SetOnline(UnitIP, true);
            Assert.True(line.listCaliGridDate[0].bError, string.Join("\n", log.Lines));
            Assert.Equal(Common.Resource.Resource.SamplingErr, line.listCaliGridDate[0].strErr);
        }

        [Fact]
        public void LineSequence2_MainAndAuxVoltagesThroughTheFixture()
        {
            StartBench();
            var cfg = NewConfig();
            // With the CC check on, the CC limits are set to -0.2 and 0.2.
            cfg.CheckWireSeqTestByCC = true;
            cfg.WireSeq2LowRangeLimitValueCC = -0.2;
            cfg.WireSeq2HighRangeLimitValueCC = 0.2;
            var log = new Tips();
            var line = new LineSequence2(_listClient, cfg, _caliFunction, log);
            var chls = new List<CaliChannel> { Chl(_mainBox, 1), Chl(_mainBox, 2), Chl(_tBox, 1), Chl(_tBox, 2) };
            string err = string.Empty;
            // Tools maps all four channels, two main and two from the T box, to fixture channels
            // of the same number.
            line.StartLine(chls, Tools(cfg, chls.ToArray()), ref err);

            // The four channels give two rows.
            Assert.True(2 == line.listCaliGridDate.Count, err + string.Join("\n", log.Lines));
            Assert.All(line.listCaliGridDate, r => Assert.False(r.bError, r.strErr + " " + r.VolSampleValue + " " + r.AuxVolSampleValue));
            Assert.InRange(line.listCaliGridDate[0].AuxVolSampleValue, 3.5, 3.9);
        }

        /// <summary>
        /// Calibrates aux channel 1 against the calibrator at TempIP. It expects seven passing
        /// rows, the first at -40, and at least one sample event per row.
        /// </summary>
        [Fact]
        public void AuxTemperature_ChannelFollowsTheCalibrator()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            var temp = new AuxTemperatureCali(_listClient, cfg, _caliFunction, log);
            var shown = new List<string>();
            temp.actAutoCaliSamp += f => { lock (shown) shown.Add(f); };
            temp.StartLine(new List<CaliChannel> { Chl(_auxBox, 1) },
                new CailBox(DevType.type.unknow, 1, 1, new Device { IP = TempIP }) { conTempIP = TempIP });

            Assert.True(7 == temp.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(temp.listCaliGridDate, r => Assert.False(r.bError, r.SetValue + " " + r.ShowValue));
            // The precision 0 compares after rounding to whole degrees.
            Assert.Equal(-40, temp.listCaliGridDate[0].ShowValue, 0);
            Assert.True(shown.Count >= 7);
        }

        /// <summary>
        /// An offline channel with a CV high of 5 and a CC high of 6 on range 0, which is enough
        /// for the rule classes without a bench.
        /// </summary>
        static CaliChannel RuleChl(int chlID)
        {
            var box = new CailBox(DevType.type.ZWJ, 1, 1, new Device { IP = "127.0.0.199" });
            box.CVRangeHigh.Add(0, 5);
            box.CCRangeHigh.Add(0, 6);
            return new CaliChannel(box, chlID);
        }

        /// <summary>
        /// Checks accuracy codes directly on the rule class, starting on CV, which uses the 4 mV
        /// allowance from the existing note.
        /// </summary>
        [Fact]
        public void AccuracyRule_ToleranceSignAndToolErrorBranches()
        {
            CaliChannel chl = RuleChl(1);
            var prec = new DoCalculatePrec(new CaliSystemConfig { ToolErrPassAdjust = true });
            var errs = new Dictionary<string, bool>();
            prec.UpdateInitSeg(chl, CaliType.TYPE_CV, 0);
            // 5V量程3V点：允许 0.5‰×5V + 0.5‰×3V = 4mV
            prec.CalculatePrec(3.0, 3.0035, 3.0, ref errs);
            Assert.Equal(0, prec.Err_code);
            // A 3.5 mV gap passes, but 4.5 mV is over the 4 mV allowance and gives 12 whether the
            // second or the third argument carries it.
            prec.CalculatePrec(3.0, 3.0045, 3.0045, ref errs);
            Assert.Equal(12, prec.Err_code);
            prec.CalculatePrec(3.0, 3.0, 3.0045, ref errs);
            Assert.Equal(12, prec.Err_code);
            // A negative value on a CV point gives 19. None of these calls pass the trailing flag,
            // so errs stays empty.
            prec.CalculatePrec(3.0, -3.0, 3.0, ref errs);
            Assert.Equal(19, prec.Err_code);
            Assert.Empty(errs);
            // 偏差超过 5‰×量程：判为工装异常
            prec.CalculatePrec(3.0, 3.03, 3.03, ref errs, true);
            Assert.True(errs[BoxCalc.AutoCaliTypeToString(chl, 0, CaliType.TYPE_CV)]);

            // 放电电流须为负
            prec.UpdateInitSeg(chl, CaliType.TYPE_DC, 0);
            // On DC a positive value gives 18, while -3.0 with -3.0 passes with 0.
            prec.CalculatePrec(3.0, 3.0, 3.0, ref errs);
            Assert.Equal(18, prec.Err_code);
            prec.CalculatePrec(3.0, -3.0, -3.0, ref errs);
            Assert.Equal(0, prec.Err_code);
        }

        /// <summary>
        /// Checks KB results and error codes on an offline channel, including that a failed point
        /// pair leaves the box KB in ERR state.
        /// </summary>
        [Fact]
        public void KBRule_TwoPointsGiveKB_BadPointsAreRefused()
        {
            CaliChannel chl = RuleChl(2);
            var calc = new DoCalculateKB(new CaliSystemConfig());
            Func<double, double, double, CaliGridDate> row = (set, show, meter) =>
            {
                CaliGridDate r = CaliCallMethod.GetInitCaliDate(chl, null, null, 0, 0, CaliType.TYPE_CV, set < 2 ? PointLoc.LowPoint : PointLoc.HighPoint, set);
                r.ShowValue = show;
                r.MeterValue = meter;
                return r;
            };
            // 输出偏大1%：DA的K = 标准K×3/3.03
            Assert.True(calc.CalculateKB(row(1, 1.01, 1.01), row(4, 4.04, 4.04)), calc.errStr);
            KBValue kb = BoxKBCalc.GetChlCVKBVal(chl.Box, 2, 0, 0);
            // 32768 / 1.01 = 32443.56, plus 0.5 truncates to 32444. AD K stays at 32768 because
            // shown and meter values match.
            Assert.Equal((int)(32768 / 1.01 + 0.5), kb.lDA_K);
            Assert.Equal(32768, kb.lAD_K);

            // Both points show 1.0 and meter 1.01, so the two points do not differ, which gives
            // 10.
            Assert.False(calc.CalculateKB(row(1, 1.0, 1.01), row(4, 1.0, 1.01)));
            Assert.Equal(10, calc.err_code);
            // Negative meter values give 9.
            Assert.False(calc.CalculateKB(row(1, 1.0, -1.01), row(4, 4.0, -4.04)));
            Assert.Equal(9, calc.err_code);
            // The shown values move 0.5 while the meter moves 3.0, which gives 7 and leaves the
            // stored KB in ERR.
            Assert.False(calc.CalculateKB(row(1, 1.0, 1.0), row(4, 1.5, 4.0)));
            Assert.Equal(7, calc.err_code);
            Assert.Equal(CailEnum.KBValueStatus.ERR, BoxKBCalc.GetChlCVKBVal(chl.Box, 2, 0, 0).nState);
            // 多量程电压同样按电压KB处理
            CaliGridDate low = row(1, 1.0, 1.01), high = row(4, 1.0, 1.01);
            // The same two-equal-points pair typed as TYPE_CV_MULTI must also give 10.
            low.byCaliType = high.byCaliType = CaliType.TYPE_CV_MULTI;
            Assert.False(calc.CalculateKB(low, high));
            Assert.Equal(10, calc.err_code);
            // 同一实例：失败段之后的好段错误码归零
            Assert.True(calc.CalculateKB(row(1, 1.01, 1.01), row(4, 4.04, 4.04)), calc.errStr);
            Assert.Equal(0, calc.err_code);
        }
    }
}
