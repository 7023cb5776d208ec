/*
 * Writes an A4 PDF with iTextSharp. Init must run first: it picks a font file, builds the three
 * fonts from the size properties (so sizes must be set before Init), opens the output file and
 * opens the document. Callers build tables with NewFullPdfPTable and AddPdfSingleCell and write
 * them with AddRow. AddRow records the vertical position so AddLine can draw a rule just below the
 * last table. Close closes the document and then disposes the file stream.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace BTSDALib.Export
{
    /// <summary>
    /// pdf 导出：A4 文档，逐表写入，嵌入可显示中文的字体
    /// </summary>
    public class BtsPdf
    {
        // 依次查找的中文字体（ttc 取第一个字体）
        private static readonly string[] _listFontFile = new string[]
        {
            @"C:\Windows\Fonts\simsun.ttc,0",
            @"C:\Windows\Fonts\msyh.ttc,0",
            "/usr/share/fonts/truetype/wqy/wqy-microhei.ttc,0",
            "/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc,0",
            "/usr/share/fonts/truetype/arphic/uming.ttc,0",
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
        };

        private FileStream _fs;
        private PdfWriter _writer;
        private Document _doc;
        /// <summary>
        /// -1 means no table has been added yet; AddLine then draws at the top margin.
        /// </summary>
        private float _curY = -1;

        public float FontDataSize { get; set; } = 8f;
        public float FontTitleBoldSize { get; set; } = 10f;

        public Font FontData { get; private set; }
        public Font FontDataRed { get; private set; }
        public Font FontTitleBold { get; private set; }

        public Document Doc { get { return _doc; } }

        /// <summary>
        /// 当前写入位置（自页面底部向上，单位点）；未写入时为 -1
        /// </summary>
        public float curY { get { return _curY; } }

        public void Init(string strPath, string strTitle)
        {
            BaseFont baseFont = GetBaseFont();
            // The font sizes are read only here, so changing FontDataSize after Init does not
            // change these fonts.
            FontData = new Font(baseFont, FontDataSize, Font.NORMAL, BaseColor.Black);
            FontDataRed = new Font(baseFont, FontDataSize, Font.NORMAL, BaseColor.Red);
            FontTitleBold = new Font(baseFont, FontTitleBoldSize, Font.BOLD, BaseColor.Black);

            // The 36-point margins are half an inch on each side.
            _doc = new Document(PageSize.A4, 36, 36, 36, 36);
            _fs = new FileStream(strPath, FileMode.Create, FileAccess.Write);
            // The writer must be attached before Open so that content is written into _fs.
            _writer = PdfWriter.GetInstance(_doc, _fs);
            _doc.AddTitle(strTitle);
            _doc.AddCreator(strTitle);
            _doc.Open();
        }

        private static BaseFont GetBaseFont()
        {
            foreach (string file in _listFontFile)
            {
                // Splitting at the comma removes the face index, so File.Exists checks only the
                // path.
                if (File.Exists(file.Split(',')[0]))
                {
                    return BaseFont.CreateFont(file, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
                }
            }
            // Fallback when no listed file exists. Standard Helvetica with WinAnsi encoding has no
            // Chinese glyphs.
            return BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, BaseFont.NOT_EMBEDDED);
        }

        /// <summary>
        /// 整页宽的表，各列等宽
        /// </summary>
        public PdfPTable NewFullPdfPTable(int nColumns, int nBorder = 0)
        {
            PdfPTable table = new PdfPTable(nColumns);
            table.WidthPercentage = 100;
            // DefaultCell applies only to cells added as text or phrases; cells from
            // AddPdfSingleCell set their own border.
            table.DefaultCell.Border = nBorder;
            return table;
        }

        /// <summary>
        /// 加一个单元格：nAlign 0左 1中 2右，nColspan 跨列数
        /// </summary>
        public void AddPdfSingleCell(string strText, PdfPTable table, Font font, int nAlign, int nColspan)
        {
            PdfPCell cell = new PdfPCell(new Phrase(strText ?? "", font));
            // The values 0, 1 and 2 match iText's Element.ALIGN_LEFT, ALIGN_CENTER and
            // ALIGN_RIGHT.
            cell.HorizontalAlignment = nAlign;
            // iText renders a row only once its cells' colspans fill all of the table's columns.
            cell.Colspan = nColspan;
            cell.Border = Rectangle.NO_BORDER;
            table.AddCell(cell);
        }

        /// <summary>
        /// 写入表（放不下时自动换页），并记下写入后的位置
        /// </summary>
        public void AddRow(PdfPTable table)
        {
            _doc.Add(table);
            // The position is measured from the page bottom after the table; if the table broke
            // onto a new page, it is the position on that new page.
            _curY = _writer.GetVerticalPosition(false);
        }

        /// <summary>
        /// 在当前位置画一条横线
        /// </summary>
        public void AddLine(double x1, double x2, BaseColor color, double width)
        {
            // Before any table, y is the top margin: 842 − 36 = 806 on A4.
            float y = _curY < 0 ? _doc.Top : _curY;
            PdfContentByte cb = _writer.DirectContent;
            // Saving and restoring the state keeps this line's color and width from affecting
            // later drawing.
            cb.SaveState();
            cb.SetColorStroke(color);
            cb.SetLineWidth((float)width);
            cb.MoveTo((float)x1, y);
            cb.LineTo((float)x2, y);
            cb.Stroke();
            cb.RestoreState();
        }

        public void Close()
        {
            try
            {
                // The IsOpen check lets Close be called twice, or after a failed Init; the finally
                // block disposes the stream even if closing throws.
                if (_doc != null && _doc.IsOpen())
                {
                    _doc.Close();
                }
            }
            finally
            {
                if (_fs != null)
                {
                    _fs.Dispose();
                    _fs = null;
                }
            }
        }
    }
}
