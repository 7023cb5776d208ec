/*
 * Defines numbered message levels; each alias shares a number with its main name, so the two
 * compare equal.
 */
namespace Common.Log
{
    /// <summary>
    /// 提示等级（不同版本的写法取相同的值）
    /// </summary>
    public enum Leaver
    {
        Normal = 0,
        Info = 1,
        /// <summary>
        /// Because aliases share a value, a switch cannot list an alias and its main name as
        /// separate cases.
        /// </summary>
        INFO = Info,
        I = Info,
        Warning = 2,
        Warnning = Warning,
        Warn = Warning,
        Error = 3,
        Err = Error,
        E = Error,
        POINT_ERR = Error,
        SystemException = 4,
        ErrMsgBox = 5,
        Enforce = 6,
        Trace = 7,
        Common = 8,
        NC5000 = 9,
        Operation = 10,
        Utility = 11,
        SERIAL = 12,
        STEP = 13,
        Instructions = 14,
        CaliClient = 15,
        Emulator = 16,
        ErrorDemo = 17,
        Coder = 18,
        IMP = 19,
    }
}
