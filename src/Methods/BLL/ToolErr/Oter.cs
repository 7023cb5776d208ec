/*
 * Provides static helpers for tool-error handling. GetMainChl finds the main channel whose aux
 * list contains a given aux channel; it returns null and logs when no mapping exists. GetNoCaliDC
 * and GetNoCaliDV decide whether DC or DV is copied from CC or CV. A tool box flag that is set
 * wins, and otherwise the config value is used.
 */
using Common;
using Common.Cail;
using System;
using System.Collections.Generic;
using System.Linq;
using static DorveMex.Methods.CaliMethodsEx;
using Network;
using Common.Log;

namespace DorveMex.BLL
{
    public static class Oter
    {
        /// <summary>
        /// 配置类型为：无通道映射时，
        /// 当占用该工装时界面上的程控设备必须进行占用，且设置了程控设备后，判断后续占用情况由程控设备进行判断。
        /// </summary>
        /// <param name="auxChl"></param>
        /// <returns></returns>
        public static CaliChannel GetMainChl(Client client, CaliChannel auxChl, ITipLog logInfo)
        {
            // The candidates are all channels on the client with the aux channel's device type and
            // device ID.
            List<Common.Channel> listMainChl = client.LookForChls(auxChl.DevType, auxChl.DevID);
            bool bfind = false;
            Common.Channel mainChl = null;
            foreach (Common.Channel ch in listMainChl)
            {
                // Takes the first candidate whose aux list has an entry with RealChlID equal to
                // the aux channel's RealChlIndex.
                if (ch.ListAuxChl.Where(f => f.RealChlID == auxChl.RealChlIndex).Count() > 0)
                {
                    mainChl = ch;
                    bfind = true;
                    break;
                }
            }

            if (bfind)
            {
                return client.GetCailChannel(mainChl.DevType, mainChl.DevID, mainChl.RealChlID);
            }
            
            // Reached when no candidate matches, including when the candidate list is empty.
            logInfo.SendTip(Leaver.POINT_ERR,Common.Resource.Resource.MainAuxNotMapMapping);
            return null;
        }
        /// <summary>
        ///  （通道模式为CV，步骤2中的DC电流的判断和计算，没有电流不操作）
        ///  如果是Copy_cc 当检测不通过情况下是否调DC,只有步骤理2返回为True才判断
        /// </summary>
        /// <param name="configCali"></param>
        /// <returns></returns>
        public static bool GetNoCaliDC(CaliSystemConfig configCali, CailBox Toolbox)
        {
            //从工装获取，找不到就从配置获取
            if (Toolbox != null && Toolbox.DCCopyCC)
            {
                // Returns true when either source says so: a null box or an unset flag falls back
                // to the config's NoCaliDC.
                return true;
            }
            else
            {
                return configCali.NoCaliDC;
            }
        }

        /// <summary>
        /// （通道模式为CC，步骤2中的DV的判断和计算，没有电压不操作）
        /// Copy_cv 当检测不通过情况下是否调DV,只有步骤理2返回为True才判断
        /// </summary>
        /// <param name="configCali"></param>
        /// <returns></returns>
        public static bool GetNoCaliDV(CaliSystemConfig configCali, CailBox Toolbox)
        {

            // Uses the same rule with DVCopyCV and NoCaliDV.
            if (Toolbox != null && Toolbox.DVCopyCV)
            {
                return true;
            }
            else
            {
                return configCali.NoCaliDV;
            }

        }

    }
}
