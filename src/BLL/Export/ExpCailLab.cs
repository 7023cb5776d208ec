/*
 * Writes calibration results and measurement-uncertainty budgets into an xlsx workbook through
 * XlsxStreamWriter. The caller first sets the meter info, the shunt dictionaries and the box
 * through the write-only properties. ExportCaliLab_Excel then opens a base-info sheet, a voltage
 * sheet, a current sheet and two sheets per distinct box, and groups the grid rows by Dev so the
 * per-box writers can find them by the box's xwjID. The voltage and current writers turn
 * MultUncer, ShuntUncer and CurrentUncer results into contributor rows. WriteSheet_Amps stores the
 * current shunt pair in fields that the per-point exporters read. Every writer advances a row
 * counter passed by ref through AddRow or AddRowNumber.
 */
namespace DorveMex.BLL.Export
{
    using System.Collections.Generic;
    using Common;
    using Common.Cail;
    using MSA;
    using System;
    using Common.XlsxStreamWriter;
    using NPOI.XSSF.UserModel;
    using System.Linq;
    using NPOI.SS.UserModel;
    using Common.Resource;
    using Common.Cail.Calculate;
    using static Common.Cail.CailEnum;
    using Common.Unit;
    /// <summary>
    ///  出Lab数据
    /// </summary>
    class ExpCailLab
    {
        /// <summary>
        /// Calibration settings read by almost every writer: repetition count, current and voltage
        /// precision in per-mille, lab conditions, TUR and acceptance choices, and the expansion
        /// coefficient.
        /// </summary>
        CaliSystemConfig _configCali;
        ITipLog _logInfo;
        /// <summary>
        /// Created in the constructor and used only to ask GetAdjustPrec for the adjustment points
        /// of a range and calibration index.
        /// </summary>
        CaliPeriod _caliPeriod;
        /// <summary>
        /// Holds the shunt entry for the range WriteSheet_Amps is processing;
        /// ExportCurrentInfoSheet and ExportShuntInfoSheet read this field instead of taking it as
        /// a parameter.
        /// </summary>
        ResisDevInfo _resisDevInfo;
        /// <summary>
        /// Paired with _resisDevInfo. It is set only after the range is confirmed to exist in both
        /// dictionaries, so the exporters never see a device entry without its calibration entry.
        /// </summary>
        ResisCalInfo _resisCalInfo;
        /// <summary>
        /// Must be set before exporting: WriteSheet_BaseData reads its lCalInfo without a null
        /// check, and every multimeter budget passes it to GetmuConfig.
        /// </summary>
        DigitalMeterDevInfo _digitalMeterDevInfo;
        /// <summary>
        /// Must be set before exporting: the base sheet reads Model, CUncDCV[0] and the certificate
        /// fields, so an empty CUncDCV throws there.
        /// </summary>
        MeterCalInfo _meterCalInfo;
        /// <summary>
        /// Must be set before ExportCaliLab_Excel, because WriteSheet_BaseData calls GetRangeValstr
        /// on it before reaching its own null checks. The TUR columns also read its range values.
        /// </summary>
        CailBox _box;
        /// <summary>
        /// Write-only setter; the class never exposes these inputs again, so callers keep their own
        /// references.
        /// </summary>
        public DigitalMeterDevInfo digitalMeterDevInfo
        {
            set { this._digitalMeterDevInfo = value; }
        }

        public MeterCalInfo meterCalInfo
        {
            set { this._meterCalInfo = value; }
        }

        /// <summary>
        /// Replaces the whole dictionary, keyed by range index. WriteSheet_Amps walks these keys,
        /// and GetStandardTotalU looks up the grid row's nRangeIndex here.
        /// </summary>
        public Dictionary<int, ResisDevInfo> dicResisDevInfo
        {
            set { this._dicResisDevInfo = value; }
        }

        /// <summary>
        /// Keyed by the same range index as dicResisDevInfo; a range missing from either dictionary
        /// gets no current budget and no current total uncertainty.
        /// </summary>
        public Dictionary<int, ResisCalInfo> dicResisCalInfo
        {
            set { this._dicResisCalInfo = value; }
        }

        public CailBox box
        {
            set { this._box = value; }
        }

        List<XSSFSheet> _ListSheet_Xwjdata = new List<XSSFSheet>();
        /// <summary>
        /// Measured-data sheets, one per distinct box, in the order the boxes first appear in the
        /// current list; cleared at the start of each export.
        /// </summary>
        List<XlsxStreamWriter.UseSheet> _ListSheet03_Xwjdata = new List<XlsxStreamWriter.UseSheet>();

        List<XSSFSheet> _ListSheet_XwjRepeatdata = new List<XSSFSheet>();
        /// <summary>
        /// Repeatability sheets, kept parallel to _ListSheet03_Xwjdata and filled from the
        /// current-run rows.
        /// </summary>
        List<XlsxStreamWriter.UseSheet> _ListSheet03_XwjRepeatdata = new List<XlsxStreamWriter.UseSheet>();

        /// <summary>
        /// Current-run rows grouped by Dev, read by WriteSheet_XwjRepeatData. The lookup uses the
        /// box's xwjID, so each box's xwjID must appear as a Dev value or the lookup throws.
        /// </summary>
        Dictionary<int, List<CaliGridDate>> _dicDevCalibox = new Dictionary<int, List<CaliGridDate>>();//按DevNo分
        /// <summary>
        /// Previous-run rows grouped by Dev, read by WriteSheet_XwjData with the same xwjID-as-key
        /// rule.
        /// </summary>
        Dictionary<int, List<CaliGridDate>> _lastdicDevCalibox = new Dictionary<int, List<CaliGridDate>>();//按DevNo分

        /// <summary>
        /// Maps each generated sheet name back to the box xwjID, so a sheet writer needs only the
        /// sheet to find its rows.
        /// </summary>
        Dictionary<string, int> _dicSheetNameDev = new Dictionary<string, int>();

        Dictionary<int, ResisDevInfo> _dicResisDevInfo = new Dictionary<int, ResisDevInfo>();
        /// <summary>
        /// Entries from the calibration dictionary are also grouped by SerialNumber on the base
        /// sheet to list each physical shunt once.
        /// </summary>
        Dictionary<int, ResisCalInfo> _dicResisCalInfo = new Dictionary<int, ResisCalInfo>();

        /// <summary>
        /// 输出校准Lab
        /// </summary>
        /// <param name="configCali"></param>
        /// <param name="logInfo"></param>
        public ExpCailLab(CaliSystemConfig configCali, ITipLog logInfo)
        {
            // Only the configuration and logger come through the constructor; meter, shunt and box
            // data arrive later through the properties.
            this._configCali = configCali;
            this._logInfo = logInfo;
            _caliPeriod = new CaliPeriod();
        }

