/*
 * Exports a list of calibration accuracy rows (CaliGridDate) to a file as Excel, PDF or plain
 * text, and fills two fixed Excel report templates. ExportPrecisDate is the entry point: it copies
 * the rows into _listCaliGridDateTemp, rejects an empty list, and then picks one writer by export
 * type and template. The generic Excel path builds a workbook through BtsExcel, registering
 * sheet-writer callbacks that read the fields set by that call. The template paths open a workbook
 * file, fill cells through the 1-based GetCell helper, then save to the target path. The PDF and
 * text paths each write three sections in order: base information, one row per distinct box, then
 * one row per accuracy point.
 */
using BTSDALib.Adjustment;
using BTSDALib.Export;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using Common.Unit;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using DorveMex.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Color = System.Drawing.Color;
using Image = iTextSharp.text.Image;

namespace DorveMex.BLL.Export
{
	/// <summary>
	/// Carries state between ExportPrecisDate and the writers it calls. The row list, time range,
	/// workbook and sheet fields are overwritten by each export, so one instance should run one
	/// export at a time.
	/// </summary>
	public class ExpCaliAccu
	{
		/// <summary>
		/// Calibration settings: the title string written into every output, the precision ranges,
		/// and the rules for choosing adjustment points.
		/// </summary>
		private CaliSystemConfig _configCali;
		/// <summary>
		/// Sink for the trace and error tips reported at the start and end of ExportPrecisDate.
		/// </summary>
		private ITipLog _logInfo;
		/// <summary>
		/// Report data for the "Experiment" template (sheets 0 to 2 of templet.xlsx). Must be set
		/// before that template is exported, because its writers read it without a null check.
		/// </summary>
		private ExperTemplInfo _experTemplInfo;
		/// <summary>
		/// Report data for the CALI_C template (C_templet.xlsx). Must be set before that export
		/// runs.
		/// </summary>
		private ExperTemplInfo_C _experTemplInfo_C;
		/// <summary>
		/// When true, the base information block leaves out the tool and multimeter IDs and the
		/// start and end times. The generic Excel sheet also starts its accuracy section at row 7
		/// instead of row 9.
		/// </summary>
		public bool bmanual { get; set; }
		public ExperTemplInfo experTemplInfo
		{
			get
			{
				return this._experTemplInfo;
			}
			set
			{
				this._experTemplInfo = value;
			}
		}

		public ExperTemplInfo_C experTemplInfo_C
		{
			get
			{
				return _experTemplInfo_C;
			}
			set
			{
				_experTemplInfo_C = value;
			}
		}
		/// <summary>
		/// Working copy of the rows for the current export. The BtsExcel sheet-writer callbacks
		/// read it as a field, not as a parameter, so it must hold the filtered rows before
		/// SaveExcel is called.
		/// </summary>
		private List<CaliGridDate> _listCaliGridDateTemp = new List<CaliGridDate>();

		/// <summary>
		/// Start of the accuracy run, written into the base information blocks as yyyy-MM-dd
		/// HH:mm:ss. Stays DateTime.MinValue until ExportPrecisDate sets it.
		/// </summary>
		private DateTime _startCaliAccuTime = DateTime.MinValue;

		private DateTime _endCaliAccuTime = DateTime.MinValue;

		/// <summary>
		/// Helper used only by the generic Excel path. Created fresh in ExportPrecisDate_excel and
		/// also used by the sheet writers to add styles and rows.
		/// </summary>
		private BtsExcel _btsExcel = null;

		/// <summary>
		/// Workbook of the generic Excel path. ExportPrecisSheetDate and ExportBoxInfoSheetDate
		/// create their fonts from it, so it must exist before the writers run.
		/// </summary>
		private XSSFWorkbook _workbook = null;

		/// <summary>
		/// Sheet for all rows. Its writer callback finds it through this field.
		/// </summary>
		private XSSFSheet _sheet_PrecisDate = null;

		/// <summary>
		/// Sheet for rows whose bError flag is set.
		/// </summary>
		private XSSFSheet _sheet_ErrorPrecisDate = null;

		/// <summary>
		/// Sheet with one row per distinct box.
		/// </summary>
		private XSSFSheet _sheet_BoxInfo = null;

		/// <summary>
		/// Cache for the 100-dash separator built by GetstrSegmentation. The empty starting value
		/// means "not built yet".
		/// </summary>
		private string _strSegmentation = "";

		/// <summary>
		/// Stores the configuration and the log sink. All other state is set per export by
		/// ExportPrecisDate.
		/// </summary>
		public ExpCaliAccu(CaliSystemConfig configCali, ITipLog logInfo)
		{
			this._configCali = configCali;
			this._logInfo = logInfo;
		}

		/// <summary>
		/// Copies the rows and the time range into fields, then sends them to one writer. Excel
		/// with the Experiment or CALI_C template drops AuxTemp rows first. Plain Excel, PDF and
		/// text keep AuxTemp rows and show "--" for their non-temperature columns. Returns false,
		/// with strError set, only when the list is empty. Every other path returns true and logs a
		/// finish tip, including the unsupported-type branch, which only logs an error.
		/// </summary>
		public bool ExportPrecisDate(List<CaliGridDate> listCaliGridDate, string strPath, DateTime startCaliAccuTime, DateTime endCaliAccuTime, CailEnum.eExportType etype, CailEnum.CustomExpTemplate customExpTemplate,out string strError)
		{
			strError = "";
			this._startCaliAccuTime = startCaliAccuTime;
			this._endCaliAccuTime = endCaliAccuTime;
			// A new list is built rather than keeping the caller's reference. The later filtering
			// and the row removal in the CALI_C writer then work on this copy and do not change
			// the caller's list.
			this._listCaliGridDateTemp = new List<CaliGridDate>();
			this._listCaliGridDateTemp.AddRange(listCaliGridDate);
			// Empty input stops here, before any file is opened or created, and the caller gets
			// the localized "no data" message in strError.
			if (this._listCaliGridDateTemp.Count < 1)
			{
				strError = Common.Resource.Resource.ExportFailedNoCalibrationAccuracyData;
				this._logInfo.SendTip(Leaver.Error, strError);
				return false;
			}
			this._logInfo.SendTip(Leaver.Trace, Common.Resource.Resource.StartToExportAccuracyData);
			if (etype == CailEnum.eExportType.Excel)
			{
				if (customExpTemplate == CailEnum.CustomExpTemplate.Experiment)
				{
					// The Experiment writers receive the filtered list as an argument, and the
					// field is also replaced so both hold the same rows.
					this._listCaliGridDateTemp = this._listCaliGridDateTemp.Where((CaliGridDate q) => q.RowType != CaliType.eStepType.AuxTemp).ToList<CaliGridDate>();
					this.ExportPrecisDate_excel_Experiment(strPath, this._listCaliGridDateTemp);
				}
                else if (customExpTemplate== CailEnum.CustomExpTemplate.CALI_C)
                {
                    this._listCaliGridDateTemp = this._listCaliGridDateTemp.Where((CaliGridDate q) => q.RowType != CaliType.eStepType.AuxTemp).ToList<CaliGridDate>();
                    this.ExportCaliDebugCali_excel_C(strPath, this._listCaliGridDateTemp);
                }
                else
                {
					// Takes no list argument: the sheet-writer callbacks read
					// _listCaliGridDateTemp, which in this branch still contains AuxTemp rows.
					ExportPrecisDate_excel(strPath);
				}
			}
			else if (etype == CailEnum.eExportType.Pdf)
			{
				this.ExportPrecisDate_pdf(strPath, this._listCaliGridDateTemp);
			}
			else if (etype == CailEnum.eExportType.Txt)
			{
				this.ExportPrecisDate_txt(strPath, this._listCaliGridDateTemp);
			}
			else
			{
				// Only logged. Nothing is written, and the method still falls through to the
				// finish tip and returns true.
				this._logInfo.SendTip(Leaver.Error, string.Format(Common.Resource.Resource1.UnsupportedExportType, etype.ToString()));
			}
			// strPath is reported here whatever branch ran, including the unsupported-type branch.
			this._logInfo.SendTip(Leaver.Trace, string.Format(Common.Resource.Resource1.FinishedExportingPrecisionData, strPath));
			return true;
		}

