/*
 * Exports calibration and verification results in several formats. The Excel, fixed-width text and
 * CSV entry points each store the current and previous row lists in shared fields. Each then
 * writes the same layout: a block of %-tagged laboratory and equipment fields, then a %BODY table
 * with one row per reading. Each table row combines per-type display conversions, range values and
 * an uncertainty from GetStandardTotalU. A fourth entry point fills a fixed-layout workbook
 * template instead: it writes report fields and a per-point result table, deletes unused table
 * rows, then fills uncertainty cells whose positions shift by the number of rows deleted. The
 * meter, shunt, box, template-info, template-kind and repetitive settings are only read during
 * export, so callers assign them before calling an export method.
 */
using System;
using System.Collections.Generic;
using BTSDALib.Export;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Common.Cail;
using System.Linq;
using Common.Cail.Calculate;
using Common;
using System.IO;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;

namespace DorveMex.BLL.Export
{
    /// <summary>
    /// One instance carries state from the setters into the export calls. Every export entry point
    /// overwrites the two row-list fields, so calls that overlap on one instance would overwrite
    /// each other's data.
    /// </summary>
    public class ExpCaliDebugCali
    {
        /// <summary>
        /// Supplies the laboratory header fields, the current and voltage precision ranges and the
        /// precision point selection. Every export path reads it.
        /// </summary>
        private CaliSystemConfig _configCali;
        private Common.ITipLog _logInfo;
        /// <summary>
        /// These three are created by ExportCaliDebugCali_Excel. ExportVerificationData builds its
        /// fonts and styles from _workbook, so it only works after that method has set them.
        /// </summary>
        private BtsExcel _btsExcel;
        private XSSFWorkbook _workbook;
        private XSSFSheet _sheet_VerificationData;

        /// <summary>
        /// Selects the number layout. The raw template converts with byCaliTypeDisplayValue. EG
        /// gives current ranges in amps rather than mA and 10 decimals in the Excel measured
        /// column. Any non-raw template converts with byCaliTypeDisplayValue_A and adds three
        /// decimals to current values.
        /// </summary>
        public CailEnum.CustomExpTemplate _customExpTemplate = CailEnum.CustomExpTemplate.BramedorRawTemplate;


        /// <summary>
        /// Source of the "Calibration" rows (repetitive mode) or the "Post-Calibration" rows. Each
        /// Excel, text or CSV export call replaces it.
        /// </summary>
        List<CaliGridDate> _listCaliGridDate = new List<CaliGridDate>();
        /// <summary>
        /// Source of the "Pre-Calibration" rows. It is read only when repetitiveTest is false and
        /// is always written after the post-calibration section.
        /// </summary>
        List<CaliGridDate> _lastListCaliGridDate = new List<CaliGridDate>();
        /// <summary>
        /// L3"实验条件"工作表，写入数据
        /// </summary>
        private ExperTemplInfo_C _experTemplInfo_C;
        /// <summary>
        /// 校准记录的值
        /// </summary>
        public ExperTemplInfo_C experTemplInfo
        {
            // ExportCaliDebugCali_excel_C, its uncertainty block and the appearance sheet all
            // dereference this object, so it must be assigned before that export runs.
            get { return _experTemplInfo_C; }
            set { _experTemplInfo_C = value; }
        }
        /// <summary>
        /// L4"实验条件"工作表，写入数据
        /// </summary>
        DigitalMeterDevInfo _digitalMeterDevInfo = null;
        /// <summary>
        /// 校准记录的值
        /// </summary>
        public DigitalMeterDevInfo digitalMeterDevInfo
        {
            // Passed to ExpUncertainty.GetmuConfig for every uncertainty value, in both the
            // voltage and the shunt branch of GetStandardTotalU.
            set { _digitalMeterDevInfo = value; }
        }

        /// <summary>
        /// L4"实验条件"工作表，写入数据
        /// </summary>
        MeterCalInfo _meterCalInfo = null;
        /// <summary>
        /// 校准记录的值
        /// </summary>
        public MeterCalInfo meterCalInfo
        {
            // Its AssetNumber is written as %METER_SN with no null check, so this must be assigned
            // before the Excel, text or CSV export. It also feeds every uncertainty configuration.
            set { _meterCalInfo = value; }
        }
        /// <summary>
        /// Keyed by the zero-based range index, the same number as CaliGridDate.nRangeIndex.
        /// GetStandardTotalU needs an entry here and in _dicResisCalInfo for a non-voltage row.
        /// </summary>
        Dictionary<int, ResisDevInfo> _dicResisDevInfo = new Dictionary<int, ResisDevInfo>();

        public Dictionary<int, ResisDevInfo> dicResisDevInfo
        {
            set { _dicResisDevInfo = value; }
        }
        /// <summary>
        /// Same range-index keys as _dicResisDevInfo. Keys 0 to 4 also supply %SHUNT_1_SN to
        /// %SHUNT_5_SN in the header. Its MeasureR scales the current values in GetStandardTotalU.
        /// </summary>
        Dictionary<int, ResisCalInfo> _dicResisCalInfo = new Dictionary<int, ResisCalInfo>();

        public Dictionary<int, ResisCalInfo> dicResisCalInfo
        {
            set { _dicResisCalInfo = value; }
        }
        /// <summary>
        /// When this stays null, the header gets an empty %TESTER_SN and 0 for both bit counts.
        /// </summary>
        CailBox _box = null;

        public CailBox box
        {
            set { _box = value; }
        }
        /// <summary>
        /// 反复测试
        /// </summary>
        public bool repetitiveTest { get; set; }
        /// <summary>
        /// Only stores its dependencies. Workbooks, files and streams are created later, inside
        /// each export method.
        /// </summary>
        public ExpCaliDebugCali(CaliSystemConfig configCali, Common.ITipLog logInfo)
        {
            _configCali = configCali;
            _logInfo = logInfo;
        }

        /// <summary>
        /// Builds a one-sheet workbook whose rows are produced by ExportVerificationData through
        /// the sheet-writer callback, then saves it to strPath. Both lists are kept in fields
        /// because the callback has no parameters for them.
        /// </summary>
        public void ExportCaliDebugCali_Excel(string strPath, List<CaliGridDate> listCaliGridDate, List<CaliGridDate> lastListCaliGridDate)
        {
            _listCaliGridDate = listCaliGridDate;
            _lastListCaliGridDate = lastListCaliGridDate;
            _btsExcel = new BtsExcel();
            _workbook = _btsExcel.CreateWorkBook(_configCali.BtsTitleName, "CaliDebugCali", HorizontalAlignment.Right);
            _sheet_VerificationData = _btsExcel.CreateSheet(_workbook, "Verification Data", 1, true);
            // Column widths are set before the writer is registered and before the save.
            SetSheetColIDWidth(_sheet_VerificationData);
            // The rows are emitted as text lines through the StreamWriter carried by the event,
            // not as NPOI row objects. That is why ExportVerificationData takes a StreamWriter.
            _btsExcel.SetSheetWriter(_sheet_VerificationData, SheetData_VerificationData_OnWriteSheet);
            _btsExcel.SaveExcel(_workbook, strPath);
        }

        /// <summary>
        /// Only these six columns get explicit widths. The rest keep the sheet's default width.
        /// </summary>
        private void SetSheetColIDWidth(XSSFSheet sheet)
        {
            _btsExcel.SetColIDWidth(sheet, 1, 20);
            _btsExcel.SetColIDWidth(sheet, 2, 20);

            _btsExcel.SetColIDWidth(sheet, 7, 15);
            _btsExcel.SetColIDWidth(sheet, 8, 15);

            _btsExcel.SetColIDWidth(sheet, 10, 15);
            _btsExcel.SetColIDWidth(sheet, 11, 20);
        }

        /// <summary>
        /// Ignores the sender and forwards the event's stream together with the sheet created in
        /// ExportCaliDebugCali_Excel.
        /// </summary>
        void SheetData_VerificationData_OnWriteSheet(object sender, EventWriteSheet e)
        {
            ExportVerificationData(_sheet_VerificationData, e.stream);
        }

