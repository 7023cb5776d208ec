/*
 * Groups the enums used by accuracy calibration: error codes reported for accuracy points and the
 * round of a calibration action. ErrCode is stored as a short and EnumCaliAccu as a byte.
 */
namespace DorveMex.Methods
{
    /// <summary>
    /// 工装认知：精度校准用到的错误码与校准动作
    /// </summary>
    public static class ToolCognition
    {
        /// <summary>
        /// 精度点错误码（上传MES），与DoCalculateKB(4~10)、DoCalculatePrec(12,17~19)不重号
        /// </summary>
        public enum ErrCode : short
        {
            /// <summary>通道工作状态DA设置失败</summary>
            CHLSETWORK_DAC = 11,
            /// <summary>工装输出电压设置失败</summary>
            OUTPUT_VOLT_SET = 13,
            /// <summary>工况参数DA设置失败</summary>
            WORK_PARAM_SET_DAC = 14,
            /// <summary>工装切换校准失败</summary>
            Tool_CALI_FAIL = 15,
        }

        /// <summary>
        /// 校准动作
        /// </summary>
        public class CaliAction
        {
            /// <summary>
            /// Values start at 1, so a default value of 0 matches neither round.
            /// </summary>
            public enum EnumCaliAccu : byte
            {
                /// <summary>首次精度测试</summary>
                FirstCaliAccu = 1,
                /// <summary>复测</summary>
                SecondCaliAccu = 2,
            }
        }
    }
}
