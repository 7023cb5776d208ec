/*
 * One channel identified by device type, device id and real channel id. ListAuxChl starts empty
 * and holds aux channels as Channel objects.
 */
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// 服务器上的一个通道（主通道带其映射的辅助通道）
    /// </summary>
    public class Channel
    {
        public DevType.type DevType { get; set; }
        public ushort DevID { get; set; }
        public int RealChlID { get; set; }
        public List<Channel> ListAuxChl { get; set; } = new List<Channel>();
    }
}
