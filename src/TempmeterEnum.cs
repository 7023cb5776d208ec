namespace DorveMex
{
    public class TempmeterEnum
    {
        /// <summary>
        /// 温度仪器类型
        /// </summary>
        public enum MeterTypes
        {
            Undefined = 0,
            TempCaliTool, // 温度校验仪(TCP 8080)
        }

        /// <summary>
        /// 输出类型
        /// </summary>
        public enum OutputTypes
        {
            Resistance = 0, // 电阻
            Voltage,        // 热电势
        }

        /// <summary>
        /// 温度元件类型
        /// </summary>
        public enum TempComponentTypes
        {
            PT100 = 0,
            Thermocouple,
        }
    }
}
