/*
 * Checks the device tree, a KB write and read, and a command timeout against a bench BTS server
 * with two units. The first unit holds one 4-channel Std box; the second holds a 4-channel Std box
 * and a 2-channel Aux box. StartBench starts the server once per process and hands each test a new
 * Client. The bench's online state persists between tests, so a test that takes a unit offline
 * must put it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Bench;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using DorveMex.BLL;
using Network;
using Newtonsoft.Json.Linq;
using Xunit;
using static DorveMex.Methods.CaliMethodsEx;

namespace DorveMex.Tests
{
    public class BtsTests
    {
        private const string SvrIP = "127.0.0.61";
        private static readonly object _lock = new object();
        /// <summary>
        /// Guarded by _lock so the server is started only once.
        /// </summary>
        private static bool _started;

        /// <summary>台架的BTS服务：两台中位机</summary>
        private static List<Client> StartBench()
        {
            lock (_lock)
            {
                if (!_started)
                {
                    Client.Port = 9761;
                    BtsServer.Start(JToken.Parse(@"{ 'port': 9761, 'servers': [ { 'ip': '127.0.0.61', 'units': [
                        { 'ip': '127.0.0.62', 'devID': 1, 'boxes': [ { 'xwjID': 1, 'boxType': 'Std', 'chls': 4 } ] },
                        { 'ip': '127.0.0.63', 'devID': 2, 'boxes': [ { 'xwjID': 1, 'boxType': 'Std', 'chls': 4 },
                                                                   { 'xwjID': 2, 'boxType': 'Aux', 'chls': 2 } ] } ] } ] }"));
                    _started = true;
                }
            }
            return new List<Client> { new Client(SvrIP) };
        }

        /// <summary>
        /// Polls cond every 50 ms and returns false once more than ms milliseconds pass with cond
        /// still false; cond is always evaluated at least once.
        /// </summary>
        private static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// One string per unit node, sorted by IP for a stable order: the IP, a colon, then the
        /// child count of each box node, e.g. "ip:4,2" for a unit with a 4-channel and a 2-channel
        /// box.
        /// </summary>
        private static string[] Tree(TreeView tv)
        {
            return tv.Nodes.OfType<DevNode>().OrderBy(f => f.dev.IP)
                .Select(d => d.dev.IP + ":" + string.Join(",", d.Nodes.Cast<TreeNode>().Select(b => b.Nodes.Count))).ToArray();
        }

        [Fact]
        public void TreeShowsUnitsAndFollowsOnOffline()
        {
            var listClient = StartBench();
            var caliFunction = new CaliFunction(listClient, 21);
            var cfg = new CaliSystemConfig();
            var tv = new TreeView();
            var tree = new UpdateTreeViewBox(listClient, tv, cfg, new CaliOnline(listClient, cfg, caliFunction, null));
            // 上下线事件交给本线程（树所在线程）处理
            var events = new System.Collections.Concurrent.ConcurrentQueue<Device>();
            // Only messages carrying a Device are queued.
            listClient[0].OnLineMsg += e => { if (e.Msg1 is Device) events.Enqueue((Device)e.Msg1); };
            Func<int, bool> treeCount = n => WaitFor(() =>
            {
                Device d;
                while (events.TryDequeue(out d)) tree.OnSearchDev(d);
                return Tree(tv).Length == n;
            });

            tree.OnFirstTimeSearchDev();
            Assert.Equal(new[] { "127.0.0.62:4", "127.0.0.63:4,2" }, Tree(tv));

            // Taking the second unit offline must drop its node; bringing it back must restore it
            // with the same boxes.
            BtsServer.SetOnline("127.0.0.63", false);
            Assert.True(treeCount(1));
            BtsServer.SetOnline("127.0.0.63", true);
            Assert.True(treeCount(2));
            Assert.Equal(new[] { "127.0.0.62:4", "127.0.0.63:4,2" }, Tree(tv));
        }

        [Fact]
        public void WrittenKBIsReadBack()
        {
            var listClient = StartBench();
            var caliFunction = new CaliFunction(listClient, 22);
            var box = listClient[0].LookForBox(DevType.type.ZWJ, 1).Single();
            Assert.True(caliFunction.GetBoxBaseInfo(box));
            Assert.Equal(CailEnum.BoxType.Std, box.boxType);

            // Negative B values are included to check that the sign survives the write and read.
            var kb = new KBValue { lDA_K = 33000, lDA_B = -120, lAD_K = 32500, lAD_B = 75 };
            string err;
            // Writes the KB to channel 3 of the Std box; err carries the reason on failure.
            Assert.True(caliFunction.SetCurrRangeChlCaliData(box, 3, 0, 0, kb, 0, 1, true, out err, false), err);
            // The read refills the cache that GetChlCCKBVal reports, so equal values mean the
            // bench stored what was sent.
            Assert.True(caliFunction.GetBoxCaliDatKBa(box, 3, (CailEnum.StepADType)1, 0, 0));
            var read = BoxKBCalc.GetChlCCKBVal(box, 3, 0, 0);
            Assert.Equal(new[] { 33000, -120, 32500, 75 }, new[] { read.lDA_K, read.lDA_B, read.lAD_K, read.lAD_B });
        }

        [Fact]
        public void CommandToOfflineUnitTimesOut()
        {
            var listClient = StartBench();
            var dev = listClient[0].LookForAllDev(DevType.type.ZWJ).Single(f => f.DevID == 1);
            var thread = new CaliCommunicateThread(listClient, 23);
            Assert.Equal(CailEnum.Reply.REPLY_YES, thread.ZWJCheckWork(dev));

            BtsServer.SetOnline("127.0.0.62", false);
            try
            {
                var sw = Stopwatch.StartNew();
                Assert.Equal(CailEnum.Reply.Timeout, thread.ZWJCheckWork(dev));
                // The 2.9–4 s window pins the command timeout near three seconds.
                Assert.InRange(sw.ElapsedMilliseconds, 2900, 4000);
            }
            finally
            {
                // Restores the unit even if an assert fails, because the tree test expects both
                // units online.
                BtsServer.SetOnline("127.0.0.62", true);
            }
        }
    }
}
