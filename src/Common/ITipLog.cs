/*
 * Contract for showing a message with a Leaver level to the user.
 */
using Common.Log;

namespace Common
{
    /// <summary>
    /// 界面提示输出
    /// </summary>
    public interface ITipLog
    {
        void SendTip(Leaver level, string msg);
    }
}
