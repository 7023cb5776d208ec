/*
 * Tests the ERP/MES client code against a local web API started fresh for each test. It covers
 * login and token storage, calibration task IDs per box and channel, sample and KB uploads,
 * task-finished and zero-point results, and saving failed uploads to send again later. The
 * constructor starts the web API on a free port and writes the web root, account, password and an
 * empty token into the program's settings, so each test begins logged out; Dispose stops the
 * server. Tests read what the server received through Received and compare the JSON bodies with
 * the rows and boxes they built. Task IDs sit on each box in dicCaliTaskID, keyed by unit IP and
 * box number, with the channel appended for sub-tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bench;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using DorveMex.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveMex.Tests
{
    /// <summary>ERP登录、校准任务ID、上传与失败重传 (对台架的web接口)</summary>
    public class MesTests : IDisposable
    {
        /// <summary>
        /// Credentials the web API accepts; the constructor also stores them in the program's
        /// settings.
        /// </summary>
        const string Account = "cali", Password = "cali@2026";
        readonly WebApi _web;

        public MesTests()
        {
            // Port 0 yields a free port, released at once so the web API can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var settings = new BenchSettings
            {
                Root = JObject.Parse($"{{'meterSerial':'MY60012345','web':{{'port':{port},'account':'{Account}','password':'{Password}','encryKey':'k'}}}}")
            };
            _web = WebApi.Start(settings);
            CaliRTData_Upload.WriteIni_GetCaliTaskID("WebRoot", $"http://127.0.0.1:{port}");
            CaliRTData_Upload.WriteIni_GetCaliTaskID("account", Account);
            CaliRTData_Upload.WriteIni_GetCaliTaskID("password", Password);
            // An empty token makes the first authorised call log in.
            CaliRTData_Upload.WriteIni_GetCaliTaskID("Token", "");
            // Both instances are created only for their constructors' side effects and then
            // discarded.
            new CaliRTData_Upload(new DefaultCaliInfo());
            new CaliKBValue_Upload(new DefaultCaliInfo());
        }

        public void Dispose()
        {
            _web.Stop();
        }

        static CailBox NewBox(string ip = "127.0.0.2")
        {
            var box = new CailBox(DevType.type.BRAMEDOR_CDC, 1, 3, new Device { IP = ip, ZwjGuid = "ZWJ-1", ZwjVer = "1.0" })
            {
                LogicChannelNum = 2,
                SerialNumber = "SN0001",
                UniqueGUID = new byte[] { 0xA1, 0xB2 },
            };
            box._boxType = CailEnum.BoxType.COMMON;
            return box;
        }

        /// <summary>
        /// A snapshot of the received requests whose URL ends with api, taken under a lock on the
        /// server's list.
        /// </summary>
        static List<KeyValuePair<string, string>> Received(WebApi web, string api)
        {
            lock (web.Received) return web.Received.Where(f => f.Key.EndsWith(api)).ToList();
        }

        [Fact]
        public void ErpLogin_WrongPassword_NoToken()
        {
            // With a wrong password the login fails and the token stays empty; after the password
            // is restored, the next login stores a token.
            CaliRTData_Upload.WriteIni_GetCaliTaskID("password", "wrong");
            Assert.False(CaliRTData_Upload.GetToken_login());
            Assert.Equal("", CaliRTData_Upload.ReadIni_GetCaliTaskID("Token"));

            CaliRTData_Upload.WriteIni_GetCaliTaskID("password", Password);
            Assert.True(CaliRTData_Upload.GetToken_login());
            Assert.NotEqual("", CaliRTData_Upload.ReadIni_GetCaliTaskID("Token"));
        }

        [Fact]
        public void TaskIds_Then_SampleAndKBBodies_FromRows()
        {
            // 两台中位机上箱号相同的下位机
            CailBox box = NewBox(), other = NewBox("127.0.0.3");
            var getTask = new GetCaliTaskID(new CaliSystemConfig());
            // 无Token: 平台返回401, 登录后重发
            Assert.True(getTask.GetCaliTaskID_Upload(new List<CailBox> { box, other }));
            // The main task key is unit IP and box number, and the sub-task key adds the channel.
            // The same box number on another unit gets its own task ID.
            long taskId = box.dicCaliTaskID["127.0.0.2_3"];
            long sub2 = box.dicCaliTaskID["127.0.0.2_3_2"];
            Assert.NotEqual(taskId, other.dicCaliTaskID["127.0.0.3_3"]);

            var chl = new CaliChannel(box, 2);
            // A current row flagged bError: set value 10 on range 20 gives cali_scale 10/20×100 =
            // 50, and the error shows as state 4, conclusion 2 and err_code 7.
            var row = new CaliGridDate
            {
                caliChl = chl, byCaliType = (byte)CAIL_STEP_NAME.CAIL_Step_DCur, dRangeVal = 20, SetValue = 10, MeterValue = 10.01,
                ShowValue = 10.02, bError = true, err_code = 7, cali_count = 1, StartTime = DateTime.Now
            };
            // Sequence counters per task, carried across calls through ref.
            var seq = new Dictionary<long, short>();
            var rowOther = new CaliGridDate { caliChl = new CaliChannel(other, 1), byCaliType = (byte)CAIL_STEP_NAME.CAIL_Step_Vol, dRangeVal = 5, SetValue = 1, StartTime = DateTime.Now };
            // Rows of one box go out together: row appears twice and gets seq_id 1 and 2 in one
            // body. rowOther follows in its own body, carrying the other unit's channel-1 sub-task
            // ID.
            CaliRTData_Upload.RTData_Upload(new List<CaliGridDate> { row, rowOther, row }, ref seq);
            var bodies = Received(_web, "v4/sample").Select(f => JObject.Parse(f.Value)).ToList();
            Assert.Equal(other.dicCaliTaskID["127.0.0.3_3_1"], (long)bodies.Last()["data"][0]["task_sub_id"]);
            var sample = bodies[bodies.Count - 2];
            Assert.Equal(taskId, (long)sample["task_id"]);
            var d = (JArray)sample["data"];
            Assert.Equal(sub2, (long)d[0]["task_sub_id"]);
            Assert.Equal(new[] { 1, 2 }, d.Select(f => (int)f["seq_id"]).ToArray());
            Assert.Equal(4, (int)d[0]["state"]);
            Assert.Equal(50.0, (double)d[0]["cali_scale"]);
            Assert.Equal(2, (int)d[0]["conclusion"]);
            Assert.Equal(7, (int)d[0]["err_code"]);

            // KB value for channel 2 of the same box, matched to its task through the passed
            // dicCaliTaskID. It is sent with state 3 and conclusion 1, and the AD/DA coefficients
            // are copied as given.
            var kb = new KBValue
            {
                Devid = box.xwjID, ZwjIP = box.dev.IP, Chlid = 2, dicCaliTaskID = box.dicCaliTaskID, byCaliType = (byte)CAIL_STEP_NAME.CAIL_Step_Cur,
                rangeVal = 20, segment_id = 1, lowSetValue = 2, highSetValue = 18, lAD_K = 1001, lAD_B = -3, lDA_K = 999, lDA_B = 4, StartTime = DateTime.Now
            };
            CaliKBValue_Upload.KBValue_Upload(new List<KBValue> { kb });
            var body = JObject.Parse(Received(_web, "sample_kb").Last().Value);
            Assert.Equal(taskId, (long)body["task_id"]);
            var k = body["data"][0];
            Assert.Equal(sub2, (long)k["task_sub_id"]);
            Assert.Equal(3, (int)k["state"]);
            Assert.Equal(1001, (int)k["AD_K_value"]);
            Assert.Equal(4, (int)k["DA_B_value"]);
            Assert.Equal(1, (int)k["conclusion"]);
        }

        [Fact]
        public void TaskIds_BoxIdentityFromUnitBaseInfo()
        {
            // 下位机序列号、GUID来自基本信息回复，中位机GUID来自设备信息
            Network.Client.Port = 9771;
            // Unit device 3 with GUID Z3, holding box 1 with two channels, serial SN-A1 and GUID
            // 0A0B.
            BtsServer.Start(JToken.Parse("{'servers':[{'ip':'127.0.0.71','port':9771,'units':[{'ip':'127.0.0.72','devID':3,'zwjGuid':'Z3','boxes':[{'xwjID':1,'chls':2,'serial':'SN-A1','guid':'0A0B'}]}]}]}"));
            var listClient = new List<Network.Client> { new Network.Client("127.0.0.71") };
            CailBox box = listClient[0].LookForBox(DevType.type.ZWJ, 3).Single();
            // Fills the box's serial and GUID from the unit's base-information reply. The task
            // request then carries SN-A1 and, for each channel, a work entry pairing the unit GUID
            // with the box GUID.
            Assert.True(new CaliFunction(listClient, 31).GetBoxBaseInfo(box));
            Assert.True(new GetCaliTaskID(new CaliSystemConfig()).GetCaliTaskID_Upload(new List<CailBox> { box }));
            var body = JArray.Parse(Received(_web, "task_betch").Last().Value).Single();
            Assert.Equal("SN-A1", (string)body["production_code"]);
            Assert.Equal(new[] { "Z3:0A0B", "Z3:0A0B" }, body["works"].Select(f => f["mid_guid"] + ":" + f["low_guid"]).ToArray());
            Assert.True(box.dicCaliTaskID.ContainsKey("127.0.0.72_1_2"));
        }

        [Fact]
        public void TaskFinished_AfterAccuracyCheck_UploadsEachBoxTaskOnce()
        {
            CailBox box = NewBox();
            Assert.True(new GetCaliTaskID(new CaliSystemConfig()).GetCaliTaskID_Upload(new List<CailBox> { box }));
            // Background uploader that sends the queued task-finished records.
            var up = new Thread(CaliTaskFinished_Up.RunThreadUploadCaliTaskFinished) { IsBackground = true };
            up.Start();
            try
            {
                // Two channels of one box queue a single finished task. Within 10 s exactly one
                // request must arrive, naming the box's main task ID.
                MesMenu.UpTaskFinished(new[] { new CaliChannel(box, 1), new CaliChannel(box, 2) });
                Assert.True(SpinWait.SpinUntil(() => Received(_web, "complete_conclusion_betch").Count > 0, 10000));
                var body = JArray.Parse(Received(_web, "complete_conclusion_betch").Single().Value);
                Assert.Equal(box.dicCaliTaskID["127.0.0.2_3"], (long)body.Single()["task_id"]);
            }
            finally
            {
                up.Abort();
            }
        }

        [Fact]
        public void AuxZeroPointResult_LogsInAndUploads()
        {
            CailBox box = NewBox();
            // lowGuid is the hex text of UniqueGUID {0xA1, 0xB2}, and pass mirrors
            // IsZeroPointCaliSuccess; the token starts empty, so the upload logs in first.
            box.IsZeroPointCaliSuccess = true;
            Assert.True(AuxZeroPointCaliResult_Up.ZeroPointCaliResult_Upload(box));
            var body = JObject.Parse(Received(_web, "v3/zdata").Single().Value);
            Assert.Equal("A1B2", (string)body["lowGuid"]);
            Assert.True((bool)body["pass"]);
        }

        [Fact]
        public void Upload_ServerDown_SavedAndResentOnceServerAnswers()
        {
            CailBox box = NewBox(), other = NewBox("127.0.0.3");
            Assert.True(new GetCaliTaskID(new CaliSystemConfig()).GetCaliTaskID_Upload(new List<CailBox> { box, other }));
            var row = new CaliGridDate { caliChl = new CaliChannel(box, 1), byCaliType = (byte)CAIL_STEP_NAME.CAIL_Step_Vol, dRangeVal = 5, SetValue = 1, StartTime = DateTime.Now };
            var rowOther = new CaliGridDate { caliChl = new CaliChannel(other, 1), byCaliType = (byte)CAIL_STEP_NAME.CAIL_Step_Vol, dRangeVal = 5, SetValue = 1, StartTime = DateTime.Now };
            // Failed uploads are saved in this folder; clearing it first means exactly one saved
            // file is found below.
            string dir = BTS.ConfigDir() + "/CaliUpFailedData";
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            CaliRTData_Upload.WriteIni_GetCaliTaskID("RTDataTime", DateTime.MinValue.ToString());

            // With the server down, the upload of both boxes' rows fails, and both JSON bodies are
            // saved together in one file.
            _web.Stop();
            var seq = new Dictionary<long, short>();
            CaliRTData_Upload.RTData_Upload(new List<CaliGridDate> { row, rowOther }, ref seq);
            string saved = Directory.GetFiles(dir).Single();
            // 每个箱子的数据都存下
            List<string> failedJson = Serializer.DeserializeBinary<List<string>>(saved, null, "test");
            Assert.Equal(2, failedJson.Count);

            // Server back up and the resend thread started; by the check below, the saved file
            // stays until a live upload succeeds.
            _web.Run();
            var retry = new Thread(CaliRTData_Upload.RunThreadUpFailedData) { IsBackground = true };
            retry.Start();
            try
            {
                Thread.Sleep(1500);
                Assert.True(File.Exists(saved)); // 服务器未应答成功前不重传
                // A successful upload lets the resend thread send the saved bodies. The folder is
                // polled for up to 10 s until it is empty, and the other box's saved body must
                // arrive unchanged.
                CaliRTData_Upload.RTData_Upload(new List<CaliGridDate> { row }, ref seq);
                for (int i = 0; i < 100 && Directory.GetFiles(dir).Length > 0; i++) Thread.Sleep(100);
                Assert.Empty(Directory.GetFiles(dir));
                Assert.Contains(Received(_web, "v4/sample"), f => f.Value == failedJson[1]);
            }
            finally
            {
                retry.Abort();
            }
        }
    }
}
