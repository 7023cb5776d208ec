// Stands in for the maker's Network library: the connection of a calibration PC to one BTS server.
// Transport: TCP to the server IP (port Client.Port), one JSON object per line (see stubs/Bench/BtsServer.cs):
//   request  {"cmd":..,"seq":..,"taskID":..,"cmdID":..,"devType":..,"devID":..,"xwjID":.., <named args>}
//   reply    {"type":"reply","seq":..,"ok":..,"box":{CailBox members},"msg":{CailMessage members},"kb":{..},"occupy":{..}}
//   pushes   {"type":"devs","devs":[..]} / {"type":"dev","dev":{..}}: the units and their boxes, on/offline.
// Replies to the calibration commands are raised as OnLineMsg(NetEvent MsgType 7000 yes / 7001 no, Msg1 = CailMessage
// with the request's taskID/cmdID); a unit going on/offline as OnLineMsg(DevOnline / DevOffline, Msg1 = Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using Common.Cail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Network
{
    public enum NetMsgType
    {
        DevOnline = 1001,
        DevOffline = 1002,
        CaliReplyYes = 7000,
        CaliReplyNo = 7001,
    }

    public class NetEvent
    {
        public NetMsgType MsgType { get; set; }
        public object Msg1 { get; set; }
    }

    public partial class Client
    {
        /// <summary>BTS服务器端口</summary>
        public static int Port = 9700;

        public string SvrIP { get; private set; }

        /// <summary>服务器消息：校准回复、设备上下线</summary>
        public event Action<NetEvent> OnLineMsg;

        private TcpClient _tcp;
        private StreamWriter _writer;
        private readonly object _lock = new object();
        private readonly ManualResetEvent _devsReceived = new ManualResetEvent(false);
        private int _seq;
        private readonly Dictionary<int, Action<JObject>> _pending = new Dictionary<int, Action<JObject>>();
        private readonly List<Device> _listDev = new List<Device>();
        private readonly Dictionary<Device, List<int>> _dicDevBoxID = new Dictionary<Device, List<int>>();
        private readonly Dictionary<Device, List<CailBox>> _dicBox = new Dictionary<Device, List<CailBox>>();
        private readonly Dictionary<CailBox, CaliChannel[]> _dicChl = new Dictionary<CailBox, CaliChannel[]>();

        public Client(string svrIP)
        {
            SvrIP = svrIP;
            new Thread(Run) { IsBackground = true, Name = "BTS " + svrIP }.Start();
            _devsReceived.WaitOne(2000);
        }

        #region 连接
        private void Run()
        {
            while (true)
            {
                try
                {
                    var tcp = new TcpClient(SvrIP, Port);
                    lock (_lock)
                    {
                        _tcp = tcp;
                        _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    }
                    var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        OnFrame(JObject.Parse(line));
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("BTS " + SvrIP + ": " + ex.Message);
                }
                lock (_lock)
                {
                    _writer = null;
                    _pending.Clear();
                }
                foreach (var dev in LookForAllDevs().Where(f => f.IsOnline))
                    SetDev(dev, false);
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// 发送一条命令：cmd为命令名，args为命名参数；onReply在收到回复帧时（接收线程上）调用。
        /// 第二套接口（ClientNewCali.cs）也经此发送，由onReply把回复帧填入自己的对象。
        /// 设备离线或未连接时没有回复。
        /// </summary>
        internal void Request(string cmd, DevType.type devType, ushort devID, int xwjID, int taskID, int cmdID, object args, Action<JObject> onReply)
        {
            JObject frame = args == null ? new JObject() : JObject.FromObject(args);
            lock (_lock)
            {
                int seq = ++_seq;
                frame["cmd"] = cmd;
                frame["seq"] = seq;
                frame["taskID"] = taskID;
                frame["cmdID"] = cmdID;
                frame["devType"] = (int)devType;
                frame["devID"] = devID;
                frame["xwjID"] = xwjID;
                if (_writer == null)
                    return;
                _pending[seq] = onReply;
                try
                {
                    _writer.WriteLine(frame.ToString(Formatting.None));
                }
                catch (Exception ex)
                {
                    _pending.Remove(seq);
                    LogNC.LogErr("BTS " + SvrIP + " " + cmd + ": " + ex.Message);
                }
            }
        }

        private void OnFrame(JObject frame)
        {
            switch ((string)frame["type"])
            {
                case "devs":
                    foreach (JObject d in frame["devs"])
                        UpdateDev(d);
                    _devsReceived.Set();
                    break;
                case "dev":
                    UpdateDev((JObject)frame["dev"]);
                    break;
                case "reply":
                    Action<JObject> act;
                    lock (_lock)
                    {
                        int seq = (int)frame["seq"];
                        if (!_pending.TryGetValue(seq, out act))
                            return;
                        _pending.Remove(seq);
                    }
                    act?.Invoke(frame);
                    break;
            }
        }

        private void UpdateDev(JObject d)
        {
            var type = (DevType.type)(int)d["DevType"];
            ushort id = (ushort)d["DevID"];
            Device dev;
            lock (_listDev)
            {
                dev = _listDev.FirstOrDefault(f => f.DevType == type && f.DevID == id);
                if (dev == null)
                {
                    dev = new Device { DevType = type, DevID = id, SvrIP = SvrIP };
                    _listDev.Add(dev);
                }
                dev.IP = (string)d["IP"];
                dev.ZwjGuid = dev.DevUid = (string)d["ZwjGuid"];
                dev.ZwjVer = (string)d["ZwjVer"];
                _dicDevBoxID[dev] = d["boxes"].ToObject<List<int>>();
            }
            SetDev(dev, (bool)d["IsOnline"]);
        }

        private void SetDev(Device dev, bool online)
        {
            if (dev.IsOnline == online)
                return;
            dev.IsOnline = online;
            if (_devsReceived.WaitOne(0))
                ThreadPool.QueueUserWorkItem(_ => OnLineMsg?.Invoke(new NetEvent { MsgType = online ? NetMsgType.DevOnline : NetMsgType.DevOffline, Msg1 = dev }));
        }
        #endregion

        #region 设备、下位机、通道
        private List<Device> LookForAllDevs()
        {
            lock (_listDev) return _listDev.ToList();
        }

        public List<Device> LookForAllDev(DevType.type devType)
        {
            return LookForAllDevs().Where(f => f.DevType == devType).ToList();
        }

        public List<CailBox> LookForBox(DevType.type devType, ushort devID)
        {
            lock (_listDev)
                return DevBoxes(_dicBox, devType, devID, (dev, xwjID) => new CailBox(devType, devID, xwjID, dev));
        }

        /// <summary>中位机的下位机对象，两套接口共用（同一下位机始终是同一对象）；调用方持_listDev锁</summary>
        private List<T> DevBoxes<T>(Dictionary<Device, List<T>> cache, DevType.type devType, ushort devID, Func<Device, int, T> create)
        {
            var dev = _listDev.FirstOrDefault(f => f.DevType == devType && f.DevID == devID);
            if (dev == null)
                return new List<T>();
            List<T> list;
            if (!cache.TryGetValue(dev, out list))
                cache[dev] = list = _dicDevBoxID[dev].Select(f => create(dev, f)).ToList();
            return list.ToList();
        }

        /// <summary>下位机的通道对象表，按通道数扩容，两套接口共用；调用方持_listDev锁</summary>
        private static TChl[] ChlSlots<TBox, TChl>(Dictionary<TBox, TChl[]> cache, TBox box, int chlCount, int chlIndex)
        {
            TChl[] chls;
            if (!cache.TryGetValue(box, out chls) || chls.Length < chlCount)
            {
                var old = chls;
                chls = new TChl[Math.Max(chlCount, chlIndex + 1)];
                if (old != null) Array.Copy(old, chls, old.Length);
                cache[box] = chls;
            }
            return chls;
        }

        private CailBox FindBox(DevType.type devType, ushort devID, int xwjID)
        {
            return LookForBox(devType, devID).FirstOrDefault(f => f.xwjID == xwjID);
        }

        /// <summary>通道对象（同一通道始终是同一对象）</summary>
        public CaliChannel GetCailChannel(CailBox box, int chlIndex)
        {
            lock (_listDev)
            {
                CaliChannel[] chls = ChlSlots(_dicChl, box, box.LogicChannelNum, chlIndex);
                if (chlIndex >= chls.Length)
                    return null;
                if (chls[chlIndex] == null)
                {
                    // 实际通道号：本下位机之前各下位机的通道数 + 通道号
                    int offset = _dicBox.Where(f => f.Value.Contains(box)).SelectMany(f => f.Value)
                        .Where(f => f.xwjID < box.xwjID).Sum(f => f.LogicChannelNum);
                    chls[chlIndex] = new CaliChannel(box, chlIndex + 1) { RealChlIndex = offset + chlIndex + 1 };
                }
                return chls[chlIndex];
            }
        }

        /// <summary>按实际通道号找通道</summary>
        public CaliChannel GetCailChannel(DevType.type devType, ushort devID, int realChlID)
        {
            foreach (var box in LookForBox(devType, devID))
                for (int i = 0; i < box.LogicChannelNum; i++)
                {
                    var chl = GetCailChannel(box, i);
                    if (chl.RealChlIndex == realChlID)
                        return chl;
                }
            return null;
        }

        /// <summary>
        /// 设备的主通道及其辅助通道：辅助下位机(Aux/T)的通道n接第一个主下位机的通道n（与台架接线一致）
        /// </summary>
        public List<Channel> LookForChls(DevType.type devType, ushort devID)
        {
            var list = new List<Channel>();
            var boxes = LookForBox(devType, devID);
            var main = boxes.FirstOrDefault(f => f.boxType == CailEnum.BoxType.Std);
            if (main == null)
                return list;
            for (int i = 0; i < main.LogicChannelNum; i++)
            {
                var ch = new Channel { DevType = devType, DevID = devID, RealChlID = GetCailChannel(main, i).RealChlIndex };
                foreach (var aux in boxes.Where(f => (f.boxType == CailEnum.BoxType.Aux || f.boxType == CailEnum.BoxType.T) && i < f.LogicChannelNum))
                    ch.ListAuxChl.Add(new Channel { DevType = devType, DevID = devID, RealChlID = GetCailChannel(aux, i).RealChlIndex });
                list.Add(ch);
            }
            return list;
        }

        /// <summary>清除缓存的下位机和通道（重新查询前）</summary>
        public void RemoveCaliBoxChlInfo()
        {
            lock (_listDev)
            {
                _dicBox.Clear();
                _dicChl.Clear();
            }
        }
        #endregion

        #region 校准命令（第一套接口）
        /// <summary>发送校准命令，回复填入下位机对象和消息后以OnLineMsg(7000/7001)上报</summary>
        private void SendCali(string cmd, DevType.type devType, ushort devID, int xwjID, CailMessage msg, object args = null, CailBox box = null)
        {
            Request(cmd, devType, devID, xwjID, msg.taskID, msg.cmdID, args, frame =>
            {
                var reply = new CailMessage { taskID = msg.taskID, cmdID = msg.cmdID };
                try
                {
                    var b = box ?? FindBox(devType, devID, xwjID);
                    if (frame["box"] != null && b != null)
                        JsonConvert.PopulateObject(frame["box"].ToString(), b);
                    if (frame["msg"] != null)
                        JsonConvert.PopulateObject(frame["msg"].ToString(), reply);
                    if (frame["occupy"] != null)
                        UpdateOccupy(devType, devID, (JObject)frame["occupy"]);
                    if (frame["kb"] != null && b != null)
                        UpdateKB(b, args, (JObject)frame["kb"]);
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("BTS " + SvrIP + " " + cmd + ": " + ex.Message);
                }
                OnLineMsg?.Invoke(new NetEvent { MsgType = (bool)frame["ok"] ? NetMsgType.CaliReplyYes : NetMsgType.CaliReplyNo, Msg1 = reply });
            });
        }

        private void UpdateOccupy(DevType.type devType, ushort devID, JObject occupy)
        {
            foreach (var box in LookForBox(devType, devID))
            {
                if (occupy[box.xwjID.ToString()] == null)
                    continue;
                int mask = (int)occupy[box.xwjID.ToString()];
                for (int i = 0; i < box.LogicChannelNum; i++)
                    GetCailChannel(box, i).IsOccupy = (mask & (1 << i)) != 0;
            }
        }

        /// <summary>读回的KB写入下位机的KB表（类型字节：0/1 CC，2/3 CV，4/5 DC，6/7 DV，11/12 CV、13/14 DV反向）</summary>
        private static void UpdateKB(CailBox box, object args, JObject kb)
        {
            var a = JObject.FromObject(args);
            int chl = (int)a["chl"], type = (int)a["type"], seg = (int)a["seg"], rng = (int)a["rng"];
            Common.Cail.Calculate.KBValue kbVal;
            switch (type)
            {
                case 0: case 1: kbVal = Common.Cail.Calculate.BoxKBCalc.GetChlCCKBVal(box, chl, rng, seg); break;
                case 4: case 5: kbVal = Common.Cail.Calculate.BoxKBCalc.GetChlDCKBVal(box, chl, rng, seg); break;
                case 6: case 7: case 13: case 14: kbVal = Common.Cail.Calculate.BoxKBCalc.GetChlDVKBVal(box, chl, rng, seg); break;
                default: kbVal = Common.Cail.Calculate.BoxKBCalc.GetChlCVKBVal(box, chl, rng, seg); break;
            }
            kbVal.lDA_K = (int)kb["DA_K"];
            kbVal.lDA_B = (int)kb["DA_B"];
            kbVal.lAD_K = (int)kb["AD_K"];
            kbVal.lAD_B = (int)kb["AD_B"];
        }

        public void CailZWJCheckWork(DevType.type devType, ushort devID, CailMessage msg)
        {
            SendCali("CailZWJCheckWork", devType, devID, 0, msg);
        }

        public void CailZWJCheckOccupy(DevType.type devType, ushort devID, CailMessage msg)
        {
            SendCali("CailZWJCheckOccupy", devType, devID, 0, msg);
        }

        /// <summary>占用(1)/释放(2)，subDevChlID：下位机序号→通道位</summary>
        public void CailZWJOccupy(DevType.type devType, ushort devID, byte byOccupy, Dictionary<int, byte> subDevChlID, CailMessage msg)
        {
            SendCali("CailZWJOccupy", devType, devID, 0, msg, new { occupy = byOccupy, chls = subDevChlID });
        }

        public void SendCaliXWJConnect(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJConnect", devType, devID, xwjID, msg);
        }

        public void SendCaliSetCartonNo(DevType.type devType, ushort devID, int xwjID, int cartonNo, CailMessage msg)
        {
            SendCali("SendCaliSetCartonNo", devType, devID, xwjID, msg, new { cartonNo });
        }

        public void SendCaliXWJGetBaseInfo(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJGetBaseInfo", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJGetVoltBaseInfo(DevType.type devType, ushort devID, int xwjID, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetVoltBaseInfo", devType, devID, xwjID, msg, new { rng });
        }

        public void SendCaliXWJGetChgCurrBaseInfo(DevType.type devType, ushort devID, int xwjID, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetChgCurrBaseInfo", devType, devID, xwjID, msg, new { rng });
        }

        public void SendCaliXWJGetDisChgCurrBaseInfo(DevType.type devType, ushort devID, int xwjID, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetDisChgCurrBaseInfo", devType, devID, xwjID, msg, new { rng });
        }

        public void SendCaliXWJSetVoltMaxMinLimit(DevType.type devType, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJSetVoltMaxMinLimit", devType, devID, xwjID, msg, new { max, min, setOrNot, rng });
        }

        public void SendCaliXWJSetChgCurrMaxMinLimit(DevType.type devType, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJSetChgCurrMaxMinLimit", devType, devID, xwjID, msg, new { max, min, setOrNot, rng });
        }

        public void SendCaliXWJSetDisChgCurrMaxMinLimit(DevType.type devType, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJSetDisChgCurrMaxMinLimit", devType, devID, xwjID, msg, new { max, min, setOrNot, rng });
        }

        public void SendCaliXWJGetCaliSegment(DevType.type devType, ushort devID, int xwjID, int chlID, CailEnum.StepADType type, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetCaliSegment", devType, devID, xwjID, msg, new { chl = chlID, type = (int)type, rng });
        }

        public void SendCaliXWJSetCaliSegment(DevType.type devType, ushort devID, int xwjID, int chlID, CailEnum.StepADType type, byte segs, byte curRng, byte volRng, CailMessage msg)
        {
            SendCali("SendCaliXWJSetCaliSegment", devType, devID, xwjID, msg, new { chl = chlID, type = (int)type, segs, curRng, volRng });
        }

        public void SendCaliXWJGetCaliData(DevType.type devType, ushort devID, int xwjID, int chlID, CailEnum.StepADType type, byte seg, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetCaliData", devType, devID, xwjID, msg, new { chl = chlID, type = (int)type, seg, rng });
        }

        /// <summary>写KB：isAD为AD(采样)的K/B，否则DA(输出)的K/B</summary>
        public void SendSendCaliXWJSetCaliData(DevType.type devType, ushort devID, int xwjID, int chlID, Common.Cail.Calculate.KBValue kb, bool isAD, byte seg, byte type,
            bool isCurrent, byte rng, CailMessage msg, bool isFloatKB)
        {
            int k = isAD ? kb.lAD_K : kb.lDA_K, b = isAD ? kb.lAD_B : kb.lDA_B;
            float fK = isAD ? kb.fAD_K : kb.fDA_K, fB = isAD ? kb.fAD_B : kb.fDA_B;
            SendCali("SendSendCaliXWJSetCaliData", devType, devID, xwjID, msg,
                new { chl = chlID, K = k, B = b, fK, fB, isAD, seg, type, isCurrent, rng, isFloatKB });
        }

        public void SendCaliXWJSetCaliBaseInfo(DevType.type devType, ushort devID, int xwjID, byte[] caliTime, uint caliSoftVer, uint toolSoftVer, string person, CailMessage msg)
        {
            SendCali("SendCaliXWJSetCaliBaseInfo", devType, devID, xwjID, msg,
                new { time = caliTime.Select(f => (int)f).ToArray(), caliSoftVer, toolSoftVer, person });
        }

        public void SendCaliXWJGetCaliBaseInfo(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJGetCaliBaseInfo", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJSetStepCV(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, uint da, CailMessage msg)
        {
            SendCali("SendCaliXWJSetStepCV", devType, devID, xwjID, msg, new { chl = chlID, rng, da });
        }

        public void SendCaliXWJSetStepDV(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, uint da, CailMessage msg)
        {
            SendCali("SendCaliXWJSetStepDV", devType, devID, xwjID, msg, new { chl = chlID, rng, da });
        }

        public void SendCaliXWJSetStepCC(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, uint da, CailMessage msg)
        {
            SendCali("SendCaliXWJSetStepCC", devType, devID, xwjID, msg, new { chl = chlID, rng, da });
        }

        public void SendCaliXWJSetStepDC(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, uint da, CailMessage msg)
        {
            SendCali("SendCaliXWJSetStepDC", devType, devID, xwjID, msg, new { chl = chlID, rng, da });
        }

        public void SendCaliXWJGetSampleInfo(DevType.type devType, ushort devID, int xwjID, int chlID, int sampleType, CailMessage msg)
        {
            SendCali("SendCaliXWJGetSampleInfo", devType, devID, xwjID, msg, new { chl = chlID, sampleType });
        }

        public void SendCaliXWJStartZeroPoint(DevType.type devType, ushort devID, int xwjID, int chlID, byte zeroType, byte curRng, byte volRng, CailMessage msg)
        {
            SendCali("SendCaliXWJStartZeroPoint", devType, devID, xwjID, msg, new { chl = chlID, zeroType, curRng, volRng });
        }

        public void SendCaliXWJGetVoltCurr(DevType.type devType, ushort devID, int xwjID, int chlID, byte sampleType, CailMessage msg)
        {
            SendCali("SendCaliXWJGetVoltCurr", devType, devID, xwjID, msg, new { chl = chlID, sampleType });
        }

        public void SendCaliXWJGetAucChannelValue(DevType.type devType, ushort devID, int xwjID, int chlID, CailMessage msg)
        {
            SendCali("SendCaliXWJGetAucChannelValue", devType, devID, xwjID, msg, new { chl = chlID });
        }

        public void SendCaliXWJGetTemperatureValue(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJGetTemperatureValue", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJSetChannelShut(DevType.type devType, ushort devID, int xwjID, int chlID, CailMessage msg)
        {
            SendCali("SendCaliXWJSetChannelShut", devType, devID, xwjID, msg, new { chl = chlID });
        }

        public void SendCaliXWJCheckOperaResult(DevType.type devType, ushort devID, int xwjID, int chlID, CailMessage msg, byte checkType)
        {
            SendCali("SendCaliXWJCheckOperaResult", devType, devID, xwjID, msg, new { chl = chlID, checkType });
        }

        public void SendCaliXWJBeginCali(DevType.type devType, ushort devID, int xwjID, int chlID, CailMessage msg)
        {
            SendCali("SendCaliXWJBeginCali", devType, devID, xwjID, msg, new { chl = chlID });
        }

        public void SendCaliXWJEndCali(DevType.type devType, ushort devID, int xwjID, int chlID, CailMessage msg)
        {
            SendCali("SendCaliXWJEndCali", devType, devID, xwjID, msg, new { chl = chlID });
        }

        public void SendCaliXWJInitEEPROM(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJInitEEPROM", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJSetTresistorTable(DevType.type devType, ushort devID, int xwjID, byte packageNo, byte sensorType, short maxTemp, short minTemp, byte step, CailMessage msg)
        {
            SendCali("SendCaliXWJSetTresistorTable", devType, devID, xwjID, msg, new { packageNo, sensorType, maxTemp, minTemp, step });
        }

        public void SendCaliXWJSetTresistorTable(DevType.type devType, ushort devID, int xwjID, byte packageNo, byte sensorType, short res, int[] data, CailMessage msg)
        {
            SendCali("SendCaliXWJSetTresistorTable", devType, devID, xwjID, msg, new { packageNo, sensorType, res, data });
        }

        public void SendCaliXWJSetTempType(DevType.type devType, ushort devID, int xwjID, CailEnum.AuxTempType tempType, CailMessage msg)
        {
            SendCali("SendCaliXWJSetTempType", devType, devID, xwjID, msg, new { tempType = (int)tempType });
        }

        public void SendCaliXWJSetValidRangeNum(DevType.type devType, ushort devID, int xwjID, byte volRangeNum, byte curRangeNum, CailMessage msg)
        {
            SendCali("SendCaliXWJSetValidRangeNum", devType, devID, xwjID, msg, new { volRangeNum, curRangeNum });
        }

        /// <summary>读(0)/设置(1)多路采集器配置</summary>
        public void SendCaliXWJSetDevConfig(DevType.type devType, ushort devID, int xwjID, byte readOrSet, CailBox box, CailMessage msg,
            byte sampleRate, byte cvdSupport, byte logicChlNum, byte logicStart, byte designChlNum)
        {
            SendCali("SendCaliXWJSetDevConfig", devType, devID, xwjID, msg, new
            {
                readOrSet, SampleRate = sampleRate, CVDSupport = cvdSupport, LogicChlNum = logicChlNum, LogicStart = logicStart, DesignChlNum = designChlNum
            }, box);
        }

        /// <summary>读(0)/设置(1)工装配置</summary>
        public void SendCaliToolSetDevConfig(DevType.type devType, ushort devID, int xwjID, byte readOrSet, CailBox box, CailMessage msg,
            byte sampleRate, byte cvdSupport, ushort toolLogicChlNum, byte logicStart, ushort toolDesignChlNum)
        {
            SendCali("SendCaliToolSetDevConfig", devType, devID, xwjID, msg, new
            {
                readOrSet, SampleRate = sampleRate, CVDSupport = cvdSupport, LogicChlNum = toolLogicChlNum, LogicStart = logicStart, DesignChlNum = toolDesignChlNum
            }, box);
        }

        public void SendCaliXWJModifyLanguage(DevType.type devType, ushort devID, int xwjID, byte funcSet, CailBox box, CailMessage msg)
        {
            SendCali("SendCaliXWJModifyLanguage", devType, devID, xwjID, msg, new { funcSet }, box);
        }

        public void SendCaliToolInfo(DevType.type devType, ushort devID, int xwjID, CailBox box, CailEnum.eSetToolInfo infoType, CailMessage msg)
        {
            SendCali("SendCaliToolInfo", devType, devID, xwjID, msg, new { infoType = (int)infoType }, box);
        }

        public void SendCaliXWJGetFixInfo(DevType.type devType, ushort devID, int xwjID, CailEnum.eGetFixInfo infoType, CailMessage msg)
        {
            SendCali("SendCaliXWJGetFixInfo", devType, devID, xwjID, msg, new { infoType = (int)infoType });
        }

        public void SendSendCaliXWJCtrlPower(DevType.type devType, ushort devID, int xwjID, byte layerID, byte plantPos, bool power, CailMessage msg)
        {
            SendCali("SendSendCaliXWJCtrlPower", devType, devID, xwjID, msg, new { layerID, plantPos, power });
        }

        public void SendCaliXWGetAuxTempOffsetOrPresure(DevType.type devType, ushort devID, int xwjID, CailEnum.GetOrSetPresureOrTemp cmdType, CailMessage msg)
        {
            SendCali("SendCaliXWGetAuxTempOffsetOrPresure", devType, devID, xwjID, msg, new { cmdType = (int)cmdType });
        }

        public void SendCaliXWGetAuxTempOffsetOrPresure(DevType.type devType, ushort devID, int xwjID, CailEnum.GetOrSetPresureOrTemp cmdType, short[] offsets, CailMessage msg)
        {
            SendCali("SendCaliXWGetAuxTempOffsetOrPresure", devType, devID, xwjID, msg, new { cmdType = (int)cmdType, offsets });
        }

        public void SendCaliXWJPeculiarFunction(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJPeculiarFunction", devType, devID, xwjID, msg);
        }

        /// <summary>工装模式：把工装通道chlID接到表上</summary>
        public void SendCaliXWJSetToolMode(DevType.type devType, ushort devID, int xwjID, int chlID, byte mode, byte rng, double voltage, byte pwrSrcType, CailMessage msg)
        {
            SendCali("SendCaliXWJSetToolMode", devType, devID, xwjID, msg, new { chl = chlID, mode, rng, voltage, pwrSrcType });
        }

        public void SendCaliXWJSetToolOutPutVoltage(DevType.type devType, ushort devID, int xwjID, int chlID, double voltage, byte pwrSrcType, CailMessage msg)
        {
            SendCali("SendCaliXWJSetToolOutPutVoltage", devType, devID, xwjID, msg, new { chl = chlID, voltage, pwrSrcType });
        }

        public void SendCaliXWJGetMeterValue(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJGetMeterValue", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJGetResisValue(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, CailMessage msg)
        {
            SendCali("SendCaliXWJGetResisValue", devType, devID, xwjID, msg, new { chl = chlID, rng });
        }

        public void SendCaliXWJSetResisValue(DevType.type devType, ushort devID, int xwjID, int chlID, byte rng, double ohm, CailMessage msg)
        {
            SendCali("SendCaliXWJSetResisValue", devType, devID, xwjID, msg, new { chl = chlID, rng, ohm });
        }

        public void SendCaliXWJSetResetValue(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJSetResetValue", devType, devID, xwjID, msg);
        }

        public void SendCaliXWJCheckDevStatus(DevType.type devType, ushort devID, int xwjID, CailMessage msg)
        {
            SendCali("SendCaliXWJCheckDevStatus", devType, devID, xwjID, msg);
        }
        #endregion
    }
}
