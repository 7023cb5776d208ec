/*
 * Builds a PDF uncertainty budget for a calibration box. It writes a DMM voltage budget for each
 * voltage test point. Then, for each shunt range that has both device and calibration data, it
 * writes a combined current budget, a DMM budget at the shunt voltage and a shunt budget for each
 * current test point. Export_pdf drives the run: GetmuConfig and GetsuConfig turn device and
 * calibration records into calculator inputs, MultUncer, ShuntUncer and CurrentUncer compute the
 * figures, and the Export*Info methods lay out the rows. The meter info must be set through the
 * write-only properties before export, and _resisDevInfo and _resisCalInfo are set by Export_pdf's
 * loop and read by the current and shunt methods.
 */
using BTSDALib.Export;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Unit;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MSA;
using System;
using System.Collections.Generic;
using System.IO;
using static Common.Cail.Calculate.BoxCalc;

namespace DorveMex.BLL.Export
{
    public class ExpUncertainty
    {
        /// <summary>
        /// Supplies the lab settings used by every budget: expansion coefficient, temperature,
        /// humidity, DV precision and the voltage and current precision ranges used for the Tur
        /// value.
        /// </summary>
        CaliSystemConfig _configCali;
        /// <summary>
        /// Write-only; must be set before Export_pdf. Otherwise GetmuConfig dereferences null, logs
        /// the error and returns null in place of a config.
        /// </summary>
        public DigitalMeterDevInfo digitalMeterDevInfo
        {
            set { _digitalMeterDevInfo = value; }
        }
        /// <summary>
        /// Write-only; read by GetmuConfig for K2, the calibration uncertainty tables, Tcal and
        /// UncType, and by the DMM and current headers for the model and asset ID.
        /// </summary>
        public MeterCalInfo meterCalInfo
        {
            set { _meterCalInfo = value; }
        }
        /// <summary>
        /// Replaces the whole dictionary. Its keys are range indexes that Export_pdf walks, and it
        /// passes each key to GetAdjustPrec and, through ExportCurrentInfo, to GetBoxCurrRangeVal.
        /// </summary>
        public Dictionary<int, ResisDevInfo> dicResisDevInfo
        {
            set { _dicResisDevInfo = value; }
        }
        /// <summary>
        /// Keyed like dicResisDevInfo. A range index missing here is skipped entirely, even if it
        /// has device info.
        /// </summary>
        public Dictionary<int, ResisCalInfo> dicResisCalInfo
        {
            set { _dicResisCalInfo = value; }
        }

        DigitalMeterDevInfo _digitalMeterDevInfo;
        MeterCalInfo _meterCalInfo;
        Dictionary<int, ResisDevInfo> _dicResisDevInfo = new Dictionary<int, ResisDevInfo>();
        Dictionary<int, ResisCalInfo> _dicResisCalInfo = new Dictionary<int, ResisCalInfo>();
        /// <summary>
        /// Current-range record for the range being exported; Export_pdf sets it on each dictionary
        /// pass before any current or shunt block reads it.
        /// </summary>
        ResisDevInfo _resisDevInfo;
        /// <summary>
        /// Paired with _resisDevInfo for the same range index; its MeasureR converts a current test
        /// point to the DMM voltage, and its Range is the nominal current.
        /// </summary>
        ResisCalInfo _resisCalInfo;
        CaliPeriod _caliPeriod;// 校准周期类
        /// <summary>
        /// Box being exported; set at the start of each Export_pdf call and read for test points
        /// and the Tur range values.
        /// </summary>
        CailBox _box;
        

        //防止页尾页头被切割
        double _dMeterAccountedFor = -1;
        /// <summary>
        /// Each of these three holds the height of the last block of that kind, measured as start
        /// curY minus end curY. A value of -1 means no block of that kind has been printed yet, so
        /// ChangeThePage adds no padding while curY is not below -1.
        /// </summary>
        double _dResisAccountedFor = -1;
        double _dCurrentAccountedFor = -1;

