/*
 * Holds a calibration message: caller-set task and command ids, plus raw voltage, current and
 * temperature readings as longs.
 */
using System.Collections.Generic;

namespace Common.Cail
{
    /// <summary>
    /// 校准协议消息：请求带taskID/cmdID，回复带回设备上报的值
    /// </summary>
    public class CailMessage
    {
        public CailMessage() { }

        public int taskID;
        public int cmdID;
        /// <summary>采样电压原始值</summary>
        public long VolValue;
        /// <summary>采样电流原始值</summary>
        public long CurrValue;
        /// <summary>温度原始值</summary>
        public long TempValue;
    }
}