        /// <summary>
        /// Writes the header block from row 1, then the %BODY table. Body rows are styled per
        /// column and striped by row number. Uses the shared row lists, settings and template kind.
        /// </summary>
        private void ExportVerificationData(XSSFSheet sheet, StreamWriter sw)
        {
            //列ID表格编号
            int nRowID = 1;
            int nColEndID = 11;

            // The header takes 27 rows: %HEADER plus 26 tagged fields, rows 1 to 27. Row 28 stays
            // blank, and %BODY is written on row 29.
            int nHeadlength = 29;

            // Two fonts are built: 9 pt regular for all values and 10 pt bold for the green header
            // rows.
            IFont normalFont = _workbook.CreateFont();
            normalFont.FontHeightInPoints = 9;
            normalFont.FontName = "宋体";
            IFont contentstyle = _workbook.CreateFont();
            contentstyle.FontHeightInPoints = 10;
            contentstyle.Boldweight = (short)FontBoldWeight.Bold;
            contentstyle.FontName = "宋体";

            // Green, centered, bold style shared by the %HEADER row, the %BODY row and the
            // column-title row.
            uint headerStyle = _btsExcel.AddColorStyle(System.Drawing.Color.FromArgb(153, 204, 0), true, _workbook, HorizontalAlignment.Center, contentstyle, true);
            uint DefaultStyleCenter = _btsExcel.AddColorStyle(System.Drawing.Color.White, true, _workbook, HorizontalAlignment.Left, normalFont, true);
            uint DefaultStyleRight = _btsExcel.AddColorStyle(System.Drawing.Color.White, true, _workbook, HorizontalAlignment.Right, normalFont, true);
            // AddNumberFormatStyle is called with 0 decimals here. It is used for the Channel,
            // Range and Point columns.
            uint DefaultStyleRight_Number0 = _btsExcel.AddNumberFormatStyle(0, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            // Scientific-number style for the last column, Standard_total_U.
            uint DefaultStyleRight_SC = _btsExcel.AddScientificCountingFormatStyle(System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);


            // Grey fill used for every even-numbered data row. The styles below mirror the white
            // ones one for one.
            System.Drawing.Color color = System.Drawing.Color.FromArgb(217, 217, 217);
            var DefaultStyleCenter_colorAsh = _btsExcel.AddColorStyle(color, true, _workbook, HorizontalAlignment.Left, normalFont, true);
            var DefaultStyleRight_colorAsh = _btsExcel.AddColorStyle(color, true, _workbook, HorizontalAlignment.Right, normalFont, true);
            var DefaultStyleRight_Number0_colorAsh = _btsExcel.AddNumberFormatStyle(0, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            var DefaultStyleRight_SC_colorAsh = _btsExcel.AddScientificCountingFormatStyle(color, _workbook, HorizontalAlignment.Right, normalFont, true);


            //7为默认导出小数位置
            Dictionary<uint, uint> dicDefaultStyleRight_Number = new Dictionary<uint, uint>();
            // Keyed by decimal count. Only 3, 4, 5, 6, 7 and 10 exist, so any digit count passed
            // to styleRight or styleRight_color must be one of these or the lookup throws
            // KeyNotFoundException.
            dicDefaultStyleRight_Number[3] = _btsExcel.AddNumberFormatStyle(3, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number[4] = _btsExcel.AddNumberFormatStyle(4, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number[5] = _btsExcel.AddNumberFormatStyle(5, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number[6] = _btsExcel.AddNumberFormatStyle(6, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number[7] = _btsExcel.AddNumberFormatStyle(7, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number[10] = _btsExcel.AddNumberFormatStyle(10, System.Drawing.Color.White, _workbook, HorizontalAlignment.Right, normalFont, true);

            Dictionary<uint, uint> dicDefaultStyleRight_Number_colorAsh = new Dictionary<uint, uint>();
            // Grey counterparts with the same six keys, so both striping branches accept the same
            // digit counts.
            dicDefaultStyleRight_Number_colorAsh[3] = _btsExcel.AddNumberFormatStyle(3, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number_colorAsh[4] = _btsExcel.AddNumberFormatStyle(4, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number_colorAsh[5] = _btsExcel.AddNumberFormatStyle(5, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number_colorAsh[6] = _btsExcel.AddNumberFormatStyle(6, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number_colorAsh[7] = _btsExcel.AddNumberFormatStyle(7, color, _workbook, HorizontalAlignment.Right, normalFont, true);
            dicDefaultStyleRight_Number_colorAsh[10] = _btsExcel.AddNumberFormatStyle(10, color, _workbook, HorizontalAlignment.Right, normalFont, true);

            // Merges columns 1 and 2 of row 1 so %HEADER spans the tag and value columns.
            _btsExcel.MergeCells(sheet, nRowID, nRowID, 1, 2);
            // Merges all 11 columns of row 29, where %BODY is written, so the section title spans
            // the table width.
            _btsExcel.MergeCells(sheet, nHeadlength, nHeadlength, 1, 11);
            //表头信息
            List<string> listLineDate = new List<string>();
            // Merge flags used only for the two rated-accuracy rows. Every other header row passes
            // null.
            bool[] mergeCell = new bool[] { false, true };
            int i2 = nRowID;

            uint[] style = new uint[] { DefaultStyleCenter, DefaultStyleRight };
            listLineDate = new List<string>() { "%HEADER" };
            // i2 is post-incremented on every call, so %HEADER lands on row 1, %DATE on row 2 and
            // so on. The order of these calls is the row order in the file.
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), headerStyle, null);
            // Date and time come from the local clock at export time, not from the calibration
            // data.
            listLineDate = new List<string>() { "%DATE", DateTime.Now.ToString("yyyyMMdd") };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%TIME", DateTime.Now.ToString("HH:mm:ss") };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%FILE_VERSION", _configCali.BtsTitleName };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%TESTER_MAKE", "Bramedor" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%TESTER_MODEL", _configCali.laboratoryConfig.DeviceType };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            // Falls back to an empty value when no box was assigned or its serial number is blank.
            listLineDate = new List<string>() { "%TESTER_SN", (_box != null && !string.IsNullOrWhiteSpace(_box.SerialNumber)) ? _box.SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%SITE_CODE", _configCali.laboratoryConfig.Place };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%TEMPERATURE", string.Format("{0:f1}", _configCali.laboratoryConfig.Temperature) };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            // The same setting is shown with a ‰ sign in the template report, so dividing by 10
            // gives it in percent. For example, 0.5 is written as 0.050.
            listLineDate = new List<string>() { "%RATED_ACCURACY_C", (_configCali.currentPrecisRange / 10d).ToString("f3") };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, mergeCell);
            listLineDate = new List<string>() { "%RATED_ACCURACY_V", (_configCali.voltagePrecisRange / 10d).ToString("f3") };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, mergeCell);
            // Stays 0 when no box is set. HighPrecVer is tested first, so a box with both it and a
            // 24-bit flag reports 16.
            int nBits = 0;
            if(_box!=null)
            {
                if (_box.HighPrecVer)
                    nBits = 16;
                else if (_box.HighPrecision_24 || _box.HighPrecision_24_Compatibility)
                    nBits = 24;
                else
                    nBits = 16;
            }
            // One computed bit count is written for both the ammeter and the voltmeter rows.
            listLineDate = new List<string>() { "%AMMETER_BITS", nBits.ToString() };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%VOLTMETER_BITS", nBits.ToString() };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%ACCREDITATION_BODY", _configCali.laboratoryConfig.AccreditationCommittee };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%CERTIFICATE NUMBER", _configCali.laboratoryConfig.CertificationNumber };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%CALIBRATION_ENTITY", _configCali.laboratoryConfig.CaliEntity };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%OPERATOR", _configCali.laboratoryConfig.CalibrationEngineer };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%AUTO - CALIBRATION_SN", _configCali.laboratoryConfig.CaliSerialNumber };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            // Dereferences _meterCalInfo directly, so the export throws NullReferenceException if
            // meterCalInfo was never assigned.
            listLineDate = new List<string>() { "%METER_SN", _meterCalInfo.AssetNumber };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);

            // Shunts 1 to 5 map to zero-based keys 0 to 4. A missing key writes an empty serial
            // number instead of failing.
            listLineDate = new List<string>() { "%SHUNT_1_SN", _dicResisCalInfo.ContainsKey(0) ? _dicResisCalInfo[0].SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%SHUNT_2_SN", _dicResisCalInfo.ContainsKey(1) ? _dicResisCalInfo[1].SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%SHUNT_3_SN", _dicResisCalInfo.ContainsKey(2) ? _dicResisCalInfo[2].SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%SHUNT_4_SN", _dicResisCalInfo.ContainsKey(3) ? _dicResisCalInfo[3].SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%SHUNT_5_SN", _dicResisCalInfo.ContainsKey(4) ? _dicResisCalInfo[4].SerialNumber : "" };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);

            listLineDate = new List<string>() { "%COMMENT1", _configCali.laboratoryConfig.Note1 };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%COMMENT2", _configCali.laboratoryConfig.Note2 };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);
            listLineDate = new List<string>() { "%COMMENT3", _configCali.laboratoryConfig.Note3 };
            _btsExcel.AddRow(sw, i2++, 2, listLineDate.ToArray(), style, null);


            //数据

            int i = nHeadlength;


            // Returns one style per body column, in column order. Channel, Range and Point get 0
            // decimals, Commanded_Value 4, Measured_Value nCurDigits and Standard_Value nDigits.
            // Standard_total_U is scientific, and the text columns use plain right alignment.
            Func<uint, uint, uint[]> styleRight = (nCurDigits, nDigits) =>
            {
                return new uint[] { DefaultStyleRight, DefaultStyleRight, DefaultStyleRight_Number0, DefaultStyleRight, DefaultStyleRight_Number0, DefaultStyleRight_Number0, dicDefaultStyleRight_Number[4], dicDefaultStyleRight_Number[nCurDigits], DefaultStyleRight, dicDefaultStyleRight_Number[nDigits], DefaultStyleRight_SC };
            };
            // Grey twin of styleRight with the same column positions, chosen for even-numbered
            // rows.
            Func<uint, uint, uint[]> styleRight_color = (nCurDigits, nDigits) =>
            {
                return new uint[] { DefaultStyleRight_colorAsh, DefaultStyleRight_colorAsh, DefaultStyleRight_Number0_colorAsh, DefaultStyleRight_colorAsh, DefaultStyleRight_Number0_colorAsh, DefaultStyleRight_Number0_colorAsh, dicDefaultStyleRight_Number_colorAsh[4], dicDefaultStyleRight_Number_colorAsh[nCurDigits], DefaultStyleRight_colorAsh, dicDefaultStyleRight_Number_colorAsh[nDigits], DefaultStyleRight_SC_colorAsh };
            };
            // One flag per column, in the same order as the style arrays and the 11 column titles.
            bool[] mergeCell_data = new bool[] { false, false, true, false, true, true, true, true, false, true, true };


            listLineDate = new List<string>() { "%BODY" };
            // With i starting at 29, %BODY is row 29, the column titles row 30 and the first data
            // row 31.
            _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), headerStyle, null);

