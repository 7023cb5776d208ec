// Stands in for the second calibration interface of the maker's Network library (used by CaliCmdManage/CaliProcess):
// the same transport as Client.cs (Request), replies filled into Common.NewCali objects (CaliXwjBox, CaliChannel)
// and signalled through CaliCmdReplyMsg. Command names and arguments are those of stubs/Bench (BtsUnit, BtsNewCali).
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.NewCali;
using Newtonsoft.Json.Linq;

namespace Network
{
    public partial class Client
    {
        /// <summary>接收线程的休眠时间(ms)</summary>
        public int threadSleep_ms = 10;

        /// <summary>
        /// Carries the calibration command set on Client: each public Send or Cail method packs its
        /// arguments into an anonymous object and passes a command name to SendNewCali, which calls
        /// Request with a callback that reads the reply frame. That callback looks up the addressed
        /// box (none when xwjID is 0). It copies the frame's "box", "kb"/"kbs", "msg" and "occupy"
        /// sections into that CaliXwjBox, its KB lists, the CaliCmdReplyMsg and the channels'
        /// IsOccupy flags. It then calls reply.SetReply with 0 when "ok" is true and 1 otherwise.
        /// Exceptions raised while filling are logged and swallowed, so SetReply still runs after
        /// them. Boxes and channels are kept in two dictionaries, guarded by a lock on _listDev and
        /// emptied together by ClearCaliBoxChlInfo.
        /// </summary>
        private readonly Dictionary<Device, List<CaliXwjBox>> _dicXwj = new Dictionary<Device, List<CaliXwjBox>>();
        private readonly Dictionary<CaliXwjBox, CaliChannel[]> _dicXwjChl = new Dictionary<CaliXwjBox, CaliChannel[]>();

        public Client(string svrIP, object owner, Common.Version.ClientVersion ver, bool bAutoConnect) : this(svrIP)
        {
        }

        #region 下位机、通道（第二套接口）
        public IEnumerable<CaliXwjBox> LookForAllXwjBox(DevType.type devType, ushort devID)
        {
            lock (_listDev)
                return DevBoxes(_dicXwj, devType, devID, (dev, xwjID) => new CaliXwjBox(dev, xwjID, xwjID));
        }

        private CaliXwjBox FindXwj(DevType.type devType, ushort devID, int xwjID)
        {
            return LookForAllXwjBox(devType, devID).FirstOrDefault(f => f.XwjID == xwjID);
        }

        /// <summary>通道对象（同一通道始终是同一对象），nChlIndex从0开始</summary>
        public CaliChannel LookForCaliChl(CaliXwjBox box, int nChlIndex)
        {
            lock (_listDev)
            {
                CaliChannel[] chls = ChlSlots(_dicXwjChl, box, box.ChlCount, nChlIndex);
                if (nChlIndex < 0 || nChlIndex >= chls.Length)
                    return null;
                return chls[nChlIndex] ?? (chls[nChlIndex] = new CaliChannel(box, nChlIndex + 1));
            }
        }

        public List<CaliChannel> LookForAllCaliChl(DevType.type devType, ushort devID, int xwjID)
        {
            var box = FindXwj(devType, devID, xwjID);
            var list = new List<CaliChannel>();
            if (box != null)
                for (int i = 0; i < box.ChlCount; i++)
                    list.Add(LookForCaliChl(box, i));
            return list;
        }

        public void ClearCaliBoxChlInfo()
        {
            lock (_listDev)
            {
                _dicXwj.Clear();
                _dicXwjChl.Clear();
            }
        }
        #endregion

