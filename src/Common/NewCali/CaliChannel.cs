/*
 * Pairs a box with a channel number counted from 1 and tracks flags for occupancy and for
 * calibration start. ToString lists the KB coefficients the box stores for that channel.
 */
namespace Common.NewCali
{
    /// <summary>
    /// 下位机的一个校准通道（新接口）
    /// </summary>
    public class CaliChannel
    {
        public CaliChannel(CaliXwjBox xwj, int chlID)
        {
            Xwj = xwj;
            ChlID = chlID;
        }

        public CaliXwjBox Xwj { get; private set; }
        /// <summary>通道号，从1开始</summary>
        public int ChlID { get; private set; }
        public bool IsOccupy { get; set; }
        public bool IsStartCali { get; set; }

        public override string ToString()
        {
            string str = (Xwj == null ? string.Empty : Xwj.ToString()) + "-" + ChlID;
            // DicChlKB is keyed from 0, so channel 1 reads key 0; each KB goes on its own indented
            // line.
            if (Xwj != null && Xwj.DicChlKB.TryGetValue(ChlID - 1, out var listKB))
            {
                foreach (CaliXwjKB kb in listKB)
                {
                    str += "\r\n  " + kb.ToString();
                }
            }
            return str;
        }
    }
}
