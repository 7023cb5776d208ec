/*
 * Recomputes the low and high calibration points of one segment in one range of a channel, turning
 * engineering values into integer DA/AD codes stored in the channel's box through BoxKBCalc
 * setters. ReSetKBPoint dispatches on the step type to one of four writers (CC, DC, CV, DV). The
 * current-based writers use the box's current range value and convert the value separately for DA
 * and AD. The voltage-based writers use the voltage range value and one AD-mode conversion, which
 * is written into both the DA and AD slots. Step types outside the listed ones leave the box
 * untouched.
 */
namespace DorveMex.BLL
{
    using Common.Cail;
    using Common.Cail.Calculate;
    using Common.Unit;

    public class ReSetSegKBHighLowPoint
    {
        /// <summary>
        /// Power steps go to the DC setters, Voltage and Touch_Voltage to CV, and
        /// Communication_Decimal, Frequency and Resistor to DV; any other type falls through with
        /// no change.
        /// </summary>
        public void ReSetKBPoint(CaliChannel caliChl, int nRangeIndex, int segIndex, byte byCaliType,double lowSetValue,double highSetValue)
        {
            CaliType.eStepType stepType = CaliType.GetType(byCaliType);
            if (stepType == CaliType.eStepType.Current)
            {
                ReSetCCHighLowPoint(caliChl, nRangeIndex, segIndex, lowSetValue, highSetValue);
                return;
            }
            else if (stepType == CaliType.eStepType.Power)
            {
                ReSetDCHighLowPoint(caliChl, nRangeIndex, segIndex, lowSetValue, highSetValue);
                return;
            }
            else if (stepType == CaliType.eStepType.Voltage || stepType == CaliType.eStepType.Touch_Voltage)
            {
                ReSetCVHighLowPoint(caliChl, nRangeIndex, segIndex, lowSetValue, highSetValue);
                return;
            }
            else if (stepType == CaliType.eStepType.Communication_Decimal || stepType == CaliType.eStepType.Frequency || stepType == CaliType.eStepType.Resistor)
            {
                ReSetDVHighLowPoint(caliChl, nRangeIndex, segIndex, lowSetValue, highSetValue);
            }
        }

        private void ReSetCCHighLowPoint(CaliChannel caliChl, int nRangeIndex, int segIndex, double lowSetValue, double highSetValue)
        {
            // The range's current value is the reference for converting the floating set values
            // into integer codes.
            double val = BoxCalc.GetBoxCurrRangeVal(caliChl.Box, nRangeIndex);

            // DA and AD codes are computed separately because the conversion depends on the
            // DA_ADType passed in.
            int lowPoint = BoxKBCalc.CurrentFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.DA);
            int lowPointAD = BoxKBCalc.CurrentFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.AD);

            // Low points are written before high points, DA before AD, all for the same channel,
            // range and segment.
            BoxKBCalc.SetCCKBDALowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);
            BoxKBCalc.SetCCKBADLowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPointAD);

            int highPoint = BoxKBCalc.CurrentFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.DA);
            int highPointAD = BoxKBCalc.CurrentFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetCCKBDAHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
            BoxKBCalc.SetCCKBADHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPointAD);
        }

        private void ReSetDCHighLowPoint(CaliChannel caliChl, int nRangeIndex, int segIndex, double lowSetValue, double highSetValue)
        {
            // Uses the same current range and conversions as the CC writer; only the target
            // setters differ.
            double val = BoxCalc.GetBoxCurrRangeVal(caliChl.Box, nRangeIndex);

            int lowPoint = BoxKBCalc.CurrentFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.DA);
            int lowPointAD = BoxKBCalc.CurrentFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetDCKBDALowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);
            BoxKBCalc.SetDCKBADLowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPointAD);

            int highPoint = BoxKBCalc.CurrentFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.DA);
            int highPointAD = BoxKBCalc.CurrentFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetDCKBDAHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
            BoxKBCalc.SetDCKBADHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPointAD);
        }

        private void ReSetCVHighLowPoint(CaliChannel caliChl, int nRangeIndex, int segIndex, double lowSetValue, double highSetValue)
        {
            double val = BoxCalc.GetBoxVoltRangeVal(caliChl.Box, nRangeIndex);

            // Only the AD-mode conversion is computed, and that one code is written to both the DA
            // and AD low points.
            int lowPoint = BoxKBCalc.VoltageFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetCVKBDALowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);
            BoxKBCalc.SetCVKBADLowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);

            // The high point follows the same rule, so DA and AD high points end up with the same
            // integer.
            int highPoint = BoxKBCalc.VoltageFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetCVKBDAHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
            BoxKBCalc.SetCVKBADHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
        }

        private void ReSetDVHighLowPoint(CaliChannel caliChl, int nRangeIndex, int segIndex, double lowSetValue, double highSetValue)
        {
            // Uses the voltage range value, like CV, but writes through the DV setters.
            double val = BoxCalc.GetBoxVoltRangeVal(caliChl.Box, nRangeIndex);

            int lowPoint = BoxKBCalc.VoltageFloatToLong(caliChl.Box, lowSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetDVKBDALowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);
            BoxKBCalc.SetDVKBADLowPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, lowPoint);

            // The same AD-mode code again fills both the DA and AD high points.
            int highPoint = BoxKBCalc.VoltageFloatToLong(caliChl.Box, highSetValue, val, CailEnum.DA_ADType.AD);

            BoxKBCalc.SetDVKBDAHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
            BoxKBCalc.SetDVKBADHighPoint(caliChl.Box, caliChl.ChlID, nRangeIndex, segIndex, highPoint);
        }
    }
}
