/*
 * Builds and maintains a WinForms TreeView of calibration hardware. It shows ZWJ network devices
 * with their boxes and channels taken from each Client, tool boxes opened directly over Modbus TCP
 * from configured IPs, and thermometer and multimeter IP nodes. UpdateTreeViewBox holds the
 * TreeView, the client list and the CaliSystemConfig; it rebuilds the whole tree in UpdateTree or
 * UpdateTreeForAclass and patches it per device through OnSearchDev, finding nodes by Name so
 * repeated adds reuse them. OnFirstTimeSearchDev and SearchMultiMeter also start background
 * threads: one reads multimeter serial numbers over HTTP into a shared dictionary and raises a
 * shared flag, another waits for that flag and then queries an asset service with the serial, and
 * four more run upload loops. Connection times are logged and written to an INI file, and
 * ClientSelect picks a Client by server IP.
 */
using Common;
using Common.Cail;
using Common.FunctionalFormula;
using Modbus.Device;
using Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DorveMex.Methods
{
    /// <summary>
    /// Container only; the nested types do all the work.
    /// </summary>
    public class CaliMethodsEx
    {
        /// <summary>
        /// One instance is bound to one TreeView. UpdateTree, UpdateTreeForAclass and tvBoxUpdate
        /// touch _tvBox directly, so callers run them on the control's thread, while
        /// OnFirstTimeSearchDev, OnSearchDev and SearchMultiMeter route their node changes through
        /// ControlInvoke or ControlBeginInvoke.
        /// </summary>
        public class UpdateTreeViewBox
        {
            /// <summary>
            /// Modbus TCP sockets opened by UpdateTree for the tool IPs, kept so the next rebuild
            /// can close them.
            /// </summary>
            private List<TcpClient> _listmodbus = new List<TcpClient>();
            /// <summary>
            /// Exposes the socket list; assigning a new list replaces what ClearModbusTcpConnection
            /// will close.
            /// </summary>
            public List<TcpClient> Listmodbus
            {
                get { return _listmodbus; }
                set { _listmodbus = value; }
            }

            /// <summary>
            /// Stores references only; nothing is queried until an update method runs. caliOnline
            /// defaults to null, but OnFirstTimeSearchDev, OnSearchDev, SearchMultiMeter and the
            /// asset thread all call into it, so those paths need a non-null instance.
            /// </summary>
            public UpdateTreeViewBox(List<Client> listClient, TreeView tvBox, CaliSystemConfig torsalixConfig, DorveMex.BLL.CaliOnline caliOnline = null)
            {
                _configCali = torsalixConfig;
                _listClient = listClient;
                _tvBox = tvBox;
                _caliOnline = caliOnline;
            }
            #region member

            /// <summary>
            /// Clients whose devices, boxes and channels populate the tree; every rebuild walks all
            /// of them.
            /// </summary>
            List<Client> _listClient;
            TreeView _tvBox;
            /// <summary>
            /// Source of the IP filters and lists (ZWJ, IGBT tool, thermometer, multimeter) and of
            /// the multimeter model and produce-mode flags. listOKMultIP is cleared and refilled by
            /// the multimeter searches and is read by the worker threads.
            /// </summary>
            CaliSystemConfig _configCali;

            DorveMex.BLL.CaliOnline _caliOnline;

            //获取万用表序列号信息
            bool _isMultSerialNum = false;
            /// <summary>
            /// Worker threads. Each is restarted only when its field is null or the thread has
            /// ended, so at most one of each runs per instance. The serial thread and the asset
            /// thread end by aborting themselves once they succeed. The serial flag above, which
            /// nothing here sets back to false, is what the asset thread waits on.
            /// </summary>
            Thread _threadGetMultSerial = null;
            Thread _threadGetMutiAssetByMes = null;
            Thread _uploadRTData = null;
            Thread _uploadKBVlaue = null;
            Thread _uploadFailedRTData = null;
            Thread _uploadFailedKBData = null;
            #endregion
            /// <summary>
            /// Callback taking asset details keyed by multimeter serial, the same shape as the one
            /// on CaliOnline that GetMutiMeterAssetInfo invokes.
            /// </summary>
            public Action<Dictionary<string, AssetsDetailModel>> actdicMutiMeterAssetInfo;

            /// <summary>
            /// Maps multimeter IP to serial number. It is written by the serial thread and read by
            /// the search methods and by the asset query, which looks up each IP in listOKMultIP
            /// through the indexer.
            /// </summary>
            Dictionary<string, string> _dicMeterSerialNumber = new Dictionary<string, string>();
            /// <summary>
            ///  更新整个Tree
            /// </summary>
            public void UpdateTree()
            {
                // Full rebuild. Clearing the nodes and closing the previous Modbus sockets first
                // means every node and socket below is created fresh, so nodes for a device that
                // went away disappear. A null device list from any client returns from the whole
                // method, which also skips the tool, thermometer and multimeter sections and the
                // final Update and ExpandAll.
                _tvBox.Nodes.Clear();

                ClearModbusTcpConnection();

                foreach (var client in _listClient)
                {
                    var listZwjDev = client.LookForAllDev(DevType.type.ZWJ);
                    if (listZwjDev == null)
                        return;
                    foreach (var dev in listZwjDev)
                    {
                        // Loopback, blank and offline devices never get a node.
                        if (dev.IP == "127.0.0.1")
                            continue;
                        if (string.IsNullOrWhiteSpace(dev.IP))
                            continue;
                        if (dev.IsOnline == false)
                            continue;
                        // With bOnlySpeciZwjIP false every remaining device is shown; with it true
                        // only IPs in listZwjIP are shown, so a device at an IP missing from that
                        // list is skipped.
                        if ((_configCali.bOnlySpeciZwjIP == false) || (_configCali.listZwjIP.Contains(dev.IP)))
                        {
                            var zwjNode = AddZWJDeviceNode(dev);
                            foreach (var box in client.LookForBox(dev.DevType, dev.DevID))
                            {
                                // Boxes of unknown type get no node; a box whose LogicChannelNum
                                // is 0 gets a box node with no channel children.
                                if (box.boxType == CailEnum.BoxType.unknow)
                                    continue;
                                var boxNode = AddXWJBoxIDNode(zwjNode, box);
                                // Channels are fetched by index from 0 to LogicChannelNum-1. A box
                                // with 4 logic channels gets nodes for indexes 0, 1, 2 and 3, each
                                // keyed by that channel's ChlID.
                                for (int chlIndex = 0; chlIndex < box.LogicChannelNum; chlIndex++)
                                {
                                    var caliChl = client.GetCailChannel(box, chlIndex);
                                    AddXWJChlNode(boxNode, caliChl);
                                }
                                // Tool boxes of this type record their connection time. The epoch
                                // milliseconds go both to the log and to the ToolConnTime key of
                                // CaliAssetCode.ini, so with several such boxes the key is written
                                // once per box in tree order.
                                if (box.boxType == CailEnum.BoxType.NewToolIT6802)
                                {
                                    long total1 = ConvertDateTimeToUTC(DateTime.Now);
                                    string mStr1 = total1.ToString();
                                    LogNC.LogHit(String.Format("工装{0}上线时间:{1}", box.xwjID, mStr1));
                                    WriteIni_AssetCode("ToolConnTime", mStr1);
                                }
                            }
                        }
                    }
                }

                // Tool boxes reached directly by Modbus TCP on port 502. Each IP gets its own
                // Device and CailBox that belong to no Client. Any exception from connecting,
                // reading or building nodes skips only that IP.
                foreach (var strIP in _configCali.listOKIGBT_ToolIp)
                {
                    ModbusIpMaster modbusClient = null;
                    try
                    {
                        TcpClient master2 = new TcpClient(strIP, 502);
                        // Registered before CreateIp so ClearModbusTcpConnection can close the
                        // socket even if a later step throws.
                        _listmodbus.Add(master2);
                        modbusClient = Modbus.Device.ModbusIpMaster.CreateIp(master2);

                        // Only the IP is set on this device; the node's Text comes from its
                        // ToString.
                        var netToolDev = new Device();
                        netToolDev.IP = strIP;

                        var node = new DevNode(netToolDev);
                        node.Text = node.ToString();

                        var netToolBox = new CailBox((DevType.type)24, (UInt16)(1), 1, netToolDev);
                        netToolBox._boxType = CailEnum.BoxType.NewToolIT6802;

                        //无法通过硬件ID读取，直接给范围
                        netToolBox.RangeType = CailEnum.eToolRangeType.IGBT;
                        // The box keeps this master, so reads made through the box later use the
                        // socket opened here until the next UpdateTree or ClearModbusTcpConnection
                        // closes it.
                        netToolBox.ModbusMaster = modbusClient;
                        // Two input registers are read starting at 30000, but only the first
                        // becomes SoftVer. The single holding register at 40004 is treated as a
                        // flow in sccm and converted to the base unit.
                        var result = modbusClient.ReadInputRegisters(30000, 2);
                        netToolBox.SoftVer = result[0];
                        result = modbusClient.ReadHoldingRegisters(40004, 1);
                        netToolBox.SplitFlow = SystemUnit.ToBaseValue((float)result[0], Unit.UnitIndex.Flow_Sccm);
                        //电压及电流为针对硅片，碳化硅的值需要加一个倍数
                        double PresVoltage = SystemUnit.ToBaseValue(50, Unit.UnitIndex.Volt);
                        // Both limits are converted to base units and stored under key 0 of the CC
                        // and CV high-range collections.
                        double PresCurrent = SystemUnit.ToBaseValue(120, Unit.UnitIndex.Current);
                        netToolBox.CCRangeHigh.Add(0, PresCurrent);
                        netToolBox.CVRangeHigh.Add(0, PresVoltage);

                        var boxNode = new BoxNode(netToolBox);
                        boxNode.Text = boxNode.ToString();

                        node.Nodes.Add(boxNode);

                        // The tool node is added at top level after all ZWJ device nodes and has
                        // exactly one box child.
                        _tvBox.Nodes.Add(node);
                        long total = ConvertDateTimeToUTC(DateTime.Now);
                        string mStr = total.ToString();
                        LogNC.LogHit(String.Format("工装{0}上线时间:{1}", netToolBox.xwjID, mStr));
                        WriteIni_AssetCode("ToolConnTime", mStr);
                    }
                    catch (Exception)
                    {
                        // Failures are not logged; an unreachable IP simply leaves no node in the
                        // tree.
                        continue;
                    }
                }

                //OK温度计部分
                var TempInsNode = new TemperatureInstrumentNode();
                TempInsNode.Text = TempInsNode.ToString();
                // The thermometer group node is added only when listOKTempIP has entries;
                // otherwise it is built and dropped.
                if (_configCali.listOKTempIP.Count == 0)
                {
                }
                else
                {
                    _tvBox.Nodes.Add(TempInsNode);
                    foreach (var ip in _configCali.listOKTempIP)
                    {
                        var ConnTempIpNode = new ConTempIPNode(ip);
                        ConnTempIpNode.Text = ConnTempIpNode.ToString();
                        TempInsNode.Nodes.Add(ConnTempIpNode);
                    }
                }
                //OK万用表部分
                var MultNode = new DirectlyConnectMultNode();
                MultNode.Text = MultNode.ToString();
                // Unlike the thermometer group, the multimeter group node is always added, so with
                // no IPs it appears with no children.
                _tvBox.Nodes.Add(MultNode);
                foreach (var ip in _configCali.listOKMultIP)
                {
                    var ConnMultIpNode = new ConMultIPNode(ip);
                    ConnMultIpNode.Text = ConnMultIpNode.ToString();
                    MultNode.Nodes.Add(ConnMultIpNode);
                    // Every multimeter IP writes its connection time under the same MutiConnTime
                    // key.
                    long total = ConvertDateTimeToUTC(DateTime.Now);
                    string mStr = total.ToString();
                    LogNC.LogHit(String.Format("万用表{0}上线时间:{1}", ip, mStr));
                    WriteIni_AssetCode("MutiConnTime", mStr);
                }
                _tvBox.Update();
                _tvBox.ExpandAll();
            }
            /// <summary>
            /// Closes each non-null socket in _listmodbus. UpdateTree calls it before opening new
            /// sockets so the previous rebuild's connections are released first.
            /// </summary>
            public void ClearModbusTcpConnection()
            {
                foreach (var tcpc in _listmodbus)
                {
                    if (tcpc != null)
                    {
                        tcpc.Close();
                    }
                }
            }
            /// <summary>
            /// Returns the milliseconds between time and 1970-01-01 00:00 as returned by
            /// TimeZone.CurrentTimeZone.ToLocalTime, rounded by Convert.ToInt64. A time 2.5 s after
            /// that instant returns 2500, and a time before it returns a negative value. The result
            /// is what the connection-time log lines and INI entries store.
            /// </summary>
            public static long ConvertDateTimeToUTC(DateTime time)
            {
                TimeSpan ts = time - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
                return Convert.ToInt64(ts.TotalMilliseconds);
            }
            /// <summary>
            /// Writes one key in section BTS of CaliAssetCode.ini under BTS.ConfigDir(); both
            /// ToolConnTime and MutiConnTime go through here.
            /// </summary>
            public void WriteIni_AssetCode(string strKey, string strValue)
            {
                string str_IniFilePath = BTS.ConfigDir() + "\\CaliAssetCode.ini";
                IniFile.Write(str_IniFilePath, "BTS", strKey, strValue);
            }
            /// <summary>
            /// 剔除未连接的工装盒
            /// </summary>
            public void UpdateTreeForAclass()
            {
                // Rebuild for a narrower view. Unlike UpdateTree it keeps offline devices, leaves
                // existing Modbus sockets open, skips unknown, OKIGBTProbeBox and NewToolIT6802
                // boxes, and adds no tool, thermometer or multimeter nodes. It then drops device
                // nodes left with no boxes. A null device list from a client returns early and
                // skips that pruning too.
                _tvBox.Nodes.Clear();

                foreach (var client in _listClient)
                {
                    var listZwjDev = client.LookForAllDev(DevType.type.ZWJ);
                    if (listZwjDev == null)
                        return;
                    foreach (var dev in listZwjDev)
                    {
                        if (dev.IP == "127.0.0.1")
                            continue;
                        if (string.IsNullOrWhiteSpace(dev.IP))
                            continue;

                        if ((_configCali.bOnlySpeciZwjIP == false) || (_configCali.listZwjIP.Contains(dev.IP)))
                        {
                            var zwjNode = AddZWJDeviceNode(dev);
                            foreach (var box in client.LookForBox(dev.DevType, dev.DevID))
                            {
                                if (box.boxType == CailEnum.BoxType.unknow || box.boxType == CailEnum.BoxType.OKIGBTProbeBox || box.boxType == CailEnum.BoxType.NewToolIT6802)
                                    continue;

                                var boxNode = AddXWJBoxIDNode(zwjNode, box);
                                for (int chlIndex = 0; chlIndex < box.LogicChannelNum; chlIndex++)
                                {
                                    var caliChl = client.GetCailChannel(box, chlIndex);
                                    AddXWJChlNode(boxNode, caliChl);
                                }
                            }
                        }
                    }
                }

                // Walks backwards so removing a node does not shift the indexes still to be
                // visited. With nodes [A(empty), B(2 boxes), C(empty)] it removes C at index 2,
                // keeps B, then removes A at index 0.
                for (int nodeIndex = _tvBox.Nodes.Count - 1; nodeIndex >= 0; nodeIndex--)
                {
                    TreeNode node = _tvBox.Nodes[nodeIndex];
                    if (node == null)
                        continue;
                    if (node.Nodes.Count <= 0)
                    {
                        _tvBox.Nodes.Remove(node);
                    }
                }

                _tvBox.Update();
                _tvBox.ExpandAll();
            }

            /// <summary>
            /// 更新TreeView显示信息
            /// </summary>
            public void tvBoxUpdate()
            {
                // Re-reads every node's display text without adding or removing nodes, so changed
                // box or channel state shows up.
                UpdateTostring(_tvBox.Nodes);
            }
            /// <summary>
            /// 更新TreeNode的显示信息
            /// </summary>
            /// <param name="Nodes"></param>
            private void UpdateTostring(TreeNodeCollection Nodes)
            {
                // Depth-first: each node's Text is reset from its ToString before its children are
                // visited. A null collection does nothing.
                if (Nodes != null)
                {
                    foreach (TreeNode node in Nodes)
                    {
                        node.Text = node.ToString();
                        if (node.Nodes.Count > 0)
                        {
                            UpdateTostring(node.Nodes);
                        }
                    }
                }
            }

            /// <summary>
            /// 添加设备节点 添加ip地址
            /// </summary>
            /// <param name="dev"></param>
            /// <returns></returns>
            private TreeNode AddZWJDeviceNode(Device dev)
            {
                // Find-or-create keyed on the device IP stored as the node Name. A second call for
                // the same IP reuses the node and only refreshes its Text, so two devices sharing
                // an IP end up under one node.
                TreeNodeCollection nodes = this._tvBox.Nodes;
                string name = dev.IP;
                TreeNode treeNode = this.FindNode(nodes, name);
                if (treeNode == null)
                {
                    treeNode = new DevNode(dev);
                    treeNode.Name = name;
                    nodes.Add(treeNode);
                }
                treeNode.Text = treeNode.ToString();
                return treeNode;
            }
            /// <summary>
            /// 添加工装盒节点  添加工装ID
            /// </summary>
            /// <param name="zwjNode"></param>
            /// <param name="box"></param>
            /// <returns></returns>
            private TreeNode AddXWJBoxIDNode(TreeNode zwjNode, CailBox box)
            {
                // Same find-or-create pattern under the device node, keyed on xwjID as text, so
                // each box gets its own node only if its id is unique under that device.
                TreeNodeCollection nodes = zwjNode.Nodes;
                string name = box.xwjID.ToString();
                TreeNode treeNode = this.FindNode(nodes, name);
                if (treeNode == null)
                {
                    treeNode = new BoxNode(box);
                    treeNode.Name = name;
                    nodes.Add(treeNode);
                }
                treeNode.Text = treeNode.ToString();

                return treeNode;
            }
            /// <summary>
            /// 添加CaliChl节点信息
            /// </summary>
            /// <param name="boxNode"></param>
            /// <param name="caliChl"></param>
            private void AddXWJChlNode(TreeNode boxNode, CaliChannel caliChl)
            {
                // Keyed on ChlID under the box node. In produce mode both the box and the channel
                // are checked on every call, so adding any channel leaves its box checked.
                TreeNodeCollection nodes = boxNode.Nodes;
                string name = caliChl.ChlID.ToString();
                TreeNode treeNode = this.FindNode(nodes, name);
                if (treeNode == null)
                {
                    treeNode = new CaliChlNode(caliChl);
                    treeNode.Name = name;
                    nodes.Add(treeNode);
                }
                treeNode.Text = treeNode.ToString();

                if (_configCali.IsProduceMode)
                {
                    boxNode.Checked = true;
                    treeNode.Checked = true;
                }
            }
            /// <summary>
            /// 查找节点
            /// </summary>
            /// <param name="Nodes"></param>
            /// <param name="strName"></param>
            /// <returns></returns>
            private TreeNode FindNode(TreeNodeCollection Nodes, string strName)
            {
                // Matches on Name, not on the displayed Text. A null or whitespace name never
                // matches and returns null, and any exception while iterating is logged and also
                // gives null; callers treat null as the cue to create a new node.
                try
                {
                    if (string.IsNullOrWhiteSpace(strName))
                        return null;
                    foreach (TreeNode node in Nodes)
                    {
                        if (node.Name == strName)
                            return node;
                    }
                }
                catch (Exception e)
                {
                    LogNC.LogErr("FindNode Exception:" + e.ToString());
                }
                return null;
            }
            /// <summary>
            /// 程序初始化之后扫描设备，用于找工装盒
            /// </summary>
            public void OnFirstTimeSearchDev()
            {
                // Start-up scan. It rebuilds the multimeter IP list and adds the multimeter group
                // node, decides whether the serial-number thread must run, and starts the asset
                // thread and four upload threads if they are not running. It then clears each
                // client's box and channel info and brings online every eligible ZWJ device not
                // yet in the tree.
                LogNC.LogHit(Common.Resource.Resource.PingMultimeterIP);
                // Cleared before pinging so the tree and serial lookup below see only what the
                // list holds after this round of pings and the 100 ms pause.
                _configCali.listOKMultIP.Clear();
                foreach (string multIP in _configCali.listMultIP)
                {
                    _caliOnline.IsPingIpOK(multIP, DorveMex.BLL.CaliOnline.ExternalInstrumentType.multimeter);
                }
                Thread.Sleep(100);

                TreeNode mNode = new DirectlyConnectMultNode();
                mNode.Text = mNode.ToString();

                #region 

                // Runs through ControlInvoke. Unlike SearchMultiMeter, this always adds a new
                // group node without first looking for an existing one.
                _tvBox.ControlInvoke(() =>
                {
                    _tvBox.Nodes.Add(mNode);
                    UpdateMultiMeterNode(mNode);
                    mNode.Checked = true;
                    mNode.Expand();
                    _tvBox.Update();
                });

                #region 获取万用表序列号信息

                // Takes the stored serial of the first OK multimeter IP that has one. If a serial
                // is found, the flag is raised and a running serial thread is aborted; if not, the
                // serial thread is started unless one is still alive.
                string multSerialNum = string.Empty;
                foreach (string multIP in _configCali.listOKMultIP)
                {
                    if (_dicMeterSerialNumber.Keys.Contains(multIP))
                    {
                        multSerialNum = _dicMeterSerialNumber[multIP];
                        break;
                    }
                }
                if (!string.IsNullOrWhiteSpace(multSerialNum))
                {
                    _isMultSerialNum = true;
                    if (_threadGetMultSerial != null)
                    {
                        if (_threadGetMultSerial.IsAlive)
                        {
                            _threadGetMultSerial.Abort();
                        }
                    }
                }
                else
                {
                    if (_threadGetMultSerial == null)
                    {
                        _threadGetMultSerial = new Thread(GetMultSerialNum);
                        _threadGetMultSerial.IsBackground = true;
                        _threadGetMultSerial.Start();
                    }
                    else if (!_threadGetMultSerial.IsAlive)
                    {
                        _threadGetMultSerial = new Thread(GetMultSerialNum);
                        _threadGetMultSerial.IsBackground = true;
                        _threadGetMultSerial.Start();
                    }
                }
                // Started whatever the serial result. It polls the flag itself, so it idles until
                // the serial thread or the lookup above raises it.
                if (_threadGetMutiAssetByMes == null)
                {
                    _threadGetMutiAssetByMes = new Thread(GetMutiAssetByMes);
                    _threadGetMutiAssetByMes.IsBackground = true;
                    _threadGetMutiAssetByMes.Start();
                }
                else if (!_threadGetMutiAssetByMes.IsAlive)
                {
                    _threadGetMutiAssetByMes = new Thread(GetMutiAssetByMes);
                    _threadGetMutiAssetByMes.IsBackground = true;
                    _threadGetMutiAssetByMes.Start();
                }
                #endregion
                // The four upload loops are static methods of the BLL upload classes and use none
                // of this instance's state; each is started only when its thread is null or has
                // finished.
                if (_uploadRTData == null)
                {
                    _uploadRTData = new Thread(BLL.CaliRTData_Upload.RunThreadUploadRTData);
                    _uploadRTData.IsBackground = true;
                    _uploadRTData.Start();
                }
                else if (!_uploadRTData.IsAlive)
                {
                    _uploadRTData = new Thread(BLL.CaliRTData_Upload.RunThreadUploadRTData);
                    _uploadRTData.IsBackground = true;
                    _uploadRTData.Start();
                }
                if (_uploadKBVlaue == null)
                {
                    _uploadKBVlaue = new Thread(BLL.CaliKBValue_Upload.RunThreadUploadKBValue);
                    _uploadKBVlaue.IsBackground = true;
                    _uploadKBVlaue.Start();
                }
                else if (!_uploadKBVlaue.IsAlive)
                {
                    _uploadKBVlaue = new Thread(BLL.CaliKBValue_Upload.RunThreadUploadKBValue);
                    _uploadKBVlaue.IsBackground = true;
                    _uploadKBVlaue.Start();
                }
                if (_uploadFailedRTData == null)
                {
                    _uploadFailedRTData = new Thread(BLL.CaliRTData_Upload.RunThreadUpFailedData);
                    _uploadFailedRTData.IsBackground = true;
                    _uploadFailedRTData.Start();
                }
                else if (!_uploadFailedRTData.IsAlive)
                {
                    _uploadFailedRTData = new Thread(BLL.CaliRTData_Upload.RunThreadUpFailedData);
                    _uploadFailedRTData.IsBackground = true;
                    _uploadFailedRTData.Start();
                }
                if (_uploadFailedKBData == null)
                {
                    _uploadFailedKBData = new Thread(BLL.CaliKBValue_Upload.RunThreadUpFailedKBData);
                    _uploadFailedKBData.IsBackground = true;
                    _uploadFailedKBData.Start();
                }
                else if (!_uploadFailedKBData.IsAlive)
                {
                    _uploadFailedKBData = new Thread(BLL.CaliKBValue_Upload.RunThreadUpFailedKBData);
                    _uploadFailedKBData.IsBackground = true;
                    _uploadFailedKBData.Start();
                }
                #endregion

                foreach (var client in _listClient)
                {
                    var listZwjDev = client.LookForAllDev(DevType.type.ZWJ);
                    LogNC.LogHit(Common.Resource.Resource.QueryAllDevicesOnlineStart);

                    // Called for each client before its device loop, even when no device ends up
                    // being brought online.
                    client.RemoveCaliBoxChlInfo();
                    foreach (var dev in listZwjDev)
                    {
                        if (dev.IP == "127.0.0.1")
                            continue;
                        if (string.IsNullOrWhiteSpace(dev.IP))
                            continue;
                        if (dev.IsOnline == false)
                            continue;
                        // Same filters as UpdateTree. A device whose IP already names a top-level
                        // node is left alone. Otherwise Online_Dev runs on this thread and the
                        // node is added later through ControlBeginInvoke, so the tree may not show
                        // it yet when this method returns.
                        if ((_configCali.bOnlySpeciZwjIP == false) || (_configCali.listZwjIP.Contains(dev.IP)))
                        {
                            //如果不用界面上的某结点
                            var mNodeList = this._tvBox.Nodes;
                            string name = dev.IP;
                            TreeNode treeNode = this.FindNode(mNodeList, name);
                            if (treeNode == null)
                            {
                                _caliOnline.Online_Dev(dev);
                                _tvBox.ControlBeginInvoke(() =>
                                {
                                    OnUpdateTreeZWJNode(dev);
                                });
                            }
                        }
                    }
                    // Logged once per client after its devices are handled.
                    _caliOnline.LogHit(Common.Resource.Resource.CheckAllDevicesOnline + " " + client.SvrIP);
                }
            }

            /// <summary>
            /// Handles one device's status change. Loopback IPs are ignored, and so are IPs outside
            /// listZwjIP when bOnlySpeciZwjIP is set. An online device without a node is brought
            /// online and queued for adding; an offline device is removed through ControlInvoke.
            /// </summary>
            public void OnSearchDev(Device dev)
            {
                if (dev.IP == "127.0.0.1")
                    return;
                if (_configCali.bOnlySpeciZwjIP)
                    if (!_configCali.listZwjIP.Contains(dev.IP))
                        return;
                if (dev.IsOnline == true)
                {
                    //如果不用界面上的某结点
                    var mNodeList = this._tvBox.Nodes;
                    string name = dev.IP;
                    // Presence is judged by the IP as node Name, while RemoveZWJDeviceNode matches
                    // on DevID, so adding and removing use different keys.
                    TreeNode treeNode = this.FindNode(mNodeList, name);
                    if (treeNode == null)
                    {
                        _caliOnline.Online_Dev(dev);
                        _tvBox.ControlBeginInvoke(() =>
                        {
                            OnUpdateTreeZWJNode(dev);
                        });
                    }
                }
                else
                {
                    _tvBox.ControlInvoke(() =>
                    {
                        RemoveZWJDeviceNode(dev);
                    });
                }
            }
            /// <summary>
            /// Adds or refreshes the device node, then adds the boxes found for its type and id
            /// across all clients, with their channels. NewToolIT6802 boxes are checked and have
            /// their connection time logged and written. The device node is checked and expanded
            /// once per client, even when that client has no boxes for it.
            /// </summary>
            public void OnUpdateTreeZWJNode(Device dev)
            {
                var zwjNode = AddZWJDeviceNode(dev);
                foreach (var client in _listClient)
                {
                    foreach (var box in client.LookForBox(dev.DevType, dev.DevID))
                    {
                        if (box.boxType == CailEnum.BoxType.unknow)
                            continue;

                        var boxNode = AddXWJBoxIDNode(zwjNode, box);
                        for (int chlIndex = 0; chlIndex < box.LogicChannelNum; chlIndex++)
                        {
                            var caliChl = client.GetCailChannel(box, chlIndex);
                            AddXWJChlNode(boxNode, caliChl);
                            // Expand is called inside the channel loop, so a box with no channels
                            // is not expanded here.
                            boxNode.Expand();
                        }
                        if (box.boxType == CailEnum.BoxType.NewToolIT6802)
                        {
                            boxNode.Checked = true;
                            #region Write Time online
                            long total = ConvertDateTimeToUTC(DateTime.Now);
                            string mStr = total.ToString();
                            LogNC.LogHit(String.Format("工装{0}上线时间:{1}", box.xwjID, mStr));
                            WriteIni_AssetCode("ToolConnTime", mStr);
                            #endregion
                        }
                    }
                    zwjNode.Checked = true;
                    zwjNode.Expand();
                }
                _tvBox.Update();
            }
            /// <summary>
            /// Removes the first top-level DevNode whose device has the same DevID; top-level nodes
            /// of other types are skipped. The break stops after that first match, so at most one
            /// node is removed per call.
            /// </summary>
            public void RemoveZWJDeviceNode(Device dev)
            {
                TreeNodeCollection nodes = this._tvBox.Nodes;
                foreach (TreeNode item in nodes)
                {
                    var d1 = item as DevNode;
                    if (d1 != null)
                    {
                        if (d1.dev.DevID == dev.DevID)
                        {
                            nodes.Remove(item);
                            break;
                        }
                    }
                }
                _tvBox.Update();
            }
            /// <summary>
            /// Returns the first top-level node whose Text equals the Multimeter resource string
            /// plus " IP", or null. Because the match is on display text, it only finds a node
            /// whose Text was set to exactly that string.
            /// </summary>
            private TreeNode FindMultiMeterNode()
            {
                TreeNode mNode = null;
                var mNodeList = this._tvBox.Nodes;
                string name = Common.Resource.Resource.Multimeter + " IP";

                foreach (TreeNode treeNode in mNodeList)
                {
                    if (treeNode.Text == name)
                    {
                        mNode = treeNode;
                        return mNode;
                    }
                }
                return mNode;
            }
            /// <summary>
            /// Appends one checked ConMultIPNode per IP in listOKMultIP without clearing existing
            /// children; SearchMultiMeter empties a reused group first. Each IP logs its connection
            /// time and writes it under MutiConnTime.
            /// </summary>
            public void UpdateMultiMeterNode(TreeNode mNode)
            {
                foreach (var ip in _configCali.listOKMultIP)
                {
                    var ConnMultIpNode = new ConMultIPNode(ip);
                    ConnMultIpNode.Text = ConnMultIpNode.ToString();
                    mNode.Nodes.Add(ConnMultIpNode);
                    ConnMultIpNode.Checked = true;
                    long total = ConvertDateTimeToUTC(DateTime.Now);
                    string mStr = total.ToString();
                    LogNC.LogHit(String.Format("万用表{0}上线时间:{1}", ip, mStr));
                    WriteIni_AssetCode("MutiConnTime", mStr);
                }
            }
            //更新万用表界面和数据
            public void SearchMultiMeter()
            {
                // Refreshes only the multimeters. It re-pings the configured IPs, then, through
                // ControlInvoke, either creates the group node or empties and refills the existing
                // one. Finally it repeats the serial-thread and asset-thread logic of
                // OnFirstTimeSearchDev without touching the upload threads or devices.
                LogNC.LogHit(Common.Resource.Resource.PingMultimeterIP);
                _configCali.listOKMultIP.Clear();
                foreach (string multIP in _configCali.listMultIP)
                {
                    _caliOnline.IsPingIpOK(multIP, DorveMex.BLL.CaliOnline.ExternalInstrumentType.multimeter);
                }
                Thread.Sleep(100);
                _tvBox.ControlInvoke(() =>
                {
                    TreeNode mNode = FindMultiMeterNode();
                    if (mNode == null)
                    {
                        mNode = new DirectlyConnectMultNode();
                        mNode.Text = mNode.ToString();
                        _tvBox.Nodes.Add(mNode);
                        UpdateMultiMeterNode(mNode);
                        mNode.Checked = true;
                        mNode.Expand();
                    }
                    else
                    {
                        mNode.Nodes.Clear();
                        UpdateMultiMeterNode(mNode);
                        mNode.Checked = true;
                        mNode.Expand();
                    }
                    _tvBox.Update();
                });

                #region 获取万用表序列号信息
                string multSerialNum = string.Empty;
                foreach (string multIP in _configCali.listOKMultIP)
                {
                    if (_dicMeterSerialNumber.Keys.Contains(multIP))
                    {
                        multSerialNum = _dicMeterSerialNumber[multIP];
                        break;
                    }
                }
                if (!string.IsNullOrWhiteSpace(multSerialNum))
                {
                    _isMultSerialNum = true;
                    if (_threadGetMultSerial != null)
                    {
                        if (_threadGetMultSerial.IsAlive)
                        {
                            _threadGetMultSerial.Abort();
                        }
                    }
                }
                else
                {
                    if (_threadGetMultSerial == null)
                    {
                        _threadGetMultSerial = new Thread(GetMultSerialNum);
                        _threadGetMultSerial.IsBackground = true;
                        _threadGetMultSerial.Start();
                    }
                    else if (!_threadGetMultSerial.IsAlive)
                    {
                        _threadGetMultSerial = new Thread(GetMultSerialNum);
                        _threadGetMultSerial.IsBackground = true;
                        _threadGetMultSerial.Start();
                    }
                }
                if (_threadGetMutiAssetByMes == null)
                {
                    _threadGetMutiAssetByMes = new Thread(GetMutiAssetByMes);
                    _threadGetMutiAssetByMes.IsBackground = true;
                    _threadGetMutiAssetByMes.Start();
                }
                else if (!_threadGetMutiAssetByMes.IsAlive)
                {
                    _threadGetMutiAssetByMes = new Thread(GetMutiAssetByMes);
                    _threadGetMutiAssetByMes.IsBackground = true;
                    _threadGetMutiAssetByMes.Start();
                }
                #endregion
            }

            /// <summary>
            /// Thread body. Every second it asks each OK multimeter for its serial, using
            /// GetSerialNumberFromNet for the 34410A model and GetSerialNumberFromNet2 otherwise,
            /// and stores each non-empty result under its IP. After any pass that ends with the
            /// flag set, whether by this loop or by a search method, the thread aborts itself. The
            /// abort is swallowed; any other exception is logged and ends the loop.
            /// </summary>
            public void GetMultSerialNum()
            {
                try
                {
                    BTS.RefreshLanguage(_configCali.Language, null, true);
                    while (true)
                    {
                        if (_configCali.Multimetertype == MultimeterDefine.Multimetertype.Multimeter34410A)
                        {
                            foreach (string multIP in _configCali.listOKMultIP)
                            {
                                string mString = GetSerialNumberFromNet(multIP);
                                if (!string.IsNullOrWhiteSpace(mString))
                                {
                                    _isMultSerialNum = true;
                                    if (!_dicMeterSerialNumber.Keys.Contains(multIP))
                                    {
                                        _dicMeterSerialNumber.Add(multIP, mString);
                                    }
                                    else
                                    {
                                        _dicMeterSerialNumber[multIP] = mString;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (string multIP in _configCali.listOKMultIP)
                            {
                                string mString = GetSerialNumberFromNet2(multIP);
                                if (!string.IsNullOrWhiteSpace(mString))
                                {
                                    _isMultSerialNum = true;
                                    if (!_dicMeterSerialNumber.Keys.Contains(multIP))
                                    {
                                        _dicMeterSerialNumber.Add(multIP, mString);
                                    }
                                    else
                                    {
                                        _dicMeterSerialNumber[multIP] = mString;
                                    }
                                }
                            }
                        }
                        if (_isMultSerialNum == true)
                        {
                            _threadGetMultSerial.Abort();
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    LogNC.LogErr($"GetMultSerialNum_thread: {e.ToString()}");
                }
            }
            /// <summary>
            /// 返回万用表设备序列号
            /// </summary>
            /// <param name="strMultIP"></param>
            /// <returns></returns>
            public string GetSerialNumberFromNet(string strMultIP)
            {
                // Reads the serial over plain HTTP. It fetches the root page and takes the 10
                // characters starting at the first "MY"; if the root page has none, it tries
                // /home.asp the same way. Any failure, including a page whose "MY" sits fewer than
                // 10 characters from the end, is logged and returns an empty string, which the
                // serial thread treats as not found and retries a second later.
                try
                {
                    string strHttpRequest = $"http://{strMultIP}";
                    string responseText = "";
                    WebRequest myWebRequest = WebRequest.Create(strHttpRequest);
                    WebResponse myWebResponse = myWebRequest.GetResponse();
                    Stream receiveStream = myWebResponse.GetResponseStream();
                    StreamReader readStream = new StreamReader(receiveStream, System.Text.Encoding.UTF8);

                    string htmlStr = readStream.ReadToEnd();
                    if (htmlStr.IndexOf("MY") != -1)
                    {
                        // If "MY" first occurs at index 40, characters 40 through 49 are returned.
                        responseText = htmlStr.Substring(htmlStr.IndexOf("MY"), 10);
                    }
                    if (String.IsNullOrWhiteSpace(responseText))
                    {
                        var myWebRequest2 = WebRequest.Create($"http://{strMultIP}/home.asp");
                        var myWebResponse2 = myWebRequest2.GetResponse();
                        var receiveStream2 = myWebResponse2.GetResponseStream();
                        var readStream2 = new StreamReader(receiveStream2, System.Text.Encoding.UTF8);
                        string htmlStr2 = readStream2.ReadToEnd();
                        if (htmlStr2.IndexOf("MY") != -1)
                        {
                            responseText = htmlStr2.Substring(htmlStr2.IndexOf("MY"), 10);
                        }
                    }
                    readStream.Close();
                    receiveStream.Close();
                    myWebResponse.Close();
                    LogNC.LogHit($"万用表IP:{strMultIP} 获取到的万用表序列号为:{responseText}");
                    return responseText;
                }
                catch (Exception e)
                {
                    LogNC.LogErr(e.ToString());
                    return "";
                }
            }
            /// <summary>
            /// 针对万用表模式8842,读取万用表设备序列号
            /// </summary>
            /// <param name="strMultIP"></param>
            /// <returns></returns>
            public string GetSerialNumberFromNet2(string strMultIP)
            {
                // Same parsing as GetSerialNumberFromNet; only the fallback page differs,
                // /dynamicWebFile/home.php, and it is used for multimeter models other than the
                // 34410A.
                try
                {
                    string strHttpRequest = $"http://{strMultIP}";
                    string responseText = "";
                    WebRequest myWebRequest = WebRequest.Create(strHttpRequest);
                    WebResponse myWebResponse = myWebRequest.GetResponse();
                    Stream receiveStream = myWebResponse.GetResponseStream();
                    StreamReader readStream = new StreamReader(receiveStream, System.Text.Encoding.UTF8);

                    string htmlStr = readStream.ReadToEnd();
                    if (htmlStr.IndexOf("MY") != -1)
                    {
                        responseText = htmlStr.Substring(htmlStr.IndexOf("MY"), 10);
                    }
                    if (String.IsNullOrWhiteSpace(responseText))
                    {
                        var myWebRequest2 = WebRequest.Create($"http://{strMultIP}/dynamicWebFile/home.php");
                        var myWebResponse2 = myWebRequest2.GetResponse();
                        var receiveStream2 = myWebResponse2.GetResponseStream();
                        var readStream2 = new StreamReader(receiveStream2, System.Text.Encoding.UTF8);
                        string htmlStr2 = readStream2.ReadToEnd();
                        if (htmlStr2.IndexOf("MY") != -1)
                        {
                            responseText = htmlStr2.Substring(htmlStr2.IndexOf("MY"), 10);
                        }
                    }
                    readStream.Close();
                    receiveStream.Close();
                    myWebResponse.Close();
                    LogNC.LogHit($"万用表IP:{strMultIP} 获取到的万用表序列号为:{responseText}");
                    return responseText;
                }
                catch (Exception e)
                {
                    LogNC.LogErr(e.ToString());
                    return "";
                }
            }

            /// <summary>
            /// 通过序列号从资产系统获取万用表资产编号
            /// </summary>
            private void GetMutiAssetByMes()
            {
                // Thread body. It polls once a second until the serial flag is set, then queries
                // the asset service; on the first success it hands the result to CaliOnline's
                // callback and aborts itself. A false result keeps it polling, so a service error
                // is retried every second for as long as the thread lives.
                try
                {
                    BTS.RefreshLanguage(_configCali.Language, null, true);
                    while (true)
                    {
                        if (_isMultSerialNum == true)
                        {
                            Dictionary<string, Common.Cail.AssetsDetailModel> dicMutiMeterAssetInfo = new Dictionary<string, AssetsDetailModel>();
                            // A fresh dictionary is created for each attempt, so the callback
                            // receives only the single entry written by the successful call.
                            if (GetMutiMeterAssetByMes_Upload(ref dicMutiMeterAssetInfo) == true)
                            {
                                GetMutiMeterAssetInfo(dicMutiMeterAssetInfo);
                                _threadGetMutiAssetByMes.Abort();
                                break;
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    LogNC.LogErr(e.ToString());
                }
            }

            private void GetMutiMeterAssetInfo(Dictionary<string, AssetsDetailModel> dicMutiMeterAssetInfo)
            {
                // Forwards to the callback on CaliOnline; with no subscriber the ?. makes this a
                // no-op.
                _caliOnline.actdicMutiMeterAssetInfo?.Invoke(dicMutiMeterAssetInfo);
            }
            /// <summary>
            /// 从BI系统得到万用表信息
            /// </summary>
            /// <param name="dicMutiMeterAssetInfo"></param>
            /// <returns></returns>
            private bool GetMutiMeterAssetByMes_Upload(ref Dictionary<string, AssetsDetailModel> dicMutiMeterAssetInfo)
            {
                // Sends one GET with query type=2&value=<serial> and an EncryToken header from
                // GenerateToken, then parses the JSON into GetAssetsByMesReq. On Success it stores
                // Data under the serial and returns true. A null parse result or Success false is
                // logged and returns false. Any exception, such as a network error or the
                // WebException GetResponse throws for an error status, is logged and also returns
                // false.
                try
                {
                    string apiUrl = BLL.WebRoot.Url("https://api.assets.example/v3.49.1/AssetsErp/GetAssetsDetail");
                    string strEncry = Common.Cali.Encryption.GenerateToken();
                    string strMutiSerialNum = string.Empty;
                    // The loop leaves the serial of the last IP in listOKMultIP. An IP with no
                    // stored serial makes the indexer throw, which the catch turns into false;
                    // with an empty list the value stays empty and is still sent.
                    foreach (string multIP in _configCali.listOKMultIP)
                    {
                        strMutiSerialNum = _dicMeterSerialNumber[multIP];
                    }
                    uint intType = 2;
                    LogNC.LogHit(string.Format("从BI系统获取万用表资产信息接口:{0}上传参数:type:{1},value:{2}", apiUrl, intType, strMutiSerialNum));
                    string postContent = string.Format("type={0}&value={1}", intType, strMutiSerialNum);
                    // 使用System.Net.HttpWebRequest类
                    HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(apiUrl + "?" + postContent);
                    httpRequest.Method = "GET";
                    httpRequest.Headers["EncryToken"] = strEncry;
                    HttpWebResponse webResponse = (HttpWebResponse)httpRequest.GetResponse();
                    string results = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                    GetAssetsByMesReq res = Newtonsoft.Json.JsonConvert.DeserializeObject<GetAssetsByMesReq>(results);
                    if (res != null)
                    {
                        if (res.Success)
                        {
                            var Obj = res.Data;
                            dicMutiMeterAssetInfo[strMutiSerialNum] = Obj;
                            LogNC.LogHit($"万用表资产信息:{results}");
                            if (!string.IsNullOrWhiteSpace(Obj.AssetsNo))
                            {
                                LogNC.LogHit($"万用表资产编号为:{Obj.AssetsNo}");
                            }
                            else
                            {
                                LogNC.LogHit($"万用表资产编号为:null");
                            }
                            return true;
                        }
                        else
                        {
                            LogNC.LogErr($"从BI系统获取万用表资产信息失败,返回码:{res.ErrorCode},返回信息:{res.ErrorMessage}\n接口地址:{apiUrl}");
                            return false;
                        }
                    }
                    else
                    {
                        LogNC.LogErr($"从BI系统获取万用表资产编号失败,返回码:{webResponse.StatusCode},BI系统网络错误\n接口地址:{apiUrl}");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    LogNC.LogErr(e.ToString());
                    return false;
                }
            }
        }
        /// <summary>
        /// Static lookup helper over a list of clients.
        /// </summary>
        public class ClientSelect
        {
            /// <summary>
            /// Returns the first client, in listClient order, whose SvrIP equals strSvrIP exactly.
            /// When none matches it throws a plain Exception naming the server IP instead of
            /// returning null, so callers must handle the throw. The filter is enumerated twice,
            /// once by Count and once by ToList.
            /// </summary>
            public static Client GetClient(
                List<Client> listClient, string strSvrIP)
            {
                var xx = listClient.Where(f => f.SvrIP == strSvrIP);
                if (xx.Count() > 0)
                {
                    return xx.ToList()[0];
                }
                else
                {
                    throw new Exception(string.Format("没有找到服务器:{0}", strSvrIP));
                }
            }
        }
    }
}