        public ExpUncertainty(CaliSystemConfig configCali)
        {
            // The config is held by reference, so later changes to it show in the next export.
            _configCali = configCali;
            _caliPeriod = new CaliPeriod();
        }
        /// <summary>
        /// 计量证书导出PDF
        /// </summary>
        /// <param name="strPath">路径</param>
        /// <param name="strError">错误</param>
        /// <returns></returns>
        public bool Export_pdf(string strPath, CailBox box, out string strError)
        {

            // Starts empty because the final success test only checks whether any step wrote a
            // message here.
            strError = "";

            // The lock probe only runs for an existing file: IsFileInUse reports true on any open
            // failure, including a missing file, which would block every fresh export.
            if (File.Exists(strPath) && IsFileInUse(strPath))
            {
                strError = Common.Resource.Resource.FileOccupied + ":" + strPath;
                return false;
            }

            // Stored before any block is written because the Tur rows read the box's range values
            // through this field.
            _box = box;
            BtsPdf btsPdf = new BtsPdf();
            try
            {

                // Sizes must be set before Init so the fonts it builds use them.
                btsPdf.FontDataSize = 5;
                btsPdf.FontTitleBoldSize = 6;
                btsPdf.Init(strPath, _configCali.BtsTitleName);

                PdfPTable table = btsPdf.NewFullPdfPTable(1);
                btsPdf.AddPdfSingleCell("Uncertainty Budget", table, btsPdf.FontTitleBold, 1, 1);
                btsPdf.AddRow(table);

                // Voltage test points come from range index 0. Codes 17 and 19 are tried in order,
                // and only the first one for which GetAdjustPrec succeeds is printed.
                List<byte> listAvgs = new List<byte>();
                listAvgs.Add(17);
                listAvgs.Add(19);
                foreach (byte b in listAvgs)
                {
                    // 取得检定项目
                    List<double> tempPoints = new List<double>();
                    // A false return moves on to the next code. A true return with an empty list
                    // still reaches the break, so no voltage block is printed and 19 is not tried.
                    if (!_caliPeriod.GetAdjustPrec(_configCali, _box, 0, b, out tempPoints, 1))
                    {
                        continue;
                    }
                    foreach (var item in tempPoints)
                    {
                        // The point is turned into display units before use, so every DMM figure
                        // and the μV/V row are computed in that unit.
                        ExportMultimeterInfo(btsPdf, SystemUnit.ToDisplayValue(item, UnitIndex.Voltage));
                    }
                    // Stops after the first code that yields points, so a box that has both codes
                    // prints only the 17 set.
                    break;
                }
                
                // Current test points are looked up with codes 18 then 20 per range, with the same
                // first-success rule as the voltage loop.
                listAvgs = new List<byte>();
                listAvgs.Add(18);
                listAvgs.Add(20);
                foreach (KeyValuePair<int, ResisDevInfo> kvp in _dicResisDevInfo)
                {
                    int nRangeIndex = kvp.Key;
                    // Sets the shared field before the calibration check, so a skipped range still
                    // leaves its device info here; the current and shunt calls only run once the
                    // matching calibration record is also set.
                    _resisDevInfo = kvp.Value;
                    if (!_dicResisCalInfo.ContainsKey(nRangeIndex))
                    {
                        continue;
                    }

                    // ExportCurrentInfo and ExportShuntInfo read these two fields, not parameters,
                    // so this assignment must come before them.
                    _resisCalInfo = _dicResisCalInfo[nRangeIndex];
                    foreach (byte b in listAvgs)
                    {
                        // 取得检定项目
                        List<double> tempPoints = new List<double>();
                        if (!_caliPeriod.GetAdjustPrec(_configCali, _box, nRangeIndex, b, out tempPoints, 1))
                        {
                            continue;
                        }

                        foreach (var item in tempPoints)
                        {
                            // 导出电流信息
                            double SetValues = SystemUnit.ToDisplayValue(item, UnitIndex.Current);
                            // Order for each point: combined current budget, then DMM budget, then
                            // shunt budget. Each kind uses its own recorded height for page
                            // padding.
                            ExportCurrentInfo(btsPdf, SetValues, nRangeIndex);

                            // The DMM sees the shunt voltage: a 2 A point on a shunt with MeasureR
                            // 0.05 gives a 0.1 V DMM test point.
                            double DVValue = SetValues * _resisCalInfo.MeasureR;
                            // IsTur false leaves out the Tur line, because the Tur for current is
                            // shown in the current block above.
                            ExportMultimeterInfo(btsPdf, DVValue, false);

                            // 导出电阻部分
                            ExportShuntInfo(btsPdf, SetValues);
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Only failures outside the block methods land here. Those methods catch and log
                // their own errors, so a failed block leaves strError empty and the export still
                // reports success.
                LogNC.LogErr(string.Format("ExpUncertainty Export_pdf Exception:{0}", e.ToString()));
                strError = e.Message;
            }
            finally
            {
                // Close runs even after a failure so the file handle is released. A close error
                // overwrites any earlier message in strError.
                try
                {
                    btsPdf.Close();
                }
                catch (Exception e)
                {
                    LogNC.LogErr(string.Format("ExportCaliDate_pdf2 {0}", e.ToString()));
                    strError = e.Message;
                }
            }

            // Success is judged only by the message, not by whether any block was written.
            if (!string.IsNullOrWhiteSpace(strError))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// PDF判断文件是否被占用，
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsFileInUse(string fileName)
        {
            // Starts as true, so any failure to open, including a missing file or denied access,
            // is reported as in use.
            bool isInUse = true;
            FileStream fs = null;
            try
            {
                // FileShare.None fails if any other handle is open on the file, so a successful
                // open means no other handle held it at that moment.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                isInUse = false;
            }
            catch
            {
            }
            finally
            {
                // The stream is closed at once; it only served as a probe.
                if (fs != null)
                    fs.Close();
            }
            return isInUse;
        }
        /// <summary>
        /// Copies DMM device specs and meter calibration data into a fresh MultUncerConfig. K1 is
        /// the device spec factor, K2 is the calibration factor and K3 is the lab expansion
        /// coefficient. Callers pass the same value as both SetValues and realValue. Any exception,
        /// such as a null info object or list, is logged and turns into a null return.
        /// </summary>
        public static MultUncerConfig GetmuConfig(double SetValues, CaliSystemConfig configCali, DigitalMeterDevInfo digitalMeterDevInfo, MeterCalInfo meterCalInfo, double realValue)
        {
            try
            {
                MultUncerConfig config = new MultUncerConfig();
                config.K1 = digitalMeterDevInfo.KFactor;
                config.K2 = meterCalInfo.KFactor;
                config.K3 = configCali.laboratoryConfig.ExpansionCoefficient;
                config.SetValues = SetValues;
                config.RealValues = realValue;
                config.listTechnicalIndicators = new List<TechnicalIndicators>();
                // Each DC voltage spec row becomes one indicator. The device-wide temperature
                // deltas and the ppm flag are copied onto every row.
                foreach (var item in digitalMeterDevInfo.UncDCV)
                {
                    TechnicalIndicators model = new TechnicalIndicators();
                    model.dvRange = item.Range;
                    model.Resolution = item.Resolution;
                    model.dReadValue = item.Reading;
                    model.dRangeValue = item.RangeV;
                    model.Fixation = item.Fixation;
                    model.dTempReadValue = item.ReadingT;
                    model.dTempRangeValue = item.RangeT;
                    model.ReadingT_ACAL = item.ReadingT_ACAL;
                    model.RangeT_ACAL = item.RangeT_ACAL;
                    model.DeltaTCal = digitalMeterDevInfo.DeltaTCal;
                    model.DeltaTCal_Cur = digitalMeterDevInfo.DeltaTCal_Cur;
                    model.UnitIsPPM = digitalMeterDevInfo.UnitIsPPM;
                    config.listTechnicalIndicators.Add(model);
                }
                // Calibration uncertainties are kept in separate voltage and current lists, while
                // both NPLC tables below go into one list told apart by IsVolt.
                config.mUncDCV = new List<MeterCaliUncert>();
                foreach (var item in meterCalInfo.CUncDCV)
                {
                    MeterCaliUncert model = new MeterCaliUncert();
                    model.Range = item.Range;
                    model.CUncV = item.CUncV;
                    config.mUncDCV.Add(model);
                }
                config.mUncDCI = new List<MeterCaliUncert>();
                foreach (var item in meterCalInfo.CUncDCC)
                {
                    MeterCaliUncert model = new MeterCaliUncert();
                    model.Range = item.Range;
                    model.CUncV = item.CUncV;
                    config.mUncDCI.Add(model);
                }
                config.listNPLCErrorValue = new List<NPLCErrorValue>();
                foreach (var item in digitalMeterDevInfo.VoltNPLC)
                {
                    NPLCErrorValue model = new NPLCErrorValue();
                    model.nPLC = item.Value;
                    model.MedianImpact = item.DCVResSubtractor;
                    model.ReadNPLC = item.DCVReadUnc;
                    model.RangeNPLC = item.DCVUncAdder;
                    model.Fixation = item.DCVFixation;
                    model.IsVolt = true;
                    config.listNPLCErrorValue.Add(model);
                }
                foreach (var item in digitalMeterDevInfo.CurNPLC)
                {
                    NPLCErrorValue model = new NPLCErrorValue();
                    model.nPLC = item.Value;
                    model.MedianImpact = item.DCIResSubtractor;
                    model.ReadNPLC = item.DCIReadUnc;
                    model.RangeNPLC = item.DCIUncAdder;
                    model.Fixation = item.DCIFixation;
                    model.IsVolt = false;
                    config.listNPLCErrorValue.Add(model);
                }
                // The DV precision enum is turned into its numeric NPLC value so the calculator
                // can match it against listNPLCErrorValue.
                config.nPLC = CailEnum.GetValue(configCali.DVPrecision);
                config.currTemp = configCali.laboratoryConfig.Temperature;
                config.StandardTemp = meterCalInfo.Tcal;
                config.UncType = meterCalInfo.UncType;
                return config;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Writes one DMM budget block at test point SetValues, first moved clear of a page break
        /// using the last DMM block height. The calculator results fill four contributor rows and a
        /// summary under them. Any exception is logged and swallowed, leaving a partly drawn block
        /// and an unchanged recorded height.
        /// </summary>
        void ExportMultimeterInfo(BtsPdf btsDbf, double SetValues, bool IsTur = true)
        {
            try
            {
                ChangeThePage(btsDbf, _dMeterAccountedFor);
                PdfPTable table;
                //标记当前起始坐标--打印前的坐标
                double prePrintY = btsDbf.curY;
                //读取万用表uncertainty信息
                MultUncerConfig muConfig = GetmuConfig(SetValues, _configCali, _digitalMeterDevInfo, _meterCalInfo, SetValues);
                MultUncer model = new MultUncer();
                // All model fields read below are only valid after this call.
                model.Calculate(muConfig);
                //Multimeter Uncertainty
                List<string> list = new List<string>();
                list.Add("DMM Uncertainty");
                list.Add(string.Format("{0} Digit Multimeter - Asset ID {1}", this._meterCalInfo.Model, this._meterCalInfo.AssetNumber));
                list.Add(string.Format("Range:{0}V", model.multVolRangeValues));
                list.Add(string.Format("Test-point:{0}V", SetValues));
                if (IsTur)
                {
                    //电压精度范围要求*2, res_Ua41计算使用单位V
                    double res_Ua41 = SystemUnit.ToDisplayValue(BoxCalc.GetBoxMaxVoltRangeVal(_box), UnitIndex.Voltage) * _configCali.voltagePrecisRange / 1000 * 2;
                    list.Add(string.Format("Tur Value:{0:F6}", res_Ua41 / (2 * model.dExtendedUncertainty)));
                }
                foreach (var item in list)
                {
                    // Header lines use a 10-column table: text over 4 columns and an empty filler
                    // over 6, so they sit in the left part of the page.
                    table = btsDbf.NewFullPdfPTable(2 + 8);
                    btsDbf.AddPdfSingleCell(item, table, btsDbf.FontData, 2, 4);
                    btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 6);
                    btsDbf.AddRow(table);
                }
                // Every row has ten entries in this column order; AddContentitle assumes exactly
                // ten.
                List<string> listStr = new List<string>();
                //第一行
                listStr = new List<string>()
                {
                    "Uncertainty Contributors","Sensitivity Coefficient (Ci)","Value(Xi)","Unit","Type",
                    "Distribution","Divisor","Std Uncertainty","Degress of Freedom","Significance Check"
                };
                AddContentitle(btsDbf, listStr);
                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第二行
                listStr = new List<string>()
                {
                    "DMM Accuracy","1.000",ValueValidate.ScientificCountingMethod(model.dComponentStabilityValues,3),"V","B",
                    GetDistribution(muConfig.K1),muConfig.K1.ToString("f3"),ValueValidate.ScientificCountingMethod(model.dComponentStability,3),"∞",
                    GetSignificanceCheck(model.dComponentStability, model.dSyntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第三行
                listStr = new List<string>()
                {
                    "Resolution","1.000",ValueValidate.ScientificCountingMethod( model.dComponentResolutionValues,3),"V","B",
                    "Rectangular(Resolution)",Math.Sqrt(12).ToString("f3"),ValueValidate.ScientificCountingMethod(model.dComponentResolution,3),"∞",
                    GetSignificanceCheck(model.dComponentResolution,model.dSyntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第四行
                listStr = new List<string>()
                {
                    "Repeatability","1.000",ValueValidate.ScientificCountingMethod(model.dComponentRepetitive,3),"V","B",
                    "Standard Uncertainty","1.000",ValueValidate.ScientificCountingMethod(model.dComponentRepetitive,3),"∞",
                    GetSignificanceCheck(model.dComponentRepetitive, model.dSyntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第五行
                listStr = new List<string>()
                {
                    "Calibration Uncertainty","1.000",ValueValidate.ScientificCountingMethod(model.dComponentCaliValues,3),"V","B",
                    GetDistribution(muConfig.K2),muConfig.K2.ToString("f3"),ValueValidate.ScientificCountingMethod(model.dComponentCali,3),"∞",
                    GetSignificanceCheck(model.dComponentCali,model.dSyntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);


                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第六行
                listStr = new List<string>()
                {
                    "","Uc(y)","υeff",""
                };
                // The summary rows use AddTail, which shifts them right under the last columns of
                // the contributor table.
                AddTail(btsDbf, listStr);
                //第七行
                listStr = new List<string>()
                {
                    "Combined Uncertainty (RSS method)",ValueValidate.ScientificCountingMethod(model.dSyntheticUncertainty,3),"∞","100.000 %"
                };
                AddTail(btsDbf, listStr);
                //第八行
                listStr = new List<string>()
                {
                    "Expansion Coefficient(k)",muConfig.K3.ToString("f3"),"",""
                };
                AddTail(btsDbf, listStr);
                //第九行
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[kUc(y)]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty,3),"",""
                };
                AddTail(btsDbf, listStr);
                //第十行百分比
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[μV / V]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty /SetValues * Math.Pow(10,6),3),"",""
                };
                AddTail(btsDbf, listStr);

                // The heavier closing line spans only the right part of the page, from 5.8/11 of
                // the width, under the summary rows.
                btsDbf.AddLine(btsDbf.Doc.PageSize.Width / 11 * 5.8, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.7);

                table = btsDbf.NewFullPdfPTable(1);
                btsDbf.AddPdfSingleCell(" ", table, btsDbf.FontData, 2, 1);
                btsDbf.AddRow(table);

                // Stores this block's height so the next DMM block can be pushed clear of a page
                // break; ChangeThePage uses it that way.
                _dMeterAccountedFor = prePrintY - btsDbf.curY;
            }
            catch (Exception e)
            {
                Common.LogNC.LogErr(e.ToString());
            }
        }
        /// <summary>
        /// Returns the squared ratio of one contributor to the combined uncertainty, as a
        /// percentage. For example, 3e-5 against 5e-5 gives 0.36, shown as "36.000%". A combined
        /// value of 0 gives an infinite or NaN result.
        /// </summary>
        string GetSignificanceCheck(double dComponent, double dSyntheticUncertainty)
        {
            double dV = Math.Pow(dComponent / dSyntheticUncertainty, 2);
            return string.Format("{0:f3}%", dV * 100);
        }
        void AddContentitle(BtsPdf btsDbf, List<string> listStr)
        {
            // Builds a row of count + 12 columns. For the ten entries every caller passes that is
            // 22, taken up as 1 leading spacer, 3 each for entries 0, 1 and 5, 2 each for entries
            // 2, 7, 8 and 9, 1 each for entries 3, 4 and 6, and 1 trailing spacer.
            PdfPTable table = btsDbf.NewFullPdfPTable(listStr.Count + 4 + 6 + 2);
            btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 1);
            for (int i = 0; i < listStr.Count; i++)
            {
                //第一列
                if (i == 0 || i == 1 || i == 5)
                {
                    btsDbf.AddPdfSingleCell(listStr[i], table, btsDbf.FontData, 2, 3);
                }
                else if (i == 2 || i == 7 || i == 8 || i == 9)
                {//第二列）
                    btsDbf.AddPdfSingleCell(listStr[i], table, btsDbf.FontData, 2, 2);
                }
                else
                {
                    btsDbf.AddPdfSingleCell(listStr[i], table, btsDbf.FontData, 2, 1);
                }
            }
            btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 1);
            btsDbf.AddRow(table);
        }
        /// <summary>
        /// Lays out a summary row of four entries in 4 + 18 = 22 columns: an 11-column blank, the
        /// label over 4, each value over 2, and a 1-column spacer. The values then line up with the
        /// right half of the contributor rows.
        /// </summary>
        void AddTail(BtsPdf btsDbf, List<string> listStr)
        {
            PdfPTable table = btsDbf.NewFullPdfPTable(listStr.Count + 7 + 11);
            btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 11);
            for (int i = 0; i < listStr.Count; i++)
            {
                if (i == 0)
                {//第一列
                    btsDbf.AddPdfSingleCell(listStr[i], table, btsDbf.FontData, 2, 4);
                }
                else
                {//第二列
                    btsDbf.AddPdfSingleCell(listStr[i], table, btsDbf.FontData, 2, 2);
                }
            }
            btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 1);
            btsDbf.AddRow(table);
        }
        /// <summary>
        /// Pads with blank rows before a block so it does not start too low on the page.
        /// AccountedFor is the last height recorded for this block kind. A block taller than the
        /// page top is left alone, since padding cannot make it fit.
        /// </summary>
        void ChangeThePage(BtsPdf btsDbf, double AccountedFor)
        {
            try
            {
                //第一次不用操作，
                if (btsDbf.curY != -1)
                {
                    if (btsDbf.Doc.Top < AccountedFor)
                    {
                        return;
                    }
                    // Blank rows are added while the space left, curY, is below the recorded
                    // height. The loop ends once curY reaches that height, which depends on how
                    // BtsPdf updates curY as rows are added and pages break.
                    while (btsDbf.curY < AccountedFor)
                    {
                        PdfPTable table = btsDbf.NewFullPdfPTable(1);
                        btsDbf.AddPdfSingleCell(" ", table, btsDbf.FontData, 2, 1);
                        btsDbf.AddRow(table);
                    }
                }
            }
            catch (Exception e)
            {
                LogNC.LogErr(e.ToString());
            }
        }
        /// <summary>
        /// Copies shunt spec and calibration data into a fresh ShuntUncerConfig. The calibrated
        /// resistance MeasureR is the value being judged, the calibration Range is the nominal
        /// current and SetValues is the current actually applied. On any exception it logs and
        /// returns null.
        /// </summary>
        public static ShuntUncerConfig GetsuConfig(double SetValues, CaliSystemConfig configCali, ResisDevInfo resisDevInfo, ResisCalInfo resisCalInfo)
        {
            try
            {
                ShuntUncerConfig config = new ShuntUncerConfig();
                config.K1 = resisDevInfo.KFactor;
                config.K2 = resisCalInfo.KFactor;
                config.K3 = configCali.laboratoryConfig.ExpansionCoefficient;
                config.CalibrationVlue = resisCalInfo.MeasureR;
                config.CaliTempe = configCali.laboratoryConfig.Temperature;
                config.StandardTemp = resisCalInfo.Tcal;
                config.DeltaTCal = resisDevInfo.DeltaTCal;
                config.NominalCurrent = resisCalInfo.Range;
                config.MeasureCurrent = SetValues;
                config.humidity = configCali.laboratoryConfig.Humidity;
                config.listResistanceTabel = new List<ResistanceTabel>();
                // Each spec row gives stability, temperature and power coefficients for one shunt
                // current, so the calculator can choose a row by current.
                foreach (var item in resisDevInfo.UncR)
                {
                    ResistanceTabel Model = new ResistanceTabel();
                    Model.shutCurrent = item.Range;
                    Model.stabilityFactor = item.Stablity;
                    Model.temperatureCoefficient = item.TempCo;
                    Model.powerFactor = item.PowerCo;
                    config.listResistanceTabel.Add(Model);
                }
                // Only the exact string "Direct" selects Direct; any other text, including null,
                // falls back to Sweep.
                config.msaPowerFactor = resisDevInfo.PowerCoMethod == "Direct" ? MSAEnum.ePowerFactor.Direct : MSAEnum.ePowerFactor.Sweep;
                config.ExtendedUncertainty = resisCalInfo.CUncR;
                config.UncType = resisCalInfo.UncType;
                return config;
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Writes one shunt budget block for a current test point, using the range set in
        /// _resisDevInfo and _resisCalInfo, so it must run inside Export_pdf's range loop after
        /// those are assigned. Exceptions are logged and swallowed like the other block writers.
        /// </summary>
        void ExportShuntInfo(BtsPdf btsDbf, double SetValues)
        {
            try
            {
                ChangeThePage(btsDbf, _dResisAccountedFor);
                PdfPTable table;
                //标记当前起始坐标--打印前的坐标
                double prePrintY = btsDbf.curY;
                ShuntUncerConfig shuntUncer = GetsuConfig(SetValues, _configCali, _resisDevInfo, _resisCalInfo);
                ShuntUncer model = new ShuntUncer();
                // The calibration Range is passed again beside the config, which already holds it
                // as NominalCurrent.
                model.Calculate(shuntUncer, _resisCalInfo.Range);
                //Shunt Uncertainty信息
                List<string> list = new List<string>();
                list.Add(string.Format("{0} Shunt Set - Asset ID {1}", this._resisCalInfo.Model, this._resisCalInfo.AssetNumber));
                list.Add(string.Format("Range:{0}A", this._resisCalInfo.Range));
                list.Add(string.Format("Test-point:{0}A", SetValues));
                foreach (var item in list)
                {
                    table = btsDbf.NewFullPdfPTable(2 + 8);
                    btsDbf.AddPdfSingleCell(item, table, btsDbf.FontData, 2, 4);
                    btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 6);
                    btsDbf.AddRow(table);
                }
                //第一行
                List<string> listStr = new List<string>();
                listStr = new List<string>()
                {
                    "Uncertainty Contributors","Sensitivity Coefficient (Ci)","Value(Xi)","Unit","Type",
                    "Distribution","Divisor","Std Uncertainty","Degress of Freedom","Significance Check"
                };
                AddContentitle(btsDbf, listStr);
                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第二行
                listStr = new List<string>()
                {
                    "Shunt(12 month stability)","1.000",ValueValidate.ScientificCountingMethod(model.stabilitygetValues,3),"Ohms","B",
                    "Uniform",Math.Sqrt(3).ToString("f3"),ValueValidate.ScientificCountingMethod(model.stabilityget,3),"∞",
                    GetSignificanceCheck(model.stabilityget, model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第三行
                listStr = new List<string>()
                {
                    "Temperature Coefficient","1.000",ValueValidate.ScientificCountingMethod( model.temperatureCoefficientValues,3),"Ohms","B",
                    "Uniform",Math.Sqrt(3).ToString("f3"),ValueValidate.ScientificCountingMethod(model.temperatureCoefficient,3),"∞",
                    GetSignificanceCheck(model.temperatureCoefficient,model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第四行
                listStr = new List<string>()
                {
                    "Power Coefficient","1.000",ValueValidate.ScientificCountingMethod(model.powerCoefficientValues,3),"Ohms","B",
                    "Uniform",Math.Sqrt(3).ToString("f3"),ValueValidate.ScientificCountingMethod(model.powerCoefficient,3),"∞",
                    GetSignificanceCheck(model.powerCoefficient, model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第五行
                listStr = new List<string>()
                {
                    "Calibration Uncertainty","1.000",ValueValidate.ScientificCountingMethod(model.calibrationUncertaintyValues,3),"Ohms","B",
                    GetDistribution(shuntUncer.K2),shuntUncer.K2.ToString("f3"),ValueValidate.ScientificCountingMethod(model.calibrationUncertainty,3),"∞",
                    GetSignificanceCheck(model.calibrationUncertainty,model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);


                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第六行
                listStr = new List<string>()
                {
                    "","Uc(y)","υeff",""
                };
                AddTail(btsDbf, listStr);
                //第七行
                listStr = new List<string>()
                {
                    "Combined Uncertainty (RSS method)",ValueValidate.ScientificCountingMethod(model.syntheticUncertainty,3),"∞","100.000 %"
                };
                AddTail(btsDbf, listStr);
                //第八行
                listStr = new List<string>()
                {
                    "Expansion Coefficient(k)",shuntUncer.K3.ToString("f3"),"",""
                };
                AddTail(btsDbf, listStr);
                //第九行U
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[kUc(y)]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty,3),"",""
                };
                AddTail(btsDbf, listStr);
                //第十行百分比
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[μΩ / Ω]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty /_resisCalInfo.MeasureR * Math.Pow(10,6),3),"",""
                };
                AddTail(btsDbf, listStr);

                btsDbf.AddLine(btsDbf.Doc.PageSize.Width / 11 * 5.8, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.7);

                table = btsDbf.NewFullPdfPTable(1);
                btsDbf.AddPdfSingleCell(" ", table, btsDbf.FontData, 2, 1);
                btsDbf.AddRow(table);

                // Recorded separately from the DMM and current heights because shunt blocks have
                // their own row count.
                _dResisAccountedFor = prePrintY - btsDbf.curY;
            }
            catch (Exception e)
            {
                Common.LogNC.LogErr(e.ToString());
            }
        }
        /// <summary>
        /// Writes the combined current budget for one current test point. The same point drives a
        /// shunt config in amps and a DMM config at the shunt voltage, and CurrentUncer combines
        /// the two. nRangeIndex picks the box current range for the Tur line.
        /// </summary>
        void ExportCurrentInfo(BtsPdf btsDbf, double SetValues, int nRangeIndex)
        {
            try
            {
                ChangeThePage(btsDbf, _dCurrentAccountedFor);
                PdfPTable table;
                //标记当前起始坐标--打印前的坐标
                double prePrintY = btsDbf.curY;
                ////Multimeter和Shunt的不同激励点不同
                double DVSetValue = SetValues * _resisCalInfo.MeasureR;
                MultUncerConfig muConfig = GetmuConfig(DVSetValue, _configCali, _digitalMeterDevInfo, _meterCalInfo, DVSetValue);
                ShuntUncerConfig shuntUncer = GetsuConfig(SetValues, _configCali, _resisDevInfo, _resisCalInfo);
                CurrentUncer model = new CurrentUncer();
                model.Calculate(muConfig, shuntUncer, _resisCalInfo.Range);

                //采用DCI，通过meter和Shunt同时测量电流大小,,Multimeter和Shunt的不同激励点不同
                List<string> list = new List<string> { string.Format("{0} & {1} Ammeter Measuring System - Keysigh", this._meterCalInfo.Model, this._resisCalInfo.Model),
                    string.Format("Range:{0}A", this._resisCalInfo.Range), string.Format("Test-point:{0}A", SetValues) };
                //电流精度范围要求*2
                double res_Ua41 = SystemUnit.ToDisplayValue(BoxCalc.GetBoxCurrRangeVal(_box, nRangeIndex), UnitIndex.Current) * _configCali.currentPrecisRange / 1000 * 2;//res_Ua41计算使用单位A
                list.Add(string.Format("Tur Value:{0:F6}", res_Ua41 / (2 * model.dExtendedUncertainty)));
                foreach (var item in list)
                {
                    table = btsDbf.NewFullPdfPTable(2 + 8);
                    btsDbf.AddPdfSingleCell(item, table, btsDbf.FontData, 2, 4);
                    btsDbf.AddPdfSingleCell("", table, btsDbf.FontData, 2, 6);
                    btsDbf.AddRow(table);
                }

                //第一行
                List<string> listStr = new List<string>();
                listStr = new List<string>()
                {
                    "Uncertainty Contributors","Sensitivity Coefficient (Ci)","Value(Xi)","Unit","Type",
                    "Distribution","Divisor","Std Uncertainty","Degress of Freedom","Significance Check"
                };
                AddContentitle(btsDbf, listStr);
                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第二行
                listStr = new List<string>()
                {
                    this._meterCalInfo.Model,model.dSenCoMult.ToString("f3"),ValueValidate.ScientificCountingMethod(model.mu.dExtendedUncertainty,3),"V","B",
                    GetDistribution(muConfig.K3),muConfig.K3.ToString("f3"),ValueValidate.ScientificCountingMethod(model.dStdUncMult,3),"∞",
                    GetSignificanceCheck(model.dStdUncMult,model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);
                //第三行
                listStr = new List<string>()
                {
                    this._resisCalInfo.Model,model.dSenCoShunt.ToString("f3"),ValueValidate.ScientificCountingMethod(model.su.dExtendedUncertainty,3),"Ohms","B",
                    GetDistribution(muConfig.K3),muConfig.K3.ToString("f3"),ValueValidate.ScientificCountingMethod(model.dStdUncShunt,3),"∞",
                    GetSignificanceCheck(model.dStdUncShunt, model.syntheticUncertainty)
                };
                AddContentitle(btsDbf, listStr);

                btsDbf.AddLine(40, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.4);
                //第四行
                listStr = new List<string>()
                {
                    "","Uc(y)","υeff",""
                };
                AddTail(btsDbf, listStr);
                //第五行
                listStr = new List<string>()
                {
                    "Combined Uncertainty (RSS method)",ValueValidate.ScientificCountingMethod(model.syntheticUncertainty,3),"∞","100.000 %"
                };
                AddTail(btsDbf, listStr);
                //第六行
                listStr = new List<string>()
                {
                    "Expansion Coefficient(k)",muConfig.K3.ToString("f3"),"",""
                };
                AddTail(btsDbf, listStr);
                //第七行
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[kUc(y)]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty,3),"",""
                };
                AddTail(btsDbf, listStr);
                //第八行百分比
                listStr = new List<string>()
                {
                    "Expanded Uncertainty[μA / A]",ValueValidate.ScientificCountingMethod(model.dExtendedUncertainty /SetValues * Math.Pow(10,6),3),"",""
                };
                AddTail(btsDbf, listStr);

                btsDbf.AddLine(btsDbf.Doc.PageSize.Width / 11 * 5.8, btsDbf.Doc.PageSize.Width - 40, BaseColor.Black, 0.7);

                table = btsDbf.NewFullPdfPTable(1);
                btsDbf.AddPdfSingleCell(" ", table, btsDbf.FontData, 2, 1);
                btsDbf.AddRow(table);

                // Kept apart from the other two heights because this block has only two
                // contributor rows.
                _dCurrentAccountedFor = prePrintY - btsDbf.curY;
            }
            catch (Exception e)
            {
                Common.LogNC.LogErr(e.ToString());
            }
        }

        /// <summary>
        /// Only a factor exactly equal to 2 gets the coverage label, so 2.0 read from config
        /// matches but 1.96 or 2.01 shows "Standard Uncertainty".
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
    }
}
