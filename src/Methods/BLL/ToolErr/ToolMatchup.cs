/*
 * Maps a channel to its own tool channel ID, or to the partner ID on a multi-board tool.
 */
using Common;
using Common.Cail;
using static DorveMex.Methods.CaliMethodsEx;
using Network;
using Common.Log;

namespace DorveMex.BLL
{
    public class ToolMatchup
    {

        /// <summary>
        /// 获取本身工装通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <returns></returns>
        public int GetToolChlID(CaliChannel caliChl)
        {
            return caliChl.ChlID;
        }
        /// <summary>
        /// 获取多盘工装通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <returns></returns>
        public int GetMultiToolChlID(CaliChannel caliChl)
        {
            // Channels above 4 map down by 4 and the rest map up by 4; for example, 6 maps to 2
            // and 3 maps to 7.
            if (caliChl.ChlID > 4)
            {
                return caliChl.ChlID - 4;
            }
            else
            {
                return caliChl.ChlID + 4;
            }
        }
    }
}
