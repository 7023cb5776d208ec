/*
 * Supplies English message templates that each use two composite-format slots, {0} and {1}, as
 * get-only static properties returning constant literals. No state is kept, so the properties can
 * be read in any order. Two names, caliCmdTipFormat1 and FailedToCalculateKBValue, also appear in
 * Resource1 with one slot fewer. For those, the class chosen decides how many arguments appear in
 * the text.
 */
namespace Common.Resource
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class Resource2
    {
        /// <summary>
        /// Every template in this class uses both slots. Formatting any of them with a single
        /// argument throws FormatException, while a third argument is accepted and ignored. For
        /// this template, 2 and 5 give "...maximum range index number: 2, 5".
        /// </summary>
        public static string AuxChlCaliSegmCurrEffectiveRangeExceedsMaxRangeIndexNum { get { return "Auxiliary channel calibration segment current effective range exceeds maximum range index number: {0}, {1}"; } }
        public static string BasicCurrentInfoNumberEffectiveCurrRangesExceedsIndexNumberOfMaxRange { get { return "Basic current information number effective current ranges exceeds index number of maximum range: {0}, {1}"; } }
        public static string BasicVoltageInfoNumberOfEffectiveVoltageRangesExceedsTheMaximumRangeIndex { get { return "Basic voltage information number of effective voltage ranges exceeds the maximum range index: {0}, {1}"; } }
        public static string CalibrationChannelNumberChannelPoint { get { return "Calibration channel number channel point: {0}, {1}"; } }
        /// <summary>
        /// This shares its name with Resource1.caliCmdTipFormat1 but adds a second slot.
        /// string.Format(Resource2.caliCmdTipFormat1, 1, 2) gives "Calibration command tip format
        /// 1: 1, 2". The Resource1 template with the same arguments gives "Calibration command tip
        /// format 1: 1".
        /// </summary>
        public static string caliCmdTipFormat1 { get { return "Calibration command tip format 1: {0}, {1}"; } }
        public static string CaliSegmCurrEffectiveRangesExceedsMaxiRangeIndex { get { return "Calibration segment current effective ranges exceeds maximum range index: {0}, {1}"; } }
        public static string CaliSegmVoltEffectiveRangesExceedsMaxiRangeIndex { get { return "Calibration segment voltage effective ranges exceeds maximum range index: {0}, {1}"; } }
        /// <summary>
        /// In the Channel templates, {0} is bound to the channel label and {1} to the trailing
        /// value. The arguments 3 and "CV" give "Channel 3: adjustment mode CV". Swapping the
        /// arguments swaps their places in the text.
        /// </summary>
        public static string ChannelAdjustmentMode { get { return "Channel {0}: adjustment mode {1}"; } }
        public static string ChannelAdjustmentModeFailed { get { return "Channel {0}: adjustment mode failed {1}"; } }
        public static string ChannelNumberOfRepetitions { get { return "Channel {0}: number of repetitions {1}"; } }
        public static string ChannelNumberOfSamplingChannelSamplingFailed { get { return "Channel {0}: number of sampling channel sampling failed {1}"; } }
        /// <summary>
        /// The unit ms is fixed text here, so {1} takes a bare number. Passing 3 and 200 gives
        /// "Channel 3: switching waiting time between channels (ms) 200".
        /// </summary>
        public static string ChannelSwitchingWaitingTimeBetweenChannelsMs { get { return "Channel {0}: switching waiting time between channels (ms) {1}"; } }
        public static string ChannelVoltageStabilizationTimeMs { get { return "Channel {0}: voltage stabilization time (ms) {1}"; } }
        public static string ChlDoesNotSupportCaliEndCaliOfThisChannel { get { return "Channel {0}: does not support calibration end calibration of this channel {1}"; } }
        public static string chlExitAdjustModeFailFormat { get { return "Channel {0}: exit adjust mode fail format {1}"; } }
        public static string chlExitAdjustModeFormat { get { return "Channel {0}: exit adjust mode format {1}"; } }
        public static string ChlFailedToWriteBkValue { get { return "Channel {0}: failed to write BK value {1}"; } }
        public static string chlNoAdjustEndAdjust { get { return "Channel {0}: no adjust end adjust {1}"; } }
        public static string ChlSetWork { get { return "Channel {0}: set work {1}"; } }
        /// <summary>
        /// From here the templates put both values after the colon, separated by a comma. Neither
        /// value is labelled in the text, so argument order alone tells them apart.
        /// </summary>
        public static string CurrentEffectiveRangeModifiedSuccessfully { get { return "Current effective range modified successfully: {0}, {1}"; } }
        public static string CurrentValueVoltageValue { get { return "Current value voltage value: {0}, {1}"; } }
        public static string DeviceIPModifyTheDesignatedServerToBeTheLocalIp { get { return "Device IP modify the designated server to be the local IP: {0}, {1}"; } }
        public static string ExportException { get { return "Export exception: {0}, {1}"; } }
        /// <summary>
        /// This is the two-slot counterpart of Resource1.FailedToCalculateKBValue. With 1 and
        /// "timeout" it gives "Failed to calculate KB value: 1, timeout". Resource1's version would
        /// show only the 1.
        /// </summary>
        public static string FailedToCalculateKBValue { get { return "Failed to calculate KB value: {0}, {1}"; } }
        public static string FailedToModifyCurrentEffectiveRange { get { return "Failed to modify current effective range: {0}, {1}"; } }
        public static string FailedToObtainBasicChargingCurrentInformationMeasurementProgramNumber { get { return "Failed to obtain basic charging current information measurement program number: {0}, {1}"; } }
        public static string FailedToObtainBasicInformationOfDischargeCurrentMeasurementProgramNumber { get { return "Failed to obtain basic information of discharge current measurement program number: {0}, {1}"; } }
        public static string FailedToObtainBasicVoltageInformationMeasurementProgramNumber { get { return "Failed to obtain basic voltage information measurement program number: {0}, {1}"; } }
        public static string FailedToObtainFixedInformationFixedInformation { get { return "Failed to obtain fixed information fixed information: {0}, {1}"; } }
        public static string FailedToObtainTheUsedShuntValueMeasurementProgramNumber { get { return "Failed to obtain the used shunt value measurement program number: {0}, {1}"; } }
        public static string FailedToSetUpComparisonTablePackage { get { return "Failed to set up comparison table package: {0}, {1}"; } }
        public static string InitialNVRAMQueryTimes { get { return "Initial NVRAM query times: {0}, {1}"; } }
        public static string queryZeroCaliCountFormat { get { return "Query zero calibration count format: {0}, {1}"; } }
        public static string RangeModificationFailed { get { return "Range modification failed: {0}, {1}"; } }
        public static string RangeModifiedSuccessfully { get { return "Range modified successfully: {0}, {1}"; } }
        public static string SamplingValueMultimeterValue { get { return "Sampling value multimeter value: {0}, {1}"; } }
        public static string SetChannelWorkingStatus { get { return "Set channel working status: {0}, {1}"; } }
        public static string SetUpTheComparisonTablePackageSuccessfully { get { return "Set up the comparison table package successfully: {0}, {1}"; } }
        public static string setValOverRangeFormat { get { return "Set value over range format: {0}, {1}"; } }
        public static string StartAdjustmentType { get { return "Start adjustment type: {0}, {1}"; } }
        public static string ToolingFailedToSetCalibrationMode { get { return "Tooling failed to set calibration mode: {0}, {1}"; } }
        public static string ToolingSetCalibrationMode { get { return "Tooling set calibration mode: {0}, {1}"; } }
        public static string UsedShuntValueCurrentEffectiveRangeNumberExceedsTheMaximumRangeIndexNumber { get { return "Used shunt value current effective range number exceeds the maximum range index number: {0}, {1}"; } }
        /// <summary>
        /// Unlike ChannelVoltageStabilizationTimeMs, this form puts both values after the colon.
        /// Passing 3 and 500 gives "Voltage stabilization time (ms): 3, 500", and the first value
        /// is not marked as a channel.
        /// </summary>
        public static string VoltageStabilizationTimeMs { get { return "Voltage stabilization time (ms): {0}, {1}"; } }
    }
}
