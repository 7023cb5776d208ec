/*
 * Computes the uncertainty of a shunt's resistance and, from that and the multimeter result, the
 * uncertainty of a current read as a voltage across the shunt. ShuntUncer takes the specification
 * row nearest the range and turns each ppm specification into ohms of the calibrated value.
 * CurrentUncer runs MultUncer and ShuntUncer on their own configurations, scales each result by
 * its sensitivity coefficient and combines them. The power-factor mode affects only the power
 * term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Cail;

namespace MSA
{
    public class MSAEnum
    {
        /// <summary>
        /// 功率系数取法：Direct 按实际电流与额定电流之比的平方折算，其余取满额值
        /// </summary>
        public enum ePowerFactor
        {
            Direct = 0,
            Sweep = 1,
            Statistics = 2,
        }
    }

    /// <summary>
    /// 分流器指标（ppm），按额定电流
    /// </summary>
    public class ResistanceTabel
    {
        public double shutCurrent;
        public double stabilityFactor;
        public double temperatureCoefficient;
        public double powerFactor;
    }

    public class ShuntUncerConfig
    {
        public double K1;
        public double K2;
        public double K3;
        /// <summary>校准阻值 Ω</summary>
        public double CalibrationVlue;
        /// <summary>当前温度 ℃</summary>
        public double CaliTempe;
        /// <summary>校准温度 ℃</summary>
        public double StandardTemp;
        public double DeltaTCal;
        /// <summary>额定电流 A</summary>
        public double NominalCurrent;
        /// <summary>测量电流 A</summary>
        public double MeasureCurrent;
        public double humidity;
        public List<ResistanceTabel> listResistanceTabel = new List<ResistanceTabel>();
        public MSAEnum.ePowerFactor msaPowerFactor;
        /// <summary>证书扩展不确定度（Urel 时为 ppm）</summary>
        public double ExtendedUncertainty;
        public UncType UncType;
    }

    /// <summary>
    /// 分流器阻值不确定度（Ω）：年稳定性、温度系数、功率系数（均匀分布 /√3）、校准证书（/K2），方和根合成后乘 K3
    /// </summary>
    public class ShuntUncer
    {
        public double stabilitygetValues;
        public double stabilityget;
        public double temperatureCoefficientValues;
        public double temperatureCoefficient;
        public double powerCoefficientValues;
        public double powerCoefficient;
        public double calibrationUncertaintyValues;
        public double calibrationUncertainty;
        public double syntheticUncertainty;
        public double dExtendedUncertainty;

        public void Calculate(ShuntUncerConfig config, double dRange)
        {
            double R = config.CalibrationVlue;
            // Takes the row whose shunt current is nearest to dRange. An empty table gives an
            // all-zero row, which leaves only the certificate term.
            ResistanceTabel row = config.listResistanceTabel.OrderBy(f => Math.Abs(f.shutCurrent - dRange)).FirstOrDefault()
                ?? new ResistanceTabel();

            // ppm of the calibrated resistance. For example, 0.001 Ω at 20 ppm gives 2e-8 Ω, which
            // is then divided by √3.
            stabilitygetValues = R * row.stabilityFactor * 1e-6;
            stabilityget = stabilitygetValues / Math.Sqrt(3);

            // Uses the absolute temperature difference, so a temperature below calibration counts
            // the same as one above it.
            temperatureCoefficientValues = R * row.temperatureCoefficient * 1e-6 * Math.Abs(config.CaliTempe - config.StandardTemp);
            temperatureCoefficient = temperatureCoefficientValues / Math.Sqrt(3);

            double dPower = row.powerFactor;
            // Direct scales the full-load term by (I/In)². For example, 50 A on a 100 A nominal
            // gives 0.25. A nominal current of 0, or any other mode, keeps the full value and
            // avoids dividing by zero.
            if (config.msaPowerFactor == MSAEnum.ePowerFactor.Direct && config.NominalCurrent != 0)
            {
                double dRatio = config.MeasureCurrent / config.NominalCurrent;
                dPower *= dRatio * dRatio;
            }
            powerCoefficientValues = R * dPower * 1e-6;
            powerCoefficient = powerCoefficientValues / Math.Sqrt(3);

            // With Urel the certificate value is read as ppm of R; otherwise it is already in
            // ohms.
            calibrationUncertaintyValues = config.UncType == UncType.Urel ? R * config.ExtendedUncertainty * 1e-6 : config.ExtendedUncertainty;
            calibrationUncertainty = calibrationUncertaintyValues / config.K2;

            syntheticUncertainty = Math.Sqrt(stabilityget * stabilityget + temperatureCoefficient * temperatureCoefficient
                + powerCoefficient * powerCoefficient + calibrationUncertainty * calibrationUncertainty);
            dExtendedUncertainty = config.K3 * syntheticUncertainty;
        }
    }

    /// <summary>
    /// 电流测量不确定度（万用表测分流器电压，I = V / R）：
    /// 灵敏系数 ∂I/∂V = 1/R，|∂I/∂R| = V/R²，两分量标准不确定度 = 灵敏系数 × 扩展不确定度 / K3
    /// </summary>
    public class CurrentUncer
    {
        public MultUncer mu;
        public ShuntUncer su;
        public double dSenCoMult;
        public double dSenCoShunt;
        public double dStdUncMult;
        public double dStdUncShunt;
        public double syntheticUncertainty;
        public double dExtendedUncertainty;

        /// <summary>
        /// dRange is used only for the shunt row lookup. MultUncer picks its own range from
        /// muConfig.
        /// </summary>
        public void Calculate(MultUncerConfig muConfig, ShuntUncerConfig suConfig, double dRange)
        {
            mu = new MultUncer();
            mu.Calculate(muConfig);
            su = new ShuntUncer();
            su.Calculate(suConfig, dRange);

            double R = suConfig.CalibrationVlue;
            // Follows the same fallback as MultUncer: a measured value of 0 uses the set value.
            double V = Math.Abs(muConfig.RealValues == 0 ? muConfig.SetValues : muConfig.RealValues);
            // For example, R = 0.001 Ω and V = 0.05 V give 1000 A/V and 0.05/1e-6 = 50000 A/Ω, for
            // a current of 50 A.
            dSenCoMult = 1 / R;
            dSenCoShunt = V / (R * R);
            // Each expanded result is divided by its own K3 to get back to a standard uncertainty.
            // The combined value is then expanded with the multimeter's K3.
            dStdUncMult = dSenCoMult * mu.dExtendedUncertainty / muConfig.K3;
            dStdUncShunt = dSenCoShunt * su.dExtendedUncertainty / suConfig.K3;
            syntheticUncertainty = Math.Sqrt(dStdUncMult * dStdUncMult + dStdUncShunt * dStdUncShunt);
            dExtendedUncertainty = muConfig.K3 * syntheticUncertainty;
        }
    }
}
