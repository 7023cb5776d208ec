/*
 * Exports calibration results to files for one test type at a time. For each export item
 * configured for that type, StartExport passes it to ExportItem, which hands it to a type-specific
 * handler. Each handler feeds stored results from the adjust, accuracy and line-sequence objects
 * into the matching exporter. GetMergedExportPath fills the configured directory and file-name
 * templates with task, box and date values, creates the directory, and records the path in
 * _strMergedExportPath. ExportItem clears that field before each item and reads it afterwards for
 * the completion tip. listCaliChl must hold at least one channel before exporting, because the
 * first channel's Box feeds both the paths and the exporters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Model;

using Common.Cail;
using Common;
using Common.ElecDev;
using Common.Cail.Custom;
using Common.Cail.Calculate;
using Common.Unit;
using Common.Cail.TablAdjust;
using DorveMex.BLL.Export;
using DorveMex.BLL.Export.Templ;


namespace DorveMex.BLL.Export
{
	/// <summary>
	/// 导出基类
	/// </summary>
	public class ExpMain
	{
		/// <summary>
		/// Supplies listExConfigpItem, which decides which items exist for each test type, plus
		/// laboratoryConfig and experTemplInfo_C, which are read while building paths and
		/// templates.
		/// </summary>
		private CaliSystemConfig _configCali;
		public CaliSystemConfig ConfigCali
		{
			get { return _configCali; }
			set { _configCali = value; }
		}

		/// <summary>
		/// Receives the user-facing tips for exporter failures, caught exceptions and completed
		/// exports.
		/// </summary>
		private ITipLog _logInfo;

		/// <summary>
		/// Set only inside the Mdb branch of ExportItem_CaliLab, to the serial number of the last
		/// matched box group; otherwise it stays empty.
		/// </summary>
		private string _serialNumber = "";
		public string SerialNumber	  
        {
			get { return _serialNumber; }
		}
		/// <summary>
		/// Holds the path of the last file written by the CaliLab per-serial loop.
		/// </summary>
		private string _stringCaliLabPath = ""; 
		public string StringCaliLabPath	  
        {
			get { return _stringCaliLabPath; }
		}
		/// <summary>
		/// Fills the 任务序号 path variable in GetMergedExportPath.
		/// </summary>
		public int _nTaskID = 1;   //任务编号,对应数据库Cal_MeaspQuestRow中ParentRowID.  

		//导出前需要单独赋值的部分
		private List<CaliChannel> _listCaliChl;
		/// <summary>
		/// Only the first element's Box is used, for paths and exporter input; Count becomes the
		/// 通道数 path variable. An empty or null list makes most exports throw, which StartExport
		/// catches per item.
		/// </summary>
		public List<CaliChannel> listCaliChl
		{
			get { return _listCaliChl; }
			set { _listCaliChl = value; }
		}
		/// <summary>
		/// Write-only inputs that are passed unchanged to the CaliAdjustCali, CaliLab, Repetitive
		/// and Uncertainty exporters.
		/// </summary>
		private DigitalMeterDevInfo _digitalMeterDevInfo;
		public DigitalMeterDevInfo digitalMeterDevInfo { set { _digitalMeterDevInfo = value; } }
		/// <summary>
		/// Starts as an empty dictionary, so exporters receive an empty map rather than null when
		/// the setter is never called.
		/// </summary>
		private Dictionary<int, ResisDevInfo> _dicResisDevInfo = new Dictionary<int, ResisDevInfo>();
		public Dictionary<int, ResisDevInfo> dicResisDevInfo { set { _dicResisDevInfo = value; } }
		private Dictionary<int, ResisCalInfo> _dicResisCalInfo = new Dictionary<int, ResisCalInfo>();
		public Dictionary<int, ResisCalInfo> dicResisCalInfo { set { _dicResisCalInfo = value; } }
		private MeterCalInfo _meterCalInfo;
		public MeterCalInfo meterCalInfo { set { _meterCalInfo = value; } }
		/// <summary>
		/// Passed to ExpCaliAccu by both accuracy exports, as the template info for their output.
		/// </summary>
		private ExperTemplInfo _experTemplInfo;
		public ExperTemplInfo experTemplInfo
        {
			get { return _experTemplInfo; }
			set {_experTemplInfo = value; }
        }

		/// <summary>
		/// Ex
		/// </summary>
		/// <param name="nTaskID">任务编号,对应数据库Cal_MeaspQuestRow中ParentRowID</param>
		/// <param name="configCali">配置项实例</param>
		public ExpMain(int nTaskID, CaliSystemConfig configCali, ITipLog logInfo,
				EquipAdjust autoEquipAdjust, CaliAccu autoCaliAccu, LineSequence lineSequence, LineSequence2 lineSequence2 )
		{
			_nTaskID = nTaskID;
			_configCali = configCali;
			_logInfo = logInfo;
			// These objects hold the results of earlier runs; handlers read their lists and times
			// when exporting, not at construction.
			_autoEquipAdjust = autoEquipAdjust;
			_autoCaliAccu = autoCaliAccu;
			_autoLineSequence = lineSequence;
			_autoLineSequence2 = lineSequence2;
		}

		/// <summary>
		/// 导出之前验证选中的导出类型对应的路径是否已设置
		/// </summary>
		/// <param name="listCaliTestType"></param>
		/// <param name="strErr"></param>
		/// <returns></returns>
		public bool Verify(List<CailEnum.CaliTestType> listCaliTestType, out string strErr)
		{
			// Checks every requested type instead of stopping at the first miss. For example, if
			// two types are given and one has no configured item, r becomes false and strErr gets
			// one line naming that type.
			strErr = "";
			bool r = true;
			foreach (CailEnum.CaliTestType caliTestType in listCaliTestType)
			{
				if (!IsExistCaliTestType(caliTestType))
				{
					strErr += CailEnum.Text(caliTestType) + " " + Common.Resource.Resource.ExportPathIsNotConfigured + "\r\n";
					r = false;
				}
			}

			return r;
		}
		private bool IsExistCaliTestType(CailEnum.CaliTestType caliTestType)
		{
			// Any number of matching items counts as configured; duplicates are allowed.
			return (from f in _configCali.listExConfigpItem
					where f.caliTestType == caliTestType
					select f).Count() > 0;
		}

		/// <summary>
		/// 开始导出
		/// </summary>
		public void StartExport(CailEnum.CaliTestType caliTestType)
		{
			// Each matching item is exported on its own, so a type configured with both an Excel
			// and a Pdf item produces two files.
			foreach (ExConfigpItem expItem in (from f in _configCali.listExConfigpItem
								 where f.caliTestType == caliTestType
								 select f).ToList())
			{
				// A failure in one item is logged and reported, and the loop goes on with the
				// remaining items.
				try
				{
					ExportItem(expItem);
				}
				catch (Exception ex)
				{
					LogNC.LogErr(ex.ToString());
					_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource2.ExportException,
						CailEnum.Text(caliTestType), ex.Message));
				}
			}

		}
		string _strMergedExportPath = "";
		private void ExportItem(ExConfigpItem expItem)
        {
			// Cleared so the completion tip reflects only a path built for this item; handlers
			// that return before building a path produce no tip.
			_strMergedExportPath = "";
			// Types without a case here are ignored.
			switch (expItem.caliTestType)
			{
				case CailEnum.CaliTestType.AutoAdjust:
					ExportItem_Adjust(expItem);
					break;
				case CailEnum.CaliTestType.AutoCalibrationAccuracy:
					ExportItem_Cali(expItem);
					break;
				case CailEnum.CaliTestType.AutoCalibrationAccuracy_2:
					ExportItem_Cali2(expItem);
					break;
				case CailEnum.CaliTestType.AutoCaliDebugCali:
					ExportItem_CaliAdjustCali(expItem);
					break;
				case CailEnum.CaliTestType.AutoCalibrationRepetitive:
					ExportItem_Repetitive(expItem);
					break;
				case CailEnum.CaliTestType.AutoCalibrationStability:
					ExportItem_Stability(expItem);
					break;
				case CailEnum.CaliTestType.AutoUncertainty:
					ExportItem_Uncertainty(expItem);
					break;
				case CailEnum.CaliTestType.AutoCaliLab:
					ExportItem_CaliLab(expItem);
					break;
				case CailEnum.CaliTestType.LineSequence1:
					ExportItem_LineSequence1(expItem);
					break;
				case CailEnum.CaliTestType.LineSequence2:
					ExportItem_LineSequence2(expItem);
					break;
			}
			// Sent whenever a path was built during this item.
			if (!string.IsNullOrWhiteSpace(_strMergedExportPath))
            {
				_logInfo.SendTip(Common.Log.Leaver.Common, Common.Resource.Resource.ExportIsComplete + " " + _strMergedExportPath);
			}
		}
		private EquipAdjust _autoEquipAdjust;

		private void ExportItem_Adjust(ExConfigpItem expItem)
		{
			// Only Excel, Pdf and Txt are handled; any other format returns before a path or
			// directory is created.
			if (expItem.exportType != CailEnum.eExportType.Excel &&
				expItem.exportType != CailEnum.eExportType.Pdf &&
				expItem.exportType != CailEnum.eExportType.Txt)
			{
				return;
			}
			string stringErr = "";
			// GetMergedExportPath has already created the target directory when the exporter
			// starts.
			if (!_autoEquipAdjust.ExportCaliDate(GetMergedExportPath(expItem), expItem.exportType, out stringErr))
			{
				_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource1.ExportDeviceAdjustmentError, stringErr));
				return;
			}
		}
		private CaliAccu _autoCaliAccu;
		private LineSequence _autoLineSequence;
		private LineSequence2 _autoLineSequence2;
		private void ExportItem_Cali(ExConfigpItem expItem)
		{
			if (expItem.exportType != CailEnum.eExportType.Excel &&
				expItem.exportType != CailEnum.eExportType.Pdf &&
				expItem.exportType != CailEnum.eExportType.Txt)
			{
				return;
			}

			string errMsg = "";
			string exportPath = GetMergedExportPath(expItem);
			// The built path is also stored on the accuracy object.
			_autoCaliAccu.CaliAccuExportPath = exportPath;

			ExpCaliAccu expCaliAccu = new ExpCaliAccu(_configCali, _logInfo);			
			expCaliAccu.experTemplInfo = _experTemplInfo;
			// The first-pass export also passes experTemplInfo_C and the listCaliGridDate rows;
			// ExportItem_Cali2 uses listSecondCaliGridDate and does not set experTemplInfo_C.
			expCaliAccu.experTemplInfo_C = _configCali.experTemplInfo_C;
			if (!expCaliAccu.ExportPrecisDate(_autoCaliAccu.listCaliGridDate, exportPath,
				_autoCaliAccu.startCaliAccuTime, _autoCaliAccu.endCaliAccuTime, expItem.exportType, expItem.customExpTemplate, out errMsg))
			{
				_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource1.ExportCalibrationAccuracyError, errMsg));
				return;
			}
		}
		private void ExportItem_Cali2(ExConfigpItem expItem)
		{
			if (expItem.exportType != CailEnum.eExportType.Excel &&
				expItem.exportType != CailEnum.eExportType.Pdf &&
				expItem.exportType != CailEnum.eExportType.Txt)
			{
				return;
			}

			string errMsg = "";
			string exportPath = GetMergedExportPath(expItem);
			_autoCaliAccu.CaliAccuExportPath = exportPath;

			ExpCaliAccu expCaliAccu = new ExpCaliAccu(_configCali, _logInfo);
			expCaliAccu.experTemplInfo = _experTemplInfo;
			if (!expCaliAccu.ExportPrecisDate(_autoCaliAccu.listSecondCaliGridDate, exportPath,
				_autoCaliAccu.startCaliAccuTime, _autoCaliAccu.endCaliAccuTime, expItem.exportType, expItem.customExpTemplate, out errMsg))
            {
				_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource1.ExportCalibrationAccuracyError, errMsg));
				return;
			}
		}
		private void ExportItem_LineSequence1(ExConfigpItem expItem)
        {
			// No format filter applies here. Exceptions are logged with the method name and
			// rethrown, so StartExport's catch also reports them to the user.
			try
			{
				string errMsg = "";
				string exportPath = GetMergedExportPath(expItem);
				_autoCaliAccu.CaliAccuExportPath = exportPath;

				// A false return is reported as a tip and does not throw.
				if (!_autoLineSequence.ExportLineSequence1(exportPath, out errMsg))
				{
					_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource.ExportLineSeqTestError, errMsg));
				}
			}
			catch (Exception ex)
			{
				LogNC.LogErr("ExportItem_LineSequence1 Exception:" + ex.ToString());
				throw;
			}
		}
		private void ExportItem_LineSequence2(ExConfigpItem expItem)
		{
			try
			{
				string errMsg = "";
				string exportPath = GetMergedExportPath(expItem);
				_autoCaliAccu.CaliAccuExportPath = exportPath;

				if (!_autoLineSequence2.ExportLineSequence2(exportPath, out errMsg))
				{
					_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource.ExportLineSeqTestError, errMsg));
				}
			}
			catch (Exception ex)
			{
				LogNC.LogErr("ExportItem_LineSequence2 Exception:" + ex.ToString());
				throw;
			}
		}
		private void ExportItem_CaliAdjustCali(ExConfigpItem expItem)
		{
			ExpCaliDebugCali ecdc = new ExpCaliDebugCali(_configCali, _logInfo);
			// Throws if listCaliChl is empty.
			ecdc.box = _listCaliChl[0].Box;
			ecdc.digitalMeterDevInfo = _digitalMeterDevInfo;
			ecdc.meterCalInfo = _meterCalInfo;
			ecdc.dicResisDevInfo = _dicResisDevInfo;
			ecdc.dicResisCalInfo = _dicResisCalInfo;
			// The template info comes from the configuration's experTemplInfo_C, not from the
			// experTemplInfo property.
			ecdc.experTemplInfo = _configCali.experTemplInfo_C;
			ecdc.repetitiveTest = false;

			var listSecondCaliGridDate = _autoCaliAccu.listSecondCaliGridDate;
			var listCaliGridDate = _autoCaliAccu.listCaliGridDate;
			// Rows are filtered only when a temperature box is present. Where plus ToList builds
			// new lists, so the accuracy object's own lists are left unchanged.
			if (_autoCaliAccu.Tempbox != null)  // 去除温箱数据 
            {
				listSecondCaliGridDate = listSecondCaliGridDate.Where(q => q.RowType != CaliType.eStepType.Temp).ToList();
				listCaliGridDate = listCaliGridDate.Where(q => q.RowType != CaliType.eStepType.Temp).ToList();
			}
			// The 年检 template flag is set before the format branch, so it applies to every format.
			if (expItem.customExpTemplate == CailEnum.CustomExpTemplate.年检)
			{
				ecdc._customExpTemplate = CailEnum.CustomExpTemplate.年检;

			}
			if (expItem.exportType == CailEnum.eExportType.Excel)
			{
				// In the 错表统一版 Excel variant only the second-pass rows are passed.
				if(expItem.customExpTemplate== CailEnum.CustomExpTemplate.错表统一版)
                {
					ecdc._customExpTemplate = CailEnum.CustomExpTemplate.错表统一版;
					ecdc.ExportCaliDebugCali_excel_C(GetMergedExportPath(expItem), listSecondCaliGridDate);
				}
				else
                {
					ecdc.ExportCaliDebugCali_Excel(GetMergedExportPath(expItem), listSecondCaliGridDate, listCaliGridDate);
				}

			}
			else if (expItem.exportType == CailEnum.eExportType.Txt)
			{
				ecdc.ExportCaliDebugCali_Txt(GetMergedExportPath(expItem), listSecondCaliGridDate, listCaliGridDate);
			}
			else if (expItem.exportType == CailEnum.eExportType.CSV)
			{
				// Any other format, such as Pdf, writes nothing in this handler.
				ecdc.ExportCaliDebugCali_csv(GetMergedExportPath(expItem), listSecondCaliGridDate, listCaliGridDate);
			}
		}
		private void ExportItem_CaliLab(ExConfigpItem expItem)
		{
			ExpCailLab ecl = new ExpCailLab(_configCali, _logInfo);
			ecl.box = _listCaliChl[0].Box;
			ecl.digitalMeterDevInfo = _digitalMeterDevInfo;
			ecl.meterCalInfo = _meterCalInfo;
			ecl.dicResisDevInfo = _dicResisDevInfo;
			ecl.dicResisCalInfo = _dicResisCalInfo;

			var listSecondCaliGridDate = _autoCaliAccu.listSecondCaliGridDate;
			var listCaliGridDate = _autoCaliAccu.listCaliGridDate;
			if (_autoCaliAccu.Tempbox != null)  // 去除温箱数据 
			{
				listSecondCaliGridDate = listSecondCaliGridDate.Where(q => q.RowType != CaliType.eStepType.Temp).ToList();
				listCaliGridDate = listCaliGridDate.Where(q => q.RowType != CaliType.eStepType.Temp).ToList();
			}
			// Only the Mdb export type is handled; it writes one workbook per box through
			// ExportCaliLab_Excel.
			if (expItem.exportType == CailEnum.eExportType.Mdb)
			{
				// Both row lists are grouped by box serial number, and a file is written only for
				// serials present in both lists. For example, second-pass serials A and B with
				// first-pass serial A give one file, for A.
				var firstLevel = from f in listSecondCaliGridDate
								 group f by f.caliChl.Box.SerialNumber;

				var secondLevel = from f in listCaliGridDate
								  group f by f.caliChl.Box.SerialNumber;
				foreach (var i in firstLevel)
				{

					foreach (var k in secondLevel)
					{
						if (k.Key == i.Key)
						{
							_serialNumber = k.Key;
							// The serial replaces the box's own number in the path. Each iteration
							// overwrites this field and _strMergedExportPath, so the completion
							// tip shows only the last file.
							_stringCaliLabPath = GetMergedExportPath(expItem, k.Key);
							ecl.ExportCaliLab_Excel(_stringCaliLabPath, i.ToList(), k.ToList());
						}

					}

				}
			}
		}

		/// <summary>
		/// Unlike ExportItem_CaliAdjustCali, this handler keeps temperature rows, sets
		/// repetitiveTest to true and assigns no experTemplInfo.
		/// </summary>
		private void ExportItem_Repetitive(ExConfigpItem expItem)
		{
			ExpCaliDebugCali ecdc = new ExpCaliDebugCali(_configCali, _logInfo);
			ecdc.box = _listCaliChl[0].Box;
			ecdc.digitalMeterDevInfo = _digitalMeterDevInfo;
			ecdc.meterCalInfo = _meterCalInfo;
			ecdc.dicResisDevInfo = _dicResisDevInfo;
			ecdc.dicResisCalInfo = _dicResisCalInfo;
			ecdc.repetitiveTest = true;

			if (expItem.customExpTemplate == CailEnum.CustomExpTemplate.年检)
			{
				ecdc._customExpTemplate = CailEnum.CustomExpTemplate.年检;
			}
			if (expItem.exportType == CailEnum.eExportType.Excel)
			{
				ecdc.ExportCaliDebugCali_Excel(GetMergedExportPath(expItem), _autoCaliAccu.listSecondCaliGridDate, _autoCaliAccu.listCaliGridDate);
			}
			else if (expItem.exportType == CailEnum.eExportType.Txt)
			{
				ecdc.ExportCaliDebugCali_Txt(GetMergedExportPath(expItem), _autoCaliAccu.listSecondCaliGridDate, _autoCaliAccu.listCaliGridDate);
			}
			else if (expItem.exportType == CailEnum.eExportType.CSV)
			{
				ecdc.ExportCaliDebugCali_csv(GetMergedExportPath(expItem), _autoCaliAccu.listSecondCaliGridDate, _autoCaliAccu.listCaliGridDate);
			}
		}

		/// <summary>
		/// Only Excel is exported, with the item's custom template passed through; failures come
		/// back as a tip.
		/// </summary>
		private void ExportItem_Stability(ExConfigpItem expItem)
		{
			if (expItem.exportType == CailEnum.eExportType.Excel)
			{
				ExpStability ees = new ExpStability(_configCali, _logInfo);
				ees._customExpTemplate = expItem.customExpTemplate;
				string errMsg = "";
				if (!ees.ExportPrecisDate(_autoCaliAccu.listCaliGridDate, GetMergedExportPath(expItem), out errMsg))
				{
					_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource1.ExportStabilityError, errMsg));
				}
			}
		}

		/// <summary>
		/// Pdf goes through ExpUncertainty and Excel through ExpCailLab; any other format writes
		/// nothing. The Excel call returns no status to check.
		/// </summary>
		private void ExportItem_Uncertainty(ExConfigpItem expItem)
		{
			if (expItem.exportType == CailEnum.eExportType.Pdf)
			{
				ExpUncertainty ee = new ExpUncertainty(_configCali);
				ee.digitalMeterDevInfo = _digitalMeterDevInfo;
				ee.meterCalInfo = _meterCalInfo;
				ee.dicResisDevInfo = _dicResisDevInfo;
				ee.dicResisCalInfo = _dicResisCalInfo;

				string errMsg = "";
				if (!ee.Export_pdf(GetMergedExportPath(expItem), _listCaliChl[0].Box, out errMsg))
				{
					_logInfo.SendTip(Common.Log.Leaver.SystemException, string.Format(Common.Resource.Resource1.ExportUncertaintyError, errMsg));
					return;
				}
			}else if ( expItem.exportType == CailEnum.eExportType.Excel )
            {
				ExpCailLab rExCail = new ExpCailLab(_configCali, _logInfo);
				rExCail.box = _listCaliChl[0].Box;
				rExCail.digitalMeterDevInfo = _digitalMeterDevInfo;
				rExCail.meterCalInfo = _meterCalInfo;
				rExCail.dicResisDevInfo = _dicResisDevInfo;
				rExCail.dicResisCalInfo = _dicResisCalInfo;
				String exportPath = GetMergedExportPath(expItem);
				rExCail.ExportUncertainty_Excel( exportPath );
			}
		}

		/// <summary>
		/// 根据导出配置，当前源、标准表等信息，获取最终导出详细目录。将当前任务的变量值替换为当前值，其他值保持不变。
		/// </summary>
		/// <param name="expItem"></param>
		/// <returns></returns>
		public string GetMergedExportPath(ExConfigpItem expItem,
										  string SerialNumber = "")
		{
			// Built anew on each call, so each path uses the current time and the current box
			// values.
			Dictionary<CailEnum.CustomVariableItem, string> dicCustomVariableItem = new Dictionary<CailEnum.CustomVariableItem, string>();
			// Gives eight date digits, a dash and six time digits, so repeated exports normally
			// get distinct names.
			dicCustomVariableItem[CailEnum.CustomVariableItem.当前日期时间] = DateTime.Now.ToString("yyyyMMdd-HHmmss");
			dicCustomVariableItem[CailEnum.CustomVariableItem.任务序号] = _nTaskID.ToString();

			CailBox box = _listCaliChl[0].Box;
			// If the box's maximum ranges display as 300 and 100, the variable becomes "300V100A".
			dicCustomVariableItem[CailEnum.CustomVariableItem.电压电流量程] = string.Format("{0}V{1}A",
				SystemUnit.ToDisplayValue(BoxCalc.GetBoxMaxVoltRangeVal(box), UnitIndex.Volt_V),
				SystemUnit.ToDisplayValue(BoxCalc.GetBoxMaxCurrRangeVal(box), UnitIndex.Current_A));

			dicCustomVariableItem[CailEnum.CustomVariableItem.当前日期] = DateTime.Now.ToString("yyyyMMdd");
			// A non-blank SerialNumber argument overrides the box's own serial; ExportItem_CaliLab
			// uses this for per-box files.
			dicCustomVariableItem[CailEnum.CustomVariableItem.校准装置机号] = string.IsNullOrWhiteSpace(SerialNumber) ? box.SerialNumber : SerialNumber;
			dicCustomVariableItem[CailEnum.CustomVariableItem.校准装置型号] = _configCali.laboratoryConfig.DeviceType;
			dicCustomVariableItem[CailEnum.CustomVariableItem.校准装置编号] = box.xwjID.ToString();
			dicCustomVariableItem[CailEnum.CustomVariableItem.量程个数] = box.CCRangeHigh.Count.ToString();
			dicCustomVariableItem[CailEnum.CustomVariableItem.通道数] = _listCaliChl.Count.ToString();
			// Bytes become hex without dashes, so {0x1A, 0x2B} gives "1A2B"; a null GUID gives an
			// empty string.
			dicCustomVariableItem[CailEnum.CustomVariableItem.校准装置UID] = box.UniqueGUID == null ? "" : System.BitConverter.ToString(box.UniqueGUID).Replace("-", "");

			// The certificate variables are filled only for the 错表统一版 template.
			if (expItem.customExpTemplate == CailEnum.CustomExpTemplate.错表统一版)
			{
				dicCustomVariableItem[CailEnum.CustomVariableItem.证书编号] = _configCali.experTemplInfo_C.strEquipmentNo;
				dicCustomVariableItem[CailEnum.CustomVariableItem.证书完成日期] = _configCali.experTemplInfo_C.strCaliDate.ToString("yyyyMMdd");
			}

			// Directory and file-name templates are expanded separately with the same variable
			// values.
			string v1 = CaliCallMethod.CustomVariableReplace(dicCustomVariableItem, expItem.dirName);
			string v2 = CaliCallMethod.CustomVariableReplace(dicCustomVariableItem, expItem.fileName);

			string lessdirPath = Common.IoDirFile.DirComUse.GetDir_LessSR(v1);
			DirectoryInfo DirI = new DirectoryInfo(lessdirPath);
			// DirectoryInfo.Create also creates missing parent directories and does nothing if the
			// directory already exists.
			DirI.Create();
			// The result is directory, separator, file name, then the suffix for the export type.
			// It is stored in the field so ExportItem can report it.
			_strMergedExportPath = lessdirPath + Path.DirectorySeparatorChar + v2 + Common.Cail.CailEnum.TextExportSuffix(expItem.exportType);
			return _strMergedExportPath;
		}
		/// <summary>
		/// Returns an empty string when there are no channels or no item for the type, and
		/// otherwise uses only the first matching item. Like any path build, it creates the
		/// directory and overwrites _strMergedExportPath.
		/// </summary>
		public string GetExPortPath(CailEnum.CaliTestType caliTestType)
        {
			if (_listCaliChl == null || _listCaliChl.Count<1)
            {
				return "";
            }
			List<ExConfigpItem> expItem = (from f in _configCali.listExConfigpItem
								 where f.caliTestType == caliTestType
								 select f).ToList();
			if (expItem.Count < 1)
			{
				return "";
			}
			return GetMergedExportPath(expItem[0]);
		}
	}
}
