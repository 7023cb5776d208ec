namespace Common.Version
{
    /// <summary>
    /// 客户端类型（连接BTS服务器时上报）
    /// </summary>
    public enum ClientVersion
    {
        CaliUI = 0,
    }
}
