/*
 * Runs an action on a control's UI thread. ControlInvoke waits for it to finish, while
 * ControlBeginInvoke queues it and returns at once. When already on the UI thread, both run it
 * directly.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// 控件跨线程调用
    /// </summary>
    public static class ControlEx
    {
        public static void ControlInvoke(this Control ctl, Action action)
        {
            if (ctl.InvokeRequired)
                ctl.Invoke(action);
            else
                action();
        }

        public static void ControlBeginInvoke(this Control ctl, Action action)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(action);
            else
                action();
        }
    }
}
