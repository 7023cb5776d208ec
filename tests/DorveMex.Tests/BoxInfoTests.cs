/*
 * Exercises box configuration changes and NVRAM initialisation against a bench BTS server holding
 * one unit with three lower boxes. Box() starts the bench once per process and builds a fresh
 * Client, CaliFunction and ModifyBoxInfo for each call. It also reads the chosen box's base,
 * voltage and charge-current info, so the cached fields match the bench before a test changes
 * anything. The bench outlives each test, so every test works on its own box (1, 2 or 3) and
 * cannot see another's writes.
 */
using System.Collections.Generic;
using System.Linq;
using Bench;
using Common;
using Common.Cail;
using Common.Log;
using Common.Resource;
using DorveMex.BLL;
using Network;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveMex.Tests
{
    /// <summary>
    /// Box configuration change and maintenance through ModifyBoxInfo (first interface) against the bench
    /// </summary>
    public class BoxInfoTests
    {
        /// <summary>
        /// Server IP, unit IP and port are separate from the ones the other bench test classes use.
        /// </summary>
        const string SvrIP = "127.0.0.205", UnitIP = "127.0.0.206";
        const int BtsPort = 19805;
        /// <summary>
        /// Together with _started, makes the bench start exactly once however many tests call Box.
        /// </summary>
        static readonly object _lock = new object();
        static bool _started;

        class TipLog : ITipLog
        {
            public List<string> Tips = new List<string>();
            /// <summary>
            /// Error-level tips get an "error: " prefix so tests can pick out failures with
            /// StartsWith; the list is locked because SendTip may be called from more than one
            /// thread.
            /// </summary>
            public void SendTip(Leaver level, string msg) { lock (Tips) Tips.Add((level == Leaver.Error ? "error: " : "") + msg); }
        }

        /// <summary>台架：一台中位机，三个下位机（各2通道，两个电流量程）；读回下位机信息</summary>
        static CailBox Box(int xwjID, out CaliFunction caliFunction, out ModifyBoxInfo modify, out TipLog log)
        {
            List<Client> listClient;
            lock (_lock)
            {
                // Client.Port is a static that other test classes also assign, so it is set again
                // on every call, before the Client below is built.
                Client.Port = BtsPort;
                if (!_started)
                {
                    BtsServer.Start(JToken.Parse("{'servers':[{'ip':'" + SvrIP + "','port':" + BtsPort + ",'units':[{'ip':'" + UnitIP + "','devID':3,'boxes':[" +
                        "{'xwjID':1,'chls':2,'chgCurrRanges':[6,1]},{'xwjID':2,'chls':2,'chgCurrRanges':[6,1]},{'xwjID':3,'chls':2,'chgCurrRanges':[6,1]}]}]}]}"));
                    _started = true;
                }
                listClient = new List<Client> { new Client(SvrIP) };
            }
            caliFunction = new CaliFunction(listClient, 31);
            log = new TipLog();
            modify = new ModifyBoxInfo(caliFunction) { logInfo = log };
            // Single throws unless exactly one box of unit 3 has the requested xwjID.
            var box = listClient[0].LookForBox(DevType.type.ZWJ, 3).Single(f => f.xwjID == xwjID);
            Read(caliFunction, box);
            return box;
        }

        static void Read(CaliFunction caliFunction, CailBox box)
        {
            Assert.True(caliFunction.GetBoxBaseInfo(box));
            Assert.True(caliFunction.GetBoxVoltBaseInfo(box, 0));
            // One GetBoxChgCurrBaseInfo per current range, so two reads for the bench's two charge
            // ranges; each must succeed.
            for (byte i = 0; i < box.CurrRangeNum; i++)
                Assert.True(caliFunction.GetBoxChgCurrBaseInfo(box, i));
        }

        [Fact]
        public void ModifiedConfigurationIsReadBackFromTheBox()
        {
            CaliFunction caliFunction; ModifyBoxInfo modify; TipLog log;
            var box = Box(1, out caliFunction, out modify, out log);
            Assert.Equal(2, box.CurrRangeNum);
            Assert.Equal(CailEnum.AuxTempType.NTC, box.TempType);

            // listBoxConfig lists the items being changed; nBoxiD 1 equals the number this box
            // already has.
            var conf = new boxModifyconfig
            {
                nBoxiD = 1, currEffectiveRangeNumber = 1, TempType = CailEnum.AuxTempType.PT100,
                listBoxConfig = { eboxConfig.BoxID, eboxConfig.VoltRange, eboxConfig.CurrRange, eboxConfig.CurrEffectiveRangeNumber, eboxConfig.TempType }
            };
            conf.dicVoltRange[0] = 4.5;
            conf.dicCurrRange[0] = 5;
            conf.dicCurrRange[1] = 1;
            Assert.True(modify.StartModify(conf, box), string.Join("\n", log.Tips));
            Assert.DoesNotContain(log.Tips, f => f.StartsWith("error"));

            // 盒号未变，不下发
            Assert.Null(BtsServer.FindChl(UnitIP, 1, 1).Box.Info["CartonNo"]);
            Assert.DoesNotContain(log.Tips, f => f.Contains(Resource.ModifyTheBoxNumberSuccessfully));
            // Fields are re-read from the bench, so the asserts below check what the box stored,
            // not what the request held.
            Read(caliFunction, box);
            Assert.Equal(4.5, box.CVRangeHigh[0]);
            Assert.Equal(5, box.CCRangeHigh[0]);
            Assert.Equal(1, box.CurrRangeNum);
            Assert.Equal(CailEnum.AuxTempType.PT100, box.TempType);
        }

        [Fact]
        public void RefusedItemFailsTheChangeButTheOthersAreWritten()
        {
            CaliFunction caliFunction; ModifyBoxInfo modify; TipLog log;
            var box = Box(2, out caliFunction, out modify, out log);

            // 盒号1已被下位机1使用
            var conf = new boxModifyconfig
            {
                nBoxiD = 1, TempType = CailEnum.AuxTempType.PT1000,
                listBoxConfig = { eboxConfig.BoxID, eboxConfig.TempType }
            };
            // Box 2 cannot take number 1, so StartModify returns false, yet the temperature type
            // in the same request is still written, as the bench check below shows.
            Assert.False(modify.StartModify(conf, box));

            Assert.Contains("error: " + box + " " + Resource.FailedToModifyTheBoxNumber, log.Tips);
            var bench = BtsServer.FindChl(UnitIP, 2, 1).Box;
            Assert.Null(bench.Info["CartonNo"]);
            Assert.Equal((int)CailEnum.AuxTempType.PT1000, (int)bench.Info["TempType"]);
        }

        [Fact]
        public void InitialisingNVRAMClearsKBAndKeepsTheBoxNumber()
        {
            CaliFunction caliFunction; ModifyBoxInfo modify; TipLog log;
            var box = Box(3, out caliFunction, out modify, out log);
            var chl = BtsServer.FindChl(UnitIP, 3, 2);
            // Gives channel 2 a KB entry on the bench so the wipe has something to clear.
            chl.SetKb(2, 0, 0, true, 33000, 12);

            string info;
            Assert.True(modify.SetBoxInitEEPROM(box, out info));
            // Both results are joined with ";" in info.
            Assert.Equal(Resource.InitialNVRAMSucceeded + ";" + Resource.TheBoxNumberIsReservedSuccessfully, info);
            Assert.Empty(chl.Kb);
            // The box number survives the wipe: the bench holds 3, the same as this box's xwjID.
            Assert.Equal(3, (int)chl.Box.Info["CartonNo"]);
        }
    }
}
