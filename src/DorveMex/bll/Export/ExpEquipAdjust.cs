/*
 * Exports device adjustment results, one row per adjustment point, to Excel, PDF or plain text.
 * ExportEquipAdjustData stores the time range and a copy of the rows in fields, then picks one
 * writer. Every writer reuses GetBaseInfo for the header lines, GetTitle for the ten column names
 * and GetRowData for each row, so the three formats share the same content. The Excel writer fills
 * its sheet through a callback that reads the fields set by the earlier steps.
 */
using BTSDALib.Export;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using iTextSharp.text.pdf;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DorveMex.BLL.Export
{
    /// <summary>
    /// 设备调整数据导出（各段高点的设定值、万用表值、采样值）
    /// </summary>
    public class ExpEquipAdjust
    {
        private CaliSystemConfig _configCali;
        private ITipLog _logInfo;
        /// <summary>
        /// Holds the rows of the current export and is replaced on each ExportEquipAdjustData call.
        /// </summary>
        private List<CaliGridDate> _listCaliGridDateTemp = new List<CaliGridDate>();
        private DateTime _startEquipAdjustTime = DateTime.MinValue;
        private DateTime _endEquipAdjustTime = DateTime.MinValue;
        private BtsExcel _btsExcel = null;
        /// <summary>
        /// The workbook and sheet are kept in fields because the sheet-writing callback needs them
        /// after ExportAdjustDate_excel has set them.
        /// </summary>
        private XSSFWorkbook _workbook = null;
        private XSSFSheet _sheet_AdjustDate = null;

        public ExpEquipAdjust(CaliSystemConfig configCali, ITipLog logInfo)
        {
            _configCali = configCali;
            _logInfo = logInfo;
        }

        public bool ExportEquipAdjustData(List<CaliGridDate> listCaliGridDate, string strPath, DateTime startEquipAdjustTime, DateTime endEquipAdjustTime, CailEnum.eExportType etype, out string strError)
        {
            strError = "";
            _startEquipAdjustTime = startEquipAdjustTime;
            _endEquipAdjustTime = endEquipAdjustTime;
            _listCaliGridDateTemp = new List<CaliGridDate>();
            // The caller's list is copied so later changes to it do not alter the rows being
            // written. An empty list stops here with an error tip.
            _listCaliGridDateTemp.AddRange(listCaliGridDate);
            if (_listCaliGridDateTemp.Count < 1)
            {
                strError = Common.Resource.Resource.ExportFailedNoDeviceAdjustmentData;
                _logInfo.SendTip(Leaver.Error, strError);
                return false;
            }
            try
            {
                if (etype == CailEnum.eExportType.Excel)
                {
                    ExportAdjustDate_excel(strPath);
                }
                else if (etype == CailEnum.eExportType.Pdf)
                {
                    ExportAdjustDate_pdf(strPath);
                }
                else if (etype == CailEnum.eExportType.Txt)
                {
                    ExportAdjustDate_txt(strPath);
                }
                else
                {
                    strError = string.Format(Common.Resource.Resource1.UnsupportedExportType, etype.ToString());
                    _logInfo.SendTip(Leaver.Error, strError);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr("ExportEquipAdjustData " + ex.ToString());
                strError = ex.Message;
                return false;
            }
            // strError stays empty on success.
            _logInfo.SendTip(Leaver.Trace, string.Format(Common.Resource.Resource1.FinishedExportingPrecisionData, strPath));
            return true;
        }

        /// <summary>
        /// 基本信息各行
        /// </summary>
        private List<string> GetBaseInfo()
        {
            // IP and channel type come from the first row only, so the header shows that row's box
            // even if later rows differ.
            CaliGridDate caliGridDate = _listCaliGridDateTemp[0];
            List<string> list = new List<string>();
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.zwjIP, caliGridDate.caliChl.Box.dev.IP));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.chlType, (caliGridDate.caliChl.Box.boxType == CailEnum.BoxType.MainChl) ? Common.Resource.Resource.mainChl : Common.Resource.Resource.auxChl));
            list.Add(string.Format("{0}: {1}, {2}: {3}", Common.Resource.Resource.StartAdjustTime, _startEquipAdjustTime.ToString("yyyy-MM-dd HH:mm:ss"),
                Common.Resource.Resource.EndAdjustTime, _endEquipAdjustTime.ToString("yyyy-MM-dd HH:mm:ss")));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.exportTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.SoftwareVersion, _configCali.BtsTitleName));
            return list;
        }

        private string[] GetTitle()
        {
            // Ten headings in the same order as GetRowData's fields; the Excel style and
            // number-type arrays and the ten column widths all depend on this count.
            return new string[]
            {
                Common.Resource.Resource.devID, Common.Resource.Resource.chlID, Common.Resource.Resource.type, Common.Resource.Resource.range,
                Common.Resource.Resource.SetValue, Common.Resource.Resource.MultimeterValue, Common.Resource.Resource.SampleValue,
                Common.Resource.Resource.MeterDiff, Common.Resource.Resource.ShowDiffValule, Common.Resource.Resource.status
            };
        }

        /// <summary>
        /// 一行数据（显示单位）
        /// </summary>
        private string[] GetRowData(CaliGridDate cgd)
        {
            // Meter and sample values use the precision from GetPrecis, while the set value and
            // both differences always show four decimals. Every value passes through
            // byCaliTypeDisplayValue first. Status reads success only when err_code is 0.
            int precis = GetPrecis(cgd.byCaliType, cgd.dRangeVal);
            return new string[]
            {
                cgd.Dev.ToString(),
                cgd.ChlID.ToString(),
                CaliType.Text(cgd.RowType),
                cgd.nRangeVal.ToString(),
                CaliType.byCaliTypeDisplayValue(cgd.byCaliType, cgd.SetValue).ToString("f4"),
                CaliType.byCaliTypeDisplayValue(cgd.byCaliType, cgd.MeterValue).ToString(string.Format("f{0}", precis)),
                CaliType.byCaliTypeDisplayValue(cgd.byCaliType, cgd.ShowValue).ToString(string.Format("f{0}", precis)),
                CaliType.byCaliTypeDisplayValue(cgd.byCaliType, PreciCalc.CalcMeterDiff(cgd)).ToString("f4"),
                CaliType.byCaliTypeDisplayValue(cgd.byCaliType, PreciCalc.CalcSampleDiff(cgd)).ToString("f4"),
                cgd.err_code == 0 ? Common.Resource.Resource.success : Common.Resource.Resource.error
            };
        }

        private void ExportAdjustDate_excel(string strPath)
        {
            _btsExcel = new BtsExcel();
            _workbook = _btsExcel.CreateWorkBook(_configCali.BtsTitleName, "EquipAdjust", HorizontalAlignment.Right);
            _sheet_AdjustDate = _btsExcel.CreateSheet(_workbook, Common.Resource.Resource.EquipmentAdjustInfo, 1, true);
            // Columns 1 and 2 (device and channel) are 8 wide; columns 3 to 10 are 15 wide.
            for (int i = 1; i <= 10; i++)
            {
                _btsExcel.SetColIDWidth(_sheet_AdjustDate, i, i < 3 ? 8.0 : 15.0);
            }
            // The sheet content is produced by SheetData_AdjustDate_OnWriteSheet, registered
            // before SaveExcel.
            _btsExcel.SetSheetWriter(_sheet_AdjustDate, SheetData_AdjustDate_OnWriteSheet);
            _btsExcel.SaveExcel(_workbook, strPath);
        }

        private void SheetData_AdjustDate_OnWriteSheet(object sender, EventWriteSheet e)
        {
            StreamWriter sw = e.stream;
            IFont font = _workbook.CreateFont();
            font.FontHeightInPoints = 9;
            font.FontName = "宋体";
            IFont font2 = _workbook.CreateFont();
            font2.FontHeightInPoints = 10;
            font2.Boldweight = 700;
            font2.FontName = "宋体";
            // Fonts and styles are created on each write. The title style has a colored background
            // and a bold 10-point font; the other styles use 9-point.
            uint styleTitle = _btsExcel.AddColorStyle(Color.FromArgb(153, 204, 0), true, _workbook, HorizontalAlignment.Center, font2, true);
            uint styleLeft = _btsExcel.AddColorStyle(Color.White, true, _workbook, HorizontalAlignment.Left, font, true);
            uint styleCenter = _btsExcel.AddNumberFormatStyle(0u, Color.White, _workbook, HorizontalAlignment.Center, font, true);
            uint styleValue = _btsExcel.AddNumberFormatStyle(6u, Color.White, _workbook, HorizontalAlignment.Right, font, true);
            uint styleErr = _btsExcel.AddNumberFormatStyle(6u, Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Right, font, true);

            List<string> listBase = GetBaseInfo();
            int row = 1;
            // Row numbering starts at 1. Section titles and base info lines are merged across all
            // ten columns, and the blank row after them separates the two sections.
            _btsExcel.MergeCells(_sheet_AdjustDate, row, row, 1, 10);
            _btsExcel.AddRow(sw, row++, 10, new string[] { Common.Resource.Resource.BaseInfo }, styleTitle, null);
            foreach (string str in listBase)
            {
                _btsExcel.MergeCells(_sheet_AdjustDate, row, row, 1, 10);
                _btsExcel.AddRow(sw, row++, 10, new string[] { str }, styleLeft, null);
            }
            _btsExcel.AddRow(sw, row++, 10, new string[0], styleLeft, null);
            _btsExcel.MergeCells(_sheet_AdjustDate, row, row, 1, 10);
            _btsExcel.AddRow(sw, row++, 10, new string[] { Common.Resource.Resource.EquipmentAdjustInfo }, styleTitle, null);
            _btsExcel.AddRow(sw, row++, 10, GetTitle(), styleTitle, null);
            // Marks the columns written as numbers: device, channel, set, meter, sample and both
            // differences. Type, range and status stay text.
            bool[] bNumType = new bool[] { true, true, false, false, true, true, true, true, true, false };
            foreach (CaliGridDate cgd in _listCaliGridDateTemp)
            {
                // Rows with a non-zero err_code use the error background on the five value columns
                // only.
                uint style = cgd.err_code == 0 ? styleValue : styleErr;
                uint[] styles = new uint[] { styleCenter, styleCenter, styleLeft, styleLeft, style, style, style, style, style, styleLeft };
                _btsExcel.AddRow(sw, row++, 10, GetRowData(cgd), styles, bNumType);
            }
        }

        private void ExportAdjustDate_pdf(string strPath)
        {
            BtsPdf btsPdf = new BtsPdf();
            try
            {
                btsPdf.FontDataSize = 6f;
                btsPdf.FontTitleBoldSize = 10f;
                btsPdf.Init(strPath, _configCali.BtsTitleName);
                // Each block is its own table: one-column tables for the titles and base lines,
                // then a ten-column table for the header and for every data row.
                PdfPTable table = btsPdf.NewFullPdfPTable(1, 0);
                btsPdf.AddPdfSingleCell(Common.Resource.Resource.BaseInfo, table, btsPdf.FontTitleBold, 1, 1);
                btsPdf.AddRow(table);
                foreach (string str in GetBaseInfo())
                {
                    table = btsPdf.NewFullPdfPTable(1, 0);
                    btsPdf.AddPdfSingleCell(str, table, btsPdf.FontData, 0, 1);
                    btsPdf.AddRow(table);
                }
                table = btsPdf.NewFullPdfPTable(1, 0);
                btsPdf.AddPdfSingleCell(Common.Resource.Resource.EquipmentAdjustInfo, table, btsPdf.FontTitleBold, 1, 1);
                btsPdf.AddRow(table);
                string[] title = GetTitle();
                table = btsPdf.NewFullPdfPTable(title.Length, 0);
                foreach (string str in title)
                {
                    btsPdf.AddPdfSingleCell(str, table, btsPdf.FontData, 1, 1);
                }
                btsPdf.AddRow(table);
                foreach (CaliGridDate cgd in _listCaliGridDateTemp)
                {
                    table = btsPdf.NewFullPdfPTable(title.Length, 0);
                    foreach (string str in GetRowData(cgd))
                    {
                        // Every cell in a row with a non-zero err_code uses the red data font.
                        btsPdf.AddPdfSingleCell(str, table, cgd.err_code == 0 ? btsPdf.FontData : btsPdf.FontDataRed, 1, 1);
                    }
                    btsPdf.AddRow(table);
                }
            }
            finally
            {
                // Closing in finally ends the PDF even when writing throws; the exception still
                // reaches ExportEquipAdjustData.
                btsPdf.Close();
            }
        }

        private void ExportAdjustDate_txt(string strPath)
        {
            // A run of 100 dashes goes on each side of the section titles.
            string strSegmentation = string.Empty.PadRight(100, '-');
            // FileMode.Create overwrites any existing file at strPath.
            using (StreamWriter sw = new StreamWriter(new FileStream(strPath, FileMode.Create)))
            {
                sw.WriteLine(strSegmentation + Common.Resource.Resource.BaseInfo + strSegmentation);
                foreach (string str in GetBaseInfo())
                {
                    sw.WriteLine(str);
                }
                sw.WriteLine("");
                sw.WriteLine(strSegmentation + Common.Resource.Resource.EquipmentAdjustInfo + strSegmentation);
                WriteSwFormat(sw, GetTitle());
                foreach (CaliGridDate cgd in _listCaliGridDateTemp)
                {
                    WriteSwFormat(sw, GetRowData(cgd));
                }
            }
        }

        private void WriteSwFormat(StreamWriter sw, string[] listStr)
        {
            string text = "";
            for (int i = 0; i < listStr.Length; i++)
            {
                // {0,16} right-aligns each field in 16 characters. Longer values are not cut, so
                // they push later columns to the right.
                text += string.Format("{0,16}", listStr[i]);
            }
            sw.WriteLine(text);
        }

        private int GetPrecis(byte byCaliType, double dRangeVal)
        {
            int result = 4;
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Cur)
            {
                // Current types get 6 minus the truncated base-10 log of the range. Range 100
                // gives 6 - 2 = 4 decimals and range 10 gives 5. Range 0.5 gives a log of -0.30,
                // which truncates toward zero to 0, so 6 decimals. All other types use 4.
                result = 6 - (int)Math.Log10(dRangeVal);
            }
            return result;
        }
    }
}
