/*
 * Forwards each tip to LogNC.Write, with the level's ToString text placed before the message.
 */
using Common.Log;

namespace Common
{
    /// <summary>
    /// 默认提示输出：写入日志文件
    /// </summary>
    public class DefaultCaliInfo : ITipLog
    {
        public void SendTip(Leaver level, string msg)
        {
            LogNC.Write(level.ToString(), msg);
        }
    }
}
