using System;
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
            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 300 };
            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 500 };
            split.Panel1.Controls.Add(tvBox);
            right.Panel1.Controls.Add(dgvResult);
            right.Panel2.Controls.Add(txtLog);
            split.Panel2.Controls.Add(right);
            Controls.Add(split);
            Controls.Add(menu);
            MainMenuStrip = menu;
            new SecondApiMenu(this);
        }

        /// <summary>
        /// 日志显示（可跨线程调用）
        /// </summary>
        public void ShowLog(string msg)
        {
            if (txtLog.InvokeRequired) { txtLog.BeginInvoke(new Action<string>(ShowLog), msg); return; }
            txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss ") + msg + Environment.NewLine);
        }
    }
}