        /// <summary>
        /// Fills the CALI_C report template. The cover sheet and data table are filled first, then
        /// the appearance-check sheet, and the workbook is written to strPath with FileMode.Create,
        /// so an existing file there is replaced. Exceptions from the cover sheet are logged and
        /// rethrown, so no output file is created if they occur.
        /// </summary>
        public void ExportCaliDebugCali_excel_C(string strPath, List<CaliGridDate> listCaliGridDateTemp)
        {
            XSSFWorkbook workbook = null;
            //工作表模板
            using (FileStream fileStream = new FileStream("C_templet.xlsx", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // C_templet.xlsx is resolved against the process working directory. The template
                // is read fully into memory and its stream is closed before the output is written,
                // so the template file itself is never changed.
                workbook = new XSSFWorkbook(fileStream);
            }

            // Export_excel_Experiment_Home_C may remove up to two rows from listCaliGridDateTemp,
            // and this list is the same object as the caller's field.
            this.Export_excel_Experiment_Home_C(workbook, listCaliGridDateTemp);
            this.Export_excel_Experiment_ApperCheck(workbook);
            // 保存测试结果到Excel文件
            using (FileStream fileStream2 = new FileStream(strPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // Writing the in-memory workbook is what creates the output. The explicit Close
                // inside the using block has no further effect beyond the dispose that follows.
                workbook.Write(fileStream2);
                fileStream2.Close();
            }
        }

        /// <summary>
        /// Fills the named sheet of the CALI_C template. It writes header cells, then removes rows
        /// for unselected full-range points. It writes one table row per remaining point from row
        /// 51, deletes the unused template rows below the table, and finally fills the uncertainty
        /// block, whose addresses depend on how many rows were deleted. Expects a non-empty list,
        /// because it reads the first row's box; ExportPrecisDate guarantees this.
        /// </summary>
        private void Export_excel_Experiment_Home_C(XSSFWorkbook workbook, List<CaliGridDate> listCaliGridDateTemp)
        {
            try
            {
                //特定名称
                ISheet sheet = workbook.GetSheet("校准报告模板");

                //报告编号
                ICell cell = this.GetCell(sheet, 5, 8);
                // GetCell takes 1-based row and column numbers, so (5, 8) is Excel cell H5. Every
                // coordinate in this method follows that convention.
                cell.SetCellValue(_experTemplInfo_C.strReportNo);

                //设备类型
                cell = this.GetCell(sheet, 6, 8);
                // Fixed text, not taken from _experTemplInfo_C. The same fixed wording appears in
                // the appearance-check sheet.
                cell.SetCellValue("鼎越充放电机");

                //设备建议编号
                cell = this.GetCell(sheet, 7, 8);
                cell.SetCellValue(_experTemplInfo_C.strEquipmentNo);

                //设备型号
                cell = this.GetCell(sheet, 8, 8);
                cell.SetCellValue(_experTemplInfo_C.strModelType);

                //制造厂
                cell = this.GetCell(sheet, 9, 8);
                cell.SetCellValue("鼎越");

                //设备位置
                cell = this.GetCell(sheet, 10, 8);
                cell.SetCellValue(_experTemplInfo_C.strPosition);

                //校准、有效期
                cell = this.GetCell(sheet, 13, 3);
                cell.SetCellValue(_experTemplInfo_C.strCaliDate);
                cell = this.GetCell(sheet, 13, 10);
                cell.SetCellValue(_experTemplInfo_C.strExpiryDate);

                //校准和批准
                cell = this.GetCell(sheet, 16, 3);
                cell.SetCellValue(_experTemplInfo_C.strCaliPerson);
                cell = this.GetCell(sheet, 16, 10);
                cell.SetCellValue(_experTemplInfo_C.strCheckPerson);

                //标准
                cell = this.GetCell(sheet, 28, 2);
                cell.SetCellValue(_experTemplInfo_C.MultiMeterName);
                cell = this.GetCell(sheet, 28, 4);
                cell.SetCellValue(_experTemplInfo_C.MultiMeterNo);
                cell = this.GetCell(sheet, 28, 8);
                cell.SetCellValue(_experTemplInfo_C.MultiMeterCertNo);
                cell = this.GetCell(sheet, 28, 10);
                // Null, empty or whitespace expiry values become an empty cell. Otherwise only the
                // text before the first space is kept, so a value holding a date followed by a
                // time keeps just the date part.
                if (string.IsNullOrWhiteSpace(_experTemplInfo_C.MultiMeterExpiryDate))
                {
                    cell.SetCellValue("");
                }
                else
                {
                    string[] DateTimeNo = _experTemplInfo_C.MultiMeterExpiryDate.Split(' ');
                    cell.SetCellValue(DateTimeNo[0]);
                }

                cell = this.GetCell(sheet, 29, 2);
                cell.SetCellValue(_experTemplInfo_C.CurrSensorName);
                cell = this.GetCell(sheet, 29, 4);
                cell.SetCellValue(_experTemplInfo_C.CurrSensorNo);
                cell = this.GetCell(sheet, 29, 8);
                cell.SetCellValue(_experTemplInfo_C.CurrSensorCertNo);
                cell = this.GetCell(sheet, 29, 10);
                if (string.IsNullOrWhiteSpace(_experTemplInfo_C.CurrSensorExpiryDate))
                {
                    cell.SetCellValue("");
                }
                else
                {
                    string[] DateTimeNo = _experTemplInfo_C.CurrSensorExpiryDate.Split(' ');
                    cell.SetCellValue(DateTimeNo[0]);
                }

                //校准环境
                cell = this.GetCell(sheet, 35, 2);
                cell.SetCellValue(_experTemplInfo_C.strPosition);

                //精度值
                string vString = $"电压精度值：≤±{_configCali.voltagePrecisRange}‰";
                string cString = $"电流精度值：≤±{_configCali.currentPrecisRange}‰";
                cell = this.GetCell(sheet, 43, 2);
                cell.SetCellValue(vString);
                cell = this.GetCell(sheet, 44, 2);
                cell.SetCellValue(cString);
                //校正数据

                var box = listCaliGridDateTemp[0].caliChl.Box;

                #region 获取计算数据源
                // If no row carries data in a given list, that list stays empty, and the matching
                // loop in Export_excel_Experiment_Uncertainity writes nothing.
                List<double> listMeterValue_ALDETOR_CV = new List<double>();
                List<double> listMeterValue_ALDETOR_CC = new List<double>();
                List<double> listshowValue_ALDETOR_CV = new List<double>();
                List<double> listshowValue_ALDETOR_CC = new List<double>();
                // Each of the four lists is replaced whenever a later row has a non-empty one. The
                // result is the list from the last row that has data, not a merge of all rows. The
                // lists are shared references, not copies.
                for (global::System.Int32 i = 0; i < listCaliGridDateTemp.Count; i++)
                {
                    if (listCaliGridDateTemp[i].listMeterValue_ALDETOR_CV.Count != 0)
                    {
                        listMeterValue_ALDETOR_CV = listCaliGridDateTemp[i].listMeterValue_ALDETOR_CV;
                    }
                    if (listCaliGridDateTemp[i].listMeterValue_ALDETOR_CC.Count != 0)
                    {
                        listMeterValue_ALDETOR_CC = listCaliGridDateTemp[i].listMeterValue_ALDETOR_CC;
                    }
                    if (listCaliGridDateTemp[i].listshowValue_ALDETOR_CV.Count != 0)
                    {
                        listshowValue_ALDETOR_CV = listCaliGridDateTemp[i].listshowValue_ALDETOR_CV;
                    }
                    if (listCaliGridDateTemp[i].listshowValue_ALDETOR_CC.Count != 0)
                    {
                        listshowValue_ALDETOR_CC = listCaliGridDateTemp[i].listshowValue_ALDETOR_CC;
                    }

                }
                #endregion

                // The out parameter gives a new list on every call, so the second GetAdjustPrec
                // call does not add to the points of the first.
                List<double> listAdjustValue = new List<double>();
                // Asks for the adjustment points of type 17 at range index 0. If the box's maximum
                // voltage range value is not among those points, the first row of type 17 whose
                // SetValue equals that maximum is removed from the table. At most one row is
                // removed.
                this.GetAdjustPrec(this._configCali, box, 0, 17, out listAdjustValue, 1);
                double rangeValue = box.GetBoxMaxVoltRangeVal();
                // Contains compares doubles exactly. A ratio point of 100 % gives rangeVal * 100 /
                // 100, which matches only if that arithmetic returns the same double.
                if (!listAdjustValue.Contains(rangeValue))
                {
                    List<CaliGridDate> listCaliGridDateRemove = (from f in listCaliGridDateTemp
                                                                 where f.byCaliType == 17 && (double)f.SetValue == rangeValue
                                                                 select f).ToList<CaliGridDate>();
                    if (listCaliGridDateRemove.Count > 0)
                    {
                        listCaliGridDateTemp.Remove(listCaliGridDateRemove[0]);
                    }
                }
                // Same check for type 18 against the maximum current range, using the last index
                // of CCRangeHigh. The point list comes from that range index, and the value to
                // look for comes from the box's maximum current range.
                this.GetAdjustPrec(this._configCali, box, box.CCRangeHigh.Count - 1, 18, out listAdjustValue, 1);
                rangeValue = box.GetBoxMaxCurrRangeVal();
                if (!listAdjustValue.Contains(rangeValue))
                {
                    List<CaliGridDate> listCaliGridDateRemove = (from f in listCaliGridDateTemp
                                                                 where f.byCaliType == 18 && (double)f.SetValue == rangeValue
                                                                 select f).ToList<CaliGridDate>();
                    if (listCaliGridDateRemove.Count > 0)
                    {
                        listCaliGridDateTemp.Remove(listCaliGridDateRemove[0]);
                    }
                }
                // Taken after the removals. It sets both the number of table rows written and the
                // number of template rows deleted below them.
                int count = listCaliGridDateTemp.Count;
                // Row i goes to sheet row 51 + i. The columns hold channel, range, step label, set
                // value (4 decimals), meter value (6), meter difference (6), tolerance, and PASS
                // or FAIL in column 10.
                for (int i = 0; i < listCaliGridDateTemp.Count<CaliGridDate>(); i++)
                {
                    cell = this.GetCell(sheet, 51 + i, 2);
                    cell.SetCellValue(listCaliGridDateTemp[i].ChlID.ToString());
                    cell = this.GetCell(sheet, 51 + i, 3);
                    cell.SetCellValue(listCaliGridDateTemp[i].nRangeVal.ToString());
                    cell = this.GetCell(sheet, 51 + i, 4);
                    cell.SetCellValue(this.StepTypeText(listCaliGridDateTemp[i].RowType));
                    cell = this.GetCell(sheet, 51 + i, 5);
                    cell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue).ToString("f4"));
                    cell = this.GetCell(sheet, 51 + i, 6);
                    cell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].MeterValue).ToString("f6"));
                    cell = this.GetCell(sheet, 51 + i, 7);
                    cell.SetCellValue(CaliType.byCaliTypeDisplayValue_A(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[i])).ToString("f6"));
                    // Tolerance = precision range for the type × range value in display units ÷
                    // 1000, so the range is read as per mille. For example, 0.5 ‰ on a 100 V range
                    // gives 0.5 × 100 / 1000 = 0.05. Written as text through ToString, not as a
                    // number.
                    string tab = (CaliCallMethod.GetCaliTypePrecisRange(this._configCali, listCaliGridDateTemp[i].byCaliType) * this.GetRangeValue(box, listCaliGridDateTemp[i].nRangeIndex, listCaliGridDateTemp[i].byCaliType) / 1000.0).ToString();
                    cell = this.GetCell(sheet, 51 + i, 8);
                    cell.SetCellValue(tab);
                    sheet.AddMergedRegion(new CellRangeAddress(50 + i, 50 + i, 7, 8));
                    cell.CellStyle.Alignment = HorizontalAlignment.CenterSelection;
                    // bError alone decides the verdict. The tolerance in column 8 is not compared
                    // here.
                    string text = listCaliGridDateTemp[i].bError ? "FAIL" : "PASS";
                    cell = this.GetCell(sheet, 51 + i, 10);
                    cell.SetCellValue(text);
                }
                // The template holds 0-based rows 50 to 549 (Excel rows 51 to 550) for up to 500
                // points. num3 is the 0-based index of the first unused row.
                int num3 = 50 + count;
                int j = 549;
                while (j >= num3)
                {
                    // Each pass moves every row below j up by one, which removes row j. Going from
                    // 549 down to num3 removes 500 − count rows. For count = 10, that is 0-based
                    // rows 60 to 549, or 490 rows, which is the offset the uncertainty block uses.
                    sheet.ShiftRows(j + 1, sheet.LastRowNum, -1);
                    j--;
                }
                // Must run after the row deletion: it computes the new addresses of template rows
                // 556 and above by subtracting 500 − count.
                this.Export_excel_Experiment_Uncertainity(sheet, count, listMeterValue_ALDETOR_CV, listMeterValue_ALDETOR_CC, listshowValue_ALDETOR_CV, listshowValue_ALDETOR_CC);
            }
            catch (Exception ex)
            {
                // Logged with the method's tag and rethrown, so ExportCaliDebugCali_excel_C never
                // writes a partly filled workbook.
                LogNC.LogErr("Export_excel_Experiment_Home Exception:" + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 获取精度校准档位电压或电流系数
        /// </summary>
        /// <param name="configCali">系统配置</param>
        /// <param name="box">通道箱</param>
        /// <param name="nRangeIndex">档位索引</param>
        /// <param name="byCaliType">校准类型</param>
        /// <param name="listAdjustValue">档位系数</param>
        /// <param name="taskID">精度校准任务(1、粗放 精度 4、二次精度)</param>
        /// <returns></returns>
        public bool GetAdjustPrec(
            CaliSystemConfig configCali,
            CailBox box, 
            int nRangeIndex, 
            byte byCaliType, 
            out List<double> listAdjustValue, 
            int taskID = 1)
        {
            // The out list always starts empty. If no selection type matches, or the custom points
            // do not qualify, the method returns false with the list still empty.
            listAdjustValue = new List<double>();
            bool result = false;
            // Task 1 always uses the global configuration. Any other task first looks for its own
            // entry in listSubPrecisionPointCustom.
            if (taskID != 1)
            {
                List<SubPrecisionPoint> listSub_precisionPointCustom = (from f in configCali.listSubPrecisionPointCustom
                                                                        where f.TaskId == taskID
                                                                        select f).ToList<SubPrecisionPoint>();
                // Only the first entry with this TaskId is used. A missing entry, or one marked
                // IsDefault, falls through to the global settings below. A non-default entry
                // returns here even when its selection type is neither eAuto nor eCustom; in that
                // case the result is false.
                if (listSub_precisionPointCustom.Count > 0 && !listSub_precisionPointCustom[0].IsDefault)
                {
                    if (listSub_precisionPointCustom[0].precisionSelectType == CailEnum.SelectType.eAuto)
                    {
                        result = this.GetAdjustPrecValue(box, nRangeIndex, byCaliType, ref listAdjustValue);
                    }
                    else if (listSub_precisionPointCustom[0].precisionSelectType == CailEnum.SelectType.eCustom)
                    {
                        result = this.GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, ref listAdjustValue, taskID);
                    }
                    return result;
                }
            }
            // Global fallback. eAuto gives the fixed percentage points, and eCustom gives the
            // configured points.
            if (configCali.precisionSelectType == CailEnum.SelectType.eAuto)
            {
                result = this.GetAdjustPrecValue(box, nRangeIndex, byCaliType, ref listAdjustValue);
            }
            else if (configCali.precisionSelectType == CailEnum.SelectType.eCustom)
            {
                // Passes 0, not 1, as taskID. Since 0 is not 1, GetAdjustPrecValueCustom still
                // looks for sub-point entries with TaskId 0 before it uses the global custom
                // points.
                result = this.GetAdjustPrecValueCustom(configCali, box, nRangeIndex, byCaliType, ref listAdjustValue, 0);
            }
            return result;
        }

        /// <summary>
        /// Builds the automatic point set: fixed percentages of the range value for the given range
        /// index and calibration type. Always returns true.
        /// </summary>
        private bool GetAdjustPrecValue(
            CailBox box, 
            int nRangeIndex, 
            byte byCaliType, 
            ref List<double> listAdjustValue)
        {
            double rangeVal = box.GetRangeVal(nRangeIndex, byCaliType);
            // Points at 7, 20, 45, 70 and 100 % of the range. For a range value of 5, the list is
            // 0.35, 1.0, 2.25, 3.5 and 5.0, in base units as returned by GetRangeVal.
            double[] array = new double[]
            {
                7.0,
                20.0,
                45.0,
                70.0,
                100.0
            };
            double[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                double item = array2[i];
                // Values are added, not assigned, so the list keeps anything already in it.
                // GetAdjustPrec always passes a fresh list.
                listAdjustValue.Add(rangeVal * item / 100.0);
            }
            return true;
        }

        /// <summary>
        /// Picks the custom point list to use. For taskID other than 1, the first sub-point entry
        /// with that TaskId is used if one exists, and its result is returned even when it is
        /// false. Otherwise the global custom points are used.
        /// </summary>
        private bool GetAdjustPrecValueCustom(
            CaliSystemConfig _configCali, 
            CailBox box, 
            int nRangeIndex, 
            byte byCaliType, 
            ref List<double> listAdjustValue, 
            int taskID)
        {
            if (taskID != 1)
            {
                // No IsDefault test here, unlike GetAdjustPrec, so a default entry with this
                // TaskId is still used once this method is reached.
                List<SubPrecisionPoint> val = _configCali.listSubPrecisionPointCustom.Where((SubPrecisionPoint f) => f.TaskId == taskID).ToList();
                if (val.Count > 0)
                {
                    if (this.GetAdjustPrecValueCustomFromConfig(val[0].listPrecisionPointCustom, val[0].precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, ref listAdjustValue))
                    {
                        return true;
                    }
                    return false;
                }
            }
            // Reached for task 1, or when no entry with the task's TaskId exists.
            if (this.GetAdjustPrecValueCustomFromConfig(_configCali.listPrecisionPointCustom, _configCali.precisionSelectValueWayCustom, box, nRangeIndex, byCaliType, ref listAdjustValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the configured custom points into adjustment values. A point is kept only if its
        /// step type matches the type, it is selected, and its nRangeID equals the 0-based range
        /// index plus one, so range IDs are 1-based. Returns false when nothing matches or the
        /// value way is unknown. An unknown way can leave the list empty.
        /// </summary>
        private bool GetAdjustPrecValueCustomFromConfig(
            List<PrecisionPoint> listPrecisionPointCustom, 
            CailEnum.SelectValueWay precisionSelectValueWayCustom, 
            CailBox box, 
            int nRangeIndex, 
            byte byCaliType, 
            ref List<double> listAdjustValue)
        {
            // The step type derived from the calibration type byte decides which configured points
            // apply. For example, type 17 and type 18 map to whatever steps CaliType.GetType
            // assigns them.
            CaliType.eStepType type = CaliType.GetType(byCaliType);
            List<PrecisionPoint> list = (from f in listPrecisionPointCustom
                                         where f.CaliStepType == type && f.IsSelect && f.nRangeID == nRangeIndex + 1
                                         select f).ToList<PrecisionPoint>();
            if (list.Count < 1)
            {
                return false;
            }
            // eRatio stores percentages of the range. A dProportion of 45 on a range value of 10
            // gives 10 × 45 / 100 = 4.5.
            if (precisionSelectValueWayCustom == CailEnum.SelectValueWay.eRatio)
            {
                double rangeVal = box.GetRangeVal(nRangeIndex, byCaliType);
                foreach (PrecisionPoint current in list)
                {
                    listAdjustValue.Add(rangeVal * current.dProportion / 100.0);
                }
            }
            else
            {
                // Any way other than eRatio and eValue returns false. No values are added in that
                // case.
                if (precisionSelectValueWayCustom != CailEnum.SelectValueWay.eValue)
                {
                    return false;
                }
                // eValue stores absolute values in display units. Current points are converted
                // with the AuxCurrPrecisionCaliName unit and all others with the voltage unit, so
                // the results are base values like those of the ratio branch.
                CailEnum.MultType multType = CaliType.GetMultType(byCaliType);
                foreach (PrecisionPoint current2 in list)
                {
                    if (multType == CailEnum.MultType.Cur)
                    {
                        listAdjustValue.Add(SystemUnit.ToBaseValue(current2.dValue, UnitIndex.AuxCurrPrecisionCaliName));
                    }
                    else
                    {
                        listAdjustValue.Add(SystemUnit.ToBaseValue(current2.dValue, UnitIndex.VoltageName));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the uncertainty block of the CALI_C sheet. Its template rows 556 to 577 have moved
        /// up by 500 − count after the table rows were deleted. The method writes standard and
        /// error constants, the four reading series, and two expanded-uncertainty formulas. Assumes
        /// _experTemplInfo_C is set.
        /// </summary>
        private void Export_excel_Experiment_Uncertainity(ISheet sheet, int count, List<double> listMeterValue_ALDETOR_CV,List<double> listMeterValue_ALDETOR_CC, List<double> listshowValue_ALDETOR_CV,List<double>listshowValue_ALDETOR_CC)
        {
            // Template row r is now at r − rowOffset. With count = 10, rowOffset is 490, so
            // template row 558 becomes sheet row 68.
            int rowOffset = 500 - count;
            ICell cell = null;

            #region 不确定度公式内容
            //电流综合精度标准不确定度
            cell = this.GetCell(sheet, 558 - rowOffset, 4);
            cell.SetCellValue(_experTemplInfo_C.CurrStandards_A);

            //标称误差
            cell = this.GetCell(sheet, 556 - rowOffset, 12);
            cell.SetCellValue(_experTemplInfo_C.CurrMPEV_A);
            cell = this.GetCell(sheet, 557 - rowOffset, 12);
            cell.SetCellValue(_experTemplInfo_C.VoltMPEV_V);
            cell = this.GetCell(sheet, 558 - rowOffset, 12);
            cell.SetCellValue(_experTemplInfo_C.CurrRange_A);
            // Each series fills one row starting at column C, one value per column. The formulas
            // below only cover C to L, so at most the first ten values are used.
            for (int i = 0; i < listMeterValue_ALDETOR_CC.Count; i++)
            {
                cell = this.GetCell(sheet, 564 - rowOffset, 3 + i);
                cell.SetCellValue(SystemUnit.ToDisplayValue(listMeterValue_ALDETOR_CC[i], UnitIndex.AUXCurrentName));
            }

            for (int i = 0; i < listMeterValue_ALDETOR_CV.Count; i++)
            {
                cell = this.GetCell(sheet, 565 - rowOffset, 3 + i);
                cell.SetCellValue(SystemUnit.ToDisplayValue(listMeterValue_ALDETOR_CV[i], UnitIndex.VoltageName));
            }

            for (int i = 0; i < listshowValue_ALDETOR_CC.Count; i++)
            {
                cell = this.GetCell(sheet, 570 - rowOffset, 3 + i);
                cell.SetCellValue(SystemUnit.ToDisplayValue(listshowValue_ALDETOR_CC[i], UnitIndex.AUXCurrentName));
            }

            for (int i = 0; i < listshowValue_ALDETOR_CV.Count; i++)
            {
                cell = this.GetCell(sheet, 571 - rowOffset, 3 + i);
                cell.SetCellValue(SystemUnit.ToDisplayValue(listshowValue_ALDETOR_CV[i], UnitIndex.VoltageName));
            }

            // Output cell for the first formula, in column H of the shifted template row 575. The
            // formula takes D556 and L556 divided by √3, adds the STDEV of the C:L reading rows
            // 564 and 570, squares and sums both terms, takes the square root, doubles it, and
            // divides by L558. All row numbers are shifted by rowOffset.
            cell = this.GetCell(sheet, 575 - rowOffset, 8);
            //单次
            string formula_CV = string.Format("2*SQRT((D{0}/SQRT(3)+STDEV(C{1}:L{2}))^2+(L{3}/SQRT(3)+STDEV(C{4}:L{5}))^2)/L{6}", new object[]
		    {
			556-rowOffset,
			564-rowOffset,
			564-rowOffset,
			556-rowOffset,
			570-rowOffset,
			570-rowOffset,
			558-rowOffset

            });
            // SetCellFormula stores the text without calculating it. The cached value is filled in
            // only when the workbook is recalculated; see ForceFormulaRecalculation below.
            cell.SetCellFormula(formula_CV);
            cell = this.GetCell(sheet, 577 - rowOffset, 8);

            //批次
            string formula_CC = string.Format("2*SQRT((D{0}/SQRT(3)+STDEV(C{1}:L{2}))^2+(L{3}/SQRT(3)+STDEV(C{4}:L{5}))^2)/L{6}", new object[]
            {
            557-rowOffset,
            565-rowOffset,
            565-rowOffset,
            557-rowOffset,
            571-rowOffset,
            571-rowOffset,
            559-rowOffset

            });
            // Second formula in shifted row 577. It uses the same shape over rows 557, 565 and 571
            // and divides by L559. No cell in row 559 column L is written here, so its content
            // comes from the template.
            cell.SetCellFormula(formula_CC);
            // Asks the spreadsheet application to recalculate on open, so the two formulas and any
            // template formulas that refer to the moved rows show current values.
            sheet.ForceFormulaRecalculation = true;
            #endregion
        }

        /// <summary>
        /// Fills the appearance-check sheet of the CALI_C template with the calibration date, a
        /// one-line device summary and the person names. Requires a sheet with the exact name shown
        /// and a set _experTemplInfo_C.
        /// </summary>
        private void Export_excel_Experiment_ApperCheck(XSSFWorkbook workbook)
        {
            ISheet sheetApperCheck = workbook.GetSheet("外观检查项");

            // Cell G3. strCaliDate is a DateTime here: its Year, Month and Day give a text such as
            // "2 年 3 月 4 日" style output, with the numbers not padded.
            ICell cellKCTime = this.GetCell(sheetApperCheck, 3, 7);
            string dateinfo = string.Format("{0} 年 {1} 月 {2} 日", _experTemplInfo_C.strCaliDate.Year, _experTemplInfo_C.strCaliDate.Month, _experTemplInfo_C.strCaliDate.Day);
            cellKCTime.SetCellValue(dateinfo);


            // One long cell text with fixed spacing between the fields. ToShortDateString follows
            // the current culture, unlike the Chinese date pattern used above.
            string strToolInfo = string.Format("设备类型：    鼎越充放电机                           设备型号：{0}                                    设备编号：{1}                        校准日期：{2}"
                , this._experTemplInfo_C.strModelType
                , this._experTemplInfo_C.strEquipmentNo
                , this._experTemplInfo_C.strCaliDate.ToShortDateString());
            ICell cellToolInfo = this.GetCell(sheetApperCheck, 4, 2);
            cellToolInfo.SetCellValue(strToolInfo);

            string strPersonInfo = string.Format("校准人员：{0}                                                                  确认人：{1}"
               , this._experTemplInfo_C.strCaliPerson
               , this._experTemplInfo_C.strCheckPerson);
            ICell cellPersonInfo = this.GetCell(sheetApperCheck, 19, 2);
            cellPersonInfo.SetCellValue(strPersonInfo);

        }
        /// <summary>
        /// Maps a step type to its label with a unit in brackets, for column 4 of the CALI_C table.
        /// Any type not listed gives an empty string.
        /// </summary>
        private string StepTypeText(CaliType.eStepType type)
        {
            string result = string.Empty;
            switch (type)
            {
                case CaliType.eStepType.CC:
                    result = "CC(A)";
                    return result;
                case CaliType.eStepType.CV:
                    result = "CV(V)";
                    return result;
                case CaliType.eStepType.DC:
                    result = "DC(A)";
                    return result;
                case CaliType.eStepType.DV:
                    result = "DV(V)";
                    return result;
                case CaliType.eStepType.AuxDV:
                    result = "AuxDV(V)";
                    return result;
                case CaliType.eStepType.AuxTemp:
                    result = "AuxTemp(℃)";
                    return result;
                case CaliType.eStepType.ResCV:
                    result = "ResCV(V)";
                    return result;
                case CaliType.eStepType.ResDV:
                    result = "ResDV(V)";
                    return result;
            }
            return result;
        }

        /// <summary>
        /// Range value in display units for the table's tolerance column. Current types use the
        /// AUXCurrentName unit, and everything else uses the voltage unit.
        /// </summary>
        private double GetRangeValue(CailBox box, int rangeIndex, byte byCaliType)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Cur)
            {
                return SystemUnit.ToDisplayValue(box.GetBoxCurrRangeVal(rangeIndex), UnitIndex.AUXCurrentName);
            }
            return SystemUnit.ToDisplayValue(box.GetBoxVoltRangeVal(rangeIndex), UnitIndex.VoltageName);
        }

        /// <summary>
        /// Fills the Experiment template, templet.xlsx from the working directory, in three steps:
        /// general information on sheet 0, the summary matrix on sheet 1, and raw accuracy data on
        /// sheet 2. The result is then written to strPath, replacing any existing file.
        /// </summary>
        private void ExportPrecisDate_excel_Experiment(string strPath, List<CaliGridDate> listCaliGridDateTemp)
        {
            XSSFWorkbook workbook = null;
            // The template is loaded into memory and its stream closed before the output is
            // created, so the output path may be the same folder but the template is not changed.
            using (FileStream fileStream = new FileStream("templet.xlsx", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = new XSSFWorkbook(fileStream);
            }
            // The three sheets are independent, but all depend on _experTemplInfo, and the summary
            // also uses it for its limit rows.
            this.Export_excel_Experiment_Home(workbook, listCaliGridDateTemp);
            this.Export_excel_Experiment_Summary(workbook, listCaliGridDateTemp);
            this.Export_excel_Experiment_AccuracyData(workbook, listCaliGridDateTemp);
            using (FileStream fileStream2 = new FileStream(strPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                workbook.Write(fileStream2);
                fileStream2.Close();
            }
        }

        /// <summary>
        /// Writes device, person, measuring-tool and range details onto the first sheet by 1-based
        /// cell position. The voltage and current ranges come from the first row's box, and the
        /// accuracy lines come from _experTemplInfo.
        /// </summary>
        private void Export_excel_Experiment_Home(XSSFWorkbook workbook, List<CaliGridDate> listCaliGridDateTemp)
        {
            ISheet sheet = workbook.GetSheetAt(0);
            ICell cell = this.GetCell(sheet, 6, 7);
            cell.SetCellValue(this._experTemplInfo.DevGeneralList.EquipmentName);
            cell = this.GetCell(sheet, 6, 19);
            cell.SetCellValue(this._experTemplInfo.DevGeneralList.AssetNumber);
            cell = this.GetCell(sheet, 7, 7);
            cell.SetCellValue(this._experTemplInfo.DevGeneralList.EquipmentManufacturerInfo);
            cell = this.GetCell(sheet, 7, 19);
            cell.SetCellValue(this._experTemplInfo.DevGeneralList.Model);
            cell = this.GetCell(sheet, 8, 7);
            cell.SetCellValue(this._experTemplInfo.DevGeneralList.AssetNumber);
            cell = this.GetCell(sheet, 12, 6);
            // The slashes are escaped so they print as '/' whatever date separator the current
            // culture uses, giving for example 2024/3/4 style output without zero padding.
            cell.SetCellValue(DateTime.Now.ToString("yyyy\\/M\\/d"));
            cell = this.GetCell(sheet, 12, 20);
            cell.SetCellValue(string.Format("{0}/{1}", this._experTemplInfo.PersonInfoSheet.JobNumber, this._experTemplInfo.PersonInfoSheet.Name));
            cell = this.GetCell(sheet, 13, 11);
            cell.SetCellValue(this._experTemplInfo.strCaliValidityPeriodLength);
            cell = this.GetCell(sheet, 20, 7);
            cell.SetCellValue(this._experTemplInfo.MultToolInfoSheet.Model);
            cell = this.GetCell(sheet, 20, 11);
            cell.SetCellValue(this._experTemplInfo.MultToolInfoSheet.AssetNumber);
            cell = this.GetCell(sheet, 20, 15);
            cell.SetCellValue(this._experTemplInfo.MultToolInfoSheet.MeasurementNumber);
            cell = this.GetCell(sheet, 20, 19);
            cell.SetCellValue(this._experTemplInfo.MultToolInfoSheet.EffectiveDate);
            // Always true when called from ExportPrecisDate, which rejects an empty list. The
            // guard only skips the two range cells.
            if (listCaliGridDateTemp.Count > 0)
            {
                CailBox box = listCaliGridDateTemp[0].caliChl.Box;
                cell = this.GetCell(sheet, 34, 4);
                cell.SetCellValue(string.Format("0V-{0}V", SystemUnit.ToDisplayValue(box.GetBoxMaxVoltRangeVal(), UnitIndex.VoltageName)));
                cell = this.GetCell(sheet, 36, 4);
                cell.SetCellValue(string.Format("0A-{0}A", SystemUnit.ToDisplayValue(box.GetBoxMaxCurrRangeVal(), UnitIndex.AUXCurrentName)));
            }
            cell = this.GetCell(sheet, 34, 10);
            // The accuracy factor is stored as a fraction. 0.001 becomes "±0.1%FS".
            cell.SetCellValue(string.Format("±{0}%FS", this._experTemplInfo.DevGeneralList.VoltageAccuracyCalculation * 100.0));
            cell = this.GetCell(sheet, 36, 10);
            cell.SetCellValue(string.Format("±{0}%FS", this._experTemplInfo.DevGeneralList.CurrentAccuracyCalculation * 100.0));
        }

        /// <summary>
        /// Builds a matrix on the second sheet: one data row per group of rows sharing
        /// CaliGridDateText, starting at row 8, with columns from 3. Each point normally takes two
        /// columns, the meter difference and the sample difference. DV and AuxDV points take only
        /// the sample difference. Header row 7 and limit rows 2 to 6 are written the first time a
        /// column position is reached. Main-device groups come first; aux groups continue from the
        /// column after the last main column.
        /// </summary>
        private void Export_excel_Experiment_Summary(XSSFWorkbook workbook, List<CaliGridDate> listCaliGridDateTemp)
        {
            ISheet sheet = workbook.GetSheetAt(1);
            // Next column that still needs its header and limit rows. It only grows, so each
            // column gets its header once, from the first group that reaches it.
            int nSummaryColID = 3;
            // A row counter despite its name: the sheet row of the current group, starting at 8
            // and increasing by one per group, main and aux together.
            int i_Col = 8;
            IEnumerable<CaliGridDate> listCaliGridDateMainDev = from f in listCaliGridDateTemp
                                                                where f.RowType.IsMainDevType()
                                                                select f;
            IEnumerable<CaliGridDate> listCaliGridDateAuxDev = from f in listCaliGridDateTemp
                                                               where !f.RowType.IsMainDevType()
                                                               select f;
            // Column cursor within a group, reset to 3 for every main group. After the loop it
            // holds the column after the last main group's last point. Aux groups start there, or
            // at 3 if there are no main groups.
            int nTotalCount = 3;
            using (IEnumerator<IGrouping<string, CaliGridDate>> enumerator = (from p in listCaliGridDateMainDev
                                                                              group p by p.CaliGridDateText()).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IGrouping<string, CaliGridDate> type = enumerator.Current;
                    // Groups with different numbers of points give rows of different lengths.
                    // Headers come from the first group that reaches each column.
                    nTotalCount = 3;
                    this.GetCell(sheet, i_Col, 1).SetCellValue((double)type.ToList<CaliGridDate>()[0].Dev);
                    this.GetCell(sheet, i_Col, 2).SetCellValue((double)type.ToList<CaliGridDate>()[0].ChlID);
                    foreach (CaliGridDate current2 in type)
                    {
                        // True only for columns that have no header yet. nSummaryColID then moves
                        // in step with nTotalCount, so the header written matches the column the
                        // value goes to.
                        if (nSummaryColID <= nTotalCount)
                        {
                            // Non-DV points get a meter-difference column ("programmable" label)
                            // before the sample-difference column ("recheck" label). DV points
                            // only get the second one.
                            if (current2.RowType != CaliType.eStepType.DV)
                            {
                                this.GetCell(sheet, 7, nSummaryColID).SetCellValue(string.Format("{0}{1}_{2}", current2.RowType.TextNoUnit(), this.CaliTypeDisplayValue(current2.byCaliType, current2.SetValue), Common.Resource.Resource.ProgrammableInaccuracy));
                                this.DateSummary(sheet, nSummaryColID, current2);
                                nSummaryColID++;
                            }
                            this.GetCell(sheet, 7, nSummaryColID).SetCellValue(string.Format("{0}{1}_{2}", current2.RowType.TextNoUnit(), this.CaliTypeDisplayValue(current2.byCaliType, current2.SetValue), Common.Resource.Resource.ReCheckInaccuracy));
                            this.DateSummary(sheet, nSummaryColID, current2);
                            nSummaryColID++;
                        }
                        // The value writes repeat the header logic for every group, rounded to
                        // four decimals by CaliTypeDisplayValue_CaliType_4.
                        if (current2.RowType != CaliType.eStepType.DV)
                        {
                            this.GetCell(sheet, i_Col, nTotalCount).SetCellValue(this.CaliTypeDisplayValue_CaliType_4(current2.byCaliType, PreciCalc.CalcMeterDiff(current2)));
                            nTotalCount++;
                        }
                        this.GetCell(sheet, i_Col, nTotalCount).SetCellValue(this.CaliTypeDisplayValue_CaliType_4(current2.byCaliType, PreciCalc.CalcSampleDiff(current2)));
                        nTotalCount++;
                    }
                    i_Col++;
                }
            }
            // Aux groups start at the column where the main block ended, so the main and aux
            // columns do not overlap.
            int nTotalCount2 = nTotalCount;
            using (IEnumerator<IGrouping<string, CaliGridDate>> enumerator2 = (from p in listCaliGridDateAuxDev
                                                                               group p by p.CaliGridDateText()).GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    IGrouping<string, CaliGridDate> type2 = enumerator2.Current;
                    // Every aux group is reset to the same start column, as nTotalCount was for
                    // the main groups.
                    nTotalCount2 = nTotalCount;
                    this.GetCell(sheet, i_Col, 1).SetCellValue((double)type2.ToList<CaliGridDate>()[0].Dev);
                    this.GetCell(sheet, i_Col, 2).SetCellValue((double)type2.ToList<CaliGridDate>()[0].ChlID);
                    foreach (CaliGridDate current3 in type2)
                    {
                        if (nSummaryColID <= nTotalCount2)
                        {
                            if (current3.RowType != CaliType.eStepType.AuxDV)
                            {
                                this.GetCell(sheet, 7, nSummaryColID).SetCellValue(string.Format("{0}{1}_{2}", current3.RowType.TextNoUnit(), this.CaliTypeDisplayValue(current3.byCaliType, current3.SetValue), Common.Resource.Resource.ProgrammableInaccuracy));
                                this.DateSummary(sheet, nSummaryColID, current3);
                                nSummaryColID++;
                            }
                            this.GetCell(sheet, 7, nSummaryColID).SetCellValue(string.Format("{0}{1}_{2}", current3.RowType.TextNoUnit(), this.CaliTypeDisplayValue(current3.byCaliType, current3.SetValue), Common.Resource.Resource.ReCheckInaccuracy));
                            this.DateSummary(sheet, nSummaryColID, current3);
                            nSummaryColID++;
                        }
                        if (current3.RowType != CaliType.eStepType.AuxDV)
                        {
                            this.GetCell(sheet, i_Col, nTotalCount2).SetCellValue(this.CaliTypeDisplayValue_CaliType_4(current3.byCaliType, PreciCalc.CalcMeterDiff(current3)));
                            nTotalCount2++;
                        }
                        this.GetCell(sheet, i_Col, nTotalCount2).SetCellValue(this.CaliTypeDisplayValue_CaliType_4(current3.byCaliType, PreciCalc.CalcSampleDiff(current3)));
                        nTotalCount2++;
                    }
                    i_Col++;
                }
            }
            sheet.ForceFormulaRecalculation = true;
        }

        /// <summary>
        /// Converts a set value to display units for the summary headers. Current types use the
        /// AuxCurrPrecisionCaliName unit and all others the PrecisionCaliName unit.
        /// </summary>
        private double CaliTypeDisplayValue(byte byCaliType, double BaseValue)
        {
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Cur)
            {
                return SystemUnit.ToDisplayValue(BaseValue, UnitIndex.AuxCurrPrecisionCaliName);
            }
            return SystemUnit.ToDisplayValue(BaseValue, UnitIndex.PrecisionCaliName);
        }

        /// <summary>
        /// Display value rounded to four decimals for the summary cells, so the sheet stores
        /// numbers rather than formatted text.
        /// </summary>
        private double CaliTypeDisplayValue_CaliType_4(byte byCaliType, double BaseValue)
        {
            return Math.Round(CaliType.byCaliTypeDisplayValue(byCaliType, BaseValue), 4);
        }

        /// <summary>
        /// Writes the statistics and limit rows for one summary column: maximum in row 2, minimum
        /// in row 3, upper limit in row 4, lower limit in row 5, and in row 6 a count of limit
        /// breaches.
        /// </summary>
        private void DateSummary(ISheet sheet, int nTitleColID, CaliGridDate cgd)
        {
            // GetColumnChar is 0-based, hence nTitleColID − 1. Column 3 gives "C", so row 2 gets
            // MAX(C8:C91168), covering the data rows from 8 down a fixed large range.
            this.GetCell(sheet, 2, nTitleColID).SetCellFormula(string.Format("MAX({0}8:{0}91168)", GetColumnChar(nTitleColID - 1)));
            this.GetCell(sheet, 3, nTitleColID).SetCellFormula(string.Format("MIN({0}8:{0}91168)", GetColumnChar(nTitleColID - 1)));
            // Limit = full-scale range in display units × the accuracy fraction. For a 100 V box
            // with a voltage fraction of 0.001, rows 4 and 5 get +0.1 and −0.1.
            double num = 0.0;
            if (CaliType.GetMultType(cgd.byCaliType) == CailEnum.MultType.Cur)
            {
                num = SystemUnit.ToDisplayValue(cgd.caliChl.Box.GetBoxMaxCurrRangeVal(), UnitIndex.AuxCurrPrecisionCaliName) * this._experTemplInfo.DevGeneralList.CurrentAccuracyCalculation;
            }
            else
            {
                num = SystemUnit.ToDisplayValue(cgd.caliChl.Box.GetBoxMaxVoltRangeVal(), UnitIndex.VoltageName) * this._experTemplInfo.DevGeneralList.VoltageAccuracyCalculation;
            }
            // Current limits use the AuxCurrPrecisionCaliName unit for the range, while voltage
            // limits use VoltageName, which is not the PrecisionCaliName unit used in the headers.
            this.GetCell(sheet, 4, nTitleColID).SetCellValue(num);
            this.GetCell(sheet, 5, nTitleColID).SetCellValue(-num);
            // 0 when both extremes are inside the limits, 1 when one side is outside, 2 when both
            // are.
            this.GetCell(sheet, 6, nTitleColID).SetCellFormula(string.Format("IF({0}2>{0}4,1,0)+IF({0}3<{0}5,1,0)", GetColumnChar(nTitleColID - 1)));
        }

        /// <summary>
        /// Converts a 0-based column index to Excel letters. 0 gives "A", 25 gives "Z", 26 gives
        /// prefix 1 and rest 0, so GetColumnChar(0) + "A" = "AA", and 27 gives "AB".
        /// </summary>
        private static string GetColumnChar(int colIndex)
        {
            int prefix = colIndex / 26;
            int rest = colIndex % 26;
            if (prefix > 0)
            {
                // The prefix is shifted down by one because the letter system has no zero digit:
                // 52 gives prefix 2, recursing on 1, for "BA".
                return GetColumnChar(prefix - 1) + ((char)(rest + 65)).ToString();
            }
            return ((char)(rest + 65)).ToString();
        }

        /// <summary>
        /// Writes one row per point on the third template sheet, from row 5 in columns 1 to 13,
        /// under an export-time line in row 2. Values are formatted to text first and then parsed
        /// back, so numeric cells are stored as numbers and "--" placeholders become empty cells.
        /// </summary>
        private void Export_excel_Experiment_AccuracyData(XSSFWorkbook workbook, List<CaliGridDate> listCaliGridDateTemp)
        {
            ISheet sheet = workbook.GetSheetAt(2);
            ICell cell = this.GetCell(sheet, 2, 1);
            // The export time comes from the local clock at write time, not from the accuracy run
            // times.
            cell.SetCellValue(string.Format("{0}：{1}", Common.Resource.Resource.exportTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            double num = 0.0;
            for (int i = 0; i < listCaliGridDateTemp.Count; i++)
            {
                byte byCaliType = listCaliGridDateTemp[i].byCaliType;
                string[] array = new string[13];
                array[0] = listCaliGridDateTemp[i].Dev.ToString();
                array[1] = listCaliGridDateTemp[i].ChlID.ToString();
                array[2] = CaliType.Text(listCaliGridDateTemp[i].RowType);
                array[3] = listCaliGridDateTemp[i].nRangeVal.ToString();
                array[4] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue).ToString("f4");
                array[5] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].MeterValue).ToString("f4");
                array[6] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].ShowValue).ToString("f4");
                array[7] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[i])).ToString("f4");
                array[8] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcSampleDiff(listCaliGridDateTemp[i])).ToString("f4");
                double num2 = 0.0;
                array[9] = ((!PreciCalc.CalcMeterPrecisDiff(listCaliGridDateTemp[i], out num2)) ? "--" : num2.ToString("f2"));
                array[10] = ((!PreciCalc.CalcSamplePrecisDiff(listCaliGridDateTemp[i], out num2)) ? "--" : num2.ToString("f2"));
                // The meter full-range precision is skipped ("--") for types 33, 35 and 36, and
                // for types 19 and 50 when the box has no DV support. All other types get it if
                // PreciCalc can compute it.
                if ((byCaliType != 19 && byCaliType != 50 || listCaliGridDateTemp[i].caliChl.Box.DVSupport()) && byCaliType != 33 && byCaliType != 35 && byCaliType != 36)
                {
                    array[11] = (PreciCalc.CalcMeterFullRangePrecis(listCaliGridDateTemp[i], out num2) ? num2.ToString("f2") : "--");
                }
                else
                {
                    array[11] = "--";
                }
                array[12] = (PreciCalc.CalcSampleFullRangePrecis(listCaliGridDateTemp[i], out num2) ? num2.ToString("f2") : "--");
                // Column index j maps to sheet column j + 1, so the device ID lands in column 1,
                // which is B.
                for (int j = 0; j < array.Length; j++)
                {
                    cell = this.GetCell(sheet, 5 + i, 1 + j);
                    // Type text and range stay strings. Every other column is stored as a double
                    // if it parses in the current culture, and otherwise as an empty string.
                    if (j == 2 || j == 3)
                    {
                        cell.SetCellValue(array[j]);
                    }
                    else if (double.TryParse(array[j], out num))
                    {
                        cell.SetCellValue(num);
                    }
                    else
                    {
                        cell.SetCellValue("");
                    }
                }
            }
        }

        /// <summary>
        /// Converts 1-based row and column numbers to NPOI's 0-based indices and creates the row or
        /// cell if missing, so callers can write anywhere in a template without checks. Existing
        /// cells are returned with their template style and value intact.
        /// </summary>
        private ICell GetCell(ISheet sheet, int nRowID, int nColID)
        {
            // Row 1 means index 0. Passing 0 would ask for index −1.
            IRow row = sheet.GetRow(nRowID - 1);
            if (row == null)
            {
                row = sheet.CreateRow(nRowID - 1);
            }
            ICell cell = row.GetCell(nColID - 1);
            if (cell == null)
            {
                cell = row.CreateCell(nColID - 1);
            }
            return cell;
        }

        /// <summary>
        /// Builds the three-sheet generic workbook: all points, only failed points, and box
        /// information. Each sheet has a writer callback that fills it from the fields, and the
        /// file is saved to strPath at the end. The fields must be assigned before the callbacks
        /// read them, which is why the sheets are stored in fields rather than locals.
        /// </summary>
        private void ExportPrecisDate_excel(string strPath)
        {
            this._btsExcel = new BtsExcel();
            // The configured title is passed as the workbook title, and it also appears in the
            // base information as the software version.
            this._workbook = this._btsExcel.CreateWorkBook(this._configCali.BtsTitleName, "CaliAccu", HorizontalAlignment.Right);
            this._sheet_PrecisDate = this._btsExcel.CreateSheet(this._workbook, Common.Resource.Resource.AccuracyData, 1, true);
            this.SetSheetColIDWidth(this._sheet_PrecisDate);
            // The handler is given the sheet's output stream through the EventWriteSheet argument
            // instead of writing cells directly.
            this._btsExcel.SetSheetWriter(this._sheet_PrecisDate, this.SheetData_PrecisDate_OnWriteSheet);
            this._sheet_ErrorPrecisDate = this._btsExcel.CreateSheet(this._workbook, Common.Resource.Resource.ErrorAccuracyData, 2, true);
            this.SetSheetColIDWidth(this._sheet_ErrorPrecisDate);
            this._btsExcel.SetSheetWriter(this._sheet_ErrorPrecisDate, this.SheetData_ErrorPrecisDate_OnWriteSheet);
            this._sheet_BoxInfo = this._btsExcel.CreateSheet(this._workbook, Common.Resource.Resource.EquipmentCaliInfo, 3, true);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 1, 10.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 2, 30.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 3, 20.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 4, 20.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 5, 15.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 6, 40.0);
            this._btsExcel.SetColIDWidth(this._sheet_BoxInfo, 7, 20.0);
            // Column widths for the box sheet are set one by one, since it has 7 columns with
            // widths that differ from the accuracy sheets.
            this._btsExcel.SetSheetWriter(this._sheet_BoxInfo, this.SheetData_BoxInfo_OnWriteSheet);
            // Last step: nothing is saved before every sheet and its writer are registered.
            this._btsExcel.SaveExcel(this._workbook, strPath);
        }

        /// <summary>
        /// Shared width settings for the two accuracy sheets. Columns 5 to 11 get 15 and columns 12
        /// and 13 get 20; columns 1 to 4 keep their defaults.
        /// </summary>
        private void SetSheetColIDWidth(XSSFSheet sheet)
        {
            this._btsExcel.SetColIDWidth(sheet, 5, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 6, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 7, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 8, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 9, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 10, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 11, 15.0);
            this._btsExcel.SetColIDWidth(sheet, 12, 20.0);
            this._btsExcel.SetColIDWidth(sheet, 13, 20.0);
        }

        /// <summary>
        /// Writes every point of the current export. Exceptions are logged and not rethrown, so a
        /// failed sheet does not stop the rest of the save.
        /// </summary>
        private void SheetData_PrecisDate_OnWriteSheet(object sender, EventWriteSheet e)
        {
            try
            {
                this.ExportPrecisSheetDate(this._sheet_PrecisDate, this._listCaliGridDateTemp, e.stream);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Same layout as the main sheet, but only rows with bError set. If none fail,
        /// ExportPrecisSheetDate returns at once and the sheet stays empty.
        /// </summary>
        private void SheetData_ErrorPrecisDate_OnWriteSheet(object sender, EventWriteSheet e)
        {
            try
            {
                // The filter reads the field, so it sees the same rows as the main sheet, AuxTemp
                // rows included.
                List<CaliGridDate> listCaliGridDateErr = (from f in this._listCaliGridDateTemp
                                                          where f.bError
                                                          select f).ToList<CaliGridDate>();
                this.ExportPrecisSheetDate(this._sheet_ErrorPrecisDate, listCaliGridDateErr, e.stream);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// One row per distinct box, keyed on Box.ToString(). The first point of each box stands
        /// for it.
        /// </summary>
        private void SheetData_BoxInfo_OnWriteSheet(object sender, EventWriteSheet e)
        {
            try
            {
                // Boxes whose ToString results match are treated as one, so the grouping depends
                // on that text being unique per box.
                List<CaliGridDate> listCaliGridDateAB = (from f in this._listCaliGridDateTemp
                                                         group f by f.caliChl.Box.ToString() into q
                                                         select q.First<CaliGridDate>()).ToList<CaliGridDate>();
                this.ExportBoxInfoSheetDate(this._sheet_BoxInfo, listCaliGridDateAB, e.stream);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Writes one accuracy sheet as streamed rows: a base information block, a title row, a
        /// header row, then one row per point. Failed points get the red styles. Does nothing for
        /// an empty list, which leaves the error sheet blank when no point failed.
        /// </summary>
        private void ExportPrecisSheetDate(XSSFSheet sheet, List<CaliGridDate> listCaliGridDateTemp, StreamWriter sw)
        {
            // Guards the [0] read below, which supplies the box and tool details.
            if (listCaliGridDateTemp.Count < 1)
            {
                return;
            }
            int num = 1;
            // Row of the accuracy title. Normally 9, which leaves rows 2 to 7 for six info lines
            // and row 8 blank. Manual mode has four info lines, so the title moves to row 7 (lines
            // in 2 to 5, blank in 6).
            int num2 = 9;
            if (this.bmanual)
            {
                // Only bmanual moves the title. With NoToolAutoCaliMode and bmanual false, the
                // four info lines end at row 5, the blank row stays at 8, and rows 6 and 7 get no
                // rows.
                num2 = 7;
            }
            IFont font = this._workbook.CreateFont();
            font.FontHeightInPoints = 9;
            font.FontName = "宋体";
            IFont font2 = this._workbook.CreateFont();
            font2.FontHeightInPoints = 10;
            font2.Boldweight = 700;
            font2.FontName = "宋体";
            // Bold, green-filled centred style for section titles and the column header row.
            uint num3 = this._btsExcel.AddColorStyle(Color.FromArgb(153, 204, 0), true, this._workbook, HorizontalAlignment.Center, font2, true);
            uint num4 = this._btsExcel.AddColorStyle(Color.White, true, this._workbook, HorizontalAlignment.Center, font, true);
            uint num5 = this._btsExcel.AddNumberFormatStyle(0u, Color.White, this._workbook, HorizontalAlignment.Center, font, true);
            uint num6 = this._btsExcel.AddColorStyle(Color.White, true, this._workbook, HorizontalAlignment.Left, font, true);
            // Eight number-format styles with white fill, indexed by format ID 0 to 7. The rows
            // below use index 6 for the value columns and index 4 for the precision columns.
            List<uint> list = new List<uint>();
            for (uint i = 0u; i < 8u; i += 1u)
            {
                list.Add(this._btsExcel.AddNumberFormatStyle(i, Color.White, this._workbook, HorizontalAlignment.Right, font, true));
            }
            // Red-fill versions of the same styles for points whose bError flag is set.
            uint styleHeader = this._btsExcel.AddColorStyle(Color.FromArgb(255, 128, 128), true, this._workbook, HorizontalAlignment.Center, font, true);
            uint styleValue = this._btsExcel.AddNumberFormatStyle(0u, Color.FromArgb(255, 128, 128), this._workbook, HorizontalAlignment.Center, font, true);
            List<uint> list2 = new List<uint>();
            for (uint j = 0u; j < 8u; j += 1u)
            {
                list2.Add(this._btsExcel.AddNumberFormatStyle(j, Color.FromArgb(255, 128, 128), this._workbook, HorizontalAlignment.Right, font, true));
            }
            // Merges each of rows 1 to num2 across columns 1 to 13, so every info line and the
            // accuracy title span the table width.
            for (int k = 0; k < num2; k++)
            {
                this._btsExcel.MergeCells(sheet, k + num, k + num, 1, 13);
            }
            string[] rowData = new string[]
            {
                Common.Resource.Resource.BaseInfo
            };
            // Rows are added by number, so the order of AddRow calls has to match the row numbers
            // given.
            this._btsExcel.AddRow(sw, num, 13, rowData, num3, null);
            CaliGridDate caliGridDate = listCaliGridDateTemp[0];
            List<string> list3 = new List<string>();
            list3.Add(string.Format("{0}: {1}", Common.Resource.Resource.zwjIP, caliGridDate.caliChl.Box.dev.IP));
            list3.Add(string.Format("{0}: {1}", Common.Resource.Resource.chlType, (caliGridDate.caliChl.Box.boxType == CailEnum.BoxType.MainChl) ? Common.Resource.Resource.mainChl : Common.Resource.Resource.auxChl));
            // Tool, multimeter and run-time lines are only known for automatic runs with a tool.
            // Manual runs and the no-tool mode leave them out, leaving four lines.
            if (!this.bmanual && !this._configCali.NoToolAutoCaliMode)
            {
                list3.Add(string.Format("{0}: {1}, {2}: {3}, {4}: {5}", new object[]
                {
                    Common.Resource.Resource.ToolIP,
                    caliGridDate.toolBox.dev.IP,
                    Common.Resource.Resource.toolID,
                    caliGridDate.toolBox.xwjID,
                    Common.Resource.Resource.AuxMultimeterNumber,
                    caliGridDate.multiBox.xwjID
                }));
                list3.Add(string.Format("{0}: {1}, {2}: {3}", new object[]
                {
                    Common.Resource.Resource.StartAccuTime,
                    this._startCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Common.Resource.Resource.EndAccuTime,
                    this._endCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")
                }));
            }
            // Export time comes from the local clock, and the version line shows the configured
            // title string.
            list3.Add(string.Format("{0}: {1}", Common.Resource.Resource.exportTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            list3.Add(string.Format("{0}: {1}", Common.Resource.Resource.SoftwareVersion, this._configCali.BtsTitleName));
            for (int l = 0; l < list3.Count; l++)
            {
                rowData = new string[]
                {
                    list3[l]
                };
                this._btsExcel.AddRow(sw, num + 1 + l, 13, rowData, num6, null);
            }
            // Blank separator row, placed just above the accuracy title, whatever number of info
            // lines came before it.
            this._btsExcel.AddRow(sw, num2 - 1, 13, new string[0], num6, null);
            rowData = new string[]
            {
                Common.Resource.Resource.AccuracyData
            };
            // The header row follows at num2 + 1, and data rows start at num2 + 2.
            this._btsExcel.AddRow(sw, num2, 13, rowData, num3, null);
            rowData = new string[]
            {
                Common.Resource.Resource.devID,
                Common.Resource.Resource.chlID,
                Common.Resource.Resource.type,
                Common.Resource.Resource.range,
                Common.Resource.Resource.SetValue,
                Common.Resource.Resource.MultimeterValue,
                Common.Resource.Resource.SampleValue,
                Common.Resource.Resource.MeterDiff,
                Common.Resource.Resource.ShowDiffValule,
                Common.Resource.Resource.ProgrammableAccuDiff + "%",
                Common.Resource.Resource.ShowAccuDiff + "%",
                Common.Resource.Resource.MeterFullRangePrecis,
                Common.Resource.Resource.SampleFullRangePrecis
            };
            // Thirteen headers, matching the thirteen cells of each data row. The two
            // precision-difference headers add a "%" sign.
            this._btsExcel.AddRow(sw, num2 + 1, 13, rowData, num3, null);
            // Each point becomes one row of 13 text cells with a style and a flag per cell.
            for (int m = 0; m < listCaliGridDateTemp.Count; m++)
            {
                string[] array = new string[13];
                byte byCaliType = listCaliGridDateTemp[m].byCaliType;
                array[0] = listCaliGridDateTemp[m].Dev.ToString();
                array[1] = listCaliGridDateTemp[m].ChlID.ToString();
                array[2] = CaliType.Text(listCaliGridDateTemp[m].RowType);
                uint[] array2;
                bool[] array3;
                // Temperature points only have a set and a sample value. Every other column shows
                // "--" in both the text and the PDF outputs.
                if (listCaliGridDateTemp[m].RowType == CaliType.eStepType.AuxTemp)
                {
                    array[3] = "--";
                    array[4] = SystemUnit.ToDisplayValue(listCaliGridDateTemp[m].SetValue, UnitIndex.AuxTempCaliName).ToString("f4");
                    array[5] = "--";
                    array[6] = SystemUnit.ToDisplayValue(listCaliGridDateTemp[m].ShowValue, UnitIndex.AuxTempCaliName).ToString("f4");
                    array[7] = "--";
                    array[8] = "--";
                    array[9] = "--";
                    array[10] = "--";
                    array[11] = "--";
                    array[12] = "--";
                    // The per-cell style and flag arrays are filled in four bands: columns 0 to 1,
                    // 2 to 3, 4 to 8 and 9 to 12. Columns 2 and 3 (type and range) are the only
                    // ones flagged false.
                    array2 = new uint[13];
                    array3 = new bool[13];
                    bool bError = listCaliGridDateTemp[m].bError;
                    for (int n = 0; n < 2; n++)
                    {
                        array2[n] = (bError ? styleValue : num4);
                        array3[n] = true;
                    }
                    for (int num7 = 2; num7 < 4; num7++)
                    {
                        array2[num7] = (bError ? styleHeader : num4);
                        array3[num7] = false;
                    }
                    // Columns 4 to 8 use the number style at index 6, and columns 9 to 12 use
                    // index 4, in white or red depending on bError.
                    for (int num8 = 4; num8 < 9; num8++)
                    {
                        array2[num8] = (bError ? list2[6] : list[6]);
                        array3[num8] = true;
                    }
                    for (int num9 = 9; num9 < 13; num9++)
                    {
                        array2[num9] = (bError ? list2[4] : list[4]);
                        array3[num9] = true;
                    }
                }
                else
                {
                    array[3] = listCaliGridDateTemp[m].nRangeVal.ToString();
                    this.GetPrecis(listCaliGridDateTemp[m].byCaliType, listCaliGridDateTemp[m].dRangeVal);
                    array[4] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[m].byCaliType, listCaliGridDateTemp[m].SetValue).ToString("f4");
                    array[5] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[m].byCaliType, listCaliGridDateTemp[m].MeterValue).ToString("f6");
                    array[6] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[m].byCaliType, listCaliGridDateTemp[m].ShowValue).ToString("f6");
                    array[7] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[m].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[m])).ToString("f6");
                    array[8] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[m].byCaliType, PreciCalc.CalcSampleDiff(listCaliGridDateTemp[m])).ToString("f6");
                    double num10 = 0.0;
                    array[9] = ((!PreciCalc.CalcMeterPrecisDiff(listCaliGridDateTemp[m], out num10)) ? "--" : num10.ToString("f4"));
                    array[10] = ((!PreciCalc.CalcSamplePrecisDiff(listCaliGridDateTemp[m], out num10)) ? "--" : num10.ToString("f4"));
                    // Same condition as the template's accuracy sheet: the meter full-range
                    // precision is shown as "--" for types 33, 35 and 36, and for 19 and 50 on
                    // boxes without DV support.
                    if ((byCaliType != 19 && byCaliType != 50 || listCaliGridDateTemp[m].caliChl.Box.DVSupport()) && byCaliType != 33 && byCaliType != 35 && byCaliType != 36)
                    {
                        array[11] = ((!PreciCalc.CalcMeterFullRangePrecis(listCaliGridDateTemp[m], out num10)) ? "--" : num10.ToString("f4"));
                    }
                    else
                    {
                        array[11] = "--";
                    }
                    array[12] = ((!PreciCalc.CalcSampleFullRangePrecis(listCaliGridDateTemp[m], out num10)) ? "--" : num10.ToString("f4"));
                    array2 = new uint[13];
                    array3 = new bool[13];
                    bool bError = listCaliGridDateTemp[m].bError;
                    for (int num11 = 0; num11 < 2; num11++)
                    {
                        // For non-temperature points the ID columns use the number style, while
                        // temperature rows above use the plain centred style.
                        array2[num11] = (bError ? styleValue : num5);
                        array3[num11] = true;
                    }
                    for (int num12 = 2; num12 < 4; num12++)
                    {
                        array2[num12] = (bError ? styleHeader : num4);
                        array3[num12] = false;
                    }
                    for (int num13 = 4; num13 < 9; num13++)
                    {
                        array2[num13] = (bError ? list2[6] : list[6]);
                        array3[num13] = true;
                    }
                    for (int num14 = 9; num14 < 13; num14++)
                    {
                        array2[num14] = (bError ? list2[4] : list[4]);
                        array3[num14] = true;
                    }
                }
                // Data row m goes to num2 + 2 + m. The style and flag arrays are passed per cell,
                // unlike the single style index used for the info rows.
                this._btsExcel.AddRow(sw, num2 + 2 + m, 13, array, array2, array3);
            }
        }

        /// <summary>
        /// Writes the box sheet: a merged title in row 1, headers in row 2, and from row 3 one row
        /// per box, in the order the boxes first appear in the points. Does nothing for an empty
        /// list.
        /// </summary>
        private void ExportBoxInfoSheetDate(XSSFSheet sheet, List<CaliGridDate> listCaliGridDateTemp, StreamWriter sw)
        {
            if (listCaliGridDateTemp.Count < 1)
            {
                return;
            }
            IFont font = this._workbook.CreateFont();
            font.FontHeightInPoints = 9;
            font.FontName = "宋体";
            IFont font2 = this._workbook.CreateFont();
            font2.FontHeightInPoints = 10;
            font2.Boldweight = 700;
            font2.FontName = "宋体";
            // Same title and cell styles as the accuracy sheets, rebuilt here because each writer
            // creates its own fonts from the workbook.
            uint styleIndex = this._btsExcel.AddColorStyle(Color.FromArgb(153, 204, 0), true, this._workbook, HorizontalAlignment.Center, font2, true);
            uint styleIndex2 = this._btsExcel.AddColorStyle(Color.White, true, this._workbook, HorizontalAlignment.Center, font, true);
            // Merges row 1 across the 7 columns of this sheet.
            this._btsExcel.MergeCells(sheet, 1, 1, 1, 7);
            string[] rowData = new string[]
            {
                Common.Resource.Resource.EquipmentCaliInfo
            };
            this._btsExcel.AddRow(sw, 1, 7, rowData, styleIndex, null);
            rowData = new string[]
            {
                Common.Resource.Resource.devID,
                "GUID",
                Common.Resource.Resource.firstCaliTime,
                Common.Resource.Resource.EndCaliTime,
                Common.Resource.Resource.CaliNumber,
                Common.Resource.Resource.VersionNumber,
                Common.Resource.Resource.EndCalibrator
            };
            this._btsExcel.AddRow(sw, 2, 7, rowData, styleIndex, null);
            for (int i = 0; i < listCaliGridDateTemp.Count; i++)
            {
                CailBox box = listCaliGridDateTemp[i].caliChl.Box;
                rowData = new string[]
                {
                    box.xwjID.ToString(),
                    (box.UniqueGUID == null) ? "" : BitConverter.ToString(box.UniqueGUID).Replace("-", ""),
                    (box.FirstCaliTime == null) ? "" : box.FirstCaliTime.GetDateString(),
                    (box.CaliTime == null) ? "" : box.CaliTime.GetDateString(),
                    box.KBChangeTime.ToString(),
                    string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}({4})", new object[]
                    {
                        box.SoftVer >> 24 & 255u,
                        box.SoftVer >> 16 & 255u,
                        box.SoftVer >> 8 & 255u,
                        box.SoftVer & 255u,
                        box.strVerStr
                    }),
                    box.CaliPerson
                };
                // Per-column flags for AddRow: columns 1 and 5 (ID and count) are flagged true and
                // the rest false.
                bool[] boAutoWidth = new bool[]
                {
                    true,
                    false,
                    false,
                    false,
                    true,
                    false,
                    false
                };
                // Box rows start at row 3, directly under the header row.
                this._btsExcel.AddRow(sw, 3 + i, 7, rowData, styleIndex2, boAutoWidth);
            }
        }

        /// <summary>
        /// Writes the PDF in three sections (base information, box information, accuracy data),
        /// then places a logo near the bottom right. Exceptions while writing are logged, and Close
        /// is still attempted in finally. A failure part-way therefore logs and may leave an
        /// incomplete file, without throwing to ExportPrecisDate.
        /// </summary>
        private void ExportPrecisDate_pdf(string strPath, List<CaliGridDate> listCaliGridDateTemp)
        {
            BtsPdf btsPdf = new BtsPdf();
            try
            {
                // The font sizes are set before Init, which comes next.
                btsPdf.FontDataSize = 6f;
                btsPdf.FontTitleBoldSize = 10f;
                btsPdf.Init(strPath, this._configCali.BtsTitleName);
                this.ExportBasicInformation(btsPdf, listCaliGridDateTemp);
                this.ExportDevCaliInfo(btsPdf, listCaliGridDateTemp);
                this.ExportPrecisDateInfo(btsPdf, listCaliGridDateTemp);
                // The logo is an embedded resource bitmap converted to bytes, scaled to 20 % and
                // placed with its lower left corner 150 points left of the page's right edge and
                // 20 points above the bottom.
                Image instance = Image.GetInstance(Common.BitmapToXXX.BitmapToBytes(Resources.dalbenor));
                instance.ScalePercent(20f);
                instance.SetAbsolutePosition(btsPdf.Doc.PageSize.Width - 150f, 20f);
                btsPdf.Doc.Add(instance);
            }
            catch (Exception ex)
            {
                LogNC.LogErr(string.Format("ExportPrecisDate_pdf1 {0}", ex.ToString()));
            }
            finally
            {
                // Close has its own try, so an error on closing is logged separately and does not
                // hide the first error.
                try
                {
                    btsPdf.Close();
                }
                catch (Exception ex2)
                {
                    LogNC.LogErr(string.Format("ExportPrecisDate_pdf2 {0}", ex2.ToString()));
                }
            }
        }

        /// <summary>
        /// Writes the base information section as single-column table rows: a bold title, then one
        /// line per item and a blank spacer. The items and the manual or no-tool rule are the same
        /// as in the Excel and text outputs.
        /// </summary>
        private void ExportBasicInformation(BtsPdf btsDbf, List<CaliGridDate> listCaliGridDateTemp)
        {
            PdfPTable pdfPTable = btsDbf.NewFullPdfPTable(1, 0);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.BaseInfo, pdfPTable, btsDbf.FontTitleBold, 1, 1);
            btsDbf.AddRow(pdfPTable);
            // With no rows only the title is written. ExportPrecisDate never gets here with an
            // empty list.
            if (listCaliGridDateTemp.Count < 1)
            {
                return;
            }
            PdfPTable pdfPTable2 = pdfPTable;
            CaliGridDate caliGridDate = listCaliGridDateTemp[0];
            List<string> list = new List<string>();
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.zwjIP, caliGridDate.caliChl.Box.dev.IP));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.chlType, (caliGridDate.caliChl.Box.boxType == CailEnum.BoxType.MainChl) ? Common.Resource.Resource.mainChl : Common.Resource.Resource.auxChl));
            if (!this.bmanual && !this._configCali.NoToolAutoCaliMode)
            {
                list.Add(string.Format("{0}: {1}, {2}: {3}, {4}: {5}", new object[]
                {
                    Common.Resource.Resource.ToolIP,
                    caliGridDate.toolBox.dev.IP,
                    Common.Resource.Resource.toolID,
                    caliGridDate.toolBox.xwjID,
                    Common.Resource.Resource.AuxMultimeterNumber,
                    caliGridDate.multiBox.xwjID
                }));
                list.Add(string.Format("{0}: {1}, {2}: {3}", new object[]
                {
                    Common.Resource.Resource.StartAccuTime,
                    this._startCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Common.Resource.Resource.EndAccuTime,
                    this._endCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")
                }));
            }
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.exportTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.SoftwareVersion, this._configCali.BtsTitleName));
            // Each line is its own one-column table, so lines never share a row.
            for (int i = 0; i < list.Count; i++)
            {
                pdfPTable2 = btsDbf.NewFullPdfPTable(1, 0);
                btsDbf.AddPdfSingleCell(list[i], pdfPTable2, btsDbf.FontData, 0, 1);
                btsDbf.AddRow(pdfPTable2);
            }
            // A row of three spaces in the bold font separates this section from the next.
            pdfPTable2 = btsDbf.NewFullPdfPTable(1, 0);
            btsDbf.AddPdfSingleCell("   ", pdfPTable2, btsDbf.FontTitleBold, 1, 1);
            btsDbf.AddRow(pdfPTable2);
        }

        /// <summary>
        /// Writes the box section: a header of seven labels, then one row per distinct box, keyed
        /// on Box.ToString() as in the Excel box sheet, each laid out on a 15-column table.
        /// </summary>
        private void ExportDevCaliInfo(BtsPdf btsDbf, List<CaliGridDate> listCaliGridDateTemp)
        {
            PdfPTable pdfPTable = btsDbf.NewFullPdfPTable(1, 0);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.EquipmentCaliInfo, pdfPTable, btsDbf.FontTitleBold, 1, 1);
            btsDbf.AddRow(pdfPTable);
            // The column spans 1 + 4 + 2 + 2 + 1 + 4 + 1 add up to the 15 table columns, giving
            // the GUID and version more width.
            pdfPTable = btsDbf.NewFullPdfPTable(15, 0);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.devID, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell("GUID", pdfPTable, btsDbf.FontData, 1, 4);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.FirstAdjustTime, pdfPTable, btsDbf.FontData, 1, 2);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.LastAdjustTime, pdfPTable, btsDbf.FontData, 1, 2);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.AdjustTimes, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.VersionNumber, pdfPTable, btsDbf.FontData, 1, 4);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.EndCalibrator, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddRow(pdfPTable);
            // The first point of each box stands for it. The same grouping is used in the Excel
            // and text exports.
            List<CaliGridDate> list = (from f in listCaliGridDateTemp
                                       group f by f.caliChl.Box.ToString() into q
                                       select q.First<CaliGridDate>()).ToList<CaliGridDate>();
            if (list.Count < 1)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                CailBox box = list[i].caliChl.Box;
                string[] array = new string[]
                {
                    box.xwjID.ToString(),
                    (box.UniqueGUID == null) ? "" : BitConverter.ToString(box.UniqueGUID).Replace("-", ""),
                    (box.FirstCaliTime == null) ? "" : box.FirstCaliTime.GetDateString(),
                    (box.CaliTime == null) ? "" : box.CaliTime.GetDateString(),
                    box.KBChangeTime.ToString(),
                    string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}({4})", new object[]
                    {
                        box.SoftVer >> 24 & 255u,
                        box.SoftVer >> 16 & 255u,
                        box.SoftVer >> 8 & 255u,
                        box.SoftVer & 255u,
                        box.strVerStr
                    }),
                    box.CaliPerson
                };
                // Each box gets its own 15-column table with the same spans as the header, so its
                // cells line up with the labels.
                pdfPTable = btsDbf.NewFullPdfPTable(15, 0);
                btsDbf.AddPdfSingleCell(array[0], pdfPTable, btsDbf.FontData, 1, 1);
                btsDbf.AddPdfSingleCell(array[1], pdfPTable, btsDbf.FontData, 1, 4);
                btsDbf.AddPdfSingleCell(array[2], pdfPTable, btsDbf.FontData, 1, 2);
                btsDbf.AddPdfSingleCell(array[3], pdfPTable, btsDbf.FontData, 1, 2);
                btsDbf.AddPdfSingleCell(array[4], pdfPTable, btsDbf.FontData, 1, 1);
                btsDbf.AddPdfSingleCell(array[5], pdfPTable, btsDbf.FontData, 1, 4);
                btsDbf.AddPdfSingleCell(array[6], pdfPTable, btsDbf.FontData, 1, 1);
                btsDbf.AddRow(pdfPTable);
            }
            pdfPTable = btsDbf.NewFullPdfPTable(1, 0);
            btsDbf.AddPdfSingleCell("   ", pdfPTable, btsDbf.FontTitleBold, 1, 1);
            btsDbf.AddRow(pdfPTable);
        }

        /// <summary>
        /// Writes the accuracy section: 13 headers, then one row per point. Each row is a 15-column
        /// table in which the last two cells span two columns each (11 × 1 + 2 × 2 = 15). Failed
        /// points use the red data font.
        /// </summary>
        private void ExportPrecisDateInfo(BtsPdf btsDbf, List<CaliGridDate> listCaliGridDateTemp)
        {
            PdfPTable pdfPTable = btsDbf.NewFullPdfPTable(1, 0);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.AccuracyData, pdfPTable, btsDbf.FontTitleBold, 1, 1);
            btsDbf.AddRow(pdfPTable);
            // Header spans must match the data spans set in the loop below, or the columns shift.
            pdfPTable = btsDbf.NewFullPdfPTable(15, 0);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.devID, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.chlID, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.type, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.range, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.SetValue, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.MultimeterValue, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.SampleValue, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.MeterDiff, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.ShowDiffValule, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.MeterPrecisDiff, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.SamplePrecisDiff, pdfPTable, btsDbf.FontData, 1, 1);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.MeterFullRangePrecis, pdfPTable, btsDbf.FontData, 1, 2);
            btsDbf.AddPdfSingleCell(Common.Resource.Resource.SampleFullRangePrecis, pdfPTable, btsDbf.FontData, 1, 2);
            btsDbf.AddRow(pdfPTable);
            for (int i = 0; i < listCaliGridDateTemp.Count; i++)
            {
                string[] array = new string[13];
                array[0] = listCaliGridDateTemp[i].Dev.ToString();
                array[1] = listCaliGridDateTemp[i].ChlID.ToString();
                array[2] = CaliType.Text(listCaliGridDateTemp[i].RowType);
                bool isred;
                if (listCaliGridDateTemp[i].RowType == CaliType.eStepType.AuxTemp)
                {
                    array[3] = "--";
                    array[4] = SystemUnit.ToDisplayValue(listCaliGridDateTemp[i].SetValue, UnitIndex.AuxTempCaliName).ToString("f4");
                    array[5] = "--";
                    array[6] = SystemUnit.ToDisplayValue(listCaliGridDateTemp[i].ShowValue, UnitIndex.AuxTempCaliName).ToString("f4");
                    array[7] = "--";
                    array[8] = "--";
                    array[9] = "--";
                    array[10] = "--";
                    array[11] = "--";
                    array[12] = "--";
                }
                else
                {
                    array[3] = listCaliGridDateTemp[i].nRangeVal.ToString();
                    // Current points get a number of decimals that depends on the range, and
                    // voltage points get 4. For example, a current range of 100 gives 6 − 2 = 4
                    // decimals for the meter and sample values.
                    int precis = this.GetPrecis(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].dRangeVal);
                    array[4] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue).ToString("f4");
                    array[5] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].MeterValue).ToString(string.Format("f{0}", precis));
                    array[6] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].ShowValue).ToString(string.Format("f{0}", precis));
                    array[7] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[i])).ToString("f4");
                    array[8] = CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcSampleDiff(listCaliGridDateTemp[i])).ToString("f4");
                    double num = 0.0;
                    array[9] = ((!PreciCalc.CalcMeterPrecisDiff(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    array[10] = ((!PreciCalc.CalcSamplePrecisDiff(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    array[11] = ((!PreciCalc.CalcMeterFullRangePrecis(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    array[12] = ((!PreciCalc.CalcSampleFullRangePrecis(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                }
                isred = listCaliGridDateTemp[i].bError;
                pdfPTable = btsDbf.NewFullPdfPTable(15, 0);
                for (int j = 0; j < array.Length; j++)
                {
                    // Columns 11 and 12 (full-range precision) span two table columns, matching
                    // their headers.
                    int num2 = 1;
                    if (j >= 11)
                    {
                        num2 = 2;
                    }
                    // The whole row is red when bError is set, including the ID and type cells.
                    if (isred)
                    {
                        btsDbf.AddPdfSingleCell(array[j], pdfPTable, btsDbf.FontDataRed, 1, num2);
                    }
                    else
                    {
                        btsDbf.AddPdfSingleCell(array[j], pdfPTable, btsDbf.FontData, 1, num2);
                    }
                }
                btsDbf.AddRow(pdfPTable);
            }
        }

        /// <summary>
        /// Writes the text report: the same three sections as the PDF, each under a 100-dash
        /// separator line, with fixed-width, right-aligned columns. FileMode.Create replaces an
        /// existing file. The writer uses StreamWriter's default UTF-8 encoding.
        /// </summary>
        private void ExportPrecisDate_txt(string strPath, List<CaliGridDate> listCaliGridDateTemp)
        {
            // Errors are not caught here, so they reach ExportPrecisDate and then its caller.
            using (FileStream fileStream = new FileStream(strPath, FileMode.Create))
            {
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    this.WriteTxtBasicInformation(streamWriter, listCaliGridDateTemp);
                    this.WriteTxtDevCaliInfo(streamWriter, listCaliGridDateTemp);
                    this.WriteTxtPrecisInfo(streamWriter, listCaliGridDateTemp);
                    streamWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the base information lines under a separator title. With an empty list only the
        /// title is written. The tool and time lines are left out in manual or no-tool mode.
        /// </summary>
        private void WriteTxtBasicInformation(StreamWriter sw, List<CaliGridDate> listCaliGridDateTemp)
        {
            sw.WriteLine(this.GetstrSegmentation() + Common.Resource.Resource.BaseInfo + this.GetstrSegmentation());
            if (listCaliGridDateTemp.Count < 1)
            {
                return;
            }
            CaliGridDate caliGridDate = listCaliGridDateTemp[0];
            List<string> list = new List<string>();
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.zwjIP, caliGridDate.caliChl.Box.dev.IP));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.chlType, (caliGridDate.caliChl.Box.boxType == CailEnum.BoxType.MainChl) ? Common.Resource.Resource.mainChl : Common.Resource.Resource.auxChl));
            if (!this.bmanual && !this._configCali.NoToolAutoCaliMode)
            {
                list.Add(string.Format("{0}: {1}, {2}: {3}, {4}: {5}", new object[]
                {
                    Common.Resource.Resource.ToolIP,
                    caliGridDate.toolBox.dev.IP,
                    Common.Resource.Resource.toolID,
                    caliGridDate.toolBox.xwjID,
                    Common.Resource.Resource.AuxMultimeterNumber,
                    caliGridDate.multiBox.xwjID
                }));
                list.Add(string.Format("{0}: {1}, {2}: {3}", new object[]
                {
                    Common.Resource.Resource.StartAccuTime,
                    this._startCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Common.Resource.Resource.EndAccuTime,
                    this._endCaliAccuTime.ToString("yyyy-MM-dd HH:mm:ss")
                }));
            }
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.exportTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            list.Add(string.Format("{0}: {1}", Common.Resource.Resource.SoftwareVersion, this._configCali.BtsTitleName));
            for (int i = 0; i < list.Count; i++)
            {
                sw.WriteLine(list[i]);
            }
            sw.WriteLine("");
        }

        /// <summary>
        /// Writes the box section: a header line with its own widths, then one line per distinct
        /// box with wider widths. Header and value columns therefore do not line up exactly.
        /// </summary>
        private void WriteTxtDevCaliInfo(StreamWriter sw, List<CaliGridDate> listCaliGridDateTemp)
        {
            sw.WriteLine(this.GetstrSegmentation() + Common.Resource.Resource.EquipmentAdjustInfo + this.GetstrSegmentation());
            List<string> list = new List<string>();
            // Header widths for the seven labels. Each label is right-aligned in that many
            // characters.
            List<int> list2 = new List<int>
            {
                5,
                23,
                30,
                17,
                14,
                26,
                34
            };
            list.Add(Common.Resource.Resource.devID);
            list.Add("GUID");
            list.Add(Common.Resource.Resource.FirstAdjustTime);
            list.Add(Common.Resource.Resource.LastAdjustTime);
            list.Add(Common.Resource.Resource.AdjustTimes);
            list.Add(Common.Resource.Resource.VersionNumber);
            list.Add(Common.Resource.Resource.EndCalibrator);
            this.WriteSwFormat(sw, list, list2);
            List<CaliGridDate> list3 = (from f in listCaliGridDateTemp
                                        group f by f.caliChl.Box.ToString() into q
                                        select q.First<CaliGridDate>()).ToList<CaliGridDate>();
            if (list3.Count < 1)
            {
                return;
            }
            // Widths for the value lines, for example 40 for the hex GUID and 50 for the version
            // text.
            list2 = new List<int>
            {
                5,
                40,
                25,
                25,
                15,
                50,
                15
            };
            for (int i = 0; i < list3.Count; i++)
            {
                CailBox box = list3[i].caliChl.Box;
                list = new List<string>();
                list.Add(box.xwjID.ToString());
                list.Add((box.UniqueGUID == null) ? "" : BitConverter.ToString(box.UniqueGUID).Replace("-", ""));
                list.Add((box.FirstCaliTime == null) ? "" : box.FirstCaliTime.GetDateString());
                list.Add((box.CaliTime == null) ? "" : box.CaliTime.GetDateString());
                list.Add(box.KBChangeTime.ToString());
                list.Add(string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}({4})", new object[]
                {
                    box.SoftVer >> 24 & 255u,
                    box.SoftVer >> 16 & 255u,
                    box.SoftVer >> 8 & 255u,
                    box.SoftVer & 255u,
                    box.strVerStr
                }));
                list.Add(box.CaliPerson);
                this.WriteSwFormat(sw, list, list2);
            }
            sw.WriteLine("");
        }

        /// <summary>
        /// Writes the accuracy section. The header line gives widths for only its first seven
        /// labels, so WriteSwFormat uses 15 for the other six. The data lines use 13 widths, one
        /// per column.
        /// </summary>
        private void WriteTxtPrecisInfo(StreamWriter sw, List<CaliGridDate> listCaliGridDateTemp)
        {
            sw.WriteLine(this.GetstrSegmentation() + Common.Resource.Resource.AccuracyData + this.GetstrSegmentation());
            List<string> list = new List<string>();
            // Seven widths for thirteen headers. Header 8 onwards falls back to the default width
            // of 15.
            List<int> list2 = new List<int>
            {
                5,
                10,
                10,
                10,
                10,
                13,
                13
            };
            list.Add(Common.Resource.Resource.devID);
            list.Add(Common.Resource.Resource.chlID);
            list.Add(Common.Resource.Resource.type);
            list.Add(Common.Resource.Resource.range);
            list.Add(Common.Resource.Resource.SetValue);
            list.Add(Common.Resource.Resource.MultimeterValue);
            list.Add(Common.Resource.Resource.SampleValue);
            list.Add(Common.Resource.Resource.MeterDiff);
            list.Add(Common.Resource.Resource.ShowDiffValule);
            list.Add(Common.Resource.Resource.MeterPrecisDiff);
            list.Add(Common.Resource.Resource.SamplePrecisDiff);
            list.Add(Common.Resource.Resource.MeterFullRangePrecis);
            list.Add(Common.Resource.Resource.SampleFullRangePrecis);
            this.WriteSwFormat(sw, list, list2);
            // Thirteen widths, one for each value column, including the "--" cells of temperature
            // rows.
            list2 = new List<int>
            {
                5,
                13,
                16,
                10,
                14,
                17,
                16,
                19,
                19,
                19,
                20,
                23,
                23
            };
            for (int i = 0; i < listCaliGridDateTemp.Count; i++)
            {
                list = new List<string>();
                list.Add(listCaliGridDateTemp[i].Dev.ToString());
                list.Add(listCaliGridDateTemp[i].ChlID.ToString());
                list.Add(CaliType.Text(listCaliGridDateTemp[i].RowType));
                if (listCaliGridDateTemp[i].RowType == CaliType.eStepType.AuxTemp)
                {
                    list.Add("--");
                    list.Add(SystemUnit.ToDisplayValue(listCaliGridDateTemp[i].SetValue, UnitIndex.AuxTempCaliName).ToString("f4"));
                    list.Add("--");
                    list.Add(SystemUnit.ToDisplayValue(listCaliGridDateTemp[i].ShowValue, UnitIndex.AuxTempCaliName).ToString("f4"));
                    list.Add("--");
                    list.Add("--");
                    list.Add("--");
                    list.Add("--");
                    list.Add("--");
                    list.Add("--");
                }
                else
                {
                    list.Add(listCaliGridDateTemp[i].nRangeVal.ToString());
                    int precis = this.GetPrecis(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].dRangeVal);
                    list.Add(CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].SetValue).ToString("f4"));
                    list.Add(CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].MeterValue).ToString(string.Format("f{0}", precis)));
                    list.Add(CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, listCaliGridDateTemp[i].ShowValue).ToString(string.Format("f{0}", precis)));
                    list.Add(CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcMeterDiff(listCaliGridDateTemp[i])).ToString("f4"));
                    list.Add(CaliType.byCaliTypeDisplayValue(listCaliGridDateTemp[i].byCaliType, PreciCalc.CalcSampleDiff(listCaliGridDateTemp[i])).ToString("f4"));
                    double num = 0.0;
                    list.Add((!PreciCalc.CalcMeterPrecisDiff(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    list.Add((!PreciCalc.CalcSamplePrecisDiff(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    list.Add((!PreciCalc.CalcMeterFullRangePrecis(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                    list.Add((!PreciCalc.CalcSampleFullRangePrecis(listCaliGridDateTemp[i], out num)) ? "--" : num.ToString("f4"));
                }
                this.WriteSwFormat(sw, list, list2);
            }
        }

        /// <summary>
        /// Builds the 100-dash separator once and then returns the cached text.
        /// </summary>
        private string GetstrSegmentation()
        {
            if (!string.IsNullOrWhiteSpace(this._strSegmentation))
            {
                return this._strSegmentation;
            }
            // An empty string padded to 100 characters with '-', giving a row of 100 dashes.
            this._strSegmentation = string.Empty.PadRight(100, '-');
            return this._strSegmentation;
        }

        /// <summary>
        /// Joins the fields into one line, each right-aligned to its width from listSpacing, or 15
        /// when the list is shorter. Fields longer than their width are not cut, so they push the
        /// following columns right.
        /// </summary>
        private void WriteSwFormat(StreamWriter sw, List<string> listStr, List<int> listSpacing)
        {
            string text = "";
            for (int i = 0; i < listStr.Count; i++)
            {
                // Default width for fields that have no entry in listSpacing.
                int num = 15;
                if (i < listSpacing.Count)
                {
                    num = listSpacing[i];
                }
                // Builds a composite format such as "{0,13:D}". A positive width pads on the left.
                // The arguments are strings, which do not take format specifiers, so the "D" part
                // has no effect on them.
                text += string.Format("{0," + num.ToString() + ":D}", listStr[i]);
            }
            sw.WriteLine(text);
        }

        /// <summary>
        /// Number of decimals for meter and sample values in the PDF and text outputs. Voltage and
        /// other non-current types get 4. Current types get 6 minus the whole-number part of log10
        /// of the range.
        /// </summary>
        private int GetPrecis(byte byCaliType, double dRangeVal)
        {
            int result = 4;
            if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Cur)
            {
                // The cast truncates toward zero. A range of 1000 gives 6 − 3 = 3, a range of 5
                // gives log10 ≈ 0.70, so 6, and a range of 0.5 gives log10 ≈ −0.30, which
                // truncates to 0, so also 6.
                result = 6 - (int)Math.Log10(dRangeVal);
            }
            return result;
        }
    }
}