        #region 收发
        /// <summary>发送一条命令，回复帧经 fill 填入对象后通知 reply</summary>
        private void SendNewCali(string cmd, DevType.type devType, ushort devID, int xwjID, CaliCmdReplyMsg reply, object args = null)
        {
            Request(cmd, devType, devID, xwjID, 0, 0, args, frame =>
            {
                try
                {
                    var box = xwjID == 0 ? null : FindXwj(devType, devID, xwjID);
                    if (frame["box"] != null && box != null)
                        FillXwj(box, args == null ? new JObject() : JObject.FromObject(args), (JObject)frame["box"]);
                    if (frame["kb"] != null && box != null)
                        FillKB(box, JObject.FromObject(args), (JObject)frame["kb"]);
                    if (frame["kbs"] != null && box != null)
                        foreach (JObject kb in frame["kbs"])
                            FillKB(box, kb, kb);
                    if (frame["msg"] != null)
                    {
                        var msg = (JObject)frame["msg"];
                        reply.VolValue = (double?)msg["VolValue"] ?? 0;
                        reply.CurrValue = (double?)msg["CurrValue"] ?? 0;
                        reply.TempValue = (double?)msg["TempValue"] ?? 0;
                        if (box != null && msg["TempValue"] != null)
                            box.Temperature = (double)msg["TempValue"] / 10;
                    }
                    if (frame["occupy"] != null)
                        FillOccupy(devType, devID, (JObject)frame["occupy"]);
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("BTS " + SvrIP + " " + cmd + ": " + ex.Message);
                }
                reply.SetReply((bool)frame["ok"] ? (byte)0 : (byte)1);
            });
        }

        private static CaliEnum.XwjTypes XwjTypeOf(string boxType)
        {
            switch (boxType)
            {
                case "Aux":
                case "T":
                    return CaliEnum.XwjTypes.Aux;
                case "NewToolIT6802":
                    return CaliEnum.XwjTypes.CaliTool;
                case "OKIGBTProbeBox":
                    return CaliEnum.XwjTypes.IGBT_TOOL;
                default:
                    return CaliEnum.XwjTypes.Main;
            }
        }

        /// <summary>回复中的下位机信息填入对象</summary>
        private static void FillXwj(CaliXwjBox box, JObject args, JObject b)
        {
            foreach (var p in b.Properties())
            {
                JToken v = p.Value;
                switch (p.Name)
                {
                    case "_boxType": box.XwjType = XwjTypeOf((string)v); break;
                    case "LogicChannelNum": box.ChlCount = (int)v; break;
                    case "VoltRangeNum": box.VoltRangeNum = (byte)v; break;
                    case "CurrRangeNum": box.CurrRangeNum = (byte)v; break;
                    case "SoftVer": box.SoftwareVer = (uint)v; break;
                    case "GUID": box.GUID = v.ToObject<byte[]>(); break;
                    case "LogicStart": box.LogicStart = (int)v; break;
                    case "DesignChlNum":
                        box.DesignChlNum = (byte)(int)v;
                        box.ToolDesignChlNum = (ushort)v;
                        break;
                    case "LogicChlNum":
                        box.LogicChlNum = (byte)(int)v;
                        box.ToolLogicChlNum = (ushort)v;
                        break;
                    case "SampleRate": box.SampleRate = (int)v; break;
                    case "CVDSupport": box.DvSupport = (byte)v; break;
                    case "ToolOrRangType": box.ToolOrRangType = (byte)v; break;
                    case "TempType": box.TempType = (CaliEnum.TempComponentTypes)(int)v; break;
                    case "FuncSet": box.FixedInfo.FuncSet = (byte)v; break;
                    case "MutiChlTool":
                    case "ReducedXwjDateContent":
                    case "ReverseCalibrationStatus":
                        if (box.SpecialFun == null) box.SpecialFun = new CaliXwjSpecialFun();
                        if (p.Name == "MutiChlTool") box.SpecialFun.IsMutiChlTool = (bool)v;
                        else if (p.Name == "ReducedXwjDateContent") box.SpecialFun.IsReducedXwjDateContent = (bool)v;
                        else box.SpecialFun.ReverseStatus = (bool)v;
                        break;
                    case "CVRangeHigh": Fill(box.DicVoltRange, (JObject)v); break;
                    case "CCRangeHigh": Fill(box.DicChgCurrRange, (JObject)v); break;
                    case "DCRangeHigh": Fill(box.DicDisChgCurrRange, (JObject)v); break;
                    case "VoltPeriodNumber": box.VoltSegNum = (int)v; break;
                    case "CurrPeriodNumber": box.CurrSegNum = (int)v; break;
                    case "CaliTime": box.CaliTime = v.Select(f => (byte)(int)f).ToArray(); break;
                    case "CaliSoftVer": box.CaliSoftVer = (uint)v; break;
                    case "ToolSoftVer": box.ToolSoftVer = (uint)v; break;
                    case "CaliPerson": box.CaliPerson = (string)v ?? string.Empty; break;
                    case "AuxTempOffset": box.AuxTempOffset = v.ToObject<short[]>(); break;
                    case "SplitFlow":
                        box.SplitFlow = (double)v;
                        int chlIdx = ((int?)args["chl"] ?? 1) - 1, rng = (int?)args["rng"] ?? 0;
                        if (!box.DicChlSplitFlowList.ContainsKey(chlIdx))
                            box.DicChlSplitFlowList[chlIdx] = new Dictionary<int, double>();
                        box.DicChlSplitFlowList[chlIdx][rng] = box.SplitFlow;
                        break;
                }
            }
        }

