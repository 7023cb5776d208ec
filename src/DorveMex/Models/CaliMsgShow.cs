/*
 * Carries one message box request from calibration code to the user interface and back. The
 * constructor fixes the text, caption, buttons and icon. The UI handler shows the box and stores
 * the choice with SetResult, and the requester then reads GetResult or logs everything with
 * ShowResult. The result stays None until SetResult is called, so it should be read only after the
 * handler has returned.
 */
using Common;

namespace DorveMex.Models
{
    /// <summary>
    /// 弹窗请求：界面在 ShowMessageBoxEvent 中显示并填入结果
    /// </summary>
    public class CaliMsgShow
    {
        public enum MsgBoxBtnTypes
        {
            NormalOK,
            OK,
            YesNo,
        }

        public enum MsgBoxIconTypes
        {
            Information,
            Error,
            Warning,
            OkCircle,
        }

        public enum ResultTypes
        {
            None,
            OK,
            Yes,
            No,
        }

        /// <summary>
        /// Short form with an empty caption, the NormalOK button and the Information icon.
        /// </summary>
        public CaliMsgShow(string msg)
            : this(msg, string.Empty, MsgBoxBtnTypes.NormalOK, MsgBoxIconTypes.Information)
        {
        }

        public CaliMsgShow(string msg, string caption, MsgBoxBtnTypes btnType, MsgBoxIconTypes iconType)
        {
            Msg = msg;
            Caption = caption;
            BtnType = btnType;
            IconType = iconType;
        }

        public string Msg { get; private set; }
        public string Caption { get; private set; }
        public MsgBoxBtnTypes BtnType { get; private set; }
        public MsgBoxIconTypes IconType { get; private set; }

        private ResultTypes _result = ResultTypes.None;

        public void SetResult(ResultTypes result)
        {
            _result = result;
        }

        public ResultTypes GetResult()
        {
            return _result;
        }

        /// <summary>
        /// 记录弹窗内容与选择
        /// </summary>
        public void ShowResult()
        {
            // Logs as "Caption: Msg [Result]" using the result's enum name, so an unanswered
            // request logs as [None].
            LogNC.LogHit(string.Format("{0}: {1} [{2}]", Caption, Msg, _result));
        }
    }
}
