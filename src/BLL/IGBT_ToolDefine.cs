namespace DorveMex.BLL
{
    /// <summary>
    /// IGBT工装(Modbus TCP)定义
    /// </summary>
    public class IGBT_ToolDefine
    {
        /// <summary>
        /// 工装状态(输入寄存器30001)
        /// </summary>
        public enum ToolStatus : ushort
        {
            OUTPUT_DISABLE = 0, //输出关闭
            CURR_READY = 1,     //电流侧切换完成
            VOLT_READY = 2,     //电压侧切换完成
            CALI_COMPLETE = 3,  //输出稳定
        }
    }
}
