/*
 * Hands one command reply between threads. The sender blocks in IsSendSuccess, while the receiving
 * side calls SetReply, which stores the code and signals a manual-reset event.
 */
using System.Threading;

namespace Common.NewCali
{
    /// <summary>
    /// 校准命令的回复：发送后等待客户端收到下位机的回复或超时
    /// </summary>
    public class CaliCmdReplyMsg
    {
        private readonly ManualResetEvent _replyEvent = new ManualResetEvent(false);
        private bool _bSuccess;

        /// <summary>
        /// The default timeout is 3000 ms, and ushort caps any timeout at 65535 ms.
        /// </summary>
        public CaliCmdReplyMsg() : this(3000) { }

        public CaliCmdReplyMsg(ushort timeOut)
        {
            TimeOut = timeOut;
        }

        /// <summary>超时时间(ms)</summary>
        public ushort TimeOut { get; private set; }

        /// <summary>回复码：0成功</summary>
        public byte ReplyCode { get; private set; }

        /// <summary>采样回复：电压、电流、温度（基本单位）</summary>
        public double VolValue { get; set; }
        public double CurrValue { get; set; }
        public double TempValue { get; set; }

        /// <summary>
        /// 客户端收到回复时调用
        /// </summary>
        public void SetReply(byte replyCode)
        {
            ReplyCode = replyCode;
            _bSuccess = replyCode == 0;
            _replyEvent.Set();
        }

        /// <summary>
        /// 等待回复，成功返回true
        /// </summary>
        public bool IsSendSuccess()
        {
            // Returns false on timeout or on a non-zero code. Since the event stays set, later
            // calls return at once with the same result.
            return _replyEvent.WaitOne(TimeOut) && _bSuccess;
        }
    }
}
