/*
 * Identifies one channel on a box. Device ID, xwjID and device type are read through Box and fall
 * back to 0 or unknow when there is no box. ToString gives "box-channel", which the grid row keys
 * and log text use.
 */
namespace Common.Cail
{
    /// <summary>
    /// 下位机的一个校准通道
    /// </summary>
    public class CaliChannel
    {
        public CaliChannel() { }

        public CaliChannel(CailBox box, int chlID)
        {
            Box = box;
            ChlID = chlID;
        }

        public CailBox Box { get; set; }
        /// <summary>通道号，从1开始</summary>
        public int ChlID { get; set; }
        public ushort DevID { get { return Box == null ? (ushort)0 : Box.DevID; } }
        public int xwjID { get { return Box == null ? 0 : Box.xwjID; } }
        public DevType.type DevType { get { return Box == null ? Common.DevType.type.unknow : Box.DevType; } }
        /// <summary>通道在中位机上的实际序号</summary>
        public int RealChlIndex { get; set; }
        public bool IsOccupy { get; set; }
        public bool IsStartCali { get; set; }

        public override string ToString()
        {
            // With no box the text starts with "-", for example "-3".
            return (Box == null ? string.Empty : Box.ToString()) + "-" + ChlID;
        }
    }
}
