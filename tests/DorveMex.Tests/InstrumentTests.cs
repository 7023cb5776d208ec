/*
 * Runs the instrument drivers against simulated bench devices on fixed loopback addresses. The
 * devices are a BTS server whose channel output feeds the meters, a socket meter, a VISA-addressed
 * meter, an IGBT switching fixture over Modbus TCP and a temperature calibrator. StartBench starts
 * them once per process under a lock and keeps the fixture and calibrator handles in static
 * fields, so tests can read back what the drivers set. Each meter test drives channel 1 to a
 * different fraction of full scale with SetChannelToMeter and expects the driver to return that
 * channel's true voltage to six decimals. Other tests cover the meter's serial and asset lookup, a
 * meter that never answers, the fixture's switch and timeout paths, and setting the calibrator
 * temperature.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Bench;
using Common;
using Common.Cail;
using Common.Log;
using DorveMex.BLL;
using Modbus.Device;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveMex.Tests
{
    /// <summary>
    /// The multimeter drivers, the IGBT fixture and the temperature calibrator against the bench
    /// </summary>
    public class InstrumentTests
    {
        /// <summary>
        /// Each simulated device has its own loopback address; no bench device runs on SilentIP,
        /// which only the unanswered-meter test uses.
        /// </summary>
        const string SvrIP = "127.0.0.170", UnitIP = "127.0.0.171", MeterIP = "127.0.0.172", Meter3458IP = "127.0.0.173",
            IgbtIP = "127.0.0.174", TempIP = "127.0.0.175", SilentIP = "127.0.0.176";
        /// <summary>
        /// Port of the VISA meter's emulator, also written into the VISA map file.
        /// </summary>
        const int Meter3458Port = 11234;
        /// <summary>
        /// Guards the one-time bench start-up, with _meter doubling as the started flag.
        /// </summary>
        static readonly object _lock = new object();
        static InstrMeter34461A _meter;
        static InstrIgbtFixture _igbt;
        static InstrTempCalibrator _temp;

        /// <summary>
        /// Records the message text only, dropping the level, and takes a lock on each add.
        /// </summary>
        class TipLog : ITipLog
        {
            public List<string> Tips = new List<string>();
            public void SendTip(Leaver level, string msg) { lock (Tips) Tips.Add(msg); }
        }

        static void StartBench()
        {
            // The lock plus the null check on _meter mean any number of calls start the bench only
            // once per process.
            lock (_lock)
            {
                if (_meter != null)
                    return;
                // One server with one unit (device 7) holding box 1. The meter emulator reports
                // serial MY60012345, which the asset test looks up.
                BtsServer.Start(JToken.Parse("{'servers':[{'ip':'" + SvrIP + "','port':19770,'units':[{'ip':'" + UnitIP + "','devID':7,'boxes':[{'xwjID':1}]}]}]}"));
                _meter = InstrMeter34461A.Start(JToken.Parse("{'ip':'" + MeterIP + "','port':5025,'webPort':80}"), "MY60012345");
                Instr3458A.Start(JToken.Parse("{'ip':'" + Meter3458IP + "','port':" + Meter3458Port + "}"));
                // The fixture takes switchMs (100 ms) to reach its new status; the timeout test
                // waits only 20 ms against it.
                _igbt = InstrIgbtFixture.Start(JToken.Parse("{'ip':'" + IgbtIP + "','softVer':258,'splitFlow':100,'switchMs':100}"));
                _temp = InstrTempCalibrator.Start(JToken.Parse("{'ip':'" + TempIP + "'}"));
                // Points VISA address resolution at a map file that sends GPIB7::9::INSTR to the
                // emulator's TCP endpoint, matching the interface and address the VISA tests use.
                Ivi.Visa.Interop.ResourceManager.MapFile = Path.Combine(Path.GetTempPath(), "visa_test.map");
                File.WriteAllText(Ivi.Visa.Interop.ResourceManager.MapFile, "GPIB7::9::INSTR = " + Meter3458IP + ":" + Meter3458Port + "\n");
            }
        }

        /// <summary>通道1恒压输出并切到万用表, 返回真实输出(V)</summary>
        static double SetChannelToMeter(long daCount)
        {
            // Channel 1 of box 1 on the unit. Step type 17 with the given DA count sets a
            // constant-voltage output, and MeterChl names the channel switched to the meters.
            var chl = BtsServer.FindChl(UnitIP, 1, 1);
            chl.SetStep(17, 0, daCount);
            BtsUnit.MeterChl = chl;
            return chl.TrueVoltage();
        }

        /// <summary>
        /// Polls every 50 ms for up to 100 tries (about 5 s) until the driver's reading is
        /// non-zero. A true zero reading can't be told from no reading, so every test uses a
        /// non-zero DA count.
        /// </summary>
        static double WaitReading(MultimeterImp meter)
        {
            for (int i = 0; i < 100 && meter._dActualMultValue == 0; i++)
                Thread.Sleep(50);
            return meter._dActualMultValue;
        }

        [Fact]
        public void MultKeySight_34461A_ReadsTheChannelSwitchedToTheMeter()
        {
            StartBench();
            // Half of full scale; each meter test uses a different fraction, so a value left over
            // from another test would not match.
            double expected = SetChannelToMeter(BtsBox.FullCount / 2);
            var cfg = new CaliSystemConfig { DVPrecision = CailEnum.MeterPrecision.FiveDigit };
            // Connects by IP, sets the 10 V range at five-digit precision, then starts the
            // background measurement that fills the value WaitReading polls.
            var meter = new MultKeySight_34461A(cfg, null, new TipLog());
            Assert.True(meter.Connect(new CailBox(DevType.type.unknow, 1, 1, new Device()) { conMultIP = MeterIP }));
            meter.CaliDVConfig(CailEnum.MeterVolRange.diafVR10V, cfg.DVPrecision);
            meter.StartMeasurement();
            double value = WaitReading(meter);
            meter.Stop();
            Assert.Equal(expected, value, 6);
        }

        [Fact]
        public void KeySight_34461A_GetValue_ReadsTheChannel()
        {
            StartBench();
            double expected = SetChannelToMeter(BtsBox.FullCount / 4);
            // The low-level driver, used synchronously: connect, configure range and NPLC, then
            // one blocking read.
            var meter = new KeySight_34461A(MeterIP);
            Assert.True(meter.Connect());
            Assert.True(meter.SetVoltConf(MultimeterEnum.RangeTypes.R_10V, MultimeterEnum.NplcTypes.NPLC_10));
            Assert.True(meter.GetValue(MultimeterEnum.NplcTypes.NPLC_10, out double value));
            meter.Disconnect();
            Assert.Equal(expected, value, 6);
        }

        [Fact]
        public void MultKeySight_3458A_ReadsOverVisa()
        {
            StartBench();
            double expected = SetChannelToMeter(BtsBox.FullCount / 3);
            // No IP here: the driver reaches the meter through the VISA interface and address,
            // resolved by the map file written in StartBench.
            var cfg = new CaliSystemConfig { VISA_InterfaceID = "GPIB7", VISA_Address = "9", DVPrecision = CailEnum.MeterPrecision.FiveDigit };
            var meter = new MultKeySight_3458A(cfg, null, new TipLog());
            Assert.True(meter.Connect(new CailBox(DevType.type.unknow, 1, 1, new Device())));
            meter.StartMeasurement();
            double value = WaitReading(meter);
            meter.Stop();
            Assert.Equal(expected, value, 6);
        }

        [Fact]
        public void KeySight_3458A_ConnectsAndReads()
        {
            StartBench();
            double expected = SetChannelToMeter(BtsBox.FullCount / 5);
            // Interface 7 and address 9 match the GPIB7::9 entry in the map file.
            var meter = new KeySight_3458A(7, 9);
            Assert.True(meter.Connect());
            Assert.True(meter.SetVoltConf(MultimeterEnum.RangeTypes.R_10V, MultimeterEnum.NplcTypes.NPLC_1));
            Assert.True(meter.GetValue(MultimeterEnum.NplcTypes.NPLC_1, out double value));
            meter.Disconnect();
            Assert.Equal(expected, value, 6);
        }

        [Fact]
        public void Multimeter_SerialFromItsWebPage_ThenAssetRecordFromTheAssetErp()
        {
            StartBench();
            // 资产ERP的令牌密钥与程序的 CaliAssetCode.ini 相同
            string key = IniFile.Read(BTS.ConfigDir() + "\\CaliAssetCode.ini", "BTS", "EncryKey", "", 1024);
            // Binding to port 0 yields a free port, which is released at once for the web API.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var web = WebApi.Start(new BenchSettings { Root = JObject.Parse("{'meterSerial':'MY60012345','web':{'port':" + port + ",'encryKey':'" + key + "','assetsNo':'DMM-7'}}") });
            // Points the program's web root at the local web API.
            CaliRTData_Upload.WriteIni_GetCaliTaskID("WebRoot", "http://127.0.0.1:" + port);
            try
            {
                var cfg = new CaliSystemConfig();
                cfg.listMultIP.Add(MeterIP);
                var online = new CaliOnline(new List<Network.Client>(), cfg, null, new TipLog());
                var assets = new BlockingCollection<Dictionary<string, AssetsDetailModel>>();
                // The asset dictionary reported by the search is queued, so the test thread can
                // wait for it.
                online.actdicMutiMeterAssetInfo = assets.Add;
                // Searches the meters in listMultIP: the serial comes from the meter's web page
                // and is looked up in the asset service, which answers DMM-7 for it.
                new DorveMex.Methods.CaliMethodsEx.UpdateTreeViewBox(new List<Network.Client>(), new TreeView(), cfg, online).SearchMultiMeter();
                // Waits up to 20 s for the callback.
                Assert.True(assets.TryTake(out var dic, 20000));
                Assert.Equal("DMM-7", dic["MY60012345"].AssetsNo);
            }
            finally
            {
                web.Stop();
            }
        }

        [Fact]
        public void MultKeySight_34461A_MeterThatDoesNotAnswer_TimesOutWithATip()
        {
            // Accepts connections on the meter port but never answers, so the connection succeeds
            // while every query times out.
            var listener = new TcpListener(IPAddress.Parse(SilentIP), 5025);
            listener.Start();
            try
            {
                var log = new TipLog();
                var meter = new MultKeySight_34461A(new CaliSystemConfig { DVPrecision = CailEnum.MeterPrecision.SixDigit }, null, log);
                Assert.True(meter.Connect(new CailBox(DevType.type.unknow, 1, 1, new Device()) { conMultIP = SilentIP }));
                // The read fails, leaves value at 0 and logs the timeout tip.
                Assert.False(meter.GetMultValue(out double value));
                Assert.Equal(0, value);
                Assert.Contains(Common.Resource.Resource.DirConneMultiTimedOut, log.Tips);
                meter.Stop();
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ToolOperation_IGBT_SwitchPollsStatusThenCloses()
        {
            StartBench();
            // A 2 s wait gives the fixture's 100 ms switch time to complete.
            var cfg = new CaliSystemConfig { ToolWaitTime = 2000 };
            var log = new TipLog();
            var tool = new ToolOperation(new List<Network.Client>(), cfg, null, log);
            // Modbus TCP master on the fixture's port 502. It is attached to the box and used both
            // by the driver and by the direct register read below.
            var toolBox = new CailBox(DevType.type.unknow, 1, 1, new Device()) { ModbusMaster = ModbusIpMaster.CreateIp(new TcpClient(IgbtIP, 502)) };
            var chl = new CaliChannel(toolBox, 3);
            bool needSwitch = true;

            // Step 18 on channel 3: the fixture ends on channel 3, side 2, and needSwitch is
            // cleared once the switch is done.
            Assert.True(tool.SwitchTool_IGBT(toolBox.ModbusMaster, 18, chl, ref needSwitch));
            Assert.False(needSwitch);
            Assert.Equal(3, _igbt.SwitchedChl);
            Assert.Equal(2, _igbt.Side);

            // Closing returns the fixture to channel 0, and input register 30001 then reads
            // OUTPUT_DISABLE; neither call logs a tip.
            tool.ToolChlClose_IGBT(chl, toolBox);
            Assert.Equal(0, _igbt.SwitchedChl);
            Assert.Equal((ushort)IGBT_ToolDefine.ToolStatus.OUTPUT_DISABLE, toolBox.ModbusMaster.ReadInputRegisters(30001, 1)[0]);
            Assert.Empty(log.Tips);
        }

        [Fact]
        public void ToolOperation_IGBT_StatusNotReachedInToolWaitTime_Fails()
        {
            StartBench();
            var log = new TipLog();
            // 20 ms is shorter than the fixture's 100 ms switch time, so the expected status does
            // not arrive in time.
            var tool = new ToolOperation(new List<Network.Client>(), new CaliSystemConfig { ToolWaitTime = 20 }, null, log);
            var master = ModbusIpMaster.CreateIp(new TcpClient(IgbtIP, 502));
            bool needSwitch = true;
            // The call fails, leaves needSwitch set and logs exactly one tip; this channel has no
            // box.
            Assert.False(tool.SwitchTool_IGBT(master, 17, new CaliChannel(null, 2), ref needSwitch));
            Assert.True(needSwitch);
            Assert.Single(log.Tips);
        }

        [Fact]
        public void TemperatureCaliTool_SetTempValue_SendsTheSetFrame()
        {
            StartBench();
            // PT100 probe with compensation on; the emulator then reports probe code 3 and the
            // compensation flag as set.
            var cfg = new CaliSystemConfig { tempCaliProbetype = CailEnum.TempCaliProbetype.PT100Ohm, OpenTemperatureCompensation = true };
            var tool = new TemperatureCaliTool(cfg, new TipLog());
            Assert.True(tool.Connect(TempIP));
            tool.SetTempValue(-40.5);
            // The emulator's output is polled for up to 2 s (40 × 50 ms) before the tool is
            // closed.
            for (int i = 0; i < 40 && _temp.OutputC != -40.5; i++)
                Thread.Sleep(50);
            tool.Close();
            Assert.Equal(-40.5, _temp.OutputC);
            Assert.Equal(3, _temp.Probe);
            Assert.True(_temp.Compensation);
        }
    }
}