        private static void Fill(Dictionary<int, double> dic, JObject o)
        {
            foreach (var p in o.Properties())
                dic[int.Parse(p.Name)] = (double)p.Value;
        }

        /// <summary>读回的KB填入通道的KB表：args带chl/type/seg/rng</summary>
        private static void FillKB(CaliXwjBox box, JObject args, JObject kb)
        {
            int chlIdx = (int)args["chl"] - 1;
            var type = (CaliEnum.StepADTypes)(int)args["type"];
            byte seg = (byte)((int?)args["seg"] ?? 0), rng = (byte)((int?)args["rng"] ?? 0);
            List<CaliXwjKB> list;
            if (!box.DicChlKB.TryGetValue(chlIdx, out list))
                box.DicChlKB[chlIdx] = list = new List<CaliXwjKB>();
            var k = list.FirstOrDefault(f => f.StepType == type && f.SegIndex == seg && f.RangeIndex == rng);
            if (k == null)
                list.Add(k = new CaliXwjKB { StepType = type, SegIndex = seg, RangeIndex = rng });
            k.IntAfterKB.DA_K = (int)kb["DA_K"];
            k.IntAfterKB.DA_B = (int)kb["DA_B"];
            k.IntAfterKB.AD_K = (int)kb["AD_K"];
            k.IntAfterKB.AD_B = (int)kb["AD_B"];
        }

        private void FillOccupy(DevType.type devType, ushort devID, JObject occupy)
        {
            foreach (var box in LookForAllXwjBox(devType, devID))
            {
                if (occupy[box.XwjID.ToString()] == null)
                    continue;
                int mask = (int)occupy[box.XwjID.ToString()];
                for (int i = 0; i < box.ChlCount; i++)
                    LookForCaliChl(box, i).IsOccupy = (mask & (1 << i)) != 0;
            }
        }
        #endregion

        #region 中位机
        public void CailZwjCheckWork(DevType.type devType, ushort devID, CaliCmdReplyMsg reply)
        {
            SendNewCali("CailZWJCheckWork", devType, devID, 0, reply);
        }

        public void CailZwjQueryOccupy(DevType.type devType, ushort devID, CaliCmdReplyMsg reply)
        {
            SendNewCali("CailZWJCheckOccupy", devType, devID, 0, reply);
        }

        /// <summary>lockFlag 1占用 2释放；dicChl：下位机序号→通道位</summary>
        public void CailZwjOccupy(DevType.type devType, ushort devID, byte lockFlag, Dictionary<int, byte> dicChl, CaliCmdReplyMsg reply)
        {
            SendNewCali("CailZWJOccupy", devType, devID, 0, reply, new { occupy = lockFlag, chls = dicChl });
        }
        #endregion

        #region 下位机
        public void SendCaliXwjConnect(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJConnect", t, devID, xwjID, reply);
        }

        public void SendCaliXwjGetBaseInfo(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetBaseInfo", t, devID, xwjID, reply);
        }

        public void SendCaliXwjPeculiarFunction(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            var box = FindXwj(t, devID, xwjID);
            if (box != null && box.SpecialFun == null)
                box.SpecialFun = new CaliXwjSpecialFun();
            SendNewCali("SendCaliXWJPeculiarFunction", t, devID, xwjID, reply);
        }

