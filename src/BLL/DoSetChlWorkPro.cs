/*
 * Converts a requested set value into a DA digital count for one channel and sends it as a charge
 * or discharge instruction through the shared CaliFunction. DoSetChl picks a private method by
 * work-process type. Each method converts the physical value with BoxKBCalc, using the box's
 * current or voltage range value for nRangeIndex, logs the count, and returns the CaliFunction
 * result. The constant-voltage methods send a different range byte from the constant-current ones.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using System;

namespace DorveMex.BLL
{
    public class DoSetChlWorkPro
    {
        private CaliFunction _caliFunction;

        public DoSetChlWorkPro(CaliFunction caliFunction)
        {
            _caliFunction = caliFunction;
        }

        /// <summary>
        /// Returns false only when conversion, logging or sending throws. A type outside the four
        /// constant-current and constant-voltage cases sends nothing and still returns true.
        /// </summary>
        public bool DoSetChl(CaliWorkType.WorkProcessType type, CailBox box, int chlID, int nRangeIndex, double fValue)
        {
            try
            {
                switch (type)
                {
                    case CaliWorkType.WorkProcessType.SETCONST_CURR_CHARGE:
                        return DoSetConstCurrentChargeMr(box, chlID, nRangeIndex, fValue);
                    case CaliWorkType.WorkProcessType.SETCONST_CURR_DISCHARGE:
                        return DoSetConstCurrentDisChargeMr(box, chlID, nRangeIndex, fValue);
                    case CaliWorkType.WorkProcessType.SETCONST_VOLT_CHARGE:
                        return DoSetConstVoltageChargeMr(box,chlID,nRangeIndex,fValue);
                    case CaliWorkType.WorkProcessType.SETCONST_VOLT_DISCHARGE:
                        return DoSetConstVoltageDishargeMr(box, chlID, nRangeIndex, fValue);
                    // Falls through to the final return true, so callers cannot tell an unhandled
                    // type from a successful send.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception text is logged and swallowed, so callers see only false.
                Common.LogNC.LogErr("DoSetChlWorkProcessMr Exception:" + ex.ToString());
                return false;
            }
            return true;
        }

        private bool DoSetConstCurrentChargeMr(Common.Cail.CailBox box, int chlID, int nRangeIndex, double fValue)
        {
            // The float current is scaled against the current range value chosen by nRangeIndex.
            // The int count is then cast to uint for the instruction.
            int val = BoxKBCalc.CurrentFloatToLong(box, fValue, BoxCalc.GetBoxCurrRangeVal(box, nRangeIndex), CailEnum.DA_ADType.DA);

            Common.LogNC.LogHit(string.Format("CC" + Common.Resource.Resource.SetValue + Common.Resource.Resource.digitalValue + ":{0}", val));
            return _caliFunction.SetCCInstruction(box, chlID, (byte)nRangeIndex, (uint)val);
        }

        private bool DoSetConstCurrentDisChargeMr(Common.Cail.CailBox box, int chlID, int nRangeIndex, double fValue)
        {
            // Same conversion as the charge case. Only the log prefix and the DC instruction
            // differ.
            int val = BoxKBCalc.CurrentFloatToLong(box, fValue, BoxCalc.GetBoxCurrRangeVal(box, nRangeIndex), CailEnum.DA_ADType.DA);

            Common.LogNC.LogHit(string.Format("DC" + Common.Resource.Resource.SetValue + Common.Resource.Resource.digitalValue + ":{0}", val));
            return _caliFunction.SetDCInstruction(box, chlID, (byte)nRangeIndex, (uint)val);
        }

        private bool DoSetConstVoltageChargeMr(CailBox box, int chlID, int nRangeIndex, double fValue)
        {
            // nRangeIndex picks the voltage range used to scale the value, not the range byte that
            // is sent.
            int val = BoxKBCalc.VoltageFloatToLong(box, fValue, BoxCalc.GetBoxVoltRangeVal(box, nRangeIndex), Common.Cail.CailEnum.DA_ADType.DA);
            // The instruction's range byte is the box's last current range index. For example,
            // CurrRangeNum 4 gives range byte 3, whatever nRangeIndex is.
            int curInstructRg = box.CurrRangeNum - 1;

            Common.LogNC.LogHit(string.Format("CV" + Common.Resource.Resource.SetValue + Common.Resource.Resource.digitalValue + ":{0}", val));
            return _caliFunction.SetCVInstruction(box, chlID, (byte)curInstructRg, (uint)val);
        }

        private bool DoSetConstVoltageDishargeMr(CailBox box, int chlID, int nRangeIndex, double fValue)
        {
            int val = BoxKBCalc.VoltageFloatToLong(box, fValue, BoxCalc.GetBoxVoltRangeVal(box, nRangeIndex), Common.Cail.CailEnum.DA_ADType.DA);
            // Same rule as the CV case: the range byte comes from CurrRangeNum, and nRangeIndex
            // only affects the voltage scaling.
            int curInstructRg = box.CurrRangeNum - 1;

            Common.LogNC.LogHit(string.Format("DV" + Common.Resource.Resource.SetValue + Common.Resource.Resource.digitalValue + ":{0}", val));
            return _caliFunction.SetDVInstruction(box, chlID, (byte)curInstructRg, (uint)val);
        }

    }
}
