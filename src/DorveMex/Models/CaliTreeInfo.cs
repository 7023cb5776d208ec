/*
 * Models the device tree filled by an online search: devices with their boxes and channels under
 * ListDev, plus three fixed group nodes for multimeters, temperature calibrators and IGBT tools.
 * Each node subclass wraps one hardware object and builds its display text from that object at
 * construction. CaliTreeInfo can empty one branch or all of them with ClearNode. It also checks
 * whether any IP address appears more than once across the devices and all three instrument
 * groups.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.NewCali;
using static Common.NewCali.CaliEnum;

namespace DorveMex.Models
{
    /// <summary>
    /// 设备树节点
    /// </summary>
    public class CaliNodeInfo
    {
        public CaliNodeInfo(CaliNodeTypes t, string text)
        {
            NodeType = t;
            Text = text;
        }

        public CaliNodeTypes NodeType { get; private set; }
        /// <summary>
        /// Each subclass sets Text once from the wrapped object; later changes to that object do
        /// not update it.
        /// </summary>
        public string Text { get; set; }
        public List<CaliNodeInfo> ListChild { get; } = new List<CaliNodeInfo>();

        public void AddChildNode(CaliNodeInfo node)
        {
            // Adds take a lock on the list object itself, so concurrent adders to the same node
            // are serialized.
            lock (ListChild)
            {
                ListChild.Add(node);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// 设备树：设备-下位机-通道，万用表、温度仪、IGBT工装
    /// </summary>
    public class CaliTreeInfo
    {
        public List<CaliDevNodeInfo> ListDev { get; } = new List<CaliDevNodeInfo>();
        public CaliNodeInfo MultimeterManage { get; } = new CaliNodeInfo(CaliNodeTypes.MultimeterManage, "Multimeter");
        public CaliNodeInfo TempInstrumentManage { get; } = new CaliNodeInfo(CaliNodeTypes.TempInstrumentManage, "Temperature calibrator");
        public CaliNodeInfo IGBT_Tools { get; } = new CaliNodeInfo(CaliNodeTypes.IGBT_Tool, "IGBT tool");

        public void ClearNode(CaliNodeTypes t)
        {
            // CaliInfo means clear everything: it empties the device list and all three instrument
            // groups. Each other type clears only its own branch, and any remaining type value
            // clears nothing.
            if (t == CaliNodeTypes.CaliInfo || t == CaliNodeTypes.DevInfo)
                ListDev.Clear();
            if (t == CaliNodeTypes.CaliInfo || t == CaliNodeTypes.MultimeterManage)
                MultimeterManage.ListChild.Clear();
            if (t == CaliNodeTypes.CaliInfo || t == CaliNodeTypes.TempInstrumentManage)
                TempInstrumentManage.ListChild.Clear();
            if (t == CaliNodeTypes.CaliInfo || t == CaliNodeTypes.IGBT_Tool)
                IGBT_Tools.ListChild.Clear();
        }

        /// <summary>
        /// 设备与仪器IP是否重复
        /// </summary>
        public bool HasRepeatIP(out List<string> listRepeatIP)
        {
            // Collects IPs from devices, multimeters, temperature calibrators and IGBT tools into
            // one list; group children of other node classes are skipped by OfType. Grouping by
            // exact string then reports each duplicated IP once, so two devices at the same IP
            // give a one-entry list and true.
            var listIP = ListDev.Select(f => f.Dev.IP).ToList();
            listIP.AddRange(MultimeterManage.ListChild.OfType<MultimeterNodeInfo>().Select(f => f.Ip));
            listIP.AddRange(TempInstrumentManage.ListChild.OfType<TempInstrumentNodeInfo>().Select(f => f.TempInstrument.Ip));
            listIP.AddRange(IGBT_Tools.ListChild.OfType<IGBT_ToolNodeInfo>().Select(f => f.Tool.IP));
            listRepeatIP = listIP.GroupBy(f => f).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            return listRepeatIP.Count > 0;
        }
    }

    public class CaliDevNodeInfo : CaliNodeInfo
    {
        public CaliDevNodeInfo(Device dev) : base(CaliNodeTypes.DevInfo, dev.IP + " (" + dev.DevUid + ")")
        {
            Dev = dev;
        }

        public Device Dev { get; private set; }
        /// <summary>
        /// Yields only children of class CaliXwjNodeInfo, and the filter runs again on every
        /// enumeration.
        /// </summary>
        public IEnumerable<CaliXwjNodeInfo> ListNode { get { return ListChild.OfType<CaliXwjNodeInfo>(); } }

        public void AddChildNode(CaliXwjNodeInfo node)
        {
            base.AddChildNode(node);
        }
    }

    public class CaliXwjNodeInfo : CaliNodeInfo
    {
        /// <summary>
        /// Box and channel nodes both carry NodeType CaliInfo, so NodeType alone cannot tell them
        /// apart; only their class does.
        /// </summary>
        public CaliXwjNodeInfo(CaliXwjBox xwj) : base(CaliNodeTypes.CaliInfo, xwj.ToString() + " " + xwj.XwjType)
        {
            Xwj = xwj;
        }

        public CaliXwjBox Xwj { get; private set; }

        public void AddChildNode(CaliChannelNodeInfo node)
        {
            base.AddChildNode(node);
        }
    }

    public class CaliChannelNodeInfo : CaliNodeInfo
    {
        public CaliChannelNodeInfo(CaliChannel chl) : base(CaliNodeTypes.CaliInfo, "CH" + chl.ChlID)
        {
            Chl = chl;
        }

        public CaliChannel Chl { get; private set; }
    }

    public class MultimeterNodeInfo : CaliNodeInfo
    {
        public MultimeterNodeInfo(KeySight_34461A meter) : base(CaliNodeTypes.MultimeterInfo, "34461A " + meter.Ip)
        {
            Multimeter = meter;
        }

        public KeySight_34461A Multimeter { get; private set; }
        public string Ip { get { return Multimeter.Ip; } }
    }

    public class TempInstrumentNodeInfo : CaliNodeInfo
    {
        /// <summary>
        /// Carries NodeType TempInstrumentManage, the same as its group node; HasRepeatIP finds
        /// these children by class, not by NodeType.
        /// </summary>
        public TempInstrumentNodeInfo(TempCalibratorJY_951 temp) : base(CaliNodeTypes.TempInstrumentManage, "JY-951 " + temp.Ip)
        {
            TempInstrument = temp;
        }

        public TempCalibratorJY_951 TempInstrument { get; private set; }
    }

    public class IGBT_ToolNodeInfo : CaliNodeInfo
    {
        public IGBT_ToolNodeInfo(IGBT_Tool tool) : base(CaliNodeTypes.IGBT_Tool, tool.ToString())
        {
            Tool = tool;
        }

        public IGBT_Tool Tool { get; private set; }
    }
}
