using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Bench;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using DorveMex.BLL;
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
        const string SvrIP = "127.0.0.190", UnitIP = "127.0.0.191", MeterIP = "127.0.0.192", TempIP = "127.0.0.193";
        const int BtsPort = 19790;
        static readonly object _lock = new object();
        static List<Client> _listClient;
        static CaliFunction _caliFunction;
        static CailBox _mainBox, _auxBox, _toolBox;

        class Tips : ITipLog
        {
            public List<string> Lines = new List<string>();
            public void SendTip(Leaver level, string msg) { lock (Lines) Lines.Add(level + " " + msg); }
        }

        /// <summary>台架：一台中位机（主通道4个、辅助通道2个、工装），万用表，温度校准仪</summary>
        static void StartBench()
        {
            lock (_lock)
            {
                if (_listClient != null) return;
                InstrMeter34461A.Start(JToken.Parse("{'ip':'" + MeterIP + "','port':5025,'webPort':18092}"), "MY60012399");
                InstrTempCalibrator.Start(JToken.Parse("{'ip':'" + TempIP + "','port':8080}"));
                BtsServer.Start(JToken.Parse("{'port':" + BtsPort + ",'servers':[{'ip':'" + SvrIP + "','units':[{'ip':'" + UnitIP + "','devID':5,'boxes':[" +
                    "{'xwjID':1,'boxType':'Std','chls':4,'voltRanges':[5.0],'chgCurrRanges':[6.0],'gainErr':0.01,'offsetErr':0.003}," +
                    "{'xwjID':2,'boxType':'Aux','chls':2,'voltRanges':[5.0]}," +
                    "{'xwjID':3,'boxType':'NewToolIT6802','chls':4,'voltRanges':[5.0],'chgCurrRanges':[6.0]}]}]}]}"));
                Client.Port = BtsPort;
                var list = new List<Client> { new Client(SvrIP) };
                _caliFunction = new CaliFunction(list, 41);
                Device dev = list[0].LookForAllDev(DevType.type.ZWJ).Single();
                new CaliOnline(list, NewConfig(), _caliFunction, new Tips()).Online_Dev(dev);
                List<CailBox> boxes = list[0].LookForBox(dev.DevType, dev.DevID);
                _mainBox = boxes.Single(f => f.xwjID == 1);
                _auxBox = boxes.Single(f => f.xwjID == 2);
                _toolBox = boxes.Single(f => f.xwjID == 3);
                _listClient = list;
            }
        }

        /// <summary>短等待、1个调整段（10%~90%）、万用表直接测电流</summary>
        static CaliSystemConfig NewConfig()
        {
            var cfg = new CaliSystemConfig
            {
                ToolWaitTime = 0, VoltOutputWait = 50, ChlSwitchWaitTime = 0, RetestWaitTimeInter = 150, nTestOKInterval = 50,
                MaxRetestCount = 4, nCranialCount = 0, IsGetDCI = true,
                listCaliAccuNeedCaliRange = new List<int> { 1 }, listEquipAdjustNeedCaliRange = new List<int> { 1 },
            };
            cfg.PrecisDefault = false;
            cfg.CalTypeDefault = false;
            foreach (var sel in new[] { cfg.PrecTypeSel, cfg.CaliTypeSel })
            {
                sel.bCV = sel.bCC = true;
                sel.bDV = sel.bDC = sel.bAuxDV = sel.bAuxTemp = false;
            }
            foreach (var t in new[] { CailEnum.CaliStype.CV, CailEnum.CaliStype.CC })
                cfg.CaliSegmGather_1.listCaliSegm.Add(new CaliSegm { sType = t, RangeID = 1, SegmID = 1, IsSelect = true, lowValueRatio = 10, HighValueRatio = 90 });
            return cfg;
        }

        static CailBox MultBox()
        {
            return new CailBox(DevType.type.unknow, 1, 1, new Device { IP = MeterIP }) { conMultIP = MeterIP };
        }

        static CaliChannel Chl(CailBox box, int chlID)
        {
            return _listClient[0].GetCailChannel(box, chlID - 1);
        }

        static Dictionary<string, CailBox> Tools(CaliSystemConfig cfg, params CaliChannel[] chls)
        {
            foreach (var c in chls) cfg.dicDevChlAndToolChlMap[c.ToString()] = c.ChlID;
            return chls.ToDictionary(c => c.ToString(), c => _toolBox);
        }

        static CaliAccu NewCaliAccu(CaliSystemConfig cfg, ITipLog log)
        {
            return new CaliAccu(_listClient, cfg, 41, _caliFunction, new MultKeySight_34461A(cfg, _caliFunction, log), log);
        }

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

        [Fact]
        public void AccuracyCheck_FreshChannelFailsOnItsOwnError_AndRetestKeepsIt()
        {
            StartBench();
            var cfg = NewConfig();
            var log = new Tips();
            CaliChannel chl = Chl(_mainBox, 1);
            var accu = NewCaliAccu(cfg, log);
            accu.OnlyCaliAccuErr = true;
            cfg.nCranialCount = 1;

            accu.StartPrecisCali(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox());

            // CV、CC各5个点，都超差：通道读数与万用表之差就是台架上该通道的误差
            Assert.True(10 == accu.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(accu.listCaliGridDate, r => Assert.True(r.bError, r.ShowValue + " " + r.MeterValue));
            CaliGridDate cv = accu.listCaliGridDate.First(r => r.byCaliType == CaliType.TYPE_CV);
            Assert.NotEqual(0, cv.MeterValue);
            Assert.True(Math.Abs(cv.ShowValue - cv.MeterValue) > 0.001, cv.ShowValue + " " + cv.MeterValue);
            // 复测了一轮
            Assert.All(accu.listCaliGridDate, r => Assert.Equal(2, r.cali_count));
        }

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
            BtsChannel benchChl = BtsServer.FindChl(UnitIP, 1, 2);
            Assert.True(benchChl.Kb.ContainsKey("CV_0") && benchChl.Kb.ContainsKey("CC_0"));
            KBValue kb = BoxKBCalc.GetChlCVKBVal(chl.Box, 2, 0, 0);
            Assert.Equal(new[] { kb.lDA_K, kb.lDA_B, kb.lAD_K, kb.lAD_B }, benchChl.Kb["CV_0"]);

            var accu = NewCaliAccu(cfg, log);
            accu.StartPrecisCali(new List<CaliChannel> { chl }, Tools(cfg, chl), MultBox());
            Assert.True(10 == accu.listCaliGridDate.Count, string.Join("\n", log.Lines));
            Assert.All(accu.listCaliGridDate, r => Assert.False(r.bError, r.strErr + " " + r.SetValue + " " + r.ShowValue + " " + r.MeterValue));
        }
    }
}
