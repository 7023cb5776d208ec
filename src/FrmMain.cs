/*
 * Builds the main window: the device tree on the left, the result grid above the log box on the
 * right, and a menu bar. The constructor lays out the controls, then StartOnline loads the
 * settings and creates the network clients and calibration helpers. The helpers are created in
 * dependency order, since CaliOnline takes CaliFunction and UpdateTreeViewBox takes CaliOnline.
 * The menu objects are created after StartOnline, so the fields it sets are already filled when
 * they receive the form. Tips pass through TipLog to the log file and to ShowLog, which may be
 * called from any thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Common;
using Common.Cail;
using Common.Log;
using DorveMex.BLL;
using static DorveMex.Methods.CaliMethodsEx;
using System.Drawing;
using System.Windows.Forms;

namespace DorveMex
{
    /// <summary>
    /// 主窗口：设备树、结果表、日志、菜单
    /// </summary>
    public class FrmMain : Form
    {
        public TreeView tvBox = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        public DataGridView dgvResult = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        public TextBox txtLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = true };
        public MenuStrip menu = new MenuStrip();

        public FrmMain()
        {
            Text = "DorveMex " + AutoVersion.BUILD_DATA;
            Size = new Size(1200, 800);
            // Panel1 (the tree) has a fixed size. When the window is resized, only the right side
            // grows; in the inner split the log keeps its height and the grid takes the change.
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2 };
            split.Panel1.Controls.Add(tvBox);
            right.Panel1.Controls.Add(dgvResult);
            right.Panel2.Controls.Add(txtLog);
            split.Panel2.Controls.Add(right);
            Controls.Add(split);
            Controls.Add(menu);
            split.SplitterDistance = 320;
            right.SplitterDistance = 480;
            MainMenuStrip = menu;
            StartOnline();
            new SecondApiMenu(this);
            new MesMenu(this);
            new CaliMenu(this);
            new MeterMenu(this);
            new BoxInfoMenu(this);
            new ExportMenu(this);
        }

        #region 启动：设置、BTS服务器、设备树
        public CaliSystemConfig configCali;
        public List<Network.Client> listClient = new List<Network.Client>();
        public int taskID;
        public ITipLog logInfo;
        public CaliFunction caliFunction;
        public CaliOnline caliOnline;
        public UpdateTreeViewBox updateTree;
        public CaliAccu caliAccu;
        public EquipAdjust equipAdjust;
        public LineSequence lineSequence;
        public LineSequence2 lineSequence2;

        /// <summary>
        /// 读设置，连接各BTS服务器；窗口显示后搜索在线设备、仪器并显示设备树，设备上下线时更新
        /// </summary>
        private void StartOnline()
        {
            configCali = CaliSystemConfig.Load();
            // The process id is masked to its low 15 bits, so taskID stays in 0..32767. For
            // example, id 40000 (0x9C40) gives 0x1C40 = 7232.
            taskID = Process.GetCurrentProcess().Id & 0x7FFF;
            logInfo = new TipLog(this);
            // One client is created per configured server IP, in configuration order. An empty
            // list leaves the program with no clients and an empty device tree.
            foreach (string ip in configCali.listServerIP)
                listClient.Add(new Network.Client(ip));
            caliFunction = new CaliFunction(listClient, taskID);
            caliOnline = new CaliOnline(listClient, configCali, caliFunction, logInfo);
            updateTree = new UpdateTreeViewBox(listClient, tvBox, configCali, caliOnline);
            foreach (var client in listClient)
                client.OnLineMsg += e => { if (e.Msg1 is Device) updateTree.OnSearchDev((Device)e.Msg1); };
            // The search runs on a background thread after Shown, so the window paints first.
            // Because IsBackground is set, the thread does not keep the process alive after the
            // window closes.
            Shown += (s, e) => new Thread(() =>
            {
                BTS.RefreshLanguage(configCali.Language, null, true);
                foreach (string ip in configCali.listIGBT_ToolIp)
                    caliOnline.IsPingIpOK(ip, CaliOnline.ExternalInstrumentType.IGBT_Tool);
                foreach (string ip in configCali.listTempIP)
                    caliOnline.IsPingIpOK(ip, CaliOnline.ExternalInstrumentType.temperature);
                updateTree.OnFirstTimeSearchDev();
                // The tree is redrawn only after the instrument pings and the first device search
                // have finished on this worker thread.
                tvBox.ControlInvoke(updateTree.UpdateTree);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 提示输出到窗口日志和日志文件
        /// </summary>
        public class TipLog : ITipLog
        {
            private FrmMain _frm;

            public TipLog(FrmMain frm)
            {
                _frm = frm;
            }

            public void SendTip(Leaver level, string msg)
            {
                // Error and SystemException go to the error log, and every other level goes to the
                // hit log. All levels are also shown in the window, prefixed with the level name
                // in brackets.
                if (level == Leaver.Error || level == Leaver.SystemException)
                    LogNC.LogErr(msg);
                else
                    LogNC.LogHit(msg);
                _frm.ShowLog("[" + level + "] " + msg);
            }
        }
        #endregion

        /// <summary>
        /// 在属性表中编辑参数：确定返回该对象，取消返回null
        /// </summary>
        public T EditParam<T>(T obj, string title = null) where T : class
        {
            // The title falls back to the type name. The PropertyGrid edits obj itself, so changes
            // made before the dialog is closed without OK stay in the object even though null is
            // returned.
            using (var dlg = new Form { Text = title ?? typeof(T).Name, Width = 420, Height = 480, StartPosition = FormStartPosition.CenterParent })
            {
                var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = obj };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                dlg.Controls.Add(grid);
                dlg.Controls.Add(ok);
                dlg.AcceptButton = ok;
                // Only the OK button sets DialogResult.OK. Closing the dialog any other way gives
                // null.
                return dlg.ShowDialog(this) == DialogResult.OK ? obj : null;
            }
        }

        /// <summary>
        /// 日志显示（可跨线程调用）
        /// </summary>
        public void ShowLog(string msg)
        {
            // From another thread the message is posted with BeginInvoke, so the caller does not
            // wait for the UI. The try covers the handle being destroyed between the check and the
            // call.
            if (txtLog.InvokeRequired)
            {
                // 窗口关闭后后台线程的提示只写日志文件
                if (!txtLog.IsDisposed && txtLog.IsHandleCreated)
                    try { txtLog.BeginInvoke(new Action<string>(ShowLog), msg); } catch (InvalidOperationException) { }
                return;
            }
            // Each line gets the local time as HH:mm:ss and a space, for example "14:05:09 [level]
            // text".
            txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss ") + msg + Environment.NewLine);
        }
    }
}