        /// <summary>
        /// 导出校准数据为xlsx表格
        /// </summary>
        /// <param name="strPath"></param>
        /// <param name="listCaliGridDate"></param>
        /// <param name="lastListCaliGridDate"></param>
        public void ExportCaliLab_Excel(string strPath, List<CaliGridDate> listCaliGridDate, List<CaliGridDate> lastListCaliGridDate)
        {
            // The using block disposes the writer even when a sheet writer throws, but Save is
            // reached only if every writer finishes.
            using (XlsxStreamWriter stream = new XlsxStreamWriter(strPath, UpdataData: true))
            {
                // Base, voltage and current sheets are opened before the per-box sheets, which
                // fixes their place in the workbook.
                var sheetBaseData = stream.OpenSheet(Resource.BaseInfo);
                var sheetVolt = stream.OpenSheet(Resource.volt);
                var sheetCurr = stream.OpenSheet(Resource.curr);

                this._ListSheet03_Xwjdata.Clear();
                this._ListSheet03_XwjRepeatdata.Clear();

                // Boxes come from the current-run list, and Distinct relies on the Box type's
                // equality, so rows sharing one box produce one pair of sheets.
                foreach (var boxInfo in listCaliGridDate.Select(f => f.caliChl.Box).Distinct())
                {
                    // The sheet name is the resource prefix followed by the box id; for xwjID 3 it
                    // is the prefix plus "3", and the repeatability sheet adds the
                    // RepeatabilityTest suffix.
                    string sheetName = string.Format(Resource.xwj + "{0}", boxInfo.xwjID);
                    var sheetXwj = stream.OpenSheet(sheetName);
                    // The indexer overwrites rather than adds, so a repeated xwjID reuses its
                    // mapping instead of throwing.
                    _dicSheetNameDev[sheetName] = boxInfo.xwjID;
                    _ListSheet03_Xwjdata.Add(sheetXwj);
                    sheetName = string.Format(Resource.xwj + "{0}" + Resource.RepeatabilityTest, boxInfo.xwjID);
                    var sheetXwjRepeat = stream.OpenSheet(sheetName);
                    _dicSheetNameDev[sheetName] = boxInfo.xwjID;
                    _ListSheet03_XwjRepeatdata.Add(sheetXwjRepeat);
                }

                // Grouping has to finish before the per-box writers run, because they read these
                // dictionaries; a repeated Dev key from an earlier call is replaced, not merged.
                foreach (var item in listCaliGridDate.GroupBy(f => f.Dev))
                {
                    _dicDevCalibox[item.Key] = item.ToList();
                }
                foreach (var item in lastListCaliGridDate.GroupBy(f => f.Dev))
                {
                    _lastdicDevCalibox[item.Key] = item.ToList();
                }
                // The base sheet receives both lists, because its OK/NG status and box rows draw
                // on them. The budget sheets depend only on the fields set through the properties.
                WriteSheet_BaseData(listCaliGridDate, lastListCaliGridDate, sheetBaseData);
                WriteSheet_Volt(sheetVolt);
                WriteSheet_Amps(sheetCurr);
                // Each data sheet takes the previous-run rows, and each repeatability sheet below
                // takes the current-run rows.
                foreach (var sheet in _ListSheet03_Xwjdata)
                {
                    WriteSheet_XwjData(sheet);
                }
                foreach (var sheet in _ListSheet03_XwjRepeatdata)
                {
                    WriteSheet_XwjRepeatData(sheet);
                }
                // Writes the workbook to strPath before disposal; nothing reaches the file if an
                // earlier step throws.
                stream.Save();
            }
        }

        /// <summary>
        /// Writes only the voltage and current budget sheets, with no base or box sheets. It still
        /// needs the meter, shunt and box properties set first.
        /// </summary>
        public void ExportUncertainty_Excel(string strPath)
        {
            using (XlsxStreamWriter stream = new XlsxStreamWriter(strPath, UpdataData: true))
            {
                var sheetVolt = stream.OpenSheet(Resource.volt);
                var sheetCurr = stream.OpenSheet(Resource.curr);
                WriteSheet_Volt(sheetVolt);
                WriteSheet_Amps(sheetCurr);
                stream.Save();
            }
        }

