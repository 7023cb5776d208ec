/*
 * Exports linearity test records to an xlsx workbook through BtsExcel, in two layouts. Each public
 * export copies the caller's list and test time range into fields, rejects an empty list, and then
 * builds a workbook and one sheet. It registers a sheet-writer handler and saves to the given
 * path. The handler reads those same fields to write a header block and one table row per record
 * into the stream it is handed. Every export overwrites the shared fields, so exports on one
 * instance must not overlap. Layout 1 has seven columns and picks the voltage column by box type;
 * layout 2 has eight columns and always writes both voltages.
 */
using BTSDALib;
using BTSDALib.Export;
using Common;
using Common.Cail;
using static Common.Cail.CailEnum;
using Common.Log;
using Common.Resource;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DorveMex.BLL.Export
{
    /// <summary>
    /// Holds per-export state in fields so the sheet-writer handlers, whose signature carries only
    /// the stream, can reach the data, workbook and sheet.
    /// </summary>
    public class ExpLineSequence
    {
        /// <summary>
        /// Supplies BtsTitleName, which is used both as the workbook title and as the
        /// software-version line in the header block.
        /// </summary>
        private CaliSystemConfig _configCali;
        /// <summary>
        /// Receives the info and error tips sent at the start of an export or when the list is
        /// empty.
        /// </summary>
        private ITipLog _logInfo;

        /// <summary>
        /// Recreated by every ExportLineSequenceN_excel call; all styles, merges and rows go
        /// through this instance.
        /// </summary>
        private BtsExcel _btsExcel;
        /// <summary>
        /// Fonts and styles are created on this workbook inside the sheet writers, so it must be
        /// set before the handler runs.
        /// </summary>
        private XSSFWorkbook _workbook;
        private XSSFSheet _sheet_LineSequenceDate;

        /// <summary>
        /// Replaced with a fresh list on every export and read by whichever sheet-writer handler is
        /// registered.
        /// </summary>
        private List<CaliGridDate> _listCaliGridDateTemp = new List<CaliGridDate>();   //临时缓存的数据
        private DateTime _startCaliAccuTime = DateTime.MinValue;                        //线性试验开始时刻
        private DateTime _endCaliAccuTime = DateTime.MinValue;                          //线性试验结束时刻

        /// <summary>
        /// Stores the dependencies only; no workbook is created until an export method runs.
        /// </summary>
        public ExpLineSequence(CaliSystemConfig configCali, ITipLog logInfo)
        {
            _configCali = configCali;
            _logInfo = logInfo;
        }

        /// <summary>
        /// 导出线性度分析数据1
        /// </summary>
        public bool ExportLineSequence1(List<CaliGridDate> listCaliGridDate, string strPath, DateTime startLineSequenceTime, DateTime endLineSequenceTime, out string strError)
        {
            // Returns false only for an empty list. Exceptions inside the sheet writer are caught
            // and logged by LogNC, so a true result means the save was reached, not that every row
            // was written.
            strError = "";
            _startCaliAccuTime = startLineSequenceTime;
            _endCaliAccuTime = endLineSequenceTime;

            //检查数据
            _listCaliGridDateTemp = new List<CaliGridDate>();
            // Copies the element references so later changes to the caller's list do not change
            // what the handler writes; a null list makes AddRange throw.
            _listCaliGridDateTemp.AddRange(listCaliGridDate);
            // The header block reads the first element, so an empty list has to stop here, before
            // any workbook is created.
            if (_listCaliGridDateTemp.Count < 1)
            {
                strError = Resource.ExportFailedNoLineSeqData;
                _logInfo.SendTip(Leaver.Error, strError);
                return false;
            }

            _logInfo.SendTip(Leaver.Info, Resource.StartExportingLineSeqData);    //"开始导出线性测试数据"
            // Anything thrown while building or saving the workbook propagates to the caller
            // instead of producing a false result.
            ExportLineSequence1_excel(strPath);
            return true;
        }

        /// <summary>
        /// 导出线性度分析数据2
        /// </summary>
        public bool ExportLineSequence2(List<CaliGridDate> listCaliGridDate, string strPath, DateTime startCaliAccuTime, DateTime endCaliAccuTime, out string strError)
        {
            // Same flow as ExportLineSequence1 except that the eight-column layout writer is used.
            strError = "";
            _startCaliAccuTime = startCaliAccuTime;
            _endCaliAccuTime = endCaliAccuTime;

            //检查数据
            _listCaliGridDateTemp = new List<CaliGridDate>();
            _listCaliGridDateTemp.AddRange(listCaliGridDate);
            if (_listCaliGridDateTemp.Count < 1)
            {
                strError = Resource.ExportFailedNoLineSeqData;
                _logInfo.SendTip(Leaver.Error, strError);
                return false;
            }

            _logInfo.SendTip(Leaver.Info, Resource.StartExportingLineSeqData);    //"开始导出线性测试数据"
            // Writes the layout that has separate voltage and auxiliary voltage columns.
            ExportLineSequence2_excel(strPath);
            return true;
        }

        private void ExportLineSequence1_excel(string strPath)
        {
            _btsExcel = new BtsExcel();
            // The second argument names the workbook layout; the title comes from the
            // configuration.
            _workbook = _btsExcel.CreateWorkBook(_configCali.BtsTitleName, "LineSequence1", NPOI.SS.UserModel.HorizontalAlignment.Right);
            _sheet_LineSequenceDate = _btsExcel.CreateSheet(_workbook, Resource.LineSeqTestData, 1, true); //线性数据
            // Column widths are set before the writer is registered, so they apply to the saved
            // sheet.
            SetSheetColIDWidth(_sheet_LineSequenceDate);

            // The handler is registered before SaveExcel and writes through
            // _sheet_LineSequenceDate and _listCaliGridDateTemp, both of which must already hold
            // this export's values.
            _btsExcel.SetSheetWriter(_sheet_LineSequenceDate, SheetData_LineSequence1_OnWriteSheet);

            _btsExcel.SaveExcel(_workbook, strPath);
        }

        private void ExportLineSequence2_excel(string strPath)
        {
            _btsExcel = new BtsExcel();
            _workbook = _btsExcel.CreateWorkBook(_configCali.BtsTitleName, "LineSequence2", NPOI.SS.UserModel.HorizontalAlignment.Right);
            _sheet_LineSequenceDate = _btsExcel.CreateSheet(_workbook, Resource.LineSeqTestData, 1, true); //线性数据
            SetSheetColIDWidth(_sheet_LineSequenceDate);

            _btsExcel.SetSheetWriter(_sheet_LineSequenceDate, SheetData_LineSequence2_OnWriteSheet);

            // Same sequence as layout 1; only the layout name and the registered handler differ.
            _btsExcel.SaveExcel(_workbook, strPath);
        }

        #region 设置文件表格格式
        /// <summary>
        /// 设置文件表格格式
        /// </summary>
        private void SetSheetColIDWidth(XSSFSheet sheet)
        {
            // Widens columns 5 to 7 to 15, using column numbers as BtsExcel counts them, so the
            // set value and sample value columns fit their six-decimal text.
            _btsExcel.SetColIDWidth(sheet, 5, 15);
            _btsExcel.SetColIDWidth(sheet, 6, 15);
            _btsExcel.SetColIDWidth(sheet, 7, 15);
        }

        private void SheetData_LineSequence1_OnWriteSheet(object sender, EventWriteSheet e)
        {
            try
            {
                // Passes the handler's stream as the StreamWriter that every AddRow call writes
                // into.
                ExportLineSequence1SheetDate(_sheet_LineSequenceDate, _listCaliGridDateTemp, e.stream);
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a failed write still leaves the export method
                // returning true.
                LogNC.LogErr(ex.ToString());
            }
        }

        private void SheetData_LineSequence2_OnWriteSheet(object sender, EventWriteSheet e)
        {
            try
            {
                // Layout 2 counterpart of the handler above, with the same logging-only error
                // handling.
                ExportLineSequence2SheetDate(_sheet_LineSequenceDate, _listCaliGridDateTemp, e.stream);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        #endregion

        #region 导出数据
        /// <summary>
        /// 导出线性度分析数据1
        /// </summary>
        private void ExportLineSequence1SheetDate(XSSFSheet sheet, List<CaliGridDate> listCaliGridDateTemp, StreamWriter sw)
        {
            try
            {
                // Repeats the public method's empty check because the header reads element 0.
                if (listCaliGridDateTemp.Count < 1)
                {
                    return;
                }
                // Row layout: row 1 is the title, rows 2 to 6 hold the five info lines, row 7 is
                // empty, row 8 is the table title, row 9 holds the headings and data starts at row
                // 10. iCol is overwritten for every data row.
                int iStartRow = 1;
                int iStartRowTable = 8;
                int iCol = 4;

                //字体
                IFont font9 = _workbook.CreateFont();
                font9.FontHeightInPoints = 9;
                font9.FontName = "宋体";

                IFont font10B = _workbook.CreateFont();
                font10B.FontHeightInPoints = 10;
                font10B.Boldweight = (short)FontBoldWeight.Bold;
                font10B.FontName = "宋体";

                //列样式
                uint styleIDTitleBase = _btsExcel.AddColorStyle(Color.FromArgb(153, 204, 0), true, _workbook, HorizontalAlignment.Center, font10B, true);  //基本信息标题
                uint styleIDValueBase = _btsExcel.AddColorStyle(Color.White, true, _workbook, HorizontalAlignment.Center, font9, true);              //基本信息内容
                uint currencyStyleValueBase = _btsExcel.AddNumberFormatStyle(0, Color.White, _workbook, HorizontalAlignment.Center, font9, true);     //基本信息内容

                uint styleIDValueBase2 = _btsExcel.AddColorStyle(Color.White, true, _workbook, HorizontalAlignment.Left, font9, true);            //基本信息内容
                List<uint> currencyStyleValueTable = new List<uint>();  //表格内容
                // Builds number-format styles for indexes 0 to 7. The value GetPrecis returns and
                // the fixed index 6 are used as positions in this list, so those values must stay
                // within 0 to 7.
                for (uint index = 0; index < 8; index++)
                {
                    currencyStyleValueTable.Add(_btsExcel.AddNumberFormatStyle(index, Color.White, _workbook, HorizontalAlignment.Right, font9, true));
                }

                //语音报警
                uint styleIDTitleBase_Voice = _btsExcel.AddColorStyle(Color.FromArgb(255, 128, 128), true, _workbook, HorizontalAlignment.Center, font9, true);  //基本信息标题
                uint currencyStyleValueBase_Voice = _btsExcel.AddNumberFormatStyle(0, Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Center, font9, true);     //基本信息内容
                List<uint> currencyStyleValueTable_Voice = new List<uint>();  //表格内容
                for (uint index = 0; index < 8; index++)
                {
                    currencyStyleValueTable_Voice.Add(_btsExcel.AddNumberFormatStyle(index, Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Right, font9, true));
                }

                //合并第一行到第八行
                for (int i = 0; i < iStartRowTable; i++)
                {
                    _btsExcel.MergeCells(sheet, i + iStartRow, i + iStartRow, 1, 7);
                }

                string[] rowTableValue1 = { Resource.BaseInfo }; //基本信息
                _btsExcel.AddRow(sw, iStartRow, 7, rowTableValue1, styleIDTitleBase);

                // Device IP and channel type in the header come from the first record only, and
                // the voltage column choice below also uses this record.
                var caliGridDate = listCaliGridDateTemp[0];
                List<string> listString = new List<string>();   //表头

                listString.Add($"{Resource.zwjIP}: {caliGridDate.caliChl.Box.dev.IP}");
                listString.Add($"{Resource.chlType}: {(caliGridDate.caliChl.Box.boxType == BoxType.MainBox ? Resource.mainChl : Resource.auxChl)}");
                // Both times use a 24-hour yyyy-MM-dd HH:mm:ss format; the MinValue defaults would
                // print if the caller passed them.
                listString.Add($"{Resource.StartLineSeqTestTime}: {_startCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")}, {Resource.EndLineSeqTestTime}: {_endCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")}"); //线性测试时间段
                listString.Add($"{Resource.exportTime}: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
                listString.Add($"{Resource.SoftwareVersion}: {_configCali.BtsTitleName}");

                for (int i = 0; i < listString.Count; i++)
                {
                    string[] rowTableValue2 = { listString[i] };
                    // The five info lines land on rows 2 to 6, since the row is iStartRow + 1 + i
                    // for i = 0..4.
                    _btsExcel.AddRow(sw, iStartRow + 1 + i, 7, rowTableValue2, styleIDValueBase2);
                }
                // Writes row 7 (iStartRowTable - 1) with no values and the left-aligned white
                // style, separating the info lines from the table title.
                _btsExcel.AddRow(sw, iStartRowTable - 1, 7, new string[0], styleIDValueBase2); //第七行为空

                //线性表
                string[] rowTableValue3 = { Resource.LineSeqTestData }; //线性校准数据
                _btsExcel.AddRow(sw, iStartRowTable, 7, rowTableValue3, styleIDTitleBase);

                string[] rowTableValue4 = {
                        Resource.devID,
                        Resource.chlID,
                        Resource.type,
                        Resource.range,
                        Resource.SetValue,
                        Resource.CurrSampleValue,
                        $"{Resource.VoltSampleValue}(V)",
                    };
                // Seven headings to match the seven values written per data row.
                _btsExcel.AddRow(sw, iStartRowTable + 1, 7, rowTableValue4, styleIDTitleBase);//标题

                // Row numbers are iStartRowTable + 2 + i, so the first record goes to row 10 and
                // the third to row 12.
                for (int i = 0; i < listCaliGridDateTemp.Count; i++)
                {
                    string[] rowTableValue5 = new string[7];

                    rowTableValue5[0] = listCaliGridDateTemp[i].Dev.ToString();
                    rowTableValue5[1] = listCaliGridDateTemp[i].ChlID.ToString();
                    rowTableValue5[2] = CaliType.Text(listCaliGridDateTemp[i].RowType);
                    rowTableValue5[3] = listCaliGridDateTemp[i].nRangeVal.ToString();
                    // Only chooses the style for the set value column; its text is always
                    // formatted with four decimals ("f4") whatever iCol is.
                    iCol = GetPrecis(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].dRangeVal);
                    rowTableValue5[4] = listCaliGridDateTemp[i].SetValue.ToString("f4");
                    // The current value is converted with the record's own calibration type before
                    // being formatted with six decimals.
                    rowTableValue5[5] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].CurrSampleValue).ToString("f6");

                    // Decided by the first record's box, not each record's: MainBox rows show
                    // VolSampleValue converted as VolDataV128_1, other boxes show
                    // AuxVolSampleValue as VolDataV10_1.
                    if (caliGridDate.caliChl.Box.boxType == BoxType.MainBox)
                    {
                        rowTableValue5[6] = CaliType.byCaliTypeDisplayValue((byte)CaliTypeDefine.VolDataV128_1, listCaliGridDateTemp[i].VolSampleValue).ToString("f6");
                    }
                    else
                    {
                        rowTableValue5[6] = CaliType.byCaliTypeDisplayValue((byte)CaliTypeDefine.VolDataV10_1, listCaliGridDateTemp[i].AuxVolSampleValue).ToString("f6");
                    }

                    uint[] styleID = new uint[7];
                    bool[] bNumType = new bool[7];
                    bool isShengYin = listCaliGridDateTemp[i].bError;//报警

                    //对象和通道号无数字样式
                    for (int j = 0; j < 2; j++)
                    {
                        styleID[j] = isShengYin ? currencyStyleValueBase_Voice : currencyStyleValueBase;
                        bNumType[j] = true;
                    }

                    //文本
                    for (int j = 2; j < 4; j++)
                    {
                        styleID[j] = isShengYin ? styleIDTitleBase_Voice : styleIDValueBase;
                        bNumType[j] = false;
                    }

                    //设定值有数字
                    for (int j = 4; j < 5; j++)
                    {
                        // Uses the style at position iCol; for example a result of 5 selects the
                        // sixth style in the list.
                        styleID[j] = isShengYin ? currencyStyleValueTable_Voice[iCol] : currencyStyleValueTable[iCol];
                        bNumType[j] = true;
                    }

                    //样点值有数字
                    for (int j = 5; j < 7; j++)
                    {
                        styleID[j] = isShengYin ? currencyStyleValueTable_Voice[6] : currencyStyleValueTable[6];
                        bNumType[j] = true;
                    }

                    // Passes per-cell styles and numeric flags; each array has one entry per
                    // column, seven here.
                    _btsExcel.AddRow(sw, (iStartRowTable + 2 + i), 7, rowTableValue5, styleID, bNumType);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 导出线性度分析数据2
        /// </summary>
        private void ExportLineSequence2SheetDate(XSSFSheet sheet, List<CaliGridDate> listCaliGridDateTemp, StreamWriter sw)
        {
            // Same structure as the layout 1 writer, with eight columns and different value
            // conversions.
            try
            {
                if (listCaliGridDateTemp.Count < 1)
                {
                    return;
                }
                int iStartRow = 1;
                int iStartRowTable = 8;
                int iCol = 4;

                //字体
                IFont font9 = _workbook.CreateFont();
                font9.FontHeightInPoints = 9;
                font9.FontName = "宋体";

                IFont font10B = _workbook.CreateFont();
                font10B.FontHeightInPoints = 10;
                font10B.Boldweight = (short)FontBoldWeight.Bold;
                font10B.FontName = "宋体";

                //列样式
                uint styleIDTitleBase = _btsExcel.AddColorStyle(Color.FromArgb(153, 204, 0), true, _workbook, HorizontalAlignment.Center, font10B, true);  //基本信息标题
                uint styleIDValueBase = _btsExcel.AddColorStyle(Color.White, true, _workbook, HorizontalAlignment.Center, font9, true);              //基本信息内容
                uint currencyStyleValueBase = _btsExcel.AddNumberFormatStyle(0, Color.White, _workbook, HorizontalAlignment.Center, font9, true);     //基本信息内容

                uint styleIDValueBase2 = _btsExcel.AddColorStyle(Color.White, true, _workbook, HorizontalAlignment.Left, font9, true);            //基本信息内容
                List<uint> currencyStyleValueTable = new List<uint>();  //表格内容
                for (uint index = 0; index < 8; index++)
                {
                    currencyStyleValueTable.Add(_btsExcel.AddNumberFormatStyle(index, Color.White, _workbook, HorizontalAlignment.Right, font9, true));
                }

                //语音报警
                uint styleIDTitleBase_Voice = _btsExcel.AddColorStyle(Color.FromArgb(255, 128, 128), true, _workbook, HorizontalAlignment.Center, font9, true);  //基本信息标题
                uint currencyStyleValueBase_Voice = _btsExcel.AddNumberFormatStyle(0, Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Center, font9, true);     //基本信息内容
                List<uint> currencyStyleValueTable_Voice = new List<uint>();  //表格内容
                for (uint index = 0; index < 8; index++)
                {
                    currencyStyleValueTable_Voice.Add(_btsExcel.AddNumberFormatStyle(index, Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Right, font9, true));
                }

                //合并第一行到第八行
                for (int i = 0; i < iStartRowTable; i++)
                {
                    // Merges columns 1 to 8 so the header rows span the wider table.
                    _btsExcel.MergeCells(sheet, i + iStartRow, i + iStartRow, 1, 8);
                }

                string[] rowTableValue1 = { Resource.BaseInfo }; //基本信息
                _btsExcel.AddRow(sw, iStartRow, 8, rowTableValue1, styleIDTitleBase);

                var caliGridDate = listCaliGridDateTemp[0];
                List<string> listString = new List<string>();   //表头

                listString.Add($"{Resource.zwjIP}: {caliGridDate.caliChl.Box.dev.IP}");
                listString.Add($"{Resource.chlType}: {(caliGridDate.caliChl.Box.boxType == BoxType.MainBox ? Resource.mainChl : Resource.auxChl)}");
                listString.Add($"{Resource.StartLineSeqTestTime}: {_startCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")}, {Resource.EndLineSeqTestTime}: {_endCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")}"); //线性测试时间段
                listString.Add($"{Resource.exportTime}: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
                listString.Add($"{Resource.SoftwareVersion}: {_configCali.BtsTitleName}");

                for (int i = 0; i < listString.Count; i++)
                {
                    string[] rowTableValue2 = { listString[i] };
                    _btsExcel.AddRow(sw, iStartRow + 1 + i, 8, rowTableValue2, styleIDValueBase2);
                }
                _btsExcel.AddRow(sw, iStartRowTable - 1, 8, new string[0], styleIDValueBase2); //第七行为空

                //线性表
                string[] rowTableValue3 = { Resource.LineSeqTestData }; //线性校准数据
                _btsExcel.AddRow(sw, iStartRowTable, 8, rowTableValue3, styleIDTitleBase);

                // Eight headings; the extra last column is the auxiliary voltage.
                string[] rowTableValue4 = {
                        Resource.devID,
                        Resource.chlID,
                        Resource.type,
                        Resource.range,
                        Resource.SetValue,
                        Resource.CurrSampleValue,
                        $"{Resource.VoltSampleValue}(V)",
                        $"{Resource.AuxVolSampleValue}(V)"
                    };
                _btsExcel.AddRow(sw, iStartRowTable + 1, 8, rowTableValue4, styleIDTitleBase);//标题

                for (int i = 0; i < listCaliGridDateTemp.Count; i++)
                {
                    string[] rowTableValue5 = new string[8];

                    rowTableValue5[0] = listCaliGridDateTemp[i].Dev.ToString();
                    rowTableValue5[1] = listCaliGridDateTemp[i].ChlID.ToString();
                    rowTableValue5[2] = CaliType.Text(listCaliGridDateTemp[i].RowType);
                    rowTableValue5[3] = listCaliGridDateTemp[i].nRangeVal.ToString();
                    iCol = GetPrecis(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].dRangeVal);
                    rowTableValue5[4] = listCaliGridDateTemp[i].SetValue.ToString("f4");
                    // Unlike layout 1, the current is always converted as CaliTypeDefine.I, not
                    // with the record's own calibration type.
                    rowTableValue5[5] = CaliType.byCaliTypeDisplayValue((byte)CaliTypeDefine.I, listCaliGridDateTemp[i].CurrSampleValue).ToString("f6");
                    // Both voltages are written for every record regardless of box type:
                    // VolSampleValue as VolDataV128_1 and AuxVolSampleValue as VolDataV10_1.
                    rowTableValue5[6] = CaliType.byCaliTypeDisplayValue((byte)CaliTypeDefine.VolDataV128_1, listCaliGridDateTemp[i].VolSampleValue).ToString("f6");
                    rowTableValue5[7] = CaliType.byCaliTypeDisplayValue((byte)CaliTypeDefine.VolDataV10_1, listCaliGridDateTemp[i].AuxVolSampleValue).ToString("f6");

                    uint[] styleID = new uint[8];
                    bool[] bNumType = new bool[8];
                    bool isShengYin = listCaliGridDateTemp[i].bError;//报警

                    //对象和通道号无数字样式
                    for (int j = 0; j < 2; j++)
                    {
                        styleID[j] = isShengYin ? currencyStyleValueBase_Voice : currencyStyleValueBase;
                        bNumType[j] = true;
                    }

                    //文本
                    for (int j = 2; j < 4; j++)
                    {
                        styleID[j] = isShengYin ? styleIDTitleBase_Voice : styleIDValueBase;
                        bNumType[j] = false;
                    }

                    //设定值有数字
                    for (int j = 4; j < 5; j++)
                    {
                        styleID[j] = isShengYin ? currencyStyleValueTable_Voice[iCol] : currencyStyleValueTable[iCol];
                        bNumType[j] = true;
                    }

                    //样点值有数字
                    for (int j = 5; j < 8; j++)
                    {
                        styleID[j] = isShengYin ? currencyStyleValueTable_Voice[6] : currencyStyleValueTable[6];
                        bNumType[j] = true;
                    }

                    // The style and numeric-flag arrays have eight entries, one per column.
                    _btsExcel.AddRow(sw, (iStartRowTable + 2 + i), 8, rowTableValue5, styleID, bNumType);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }
        #endregion

        #region 通用函数
        /// <summary>
        /// 获取小数位数
        /// </summary>
        private int GetPrecis(byte byCaliType, double dRangeVal)
        {
            // Returns 4 unless the calibration type's MultType is SumModeMult. In that case it
            // returns 6 minus the truncated base-10 log of the range: 100 gives 6 - 2 = 4, 10
            // gives 5, and 1 gives 6. For 0.5 the log is about -0.301, which truncates to 0 and
            // gives 6.
            int iCol = 4;
            MultType multType = CaliType.GetMultType(byCaliType);
            if (multType == MultType.SumModeMult)
            {
                iCol = 6 - (int)Math.Log10(dRangeVal);
            }
            return iCol;
        }
        #endregion
    }
}
