/*
 * Holds English format strings for log and interface messages about calibration accuracy, range
 * segments, channel segment settings and login failures; each read-only property returns one fixed
 * literal that callers fill with string.Format. The numbered placeholders decide how many
 * arguments a caller must pass, because string.Format throws FormatException when a placeholder
 * index has no matching argument.
 */
namespace Common.Resource
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class ResourceN
    {
        public static string AccuracyNegativeGiveUpCalculat { get { return "Accuracy negative give up calculation: {0}, {1}, {2}"; } }
        public static string AccuracyPositiveGiveUpCalculat { get { return "Accuracy positive give up calculation: {0}, {1}, {2}"; } }
        public static string CaliAccuTipFormat1 { get { return "Calibration accuracy tip format 1: {0}, {1}, {2}"; } }
        public static string CaliAccuTipFormat2 { get { return "Calibration accuracy tip format 2: {0}, {1}, {2}"; } }
        public static string CalibrationChannelNumberChannelParagraphPoint { get { return "Calibration channel number channel paragraph point: {0}, {1}, {2}"; } }
        /// <summary>
        /// Uses five placeholders, {0} to {4}, so string.Format needs at least five arguments; the
        /// positive variant below takes the same count, while the similar variant takes four.
        /// </summary>
        public static string CaliModeNegativeGiveUpCalcu { get { return "Calibration mode negative give up calculation: {0}, {1}, {2}, {3}, {4}"; } }
        public static string CaliModePositiveGiveUpCalcu { get { return "Calibration mode positive give up calculation: {0}, {1}, {2}, {3}, {4}"; } }
        public static string CaliModeSimilarGiveUpCalcu { get { return "Calibration mode similar give up calculation: {0}, {1}, {2}, {3}"; } }
        public static string CaliSegmCaliStepMeasurProgramNumber { get { return "Calibration segment calibration step measur program number: {0}, {1}, {2}"; } }
        /// <summary>
        /// In the channel segment messages {0} is the channel, shown before the colon; each fail
        /// form takes one more argument than its success form, here three trailing values against
        /// two.
        /// </summary>
        public static string ChlCurrSegmSetFail { get { return "Channel {0}: current segment set fail {1}, {2}, {3}"; } }
        public static string ChlCurrSegmSetSucc { get { return "Channel {0}: current segment set succeeded {1}, {2}"; } }
        /// <summary>
        /// Takes six arguments in all, {0} to {5}, the most of any string in this class.
        /// </summary>
        public static string ChlCurrSegmSetTypeFail { get { return "Channel {0}: current segment set type fail {1}, {2}, {3}, {4}, {5}"; } }
        public static string ChlCurrSegmSetTypeSucc { get { return "Channel {0}: current segment set type succeeded {1}, {2}, {3}, {4}"; } }
        public static string ChlVolitSegmSetFail { get { return "Channel {0}: voltage segment set fail {1}, {2}, {3}"; } }
        public static string ChlVolitSegmSetSucc { get { return "Channel {0}: voltage segment set succeeded {1}, {2}"; } }
        public static string ChlVolitSegmSetTypeFail { get { return "Channel {0}: voltage segment set type fail {1}, {2}, {3}, {4}"; } }
        public static string ChlVolitSegmSetTypeSucc { get { return "Channel {0}: voltage segment set type succeeded {1}, {2}, {3}"; } }
        public static string erpLoginFailFormat { get { return "ERP login fail format: {0}, {1}, {2}"; } }
        public static string RangeParagraphDidNotCalculateTheKbValueDoNotWrite { get { return "Range paragraph did not calculate the KB value do not write: {0}, {1}, {2}, {3}"; } }
        public static string RangeParagraphUninitializedKbValueCalculationDoNotWrite { get { return "Range paragraph uninitialized KB value calculation do not write: {0}, {1}, {2}, {3}"; } }
    }
}
