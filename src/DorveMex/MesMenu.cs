/*
 * Sets up MES uploading when the main form starts and adds the MES menu. The constructor creates
 * the upload helpers with the form's log, starts two background threads for the task-finished
 * uploads, and routes multimeter asset info to the log. GetTaskID saves the ERP credentials to the
 * ini file, logs in on a background thread and fetches task ids for the boxes of the checked
 * channels. UpTaskFinished, called after an accuracy check, queues a finished flag for each box
 * whose task id is known.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.Cail;
using Common.Resource;
using DorveMex.BLL;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“MES”菜单：ERP登录与校准任务ID；上传线程的提示输出、任务完成标志上传线程；万用表资产信息显示
    /// </summary>
    public class MesMenu
    {
        private readonly FrmMain _frm;
        /// <summary>
        /// Static, so a second MesMenu would replace these references and start two more threads.
        /// </summary>
        private static Thread _upTaskFinished, _upFailedTaskFinished;

        public MesMenu(FrmMain frm)
        {
            _frm = frm;
            // 上传线程用的提示输出（实时数据、KB值的上传线程由设备树首次搜索启动）
            new CaliRTData_Upload(frm.logInfo);
            new CaliKBValue_Upload(frm.logInfo);
            new CaliTaskFinished_Up(frm.logInfo);
            _upTaskFinished = new Thread(CaliTaskFinished_Up.RunThreadUploadCaliTaskFinished) { IsBackground = true };
            _upTaskFinished.Start();
            _upFailedTaskFinished = new Thread(CaliTaskFinished_Up.RunThreadUpFailedTaskFinished) { IsBackground = true };
            _upFailedTaskFinished.Start();
            frm.caliOnline.actdicMutiMeterAssetInfo = ShowMultiAsset;

            var menu = new ToolStripMenuItem("MES");
            menu.DropDownItems.Add("ERP login + calibration task ids...", null, (s, e) => GetTaskID());
            frm.menu.Items.Add(menu);
        }

        /// <summary>
        /// ERP账号、密码写入GetCaliTaskID.ini，登录后为勾选通道所在的下位机获取校准任务ID
        /// </summary>
        private void GetTaskID()
        {
            var p = new ErpParam
            {
                Account = CaliRTData_Upload.ReadIni_GetCaliTaskID("account"),
                Password = CaliRTData_Upload.ReadIni_GetCaliTaskID("password")
            };
            // Cancelling the dialog returns before the credentials are saved.
            if (_frm.EditParam(p, "ERP") == null)
                return;
            CaliRTData_Upload.WriteIni_GetCaliTaskID("account", p.Account);
            CaliRTData_Upload.WriteIni_GetCaliTaskID("password", p.Password);
            // The boxes are read from the tree on the UI thread before the worker starts; several
            // checked channels on one box give that box once.
            List<CailBox> boxes = CaliMenu.CollectNodes<CaliChlNode>(_frm.tvBox.Nodes, true).Select(f => f.caliChl.Box).Distinct().ToList();
            new Thread(() =>
            {
                BTS.RefreshLanguage(_frm.configCali.Language, null, true);
                var getTaskID = new GetCaliTaskID(_frm.configCali) { _isQuality = p.IsQuality };
                string msg;
                // The outcome is login failure, login with nothing checked, the task ids of each
                // box, or the ErrorInfo entry from the ini file when fetching the ids fails.
                if (!getTaskID.GetCaliTaskID_login())
                    msg = "ERP " + Resource.login + Resource.failed;
                else if (boxes.Count == 0)
                    msg = "ERP " + Resource.login + Resource.success + "; no channel checked";
                else if (getTaskID.GetCaliTaskID_Upload(boxes))
                    msg = string.Join(Environment.NewLine, boxes.Select(b => b + ": " + string.Join(", ", b.dicCaliTaskID.Select(f => f.Key + "=" + f.Value))));
                else
                    msg = getTaskID.ReadIni_GetCaliTaskID("ErrorInfo", "");
                _frm.ShowLog(msg);
                _frm.BeginInvoke(new Action(() => MessageBox.Show(_frm, msg, "MES")));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 精度校准结束：上传各下位机的校准任务完成标志
        /// </summary>
        public static void UpTaskFinished(IEnumerable<CaliChannel> chls)
        {
            foreach (CailBox box in chls.Select(f => f.Box).Distinct())
            {
                // The key is the device IP, an underscore and xwjID, so a box with xwjID 3 uses
                // its IP followed by "_3". Boxes without a task id under that key are skipped.
                string key = string.Format("{0}_{1}", box.dev.IP, box.xwjID);
                if (box.dicCaliTaskID.ContainsKey(key))
                    CaliTaskFinished_Up.AddUploadCaliTaskFinished(box.dicCaliTaskID[key]);
            }
        }

        private void ShowMultiAsset(Dictionary<string, AssetsDetailModel> dic)
        {
            foreach (var item in dic)
                _frm.ShowLog(string.Format("Multimeter {0}: asset {1} {2} {3}", item.Key, item.Value.AssetsNo, item.Value.AssetsName, item.Value.Model));
        }

        public class ErpParam
        {
            public string Account { get; set; }
            [PasswordPropertyText(true)]
            public string Password { get; set; }
            /// <summary>
            /// Passed to GetCaliTaskID as _isQuality.
            /// </summary>
            [Description("business_model 2 (quality)")]
            public bool IsQuality { get; set; }
        }
    }
}
