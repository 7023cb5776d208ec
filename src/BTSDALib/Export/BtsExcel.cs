/*
 * Builds xlsx files with NPOI by deferring row writing until save time. Callers create the
 * workbook and sheets, register cell styles (each call returns a workbook style index), and attach
 * one handler per sheet with SetSheetWriter. SaveExcel runs the handlers in registration order. It
 * gives each handler a fresh StreamWriter that _dicWriterSheet maps to that handler's sheet, so
 * AddRow can find the target sheet from the writer alone. Rows land in the in-memory workbook, and
 * the whole workbook is written to disk only after every handler has run. AddRow therefore works
 * only inside a handler while SaveExcel is running; any other writer fails the dictionary lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace BTSDALib.Export
{
    /// <summary>
    /// 表格写出事件参数：处理函数通过 AddRow(stream, ...) 逐行写入
    /// </summary>
    public class EventWriteSheet : EventArgs
    {
        /// <summary>
        /// Acts only as the key AddRow uses to find the sheet; AddRow writes nothing into this
        /// writer or its underlying memory stream.
        /// </summary>
        public StreamWriter stream;
    }

    public delegate void WriteSheetEventHandle(object sender, EventWriteSheet e);

    /// <summary>
    /// xlsx 导出：工作簿、表、样式、逐行写入、合并单元格、保存
    /// 各表登记的写出函数在保存前依次执行，其样式和行随工作簿一起写入文件
    /// </summary>
    public class BtsExcel
    {
        /// <summary>
        /// Kept in registration order, so sheets are filled in the order their handlers were added.
        /// </summary>
        private readonly List<KeyValuePair<XSSFSheet, WriteSheetEventHandle>> _listSheetWriter = new List<KeyValuePair<XSSFSheet, WriteSheetEventHandle>>();
        /// <summary>
        /// Holds an entry only while that writer's handler is running inside SaveExcel.
        /// </summary>
        private readonly Dictionary<StreamWriter, XSSFSheet> _dicWriterSheet = new Dictionary<StreamWriter, XSSFSheet>();

        public XSSFWorkbook CreateWorkBook(string title, string subject, HorizontalAlignment defaultAlign)
        {
            XSSFWorkbook wb = new XSSFWorkbook();
            var props = wb.GetProperties().CoreProperties;
            props.Title = title;
            props.Subject = subject;
            // The title is also stored as the document creator.
            props.Creator = title;
            return wb;
        }

        /// <summary>
        /// 新建表（按 nSheetNo 的次序依次调用，从1开始）
        /// </summary>
        public XSSFSheet CreateSheet(XSSFWorkbook wb, string sheetName, int nSheetNo, bool bGridLines)
        {
            XSSFSheet sheet = (XSSFSheet)wb.CreateSheet(sheetName);
            sheet.DisplayGridlines = bGridLines;
            return sheet;
        }

        /// <summary>
        /// 登记表的写出函数，保存时执行
        /// </summary>
        public void SetSheetWriter(XSSFSheet sheet, WriteSheetEventHandle handler)
        {
            _listSheetWriter.Add(new KeyValuePair<XSSFSheet, WriteSheetEventHandle>(sheet, handler));
        }

        /// <summary>
        /// 列宽（列号从1开始，单位为字符）
        /// </summary>
        public void SetColIDWidth(ISheet sheet, int nColID, double dWidth)
        {
            // NPOI widths are in 1/256 of a character, so column 2 with width 12.5 becomes
            // SetColumnWidth(1, 3200).
            sheet.SetColumnWidth(nColID - 1, (int)(dWidth * 256));
        }

        /// <summary>
        /// 合并单元格（行列从1开始，含首尾）
        /// </summary>
        public void MergeCells(ISheet sheet, int nFirstRow, int nLastRow, int nFirstCol, int nLastCol)
        {
            // Converts from 1-based to NPOI's 0-based indexes, so rows 1–2 and columns 1–3 become
            // (0, 1, 0, 2).
            sheet.AddMergedRegion(new CellRangeAddress(nFirstRow - 1, nLastRow - 1, nFirstCol - 1, nLastCol - 1));
        }

        public uint AddColorStyle(Color color, bool bBorder, XSSFWorkbook wb, HorizontalAlignment align, IFont font, bool bVCenter = false)
        {
            // Every call creates a new style, even when the arguments repeat; the index is what
            // AddRow later passes to GetCellStyleAt.
            return (uint)NewStyle(color, bBorder, wb, align, font, bVCenter).Index;
        }

        /// <summary>
        /// 数值格式样式，nDecimal 为小数位数
        /// </summary>
        public uint AddNumberFormatStyle(uint nDecimal, Color color, XSSFWorkbook wb, HorizontalAlignment align, IFont font, bool bVCenter = false)
        {
            XSSFCellStyle style = NewStyle(color, true, wb, align, font, bVCenter);
            // For example, nDecimal 3 gives "0.000", and 0 gives "0" (whole numbers only).
            string format = nDecimal == 0 ? "0" : "0." + new string('0', (int)nDecimal);
            style.DataFormat = wb.CreateDataFormat().GetFormat(format);
            return (uint)style.Index;
        }

        /// <summary>
        /// 科学计数格式样式
        /// </summary>
        public uint AddScientificCountingFormatStyle(Color color, XSSFWorkbook wb, HorizontalAlignment align, IFont font, bool bVCenter = false)
        {
            XSSFCellStyle style = NewStyle(color, true, wb, align, font, bVCenter);
            // Two mantissa decimals, so 12345 displays as 1.23E+04.
            style.DataFormat = wb.CreateDataFormat().GetFormat("0.00E+00");
            return (uint)style.Index;
        }

        private XSSFCellStyle NewStyle(Color color, bool bBorder, XSSFWorkbook wb, HorizontalAlignment align, IFont font, bool bVCenter)
        {
            XSSFCellStyle style = (XSSFCellStyle)wb.CreateCellStyle();
            // Only R, G and B are used; alpha is dropped. The fill shows only because the pattern
            // below is SolidForeground.
            style.SetFillForegroundColor(new XSSFColor(new byte[] { color.R, color.G, color.B }));
            style.FillPattern = FillPattern.SolidForeground;
            if (bBorder)
            {
                style.BorderTop = BorderStyle.Thin;
                style.BorderBottom = BorderStyle.Thin;
                style.BorderLeft = BorderStyle.Thin;
                style.BorderRight = BorderStyle.Thin;
            }
            style.Alignment = align;
            if (bVCenter)
            {
                style.VerticalAlignment = VerticalAlignment.Center;
            }
            if (font != null)
            {
                style.SetFont(font);
            }
            return style;
        }

        /// <summary>
        /// Repeats one style for every column, so nColCount 3 with style s becomes {s, s, s}.
        /// </summary>
        public void AddRow(StreamWriter sw, int nRowID, int nColCount, string[] rowData, uint styleIndex, bool[] bNumType = null)
        {
            uint[] styles = new uint[nColCount];
            for (int i = 0; i < nColCount; i++)
            {
                styles[i] = styleIndex;
            }
            AddRow(sw, nRowID, nColCount, rowData, styles, bNumType);
        }

        /// <summary>
        /// 写一行（行号从1开始）；rowData 之外的列只带样式；bNumType 为真且能转为数值的写数值，否则写文本
        /// </summary>
        public void AddRow(StreamWriter sw, int nRowID, int nColCount, string[] rowData, uint[] styleIndex, bool[] bNumType)
        {
            XSSFSheet sheet = _dicWriterSheet[sw];
            IWorkbook wb = sheet.Workbook;
            // Reuses an existing row, so writing the same row number again overwrites cells
            // instead of discarding the row.
            IRow row = sheet.GetRow(nRowID - 1) ?? sheet.CreateRow(nRowID - 1);
            for (int i = 0; i < nColCount; i++)
            {
                ICell cell = row.GetCell(i) ?? row.CreateCell(i);
                // A missing or short style array falls back to index 0, the workbook's default
                // style.
                uint style = (styleIndex != null && i < styleIndex.Length) ? styleIndex[i] : 0;
                cell.CellStyle = wb.GetCellStyleAt((int)style);
                // The style is applied before this skip, so columns past rowData, or with null
                // entries, get formatting but no value.
                if (rowData == null || i >= rowData.Length || rowData[i] == null)
                {
                    continue;
                }
                double dValue;
                // TryParse uses the current thread culture, so the decimal separator it accepts
                // follows that culture. Text that will not parse, such as "N/A", is written as a
                // string even when bNumType is true.
                if (bNumType != null && i < bNumType.Length && bNumType[i]
                    && double.TryParse(rowData[i], out dValue))
                {
                    cell.SetCellValue(dValue);
                }
                else
                {
                    cell.SetCellValue(rowData[i]);
                }
            }
        }

        /// <summary>
        /// 执行各表的写出函数后保存文件
        /// </summary>
        public void SaveExcel(XSSFWorkbook wb, string strPath)
        {
            foreach (var kvp in _listSheetWriter)
            {
                using (StreamWriter sw = new StreamWriter(new MemoryStream()))
                {
                    _dicWriterSheet[sw] = kvp.Key;
                    // The finally block removes the mapping even if a handler throws; the
                    // exception still propagates, so the file is not written.
                    try
                    {
                        kvp.Value(kvp.Key, new EventWriteSheet { stream = sw });
                    }
                    finally
                    {
                        _dicWriterSheet.Remove(sw);
                    }
                }
            }
            // Clearing stops a later SaveExcel on this instance from running the same handlers
            // again.
            _listSheetWriter.Clear();
            // FileMode.Create replaces any existing file at strPath.
            using (FileStream fs = new FileStream(strPath, FileMode.Create, FileAccess.Write))
            {
                wb.Write(fs);
            }
        }
    }
}
