using Common;
using Common.Cail;
using static DorveMex.Methods.CaliMethodsEx;
using Network;
using Common.Cail.Calculate;

namespace DorveMex.BLL
{
    /// <summary>
    /// 工装等待时间 等待硬件稳定的时间
    /// </summary>
    public static class ToolWaitTime
    {
        /// <summary>
        /// 获取工装等待时间 
        /// </summary>
        public static int GetToolWaitTime( CaliSystemConfig configCali)
        {
            return configCali.ToolWaitTime;
        }

        /// <summary>
        /// 获取输出电压等待时间，常在设置工作模式后（输出标准电压后）
        /// </summary>
        /// <param name="configCali"></param>
        /// <returns></returns>
        public static int GetVoltOutputWait(CaliSystemConfig configCali)
        {
            // LineSequence passes this to Thread.Sleep as milliseconds. A negative value other
            // than -1 makes Sleep throw, and -1 waits forever.
            return configCali.VoltOutputWait;
        }

        /// <summary>
        /// 获取 切换通道后等待时间，  切换工装通道后的等待时间（步骤2/4中，都有）
        /// </summary>
        /// <param name="configCali"></param>
        /// <returns></returns>
        public static int GetChlSwitchWaitTime(CaliSystemConfig configCali)
        {
            // Also used directly as a Thread.Sleep argument in milliseconds, so the same limits
            // apply.
            return configCali.ChlSwitchWaitTime;

        }
    }
}
