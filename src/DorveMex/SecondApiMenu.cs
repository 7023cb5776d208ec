/*
 * Adds a "Box (second API)" menu to the main form and routes its items to CaliProcess and
 * XwjHelper. Proc creates both lazily on the first search, login or task action, and wires their
 * tip, message box and online-finish events back to the form. When an online search finishes, a
 * tree section is rebuilt whose box and channel nodes carry the hardware objects as tags. Box
 * actions read the selected node through Box, so they work only after a search has filled the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common.Cail;
using Common.NewCali;
using DorveMex.Models;
using CaliChannel = Common.NewCali.CaliChannel;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“Box (second API)”菜单：CaliProcess在线搜索与设备树、ERP登录、任务登记，XwjHelper的下位机操作
    /// </summary>
    public class SecondApiMenu
    {
        private readonly FrmMain _frm;
        private CaliProcess _proc;
        private XwjHelper _xwj;
        private TreeNode _root;

        public SecondApiMenu(FrmMain frm)
        {
            _frm = frm;
            var menu = new ToolStripMenuItem("Box (second API)");
            // Each action is wrapped by Add, so an exception is logged and shown rather than
            // escaping the click handler.
            Add(menu, "Search online", () => Proc().StartOnline());
            Add(menu, "ERP login...", ErpLogin);
            Add(menu, "Add calibration task...", () =>
            {
                // A null result from EditParam skips adding the task.
                var p = _frm.EditParam(new TaskParam());
                if (p != null) _frm.ShowLog("Task " + Proc().AddCaliTask(p.TaskID));
            });
            Add(menu, "Modify box configuration...", () => Box(box =>
            {
                var conf = _frm.EditParam(new CaliXwjConfig(box));
                if (conf != null) _xwj.StartModifyThread(box, conf);
            }));
            Add(menu, "Shunt impedance...", () => Box(box =>
            {
                var p = _frm.EditParam(new ShuntParam());
                // The impedance dictionary holds a single entry keyed by the chosen range index,
                // so index 1 at the default 0.001 ohm gives {1: 0.001}.
                if (p != null) _xwj.ModifyImpedance(box, new Dictionary<int, double> { { p.RangeIndex, p.Ohm } });
            }));
            Add(menu, "Clear EEPROM", () => Box(box =>
            {
                if (MessageBox.Show(_frm, box + ": clear EEPROM?", "Box", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    _xwj.StartClearEEThread(box);
            }));
            Add(menu, "Read KB", () =>
            {
                // A selected channel node reads KB for that channel only; any other selection
                // falls back to the whole box through Box.
                if (_frm.tvBox.SelectedNode?.Tag is CaliChannel chl) _xwj.StartReadKB(chl);
                else Box(box => _xwj.StartReadKB(box));
            });
            Add(menu, "Export KB...", () => Box(box =>
            {
                using (var dlg = new SaveFileDialog { FileName = box.GetGuidStr() + ".kb" })
                    if (dlg.ShowDialog(_frm) == DialogResult.OK) _xwj.StartExportKB(box, dlg.FileName);
            }));
            Add(menu, "Aux temperature offset...", () => Box(box =>
            {
                // Offsets are read from the box first so the editor opens with its current values;
                // ToArray gives the editor its own copy.
                _xwj.GetAuxTempOffset(box);
                var p = _frm.EditParam(new AuxOffsetParam { Offsets = box.AuxTempOffset.ToArray() });
                if (p != null) _frm.ShowLog(box + " aux temperature offset: " + (_xwj.SetAuxTempOffset(box, p.Offsets) ? "OK" : "failed"));
            }));
            Add(menu, "Occupancy query/release", () => Box(box =>
                _xwj.QueryXwjOccupy(box, Enumerable.Range(0, box.ChlCount).Select(i => _proc.LookForCaliChl(box, i)).ToList())));
            Add(menu, "Zero-point calibration...", () => Box(box =>
            {
                var p = _frm.EditParam(new BoxInfoMenu.ZeroParam());
                if (p != null) _xwj.StartZeroPointCali(box, p.ZeroCaliType);
            }));
            Add(menu, "Temperature table...", () => Box(box =>
            {
                var p = _frm.EditParam(new BoxInfoMenu.TempTableParam());
                if (p != null) _xwj.SetComparisonTable(box, p.Thermocouple, p.ReadTable(), p.Interval);
            }));
            frm.menu.Items.Add(menu);
        }

        private void Add(ToolStripMenuItem menu, string text, Action act)
        {
            menu.DropDownItems.Add(text, null, (s, e) =>
            {
                try { act(); }
                catch (Exception ex) { Common.LogNC.LogErr(ex.ToString()); MessageBox.Show(_frm, ex.Message, text); }
            });
        }

        private CaliProcess Proc()
        {
            // Created once; later calls reuse the same CaliProcess and its XwjHelper. _xwj stays
            // null until this first runs, which is why Box refuses to act before then.
            if (_proc != null)
                return _proc;
            _proc = new CaliProcess(CaliSystemConfig.Load());
            _proc.SendTipEvent += (l, s) => _frm.ShowLog(s);
            _proc.OnlineTipEvent += (l, s) => _frm.ShowLog(s);
            _proc.ShowMessageBoxEvent += ShowMsg;
            _proc.NsapLoginEvent += (b, m) => ShowMsg(m);
            // BeginInvoke rebuilds the tree on the UI thread without blocking the thread that
            // raised the finish event.
            _proc.OnlineFinishEvent += () => _frm.BeginInvoke(new Action(ShowTree));
            _xwj = new XwjHelper(_proc.CmdManage);
            _xwj.SendTipEvent += (l, s) => _frm.ShowLog(s);
            _xwj.ShowMessageBoxEvent += ShowMsg;
            return _proc;
        }

        /// <summary>弹窗（工作线程上同步等待结果）</summary>
        private void ShowMsg(CaliMsgShow msg)
        {
            // Invoke, not BeginInvoke, makes the calling worker thread wait until the user has
            // answered and SetResult has run, so the worker can read GetResult right after raising
            // the event.
            if (_frm.InvokeRequired)
            {
                _frm.Invoke(new Action<CaliMsgShow>(ShowMsg), msg);
                return;
            }
            // Error and Warning map directly, while Information and OkCircle both show the
            // information icon. Only YesNo gets two buttons; every other button type shows OK.
            var icon = msg.IconType == CaliMsgShow.MsgBoxIconTypes.Error ? MessageBoxIcon.Error
                : msg.IconType == CaliMsgShow.MsgBoxIconTypes.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
            var btn = msg.BtnType == CaliMsgShow.MsgBoxBtnTypes.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            var r = MessageBox.Show(_frm, msg.Msg, msg.Caption, btn, icon);
            // Yes and No map to their own results; every other answer is stored as OK.
            msg.SetResult(r == DialogResult.Yes ? CaliMsgShow.ResultTypes.Yes : r == DialogResult.No ? CaliMsgShow.ResultTypes.No : CaliMsgShow.ResultTypes.OK);
        }

        private void ShowTree()
        {
            // The old section is removed first, so a repeated search replaces it instead of adding
            // a second copy.
            _root?.Remove();
            _root = new TreeNode("Second API");
            foreach (var dev in _proc.TreeInfo.ListDev)
            {
                var devNode = _root.Nodes.Add(dev.Text);
                foreach (var xwj in dev.ListNode)
                {
                    // Only box and channel nodes get tags. Device and instrument nodes have none,
                    // so Box rejects them.
                    var xwjNode = new TreeNode(xwj.Text) { Tag = xwj.Xwj };
                    devNode.Nodes.Add(xwjNode);
                    foreach (var chl in xwj.ListChild.OfType<CaliChannelNodeInfo>())
                        xwjNode.Nodes.Add(new TreeNode(chl.Text) { Tag = chl.Chl });
                }
            }
            foreach (var manage in new[] { _proc.TreeInfo.MultimeterManage, _proc.TreeInfo.TempInstrumentManage, _proc.TreeInfo.IGBT_Tools })
            {
                var node = _root.Nodes.Add(manage.Text);
                foreach (var child in manage.ListChild)
                    node.Nodes.Add(child.Text);
            }
            _frm.tvBox.Nodes.Add(_root);
            _root.ExpandAll();
        }

        /// <summary>对选中的下位机（或选中通道所在的下位机）操作</summary>
        private void Box(Action<CaliXwjBox> act)
        {
            var tag = _frm.tvBox.SelectedNode?.Tag;
            // A channel tag resolves to the box it belongs to through its Xwj.
            var box = tag as CaliXwjBox ?? (tag as CaliChannel)?.Xwj;
            if (box == null || _xwj == null)
            {
                MessageBox.Show(_frm, "Select a box of the second API tree (Search online first).", "Box");
                return;
            }
            act(box);
        }

        private void ErpLogin()
        {
            var p = _frm.EditParam(new LoginParam());
            if (p != null) Proc().ErpLogin(p.User, p.Password);
        }

        public class LoginParam { public string User { get; set; } = string.Empty; public string Password { get; set; } = string.Empty; }
        public class TaskParam { public int TaskID { get; set; } }
        public class ShuntParam { public byte RangeIndex { get; set; } public double Ohm { get; set; } = 0.001; }
        public class AuxOffsetParam { public short[] Offsets { get; set; } = new short[8]; }
    }
}
