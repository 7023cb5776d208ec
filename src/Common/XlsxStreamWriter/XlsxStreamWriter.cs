/*
 * Builds an xlsx workbook in memory with NPOI, hands out sheet wrappers whose cells are addressed
 * from 1, and writes the whole workbook to the path on Save. Each sheet name gets one UseSheet,
 * cached in _dicSheet, and every sheet and cell wrapper writes straight into the shared
 * XSSFWorkbook, so nothing reaches disk until Save. When an existing file is loaded, sheets that
 * are never opened are written back as they were read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Common.XlsxStreamWriter
{
    /// <summary>
    /// xlsx 写入：按表名取表，按行列（从1开始）写单元格，Save 时写出文件
    /// UpdataData 为真且文件已存在时，保留文件中的其他表，只重写打开的表
    /// </summary>
    public class XlsxStreamWriter : IDisposable
    {
        private readonly string _strPath;
        private readonly XSSFWorkbook _workbook;
        private readonly Dictionary<string, UseSheet> _dicSheet = new Dictionary<string, UseSheet>();

        public XlsxStreamWriter(string strPath, bool UpdataData = false)
        {
            _strPath = strPath;
            // The file is read fully into the workbook and its stream is closed here, so Save can
            // later overwrite the same path.
            if (UpdataData && File.Exists(strPath))
            {
                using (FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read))
                {
                    _workbook = new XSSFWorkbook(fs);
                }
            }
            else
            {
                _workbook = new XSSFWorkbook();
            }
        }

        /// <summary>
        /// 取表（已有同名表时先清除再新建）
        /// </summary>
        public UseSheet OpenSheet(string sheetName)
        {
            // A second call with the same name returns the cached wrapper and keeps what was
            // already written; the first call for a name found in the loaded file throws away that
            // sheet's old content.
            UseSheet use;
            if (_dicSheet.TryGetValue(sheetName, out use))
            {
                return use;
            }
            int index = _workbook.GetSheetIndex(sheetName);
            if (index >= 0)
            {
                // Removing the sheet, recreating it and then calling SetSheetOrder with the old
                // index puts the new empty sheet back where the old one was; for example, a sheet
                // at index 2 of four is recreated last and moved back to 2.
                _workbook.RemoveSheetAt(index);
            }
            ISheet sheet = _workbook.CreateSheet(sheetName);
            if (index >= 0)
            {
                _workbook.SetSheetOrder(sheetName, index);
            }
            use = new UseSheet(this, sheet, sheetName);
            _dicSheet[sheetName] = use;
            return use;
        }

        public void Save()
        {
            // GetFullPath makes a bare file name resolve against the current directory, so the
            // folder passed to CreateDirectory is never empty.
            string dir = Path.GetDirectoryName(Path.GetFullPath(_strPath));
            Directory.CreateDirectory(dir);
            using (MemoryStream ms = new MemoryStream())
            {
                // The workbook is written to memory first, and the stream is left open so that
                // ms.ToArray can read it before the file is stored in one call.
                _workbook.Write(ms, true);
                File.WriteAllBytes(_strPath, ms.ToArray());
            }
        }

        public void Dispose()
        {
            // Closes the workbook without saving, so Save must be called first to keep changes.
            _workbook.Close();
        }

        /// <summary>
        /// 表
        /// </summary>
        public class UseSheet
        {
            private readonly XlsxStreamWriter _owner;
            private readonly ISheet _sheet;
            private readonly string _sheetName;
            private ICellStyle _defaultStyle;
            private ICellStyle _defaultStyleRight;
            private ICellStyle _titleStyle;

            internal UseSheet(XlsxStreamWriter owner, ISheet sheet, string sheetName)
            {
                _owner = owner;
                _sheet = sheet;
                _sheetName = sheetName;
            }

            public string SheetName { get { return _sheetName; } }

            /// <summary>
            /// 单元格，行列从1开始
            /// </summary>
            public UseCell this[int nRow, int nCol]
            {
                get
                {
                    // Getting a cell, even only to read it, creates any missing row and cell; row
                    // 1, column 1 maps to NPOI index 0, 0.
                    IRow row = _sheet.GetRow(nRow - 1) ?? _sheet.CreateRow(nRow - 1);
                    ICell cell = row.GetCell(nCol - 1) ?? row.CreateCell(nCol - 1);
                    return new UseCell(cell);
                }
            }

            public ICellStyle DefaultStyle()
            {
                // Each style is created once per sheet wrapper and then reused, so applying it to
                // many cells adds one style to the workbook rather than one per cell.
                if (_defaultStyle == null)
                {
                    _defaultStyle = NewStyle(HorizontalAlignment.Center, false);
                }
                return _defaultStyle;
            }

            public ICellStyle DefaultStyleRight()
            {
                if (_defaultStyleRight == null)
                {
                    _defaultStyleRight = NewStyle(HorizontalAlignment.Right, false);
                }
                return _defaultStyleRight;
            }

            public ICellStyle TitleStyle()
            {
                if (_titleStyle == null)
                {
                    _titleStyle = NewStyle(HorizontalAlignment.Center, true);
                }
                return _titleStyle;
            }

            /// <summary>
            /// All three styles share thin borders on all four sides and vertical centring; they
            /// differ only in horizontal alignment and, for titles, a bold font.
            /// </summary>
            private ICellStyle NewStyle(HorizontalAlignment align, bool bBold)
            {
                ICellStyle style = _owner._workbook.CreateCellStyle();
                style.BorderTop = BorderStyle.Thin;
                style.BorderBottom = BorderStyle.Thin;
                style.BorderLeft = BorderStyle.Thin;
                style.BorderRight = BorderStyle.Thin;
                style.Alignment = align;
                style.VerticalAlignment = VerticalAlignment.Center;
                if (bBold)
                {
                    IFont font = _owner._workbook.CreateFont();
                    font.IsBold = true;
                    style.SetFont(font);
                }
                return style;
            }

            /// <summary>
            /// 列宽（列从1开始，单位为字符）
            /// </summary>
            public void SetColumnWidth(int nCol, int nWidth)
            {
                // NPOI column widths are in 1/256 of a character, so nWidth 12 becomes 3072.
                _sheet.SetColumnWidth(nCol - 1, nWidth * 256);
            }

            /// <summary>
            /// 合并单元格（行列从1开始，含首尾）
            /// </summary>
            public void MergeCells(int nFirstRow, int nLastRow, int nFirstCol, int nLastCol)
            {
                // Both bounds are inclusive and shifted down by one: MergeCells(1, 2, 1, 3) covers
                // NPOI rows 0 to 1 and columns 0 to 2.
                _sheet.AddMergedRegion(new CellRangeAddress(nFirstRow - 1, nLastRow - 1, nFirstCol - 1, nLastCol - 1));
            }
        }

        /// <summary>
        /// 单元格
        /// </summary>
        public class UseCell
        {
            private readonly ICell _cell;

            internal UseCell(ICell cell)
            {
                _cell = cell;
            }

            public string Value
            {
                get { return _cell.ToString(); }
                // Storing text makes the cell a string cell, while ValueNumeric stores a number
                // instead.
                set { _cell.SetCellValue(value); }
            }

            public double ValueNumeric
            {
                get { return _cell.NumericCellValue; }
                set { _cell.SetCellValue(value); }
            }

            public ICellStyle CellStyle
            {
                get { return _cell.CellStyle; }
                set { _cell.CellStyle = value; }
            }
        }
    }
}
