/*
 * Defines device-tree node types that each carry one object (a device, a box, a calibration
 * channel or an instrument IP) and override ToString to build the node label from it. These
 * constructors leave TreeNode.Text unset, so the label comes only from ToString, which builds it
 * from the carried object and resource strings each time it is called.
 */
using System.Windows.Forms;
using Common.Cail;

namespace Common
{
    /// <summary>
    /// 设备树节点：中位机
    /// </summary>
    public class DevNode : TreeNode
    {
        public Device dev;

        public DevNode(Device dev)
        {
            this.dev = dev;
        }

        public override string ToString()
        {
            return dev.IP;
        }
    }

    /// <summary>
    /// 设备树节点：下位机/工装
    /// </summary>
    public class BoxNode : TreeNode
    {
        public CailBox box;

        public BoxNode(CailBox box)
        {
            this.box = box;
        }

        public override string ToString()
        {
            // The label is the localised box prefix followed by xwjID.
            return Resource.Resource.xwj + box.xwjID;
        }
    }

    /// <summary>
    /// 设备树节点：校准通道
    /// </summary>
    public class CaliChlNode : TreeNode
    {
        public CaliChannel caliChl;

        public CaliChlNode(CaliChannel caliChl)
        {
            this.caliChl = caliChl;
        }

        public override string ToString()
        {
            return Resource.Resource.chl + caliChl.ChlID;
        }
    }

    /// <summary>
    /// 设备树节点：直连万用表（按文字查找，须为 "万用表 IP"）
    /// </summary>
    public class DirectlyConnectMultNode : TreeNode
    {
        public override string ToString()
        {
            return Resource.Resource.Multimeter + " IP";
        }
    }

    /// <summary>
    /// 设备树节点：一台直连万用表
    /// </summary>
    public class ConMultIPNode : TreeNode
    {
        /// <summary>
        /// Public field that ToString returns directly, so changing it changes the label.
        /// </summary>
        public string IP;

        public ConMultIPNode(string ip)
        {
            IP = ip;
        }

        public override string ToString()
        {
            return IP;
        }
    }

    /// <summary>
    /// 设备树节点：温度仪
    /// </summary>
    public class TemperatureInstrumentNode : TreeNode
    {
        /// <summary>
        /// Like the multimeter header node, this node carries no data and only supplies a label: a
        /// resource string followed by " IP".
        /// </summary>
        public override string ToString()
        {
            return Resource.Resource.temp + " IP";
        }
    }

    /// <summary>
    /// 设备树节点：一台温度仪
    /// </summary>
    public class ConTempIPNode : TreeNode
    {
        public string IP;

        public ConTempIPNode(string ip)
        {
            IP = ip;
        }

        public override string ToString()
        {
            return IP;
        }
    }
}