        /// <summary>
        /// Writes one row per repeated reading of each current-run grid row for this sheet's box.
        /// The row count per grid row is the smallest of listshowValue's count, listMeterValue's
        /// count and nRepetition. For 5 shown values, 4 meter values and nRepetition 3, indices 0
        /// to 2 are written.
        /// </summary>
        void WriteSheet_XwjRepeatData(XlsxStreamWriter.UseSheet sheet)
        {
            // Rows are 1-based: the header goes to row 1 and data starts at row 2.
            int row = 1;
            SetSheetDataColWidth(sheet);
            var listTitle = new List<string> { "Verify_Type", "VoltsorAmps", "Channel", "Mode", "Range", "Point", "Commanded_Value", "Measured_Value", "Scale", "Standard_Value", "Standard_total_U" };
            //写入行头
            AddRow(listTitle, sheet, ref row, sheet.DefaultStyle());

            int xwjDevNo = 0;
            // Throws if the sheet was not opened by ExportCaliLab_Excel, since only that method
            // fills the name map.
            xwjDevNo = _dicSheetNameDev[sheet.SheetName];

            foreach (var Pitem in _dicDevCalibox[xwjDevNo])
            {
                for (int i = 0; i < Pitem.listshowValue.Count; i++)
                {
                    // Stops at the shorter list so listMeterValue[i] never goes out of range, and
                    // caps output at the configured repetition count.
                    if (i >= Pitem.listMeterValue.Count || i >= _configCali.nRepetition)
                    {
                        break;
                    }
                    listTitle = new List<string>();
                    listTitle.Add("Post-Calibration");
                    var mulType = Pitem.byCaliType.GetMultType();
                    // Any multiplier type other than Amps is labelled Volts.
                    listTitle.Add(mulType == MultType.Amps ? "Amps" : "Volts");
                    listTitle.Add(Pitem.caliChl.ChlID.ToString());
                    listTitle.Add(Pitem.byCaliType.IsRecharge() ? "Charge" : "DisCharge");
                    // Range and point indices are stored 0-based and shown 1-based, so nRangeIndex
                    // 0 prints as "1".
                    listTitle.Add((Pitem.nRangeIndex + 1).ToString());
                    listTitle.Add((Pitem.precIndex + 1).ToString());

                    var MeterValue = Pitem.listMeterValue[i];
                    var SetValue = Pitem.SetValue;
                    // The commanded value has four decimals, while the measured and standard
                    // values below have six.
                    listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(Pitem.SetValue).ToString("f4"));
                    listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(Pitem.listshowValue[i]).ToString("f6"));
                    listTitle.Add(Pitem.dRangeVal.ToString());
                    listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(MeterValue).ToString("f6"));
                    // The uncertainty comes from the i-th meter reading, so each repetition gets
                    // its own value. "e3" prints -999999999 as "-1.000e+009" when
                    // GetStandardTotalU finds no shunt data for the range.
                    listTitle.Add(GetStandardTotalU(mulType, Pitem.nRangeIndex, MeterValue, SetValue).ToString("e3"));
                    AddRow(listTitle, sheet, ref row, sheet.DefaultStyleRight());
                }
            }
        }

        /// <summary>
        /// 输出箱子数据按8.1版本LAB格式
        /// </summary>
        void WriteSheet_XwjData(XlsxStreamWriter.UseSheet sheet)
        {
            // Same columns as the repeatability sheet, but one row per previous-run grid row,
            // using its single ShowValue and MeterValue.
            int row = 1;
            SetSheetDataColWidth(sheet);
            var listTitle = new List<string> { "Verify_Type", "VoltsorAmps", "Channel", "Mode", "Range", "Point", "Commanded_Value", "Measured_Value", "Scale", "Standard_Value", "Standard_total_U" };
            //写入行头
            AddRow(listTitle, sheet, ref row, sheet.DefaultStyle());

            int xwjDevNo = 0;
            xwjDevNo = _dicSheetNameDev[sheet.SheetName];

            // Throws KeyNotFoundException when no previous-run row has a Dev equal to this box's
            // xwjID, for example when the previous list lacks a box present in the current list.
            foreach (var Pitem in _lastdicDevCalibox[xwjDevNo])
            {
                listTitle = new List<string>();
                listTitle.Add("Post-Calibration");
                var mulType = Pitem.byCaliType.GetMultType();
                listTitle.Add(mulType == MultType.Amps ? "Amps" : "Volts");
                listTitle.Add(Pitem.caliChl.ChlID.ToString());
                listTitle.Add(Pitem.byCaliType.IsRecharge() ? "Charge" : "DisCharge");
                listTitle.Add((Pitem.nRangeIndex + 1).ToString());
                listTitle.Add((Pitem.precIndex + 1).ToString());

                var MeterValue = Pitem.MeterValue;
                var SetValue = Pitem.SetValue;
                listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(Pitem.SetValue).ToString("f4"));
                listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(Pitem.ShowValue).ToString("f6"));
                listTitle.Add(Pitem.dRangeVal.ToString());
                listTitle.Add(Pitem.byCaliType.byCaliTypeDisplayValue(MeterValue).ToString("f6"));
                listTitle.Add(GetStandardTotalU(mulType, Pitem.nRangeIndex, MeterValue, SetValue).ToString("e3"));
                AddRow(listTitle, sheet, ref row, sheet.DefaultStyleRight());
            }
        }


        /// <summary>
        /// One width per header column of the box sheets; column indexes are 1-based, matching
        /// AddRow's i + 1.
        /// </summary>
        void SetSheetDataColWidth(XlsxStreamWriter.UseSheet sheet)
        {
            sheet.SetColumnWidth(1, 16);
            sheet.SetColumnWidth(2, 10);
            sheet.SetColumnWidth(3, 7);
            sheet.SetColumnWidth(4, 9);
            sheet.SetColumnWidth(5, 6);
            sheet.SetColumnWidth(6, 6);
            sheet.SetColumnWidth(7, 15);
            sheet.SetColumnWidth(8, 13);
            sheet.SetColumnWidth(9, 6);
            sheet.SetColumnWidth(10, 14);
            sheet.SetColumnWidth(11, 16);
        }

        /// <summary>
        /// 输出电流数据
        /// </summary>
        /// <param name="baseData"></param>
        void WriteSheet_Amps(XlsxStreamWriter.UseSheet baseData)
        {
            // Builds the current budget for each shunt range that has both device and calibration
            // data. The 1 mA index is tried before the 10 mA index, and the first one for which
            // GetAdjustPrec succeeds supplies the test points. Each point writes 10 rows: two
            // combined-current rows, four multimeter rows at the shunt voltage and four shunt
            // rows.
            int row = 1;
            SetSheetColWidth(baseData);
            var listRange = new List<byte>();
            listRange.Add((byte)CailMainIndex.Multimeter_Curr_1mA_Rng);
            listRange.Add((byte)CailMainIndex.Multimeter_Curr_10mA_Rng);
            var listTitle = new List<string> { "Range", "Test_point", "TUR", "Uncertainty Contributors", "Sensitivity Coefficient（Ci）", "Value（xi）", "Unit", "Type", "Distribution", "Divisor", "Std Uncertainty", "Degrees of Freedom", "Significance Check(%)" };
            AddRow(listTitle, baseData, ref row, baseData.DefaultStyleRight());
            foreach (var item in _dicResisDevInfo)
            {
                var rangeIndex = item.Key;
                // The shared field is assigned before the dictionary check; a skipped range leaves
                // it set, but nothing reads it until both fields are refreshed on a later pass.
                _resisDevInfo = item.Value;
                if (!_dicResisCalInfo.ContainsKey(rangeIndex))
                {
                    continue;
                }

                _resisCalInfo = _dicResisCalInfo[rangeIndex];
                foreach (var caliType in listRange)
                {
                    List<double> adjustPrec = new List<double>();
                    // The out parameter replaces the list created above, so that list only exists
                    // to satisfy definite assignment.
                    if (_caliPeriod.GetAdjustPrec(_configCali, _box, rangeIndex, caliType, out adjustPrec))
                    {
                        foreach (var val in adjustPrec)
                        {
                            // Adjustment points are converted to display amps here, and every
                            // budget cell below uses that converted value.
                            var setValue = SystemUnit.ToDisplayValue(val, UnitIndex.Amps_DCA);
                            ExportCurrentInfoSheet(baseData, ref row, setValue, rangeIndex);
                            // Ohm's law gives the voltage the meter sees across the shunt; a
                            // display current of 2 with MeasureR 0.1 gives 0.2.
                            var setVolt = setValue * _resisCalInfo.MeasureR;
                            // IsTur false puts "0" in the TUR column of these meter rows, because
                            // the TUR for the current point is already on the rows written just
                            // above.
                            ExportMultimeterInfoSheet(baseData, ref row, setVolt, false);
                            ExportShuntInfoSheet(baseData, ref row, setValue);
                        }
                        // Stops after the first index that yields points, so a range never gets
                        // budgets for both 1 mA and 10 mA.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes four shunt contributor rows (stability, temperature coefficient, power
        /// coefficient and calibration) from one ShuntUncer calculation. Each row lists the value,
        /// its divisor and its standard uncertainty, with a significance relative to the shunt's
        /// combined uncertainty. Any exception is logged and swallowed, so rows already written
        /// stay in the sheet and the export goes on.
        /// </summary>
        void ExportShuntInfoSheet(XlsxStreamWriter.UseSheet baseData, ref int row, double SetValues)
        {
            try
            {
                // This uses the static GetsuConfig defined in this class, while
                // ExportCurrentInfoSheet and GetStandardTotalU use ExpUncertainty.GetsuConfig.
                ShuntUncerConfig msaConfig = GetsuConfig(SetValues, _configCali, _resisDevInfo, _resisCalInfo);
                ShuntUncer su = new ShuntUncer();
                su.Calculate(msaConfig, _resisCalInfo.Range);

                List<string> _list = new List<string>();
                // The TUR cell is "0" on shunt rows because no CurrentUncer is passed.
                _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, false);
                _list.Add("Shunt(12 month stability)");
                _list.Add("1.000");
                _list.Add(su.stabilitygetValues.ScientificCountingMethod(3));
                _list.Add("Ohms");
                _list.Add("B");
                _list.Add("Uniform");
                // Uniform distributions use sqrt(3) as divisor, written as "1.732", which
                // AddRowNumber stores as a number.
                _list.Add(Math.Sqrt(3).ToString("f3"));
                _list.Add(su.stabilityget.ScientificCountingMethod(3));
                _list.Add("∞");
                _list.Add(GetSignificanceCheck(su.stabilityget, su.syntheticUncertainty));
                AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());

                _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, false);
                _list.Add("Temperature Coefficient");
                _list.Add("1.000");
                _list.Add(su.temperatureCoefficientValues.ScientificCountingMethod(3));
                _list.Add("Ohms");
                _list.Add("B");
                _list.Add("Uniform");
                _list.Add(Math.Sqrt(3).ToString("f3"));
                _list.Add(su.temperatureCoefficient.ScientificCountingMethod(3));
                _list.Add("∞");
                _list.Add(GetSignificanceCheck(su.temperatureCoefficient, su.syntheticUncertainty));
                AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());

                _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, false);
                _list.Add("Power Coefficient");
                _list.Add("1.000");
                _list.Add(su.powerCoefficientValues.ScientificCountingMethod(3));
                _list.Add("Ohms");
                _list.Add("B");
                _list.Add("Uniform");
                _list.Add(Math.Sqrt(3).ToString("f3"));
                _list.Add(su.powerCoefficient.ScientificCountingMethod(3));
                _list.Add("∞");
                _list.Add(GetSignificanceCheck(su.powerCoefficient, su.syntheticUncertainty));
                AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());


                _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, false);
                _list.Add("Calibration Uncertainty");
                _list.Add("1.000");
                _list.Add(su.calibrationUncertaintyValues.ScientificCountingMethod(3));
                _list.Add("Ohms");
                _list.Add("B");
                // Only the calibration row takes its divisor and distribution label from K3, so K3
                // = 2 prints "(95.45% k=2)" and any other value prints "Standard Uncertainty".
                _list.Add(GetDistribution(msaConfig.K3));
                _list.Add(msaConfig.K3.ToString("f3"));
                _list.Add(su.calibrationUncertainty.ScientificCountingMethod(3));
                _list.Add("∞");
                _list.Add(GetSignificanceCheck(su.calibrationUncertainty, su.syntheticUncertainty));
                AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("ExportShuntInfoSheet():{0}", ex.ToString()));
            }

        }

        /// <summary>
        /// Writes the two rows of the combined current budget: one for the meter reading the shunt
        /// voltage and one for the shunt itself. It feeds both configurations into one
        /// CurrentUncer, which gives each contribution's sensitivity coefficient and standard
        /// uncertainty plus the combined uncertainty used for significance and TUR. Unlike
        /// ExportShuntInfoSheet, it has no try/catch, so a failure ends the export.
        /// </summary>
        void ExportCurrentInfoSheet(XlsxStreamWriter.UseSheet baseData, ref int row, double SetValues, int nRangeIndex)
        {
            double setVolt = SetValues * _resisCalInfo.MeasureR;
            // The shunt voltage is passed as both set and measured value, so the meter budget is
            // taken at the nominal point.
            var mmConfig = ExpUncertainty.GetmuConfig(setVolt, _configCali, _digitalMeterDevInfo, _meterCalInfo, setVolt);
            var suConfig = ExpUncertainty.GetsuConfig(SetValues, _configCali, _resisDevInfo, _resisCalInfo);

            CurrentUncer cu = new CurrentUncer();

            cu.Calculate(mmConfig, suConfig, _resisCalInfo.Range);

            List<string> _list = new List<string>();
            // IsTur with cu makes the TUR cell use the combined current uncertainty, so both rows
            // of a point show the same TUR.
            _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, IsTur: true, nRangeIndex: nRangeIndex, cu: cu);
            _list.Add(_meterCalInfo.Model);
            _list.Add(cu.dSenCoMult.ToString("f3"));
            _list.Add(cu.mu.dExtendedUncertainty.ScientificCountingMethod(3));
            _list.Add("V");
            _list.Add("B");
            _list.Add(GetDistribution(mmConfig.K3));
            _list.Add(mmConfig.K3.ToString("f3"));
            _list.Add(cu.dStdUncMult.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(cu.dStdUncMult, cu.syntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());

            _list = WriteCurHeadData(_resisCalInfo.Range, SetValues, IsTur: true, nRangeIndex: nRangeIndex, cu: cu);
            _list.Add(_resisCalInfo.Model);
            _list.Add(cu.dSenCoShunt.ToString("f3"));
            _list.Add(cu.su.dExtendedUncertainty.ScientificCountingMethod(3));
            _list.Add("Ohms");
            _list.Add("B");
            // Both rows take their distribution label and divisor from the meter configuration's
            // K3.
            _list.Add(GetDistribution(mmConfig.K3));
            _list.Add(mmConfig.K3.ToString("f3"));
            _list.Add(cu.dStdUncShunt.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(cu.dStdUncShunt, cu.syntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());
        }


        /// <summary>
        /// Builds the voltage budget with range index 0. The 1 V index is tried before the 10 V
        /// index, and the first that gives adjustment points writes four meter rows per point. If
        /// neither succeeds, the sheet holds only the header.
        /// </summary>
        void WriteSheet_Volt(XlsxStreamWriter.UseSheet baseData)
        {
            int row = 1;
            SetSheetColWidth(baseData);
            var listRange = new List<byte>();
            listRange.Add((byte)CailMainIndex.Multimeter_Volt_1V_Rng);
            listRange.Add((byte)CailMainIndex.Multimeter_Volt_10V_Rng);
            var listTitle = new List<string> { "Range", "Test_point", "TUR", "Uncertainty Contributors", "Sensitivity Coefficient（Ci）", "Value（xi）", "Unit", "Type", "Distribution", "Divisor", "Std Uncertainty", "Degrees of Freedom", "Significance Check(%)" };
            AddRow(listTitle, baseData, ref row, baseData.DefaultStyleRight());
            foreach (var caliType in listRange)
            {
                List<double> adjustPrec = new List<double>();
                if (_caliPeriod.GetAdjustPrec(_configCali, _box, 0, caliType, out adjustPrec))
                {
                    foreach (var val in adjustPrec)
                    {
                        ExportMultimeterInfoSheet(baseData, ref row, SystemUnit.ToDisplayValue(val, UnitIndex.Volt_DC));
                    }
                    // Returns after the first index with points, so the 10 V points are never
                    // added when the 1 V index succeeds.
                    return;
                }
            }
        }

        /// <summary>
        /// One width per column of the thirteen-column budget header shared by the voltage and
        /// current sheets.
        /// </summary>
        void SetSheetColWidth(XlsxStreamWriter.UseSheet sheet)
        {
            sheet.SetColumnWidth(1, 8);
            sheet.SetColumnWidth(2, 10);
            sheet.SetColumnWidth(3, 9);
            sheet.SetColumnWidth(4, 25);
            sheet.SetColumnWidth(5, 9);
            sheet.SetColumnWidth(6, 10);
            sheet.SetColumnWidth(7, 6);
            sheet.SetColumnWidth(8, 6);
            sheet.SetColumnWidth(9, 21);
            sheet.SetColumnWidth(10, 8);
            sheet.SetColumnWidth(11, 12);
            sheet.SetColumnWidth(12, 6);
            sheet.SetColumnWidth(13, 9);
        }

        /// <summary>
        /// Writes the four multimeter contributor rows (accuracy, resolution, repeatability and
        /// calibration) from one MultUncer calculation at SetValues. Each row's significance is
        /// measured against the meter's combined uncertainty. IsTur false fills the TUR column with
        /// "0", which WriteSheet_Amps uses for the meter rows nested in a current budget.
        /// </summary>
        void ExportMultimeterInfoSheet(XlsxStreamWriter.UseSheet baseData, ref int row, double SetValues, bool IsTur = true)
        {
            // SetValues is passed as both the set and the measured value, so the budget is for the
            // nominal voltage.
            MultUncerConfig msaConfig = ExpUncertainty.GetmuConfig(SetValues, _configCali, _digitalMeterDevInfo, _meterCalInfo, SetValues);
            MultUncer mu = new MultUncer();
            mu.Calculate(msaConfig);
            List<string> _list = new List<string>();
            _list = WriteMemterHeadData(mu, SetValues, IsTur);
            _list.Add("DMM Accuracy");
            _list.Add("1.00");
            _list.Add(mu.dComponentStabilityValues.ScientificCountingMethod(3));
            _list.Add("V");
            _list.Add("B");
            // The accuracy row's divisor is K1 and the calibration row's is K2; GetDistribution
            // labels each by whether that factor is exactly 2.
            _list.Add(GetDistribution(msaConfig.K1));
            _list.Add(msaConfig.K1.ToString("f3"));
            _list.Add(mu.dComponentStability.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(mu.dComponentStability, mu.dSyntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());

            _list = WriteMemterHeadData(mu, SetValues, IsTur);
            _list.Add("Resolution");
            _list.Add("1.00");
            _list.Add(mu.dComponentResolutionValues.ScientificCountingMethod(3));
            _list.Add("V");
            _list.Add("B");
            _list.Add("Rectangular(Resolution)");
            // Resolution uses a rectangular distribution with divisor sqrt(12), written as
            // "3.464".
            _list.Add(Math.Sqrt(12).ToString("f3"));
            _list.Add(mu.dComponentResolution.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(mu.dComponentResolution, mu.dSyntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());


            _list = WriteMemterHeadData(mu, SetValues, IsTur);
            _list.Add("Repeatability");
            _list.Add("1.00");
            // Repeatability is already a standard uncertainty, so its value and
            // standard-uncertainty cells match and the divisor is 1.
            _list.Add(mu.dComponentRepetitive.ScientificCountingMethod(3));
            _list.Add("V");
            _list.Add("B");
            _list.Add("Standard Uncertainty");
            _list.Add("1.000");
            _list.Add(mu.dComponentRepetitive.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(mu.dComponentRepetitive, mu.dSyntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());

            _list = WriteMemterHeadData(mu, SetValues, IsTur);
            _list.Add("Calibration Uncertainty");
            _list.Add("1.00");
            _list.Add(mu.dComponentCaliValues.ScientificCountingMethod(3));
            _list.Add("V");
            _list.Add("B");
            _list.Add(GetDistribution(msaConfig.K2));
            _list.Add(msaConfig.K2.ToString("f3"));
            _list.Add(mu.dComponentCali.ScientificCountingMethod(3));
            _list.Add("∞");
            _list.Add(GetSignificanceCheck(mu.dComponentCali, mu.dSyntheticUncertainty));
            AddRowNumber(_list, baseData, ref row, baseData.DefaultStyleRight());
        }

        /// <summary>
        /// 输出基础数据按8.1版本LAB格式
        /// </summary>
        /// <param name="listCaliGridDate"></param>
        void WriteSheet_BaseData(List<CaliGridDate> listCaliGridDate, List<CaliGridDate> lastListCaliGridDate, XlsxStreamWriter.UseSheet baseData)
        {
            // Writes the header sheet as label/value rows in a fixed order, with the styling loops
            // below tied to that order. Rows 2 to 18 hold setup and lab data, 19 to 24 the
            // reference standards, 25 to 31 the method settings, 32 to 34 the box rows and 35 to
            // 38 the run summary. Adding or moving a row means changing those ranges as well.
            int row = 1;
            baseData.MergeCells(row, row, 1, 4);
            // Rows 39 to 43 sit directly below row 38, the last row this method writes.
            baseData.MergeCells(39, 43, 1, 4);
            ICellStyle titleStyle = baseData.TitleStyle();
            ICellStyle stylestring = baseData.DefaultStyleRight();
            baseData.SetColumnWidth(1, 32);
            for (int i = 2; i < 6; i++)
            {
                baseData.SetColumnWidth(i, 30);
            }
            var listTitle = new List<string> { "%HEAD" };
            AddRow(listTitle, baseData, ref row, titleStyle);
            // Date and time come from the local clock at export, not from the calibration data.
            listTitle = new List<string> { Resource.CaliDate, DateTime.Now.ToString("yyyy-MM-dd") };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.CaliTime, DateTime.Now.ToString("HH:mm:ss") };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.SoftwareVersion, _configCali.BtsTitleName };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.Factory, "Bramedor" };
            AddRow(listTitle, baseData, ref row);
            // The model string joins the box's range strings for the 1 V and 1 mA indexes with
            // range index -1; _box is dereferenced here without the null check used on the next
            // row.
            var devModel = string.Format("{0}{1}", _box.GetRangeValstr(-1, (byte)CailMainIndex.Multimeter_Volt_1V_Rng), _box.GetRangeValstr(-1, (byte)CailMainIndex.Multimeter_Curr_1mA_Rng));
            listTitle = new List<string> { Resource.DeviceModel, devModel };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.SerialNum, (_box == null || _box.SerialNumber == null) ? "" : _box.SerialNumber };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.AssetNumber, "-" };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.cali + Resource.PlaceLocation, _configCali.laboratoryConfig.Place };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.temp + "(℃)", string.Format("{0}", _configCali.laboratoryConfig.Temperature) };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.Humidity + "(RH)", string.Format("{0}%", _configCali.laboratoryConfig.Humidity) };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.Currentaccuracy + "(‰)", _configCali.currentPrecisRange.ToString("f3") };
            AddRowNumber(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.Voltageaccuracy + "(‰)", _configCali.voltagePrecisRange.ToString("f3") };
            AddRowNumber(listTitle, baseData, ref row);

            // The value written for both AD-digit rows is 16 when HighPrecVer is set, 24 for every
            // other box, and 0 only when no box is set.
            int byAD = 0;
            if (_box != null)
            {
                if (_box.HighPrecVer)//16位兼容
                {
                    byAD = 16;
                }
                else if (_box.HighPrecision_24 || _box.HighPrecision_24_Compatibility)//24位
                {
                    byAD = 24;
                }
                else
                {
                    byAD = 24;
                }
            }

            listTitle = new List<string> { Resource.CurrADdigit,byAD.ToString()};
            AddRowNumber(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.VoltADdigit, byAD.ToString() };
            AddRowNumber(listTitle, baseData, ref row);

            listTitle = new List<string> { Resource.CertificateNo, _configCali.laboratoryConfig.CertificationNumber };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.CalibrationEntity, _configCali.laboratoryConfig.CaliEntity };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.Calibrator, _configCali.laboratoryConfig.CalibrationEngineer };
            AddRow(listTitle, baseData, ref row);
            // Styles column 2 of rows 2 to 18, the value cells of the 17 rows written so far.
            for (int i = 2; i < 19; i++)
            {
                baseData[i, 2].CellStyle = stylestring;
            }
            var listStandardName = new List<string> { Resource.StandardName + Resource.Name + "，" + Resource.Specifications };
            var listStandardNameCa = new List<string> { Resource.StandardName + Resource.MetrologyCharacteristics };
            var listStandardNameSN = new List<string> { Resource.StandardName + Resource.SerialNum };
            var listStandardNameOr = new List<string> { Resource.StandardName + Resource.CalibrationEntity };
            var listStandardNameRe = new List<string> { Resource.StandardName + Resource.CertificateNo };
            var listStandardNameEx = new List<string> { Resource.ValidityPeriod };

            var listStandardNamebool = new List<bool> { false };
            // Meter calibration records are deduplicated by AssetNumber and used only to count
            // standards.
            var listMeterCalInfo = _digitalMeterDevInfo.lCalInfo.GroupBy(f => f.AssetNumber).
              Select(g => g.First()).ToList();

            // Shunts are deduplicated by SerialNumber, keeping the first range entry met in
            // dictionary order, so one shunt serving several ranges is listed once.
            var listResisDevInfo = _dicResisCalInfo.GroupBy(f => f.Value.SerialNumber).
              Select(g => g.First().Value).ToList();

            // Column 2 of the six standard rows always describes _meterCalInfo, and each shunt
            // adds a column after it.
            listStandardName.Add(Resource.Multimeter + "," + _meterCalInfo.Model);
            // Uses the first DCV uncertainty entry and the meter's k factor; the text is written
            // as a string, not as a number.
            listStandardNameCa.Add(string.Format("DCV:Urel={0}%(k={1})", _meterCalInfo.CUncDCV[0].CUncV, _meterCalInfo.KFactor));
            listStandardNameSN.Add(_meterCalInfo.SerialNumber);
            listStandardNameOr.Add(_meterCalInfo.Certifiedby);
            listStandardNameRe.Add(_meterCalInfo.CertificateNumber);
            listStandardNameEx.Add(_meterCalInfo.DueDate);
            listStandardNamebool.Add(true);

            foreach (var item in listResisDevInfo)
            {
                listStandardName.Add(Resource.Shunt + "," + item.Model);
                listStandardNameCa.Add(string.Format("R:Urel={0}ppm(k={1})", item.CUncR, item.KFactor));
                listStandardNameSN.Add(item.SerialNumber);
                listStandardNameOr.Add(item.Certifiedby);
                listStandardNameRe.Add(item.CertificateNumber);
                listStandardNameEx.Add(item.DueDate);
                listStandardNamebool.Add(true);
            }

            // The styling loop covers as many value columns as distinct meter records plus
            // distinct shunts.
            int standardNumber = listMeterCalInfo.Count + listResisDevInfo.Count;
            AddRow(listStandardName, baseData, ref row);
            AddRow(listStandardNameCa, baseData, ref row);
            AddRow(listStandardNameSN, baseData, ref row);
            AddRow(listStandardNameOr, baseData, ref row);
            AddRow(listStandardNameRe, baseData, ref row);
            AddRow(listStandardNameEx, baseData, ref row);

            for (int i = 19; i < 25; i++)
            {
                for (int j = 2; j < standardNumber + 2; j++)
                {
                    baseData[i, j].CellStyle = stylestring;
                }
            }


            listTitle = new List<string> { Resource.remark, "" };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.type, Resource.cali };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.RepeatabilityTestTimes, string.Format("{0}", _configCali.nRepetition) };
            AddRowNumber(listTitle, baseData, ref row);
            // A TUR setting that matches no case leaves "0".
            string strTUR = "0";
            switch (_configCali.laboratoryConfig.TURSet)
            {
                case CailEnum.eTUR.Four: strTUR = "4"; break;
                case CailEnum.eTUR.Three: strTUR = "3"; break;
                case CailEnum.eTUR.NouncertaintyWithout: strTUR = Resource.NoTURuncertainty; break;
                case CailEnum.eTUR.NouncertaintyWith: strTUR = Resource.NoTURNouncertainty; break;
                case CailEnum.eTUR.Custom: strTUR = _configCali.laboratoryConfig.TURCustom.ToString(); break;
            }
            listTitle = new List<string> { "TUR", strTUR };
            AddRow(listTitle, baseData, ref row);

            // eAcceptanceLimit.M prints as "M2%", and a custom limit prints its stored value.
            string strAcceptance = "0";
            switch (_configCali.laboratoryConfig.AcceptanceLimitSet)
            {
                case CailEnum.eAcceptanceLimit.Zero: strAcceptance = "0"; break;
                case CailEnum.eAcceptanceLimit.One: strAcceptance = "1"; break;
                case CailEnum.eAcceptanceLimit.M: strAcceptance = "M2%"; break;
                case CailEnum.eAcceptanceLimit.Custom: strAcceptance = _configCali.laboratoryConfig.AcceptanceLimitSetCustom.ToString(); break;
            }
            listTitle = new List<string> { Resource.AcceptanceLimit, strAcceptance };
            AddRow(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.KFactor, string.Format("{0}", _configCali.laboratoryConfig.ExpansionCoefficient) };
            AddRowNumber(listTitle, baseData, ref row);
            // A fractional interval in years prints as months: 1.5 becomes 18 plus the month
            // label, while 2 prints as 2 plus the year label.
            if ((_configCali.laboratoryConfig.RecheckInterval % 1) != 0)
            {
                listTitle = new List<string> { Resource.checkTime, (_configCali.laboratoryConfig.RecheckInterval * 12).ToString() + Resource.month };
            }
            else
            {
                listTitle = new List<string> { Resource.checkTime, _configCali.laboratoryConfig.RecheckInterval.ToString() + Resource.year };
            }
            AddRow(listTitle, baseData, ref row);

            for (int i = 25; i < 32; i++)
            {
                baseData[i, 2].CellStyle = stylestring;
            }

            var listBo = new List<string> { Resource.CheckNormality };
            var listxwjNum = new List<string> { Resource.UnderNumber };
            var listGUID = new List<string> { "GUID" };
            // Box rows come from the previous-run list, while the box sheets are made from the
            // current-run list.
            var listBoxInfo = lastListCaliGridDate.Select(f => f.caliChl.Box).Distinct();
            foreach (var boxInfo in listBoxInfo)
            {
                if (boxInfo.NormalFlag)
                {
                    listBo.Add(Resource.Normal);
                }
                else
                {
                    // An abnormal box shows its own AbnormalString instead of the normal label.
                    listBo.Add(boxInfo.AbnormalString);
                }
                listxwjNum.Add(boxInfo.xwjID.ToString());
                // BitConverter.ToString gives pairs like "0A-1B", and removing the dashes leaves
                // "0A1B".
                listGUID.Add(BitConverter.ToString(boxInfo.UniqueGUID).Replace("-", ""));
            }

            AddRow(listBo, baseData, ref row);
            AddRow(listxwjNum, baseData, ref row);
            AddRow(listGUID, baseData, ref row);

            for (int i = 32; i < 35; i++)
            {
                for (int j = 2; j < listBoxInfo.Count() + 2; j++)
                {
                    baseData[i, j].CellStyle = stylestring;
                }
            }

            // Reads the first previous-run row, so lastListCaliGridDate must not be empty.
            listTitle = new List<string> { Resource.calistarttime, string.Format("{0}", lastListCaliGridDate[0].StartTime) };
            AddRowNumber(listTitle, baseData, ref row);
            bool bLast = false;
            bool bCur = false;
            // The status is NG if any row in either run has bError set, and OK only when both runs
            // are free of errors.
            if (lastListCaliGridDate.Where(f => f.bError).Count() > 0)
            {
                bLast = true;
            }
            if (listCaliGridDate.Where(f => f.bError).Count() > 0)
            {
                bCur = true;
            }

            if (!bLast && !bCur)
            {
                listTitle = new List<string> { Resource.calistatus, "OK" };
            }
            else
            {
                listTitle = new List<string> { Resource.calistatus, "NG" };
            }

            AddRowNumber(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.calimethod, Resource.Automatic };
            AddRowNumber(listTitle, baseData, ref row);
            listTitle = new List<string> { Resource.calitoolassetcode, "-" };
            AddRowNumber(listTitle, baseData, ref row);
            for (int i = 35; i < 39; i++)
            {
                baseData[i, 2].CellStyle = stylestring;
            }
        }

        /// <summary>
        /// Writes the strings as text into consecutive cells from column 1 and applies one style.
        /// The row counter advances once per call, even when the list is empty.
        /// </summary>
        void AddRow(List<string> listStr, XlsxStreamWriter.UseSheet sheet, ref int row, ICellStyle style)
        {
            for (int i = 0; i < listStr.Count; i++)
            {
                sheet[row, i + 1].Value = listStr[i];
                sheet[row, i + 1].CellStyle = style;
            }
            row++;
        }

        /// <summary>
        /// Same as the styled overload but leaves cell styles unchanged.
        /// </summary>
        void AddRow(List<string> listStr, XlsxStreamWriter.UseSheet sheet, ref int row)
        {
            for (int i = 0; i < listStr.Count; i++)
            {
                sheet[row, i + 1].Value = listStr[i];
            }
            row++;
        }

        /// <summary>
        /// Stores a cell as a number when the string parses as a double, otherwise as text. Values
        /// like "1.732" become numeric cells, while "M2%" or a model name stay text. Parsing uses
        /// the current culture, like the ToString calls that built the strings.
        /// </summary>
        void AddRowNumber(List<string> listStr, XlsxStreamWriter.UseSheet sheet, ref int row, ICellStyle style)
        {
            for (int i = 0; i < listStr.Count; i++)
            {
                double num;
                // The explicit check keeps the infinity mark as text even if the current culture
                // would parse it as positive infinity.
                if (double.TryParse(listStr[i], out num) && listStr[i] != "∞")
                {
                    sheet[row, i + 1].ValueNumeric = num;
                }
                else
                {
                    sheet[row, i + 1].Value = listStr[i];
                }
                sheet[row, i + 1].CellStyle = style;
            }
            row++;
        }

        /// <summary>
        /// Unstyled variant used on the base sheet, where the value column is styled afterwards by
        /// row range.
        /// </summary>
        void AddRowNumber(List<string> listStr, XlsxStreamWriter.UseSheet sheet, ref int row)
        {
            for (int i = 0; i < listStr.Count; i++)
            {
                double num;
                if (double.TryParse(listStr[i], out num) && listStr[i] != "∞")
                {
                    sheet[row, i + 1].ValueNumeric = num;
                }
                else
                {
                    sheet[row, i + 1].Value = listStr[i];
                }
            }
            row++;
        }

        /// <summary>
        /// Builds the first three budget cells: range, test point and TUR. With IsTur the TUR is
        /// the tolerance width over the expanded uncertainty width. For a box range of 10,
        /// currentPrecisRange 0.5 and cu.dExtendedUncertainty 0.001: 10 × 0.5 / 1000 × 2 = 0.01,
        /// then 0.01 / 0.002 = 5.000000. Without IsTur the cell is "0".
        /// </summary>
        List<string> WriteCurHeadData(double curRange, double setValues, bool IsTur = false, int nRangeIndex = 0, CurrentUncer cu = null)
        {
            List<string> _list = new List<string>();
            _list.Add(curRange.ToString());
            _list.Add(setValues.ToString());
            if (IsTur)
            {
                // IsTur true requires a CurrentUncer in cu, since its extended uncertainty is the
                // denominator.
                double minVal = (SystemUnit.ToDisplayValue(_box.GetBoxCurrRangeVal(nRangeIndex), UnitIndex.Amps_DCA) * (_configCali.currentPrecisRange) / 1000 * 2);
                _list.Add((minVal / (2 * cu.dExtendedUncertainty)).ToString("f6"));
            }
            else
            {
                _list.Add("0");
            }

            return _list;
        }

        /// <summary>
        /// Copies shunt device data, shunt calibration data and lab conditions into a
        /// ShuntUncerConfig. It adds one ResistanceTabel per UncR entry, mapping its Range,
        /// Stablity, TempCo and PowerCo. The set current becomes MeasureCurrent, and the
        /// calibration range is the nominal current.
        /// </summary>
        public static ShuntUncerConfig GetsuConfig(double SetValues, CaliSystemConfig configCali, ResisDevInfo resisDevInfo, ResisCalInfo resisCalInfo)
        {
            ShuntUncerConfig suConfig = new ShuntUncerConfig();
            suConfig.K1 = resisDevInfo.KFactor;
            suConfig.K2 = resisCalInfo.KFactor;
            suConfig.K3 = configCali.laboratoryConfig.ExpansionCoefficient;
            suConfig.CalibrationVlue = resisCalInfo.MeasureR;
            suConfig.CaliTempe = configCali.laboratoryConfig.Temperature;
            suConfig.StandardTemp = resisCalInfo.Tcal;
            suConfig.DeltaTCal = resisDevInfo.DeltaTCal;
            suConfig.NominalCurrent = resisCalInfo.Range;
            suConfig.MeasureCurrent = SetValues;
            suConfig.humidity = configCali.laboratoryConfig.Humidity;
            suConfig.listResistanceTabel = new List<ResistanceTabel>();
            foreach (var item in resisDevInfo.UncR)
            {
                ResistanceTabel table = new ResistanceTabel();
                table.shutCurrent = item.Range;
                table.stabilityFactor = item.Stablity;
                table.temperatureCoefficient = item.TempCo;
                table.powerFactor = item.PowerCo;
                suConfig.listResistanceTabel.Add(table);
            }
            // Only the exact, case-sensitive text "Direct" selects the enum member with value 0;
            // any other text selects Statistics.
            suConfig.msaPowerFactor = resisDevInfo.PowerCoMethod == "Direct" ? 0 : MSA.MSAEnum.ePowerFactor.Statistics;
            suConfig.ExtendedUncertainty = resisCalInfo.CUncR;
            suConfig.UncType = resisCalInfo.UncType;
            return suConfig;
        }

        /// <summary>
        /// Voltage counterpart of WriteCurHeadData. The range cell comes from the MultUncer result,
        /// and the TUR uses the box's largest voltage range with voltagePrecisRange: a range of 5
        /// at 0.2 per-mille gives 0.002, and with an extended uncertainty of 0.0001 the TUR is
        /// 0.002 / 0.0002 = 10.000000.
        /// </summary>
        List<string> WriteMemterHeadData(MultUncer mu, double setValues, bool isTur)
        {
            List<string> _list = new List<string>();
            _list.Add(mu.multVolRangeValues.ToString());
            _list.Add(setValues.ToString());
            if (isTur)
            {
                double minVal = (SystemUnit.ToDisplayValue(_box.GetBoxMaxVoltRangeVal(), UnitIndex.Volt_DC) * (_configCali.voltagePrecisRange) / 1000 * 2);
                _list.Add((minVal / (2 * mu.dExtendedUncertainty)).ToString("f6"));
            }
            else
            {
                _list.Add("0");
            }

            return _list;
        }

        /// <summary>
        /// Gives a component's share of the combined variance in percent, to three decimals: 0.001
        /// against 0.002 gives 0.25 × 100 = "25.000".
        /// </summary>
        string GetSignificanceCheck(double dComponent, double dSyntheticUncertainty)
        {
            double num = Math.Pow((dComponent / dSyntheticUncertainty), 2);
            return string.Format("{0:f3}", (num * 100));
        }

        /// <summary>
        /// Compares exactly with 2, so a factor like 1.96 or 2.0001 is labelled "Standard
        /// Uncertainty".
        /// </summary>
        string GetDistribution(double dK)
        {
            if (dK == 2)
            {
                return "(95.45% k=2)";
            }
            else
            {
                return "Standard Uncertainty";
            }
        }

        /// <summary>
        /// Gives the expanded uncertainty of the reference reading for one grid row. Voltage uses a
        /// MultUncer at the set and measured voltages. Current needs shunt data for the row's
        /// range: the measured current times MeasureR is the meter's measured voltage, the set
        /// current times MeasureR its nominal voltage, and a CurrentUncer combines this with the
        /// shunt budget.
        /// </summary>
        double GetStandardTotalU(MultType type, int nRangeIndex, double dMeterValue, double dSetValue)
        {
            // Signs are dropped so discharge points with negative values give the same uncertainty
            // as charge points of equal size.
            dMeterValue = Math.Abs(dMeterValue);
            dSetValue = Math.Abs(dSetValue);
            if (type == MultType.Volts)
            {
                double dMeterDisValue = SystemUnit.ToDisplayValue(dMeterValue, UnitIndex.Volt_DC);
                var mmConfig = ExpUncertainty.GetmuConfig(SystemUnit.ToDisplayValue(dSetValue, UnitIndex.Volt_DC), _configCali, _digitalMeterDevInfo, _meterCalInfo, dMeterDisValue);

                MultUncer multUncer = new MultUncer();
                multUncer.Calculate(mmConfig);

                return multUncer.dExtendedUncertainty;
            }
            else
            {
                if (_dicResisDevInfo.ContainsKey(nRangeIndex) && _dicResisCalInfo.ContainsKey(nRangeIndex))
                {
                    var resisDevInfo = _dicResisDevInfo[nRangeIndex];
                    var resisCalInfo = _dicResisCalInfo[nRangeIndex];
                    double dMeterDisValue = SystemUnit.ToDisplayValue(dMeterValue, UnitIndex.Amps_DCA);
                    double setVolt = dMeterDisValue * resisCalInfo.MeasureR;
                    var mmConfig = ExpUncertainty.GetmuConfig(SystemUnit.ToDisplayValue(dSetValue, UnitIndex.Amps_DCA) * resisCalInfo.MeasureR, _configCali, _digitalMeterDevInfo, _meterCalInfo, setVolt);
                    // The shunt budget uses the measured current, not the set current, as its test
                    // current.
                    var suConfig = ExpUncertainty.GetsuConfig(dMeterDisValue, _configCali, resisDevInfo, resisCalInfo);
                    CurrentUncer cu = new CurrentUncer();

                    cu.Calculate(mmConfig, suConfig, resisCalInfo.Range);

                    return cu.dExtendedUncertainty;
                }
            }

            // Reached only for current rows whose range is missing from either shunt dictionary;
            // the box sheets print this value in "e3" format.
            return -999999999d;
        }
    }
}
