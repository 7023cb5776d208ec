/*
 * Describes a device reachable through a server: its IP, the owning server IP, online state, type,
 * id and version data. Strings start empty rather than null. DevType.type numbers the known device
 * kinds, with IGBT_TOOL at 24 rather than following on after 3.
 */
namespace Common
{
    /// <summary>
    /// 服务器上的一台设备（中位机等）
    /// </summary>
    public class Device
    {
        public Device() { }

        public string IP { get; set; } = string.Empty;
        /// <summary>所属BTS服务器IP</summary>
        public string SvrIP { get; set; } = string.Empty;
        public bool IsOnline { get; set; }
        public DevType.type DevType { get; set; } = Common.DevType.type.unknow;
        public ushort DevID { get; set; }
        public string DevUid { get; set; } = string.Empty;
        public string ZwjVer { get; set; } = string.Empty;
        public string ZwjGuid { get; set; } = string.Empty;

        public override string ToString()
        {
            // The text form is the IP alone, so string concatenation or formatting of a Device
            // shows only its IP.
            return IP;
        }
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public class DevType
    {
        public enum type
        {
            unknow = 0,
            ZWJ = 1,
            BRAMEDOR_CDC = 2,
            CT4000 = 3,
            /// <summary>网络工装(IGBT)</summary>
            IGBT_TOOL = 24,
        }
    }
}