        public void SendCaliXwjGetTemperatureValue(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetTemperatureValue", t, devID, xwjID, reply);
        }

        public void SendCaliXwjCheckDevStatus(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJCheckDevStatus", t, devID, xwjID, reply);
        }

        public void SendCaliXwjSetResetValue(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetResetValue", t, devID, xwjID, reply);
        }

        public void SendCaliXwjInitEEPROM(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJInitEEPROM", t, devID, xwjID, reply);
        }

        public void SendCaliXwjGetMeterValue(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetMeterValue", t, devID, xwjID, reply);
        }

        public void SendCaliXwjGetCaliBaseInfo(DevType.type t, ushort devID, int xwjID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetCaliBaseInfo", t, devID, xwjID, reply);
        }

        public void SendCaliXwjCheckOperaResult(DevType.type t, ushort devID, int xwjID, int chlID, CaliCmdReplyMsg reply, byte checkType)
        {
            SendNewCali("SendCaliXWJCheckOperaResult", t, devID, xwjID, reply, new { chl = chlID, checkType });
        }

        public void SendCaliXwjGetVoltBaseInfo(DevType.type t, ushort devID, int xwjID, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetVoltBaseInfo", t, devID, xwjID, reply, new { rng });
        }

        public void SendCaliXwjGetChgCurrBaseInfo(DevType.type t, ushort devID, int xwjID, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetChgCurrBaseInfo", t, devID, xwjID, reply, new { rng });
        }

        public void SendCaliXwjGetDisChgCurrBaseInfo(DevType.type t, ushort devID, int xwjID, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetDisChgCurrBaseInfo", t, devID, xwjID, reply, new { rng });
        }

        public void SendCaliXwjGetFixInfo(DevType.type t, ushort devID, int xwjID, CaliEnum.GetXwjFixInfoTypes infoType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetFixInfo", t, devID, xwjID, reply, new { infoType = (int)infoType });
        }

        /// <summary>读辅助温度偏移</summary>
        public void SendCaliXwjGetAuxTempOffsetOrPresure(DevType.type t, ushort devID, int xwjID, CaliEnum.CaliXwjPressTempCmdTypes cmdType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWGetAuxTempOffsetOrPresure", t, devID, xwjID, reply, new { cmdType = (int)cmdType });
        }

        /// <summary>设置辅助温度偏移（8通道）</summary>
        public void SendCaliXwjGetAuxTempOffsetOrPresure(DevType.type t, ushort devID, int xwjID, CaliEnum.CaliXwjPressTempCmdTypes cmdType, short[] offsets, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWGetAuxTempOffsetOrPresure", t, devID, xwjID, reply, new { cmdType = (int)cmdType, offsets });
        }

        public void SendCaliXwjCtrlPower(DevType.type t, ushort devID, int xwjID, byte layerID, byte plantPos, bool power, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendSendCaliXWJCtrlPower", t, devID, xwjID, reply, new { layerID, plantPos, power });
        }

        public void SendCaliXwjGetCaliSegment(DevType.type t, ushort devID, int xwjID, int chlID, CaliEnum.StepADTypes type, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetCaliSegment", t, devID, xwjID, reply, new { chl = chlID, type = (int)type, rng });
        }

        public void SendCaliXwjGetResisValue(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetResisValue", t, devID, xwjID, reply, new { chl = chlID, rng });
        }

        public void SendCaliXwjSetResisValue(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, double ohm, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetResisValue", t, devID, xwjID, reply, new { chl = chlID, rng, ohm });
        }

        /// <summary>温度对照表第一包：最高/最低温度(0.1℃)与间隔(0.1℃)</summary>
        public void SendCaliXwjSetTresistorTable(DevType.type t, ushort devID, int xwjID, byte packageNo, byte sensorType, short maxTemp, short minTemp, byte step, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetTresistorTable", t, devID, xwjID, reply, new { packageNo, sensorType, maxTemp, minTemp, step });
        }

        /// <summary>温度对照表数据包：7个值</summary>
        public void SendCaliXwjSetTresistorTable(DevType.type t, ushort devID, int xwjID, byte packageNo, byte sensorType, short res, int[] data, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetTresistorTable", t, devID, xwjID, reply, new { packageNo, sensorType, res, data });
        }

