/*
 * Runs the export pipeline end to end on a small synthetic data set and checks the contents of the
 * written files. Rows() builds twelve accuracy points for two channels of one 5 V / 1 A box, with
 * exactly one current point out of tolerance. Both tests pass these points to ExpMain through the
 * business objects that own each kind of data. The first test loads the shipped export
 * configuration and sends every item to a per-instance temporary folder. It then verifies and
 * exports each configured test type, and reopens the workbooks, CSV and PDFs to check values,
 * styles, formulas and uncertainty figures. The second test shows that Verify rejects an
 * unconfigured type and that an export with no data only reports an error tip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Common;
using Common.Cail;
using DorveMex.BLL.Export;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DorveMex.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Collects every tip as "level:text", so assertions can match on the level prefix, as the
        /// export test does for Error and SystemException.
        /// </summary>
        private class TipLog : ITipLog
        {
            public List<string> listTip = new List<string>();
            public void SendTip(Common.Log.Leaver leaver, string text) { listTip.Add(leaver + ":" + text); }
        }

        private readonly CaliSystemConfig _cfg = new CaliSystemConfig();
        /// <summary>
        /// One log per test instance: xUnit creates a new instance for each test, so tips from one
        /// test never reach the other's assertions.
        /// </summary>
        private readonly TipLog _tip = new TipLog();
        /// <summary>
        /// A fresh folder name per instance keeps each test's exported files apart; the constructor
        /// creates the folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "exp_" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(_dir);
            // 模板与标准器数据在程序目录
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 一个5V/1A箱子两个通道的精度点（CV 17、CC 18，20%/50%/100%），通道2的1A点超差
        /// </summary>
        private static List<CaliGridDate> Rows()
        {
            var box = new CailBox(DevType.type.ZWJ, 1, 1, new Device { IP = "127.0.0.2" });
            box._boxType = CailEnum.BoxType.MainChl;
            box.SerialNumber = "SN001";
            // Exported as the hex text 01020304 in the equipment information sheet, as the first
            // test asserts.
            box.UniqueGUID = new byte[] { 1, 2, 3, 4 };
            // The range highs set the points below: voltage points are 5 × fraction (1, 2.5 and 5
            // V) and current points are the fraction itself (0.2, 0.5 and 1 A).
            box.CVRangeHigh[0] = 5;
            box.CCRangeHigh[0] = 1;
            // A second box, passed as both the tool box and the meter box of each point.
            var tool = new CailBox(DevType.type.IGBT_TOOL, 1, 2, new Device { IP = "127.0.0.3" });
            var list = new List<CaliGridDate>();
            for (int chl = 1; chl <= 2; chl++)
            {
                var caliChl = new CaliChannel(box, chl);
                double[] points = { 0.2, 0.5, 1.0 };
                for (int i = 0; i < points.Length; i++)
                {
                    // Voltage row: the meter reads 0.01 % above the set value and the display 0.02
                    // % above the meter, so a 1 V set value gives 1.0001 V metered.
                    var v = CaliCallMethod.GetInitCaliDate(caliChl, tool, tool, 0, i, 17, 5 * points[i]);
                    v.MeterValue = v.SetValue * 1.0001;
                    v.ShowValue = v.MeterValue * 1.0002;
                    // Current row: only channel 2's 1 A point reads 1 % high (1.01 A) and is
                    // flagged bError. That makes it the single row of the error sheet and the
                    // single FAIL in the certificate.
                    var a = CaliCallMethod.GetInitCaliDate(caliChl, tool, tool, 0, i, 18, points[i]);
                    a.MeterValue = a.SetValue * (chl == 2 && i == 2 ? 1.01 : 1.0002);
                    a.ShowValue = a.MeterValue;
                    a.bError = chl == 2 && i == 2;
                    // Each point also carries a one-sample reading list that matches its single
                    // readings. Rows are added as V then A for each point, channel 1 first, which
                    // gives 12 rows with rows[0] being channel 1's 1 V point.
                    foreach (var cgd in new[] { v, a })
                    {
                        cgd.listMeterValue.Add(cgd.MeterValue);
                        cgd.listshowValue.Add(cgd.ShowValue);
                        list.Add(cgd);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Opens the file read-only; the workbook is built from the stream inside the using block,
        /// so the file is released before the caller inspects it.
        /// </summary>
        private static XSSFWorkbook ReadXlsx(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return new XSSFWorkbook(fs);
            }
        }

        /// <summary>
        /// pdf 各页文字（按字体的 ToUnicode 表还原 Tj 字符串）
        /// </summary>
        private static string PdfText(string path)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(path);
            var map = new Dictionary<int, char>();
            // Builds one code-to-character table from every stream object in the file. Any stream
            // text holding three 4-digit hex groups in angle brackets maps the first group to the
            // third, and later entries overwrite earlier ones for the same code.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                var stream = reader.GetPdfObject(i) as iTextSharp.text.pdf.PrStream;
                if (stream == null) continue;
                string cmap = Encoding.ASCII.GetString(iTextSharp.text.pdf.PdfReader.GetStreamBytes(stream));
                foreach (Match m in Regex.Matches(cmap, @"<([0-9a-fA-F]{4})><([0-9a-fA-F]{4})><([0-9a-fA-F]{4})>"))
                    map[Convert.ToInt32(m.Groups[1].Value, 16)] = (char)Convert.ToInt32(m.Groups[3].Value, 16);
            }
            var sb = new StringBuilder();
            for (int p = 1; p <= reader.NumberOfPages; p++)
            {
                // ISO-8859-1 maps each byte to the char of the same value, so two-byte glyph codes
                // survive as pairs of chars.
                string content = Encoding.GetEncoding("ISO-8859-1").GetString(reader.GetPageContent(p));
                // Takes each literal string shown with Tj, allowing escaped parentheses or
                // backslashes inside it.
                foreach (Match m in Regex.Matches(content, @"\(((?:\\.|[^\\)])*)\)Tj", RegexOptions.Singleline))
                {
                    // Undoes the escapes: one to three octal digits become one byte-valued char,
                    // n, r and t become control characters, and any other escaped character stands
                    // for itself.
                    string s = Regex.Replace(m.Groups[1].Value, @"\\([0-7]{1,3}|.)", e =>
                        char.IsDigit(e.Groups[1].Value[0]) ? ((char)Convert.ToInt32(e.Groups[1].Value, 8)).ToString()
                        : e.Groups[1].Value == "n" ? "\n" : e.Groups[1].Value == "r" ? "\r" : e.Groups[1].Value == "t" ? "\t" : e.Groups[1].Value);
                    // Reads the string as big-endian two-byte codes, so chars 0x00 and 0x41 give
                    // code 0x0041. Unmapped codes become '?', and a trailing odd byte is dropped.
                    for (int i = 0; i + 1 < s.Length; i += 2)
                    {
                        char c;
                        sb.Append(map.TryGetValue((s[i] << 8) | s[i + 1], out c) ? c : '?');
                    }
                    // One line per shown string, so each Contains check below matches inside a
                    // single string.
                    sb.Append('\n');
                }
            }
            reader.Close();
            return sb.ToString();
        }

        [Fact]
        public void ExpMain_ExportsEveryConfiguredItem()
        {
            // Uses the shipped export configuration and fails early if it holds 20 or fewer items.
            CaliSystemConfig cfg = CaliSystemConfig.Load("CaliSystemConfig.json");
            Assert.True(cfg.listExConfigpItem.Count > 20);
            // Per-mille voltage precision; the certificate's allowed voltage error is checked
            // against it below.
            cfg.voltagePrecisRange = 1;
            foreach (ExConfigpItem item in cfg.listExConfigpItem)
            {
                item.dirName = _dir;
            }
            var rows = Rows();
            // Equipment adjustment data: each accuracy row is rebuilt as a high point with the
            // same set, displayed and metered values.
            var adjustRows = rows.Select(f => CaliCallMethod.GetInitCaliDate(f.caliChl, f.toolBox, f.multiBox, f.nRangeIndex, f.precIndex, f.byCaliType,
                PointLoc.HighPoint, f.SetValue, f.ShowValue, f.MeterValue)).ToList();
            var clients = new List<Network.Client>();
            // The second accuracy list is a separate set of objects built by another call to
            // Rows().
            var caliAccu = new DorveMex.BLL.CaliAccu(clients, cfg, 1, null, null, _tip) { listCaliGridDate = rows, listSecondCaliGridDate = Rows() };
            var equipAdjust = new DorveMex.BLL.EquipAdjust(clients, cfg, 1, null, null, _tip) { listCaliGridDate = adjustRows };
            var lineSequence = new DorveMex.BLL.LineSequence(clients, cfg, null, _tip) { listCaliGridDate = rows };
            var lineSequence2 = new DorveMex.BLL.LineSequence2(clients, cfg, null, _tip) { listCaliGridDate = rows };
            var expMain = new ExpMain(1, cfg, _tip, equipAdjust, caliAccu, lineSequence, lineSequence2);
            // Rows() shares one channel object among a channel's six rows, so Distinct leaves two
            // channels.
            expMain.listCaliChl = rows.Select(f => f.caliChl).Distinct().ToList();
            expMain.experTemplInfo = new ExperTemplInfo();
            ExportMenu.SetStandards(expMain, cfg, rows[0].caliChl.Box);

            var listType = cfg.listExConfigpItem.Select(f => f.caliTestType).Distinct().ToList();
            string err;
            // Every configured type must pass Verify before export; err carries the message if it
            // fails.
            Assert.True(expMain.Verify(listType, out err), err);
            foreach (var type in listType)
            {
                expMain.StartExport(type);
            }

            // No tip of level SystemException or Error may appear during any of the exports.
            Assert.DoesNotContain(_tip.listTip, t => t.StartsWith(Common.Log.Leaver.SystemException + ":") || t.StartsWith(Common.Log.Leaver.Error + ":"));
            foreach (ExConfigpItem item in cfg.listExConfigpItem)
            {
                // The serial placeholder in a file name is replaced by SN001, and the suffix for
                // the item's export type is appended.
                string path = Path.Combine(_dir, item.fileName.Replace("{校准装置机号}", "SN001") + CailEnum.TextExportSuffix(item.exportType));
                Assert.True(File.Exists(path), path);
            }
            // 精度数据：逐行写出的数值与样式随文件保存；超差表只有超差行
            var wb = ReadXlsx(Path.Combine(_dir, "SN001_Accuracy.xlsx"));
            IRow first = wb.GetSheet(Common.Resource.Resource.AccuracyData).GetRow(10);       // 表头在第9、10行，数据从第11行
            // Cells 4 and 5 of the first data row hold rows[0]'s set value (1 V) and metered value
            // (1.0001 V); cell 5 keeps a six-decimal format.
            Assert.Equal(1.0, first.GetCell(4).NumericCellValue, 6);
            Assert.Equal(1.0001, first.GetCell(5).NumericCellValue, 6);
            Assert.Equal("0.000000", first.GetCell(5).CellStyle.GetDataFormatString());
            ISheet errSheet = wb.GetSheet(Common.Resource.Resource.ErrorAccuracyData);
            // The error sheet's only data row is the 1.01 A reading, so row 11 is absent, and the
            // row's cells carry the fill colour RGB 255,128,128.
            Assert.Equal(1.01, errSheet.GetRow(10).GetCell(5).NumericCellValue, 6);
            Assert.Null(errSheet.GetRow(11));
            Assert.Equal(new byte[] { 255, 128, 128 }, ((XSSFCellStyle)errSheet.GetRow(10).GetCell(4).CellStyle).FillForegroundXSSFColor.RGB);
            Assert.Equal("01020304", wb.GetSheet(Common.Resource.Resource.EquipmentCaliInfo).GetRow(2).GetCell(1).StringCellValue);

            // The PDF version must contain the sheet title and the failed value printed with four
            // decimals.
            string text = PdfText(Path.Combine(_dir, "SN001_Accuracy.pdf"));
            Assert.Contains(Common.Resource.Resource.AccuracyData, text);
            Assert.Contains("1.0100", text);

            // 证书：允许误差 = 精度‰ × 量程，超差点 FAIL；未用的占位行删去，不确定度块随之上移
            ISheet cert = ReadXlsx(Path.Combine(_dir, "SN001_Accuracy_Certificate.xlsx")).GetSheet("校准报告模板");
            // Certificate rows 50 to 61 hold the twelve points in row order. The last one (index
            // 11) is channel 2's failed 1 A point, and the other eleven pass.
            var certRows = Enumerable.Range(50, 12).Select(r => cert.GetRow(r)).ToList();
            Assert.Equal("FAIL", certRows[11].GetCell(9).StringCellValue);
            Assert.Equal(11, certRows.Count(r => r.GetCell(9).StringCellValue == "PASS"));
            // Index 0 is a voltage point (range 5) and index 1 a current point (range 1). Each
            // expected text is the configured per-mille precision times the range, divided by
            // 1000.
            Assert.Equal((cfg.voltagePrecisRange * 5 / 1000).ToString(), certRows[0].GetCell(7).StringCellValue);
            Assert.Equal((cfg.currentPrecisRange * 1 / 1000).ToString(), certRows[1].GetCell(7).StringCellValue);
            Assert.Equal("2*SQRT((D68/SQRT(3)+STDEV(C76:L76))^2+(L68/SQRT(3)+STDEV(C82:L82))^2)/L70", cert.GetRow(86).GetCell(7).CellFormula);

            // 校准前后数据：每点的扩展不确定度。1V 量程读数1.0001V：(0.0040%读数+0.0007%量程)/1.732，
            // 分辨力 1µV/√12，五位半(NPLC 1)噪声 0.0001%量程，证书 0.0012%读数/2，k=2
            var csv = File.ReadAllLines(Path.Combine(_dir, "SN001_CaliDebugCali.csv")).Select(l => l.Split(',')).ToList();
            // Root sum of squares of four standard uncertainties: (0.0040×1.0001+0.0007)/100/1.732
            // ≈ 2.714e-5, 1e-12/12 (the resolution term, already squared), 1e-6 noise and
            // 6.0006e-6 from the certificate. The sum of squares is ≈ 7.736e-10, so u ≈ 2.781e-5
            // and U = 2u ≈ 5.563e-5 V.
            double u = Math.Sqrt(Math.Pow((0.0040 * 1.0001 + 0.0007) / 100 / 1.732, 2) + 1e-12 / 12 + Math.Pow(0.0001 / 100, 2) + Math.Pow(0.0012 / 100 * 1.0001 / 2, 2));
            // Compared to eight decimals with the last non-empty field of the first
            // post-calibration voltage line.
            Assert.Equal(2 * u, double.Parse(csv.First(l => l[0] == "Post-Calibration" && l[1] == "Volts").Last(f => f != "")), 8);
            // 24 calibration lines, twice the 12 generated points.
            Assert.Equal(24, csv.Count(l => l[0].EndsWith("-Calibration")));

            // The lab export is opened as an xlsx workbook and must hold a voltage sheet and a
            // sheet for box 1.
            var lab = ReadXlsx(Path.Combine(_dir, "SN001_CaliLab.mdb"));
            Assert.NotNull(lab.GetSheet(Common.Resource.Resource.volt));
            Assert.NotNull(lab.GetSheet(Common.Resource.Resource.xwj + "1"));
            // 不确定度报告：分流器 1A 点的相对扩展不确定度 U/R（μΩ/Ω）：稳定性20ppm、温度系数3ppm/℃×2℃、
            // 功率系数5ppm（额定电流），均匀分布；证书15ppm/2；k=2
            string budget = PdfText(Path.Combine(_dir, "SN001_Uncertainty.pdf"));
            // Stability 20 ppm, temperature 3 × 2 = 6 ppm and power 5 ppm, each squared and
            // divided by 3, plus (15/2)² from the certificate: (400+36+25)/3 + 56.25 ≈ 209.9. Its
            // root is ≈ 14.49, so U/R ≈ 28.98 μΩ/Ω, matched in the budget's own number format.
            double uRel = 2 * Math.Sqrt((20 * 20 + 6 * 6 + 5 * 5) / 3.0 + 7.5 * 7.5);
            Assert.Contains("Uncertainty Budget", budget);
            Assert.Contains(ValueValidate.ScientificCountingMethod(uRel, 3), budget);
            // The first sheet of the second line-sequence workbook carries the line-sequence test
            // data title.
            Assert.Equal(Common.Resource.Resource.LineSeqTestData, ReadXlsx(Path.Combine(_dir, "SN001_LineSequence2.xlsx")).GetSheetAt(0).SheetName);
        }

        [Fact]
        public void ExpMain_UnconfiguredTypeFailsVerify_EmptyRunReportsError()
        {
            // A configuration with a single export item, for the accuracy type only.
            var cfg = new CaliSystemConfig();
            cfg.listExConfigpItem.Add(new ExConfigpItem { caliTestType = CailEnum.CaliTestType.AutoCalibrationAccuracy, dirName = _dir, fileName = "accu" });
            var rows = Rows();
            var clients = new List<Network.Client>();
            // Only the accuracy owner is supplied, and it holds no rows.
            var expMain = new ExpMain(1, cfg, _tip, null, new DorveMex.BLL.CaliAccu(clients, cfg, 1, null, null, _tip), null, null);
            expMain.listCaliChl = rows.Select(f => f.caliChl).Distinct().ToList();

            string err;
            // AutoAdjust has no configured item, so Verify fails. The message names the
            // unconfigured path and must not list the configured accuracy type.
            Assert.False(expMain.Verify(new List<CailEnum.CaliTestType> { CailEnum.CaliTestType.AutoCalibrationAccuracy, CailEnum.CaliTestType.AutoAdjust }, out err));
            Assert.Contains(Common.Resource.Resource.ExportPathIsNotConfigured, err);
            Assert.DoesNotContain(CailEnum.Text(CailEnum.CaliTestType.AutoCalibrationAccuracy) + " ", err);

            // Exporting with no data does not throw: it reports a SystemException tip with the
            // formatted accuracy-export error and writes no file.
            expMain.StartExport(CailEnum.CaliTestType.AutoCalibrationAccuracy);
            Assert.Contains(Common.Log.Leaver.SystemException + ":" + string.Format(Common.Resource.Resource1.ExportCalibrationAccuracyError, Common.Resource.Resource.ExportFailedNoCalibrationAccuracyData), _tip.listTip);
            Assert.False(File.Exists(Path.Combine(_dir, "accu.xlsx")));
        }
    }
}
