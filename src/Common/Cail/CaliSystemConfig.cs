/*
 * Holds calibration settings as public fields and reads them from a JSON file in the config
 * directory. Load builds the path from BTS.ConfigDir() and deserializes it with Newtonsoft.Json.
 * It falls back to a fresh instance whose field initializers supply the defaults. Members marked
 * JsonIgnore are never read from the file, so after Load they are empty until other code fills
 * them. Regions group the settings by servers and devices, modes, meter and fixture, counts and
 * waits, precision limits, wire-sequence limits, export, calibration types and ranges, and
 * segments and precision points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Common.Cail
{
    /// <summary>
    /// 校准系统配置，保存在程序目录的 CaliSystemConfig.json
    /// </summary>
    public class CaliSystemConfig
    {
        public const string FileName = "CaliSystemConfig.json";

        #region 读写
        public static string FilePath()
        {
            return Path.Combine(BTS.ConfigDir(), FileName);
        }

        /// <summary>读取配置，文件不存在时用默认值</summary>
        public static CaliSystemConfig Load(string path = null)
        {
            // A null path means the default file; any other path is read as given.
            path = path ?? FilePath();
            try
            {
                if (File.Exists(path))
                {
                    // ObjectCreationHandling.Replace makes the serializer create new lists and
                    // objects for members present in the JSON instead of filling the instances the
                    // field initializers already made. With the default handling, saved list items
                    // would be added to those instances. Members missing from the JSON keep their
                    // initializer values.
                    CaliSystemConfig cfg = JsonConvert.DeserializeObject<CaliSystemConfig>(File.ReadAllText(path),
                        new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                    // Text that deserializes to null, such as the JSON literal null, falls through
                    // to the default instance.
                    if (cfg != null) return cfg;
                }
            }
            catch (Exception ex)
            {
                // Read and parse failures are logged and swallowed, so a damaged file yields
                // default settings rather than an exception. A missing file also returns defaults,
                // with no log entry.
                LogNC.LogErr("CaliSystemConfig.Load:" + ex.Message);
            }
            return new CaliSystemConfig();
        }
        #endregion

        public LanguageType Language = LanguageType.English;

        #region 服务器与设备
        public List<string> listServerIP = new List<string>();
        public bool bOnlySpeciZwjIP;
        public bool bMSeverIP;
        public List<string> listZwjIP = new List<string>();
        public List<string> listMultIP = new List<string>();
        /// <summary>
        /// The OK lists are JsonIgnore, so they start empty after every Load; only the list
        /// declared just before each one is persisted.
        /// </summary>
        [JsonIgnore]
        public List<string> listOKMultIP = new List<string>();
        public List<string> listTempIP = new List<string>();
        [JsonIgnore]
        public List<string> listOKTempIP = new List<string>();
        public List<string> listIGBT_ToolIp = new List<string>();
        [JsonIgnore]
        public List<string> listOKIGBT_ToolIp = new List<string>();
        public MultimeterDefine.Multimetertype Multimetertype;
        /// <summary>通道→工装通道</summary>
        public Dictionary<string, int> dicDevChlAndToolChlMap = new Dictionary<string, int>();
        /// <summary>devinfo目录下的标准表/电阻表信息</summary>
        [JsonIgnore]
        public List<ResisMeterInfo> listResisMeterInfo = new List<ResisMeterInfo>();
        #endregion

        #region 模式
        public bool IsProduceMode;
        public bool IsALDETORMode;
        public bool IsCESixDev;
        public bool NoToolAutoCaliMode;
        public bool MultiToolMode;
        public bool IsGetChl1OppositeMutiValue;
        public bool IsGetChl2OppositeMutiValue;
        public bool ToolErrPassAdjust;
        public bool WriteErrorKB;
        public bool CheckWireSeqTestByCC;
        public bool PrecisDefault = true;
        public CailEnum.AuxAutoCali AuxEquipAdjustMode = CailEnum.AuxAutoCali.Tool;
        #endregion

        #region 万用表与工装
        public CailEnum.MeterPrecision DVPrecision = CailEnum.MeterPrecision.FiveDigit;
        /// <summary>万用表直接测电流</summary>
        public bool IsGetDCI;
        /// <summary>万用表测分流器电压</summary>
        public bool MultReadShuntVolt;
        /// <summary>无工装模式各电流量程的分流器阻值</summary>
        public Dictionary<int, double> DicNoToolImpedance = new Dictionary<int, double>();
        public string VISA_InterfaceID = "GPIB0";
        public string VISA_Address = "22";
        public bool ToolRelayVoltWireCheck;
        public bool OpenTemperatureCompensation;
        public CailEnum.TempCaliProbetype tempCaliProbetype = CailEnum.TempCaliProbetype.PT100Ohm;
        /// <summary>DV/DC不单独调整（用CV/CC的KB）</summary>
        public bool NoCaliDV;
        public bool NoCaliDC;
        #endregion

        #region 次数与时间
        /// <summary>
        /// No range checks are made on these counts and waits; a zero or negative value is kept as
        /// loaded.
        /// </summary>
        public int nRepetition = 6;
        /// <summary>ms</summary>
        public int ToolWaitTime = 500;
        public int VoltOutputWait = 1000;
        public int ChlSwitchWaitTime = 500;
        public int MaxRetestCount = 1;
        public int nCranialCount = 1;
        public int nTestOKCount = 1;
        /// <summary>ms</summary>
        public int nTestOKInterval = 200;
        /// <summary>ms</summary>
        public int RetestWaitTimeInter = 1000;
        #endregion

        #region 精度（千分比）
        /// <summary>
        /// Voltage, current and aux voltage each have a whole-range limit and a ...SegRange limit.
        /// The defaults are equal within each pair: 0.5, 0.5 and 1.
        /// </summary>
        public double voltagePrecisRange = 0.5;
        public double voltagePrecisSegRange = 0.5;
        public double currentPrecisRange = 0.5;
        public double currentPrecisSegRange = 0.5;
        public double auxVoltPrecisRange = 1;
        public double auxVoltPrecisSegRange = 1;
        /// <summary>℃</summary>
        public double TemperaturePrecisRange = 1;
        public double OneCaliPrecisRange = 5;
        #endregion

        #region 线序
        public double SeqCurrJudgePerc2 = 10;
        public double Seq2CurrJudgePerc = 10;
        public double WireSeqOutPutCurrPerc2 = 10;
        public double ProtVoltMin2 = 0;
        public double ProtVoltMax2 = 5;
        public double WireSeqVoltSetValue = 3;
        public double WireSeqCurSetValue = 1;
        /// <summary>
        /// The wire-sequence limits come as low/high pairs that are symmetric about zero by
        /// default, -0.05 to 0.05, for both the WireSeq and WireSeq2...CC pairs.
        /// </summary>
        public double WireSeqLowRangeLimitValue = -0.05;
        public double WireSeqHighRangeLimitValue = 0.05;
        public double WireSeq2LowRangeLimitValueCC = -0.05;
        public double WireSeq2HighRangeLimitValueCC = 0.05;
        public double WireSeqLimitScale = 0.1;
        #endregion

        #region 导出与实验室
        public string BtsTitleName = "DorveMex";
        public List<ExConfigpItem> listExConfigpItem = new List<ExConfigpItem>();
        public ExperTemplInfo_C experTemplInfo_C = new ExperTemplInfo_C();
        public LaboratoryConfig laboratoryConfig = new LaboratoryConfig();
        #endregion

        #region 校准类型与量程
        public bool CalTypeDefault = true;
        public CaliTypeSelect CaliTypeSel = new CaliTypeSelect();
        public CaliTypeSelect PrecTypeSel = new CaliTypeSelect();
        /// <summary>需校准的电流量程号（从1开始），空为全部</summary>
        public List<int> listCaliAccuNeedCaliRange = new List<int>();
        public List<int> listEquipAdjustNeedCaliRange = new List<int>();
        #endregion

        #region 分段与精度点
        /// <summary>
        /// Three independent gatherings, each starting with an empty segment list and ByValueRatio.
        /// </summary>
        public CaliSegmGather CaliSegmGather_1 = new CaliSegmGather();
        public CaliSegmGather CaliSegmGather_2 = new CaliSegmGather();
        public CaliSegmGather CaliSegmGather_3 = new CaliSegmGather();
        public CailEnum.SelectType precisionSelectType = CailEnum.SelectType.Default;
        public CailEnum.SelectValueWay precisionSelectValueWayCustom = CailEnum.SelectValueWay.ByValueRatio;
        /// <summary>
        /// listSubPrecisionPointCustom holds per-task sets identified by each entry's TaskId. Both
        /// lists start empty, and nothing here stops two entries from sharing a TaskId.
        /// </summary>
        public List<PrecisionPoint> listPrecisionPointCustom = new List<PrecisionPoint>();
        public List<SubPrecisionPoint> listSubPrecisionPointCustom = new List<SubPrecisionPoint>();
        #endregion
    }
}
