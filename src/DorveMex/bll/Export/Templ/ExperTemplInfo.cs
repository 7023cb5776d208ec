/*
 * Holds what gets filled into the Experiment template: the device under calibration, the person
 * calibrating, the standard multimeter and the calibration validity period. Every property starts
 * as an empty string or a default value, so a freshly built object has no null section or text for
 * the export to trip over.
 */
using DorveMex.BLL.Export.Templ;

namespace DorveMex.BLL.Export
{
    /// <summary>
    /// “Experiment”模板（templet.xlsx）的填写内容
    /// </summary>
    public class ExperTemplInfo
    {
        public DevGeneral DevGeneralList { get; set; } = new DevGeneral();
        public PersonInfo PersonInfoSheet { get; set; } = new PersonInfo();
        public MultToolInfo MultToolInfoSheet { get; set; } = new MultToolInfo();
        /// <summary>校准有效期</summary>
        public string strCaliValidityPeriodLength { get; set; } = "";
    }
}

namespace DorveMex.BLL.Export.Templ
{
    /// <summary>
    /// 被校设备概况；精度为满量程的比例（0.001 即 0.1%FS）
    /// </summary>
    public class DevGeneral
    {
        public string EquipmentName { get; set; } = "";
        public string AssetNumber { get; set; } = "";
        public string EquipmentManufacturerInfo { get; set; } = "";
        public string Model { get; set; } = "";
        /// <summary>
        /// This is a ratio of full scale, not a percentage. For example, 0.001 on a 10 V range
        /// allows 0.001 × 10 = 0.01 V.
        /// </summary>
        public double VoltageAccuracyCalculation { get; set; } = 0.001;
        public double CurrentAccuracyCalculation { get; set; } = 0.001;
    }

    /// <summary>
    /// 校准人员
    /// </summary>
    public class PersonInfo
    {
        public string JobNumber { get; set; } = "";
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// 标准万用表
    /// </summary>
    public class MultToolInfo
    {
        public string Model { get; set; } = "";
        public string AssetNumber { get; set; } = "";
        public string MeasurementNumber { get; set; } = "";
        public string EffectiveDate { get; set; } = "";
    }
}
