/*
 * Wraps CaliFunction's occupy, release and shut commands for calibration channels. When
 * AuxEquipAdjustMode is NOUSE_MAIN_TOOL_CALI and the channel's box is a TOOL_ERR_BOX, Qccupy and
 * Release first act on the mapped main channel from Oter.GetMainChl and then on the channel
 * itself. In the same case ChlShut acts on the main channel only. The private helpers treat a
 * failed command as success if a device occupancy query succeeds and the channel's IsOccupy flag
 * already shows the wanted state. The mutual-channel methods apply the same pattern to another
 * channel ID on the same box.
 */
using Common;
using Common.Cail.Calculate;
using Common.Cail;
using static Common.Cail.CailEnum;
using System.Collections.Generic;
using static DorveMex.Methods.CaliMethodsEx;
using Network;
using Common.Log;

namespace DorveMex.BLL
{
    public class ChlOperation
    {
        private CaliFunction _caliFunction;
        private List<Client> _listClient;

        private CaliSystemConfig _configCali;

        private ITipLog _logInfo;

        public ChlOperation(CaliSystemConfig configCali,List<Client> listClient, CaliFunction caliFunction, ITipLog logInfo)
        {
            _listClient = listClient;
            _caliFunction = caliFunction;
            _configCali = configCali;

            _logInfo = logInfo;
        }

        /// <summary>
        /// 带主机判断只能操作主机类型工装通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <returns></returns>
        public bool Qccupy(CaliChannel caliChl)
        {
            // The main-channel step applies only when both conditions hold; every other case goes
            // straight to the channel itself.
            if (_configCali.AuxEquipAdjustMode == AuxAutoCali.NOUSE_MAIN_TOOL_CALI)
            {
                if (caliChl.Box.boxType == BoxType.TOOL_ERR_BOX)
                {
                    // If no mapping is found, Oter logs it and returns null, and only the tool
                    // channel is occupied.
                    CaliChannel MainTool = Oter.GetMainChl(ClientSelect.GetClient(_listClient,caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                    if (MainTool != null)
                    {
                        if (!Qccupy_caliChl(MainTool))
                        {
                            // If the main channel cannot be occupied, the tool channel is not
                            // attempted.
                            return false;
                        }
                    }

                    return Qccupy_caliChl(caliChl);
                }
            }

            return Qccupy_caliChl(caliChl);
        }

        public bool Release(CaliChannel caliChl)
        {
            if (_configCali.AuxEquipAdjustMode == AuxAutoCali.NOUSE_MAIN_TOOL_CALI)
            {
                if (caliChl.Box.boxType == BoxType.TOOL_ERR_BOX)
                {
                    CaliChannel MainTool = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl,_logInfo);
                    if (MainTool != null)
                    {
                        // If the main release fails, the tool channel stays occupied.
                        if (!Release_caliChl(MainTool))
                        {
                            return false;
                        }
                    }

                    return Release_caliChl(caliChl);
                }
            }

            return Release_caliChl(caliChl);
        }

        public bool ChlShut(CaliChannel caliChl)
        {
            if (_configCali.AuxEquipAdjustMode == AuxAutoCali.NOUSE_MAIN_TOOL_CALI)
            {
                if (caliChl.Box.boxType == BoxType.TOOL_ERR_BOX)
                {
                    CaliChannel MainTool = Oter.GetMainChl(ClientSelect.GetClient(_listClient, caliChl.Box.dev.SvrIP), caliChl, _logInfo);
                    if (MainTool != null)
                    {
                        // In this mode only the main channel is shut. When no main channel is
                        // mapped, nothing is shut and the method returns false.
                        return _caliFunction.ChlShut(MainTool.Box, MainTool.ChlID);
                    }
                    return false;
                }
            }

            return _caliFunction.ChlShut(caliChl.Box, caliChl.ChlID);
        }

        private bool Qccupy_caliChl(CaliChannel caliChl)
        {
            // A failed occupy command can still succeed if the device query works and IsOccupy
            // reads true after it.
            if (!_caliFunction.QccupyXwjChl(caliChl.Box, caliChl.ChlID, true))
            {
                if (!_caliFunction.QueryDevOccupied(caliChl.Box.dev))
                {
                    return false;
                }
                if (!caliChl.IsOccupy)
                {
                    return false;
                }
            }
            return true;
        }

        private bool Release_caliChl(CaliChannel caliChl)
        {
            //解占用工装时，即使解占用失败，还是要获取一次通道占用情况，因为可能出现解占后设置了校准数据，但导致下位机莫名设置失败的情况
            if (!_caliFunction.QccupyXwjChl(caliChl.Box, caliChl.ChlID, false))
            {
                if (!_caliFunction.QueryDevOccupied(caliChl.Box.dev))
                {
                    return false;
                }
                // After a failed release, the method succeeds only if IsOccupy reads false after
                // the query.
                if (caliChl.IsOccupy)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 关断双盘中通过程控的另一个通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="ChlID">：通道ID,Common.CCCVChannelNo</param>
        /// <returns></returns>
        public bool MutualChlShut(CaliChannel caliChl, int ChlID)
        {
            // Only a CCCV_BOX has the second channel; any other box returns false without sending
            // a command.
            if (caliChl.Box.boxType == BoxType.CCCV_BOX)
            {
                return _caliFunction.ChlShut(caliChl.Box, ChlID);
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 占用双盘中通过程控的另一个通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="ChlID">：通道ID,Common.CCCVChannelNo</param>
        /// <returns></returns>
        public bool Qccupy_caliMutualChl(CaliChannel caliChl, int ChlID)
        {
            // Same fallback as Qccupy_caliChl, but the command targets ChlID instead of the
            // channel's own ID.
            if (!_caliFunction.QccupyXwjChl(caliChl.Box, ChlID, true))
            {
                if (!_caliFunction.QueryDevOccupied(caliChl.Box.dev))
                {
                    return false;
                }
                if (!caliChl.IsOccupy)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 解占用双盘中通过程控的另一个通道
        /// </summary>
        /// <param name="caliChl"></param>
        /// <param name="ChlID">：通道ID,Common.CCCVChannelNo</param>
        /// <returns></returns>
        public bool Release_caliMutualChl(CaliChannel caliChl, int ChlID)
        {
            //解占用工装时，即使解占用失败，还是要获取一次通道占用情况，因为可能出现解占后设置了校准数据，但导致下位机莫名设置失败的情况
            if (!_caliFunction.QccupyXwjChl(caliChl.Box, ChlID, false))
            {
                // Same fallback as Release_caliChl, with the command targeting ChlID.
                if (!_caliFunction.QueryDevOccupied(caliChl.Box.dev))
                {
                    return false;
                }
                if (caliChl.IsOccupy)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
