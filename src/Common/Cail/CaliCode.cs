namespace Common.Cail
{
    /// <summary>
    /// 设备调整点的错误码（上传MES），与计算KB(4~10)、精度判断(11~19)的错误码不重号
    /// </summary>
    public enum CaliCode : short
    {
        /// <summary>低点设置失败</summary>
        SettingLow = 1,
        /// <summary>高点设置失败</summary>
        SettingHigh = 2,
        /// <summary>工装切换失败</summary>
        SwitchTool = 3,
    }
}
