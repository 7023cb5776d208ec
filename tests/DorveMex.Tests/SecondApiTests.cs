using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Bench;
using Common;
using Common.Cail;
using Common.NewCali;
using DorveMex.Models;
using MySqlConnector;
using CaliChannel = Common.NewCali.CaliChannel;
using MySqlHelper = Common.MySqlHelper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveMex.Tests
{
    /// <summary>
    /// The second calibration interface (CaliProcess, XwjHelper over CaliCmdManage) against the bench, and the ALDETOR table
    /// </summary>
    [Collection("Bench")]
    public class SecondApiTests
    {
        /// <summary>
        /// These IPs and ports differ from MesTests so both benches can exist at once.
        /// </summary>
        const string SvrIP = "127.0.0.180", UnitIP = "127.0.0.181";
        const int BtsPort = 19780, WebPort = 18097;
        static readonly object _lock = new object();
        static CaliProcess _proc;

        /// <summary>
        /// Searching covers only the bench server IP.
        /// </summary>
        static CaliSystemConfig Config()
        {
            var conf = new CaliSystemConfig();
            conf.listServerIP.Add(SvrIP);
            return conf;
        }

        /// <summary>起bench（BTS服务器与Web接口），建CaliProcess并在线搜索</summary>
        static CaliProcess Online()
        {
            lock (_lock)
            {
                // Written on every call, even when the process is cached, because other tests
                // change this static port and the web root.
                Network.Client.Port = BtsPort;
                // 其他测试也指向各自的web接口
                IniFile.Write(BTS.ConfigDir() + "\\GetCaliTaskID.ini", "BTS", "WebRoot", "http://127.0.0.1:" + WebPort);
                // The bench and the online search happen once per run. Later callers reuse the
                // same process.
                if (_proc != null)
                    return _proc;
                // Unit 8 has box 1 with 4 channels and two current ranges, and box 2 with 2
                // channels.
                BtsServer.Start(JToken.Parse("{'servers':[{'ip':'" + SvrIP + "','port':" + BtsPort + ",'units':[{'ip':'" + UnitIP + "','devID':8,'devType':2,'boxes':[" +
                    "{'xwjID':1,'chls':4,'chgCurrRanges':[1,6]},{'xwjID':2,'chls':2}]}]}]}"));
                WebApi.Start(new BenchSettings { Root = JObject.Parse("{'meterSerial':'MY1','web':{'port':" + WebPort +
                    ",'account':'cali','password':'pw','encryKey':'k','assetsNo':'A1','assetsName':'DMM','model':'34461A'}}") });
                var proc = new CaliProcess(Config());
                var done = new ManualResetEvent(false);
                // Subscribed before StartOnline so a fast finish is not missed.
                proc.OnlineFinishEvent += () => done.Set();
                proc.StartOnline();
                Assert.True(done.WaitOne(60000));
                _proc = proc;
                return proc;
            }
        }

        static CaliXwjBox Box(int xwjID)
        {
            // Takes the first box with this ID across all units.
            return Online().TreeInfo.ListDev.SelectMany(f => f.ListNode).Select(f => f.Xwj).First(f => f.XwjID == xwjID);
        }

        /// <summary>XwjHelper，弹窗记入列表并按 answer 回答</summary>
        class Helper
        {
            public XwjHelper Xwj;
            public List<CaliMsgShow> Msgs = new List<CaliMsgShow>();
            public List<string> Tips = new List<string>();
            public AutoResetEvent MsgEvent = new AutoResetEvent(false);

            public Helper(CaliMsgShow.ResultTypes answer = CaliMsgShow.ResultTypes.Yes)
            {
                Xwj = new XwjHelper(Online().CmdManage);
                Xwj.SendTipEvent += (l, s) => { lock (Tips) Tips.Add(s); };
                // The answer is set before the message is recorded, so the code waiting on the box
                // sees it. The AutoResetEvent lets each Wait consume one signal.
                Xwj.ShowMessageBoxEvent += m => { m.SetResult(answer); lock (Msgs) Msgs.Add(m); MsgEvent.Set(); };
            }

            public CaliMsgShow Wait()
            {
                Assert.True(MsgEvent.WaitOne(60000));
                lock (Msgs) return Msgs.Last();
            }
        }

        [Fact]
        public void OnlineTreeAndErpLogin()
        {
            var proc = Online();
            var dev = Assert.Single(proc.TreeInfo.ListDev);
            Assert.Equal(UnitIP, dev.Dev.IP);
            // A name ending in "()" would mean the unit details were not filled in.
            Assert.False(dev.Text.EndsWith("()"), dev.Text);
            var xwj = dev.ListNode.ToList();
            Assert.Equal(new[] { 4, 2 }, xwj.Select(f => f.ListChild.Count).ToArray());
            Assert.Equal(5.0, xwj[0].Xwj.DicVoltRange[0]);
            // Two current ranges come from chgCurrRanges [1,6].
            Assert.Equal(2, xwj[0].Xwj.CurrRangeNum);

            bool? ok = null;
            var login = new ManualResetEvent(false);
            proc.NsapLoginEvent += (b, m) => { ok = b; login.Set(); };
            proc.ErpLogin("cali", "wrong");
            Assert.True(login.WaitOne(10000));
            Assert.False(ok);
            // Without the reset the second WaitOne would return at once on the earlier signal.
            login.Reset();
            Thread.Sleep(1000);   // 上一个登录线程结束后才能再登录
            proc.ErpLogin("cali", "pw");
            Assert.True(login.WaitOne(10000));
            Assert.True(ok);

            var task = proc.AddCaliTask(11);
            Assert.Same(task, proc.LookForCaliTask(task.GUID));
        }

        [Fact]
        public void BoxJobs()
        {
            var box = Box(1);
            var h = new Helper();
            var bench = BtsServer.FindChl(UnitIP, 1, 1).Box;

            // 分流阻抗
            h.Xwj.ModifyImpedance(box, new Dictionary<int, double> { { 0, 0.002 } });
            Assert.Equal(CaliMsgShow.MsgBoxIconTypes.Information, h.Wait().IconType);
            Assert.Equal(0.002, (double)bench.Info["Resis_1_0"]);
            Assert.Equal(0.002, box.SplitFlow);

            // 修改配置：电压范围、电流范围个数、电压分段、温度类型
            var conf = new CaliXwjConfig(box);
            conf.ListSelect.AddRange(new[] { CaliXwjConfig.ConfTypes.VoltRange, CaliXwjConfig.ConfTypes.CurrRangeNum,
                CaliXwjConfig.ConfTypes.VoltSectionNum, CaliXwjConfig.ConfTypes.AuxTempType });
            conf.DicVoltRange[0] = 4.0;
            conf.CurrRangeNum = 1;
            conf.VoltSegNum = 3;
            conf.TempType = CaliEnum.TempComponentTypes.Thermistor;
            h.Xwj.StartModifyThread(box, conf);
            Assert.Equal(Common.Resource.Resource.ModifCompletedPleaseRestart, h.Wait().Msg);
            Assert.Equal(4.0, bench.VoltRanges[0]);
            Assert.Equal(1, (int)bench.Info["ValidCurrRangeNum"]);
            Assert.Equal(3, (int)bench.Info["Seg_CV"]);
            Assert.Equal(1, (int)bench.Info["TempType"]);
            // After the change no channel may stay occupied or in calibration mode.
            Assert.DoesNotContain(bench.Chls, f => f.Occupied || f.CaliMode);

            // 读KB；导出未调整过的下位机的KB：每个通道整张表（CC、CV、DC、DV 各量程）
            bench.Chls[0].SetKb(2, 0, 0, false, 33000, 12);
            h.Xwj.StartReadKB(box);
            Assert.True(SpinWait.SpinUntil(() => box.DicChlKB.ContainsKey(0) && box.DicChlKB[0].Any(f => f.StepType == CaliEnum.StepADTypes.VoltFactor
                && f.IntAfterKB.DA_K == 33000) && !bench.Chls.Any(f => f.Occupied), 10000));
            string path = Path.Combine(Path.GetTempPath(), "h6_kb.bin");
            File.Delete(path);
            h.Xwj.StartExportKB(Box(2), path);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(path) && new FileInfo(path).Length > 0, 10000));
            var kbs = Serializer.DeserializeBinary<Dictionary<int, List<CaliXwjKB>>>(path, null, "test");
            // Box 2 is untouched, so each of its 2 channels has 4 entries at the default DA_K
            // 32768.
            Assert.Equal(new[] { 4, 4 }, kbs.Values.Select(f => f.Count(k => k.IntAfterKB.DA_K == 32768)).ToArray());

            // 清EEPROM并保留箱号
            h.Xwj.StartClearEEThread(box);
            Assert.Equal(CaliMsgShow.MsgBoxIconTypes.OkCircle, h.Wait().IconType);
            Assert.Empty(bench.Chls[0].Kb);

            // 辅助温度偏移
            short[] offsets = { 1, -2, 3, 0, 0, 0, 0, 5 };
            Assert.True(h.Xwj.SetAuxTempOffset(box, offsets));
            // Zeroed so the values compared next must come from the read.
            box.AuxTempOffset = new short[8];
            Assert.True(h.Xwj.GetAuxTempOffset(box));
            Assert.Equal(offsets, box.AuxTempOffset);

            // 占用查询并释放
            bench.Chls[1].Occupied = true;
            // Channel 1 is occupied, so a Yes/No prompt appears. Helper answers Yes, which
            // releases it.
            h.Xwj.QueryXwjOccupy(box, new List<CaliChannel> { Online().CmdManage.LookForCaliChl(box, 1) });
            Assert.Equal(CaliMsgShow.MsgBoxBtnTypes.YesNo, h.Wait().BtnType);
            Assert.False(bench.Chls[1].Occupied);

            // 零点校准
            h.Xwj.StartZeroPointCali(box, 1);
            // Checked straight after the call, with no wait.
            Assert.True(box.SpecialFun.IsZeroPointCaliSuccess);
            Assert.NotNull(bench.Info["ZeroPoint"]);

            // 温度对照表
            var table = Enumerable.Range(0, 9).Select(i => new TempeTable { Temperature = -20 + i * 10, value = i * 0.4 }).ToList();
            h.Xwj.SetComparisonTable(box, true, table, 10);
            Assert.Equal(Common.Resource.Resource.CompleLoadingTempCompTable, h.Wait().Msg);
            Assert.Equal(14, bench.Info["TempTable_0"]["values"].Count());
            // 0.4 reaches the bench as 40.
            Assert.Equal(40, (int)bench.Info["TempTable_0"]["values"][1]);
        }

        [Fact]
        public void BoxChangeRefused()
        {
            var box = Box(2);
            var h = new Helper();
            var conf = new CaliXwjConfig(box);
            conf.ListSelect.AddRange(new[] { CaliXwjConfig.ConfTypes.EddyBoxNum, CaliXwjConfig.ConfTypes.VoltRange });
            // A box-number change combined with voltage range 50 must be refused as a whole.
            conf.BoxID = 1;
            conf.DicVoltRange[0] = 50;
            h.Xwj.StartModifyThread(box, conf);
            var msg = h.Wait();
            Assert.Equal(Common.Resource.Resource.modifyErrPleaseCheck, msg.Msg);
            var bench = BtsServer.FindChl(UnitIP, 2, 1).Box;
            // Nothing is written: no carton number, the range stays at 5.0, and all channels are
            // released.
            Assert.Null(bench.Info["CartonNo"]);
            Assert.Equal(5.0, bench.VoltRanges[0]);
            Assert.DoesNotContain(bench.Chls, f => f.Occupied || f.CaliMode);
        }

        [Fact]
        public void AldetorTableCreated()
        {
            // Brings up the shared bench and settings first.
            Online();
            var conf = Config();
            conf.IsALDETORMode = true;
            using (var conn = new MySqlConnection(MySqlHelper.ConnString("127.0.0.1")))
            {
                conn.Open();
                new MySqlCommand("DROP TABLE IF EXISTS aldetor_cali", conn).ExecuteNonQuery();
                // Constructing a process in ALDETOR mode creates the table, expected with 7
                // columns.
                new CaliProcess(conf);
                var cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema='bts63' AND table_name='aldetor_cali'", conn);
                Assert.Equal(7, Convert.ToInt32(cmd.ExecuteScalar()));
            }
        }
    }
}
