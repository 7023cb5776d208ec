/*
 * Computes the Type B uncertainty of a DC voltage reading from a multimeter. MultUncerConfig
 * carries the per-range specification table, the certificate uncertainties, the NPLC noise table,
 * the coverage factors and the test point. Calculate picks a range, fills each component into
 * public fields both as its raw value and as its standard uncertainty, and then combines them. The
 * fields keep their values until the next Calculate call overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Cail;

namespace MSA
{
    /// <summary>
    /// 万用表直流电压档技术指标（某一量程）
    /// </summary>
    public class TechnicalIndicators
    {
        /// <summary>
        /// The range's upper limit in volts. It is compared with the absolute value of the test
        /// point.
        /// </summary>
        public double dvRange;
        /// <summary>分辨力 V</summary>
        public double Resolution;
        /// <summary>读数项</summary>
        public double dReadValue;
        /// <summary>量程项</summary>
        public double dRangeValue;
        /// <summary>固定项 V</summary>
        public double Fixation;
        /// <summary>温度系数读数项（每℃）</summary>
        public double dTempReadValue;
        /// <summary>温度系数量程项（每℃）</summary>
        public double dTempRangeValue;
        public double ReadingT_ACAL;
        public double RangeT_ACAL;
        /// <summary>指标适用的温度范围 Tcal±DeltaTCal</summary>
        public double DeltaTCal;
        public double DeltaTCal_Cur;
        /// <summary>true: ppm，false: %</summary>
        public bool UnitIsPPM;
    }

    /// <summary>
    /// 证书给出的各量程校准不确定度
    /// </summary>
    public class MeterCaliUncert
    {
        public double Range;
        public double CUncV;
    }

    /// <summary>
    /// 积分时间（NPLC）对应的噪声附加项
    /// </summary>
    public class NPLCErrorValue
    {
        public double nPLC;
        public double MedianImpact;
        public double ReadNPLC;
        public double RangeNPLC;
        public double Fixation;
        public bool IsVolt;
    }

    public class MultUncerConfig
    {
        /// <summary>技术指标包含因子</summary>
        public double K1;
        /// <summary>校准证书包含因子</summary>
        public double K2;
        /// <summary>扩展不确定度包含因子</summary>
        public double K3;
        /// <summary>测试点 V</summary>
        public double SetValues;
        /// <summary>测得值 V</summary>
        public double RealValues;
        public List<TechnicalIndicators> listTechnicalIndicators = new List<TechnicalIndicators>();
        public List<MeterCaliUncert> mUncDCV = new List<MeterCaliUncert>();
        public List<MeterCaliUncert> mUncDCI = new List<MeterCaliUncert>();
        public List<NPLCErrorValue> listNPLCErrorValue = new List<NPLCErrorValue>();
        public double nPLC;
        public double currTemp;
        public double StandardTemp;
        public UncType UncType;
    }

    /// <summary>
    /// 万用表直流电压测量不确定度（B类评定）：
    /// 示值误差（技术指标/K1）、分辨力（/√12）、重复性（NPLC 噪声项）、校准证书（/K2），方和根合成后乘 K3
    /// </summary>
    public class MultUncer
    {
        public double multVolRangeValues;
        public double dComponentStabilityValues;
        public double dComponentStability;
        public double dComponentResolutionValues;
        public double dComponentResolution;
        public double dComponentRepetitive;
        public double dComponentCaliValues;
        public double dComponentCali;
        public double dSyntheticUncertainty;
        public double dExtendedUncertainty;

        public void Calculate(MultUncerConfig config)
        {
            double dSet = Math.Abs(config.SetValues);
            // A measured value of exactly 0 is treated as not measured, and the test point is used
            // instead. Signs are dropped, so negative points use the same specifications as
            // positive ones.
            double dValue = config.RealValues == 0 ? dSet : Math.Abs(config.RealValues);

            // 量程：能覆盖测试点的最小量程
            TechnicalIndicators ti = config.listTechnicalIndicators.OrderBy(f => f.dvRange).FirstOrDefault(f => f.dvRange >= dSet)
                ?? config.listTechnicalIndicators.OrderBy(f => f.dvRange).Last();
            double dRange = ti.dvRange;
            // The reading and range terms are scaled by this unit. Fixation is added in volts
            // without scaling.
            double dUnit = ti.UnitIsPPM ? 1e-6 : 1e-2;
            multVolRangeValues = dRange;

            // 示值误差，超出 Tcal±DeltaTCal 时加温度系数项
            double dAccuracy = (ti.dReadValue * dValue + ti.dRangeValue * dRange) * dUnit + ti.Fixation;
            double dTemp = Math.Abs(config.currTemp - config.StandardTemp);
            if (dTemp > ti.DeltaTCal)
            {
                // Only the excess beyond DeltaTCal is multiplied. For example, a current
                // temperature of 28 °C, a standard temperature of 23 °C and DeltaTCal 1 give a
                // factor of 4.
                dAccuracy += (ti.dTempReadValue * dValue + ti.dTempRangeValue * dRange) * dUnit * (dTemp - ti.DeltaTCal);
            }
            dComponentStabilityValues = dAccuracy;
            dComponentStability = dAccuracy / config.K1;

            dComponentResolutionValues = ti.Resolution;
            // Dividing by √12 treats one resolution step as a rectangular distribution: half the
            // step divided by √3.
            dComponentResolution = ti.Resolution / Math.Sqrt(12);

            // 重复性：所用 NPLC 的噪声项（无对应 NPLC 时取最接近的）
            NPLCErrorValue nplc = config.listNPLCErrorValue.Where(f => f.IsVolt)
                .OrderBy(f => Math.Abs(f.nPLC - config.nPLC)).FirstOrDefault();
            dComponentRepetitive = nplc == null ? 0 : (nplc.ReadNPLC * dValue + nplc.RangeNPLC * dRange) * dUnit + nplc.Fixation;

            // 校准证书：同量程的不确定度（Urel 为读数的 %）
            MeterCaliUncert cali = config.mUncDCV.OrderBy(f => Math.Abs(f.Range - dRange)).FirstOrDefault();
            double dCUnc = cali == null ? 0 : cali.CUncV;
            dComponentCaliValues = config.UncType == UncType.Urel ? dCUnc / 100 * dValue : dCUnc;
            dComponentCali = dComponentCaliValues / config.K2;

            // Root sum of squares, which combines the four components as independent.
            dSyntheticUncertainty = Math.Sqrt(dComponentStability * dComponentStability + dComponentResolution * dComponentResolution
                + dComponentRepetitive * dComponentRepetitive + dComponentCali * dComponentCali);
            dExtendedUncertainty = config.K3 * dSyntheticUncertainty;
        }
    }
}
