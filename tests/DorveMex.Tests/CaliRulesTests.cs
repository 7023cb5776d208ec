/*
 * Checks calibration rules that need no network: choosing adjust segments and accuracy points, and
 * storing segment low/high set points as counts. NewBox gives a box with one 5 V voltage range and
 * current ranges of 1 A and 10 A.
 */
using System.Collections.Generic;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using DorveMex.BLL;
using Xunit;

namespace DorveMex.Tests
{
    public class CaliRulesTests
    {
        private static CailBox NewBox()
        {
            CailBox box = new CailBox(DevType.type.ZWJ, 1, 1, new Device { IP = "127.0.0.2" });
            box.CVRangeHigh.Add(0, 5);
            box.CCRangeHigh.Add(0, 1);
            box.CCRangeHigh.Add(1, 10);
            box.VoltPeriodNumber = 1;
            box.CurrPeriodNumber = 1;
            return box;
        }

        [Fact]
        public void CaliPeriod_SegmentsByRatioAndByAbsoluteMilliAmp()
        {
            CaliSystemConfig cfg = new CaliSystemConfig();
            // RangeID is 1-based: RangeID 1 selects voltage range index 0, so 10% and 90% of 5 V
            // give 0.5 and 4.5.
            cfg.CaliSegmGather_1.listCaliSegm.Add(new CaliSegm { sType = CailEnum.CaliStype.CV, RangeID = 1, SegmID = 0, lowValueRatio = 10, HighValueRatio = 90 });
            CailBox box = NewBox();

            Assert.True(new CaliPeriod().GetAdjustSegm(cfg, box, 0, CaliType.TYPE_CV, out List<CaliSegmParamValue> segs));
            Assert.Equal(0.5, segs[0].Low, 9);
            Assert.Equal(4.5, segs[0].High, 9);

            cfg.CaliSegmGather_1.selectValueWay = CailEnum.SelectValueWay.ByValueAbsolute;
            // Absolute values are in milliamps against range index 1 (RangeID 2): 500 and 9000
            // become 0.5 A and 9.0 A.
            cfg.CaliSegmGather_1.listCaliSegm.Add(new CaliSegm { sType = CailEnum.CaliStype.CC, RangeID = 2, lowValue = 500, HighValue = 9000 });
            Assert.True(new CaliPeriod().GetAdjustSegm(cfg, box, 1, CaliType.TYPE_CC, out segs));
            Assert.Equal(0.5, segs[0].Low, 9);
            Assert.Equal(9.0, segs[0].High, 9);

            // 没有该量程的分段
            Assert.False(new CaliPeriod().GetAdjustSegm(cfg, box, 0, CaliType.TYPE_CC, out segs));
        }

        [Fact]
        public void CaliPeriod_DefaultAccuracyPointsArePercentOfRange()
        {
            Assert.True(new CaliPeriod().GetAdjustPrec(new CaliSystemConfig(), NewBox(), 1, CaliType.TYPE_DC, out List<double> points));
            // With a default config, the points on the 10 A range are 7%, 20%, 45%, 70% and 100%
            // of full scale.
            Assert.Equal(new[] { 0.7, 2.0, 4.5, 7.0, 10.0 }, points.ConvertAll(p => System.Math.Round(p, 9)).ToArray());
        }

        [Fact]
        public void ReSetSegKBHighLowPoint_StoresSetValuesAsCounts()
        {
            CailBox box = NewBox();
            CaliChannel chl = new CaliChannel(box, 3);

            new ReSetSegKBHighLowPoint().ReSetKBPoint(chl, 1, 0, CaliType.TYPE_DC, 2, 8);
            KBValue kb = BoxKBCalc.GetChlDCKBVal(box, 3, 1, 0);
            // 16位：2A/10A*65535, 8A/10A*65535
            Assert.Equal(13107, kb.nDALowPoint);
            Assert.Equal(52428, kb.nDAHighPoint);
            // The AD low point gets the same count as the DA low point.
            Assert.Equal(13107, kb.nADLowPoint);

            // On the 5 V range, 1 V and 4 V give 1/5×65535 = 13107 and 4/5×65535 = 52428.
            new ReSetSegKBHighLowPoint().ReSetKBPoint(chl, 0, 0, CaliType.TYPE_CV, 1, 4);
            kb = BoxKBCalc.GetChlCVKBVal(box, 3, 0, 0);
            Assert.Equal(13107, kb.nADLowPoint);
            Assert.Equal(52428, kb.nDAHighPoint);
            // Only segment 0 is written; segment 1 keeps zero.
            Assert.Equal(0, BoxKBCalc.GetChlCVKBVal(box, 3, 0, 1).nDAHighPoint);
        }
    }
}
