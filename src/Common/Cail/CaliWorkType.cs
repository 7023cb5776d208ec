/*
 * Picks the channel work mode for a calibration point from its type code and stores it, together
 * with the absolute set value, on the same CaliGridDate. WorkProcessType gives several names to
 * most of its five values, so any of those names works in a comparison.
 */
using System;

namespace Common.Cail
{
    /// <summary>
    /// 校准类型对应的通道工作方式
    /// </summary>
    public class CaliWorkType
    {
        public enum WorkProcessType
        {
            Standard = 0,
            SETCONST_CURR_CHARGE = 1,
            SetCC = SETCONST_CURR_CHARGE,
            SETCONST_CURR_DISCHARGE = 2,
            SetDC = SETCONST_CURR_DISCHARGE,
            SETCONST_VOLT_CHARGE = 3,
            SetCV = SETCONST_VOLT_CHARGE,
            CV = SETCONST_VOLT_CHARGE,
            WORKMODE_CV = SETCONST_VOLT_CHARGE,
            SETCONST_VOLT_DISCHARGE = 4,
            SetDV = SETCONST_VOLT_DISCHARGE,
            DCDischg = SETCONST_VOLT_DISCHARGE,
        }

        /// <summary>
        /// 根据校准类型得出通道工作方式与下发值
        /// </summary>
        public static void GetStepAndMeterMode(ref CaliGridDate cgd)
        {
            // Only CC and DC get current modes. DV, DV_MULTI, DV2 and RES_DV get voltage
            // discharge. Everything else, including CV, AUX_DV, AUX_TEMP and unknown codes,
            // becomes constant-voltage charge.
            switch (cgd.byCaliType)
            {
                case CaliType.TYPE_CC:
                    cgd.cmdMode = WorkProcessType.SETCONST_CURR_CHARGE;
                    break;
                case CaliType.TYPE_DC:
                    cgd.cmdMode = WorkProcessType.SETCONST_CURR_DISCHARGE;
                    break;
                case CaliType.TYPE_DV:
                case CaliType.TYPE_DV_MULTI:
                case CaliType.TYPE_DV2:
                case CaliType.TYPE_RES_DV:
                    cgd.cmdMode = WorkProcessType.SETCONST_VOLT_DISCHARGE;
                    break;
                default:
                    cgd.cmdMode = WorkProcessType.SETCONST_VOLT_CHARGE;
                    break;
            }
            // The sign is dropped: a SetValue of -2.5 is stored as 2.5.
            cgd.ActualReleaseValue = Math.Abs(cgd.SetValue);
        }
    }
}