        public void SendCaliXwjGetCaliData(DevType.type t, ushort devID, int xwjID, int chlID, CaliEnum.StepADTypes type, byte seg, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetCaliData", t, devID, xwjID, reply, new { chl = chlID, type = (int)type, seg, rng });
        }

        /// <summary>写KB：isAD为AD(采样)的K/B，否则DA(输出)的K/B</summary>
        public void SendCaliXwjSetCaliData(DevType.type t, ushort devID, int xwjID, int chlID, CaliXwjKB kb, bool isAD, byte seg, byte caliType,
            bool isCurrentInfo, byte rng, CaliCmdReplyMsg reply, bool isFloatKB)
        {
            int k = isAD ? kb.IntAfterKB.AD_K : kb.IntAfterKB.DA_K, b = isAD ? kb.IntAfterKB.AD_B : kb.IntAfterKB.DA_B;
            SendNewCali("SendSendCaliXWJSetCaliData", t, devID, xwjID, reply,
                new { chl = chlID, K = k, B = b, isAD, seg, type = caliType, isCurrent = isCurrentInfo, rng, isFloatKB });
        }

        /// <summary>进入校准：回复带回通道的KB</summary>
        public void SendCaliXwjBeginCali(DevType.type t, ushort devID, int xwjID, int chlID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJBeginCali", t, devID, xwjID, reply, new { chl = chlID });
        }

        public void SendCaliXwjEndCali(DevType.type t, ushort devID, int xwjID, int chlID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJEndCali", t, devID, xwjID, reply, new { chl = chlID });
        }

        public void SendCaliXwjSetChannelShut(DevType.type t, ushort devID, int xwjID, int chlID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetChannelShut", t, devID, xwjID, reply, new { chl = chlID });
        }

        public void SendCaliXwjSetStepCC(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, uint da, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetStepCC", t, devID, xwjID, reply, new { chl = chlID, rng, da });
        }

        public void SendCaliXwjSetStepDC(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, uint da, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetStepDC", t, devID, xwjID, reply, new { chl = chlID, rng, da });
        }

        public void SendCaliXwjSetStepCV(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, uint da, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetStepCV", t, devID, xwjID, reply, new { chl = chlID, rng, da });
        }

        public void SendCaliXwjSetStepDV(DevType.type t, ushort devID, int xwjID, int chlID, byte rng, uint da, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetStepDV", t, devID, xwjID, reply, new { chl = chlID, rng, da });
        }

        /// <summary>工装模式：把工装通道chlID接到表上</summary>
        public void SendCaliXwjSetToolMode(DevType.type t, ushort devID, int xwjID, int chlID, CaliEnum.ToolCaliModes mode, byte rng, double voltage, byte pwrSrcType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetToolMode", t, devID, xwjID, reply, new { chl = chlID, mode = (int)mode, rng, voltage, pwrSrcType });
        }

        public void SendCaliXwjSetToolOutPutVoltage(DevType.type t, ushort devID, int xwjID, int chlID, double voltage, byte pwrSrcType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetToolOutPutVoltage", t, devID, xwjID, reply, new { chl = chlID, voltage, pwrSrcType });
        }

        public void SendCaliXwjSetCaliSegment(DevType.type t, ushort devID, int xwjID, int chlID, CaliEnum.StepADTypes type, byte segs, byte curRng, byte volRng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetCaliSegment", t, devID, xwjID, reply, new { chl = chlID, type = (int)type, segs, curRng, volRng });
        }

        public void SendCaliXwjSetCaliBaseInfo(DevType.type t, ushort devID, int xwjID, byte[] caliTime, uint caliSoftVer, uint toolSoftVer, string person, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetCaliBaseInfo", t, devID, xwjID, reply,
                new { time = caliTime.Select(f => (int)f).ToArray(), caliSoftVer, toolSoftVer, person });
        }

        public void SendCaliXwjSetChgCurrMaxMinLimit(DevType.type t, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetChgCurrMaxMinLimit", t, devID, xwjID, reply, new { max, min, setOrNot, rng });
        }

