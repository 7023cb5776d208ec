/*
 * Writes calibration precision data into a one-sheet Excel workbook. ExportPrecisDate copies the
 * caller's list and rejects an empty one. ExportPrecisDate_excel then creates the workbook and
 * sheet, stores them in fields, sets column widths, registers the sheet writer callback with the
 * export helper and saves. The callback reads those fields and the copied list to write a merged
 * info block, a header row and one row per meter reading. The public template field should be set
 * before exporting, because it selects number formats, current units and type labels.
 */
using Common.Cail;
using Common.Cail.Calculate;
using Common.Resource;
using Common.Unit;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorveMex.BLL.Export
{
    /// <summary>
    /// 精度定点导出
    /// </summary>
    public class ExpStability
    {
        private CaliSystemConfig _configCali;
        private Common.ITipLog _logInfo;
        /// <summary>
        /// Public so the caller can pick the template; read by the style choice, GetRangeValue,
        /// CaliTypeChange and ExportByCaliTypeDisplayValue.
        /// </summary>
        public CailEnum.CustomExpTemplate _customExpTemplate;

        private BTSDALib.Export.BtsExcel _btsExcel;//excel导出类
        private XSSFWorkbook _workbook;
        private XSSFSheet _sheet_PrecisDate;//精度定点

        /// <summary>
        /// Holds the rows the writer callback reads. AddRange copies only references, so items the
        /// caller later edits still change what is written.
        /// </summary>
        private List<CaliGridDate> _listCaliGridDateTemp = new List<Common.Cail.CaliGridDate>();//临时，避免并发，导出时不允许改变
        public ExpStability(CaliSystemConfig configCali, Common.ITipLog logInfo)
        {
            _configCali = configCali;
            this._logInfo = logInfo;
        }

        /// <summary>
        /// 导出精度定点数据
        /// </summary>
        /// <param name="listCaliGridDate"></param>
        /// <param name="strPath"></param>
        /// <param name="strError"></param>
        public bool ExportPrecisDate(List<CaliGridDate> listCaliGridDate, string strPath, out string strError)
        {
            strError = "";
            // A fresh list on each call keeps rows from an earlier export out of this one.
            _listCaliGridDateTemp = new List<Common.Cail.CaliGridDate>();
            _listCaliGridDateTemp.AddRange(listCaliGridDate);

            // An empty list produces no file. The method fills strError, logs a warning and
            // returns false.
            if (_listCaliGridDateTemp.Count < 1)
            {
                strError = Resource.ExportFailedNoCalibrationAccuracyData;
                _logInfo.SendTip(Common.Log.Leaver.Warn, strError);
                return false;
            }

            _logInfo.SendTip(Common.Log.Leaver.Info, Resource.StartToExportAccuracyData);

            // Exceptions raised while rows are written are caught and logged inside the callback,
            // so they do not stop the method from returning true.
            ExportPrecisDate_excel(strPath);

            _logInfo.SendTip(Common.Log.Leaver.Info, string.Format(Resource1.FinishedExportingPrecisionData, strPath));

            return true;
        }

        /// <summary>
        /// 导出精度定点静态页
        /// </summary>
        /// <param name="strPath"></param>
        private void ExportPrecisDate_excel(string strPath)
        {
            // A new helper, workbook and sheet are stored in fields on every export. The writer
            // callback reads _workbook and _sheet_PrecisDate, so they must be assigned before the
            // writer is registered.
            _btsExcel = new BTSDALib.Export.BtsExcel();
            _workbook = _btsExcel.CreateWorkBook(_configCali.BtsTitleName, "Stability", HorizontalAlignment.Right);
            _sheet_PrecisDate = (XSSFSheet)_btsExcel.CreateSheet(_workbook, Resource.PrecisionSamplingData, 1, true);
            //设置宽度
            SetSheetColIDWidth(_sheet_PrecisDate);
            //静态表格数据 写
            _btsExcel.SetSheetWriter(_sheet_PrecisDate, SheetData_PrecisDate_OnWriteSheet);
            _btsExcel.SaveExcel(_workbook, strPath);
        }

        /// <summary>
        /// 设置页面列宽
        /// </summary>
        /// <param name="sheet"></param>
        void SetSheetColIDWidth(XSSFSheet sheet)
        {
            //测试编号，通道标识
            int col = 5;
            // Columns 5 to 12 get width 15, except column 12, which gets 20.
            _btsExcel.SetColIDWidth(sheet, col, 15);
            _btsExcel.SetColIDWidth(sheet, col + 1, 15);

            _btsExcel.SetColIDWidth(sheet, col + 2, 15);
            _btsExcel.SetColIDWidth(sheet, col + 3, 15);
            _btsExcel.SetColIDWidth(sheet, col + 4, 15);
            _btsExcel.SetColIDWidth(sheet, col + 5, 15);
            _btsExcel.SetColIDWidth(sheet, col + 6, 15);
            _btsExcel.SetColIDWidth(sheet, col + 7, 20);
            // Column 7 (col + 2) was already set to 15 above; this later call gives it 20.
            _btsExcel.SetColIDWidth(sheet, col + 2, 20);
        }

        /// <summary>
        /// 写表格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SheetData_PrecisDate_OnWriteSheet(object sender, BTSDALib.Export.EventWriteSheet e)
        {
            try
            {
                // Uses the shared fields rather than the sender, so it depends on
                // ExportPrecisDate_excel having just set them.
                ExportPrecisSheetDate(_sheet_PrecisDate, _listCaliGridDateTemp, e.stream);
            }
            catch (Exception ex)
            {
                Common.LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 导出精度定点数据
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="listCaliGridDateTemp"></param>
        /// <param name="sw"></param>
        private void ExportPrecisSheetDate(XSSFSheet sheet, List<CaliGridDate> listCaliGridDateTemp, StreamWriter sw)
        {
            try
            {
                if (listCaliGridDateTemp.Count < 1)
                {
                    return;
                }
                // Layout: row 1 is the info title, rows 2–6 hold five info lines, row 7 is blank,
                // row 8 is the accuracy title, row 9 is the column header, and data starts at row
                // 10.
                const int nRowStart = 1;
                int row = nRowStart;
                const int appendInfoCount = 8;//7行 + 1个空行
                // Fonts and styles are added to the workbook each time this callback runs.
                IFont font9 = _workbook.CreateFont();
                font9.FontHeightInPoints = 9;
                font9.FontName = "宋体";//字体
                IFont font10 = _workbook.CreateFont();
                font10.FontHeightInPoints = 10;
                font10.Boldweight = 700;
                font10.FontName = "宋体";

                // Merges columns 1–7 on the single row num + row. With row fixed at 1, the loop
                // below merges rows 1 to 8.
                void cellRang(ISheet target, int num){ _btsExcel.MergeCells(target, num + row, num + row, 1, 7); };//合并单元格 1～7列

                //样式
                uint s_9_y_c = _btsExcel.AddColorStyle(System.Drawing.Color.FromArgb(153, 204, 0), true, _workbook, HorizontalAlignment.Center, font10);
                uint s_9_w_c = _btsExcel.AddColorStyle(System.Drawing.Color.White, true, _workbook, HorizontalAlignment.Center, font9);
                uint s_9_w_c_v1 = _btsExcel.AddNumberFormatStyle(0, System.Drawing.Color.White, _workbook, HorizontalAlignment.Center, font9);
                uint s_9_w_l = _btsExcel.AddColorStyle(System.Drawing.Color.White, true, _workbook, HorizontalAlignment.Left, font9);
                // The white value style uses format index 9 under the Ape template and 6
                // otherwise. The red error style below always uses 6.
                uint s_9_w_r_v6 = _customExpTemplate == Common.Cail.CailEnum.CustomExpTemplate.Ape ?
                    _btsExcel.AddNumberFormatStyle(9, System.Drawing.Color.White,
                    _workbook, HorizontalAlignment.Right, font9) : _btsExcel.AddNumberFormatStyle(6, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, font9);
                // The salmon-coloured styles mark rows whose bError is set.
                uint s_9_r_c = _btsExcel.AddColorStyle(System.Drawing.Color.FromArgb(255, 128, 128), true, _workbook, HorizontalAlignment.Center, font9);
                uint s_9_r_c_v1 = _btsExcel.AddNumberFormatStyle(0, System.Drawing.Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Center, font9);
                uint s_9_r_r_v6 = _btsExcel.AddNumberFormatStyle(6, System.Drawing.Color.FromArgb(255, 128, 128), _workbook, HorizontalAlignment.Right, font9);
                //样式

                //头
                for (int i = 0; i < appendInfoCount; i++)
                    cellRang(sheet, i);
                string[] name2 = { Resource.BaseInfo };//基本信息
                _btsExcel.AddRow(sw, nRowStart, 7, name2, s_9_y_c);
                //基本信息
                List<string> listinfo = new List<string>();
                // Device IPs, channel type, tool and multimeter IDs are all taken from the first
                // item and stand for the whole export.
                CaliGridDate cali0 = listCaliGridDateTemp[0];

                listinfo.Add($"{Resource.zwjIP}: {cali0.caliChl.Box.dev.IP}");
                listinfo.Add($"{Resource.chlType}: {(cali0.caliChl.Box.boxType == CailEnum.BoxType.Main ? Resource.mainChl : Resource.auxChl)}");
                listinfo.Add($"{Resource.ToolIP}: {cali0.toolBox.dev.IP}, {Resource.toolID}: {cali0.toolBox.xwjID}, {Resource.AuxMultimeterNumber}: {cali0.multiBox.xwjID}");
                listinfo.Add($"{Resource.exportTime}: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
                listinfo.Add($"{Resource.SoftwareVersion}: {_configCali.BtsTitleName}");
                for (int i = 0; i < listinfo.Count; i++)
                {
                    string[] data = { listinfo[i] };
                    // Info lines go to rows 2 to 6 (nRowStart + 1 + i for i = 0..4).
                    _btsExcel.AddRow(sw, nRowStart + 1 + i, 7, data, s_9_w_l);
                }

                //准确度数据
                _btsExcel.AddRow(sw, 7, 7, new string[] { }, s_9_w_l);//空行
                string[] name = { Resource.AccuracyData };//准确度数据
                // appendInfoCount (8) is reused as the row index of the accuracy title, so the
                // header lands on row 9 and data on row 10 onward.
                _btsExcel.AddRow(sw, appendInfoCount, 7, name, s_9_y_c);
                string[] headData = { Resource.devID, Resource.chlID, Resource.type, Resource.range
                , Resource.SetValue, Resource.MultimeterValue, Resource.SampleValue };//表标题
                _btsExcel.AddRow(sw, appendInfoCount + 1, 7, headData, s_9_y_c);
                int rows = 0;
                // Each item yields one row per listMeterValue entry. listshowValue is indexed by
                // the same j, so it needs at least as many entries. Otherwise the index error is
                // caught below, and writing ends with the rows already added.
                for (int i = 0; i < listCaliGridDateTemp.Count; i++)//表数据
                    for (int j = 0; j < listCaliGridDateTemp[i].listMeterValue.Count; j++)
                    {
                        // Set value is formatted with 4 decimals, meter and sample values with 6.
                        // ExportByCaliTypeDisplayValue adds 3 more for currents outside the NoCali
                        // template.
                        string[] str = { listCaliGridDateTemp[i].Dev.ToString(), listCaliGridDateTemp[i].ChlID.ToString(),
                        CaliTypeChange(CaliType.Text(listCaliGridDateTemp[i].RowType)),
                        GetRangeValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].caliChl.Box, listCaliGridDateTemp[i].nRangeIndex),
                        ExportByCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue, 4),
                        ExportByCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].listMeterValue[j], 6),
                        ExportByCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].listshowValue[j], 6)
                        };
                        // These initial styles and flags are fully replaced by the three loops
                        // below, which choose white or red by bError.
                        uint[] data = { s_9_w_c, s_9_w_c, s_9_w_c, s_9_w_c, s_9_w_r_v6, s_9_w_r_v6, s_9_w_r_v6 };
                        bool[] litag = { true, true, false, false, true, true, true };
                        bool iserr = listCaliGridDateTemp[i].bError;
                        // Columns 0–1 (device and channel ID) use the format-0 numeric style with
                        // flag true. Columns 2–3 (type, range) use plain styles with flag false.
                        // Columns 4–6 use the right-aligned value styles with flag true.
                        for (int k = 0; k < 2; k++)
                        {
                            data[k] = iserr ? s_9_r_c_v1 : s_9_w_c_v1;
                            litag[k] = true;
                        }
                        for (int k = 2; k < 4; k++)
                        {
                            data[k] = iserr ? s_9_r_c : s_9_w_c;
                            litag[k] = false;
                        }
                        for (int k = 4; k < 7; k++)
                        {
                            data[k] = iserr ? s_9_r_r_v6 : s_9_w_r_v6;
                            litag[k] = true;
                        }
                        // The rows counter runs across all items, so rows continue without gaps.
                        // For example, two items with three readings each fill rows 10 to 15.
                        _btsExcel.AddRow(sw, appendInfoCount + 2 + rows, 7, str, data, litag);
                        rows++;
                    }
            }
            catch (Exception e)
            {
                // Errors are only logged; the workbook keeps whatever rows were written before the
                // failure.
                Common.LogNC.LogErr(e.ToString());
            }
        }

        /// <summary>
        /// 获取量程
        /// </summary>
        /// <param name="byCaliType"></param>
        /// <param name="box"></param>
        /// <param name="nRange"></param>
        /// <returns></returns>
        private string GetRangeValue(byte byCaliType, CailBox box, int nRange)
        {
            string strRange;
            // Only current types take this branch; every other mult type is treated as voltage.
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Curr)
            {
                double dRang = BoxCalc.GetBoxCurrRangeVal(box, nRange);
                // Ape shows the current range in A and other templates in mA. CaliTypeChange, by
                // contrast, relabels types to A for every template except NoCali.
                if (_customExpTemplate == CailEnum.CustomExpTemplate.Ape)
                {

                    double dDisplayValue = Common.SystemUnit.ToDisplayValue(dRang, CailConvert.CurrA._unit);
                    strRange = $"{dDisplayValue}";
                }
                else
                {
                    double dDisplayValue = Common.SystemUnit.ToDisplayValue(dRang, CailConvert.CurrmA._unit);
                    strRange = $"{dDisplayValue}";
                }
            }
            else
            {
                // The voltage range is always shown in V, whatever the template.
                double dRang = Common.SystemUnit.ToDisplayValue(BoxCalc.GetBoxVoltRangeVal(box, nRange), CailConvert.VoltV._unit);
                strRange = $"{dRang}";
            }
            return strRange;
        }

        /// <summary>
        /// Under NoCali the type text passes through unchanged. Otherwise only "CC(mA)" and
        /// "DC(mA)" become their "(A)" forms, and any other text is returned as is.
        /// </summary>
        private string CaliTypeChange(string str)
        {
            if (_customExpTemplate == CailEnum.CustomExpTemplate.NoCali)
            {
                return str;
            }
            else
            {
                if (str == "CC(mA)")
                {
                    return "CC(A)";
                }
                if (str == "DC(mA)")
                {
                    return "DC(A)";
                }
                return str;
            }
        }

        /// <summary>
        /// 导出到excel的数值需要将标准值进行转换后导出
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="decimalPoint"></param>
        /// <returns></returns>
        private string ExportByCaliTypeDisplayValue(byte type, double value, int decimalPoint)
        {
            // NoCali uses byCaliTypeDisplayValue with the requested decimals. Other templates use
            // the _A conversion instead.
            if (_customExpTemplate == CailEnum.CustomExpTemplate.NoCali)
            {
                var dDisplayValue = CaliType.byCaliTypeDisplayValue(type, value);
                return (dDisplayValue).ToString($"f{decimalPoint}");
            }
            var dDisplayValue_A = CaliType.byCaliTypeDisplayValue_A(type, value);
            // For example, a current reading with decimalPoint 6 is formatted "f9", so 0.0015
            // becomes "0.001500000". A voltage stays at "f6".
            if (CaliType.GetMultType(type) == CailEnum.MultType.Curr)//是电流，需要多显示三位
            {
                return (dDisplayValue_A).ToString($"f{decimalPoint + 3}");
            }
            else
            {
                return (dDisplayValue_A).ToString($"f{decimalPoint}");
            }
        }
    }//end class ExpStability
}//end namespace DorveMex.BLL.Export
