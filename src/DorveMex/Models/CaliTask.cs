/*
 * Holds one calibration task: the task number given at creation and a freshly generated GUID,
 * stored next to the configuration, command and web managers passed in.
 */
using System;
using Common.Cail;

namespace DorveMex.Models
{
    /// <summary>
    /// 一个校准任务（按 GUID 登记在 CaliProcess 中）
    /// </summary>
    public class CaliTask
    {
        public Action TreeNodeValueChangedEvent;

        private CaliSystemConfig _configCali;
        private CaliCmdManage _cmdManage;
        private CaliWebManage _webManage;

        public CaliTask(CaliSystemConfig conf, CaliCmdManage cmdManage, CaliWebManage webManage, int nTaskID)
        {
            _configCali = conf;
            _cmdManage = cmdManage;
            _webManage = webManage;
            TaskID = nTaskID;
            // The "N" format gives 32 hex digits without hyphens, so ToString yields the task
            // number followed by those digits in parentheses.
            GUID = Guid.NewGuid().ToString("N");
        }

        public string GUID { get; private set; }
        public int TaskID { get; private set; }

        public override string ToString()
        {
            return TaskID + " (" + GUID + ")";
        }
    }
}