            listLineDate = new List<string>() { "Verify_Type", "VoltsorAmps", "Channel", "Mode", "Range", "Point", "Commanded_Value", "Measured_Value", "Scale", "Standard_Value", "Standard_total_U" };
            _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), headerStyle, null);
            //Export_data_Content1

            if (repetitiveTest)
            {
                // Repetitive mode writes one row per repeated reading instead of one per item, all
                // labelled "Calibration". The previous list is not exported in this mode.
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    for (int ik = 0; ik < date.listshowValue.Count; ik++)
                    {
                        // Readings are paired by index and stop at the shorter list. For example,
                        // 5 shown values with 3 meter values give 3 rows.
                        if (ik >= date.listMeterValue.Count)
                            break;
                        listLineDate = new List<string>();
                        listLineDate.Add("Calibration");
                        // The multiplier type decides both the Amps/Volts label and which
                        // uncertainty branch GetStandardTotalU takes.
                        CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                        listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                        listLineDate.Add(date.caliChl.ChlID.ToString());
                        listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                        // Range and point indices are stored zero-based and written one-based. A
                        // stored nRangeIndex of 0 appears as 1.
                        listLineDate.Add((date.nRangeIndex + 1).ToString());
                        listLineDate.Add((date.precIndex + 1).ToString());

                        //Measured_Value
                        double dMeterValue = date.listMeterValue[ik];
                        //Commanded_Value
                        double dCm = date.SetValue;
                        // The commanded value uses 4 decimals; the measured and standard values
                        // use 7. ExportByCaliTypeDisplayValue adds 3 more for currents in non-raw
                        // templates.
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.listshowValue[ik], 7));
                        //scales
                        listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                        //Standard_value
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                        //standard_toatl_U
                        listLineDate.Add(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm).ToString());

                        // Striping follows the sheet row number, not the item index. Data starts
                        // on odd row 31, so the first row is white and the colour keeps
                        // alternating across all sections.
                        if (i % 2 == 0)
                        {
                            // The EG template gets 10 decimals in the measured column and every
                            // other template gets 7. The standard column always uses 7.
                            _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight_color((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7), mergeCell_data);
                        }
                        else
                        {
                            _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7), mergeCell_data);
                        }
                    }
                }
            }
            else
            {
                //Post-Calibration
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    // Outside repetitive mode, each item gives exactly one row built from its
                    // single ShowValue and MeterValue.
                    listLineDate = new List<string>();
                    listLineDate.Add("Post-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm).ToString());
                    if (i % 2 == 0)
                    {
                        _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight_color((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7)
                            , mergeCell_data);
                    }
                    else
                    {
                        _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7), mergeCell_data);
                    }
                }
                //Pre-Calibration
                foreach (CaliGridDate date in _lastListCaliGridDate)
                {
                    // Same row layout as the post-calibration loop, but from the previous list and
                    // labelled "Pre-Calibration". The row counter i continues, so these rows
                    // follow directly.
                    listLineDate = new List<string>();
                    listLineDate.Add("Pre-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm).ToString());
                    if (i % 2 == 0)
                    {
                        _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight_color((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7)
                            , mergeCell_data);
                    }
                    else
                    {
                        _btsExcel.AddRow(sw, i++, 11, listLineDate.ToArray(), styleRight((uint)(_customExpTemplate == CailEnum.CustomExpTemplate.EG ? 10 : 7), 7), mergeCell_data);
                    }
                }
            }

        }

        /// <summary>
        /// Fills a prepared workbook template instead of building sheets. The report sheet is
        /// filled first, then the appearance sheet, and the whole workbook is written to strPath
        /// once. The caller's list is modified, because points may be removed from it.
        /// </summary>
        public void ExportCaliDebugCali_excel_C(string strPath, List<CaliGridDate> listCaliGridDateTemp)
        {
            XSSFWorkbook workbook = null;
            // The relative name is resolved against the process's current working directory.
            // Opening read-only with FileShare.ReadWrite lets the template be open elsewhere at
            // the same time.
            using (FileStream fileStream = new FileStream(@"C_templet.xlsx", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = new XSSFWorkbook(fileStream);
            }
            // Both fill steps change only the in-memory workbook. Nothing reaches disk until the
            // write below, so a failure in either leaves no output file.
            Export_excel_Experiment_Home(workbook, listCaliGridDateTemp);
            Export_excel_Experiment_ApperCheck(workbook);

            // FileMode.Create replaces any existing file at strPath.
            using (FileStream fileStream = new FileStream(strPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                workbook.Write(fileStream);
                fileStream.Close();
            }
        }

        /// <summary>
        /// GetCell addresses cells with one-based rows and columns, so (5, 8) is Excel cell H5. The
        /// fixed coordinates below must match the template layout.
        /// </summary>
        private void Export_excel_Experiment_Home(XSSFWorkbook workbook, List<CaliGridDate> listCaliGridDateTemp)
        {
            try
            {
                ISheet sheet = workbook.GetSheet("校准报告模板");
                ICell rowCell = null;
                #region 塞入数据-修改
                rowCell = GetCell(sheet, 5, 8);
                rowCell.SetCellValue(_experTemplInfo_C.strReportNo);

                rowCell = GetCell(sheet, 6, 8);
                rowCell.SetCellValue("华辰充放电机");

                rowCell = GetCell(sheet, 7, 8);
                rowCell.SetCellValue(_experTemplInfo_C.strEquipmentNo);

                rowCell = GetCell(sheet, 8, 8);
                rowCell.SetCellValue(_experTemplInfo_C.strModelType);

                rowCell = GetCell(sheet, 9, 8);
                rowCell.SetCellValue("华辰");

                rowCell = GetCell(sheet, 10, 8);
                rowCell.SetCellValue(_experTemplInfo_C.strPosition);

                rowCell = GetCell(sheet, 13, 3);
                rowCell.SetCellValue(_experTemplInfo_C.strCaliDate);

                rowCell = GetCell(sheet, 13, 10);
                rowCell.SetCellValue(_experTemplInfo_C.strExpiryDate );


                rowCell = GetCell(sheet, 16, 3);
                rowCell.SetCellValue(_experTemplInfo_C.strCaliPerson);

                rowCell = GetCell(sheet, 16, 10);
                rowCell.SetCellValue(_experTemplInfo_C.strCheckPerson);

                rowCell = GetCell(sheet, 28, 2);
                rowCell.SetCellValue(_experTemplInfo_C.MultiMeterName);

                rowCell = GetCell(sheet, 28, 4);

                rowCell.SetCellValue(_experTemplInfo_C.MultiMeterNo);

                rowCell = GetCell(sheet, 28, 8);
                rowCell.SetCellValue(_experTemplInfo_C.MultiMeterCertNo);

                rowCell = GetCell(sheet, 28, 10);

                // A blank expiry text clears the cell. Otherwise only the text before the first
                // space is kept, so a value with a trailing time part keeps just its date part.
                if (string.IsNullOrWhiteSpace(_experTemplInfo_C.MultiMeterExpiryDate))
                {
                    rowCell.SetCellValue("");
                }
                else
                {
                    string[] strArray = _experTemplInfo_C.MultiMeterExpiryDate.Split(new char[] { ' ' });
                    rowCell.SetCellValue(strArray[0]);
                }



                rowCell = GetCell(sheet, 29, 2);
                rowCell.SetCellValue(_experTemplInfo_C.CurrSensorName);

                rowCell = GetCell(sheet, 29, 4);
                rowCell.SetCellValue(_experTemplInfo_C.CurrSensorNo);

                rowCell = GetCell(sheet, 29, 8);
                rowCell.SetCellValue(_experTemplInfo_C.CurrSensorCertNo);

                rowCell = GetCell(sheet, 29, 10);

                if (string.IsNullOrWhiteSpace(_experTemplInfo_C.CurrSensorExpiryDate))
                {
                    rowCell.SetCellValue("");
                }
                else
                {
                    // Same first-space trimming as the meter expiry cell above.
                    string[] strArray = _experTemplInfo_C.CurrSensorExpiryDate.Split(new char[] { ' ' });
                    rowCell.SetCellValue(strArray[0]);
                }


                rowCell = GetCell(sheet, 35, 2);
                rowCell.SetCellValue(_experTemplInfo_C.strPosition);

                // The configured precision ranges are shown as per-mille limits. The same numbers
                // are divided by 10 in the Excel, text and CSV headers.
                string strVoltPrec = string.Format("电压精度值：≤±{0}‰", _configCali.voltagePrecisRange);
                string strCurrPrec = string.Format("电流精度值：≤±{0}‰", _configCali.currentPrecisRange);

                rowCell = GetCell(sheet, 43, 2);
                rowCell.SetCellValue(strVoltPrec);

                rowCell = GetCell(sheet, 44, 2);
                rowCell.SetCellValue(strCurrPrec);

                #endregion

                // The first row's box is used for every range lookup below. An empty list throws
                // ArgumentOutOfRangeException here, which the catch block logs and rethrows.
                CailBox box = listCaliGridDateTemp[0].caliChl.Box;

                List<double> listMeterValue_ALDETOR_CV = new List<double>();
                List<double> listMeterValue_ALDETOR_CC = new List<double>();
                List<double> listshowValue_ALDETOR_CV = new List<double>();
                List<double> listshowValue_ALDETOR_CC = new List<double>();

                // Each of the four lists is replaced by a row's list whenever that row's list is
                // non-empty. Each one ends up as the list of the last row that had such readings,
                // chosen independently.
                for (int i = 0; i < listCaliGridDateTemp.Count; i++)
                {
                    if (listCaliGridDateTemp[i].listMeterValue_ALDETOR_CV.Count != 0)
                        listMeterValue_ALDETOR_CV = listCaliGridDateTemp[i].listMeterValue_ALDETOR_CV;
                    if (listCaliGridDateTemp[i].listMeterValue_ALDETOR_CC.Count != 0)
                        listMeterValue_ALDETOR_CC = listCaliGridDateTemp[i].listMeterValue_ALDETOR_CC;

                    if (listCaliGridDateTemp[i].listshowValue_ALDETOR_CV.Count != 0)                       
                        listshowValue_ALDETOR_CV = listCaliGridDateTemp[i].listshowValue_ALDETOR_CV;
                    if (listCaliGridDateTemp[i].listshowValue_ALDETOR_CC.Count != 0)
                        listshowValue_ALDETOR_CC = listCaliGridDateTemp[i].listshowValue_ALDETOR_CC;
                }
                List<double> dAjustValue = new List<double>();
                // taskID keeps its default of 1, so only the global precision point settings are
                // consulted. The lookup uses range 0 with type 17.
                GetAdjustPrec(_configCali, box, 0, 17, out dAjustValue);

                //判断是否精度点里包含最大电压量程点
                double rangeValue = BoxCalc.GetBoxMaxVoltRangeVal(box);
                // Uses exact double equality on both checks. When the selected points lack the
                // box's maximum, only the first row of type 17 with exactly that SetValue is
                // removed from the caller's list.
                if (!dAjustValue.Contains(rangeValue))
                {
                    List<CaliGridDate> dataNew = listCaliGridDateTemp.Where(f => f.byCaliType == 17 && f.SetValue == rangeValue).ToList();
                    if (dataNew.Count > 0)
                    {
                        listCaliGridDateTemp.Remove(dataNew[0]);
                    }
                }

                // Uses the last current range (CCRangeHigh.Count - 1) with type 18. The same
                // exact-match removal follows for the maximum current value.
                GetAdjustPrec(_configCali, box, box.CCRangeHigh.Count - 1, 18, out dAjustValue);

                //判断是否精度点里包含最大电流量程点
                rangeValue = BoxCalc.GetBoxMaxCurrRangeVal(box);
                if (!dAjustValue.Contains(rangeValue))
                {
                    List<CaliGridDate> dataNew = listCaliGridDateTemp.Where(f => f.byCaliType == 18 && f.SetValue == rangeValue).ToList();
                    if (dataNew.Count > 0)
                    {
                        listCaliGridDateTemp.Remove(dataNew[0]);
                    }
                }


                // Taken after the removals. It sets how many table rows are filled and how far
                // later template rows move up.
                int count = listCaliGridDateTemp.Count;

                for (int i = 0; i < listCaliGridDateTemp.Count(); i++)
                {
                    // The result table starts at template row 51, so item i goes to row 51 + i.
                    rowCell = GetCell(sheet, 51 + i, 2);
                    rowCell.SetCellValue(listCaliGridDateTemp[i].ChlID.ToString());
                    rowCell = GetCell(sheet, 51 + i, 3);
                    rowCell.SetCellValue(listCaliGridDateTemp[i].nRangeVal.ToString());
                    rowCell = GetCell(sheet, 51 + i, 4);
                    rowCell.SetCellValue(StepTypeText(listCaliGridDateTemp[i].RowType));

                    rowCell = GetCell(sheet, 51 + i, 5);//SetValue
                    //setValue由百分比转换为 实际值
                    rowCell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue).ToString("f4"));
                    rowCell = GetCell(sheet, 51 + i, 6);
                    //MeterValue(示值）由百分比转换为 实际值
                    rowCell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].MeterValue).ToString("f6"));
                    rowCell = GetCell(sheet, 51 + i, 7);
                    //误差值示值的误差值，根据设定值和设备值计算的误差。
                    rowCell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[i])).ToString("f6"));
                    //示值误差及器具误差保留6位小数。
                    string strAllowDeviation = (CaliCallMethod.GetCaliTypePrecisRange(_configCali, listCaliGridDateTemp[i].byCaliType) * GetRangeValue(box, listCaliGridDateTemp[i].nRangeIndex, listCaliGridDateTemp[i].byCaliType) / 1000).ToString();

                    // The allowance is the per-mille precision range times the range in A or V,
                    // divided by 1000. For example, 0.5 ‰ on a 100 A range gives 0.05. It is
                    // written with default formatting.
                    rowCell = GetCell(sheet, 51 + i, 8);
                    rowCell.SetCellValue(strAllowDeviation);
                    // CellRangeAddress is zero-based, so row 50 + i is the same row as GetCell's
                    // 51 + i. Columns 7 to 8 are one-based columns 8 and 9, joining the allowance
                    // cell with its right neighbour.
                    sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(50 + i, 50 + i, 7, 8));
                    rowCell.CellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.CenterSelection;

                    // A row whose bError flag is set is reported FAIL; every other row is PASS.
                    string strResult = listCaliGridDateTemp[i].bError ? "FAIL" : "PASS";
                    rowCell = GetCell(sheet, 51 + i, 10); ;
                    rowCell.SetCellValue(strResult);
                }
               
                // The template reserves 500 table rows, zero-based indexes 50 to 549. Each
                // ShiftRows moves everything below index j up one row, overwriting j. Working
                // upward from 549 to 50 + count deletes 500 - count rows; with count 20 that
                // removes indexes 70 to 549, 480 rows.
                for (int j = 549; j >= 50 + count; j--)
                {
                    sheet.ShiftRows(j + 1, sheet.LastRowNum, -1);
                }

                // count is passed on so the uncertainty block can locate template rows that have
                // moved up by the deleted amount.
                Export_excel_Experiment_Uncertainity(sheet, count, listMeterValue_ALDETOR_CV, listMeterValue_ALDETOR_CC, listshowValue_ALDETOR_CV, listshowValue_ALDETOR_CC);
            }
            catch (Exception ex)
            {
                // The full exception text is logged. The bare throw then rethrows it with its
                // original stack trace, so ExportCaliDebugCali_excel_C writes no file.
                LogNC.LogErr("Export_excel_Experiment_Home Exception:" + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Fills listAdjustValue with the precision points for one range and calibration type and
        /// returns whether any rule applied. Returns false, with an empty list, when the selection
        /// type matches neither Default nor Custom.
        /// </summary>
        public bool GetAdjustPrec(CaliSystemConfig configCali,CailBox box, int nRangeIndex, byte byCaliType,out List<double> listAdjustValue, int taskID = 1)
        {
            listAdjustValue = new List<double>();
            bool res = false;
            // Any taskID other than 1 first looks for a task-specific setting, using the first
            // entry whose TaskId matches.
            if (taskID!=1)
            {
                List<SubPrecisionPoint> listSelects = configCali.listSubPrecisionPointCustom.Where(f => f.TaskId == taskID).ToList();
                // A task entry marked IsDefault, or no matching entry, falls through to the global
                // selection below.
                if (listSelects.Count>0 && !listSelects[0].IsDefault)
                {
                    if (listSelects[0].precisionSelectType == CailEnum.SelectType.Default)
                    {
                        //自动
                        res = GetAdjustPrecValue(box, nRangeIndex, byCaliType, ref listAdjustValue);

                    }
                    else if (listSelects[0].precisionSelectType == CailEnum.SelectType.Custom)
                    {
                        //自定义

                        res = GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, ref listAdjustValue, taskID);
                    }
                    // Returns here even when the task's selection type is neither value, so the
                    // global settings are not tried in that case.
                    return res;
                }

                
            }
            // Global selection: Default builds fixed percentages of the range, and Custom reads
            // the configured point list.
            if (configCali.precisionSelectType == CailEnum.SelectType.Default)
            {
                //自动
                res = GetAdjustPrecValue(box, nRangeIndex, byCaliType, ref listAdjustValue);

            }
            else if (configCali.precisionSelectType == CailEnum.SelectType.Custom)
            {
                //自定义

                res = GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, ref listAdjustValue, 0);
            }
            return res;
        }

        /// <summary>
        /// 获取自动校准点
        /// </summary>
        /// <returns></returns>
        private bool GetAdjustPrecValue(CailBox box, int nRangeIndex, byte byCaliType, ref List<double> listAdjustValue)
        {
            // The full-scale value for this range and type comes from BoxCalc. The points are
            // fractions of it.
            double dMaxVal = BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);

            // Always five points, at 7, 20, 45, 70 and 100 percent. A maximum of 5 gives 0.35, 1,
            // 2.25, 3.5 and 5.
            double[] dP = new double[5] { 7, 20, 45, 70, 100 };
            for (int j = 0; j < dP.Length; j++)
            {
                listAdjustValue.Add(dMaxVal * dP[j] / 100);
            }

            // Always succeeds, appending after any values already in the list.
            return true;
        }

        /// <summary>
        /// 获取自定义精度值
        /// </summary>
        /// <param name="listAdjustValue"></param>
        /// <returns></returns>
        private bool GetAdjustPrecValueCustom(CaliSystemConfig _configCali, CailBox box, int nRangeIndex, byte byCaliType, ref List<double> listAdjustValue ,int taskID)
        {
            // For any taskID other than 1, the first matching sub-entry's list and value mode are
            // used, whatever its IsDefault flag. With no match, the global list is used.
            if (taskID!=1)
            {
                List<SubPrecisionPoint> listSelects = _configCali.listSubPrecisionPointCustom.Where(f => f.TaskId == taskID).ToList();
                if (listSelects.Count > 0)
                {
                    if (!GetAdjustPrecValueCustomFromConfig(listSelects[0].listPrecisionPointCustom, listSelects[0].precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, ref listAdjustValue))
                        return false;
                   return true;
                }
            }

            if (!GetAdjustPrecValueCustomFromConfig(_configCali.listPrecisionPointCustom, _configCali.precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, ref listAdjustValue))
                return false;

            return true;
        }

        private bool GetAdjustPrecValueCustomFromConfig(List<PrecisionPoint> listPrecisionPointCustom, CailEnum.SelectValueWay precisionSelectValueWayCustom, CailBox box, int nRangeIndex, byte byCaliType, ref List<double> listAdjustValue)
        {
            CaliType.eStepType eType = CaliType.GetType(byCaliType);
            // The configured points carry one-based range IDs, so zero-based index 0 matches
            // nRangeID 1. Only selected points of the same step type count.
            List<PrecisionPoint> listIsSelectPrecision = listPrecisionPointCustom.Where(
                f => f.CaliStepType == eType && f.IsSelect && f.nRangeID == (nRangeIndex + 1)).ToList();

            // With nothing selected for this range and type, it returns false and leaves the list
            // untouched.
            if (listIsSelectPrecision.Count < 1)
                return false;

            // Proportion mode treats dProportion as a percent of full scale. For example, 50 on a
            // range of 10 gives 5.
            if (precisionSelectValueWayCustom == CailEnum.SelectValueWay.Proportion)
            {
                double dMaxVal = BoxCalc.GetRangeVal(box, nRangeIndex, byCaliType);

                foreach (var item in listIsSelectPrecision)
                {
                    listAdjustValue.Add(dMaxVal * item.dProportion / 100);
                }
            }
            else if (precisionSelectValueWayCustom == CailEnum.SelectValueWay.Value)
            {
                // Value mode converts the entered numbers to base units, reading currents as mA
                // and voltages as V.
                CailEnum.MultType nMultType = CaliType.GetMultType(byCaliType);

                foreach (PrecisionPoint item in listIsSelectPrecision)
                {
                    if (nMultType == CailEnum.MultType.Current)
                    {
                        listAdjustValue.Add(SystemUnit.ToBaseValue(item.dValue, Common.Unit.UnitIndex.Ma));
                    }
                    else
                    {
                        //电压单位暂用 V
                        listAdjustValue.Add(SystemUnit.ToBaseValue(item.dValue, Common.Unit.UnitIndex.V));
                    }
                }
            }
            else
            {
                // Any other value mode returns false without adding points.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the uncertainty section below the result table and adds two formulas. Every
        /// template row number is reduced by n because the rows deleted earlier pulled this section
        /// up.
        /// </summary>
        private void Export_excel_Experiment_Uncertainity(ISheet sheet, int count, List<double> listMeterValue_ALDETOR_CV, List<double> listMeterValue_ALDETOR_CC, List<double> listshowValue_ALDETOR_CV, List<double> listshowValue_ALDETOR_CC)
        {
            // n equals the number of rows deleted, 500 - count. A template row R now sits at R -
            // n; with count 20, n is 480 and template row 558 becomes row 78.
            int n = 500 - count;
            #region【填写不确定度数据】
            ICell rowCell = null;

            #region【软件及数字万用表不确定度】

            //电流不确定度评估

            //标称值 4
            rowCell = GetCell(sheet, 558 - n, 4);
            // Column 4 (D) of template row 558, the same row whose column L receives the current
            // range.
            rowCell.SetCellValue(_experTemplInfo_C.CurrStandards_A);
            //测量允差 12
            rowCell = GetCell(sheet, 556 - n, 12);
            // Allowances go to column L: current on template row 556, voltage on row 557. The
            // formulas read these rows.
            rowCell.SetCellValue(_experTemplInfo_C.CurrMPEV_A);
            rowCell = GetCell(sheet, 557 - n, 12);
            rowCell.SetCellValue(_experTemplInfo_C.VoltMPEV_V);
            //被测件量程12
            rowCell = GetCell(sheet, 558 - n, 12);
            rowCell.SetCellValue(_experTemplInfo_C.CurrRange_A);


            // Each repeated current reading goes one cell to the right on template row 564,
            // starting at column C. The formulas take STDEV over C to L, which spans 10 cells.
            for (int i = 0; i < listMeterValue_ALDETOR_CC.Count; i++)
            {
                rowCell = GetCell(sheet, 564 - n, 3 + i);
                rowCell.SetCellValue(SystemUnit.ToDisplayValue(listMeterValue_ALDETOR_CC[i], Common.Unit.UnitIndex.A));
            }
            // Voltage readings go on template row 565 in the same way.
            for (int i = 0; i < listMeterValue_ALDETOR_CV.Count; i++)
            {
                rowCell = GetCell(sheet, 565 - n, 3 + i);
               rowCell.SetCellValue(SystemUnit.ToDisplayValue(listMeterValue_ALDETOR_CV[i], Common.Unit.UnitIndex.V));

            }


            // Shown values go on template rows 570 (current) and 571 (voltage), starting at column
            // C.
            for (int i = 0; i < listshowValue_ALDETOR_CC.Count; i++)
            {
                rowCell = GetCell(sheet, 570 - n, 3 + i);
                rowCell.SetCellValue(SystemUnit.ToDisplayValue(listshowValue_ALDETOR_CC[i], Common.Unit.UnitIndex.A));
            }
            for (int i = 0; i < listshowValue_ALDETOR_CV.Count; i++)
            {
                rowCell = GetCell(sheet, 571 - n, 3 + i);
                rowCell.SetCellValue(SystemUnit.ToDisplayValue(listshowValue_ALDETOR_CV[i],Common.Unit.UnitIndex.V));
            }
            //测量
            rowCell = GetCell(sheet, 575 - n,  8);
            // The row numbers are one-based, like GetCell's, so the references point at the cells
            // written above. With n = 480 this gives D76, C84:L84, L76, C90:L90 and L78.
            string  str = string.Format("2*SQRT((D{0}/SQRT(3)+STDEV(C{1}:L{2}))^2+(L{3}/SQRT(3)+STDEV(C{4}:L{5}))^2)/L{6}", 556 - n, 564 - n, 564 - n, 556 - n, 570 - n, 570 - n, 558 - n);
            rowCell.SetCellFormula(str);
            //电压
            rowCell = GetCell(sheet, 577 - n, 8);
            // Voltage uses the same expression on template rows 557, 565 and 571, divided by
            // column L of template row 559.
            string strVolt = string.Format("2*SQRT((D{0}/SQRT(3)+STDEV(C{1}:L{2}))^2+(L{3}/SQRT(3)+STDEV(C{4}:L{5}))^2)/L{6}", 557 - n, 565 - n, 565 - n, 557 - n, 571 - n, 571 - n, 559 - n);
            rowCell.SetCellFormula(strVolt);
            #endregion
            #endregion
            // NPOI stores formulas without evaluating them. This flag makes the spreadsheet
            // application recalculate them when the file is opened.
            sheet.ForceFormulaRecalculation = true;
        }

        /// <summary>
        /// Fills the appearance-check sheet from _experTemplInfo_C. Here strCaliDate is used as a
        /// DateTime, split into year, month and day for the date cell.
        /// </summary>
        private void Export_excel_Experiment_ApperCheck(XSSFWorkbook workbook)
        {
            ISheet sheet = workbook.GetSheet("外观检查项");

            ICell rowCell = GetCell(sheet, 3, 7);
            string strCaliDate = string.Format("{0}  年  {1}  月 {2} 日", _experTemplInfo_C.strCaliDate.Year, _experTemplInfo_C.strCaliDate.Month, _experTemplInfo_C.strCaliDate.Day);
            rowCell.SetCellValue(strCaliDate);

            // ToShortDateString follows the current thread culture, so the date text in this line
            // depends on regional settings.
            string strCaliTable = string.Format("设备类型：    华辰充放电机                           设备型号：{0}                                    设备编号：{1}                        校准日期：{2}", _experTemplInfo_C.strModelType, _experTemplInfo_C.strEquipmentNo, _experTemplInfo_C.strCaliDate.ToShortDateString());
            rowCell = GetCell(sheet, 4, 2);
            rowCell.SetCellValue(strCaliTable);
            string strCaliCheakTD = string.Format("校准人员：{0}                                                                  确认人：{1}", _experTemplInfo_C.strCaliPerson, _experTemplInfo_C.strCheckPerson);
            rowCell = GetCell(sheet, 19, 2);
            rowCell.SetCellValue(strCaliCheakTD);
        }


        /// <summary>
        /// Maps a step type to its column label. Step types not listed return an empty string.
        /// </summary>
        private string StepTypeText(CaliType.eStepType type)
        {
            string strTitle = string.Empty;
            switch (type)
            {
                case CaliType.eStepType.CC:
                    strTitle = "CC(A)";
                    break;
                case CaliType.eStepType.CV:
                    strTitle = "CV(V)";
                    break;
                case CaliType.eStepType.DC:
                    strTitle = "DC(A)";
                    break;
                case CaliType.eStepType.DV:
                    strTitle = "DV(V)";
                    break;
                case CaliType.eStepType.AuxDV:
                    strTitle = "AuxDV(V)";
                    break;
                case CaliType.eStepType.AuxTemperature:
                    strTitle = "AuxTemp(℃)";
                    break;
                case CaliType.eStepType.ResCV:
                    strTitle = "ResCV(V)";
                    break;
                case CaliType.eStepType.ResDV:
                    strTitle = "ResDV(V)";
                    break;
            }
            return strTitle;
        }

        /// <summary>
        /// 获取量程
        /// </summary>
        /// <param name="rangeIndex"></param>
        /// <returns></returns>
        public double GetRangeValue(CailBox box, int rangeIndex, byte byCaliType)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Current)
            {
               return SystemUnit.ToDisplayValue(BoxCalc.GetBoxCurrRangeVal(box, rangeIndex), Common.Unit.UnitIndex.A);                
            }
            return SystemUnit.ToDisplayValue(BoxCalc.GetBoxVoltRangeVal(box, rangeIndex), Common.Unit.UnitIndex.V);
         
        }

        /// <summary>
        /// 获取当前列
        /// </summary>
        /// <param name="sheet">当前表</param>
        /// <param name="nRowID">当前行ID</param>
        /// <param name="nColID">当前列ID</param>
        /// <returns></returns>
        private ICell GetCell(ISheet sheet, int nRowID, int nColID)
        {
            ///判断行：行从0开始计算
            IRow row = sheet.GetRow(nRowID - 1);
            // Rows and cells are created only when missing. Writes into blank template areas
            // therefore work, and existing cells keep their template formatting.
            if (row == null)
            {
                row = sheet.CreateRow(nRowID - 1);
            }

            ///判断单元格：行从0开始计算
            ICell cate = row.GetCell(nColID - 1);
            if (cate == null)
            {
                cate = row.CreateCell(nColID - 1);
            }

            return cate;
        }

        /// <summary>
        /// Formats the Scale column. Current ranges are in amps for the EG template and in mA
        /// otherwise, so a 10 A range is written as 10000 in mA. Voltage ranges are always in V.
        /// </summary>
        private string GetRangeValue(byte byCaliType, CailBox box, int nRange)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Current)
            {
                double val = BoxCalc.GetBoxCurrRangeVal(box, nRange);
                // Only the EG template switches the current unit to amps; every other template,
                // including raw, uses mA.
                if (_customExpTemplate == CailEnum.CustomExpTemplate.EG)
                {
                  
                    double i = SystemUnit.ToDisplayValue(val, Common.Unit.UnitIndex.A);
                   
                    // string.Format with "{0}" uses default double formatting, so no fixed decimal
                    // count is applied.
                    return string.Format("{0}", i);
                }
                else
                {
                    double i = SystemUnit.ToDisplayValue(val, Common.Unit.UnitIndex.Ma);
                    return string.Format("{0}", i);
                }
               
            }
            else
            {
                double i = SystemUnit.ToDisplayValue(BoxCalc.GetBoxVoltRangeVal(box, nRange), Common.Unit.UnitIndex.V);
                return string.Format("{0}", i);

            }
        }
        /// <summary>
        /// Converts a stored value for display and fixes its decimals. The raw template uses
        /// decimalPoint as given, so 7 gives "f7".
        /// </summary>
        private string ExportByCaliTypeDisplayValue(byte type, double value, int decimalPoint)
        {
            if (_customExpTemplate == CailEnum.CustomExpTemplate.BramedorRawTemplate)
            {
                double res = CaliType.byCaliTypeDisplayValue(type, value);
                return res.ToString(string.Format("f{0}", decimalPoint));
            }
            else
            {
                // Non-raw templates use the _A conversion and add three decimals for currents, so
                // a measured current with decimalPoint 7 is formatted "f10".
                double res = CaliType.byCaliTypeDisplayValue_A(type, value);
                if (CaliType.GetMultType(type) == CailEnum.MultType.Current)
                    return res.ToString(string.Format("f{0}", decimalPoint + 3));
                else
                    return res.ToString(string.Format("f{0}", decimalPoint));
            }
        }

        /// <summary>
        /// Computes the expanded uncertainty for one reading. Voltage rows go through the meter
        /// model alone, and all other types combine the meter and shunt models for the row's range
        /// index.
        /// </summary>
        private double GetStandardTotalU(CailEnum.MultType type, int nRangeIndex, double dMeterValue, double dSetValue)
        {
            //修正后 用类型区分，不要用差值来区分校准类型（电阻和电流），因为差值可能是0，小于最小分辨率的值，那么差值为0
            double M = Math.Abs(dMeterValue);
            // Both values are taken as absolute, so the sign of the set or measured value does not
            // change the result.
            double S = Math.Abs(dSetValue);
            if (type == CailEnum.MultType.Voltage)
            {
                double dtDigitalMeterValue = SystemUnit.ToDisplayValue(M, Common.Unit.UnitIndex.V);
                // The set and measured values are converted to volts before the meter uncertainty
                // configuration is built from them.
                MSA.MultUncerConfig muCfg = ExpUncertainty.GetmuConfig(SystemUnit.ToDisplayValue(S, Common.Unit.UnitIndex.V), _configCali, _digitalMeterDevInfo, _meterCalInfo
                    , dtDigitalMeterValue);
                MSA.MultUncer mu = new MSA.MultUncer();
                mu.Calculate(muCfg);

                return mu.dExtendedUncertainty;
            }
            else//Resistance
            {
                // Requires both shunt dictionaries to hold the row's zero-based range index.
                // Otherwise the method falls through to the fixed return value at its end.
                if (_dicResisDevInfo.ContainsKey(nRangeIndex) && _dicResisCalInfo.ContainsKey(nRangeIndex))
                {
                    ResisDevInfo resisDevInfo = _dicResisDevInfo[nRangeIndex];
                    ResisCalInfo resisCalInfo = _dicResisCalInfo[nRangeIndex];

                    double dtResisMeasureValue = SystemUnit.ToDisplayValue(M, Common.Unit.UnitIndex.A);
                    // The measured current in A times the shunt resistance gives the value the
                    // meter saw across the shunt. For example, 2 A with MeasureR 0.001 gives
                    // 0.002.
                    double dtResisStdValue = dtResisMeasureValue * resisCalInfo.MeasureR;

                    // The set value is scaled by the same MeasureR, so the meter model receives
                    // both values on the shunt side.
                    MSA.MultUncerConfig muCfg = ExpUncertainty.GetmuConfig(SystemUnit.ToDisplayValue(S, Common.Unit.UnitIndex.V) * resisCalInfo.MeasureR, _configCali, _digitalMeterDevInfo, _meterCalInfo
                        , dtResisStdValue);
                    MSA.ShuntUncerConfig suCfg = ExpUncertainty.GetsuConfig(dtResisMeasureValue, _configCali, resisDevInfo, resisCalInfo);

                    MSA.CurrentUncer cu = new MSA.CurrentUncer();
                    // The current model combines the meter and shunt configurations with the
                    // shunt's range to produce the expanded uncertainty.
                    cu.Calculate(muCfg, suCfg, resisCalInfo.Range);

                    return cu.dExtendedUncertainty;
                }

            }
            // Returned when a non-voltage row has no shunt data for its range. The value is then
            // written into the Standard_total_U column as it is.
            return -999999999;
        }

        /// <summary>
        /// Writes the same header and body as the Excel export as a fixed-width text file. The
        /// lists go into the shared fields because WriteTxtContent reads them there.
        /// </summary>
        public void ExportCaliDebugCali_Txt(string strPath, List<CaliGridDate> listCaliGridDate, List<CaliGridDate> lastListCaliGridDate)
        {
            _listCaliGridDate = listCaliGridDate;
            _lastListCaliGridDate = lastListCaliGridDate;

            // FileMode.Create replaces any existing file. The explicit Flush pushes buffered text
            // to the stream before both objects are disposed.
            using (FileStream fs = new FileStream(strPath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    WriteTxtContent(sw);
                    sw.Flush();
                }
            }


        }
        /// <summary>
        /// Writes the same tags in the same order as ExportVerificationData, as padded text lines.
        /// Standard_total_U is formatted with ValueValidate.ScientificCountingMethod instead of a
        /// plain ToString.
        /// </summary>
        private void WriteTxtContent(StreamWriter sw)
        {
            //列ID表格编号
            List<string> listLineDate = new List<string>();
            // The section markers are indented with six tab characters instead of being padded
            // like the field lines.
            sw.WriteLine("\t\t\t\t\t\t%HEADER");
            listLineDate = new List<string>() { "%DATE", DateTime.Now.ToString("yyyyMMdd") };
            WriteHEAD(sw, listLineDate, 4);
            listLineDate = new List<string>() { "%TIME", DateTime.Now.ToString("HH:mm:ss") };
            WriteHEAD(sw, listLineDate, 4);
            listLineDate = new List<string>() { "%FILE_VERSION", _configCali.BtsTitleName };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%TESTER_MAKE", "Bramedor" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%TESTER_MODEL", _configCali.laboratoryConfig.DeviceType };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%TESTER_SN", (_box != null && !string.IsNullOrWhiteSpace(_box.SerialNumber)) ? _box.SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%SITE_CODE", _configCali.laboratoryConfig.Place };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%TEMPERATURE", string.Format("{0:f1}", _configCali.laboratoryConfig.Temperature) };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%RATED_ACCURACY_C", (_configCali.currentPrecisRange / 10d).ToString("f3") };
            WriteHEAD(sw, listLineDate, 2);
            listLineDate = new List<string>() { "%RATED_ACCURACY_V", (_configCali.voltagePrecisRange / 10d).ToString("f3") };
            WriteHEAD(sw, listLineDate, 2);
            // Same bit-count rule as the Excel header: 0 without a box, 16 when HighPrecVer is
            // set, 24 for the two 24-bit flags, otherwise 16.
            int nBits = 0;
            if (_box != null)
            {
                if (_box.HighPrecVer)
                    nBits = 16;
                else if (_box.HighPrecision_24 || _box.HighPrecision_24_Compatibility)
                    nBits = 24;
                else
                    nBits = 16;
            }
            listLineDate = new List<string>() { "%AMMETER_BITS", nBits.ToString() };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%VOLTMETER_BITS", nBits.ToString() };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%ACCREDITATION_BODY", _configCali.laboratoryConfig.AccreditationCommittee };
            WriteHEAD(sw, listLineDate, 2);
            listLineDate = new List<string>() { "%CERTIFICATE NUMBER", _configCali.laboratoryConfig.CertificationNumber };
            WriteHEAD(sw, listLineDate, 2);
            listLineDate = new List<string>() { "%CALIBRATION_ENTITY", _configCali.laboratoryConfig.CaliEntity };
            WriteHEAD(sw, listLineDate, 2);
            listLineDate = new List<string>() { "%OPERATOR", _configCali.laboratoryConfig.CalibrationEngineer };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%AUTO - CALIBRATION_SN", _configCali.laboratoryConfig.CaliSerialNumber };
            WriteHEAD(sw, listLineDate, 2);
            listLineDate = new List<string>() { "%METER_SN", _meterCalInfo.AssetNumber };
            WriteHEAD(sw, listLineDate, 3);

            listLineDate = new List<string>() { "%SHUNT_1_SN", _dicResisCalInfo.ContainsKey(0) ? _dicResisCalInfo[0].SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%SHUNT_2_SN", _dicResisCalInfo.ContainsKey(1) ? _dicResisCalInfo[1].SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%SHUNT_3_SN", _dicResisCalInfo.ContainsKey(2) ? _dicResisCalInfo[2].SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%SHUNT_4_SN", _dicResisCalInfo.ContainsKey(3) ? _dicResisCalInfo[3].SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%SHUNT_5_SN", _dicResisCalInfo.ContainsKey(4) ? _dicResisCalInfo[4].SerialNumber : "" };
            WriteHEAD(sw, listLineDate, 3);

            listLineDate = new List<string>() { "%COMMENT1", _configCali.laboratoryConfig.Note1 };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%COMMENT2", _configCali.laboratoryConfig.Note2 };
            WriteHEAD(sw, listLineDate, 3);
            listLineDate = new List<string>() { "%COMMENT3", _configCali.laboratoryConfig.Note3 };
            WriteHEAD(sw, listLineDate, 3);

            // Two empty lines separate the header block from the %BODY marker.
            sw.WriteLine("");
            sw.WriteLine("");

            sw.WriteLine("\t\t\t\t\t\t%BODY");
            listLineDate = new List<string>() { "Verify_Type", "VoltsorAmps", "Channel", "Mode", "Range", "Point", "Commanded_Value", "Measured_Value", "Scale", "Standard_Value", "Standard_total_U" };
            // The column titles go through the same padding as data rows, so titles and values
            // line up.
            WriteBODY_Content(sw, listLineDate);



            //数据
            if (repetitiveTest)
            {
                // Repetitive mode writes one "Calibration" line per paired reading, stopping at
                // the shorter list, as in the Excel export.
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    for (int ik = 0; ik < date.listshowValue.Count; ik++)
                    {
                        if (ik >= date.listMeterValue.Count)
                            break;
                        listLineDate = new List<string>();
                        listLineDate.Add("Calibration");
                        CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                        listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                        listLineDate.Add(date.caliChl.ChlID.ToString());
                        listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                        listLineDate.Add((date.nRangeIndex + 1).ToString());
                        listLineDate.Add((date.precIndex + 1).ToString());

                        //Measured_Value
                        double dMeterValue = date.listMeterValue[ik];
                        //Commanded_Value
                        double dCm = date.SetValue;
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.listshowValue[ik], 7));
                        //scales
                        listLineDate.Add(GetRangeValue(date.byCaliType,date.caliChl.Box, date.nRangeIndex));
                        //Standard_value
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                        //standard_toatl_U
                        listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));

                        WriteBODY_Content(sw, listLineDate);

                    }
                }
            }
            else
            {
                //Post-Calibration
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    // Non-repetitive mode writes post-calibration lines first and pre-calibration
                    // lines after them, one per item.
                    listLineDate = new List<string>();
                    listLineDate.Add("Post-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));

                    WriteBODY_Content(sw, listLineDate);

                }
                //Pre-Calibration
                foreach (CaliGridDate date in _lastListCaliGridDate)
                {
                    listLineDate = new List<string>();
                    listLineDate.Add("Pre-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));
                    WriteBODY_Content(sw, listLineDate);

                }
            }
        }

        /// <summary>
        /// Left-aligns each item in a 25-character field. Longer items are not cut, so they push
        /// the following text to the right.
        /// </summary>
        private void WriteHEAD(StreamWriter sw, List<string> listStr, int ntCount = 3)
        {
            string strLineDate = "";
            for (int i = 0; i < listStr.Count; i++)
            {
                strLineDate = strLineDate + string.Format("{0,-25}", listStr[i]);
            }
            sw.WriteLine(strLineDate);
        }
        /// <summary>
        /// Pads each body column to a fixed width: 20 for column 0, 15 for columns 1 and 3, 10 for
        /// columns 2, 4, 5 and 8, and 20 for the rest. Strings ignore the :D specifier, so only the
        /// width applies.
        /// </summary>
        private void WriteBODY_Content(StreamWriter sw, List<string> listStr)
        {
            string strLineDate = "";
            for (int i = 0; i < listStr.Count; i++)
            {
                if (i == 0)
                {
                    strLineDate += string.Format("{0,-20:D}", listStr[i]);
                    continue;
                }
                if (i == 1 || i == 3)
                {
                    strLineDate += string.Format("{0,-15:D}", listStr[i]);
                    continue;
                }
                if (i == 2 || i == 4 || i == 5 || i == 8)
                {
                    strLineDate += string.Format("{0,-10:D}", listStr[i]);
                    continue;
                }

                strLineDate += string.Format("{0,-20:D}", listStr[i]);
            }
            sw.WriteLine(strLineDate);
        }


        /// <summary>
        /// Writes the same header and body as the Excel export into a CSV file. Cells are set by
        /// row and column on CsvStreamWriter and written to disk by Save.
        /// </summary>
        public void ExportCaliDebugCali_csv(string strPath, List<CaliGridDate> listCaliGridDate, List<CaliGridDate> lastListCaliGridDate)
        {
            _listCaliGridDate = listCaliGridDate;
            _lastListCaliGridDate = lastListCaliGridDate;

            CsvStreamWriter csv = new CsvStreamWriter(strPath);
            WriteCsvContent(csv);
            csv.Save(false);
        }

        private void WriteCsvContent(CsvStreamWriter csv)
        {
            //列ID表格编号
            List<string> listLineDate = new List<string>();
            // ntCount is the one-based CSV row, advanced by WriteCsv after each line, so the row
            // layout matches the Excel sheet.
            int ntCount = 1;
            // %HEADER sits alone in row 1, column 1. The tagged fields follow from row 2.
            csv[ntCount, 1] = "%HEADER";
            ntCount++;
            listLineDate = new List<string>() { "%DATE", DateTime.Now.ToString("yyyyMMdd") };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%TIME", DateTime.Now.ToString("HH:mm:ss") };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%FILE_VERSION", _configCali.BtsTitleName };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%TESTER_MAKE", "Bramedor" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%TESTER_MODEL", _configCali.laboratoryConfig.DeviceType };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%TESTER_SN", (_box != null && !string.IsNullOrWhiteSpace(_box.SerialNumber)) ? _box.SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%SITE_CODE", _configCali.laboratoryConfig.Place };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%TEMPERATURE", string.Format("{0:f1}", _configCali.laboratoryConfig.Temperature) };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%RATED_ACCURACY_C", (_configCali.currentPrecisRange / 10d).ToString("f3") };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%RATED_ACCURACY_V", (_configCali.voltagePrecisRange / 10d).ToString("f3") };
            WriteCsv(csv, listLineDate, ref ntCount);
            int nBits = 0;
            if (_box != null)
            {
                if (_box.HighPrecVer)
                    nBits = 16;
                else if (_box.HighPrecision_24 || _box.HighPrecision_24_Compatibility)
                    nBits = 24;
                else
                    nBits = 16;
            }
            listLineDate = new List<string>() { "%AMMETER_BITS", nBits.ToString() };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%VOLTMETER_BITS", nBits.ToString() };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%ACCREDITATION_BODY", _configCali.laboratoryConfig.AccreditationCommittee };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%CERTIFICATE NUMBER", _configCali.laboratoryConfig.CertificationNumber };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%CALIBRATION_ENTITY", _configCali.laboratoryConfig.CaliEntity };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%OPERATOR", _configCali.laboratoryConfig.CalibrationEngineer };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%AUTO - CALIBRATION_SN", _configCali.laboratoryConfig.CaliSerialNumber };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%METER_SN", _meterCalInfo.AssetNumber };
            WriteCsv(csv, listLineDate, ref ntCount);

            listLineDate = new List<string>() { "%SHUNT_1_SN", _dicResisCalInfo.ContainsKey(0) ? _dicResisCalInfo[0].SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%SHUNT_2_SN", _dicResisCalInfo.ContainsKey(1) ? _dicResisCalInfo[1].SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%SHUNT_3_SN", _dicResisCalInfo.ContainsKey(2) ? _dicResisCalInfo[2].SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%SHUNT_4_SN", _dicResisCalInfo.ContainsKey(3) ? _dicResisCalInfo[3].SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%SHUNT_5_SN", _dicResisCalInfo.ContainsKey(4) ? _dicResisCalInfo[4].SerialNumber : "" };
            WriteCsv(csv, listLineDate, ref ntCount);

            listLineDate = new List<string>() { "%COMMENT1", _configCali.laboratoryConfig.Note1 };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%COMMENT2", _configCali.laboratoryConfig.Note2 };
            WriteCsv(csv, listLineDate, ref ntCount);
            listLineDate = new List<string>() { "%COMMENT3", _configCali.laboratoryConfig.Note3 };
            WriteCsv(csv, listLineDate, ref ntCount);
            // Skipping one row leaves row 28 empty, putting %BODY on row 29 and the column titles
            // on row 30, as in the Excel export.
            ntCount++;
            csv[ntCount, 1] = "%BODY";
            ntCount++;
            listLineDate = new List<string>() { "Verify_Type", "VoltsorAmps", "Channel", "Mode", "Range", "Point", "Commanded_Value", "Measured_Value", "Scale", "Standard_Value", "Standard_total_U" };
            WriteCsv(csv, listLineDate, ref ntCount);

            //数据
            if (repetitiveTest)
            {
                // Repetitive mode pairs shown and meter readings by index, as the other two
                // formats do, stopping at the shorter list.
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    for (int ik = 0; ik < date.listshowValue.Count; ik++)
                    {
                        if (ik >= date.listMeterValue.Count)
                            break;
                        listLineDate = new List<string>();
                        listLineDate.Add("Calibration");
                        CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                        listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                        listLineDate.Add(date.caliChl.ChlID.ToString());
                        listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                        listLineDate.Add((date.nRangeIndex + 1).ToString());
                        listLineDate.Add((date.precIndex + 1).ToString());

                        //Measured_Value
                        double dMeterValue = date.listMeterValue[ik];
                        //Commanded_Value
                        double dCm = date.SetValue;
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.listshowValue[ik], 7));
                        //scales
                        listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                        //Standard_value
                        listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                        //standard_toatl_U
                        listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));
                        WriteCsv(csv, listLineDate, ref ntCount);
                    }
                }
            }
            else
            {
                //Post-Calibration
                foreach (CaliGridDate date in _listCaliGridDate)
                {
                    // One post-calibration row per item, followed by the pre-calibration rows from
                    // the previous list.
                    listLineDate = new List<string>();
                    listLineDate.Add("Post-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));

                    WriteCsv(csv, listLineDate, ref ntCount);

                }
                //Pre-Calibration
                foreach (CaliGridDate date in _lastListCaliGridDate)
                {
                    listLineDate = new List<string>();
                    listLineDate.Add("Pre-Calibration");
                    CailEnum.MultType multType = CaliType.GetMultType(date.byCaliType);
                    listLineDate.Add(multType == CailEnum.MultType.Current ? "Amps" : "Volts");
                    listLineDate.Add(date.caliChl.ChlID.ToString());
                    listLineDate.Add(CaliType.IsRecharge(date.byCaliType) ? "Charge" : "DisCharge");
                    listLineDate.Add((date.nRangeIndex + 1).ToString());
                    listLineDate.Add((date.precIndex + 1).ToString());

                    //Measured_Value
                    double dMeterValue = date.MeterValue;
                    //Commanded_Value
                    double dCm = date.SetValue;

                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.SetValue, 4));
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, date.ShowValue, 7));
                    //scales
                    listLineDate.Add(GetRangeValue(date.byCaliType, date.caliChl.Box, date.nRangeIndex));
                    //Standard_value
                    listLineDate.Add(ExportByCaliTypeDisplayValue(date.byCaliType, dMeterValue, 7));
                    //standard_toatl_U
                    listLineDate.Add(ValueValidate.ScientificCountingMethod(GetStandardTotalU(multType, date.nRangeIndex, dMeterValue, dCm), 3, 0));
                    WriteCsv(csv, listLineDate, ref ntCount);

                }
            }

        }

        /// <summary>
        /// Writes the items into consecutive columns starting at 1 on row nRows, then advances the
        /// caller's row counter by one through the ref parameter.
        /// </summary>
        private void WriteCsv(CsvStreamWriter csv, List<string> listStr, ref int nRows)
        {
            for (int i = 0; i < listStr.Count; i++)
            {
                csv[nRows, i + 1] = listStr[i];
            }
            nRows++;
        }
    }
}
