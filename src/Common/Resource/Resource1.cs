/*
 * Supplies fixed English message templates as get-only static properties of a static class. Each
 * read returns the same string literal, and the class keeps no instance or shared state. The
 * templates can therefore be read in any order and from any thread. Most templates carry one .NET
 * composite-format slot, {0}. caliCmdTipFormat22 and caliCmdTipFormat23 carry two, {0} and {1}.
 * string.Format fills these slots by index from the arguments that follow the template.
 */
namespace Common.Resource
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class Resource1
    {
        /// <summary>
        /// Each getter's body is a literal, so changing the text means editing the literal itself.
        /// No resource table or culture lookup is consulted, so the text is the same under any
        /// thread culture. With one slot, string.Format(AdjustXwjNoCanTool, 5) gives "Adjust XWJ no
        /// can tool: 5". A literal brace added to any template must be doubled as {{ or }}.
        /// Otherwise string.Format reads it as the start or end of a slot and throws
        /// FormatException.
        /// </summary>
        public static string AdjustXwjNoCanTool { get { return "Adjust XWJ no can tool: {0}"; } }
        public static string CalculateKBValue { get { return "Calculate KB value: {0}"; } }
        /// <summary>
        /// The calibration tips are listed in ordinal text order, which is why caliCmdTipFormat10
        /// through caliCmdTipFormat16 come before caliCmdTipFormat2. The number is part of each
        /// name only; it does not make these members an indexed collection.
        /// </summary>
        public static string caliCmdTipFormat1 { get { return "Calibration command tip format 1: {0}"; } }
        public static string caliCmdTipFormat10 { get { return "Calibration command tip format 10: {0}"; } }
        public static string caliCmdTipFormat11 { get { return "Calibration command tip format 11: {0}"; } }
        public static string caliCmdTipFormat12 { get { return "Calibration command tip format 12: {0}"; } }
        public static string caliCmdTipFormat13 { get { return "Calibration command tip format 13: {0}"; } }
        public static string caliCmdTipFormat14 { get { return "Calibration command tip format 14: {0}"; } }
        public static string caliCmdTipFormat15 { get { return "Calibration command tip format 15: {0}"; } }
        public static string caliCmdTipFormat16 { get { return "Calibration command tip format 16: {0}"; } }
        public static string caliCmdTipFormat18 { get { return "Calibration command tip format 18: {0}"; } }
        public static string caliCmdTipFormat19 { get { return "Calibration command tip format 19: {0}"; } }
        public static string caliCmdTipFormat2 { get { return "Calibration command tip format 2: {0}"; } }
        public static string caliCmdTipFormat20 { get { return "Calibration command tip format 20: {0}"; } }
        public static string caliCmdTipFormat21 { get { return "Calibration command tip format 21: {0}"; } }
        /// <summary>
        /// This is one of only two templates in this class with a second slot.
        /// string.Format(caliCmdTipFormat22, "A", "B") gives "Calibration command tip format 22: A,
        /// B". Passing only "A" throws FormatException, because index 1 has no argument to take.
        /// </summary>
        public static string caliCmdTipFormat22 { get { return "Calibration command tip format 22: {0}, {1}"; } }
        public static string caliCmdTipFormat23 { get { return "Calibration command tip format 23: {0}, {1}"; } }
        public static string caliCmdTipFormat24 { get { return "Calibration command tip format 24: {0}"; } }
        public static string caliCmdTipFormat3 { get { return "Calibration command tip format 3: {0}"; } }
        public static string caliCmdTipFormat4 { get { return "Calibration command tip format 4: {0}"; } }
        public static string caliCmdTipFormat5 { get { return "Calibration command tip format 5: {0}"; } }
        public static string caliCmdTipFormat6 { get { return "Calibration command tip format 6: {0}"; } }
        public static string caliCmdTipFormat7 { get { return "Calibration command tip format 7: {0}"; } }
        public static string caliCmdTipFormat8 { get { return "Calibration command tip format 8: {0}"; } }
        public static string caliCmdTipFormat9 { get { return "Calibration command tip format 9: {0}"; } }
        public static string CaliErpLoginFail { get { return "Calibration ERP login fail: {0}"; } }
        public static string CaliModeGiveUpCalculation { get { return "Calibration mode give up calculation: {0}"; } }
        public static string CaliSegmChlsLowerComputerIs0 { get { return "Calibration segment channels lower computer is 0: {0}"; } }
        public static string CaliTaskComSentTip1 { get { return "Calibration task command sent tip 1: {0}"; } }
        public static string CaliTaskComSentTip3 { get { return "Calibration task command sent tip 3: {0}"; } }
        public static string CaliTaskComSentTip4 { get { return "Calibration task command sent tip 4: {0}"; } }
        public static string CaliTaskComSentTip5 { get { return "Calibration task command sent tip 5: {0}"; } }
        public static string CaliTaskComSentTip6 { get { return "Calibration task command sent tip 6: {0}"; } }
        /// <summary>
        /// The Channel templates from here on place {0} directly after the word Channel, so the
        /// first argument reads as the channel label. Passing 7 gives "Channel 7: failed to obtain
        /// adjustment information". Unlike the colon-ended templates above, these have text after
        /// the slot, so the value is embedded mid-message.
        /// </summary>
        public static string ChannelFailedToObtainAdjustmentInformation { get { return "Channel {0}: failed to obtain adjustment information"; } }
        public static string ChannelFailedToSetTheTrimTime { get { return "Channel {0}: failed to set the trim time"; } }
        public static string ChannelFailedToWriteKbValue { get { return "Channel {0}: failed to write KB value"; } }
        public static string ChannelGetAdjustmentInformation { get { return "Channel {0}: get adjustment information"; } }
        public static string ChannelSendASmallChargeCurrentCommandToTheDevice { get { return "Channel {0}: send AS mall charge current command to the device"; } }
        public static string ChannelSendASmallDischargeCurrentCommandToTheDevice { get { return "Channel {0}: send AS mall discharge current command to the device"; } }
        public static string ChannelSetTrimTime { get { return "Channel {0}: set trim time"; } }
        public static string ChannelWriteKBValue { get { return "Channel {0}: write KB value"; } }
        public static string chlCaliPreciseExceptFormat { get { return "Channel {0}: calibration precise except format"; } }
        public static string ChlEndCaliEndAdjus { get { return "Channel {0}: end calibration end adjustment"; } }
        public static string ChlFailedEnterEndAdjustment { get { return "Channel {0}: failed enter end adjustment"; } }
        public static string ChlFailedOccupyEndAdjustment { get { return "Channel {0}: failed occupy end adjustment"; } }
        public static string ChlShutEndAdjust { get { return "Channel {0}: shut end adjust"; } }
        /// <summary>
        /// Slot placement matters to the reader of the message. For any argument x, these templates
        /// put x after the colon, so the argument appears as a trailing detail rather than as the
        /// subject of the sentence.
        /// </summary>
        public static string ClearEERestartSearchAgain { get { return "Clear EEPROM restart search again: {0}"; } }
        public static string DoNotDoDCDCIsCopemCC { get { return "Do not do DC is cope CC: {0}"; } }
        public static string DoNotDoDVDvCopeCV { get { return "Do not do DV DV cope CV: {0}"; } }
        public static string equipAdjustSentTip1 { get { return "Equip adjust sent tip 1: {0}"; } }
        public static string equipAdjustSentTip2 { get { return "Equip adjust sent tip 2: {0}"; } }
        public static string erpLoginFail { get { return "ERP login fail: {0}"; } }
        public static string ExportCalibrationAccuracyError { get { return "Export calibration accuracy error: {0}"; } }
        public static string ExportDeviceAdjustmentError { get { return "Export device adjustment error: {0}"; } }
        public static string exportKbVal { get { return "Export KB value: {0}"; } }
        public static string ExportStabilityError { get { return "Export stability error: {0}"; } }
        public static string ExportUncertaintyError { get { return "Export uncertainty error: {0}"; } }
        /// <summary>
        /// Resource2 also declares FailedToCalculateKBValue, with two slots. This one takes a
        /// single argument. If code moves between the two classes but keeps two arguments here,
        /// string.Format silently drops the second one from the text.
        /// </summary>
        public static string FailedToCalculateKBValue { get { return "Failed to calculate KB value: {0}"; } }
        public static string FailedToGetOnline { get { return "Failed to get online: {0}"; } }
        public static string FailedToObtainBasicInformation { get { return "Failed to obtain basic information: {0}"; } }
        public static string FailedToObtainBasicTemperatureInformation { get { return "Failed to obtain basic temperature information: {0}"; } }
        public static string FailedToObtainCalibrationInformation { get { return "Failed to obtain calibration information: {0}"; } }
        public static string FailedToObtainSpecialFunctionOfLowerComputer { get { return "Failed to obtain special function of lower computer: {0}"; } }
        public static string FailedToQueryTheOccupiedStateOfTheChannelDevice { get { return "Failed to query the occupied state of the channel device: {0}"; } }
        public static string FailedToQueryTheWorkingStatusOfTheChannelDevice { get { return "Failed to query the working status of the channel device: {0}"; } }
        public static string FailedToSetChannelWorkingStatus { get { return "Failed to set channel working status: {0}"; } }
        public static string FailedToSetHighPointEndTheAdjustmentOfThisSegment { get { return "Failed to set high point end the adjustment of this segment: {0}"; } }
        public static string FailedToSetLowPointEndTheAdjustmentOfThisSegment { get { return "Failed to set low point end the adjustment of this segment: {0}"; } }
        public static string FailedToSwitchToolingEndTheCalibrationOfThisSegment { get { return "Failed to switch tooling end the calibration of this segment: {0}"; } }
        public static string FailedToWriteKbValue { get { return "Failed to write KB value: {0}"; } }
        public static string FailToOccupyChannelEndTypeOfCalibration { get { return "Fail to occupy channel end type of calibration: {0}"; } }
        public static string FinishedExportingPrecisionData { get { return "Finished exporting precision data: {0}"; } }
        public static string getCOnfigMultXwjFail { get { return "Get CO nfig multimeter XWJ fail: {0}"; } }
        /// <summary>
        /// This is one of the few single-slot templates where the slot sits mid-sentence rather
        /// than after a colon. string.Format(IPTcpCantConnect, x) puts x between the words IP and
        /// TCP, so x should be the bare address text with no extra label.
        /// </summary>
        public static string IPTcpCantConnect { get { return "IP {0} TCP cannot connect"; } }
        public static string needXwjDevNotFoundDev { get { return "Need XWJ device not found device: {0}"; } }
        public static string NumberOfAuxiliaryChannelCaliSegmentsNumberLowerComputerChl { get { return "Number of auxiliary channel calibration segments number lower computer channel: {0}"; } }
        public static string NumberOfErrorRetests { get { return "Number of error retests: {0}"; } }
        public static string NumberOfErrorRetestsCount { get { return "Number of error retests count: {0}"; } }
        public static string ObtainTheShuntImpedanceSuccessfullyTheValueIs { get { return "Obtain the shunt impedance successfully the value is: {0}"; } }
        public static string QccupyReleaseFailedEndAdjus { get { return "Occupy release failed end adjustment: {0}"; } }
        public static string RangeSetTheShuntImpedanceSuccessfully { get { return "Range set the shunt impedance successfully: {0}"; } }
        public static string RangeSettingTheShuntImpedanceFailed { get { return "Range setting the shunt impedance failed: {0}"; } }
        public static string readKbValFinal { get { return "Read KB value final: {0}"; } }
        public static string RoundErrorRetestEnds { get { return "Round error retest ends: {0}"; } }
        /// <summary>
        /// The wait of 10 s is fixed text inside the literal, not an argument. The message keeps
        /// saying 10 s whatever value fills {0}.
        /// </summary>
        public static string searchZeroCaliResultWait10s { get { return "Query zero calibration result, wait 10 s: {0}"; } }
        public static string StartCalibration { get { return "Start calibration: {0}"; } }
        public static string StartGettingOnline { get { return "Start getting online: {0}"; } }
        public static string StartToGetBasicInformation { get { return "Start to get basic information: {0}"; } }
        public static string StartToQueryDetailedDeviceData { get { return "Start to query detailed device data: {0}"; } }
        public static string StartToQueryTheWorkingStatusOfChannelEquipment { get { return "Start to query the working status of channel equipment: {0}"; } }
        public static string startZeroCaliFailTip { get { return "Start zero calibration fail tip: {0}"; } }
        public static string TheChannelExitsCaliModeAndFailsTypeOfCaliEnds { get { return "The channel exits calibration mode and fails type of calibration ends: {0}"; } }
        public static string TimeConsumingAccuracyTest { get { return "Time consuming accuracy test: {0}"; } }
        public static string TimeConsumingEquipmentAdjustmentTest { get { return "Time consuming equipment adjustment test: {0}"; } }
        public static string ToolEnterAdjustFailEndAdjust { get { return "Tool enter adjust fail end adjust: {0}"; } }
        public static string ToolExitAdjusFailEndAdjust { get { return "Tool exit adjustment fail end adjust: {0}"; } }
        public static string ToolingFailedToSetTheCalibrationModeMODE_CV { get { return "Tooling failed to set the calibration mode mode CV: {0}"; } }
        public static string ToolingSetCalibrationModeMODE_CV { get { return "Tooling set calibration mode mode CV: {0}"; } }
        /// <summary>
        /// The unit ms is written into the text, so the argument should be a bare number. Passing
        /// 500 gives "Tooling switching waiting time (ms): 500", while passing "500 ms" would show
        /// the unit twice.
        /// </summary>
        public static string ToolingSwitchingWaitingTimeMs { get { return "Tooling switching waiting time (ms): {0}"; } }
        public static string UnsupportedExportType { get { return "Unsupported export type: {0}"; } }
        /// <summary>
        /// WriteKBValue and ChannelWriteKBValue differ only in where the slot sits. Here the
        /// argument follows the colon; in ChannelWriteKBValue it follows the word Channel. Passing
        /// 4 gives "Write KB value: 4" here and "Channel 4: write KB value" there.
        /// </summary>
        public static string WriteKBValue { get { return "Write KB value: {0}"; } }
    }
}
