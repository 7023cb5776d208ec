/*
 * Request and reply shapes for the calibration platform, ERP login and the asset system. Renaming
 * a property changes the field it is serialized under. The upload types pair a task_id with a list
 * of rows, and most platform replies share a success/message pair. No property has an initializer,
 * so strings and lists are null until assigned, and a list left null is written as JSON null
 * rather than an empty array.
 */
using System.Collections.Generic;

namespace Common.Cail
{
    // 校准平台 / ERP / 资产系统 接口的请求与返回 (成员名即JSON字段名)

    /// <summary>ERP登录请求</summary>
    public class NsapLoginType
    {
        public string account { get; set; }
        public string password { get; set; }
        public string appKey { get; set; }
    }

    /// <summary>ERP登录返回</summary>
    public class NsaapResponeType
    {
        public string code { get; set; }
        public string message { get; set; }
        public string token { get; set; }
        /// <summary>登录人姓名</summary>
        public string name { get; set; }
    }

    /// <summary>实时数据上传</summary>
    public class GetRtSampleValueUpload
    {
        public long task_id { get; set; }
        /// <summary>
        /// Each RtSampleValue row carries its own guid, cail_count and task_sub_id, so one upload
        /// can mix rows from different sub-tasks.
        /// </summary>
        public List<RtSampleValue> data { get; set; }
    }

    public class RtSampleValue
    {
        public string guid { get; set; }
        public int cail_count { get; set; }
        public long task_sub_id { get; set; }
        /// <summary>
        /// The narrow types limit what a row can carry: seq_id and err_code fit only the short
        /// range, and action, state and conclusion fit only 0 to 255.
        /// </summary>
        public short seq_id { get; set; }
        public byte action { get; set; }
        public byte state { get; set; }
        public double range { get; set; }
        public double control_value { get; set; }
        public double measured_value { get; set; }
        public double sampling_value { get; set; }
        public byte conclusion { get; set; }
        public short err_code { get; set; }
        public long upd_dt { get; set; }
        public float temperature { get; set; }
        public float rh { get; set; }
        public short rtt { get; set; }
        public int cali_point { get; set; }
        public double cali_scale { get; set; }
    }

    public class GetRtSampleValueRes
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>计划校准点</summary>
    public class CaliPointDetail
    {
        /// <summary>
        /// One planned point made of a mode code, a range and a scale. GetCaliTaskIDUpload sends a
        /// list of these alongside cali_point_set.
        /// </summary>
        public int cali_mode { get; set; }
        public double cali_range { get; set; }
        public double cali_scale { get; set; }
    }

    /// <summary>KB值上传</summary>
    public class GetKBValueUpload
    {
        public long task_id { get; set; }
        public List<KBData> data { get; set; }
    }

    public class KBData
    {
        public string guid { get; set; }
        public int cail_count { get; set; }
        public long task_sub_id { get; set; }
        public byte state { get; set; }
        public double range { get; set; }
        public int segment_id { get; set; }
        public double lowpoint_value { get; set; }
        public double highpoint_value { get; set; }
        /// <summary>
        /// The K and B values are ints, so they carry whole numbers only.
        /// </summary>
        public int AD_B_value { get; set; }
        public int AD_K_value { get; set; }
        public int DA_B_value { get; set; }
        public int DA_K_value { get; set; }
        public byte conclusion { get; set; }
        public short err_code { get; set; }
        public long upd_dt { get; set; }
    }

    public class GetKBValueRes
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>校准任务完成标志</summary>
    public class CaliTaskFinishedReq
    {
        public long task_id { get; set; }
    }

    public class CaliTaskFinishedRes
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>辅助通道零点校准结果</summary>
    public class AuxZeroPointCaliReq
    {
        public string lowGuid { get; set; }
        public bool pass { get; set; }
        public long ccTime { get; set; }
        public string computerName { get; set; }
    }

    public class AuxZeroPointCaliRes
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    /// <summary>获取校准任务ID(每个下位机一项)</summary>
    public class GetCaliTaskIDUpload
    {
        public long work_clothes_online_time { get; set; }
        public long multimeter_online_time { get; set; }
        public string production_code { get; set; }
        public int task_type { get; set; }
        public string computer_name { get; set; }
        public string calibration_ver { get; set; }
        public short cali_point_set { get; set; }
        public List<CaliPointDetail> cali_point_detail { get; set; }
        public int business_model { get; set; }
        /// <summary>
        /// Each works entry carries mid_guid/mid_ver, low_guid/low_ver, chl_id and a kits list.
        /// </summary>
        public List<CalitaskUpload_info> works { get; set; }
        public string calibration_address { get; set; }
        public float current_precis_range { get; set; }
        public float voltage_precis_range { get; set; }
        public string lang_set { get; set; }
    }

    public class CalitaskUpload_info
    {
        public string mid_guid { get; set; }
        public string mid_ver { get; set; }
        public string low_guid { get; set; }
        public string low_ver { get; set; }
        public int chl_id { get; set; }
        public List<string> kits { get; set; }
    }

    /// <summary>
    /// data holds one CaliTaskIDData per task, each with its sub-task ids; it stays null if the
    /// reply omits it.
    /// </summary>
    public class GetAllCaliTaskIDRes
    {
        public bool success { get; set; }
        public string message { get; set; }
        public List<CaliTaskIDData> data { get; set; }
    }

    public class CaliTaskIDData
    {
        public long task_id { get; set; }
        public List<CaliSubTaskID> sub_tasks { get; set; }
    }

    public class CaliSubTaskID
    {
        public long sub_task_id { get; set; }
    }

    /// <summary>资产系统: 资产详情</summary>
    public class AssetsDetailModel
    {
        public string AssetsNo { get; set; }
        public string AssetsName { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>资产系统: GetAssetsDetail 返回</summary>
    public class GetAssetsByMesReq
    {
        /// <summary>
        /// Uses PascalCase names, unlike the snake_case platform types. Data stays null when the
        /// reply omits it.
        /// </summary>
        public bool Success { get; set; }
        public AssetsDetailModel Data { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