        public void SendCaliXwjSetDisChgCurrMaxMinLimit(DevType.type t, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetDisChgCurrMaxMinLimit", t, devID, xwjID, reply, new { max, min, setOrNot, rng });
        }

        public void SendCaliXwjSetVoltMaxMinLimit(DevType.type t, ushort devID, int xwjID, double max, double min, byte setOrNot, byte rng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetVoltMaxMinLimit", t, devID, xwjID, reply, new { max, min, setOrNot, rng });
        }

        /// <summary>读(0)/设置(1)多路采集器配置</summary>
        public void SendCaliXwjSetDevConfig(DevType.type t, ushort devID, int xwjID, byte readOrSet, CaliXwjBox box, CaliCmdReplyMsg reply,
            byte sampleRate, byte cvdSupport, byte logicChlNum, byte logicStart, byte designChlNum)
        {
            SendNewCali("SendCaliXWJSetDevConfig", t, devID, xwjID, reply, new
            {
                readOrSet, SampleRate = sampleRate, CVDSupport = cvdSupport, LogicChlNum = logicChlNum, LogicStart = logicStart, DesignChlNum = designChlNum
            });
        }

        /// <summary>读(0)/设置(1)工装配置</summary>
        public void SendCaliToolSetDevConfig(DevType.type t, ushort devID, int xwjID, byte readOrSet, CaliXwjBox box, CaliCmdReplyMsg reply,
            byte sampleRate, byte cvdSupport, ushort toolLogicChlNum, byte logicStart, ushort toolDesignChlNum)
        {
            SendNewCali("SendCaliToolSetDevConfig", t, devID, xwjID, reply, new
            {
                readOrSet, SampleRate = sampleRate, CVDSupport = cvdSupport, LogicChlNum = toolLogicChlNum, LogicStart = logicStart, DesignChlNum = toolDesignChlNum
            });
        }

        public void SendCaliXwjGetSampleInfo(DevType.type t, ushort devID, int xwjID, int chlID, byte sampleType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetSampleInfo", t, devID, xwjID, reply, new { chl = chlID, sampleType });
        }

        public void SendCaliXwjGetVoltCurr(DevType.type t, ushort devID, int xwjID, int chlID, byte sampleType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetVoltCurr", t, devID, xwjID, reply, new { chl = chlID, sampleType });
        }

        public void SendCaliXwjGetAucChannelValue(DevType.type t, ushort devID, int xwjID, int chlID, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJGetAucChannelValue", t, devID, xwjID, reply, new { chl = chlID });
        }

        public void SendCaliXwjStartZeroPoint(DevType.type t, ushort devID, int xwjID, int chlID, byte zeroType, byte curRng, byte volRng, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJStartZeroPoint", t, devID, xwjID, reply, new { chl = chlID, zeroType, curRng, volRng });
        }

        public void SendCaliSetCartonNo(DevType.type t, ushort devID, int xwjID, int cartonNo, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliSetCartonNo", t, devID, xwjID, reply, new { cartonNo });
        }

        public void SendCaliXwjSetValidRangeNum(DevType.type t, ushort devID, int xwjID, byte volRangeNum, byte curRangeNum, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetValidRangeNum", t, devID, xwjID, reply, new { volRangeNum, curRangeNum });
        }

        public void SendCaliXwjSetTempType(DevType.type t, ushort devID, int xwjID, CaliEnum.TempComponentTypes tempType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJSetTempType", t, devID, xwjID, reply, new { tempType = (int)tempType });
        }

        public void SendCaliXwjModifyLanguage(DevType.type t, ushort devID, int xwjID, byte funcSet, CaliXwjBox box, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliXWJModifyLanguage", t, devID, xwjID, reply, new { funcSet });
        }

        public void SendCaliToolInfo(DevType.type t, ushort devID, int xwjID, CaliXwjBox box, CaliEnum.XwjInfoSetTypes infoType, CaliCmdReplyMsg reply)
        {
            SendNewCali("SendCaliToolInfo", t, devID, xwjID, reply, new { infoType = (int)infoType });
        }
        #endregion
    }
}
