/*
 * Supplies fixed English interface text through read-only static properties, each returning a
 * string literal; nothing here depends on culture or files.
 */
namespace Common.Resource
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// Properties are kept in alphabetical order, ignoring case; adding new ones in place keeps
        /// them easy to find.
        /// </summary>
        public static string AcceptanceLimit { get { return "Acceptance limit"; } }
        public static string AccuracyData { get { return "Accuracy data"; } }
        public static string AdjustFinish { get { return "Adjust finish"; } }
        public static string AdjustTimes { get { return "Adjust times"; } }
        public static string AssetNumber { get { return "Asset number"; } }
        public static string Automatic { get { return "Automatic"; } }
        public static string auxChl { get { return "Auxiliary channel"; } }
        public static string AuxMultimeterNumber { get { return "Auxiliary multimeter number"; } }
        public static string AuxTemperTypeSetFailed { get { return "Auxiliary temperature type set failed"; } }
        public static string AuxTemperTypeSetSucce { get { return "Auxiliary temperature type set succeeded"; } }
        public static string AuxVolSampleValue { get { return "Auxiliary voltage sample value"; } }
        public static string BaseInfo { get { return "Base information"; } }
        public static string CalculaResultHasBitLossPleaseCheckTheDataOf2SamplingPointsCarefully { get { return "Calculation result has bit loss please check the data of 2 sampling points carefully"; } }
        public static string CalculationResultIsMissingBitsUseCriticalValueToReplaceIt { get { return "Calculation result is missing bits use critical value to replace it"; } }
        /// <summary>
        /// Names mix lowercase and PascalCase, and C# names are case-sensitive, so callers must use
        /// each spelling exactly.
        /// </summary>
        public static string cali { get { return "Calibration"; } }
        public static string CalibrationEntity { get { return "Calibration entity"; } }
        public static string Calibrator { get { return "Calibrator"; } }
        public static string CaliDate { get { return "Calibration date"; } }
        /// <summary>
        /// Starts lowercase, as do failed, success, reconnect, month and year; most other entries
        /// are capitalised.
        /// </summary>
        public static string calied { get { return "calibrated"; } }
        public static string calimethod { get { return "Calibration method"; } }
        public static string CaliNumber { get { return "Calibration number"; } }
        public static string calistarttime { get { return "Calibration start time"; } }
        public static string calistatus { get { return "Calibration status"; } }
        public static string CaliTime { get { return "Calibration time"; } }
        public static string calitoolassetcode { get { return "Calibration tool asset code"; } }
        public static string CaliType { get { return "Calibration type"; } }
        public static string CertificateNo { get { return "Certificate No."; } }
        public static string CheckAllDevicesOnline { get { return "Check all devices online"; } }
        public static string CheckNormality { get { return "Check normality"; } }
        public static string checkTime { get { return "Check time"; } }
        /// <summary>
        /// chl and chlID return the same text, but changing one does not change the other.
        /// </summary>
        public static string chl { get { return "Channel"; } }
        public static string chlID { get { return "Channel"; } }
        public static string chlType { get { return "Channel type"; } }
        public static string CompleLoadingTempCompTable { get { return "Completed loading temperature compensation table"; } }
        public static string curr { get { return "Current"; } }
        public static string CurrADdigit { get { return "Current AD digit"; } }
        public static string Currentaccuracy { get { return "Current accuracy"; } }
        public static string currRangeEmpty { get { return "Current range empty"; } }
        public static string CurrSampleValue { get { return "Current sample value"; } }
        public static string DeviceModel { get { return "Device model"; } }
        public static string devID { get { return "Device ID"; } }
        public static string digitalValue { get { return "Digital value"; } }
        public static string DirConneMultiTimedOut { get { return "Direct connect multimeter timed out"; } }
        public static string EndAccuTime { get { return "End accuracy time"; } }
        public static string EndAdjustTime { get { return "End adjustment time"; } }
        public static string EndCalibrator { get { return "End calibrator"; } }
        public static string EndCaliTime { get { return "End calibration time"; } }
        public static string EndLineSeqTestTime { get { return "End line sequence test time"; } }
        public static string EquipmentAdjustInfo { get { return "Equipment adjust information"; } }
        public static string EquipmentCaliInfo { get { return "Equipment calibration info"; } }
        public static string error { get { return "Error"; } }
        public static string ErrorAccuracyData { get { return "Error accuracy data"; } }
        public static string ExportFailedNoCalibrationAccuracyData { get { return "Export failed no calibration accuracy data"; } }
        public static string ExportFailedNoDeviceAdjustmentData { get { return "Export failed no device adjustment data"; } }
        public static string ExportFailedNoLineSeqData { get { return "Export failed no line sequence data"; } }
        public static string ExportIsComplete { get { return "Export is complete"; } }
        /// <summary>
        /// Contains a {0} placeholder, so it must go through string.Format with one argument;
        /// formatting it with no arguments throws FormatException.
        /// </summary>
        public static string ExportLineSeqTestError { get { return "Export line sequence test error: {0}"; } }
        public static string ExportPathIsNotConfigured { get { return "Export path is not configured"; } }
        public static string exportTime { get { return "Export time"; } }
        public static string Factory { get { return "Factory"; } }
        public static string failed { get { return "failed"; } }
        public static string FailedSetTheToolVoltageValueCorrespondMainChlCharging { get { return "Failed set the tool voltage value correspond main channel charging"; } }
        public static string FailedToLoadTemperatureComparTable { get { return "Failed to load temperature comparison table"; } }
        public static string FailedToModifyTheBoxNumber { get { return "Failed to modify the box number"; } }
        public static string FailedToObtainShuntImpedance { get { return "Failed to obtain shunt impedance"; } }
        public static string FailedToOccupyChannel { get { return "Failed to occupy channel"; } }
        public static string FailedToReserveBoxNumber { get { return "Failed to reserve box number"; } }
        public static string FailedToSetOutputVoltageOfTooling { get { return "Failed to set output voltage of tooling"; } }
        public static string FailedToSetTheShuntImpedance { get { return "Failed to set the shunt impedance"; } }
        public static string FailedToSetTheShuntImpedanceNoValue { get { return "Failed to set the shunt impedance no value"; } }
        public static string FailedToSetToolingCalibrationMode { get { return "Failed to set tooling calibration mode"; } }
        /// <summary>
        /// Also carries {0} and needs one format argument.
        /// </summary>
        public static string FailedToSwitchTooling { get { return "Failed to switch tooling: {0}"; } }
        public static string FileOccupied { get { return "File occupied"; } }
        public static string FinishSettingTheShuntImpedance { get { return "Finish setting the shunt impedance"; } }
        public static string FirstAdjustTime { get { return "First adjust time"; } }
        public static string firstCaliTime { get { return "First calibration time"; } }
        public static string getTokenFailErpLoginFail { get { return "Get token fail ERP login fail"; } }
        public static string Humidity { get { return "Humidity"; } }
        public static string InitialNVRAMFailed { get { return "Initial NVRAM failed"; } }
        public static string InitialNVRAMQueryResultFailed { get { return "Initial NVRAM query result failed"; } }
        /// <summary>
        /// The 10 s is fixed text, not a computed estimate.
        /// </summary>
        public static string InitialNVRAMQueryTimeEstimatedBe10S { get { return "Initialising NVRAM, query time estimated to be 10 s"; } }
        public static string InitialNVRAMSucceeded { get { return "Initial NVRAM succeeded"; } }
        public static string ipRepeat { get { return "Repeated IP"; } }
        public static string JudgmentExceedsAccuracy { get { return "Judgment exceeds accuracy"; } }
        public static string KFactor { get { return "K factor"; } }
        public static string LastAdjustTime { get { return "Last adjust time"; } }
        public static string LineSeqTestData { get { return "Line sequence test data"; } }
        /// <summary>
        /// The spaces on both sides are part of the value, so text joined around it stays
        /// separated.
        /// </summary>
        public static string login { get { return " login "; } }
        public static string loginSuccess { get { return "Login success"; } }
        public static string mainAuxChlNotEqual { get { return "Main auxiliary channel not equal"; } }
        public static string MainAuxNotMapMapping { get { return "Main auxiliary not map mapping"; } }
        public static string mainChl { get { return "Main channel"; } }
        public static string MainXWJModifFailed { get { return "Main XWJ modify failed"; } }
        public static string MainXWJModifSucce { get { return "Main XWJ modify succeeded"; } }
        public static string MeterDiff { get { return "Meter difference"; } }
        public static string MeterFullRangePrecis { get { return "Meter full range precision"; } }
        public static string MeterPrecisDiff { get { return "Meter precision difference"; } }
        public static string MetrologyCharacteristics { get { return "Metrology characteristics"; } }
        public static string ModifCompletedPleaseRestart { get { return "Modify completed please restart"; } }
        public static string modifyErrPleaseCheck { get { return "Modify err please check"; } }
        public static string ModifyTheBoxNumberSuccessfully { get { return "Modify the box number successfully"; } }
        public static string ModifyTheSpecifiedServiceIPToThisMachine { get { return "Modify the specified service IP to this machine"; } }
        public static string month { get { return "month"; } }
        public static string Multimeter { get { return "Multimeter"; } }
        public static string MultimeterValue { get { return "Multimeter value"; } }
        public static string MultSampSetValueExceedJudgment { get { return "Multimeter sampling set value exceed judgment"; } }
        public static string Name { get { return "Name"; } }
        public static string Normal { get { return "Normal"; } }
        public static string NormalTestAccuracyCompleted { get { return "Normal test accuracy completed"; } }
        public static string NormalTestAdjustmentCompleted { get { return "Normal test adjustment completed"; } }
        public static string NotCurrentlySupportedSetKBInfo { get { return "Not currently supported set KB information"; } }
        public static string NoTURNouncertainty { get { return "No TUR nouncertainty"; } }
        public static string NoTURuncertainty { get { return "No TU runcertainty"; } }
        public static string NotWithinTheCurrentRange { get { return "Not within the current range"; } }
        public static string NotWithinVoltageRange { get { return "Not within voltage range"; } }
        public static string OpenCurrentDiff { get { return "Open current difference"; } }
        public static string PingMultimeterIP { get { return "Ping multimeter IP"; } }
        public static string PlaceLocation { get { return "Place location"; } }
        public static string PrecisionSamplingData { get { return "Precision sampling data"; } }
        public static string ProgrammableAccuDiff { get { return "Programmable accuracy difference"; } }
        public static string ProgrammableInaccuracy { get { return "Programmable inaccuracy"; } }
        public static string QueryAllDevicesOnlineStart { get { return "Query all devices online start"; } }
        public static string queryDevResetFailStopTest { get { return "Query device reset fail stop test"; } }
        public static string QuerySettingOperationResult { get { return "Query setting operation result"; } }
        public static string queryZeroCaliFailure { get { return "Query zero calibration failure"; } }
        public static string queryZeroCaliSuccess { get { return "Query zero calibration success"; } }
        public static string range { get { return "Range"; } }
        public static string ReCheckInaccuracy { get { return "Re check inaccuracy"; } }
        public static string reconnect { get { return "reconnect"; } }
        public static string remark { get { return "Remark"; } }
        public static string RepeatabilityTest { get { return "Repeatability test"; } }
        public static string RepeatabilityTestTimes { get { return "Repeatability test times"; } }
        public static string ReturnMessage { get { return "Return message"; } }
        public static string rightMenuFunction { get { return "Menu function"; } }
        public static string SampleFullRangePrecis { get { return "Sample full range precision"; } }
        public static string SamplePrecisDiff { get { return "Sample precision difference"; } }
        public static string SampleValue { get { return "Sample value"; } }
        public static string Sampling { get { return "Sampling"; } }
        public static string SamplingErr { get { return "Sampling err"; } }
        public static string SerialNum { get { return "Serial number"; } }
        public static string SetCurrentRangeScaleChlCaliSegmentNumber { get { return "Set current range scale channel calibration segment number"; } }
        public static string setDevResetFailStopTest { get { return "Set device reset fail stop test"; } }
        public static string SetSetCaliData { get { return "Set set calibration data"; } }
        public static string SetTheShuntImpedanceSuccessfully { get { return "Set the shunt impedance successfully"; } }
        public static string SetTheTypeThatTheKBValueDoesNotSupport { get { return "Set the type that the KB value does not support"; } }
        public static string SetTypesNotSupportedByToolingCalibrationMode { get { return "Set types not supported by tooling calibration mode"; } }
        public static string SetValue { get { return "Set value"; } }
        public static string ShowAccuDiff { get { return "Show accuracy difference"; } }
        public static string ShowDiffValule { get { return "Show difference value"; } }
        public static string Shunt { get { return "Shunt"; } }
        public static string SoftwareVersion { get { return "Software version"; } }
        public static string Specifications { get { return "Specifications"; } }
        public static string StandardName { get { return "Standard name"; } }
        public static string StartAccuTime { get { return "Start accuracy time"; } }
        public static string StartAdjustTime { get { return "Start adjustment time"; } }
        public static string StartCalibrationAccuracy { get { return "Start calibration accuracy"; } }
        public static string StartEquipmentAdjustment { get { return "Start equipment adjustment"; } }
        public static string StartExportingAdjustmentData { get { return "Start exporting adjustment data"; } }
        public static string StartExportingLineSeqData { get { return "Start exporting line sequence data"; } }
        public static string StartInitialNVRAM { get { return "Start initial NVRAM"; } }
        public static string StartLineSeqTestTime { get { return "Start line sequence test time"; } }
        public static string StartLineSequenceDetection { get { return "Start line sequence detection"; } }
        public static string StartTempCali { get { return "Start temperature calibration"; } }
        public static string StartToExportAccuracyData { get { return "Start to export accuracy data"; } }
        public static string startZeroCaliFail { get { return "Start zero calibration fail"; } }
        public static string status { get { return "Status"; } }
        /// <summary>
        /// The property is named success, but its text reads succeeded.
        /// </summary>
        public static string success { get { return "succeeded"; } }
        public static string temp { get { return "Temperature"; } }
        public static string TheBoxNumberIsReservedSuccessfully { get { return "The box number is reserved successfully"; } }
        public static string TheVoltageRangeIsModifiedSuccessfully { get { return "The voltage range is modified successfully"; } }
        public static string tip { get { return "Tip"; } }
        /// <summary>
        /// Returns the same text as tip.
        /// </summary>
        public static string tipMsg { get { return "Tip"; } }
        public static string ToolCCRangeUnsupportedTheXwj { get { return "Tool CC range unsupported the XWJ"; } }
        public static string toolID { get { return "Tool ID"; } }
        public static string ToolIP { get { return "Tool IP"; } }
        public static string ToolRelayOrVoltWireError { get { return "Tool relay or voltage wire error"; } }
        public static string ToolVoltRangeTooSmall { get { return "Tool voltage range too small"; } }
        public static string type { get { return "Type"; } }
        public static string UnderNumber { get { return "Under number"; } }
        public static string upCaliTaskIdFinishFlagFail { get { return "Up calibration task ID finish flag fail"; } }
        public static string uploadDataFailGetCaliTaskId0 { get { return "Upload data failed, calibration task ID is 0"; } }
        public static string upOfflineCaliTaskFlagSuccess { get { return "Up offline calibration task flag success"; } }
        public static string upOfflineDataSuccess { get { return "Up offline data success"; } }
        public static string upOfflineKbValSuccess { get { return "Up offline KB value success"; } }
        public static string ValidityPeriod { get { return "Validity period"; } }
        public static string VersionNumber { get { return "Version number"; } }
        public static string volt { get { return "Voltage"; } }
        public static string VoltADdigit { get { return "Voltage AD digit"; } }
        public static string Voltageaccuracy { get { return "Voltage accuracy"; } }
        public static string VoltageRangeDoesNotExist { get { return "Voltage range does not exist"; } }
        public static string VoltageRangeModificationFailed { get { return "Voltage range modification failed"; } }
        public static string VoltSampleValue { get { return "Voltage sample value"; } }
        public static string VoltValueOverLimitValue { get { return "Voltage value over limit value"; } }
        /// <summary>
        /// The 50 ms is only wording; no waiting happens in this class.
        /// </summary>
        public static string Wait50MsForTheToolingRelayToSwitch { get { return "Wait 50 ms for the tooling relay to switch"; } }
        public static string xwj { get { return "XWJ"; } }
        public static string XWJDAWillOverKBCalcuNotPass { get { return "XWJDA will over KB calculation not pass"; } }
        public static string XwjIsOccupyReleaseOrNo { get { return "XWJ is occupy release or no"; } }
        public static string XwjOccupyIsNull { get { return "XWJ occupy is null"; } }
        public static string year { get { return "year"; } }
        public static string zwjIP { get { return "ZWJ IP"; } }
    }
}
