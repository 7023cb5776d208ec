/*
 * Builds the main form's Calibration menu and runs its automatic jobs (accuracy check, equipment
 * adjust, their retests, the two line-sequence tests and aux temperature) on one background worker
 * thread guarded by RunCali. Each job reads the checked channels, tool boxes, multimeter and
 * temperature calibrator from the device tree through ControlInvoke. It then hands them to a
 * calibration object that is created lazily and kept on the form or on this class, so later runs,
 * retests and export reuse the same instance and its result lists. Those objects report progress
 * through UpdateEvent, which ShowCaliRows marshals onto the UI thread to rebuild the result grid.
 * StopCali calls the stop action recorded by the last RunCali and then aborts the worker. The
 * manual modes open their own property-grid window whose buttons run on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.Cail;
using DorveMex.BLL;
using static Common.Cail.CaliRecord;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“Calibration”菜单：对设备树上勾选的通道做精度测试、设备调整、手动校准、线序测试、辅助温度测试
    /// </summary>
    public class CaliMenu
    {
        private readonly FrmMain _frm;
        /// <summary>
        /// Created on the first Aux temperature run and kept on this class rather than on the form.
        /// </summary>
        public AuxTemperatureCali auxTemperatureCali;
        /// <summary>
        /// Built once by GetMultimeter and shared by CaliAccu and EquipAdjust; the meter type is
        /// fixed at first use, so a later change of Multimetertype does not replace it.
        /// </summary>
        MultimeterImp _multimeter;
        /// <summary>
        /// The single worker used by RunCali; while it is alive no other job can start.
        /// </summary>
        Thread _threadCali;
        /// <summary>
        /// Stop action of the latest RunCali job. It is null for the line-sequence and aux
        /// temperature jobs, so StopCali only aborts the thread for those.
        /// </summary>
        Action _actStopCali;

        public CaliMenu(FrmMain frm)
        {
            _frm = frm;
            var m = new ToolStripMenuItem("Calibration");
            // The dialog is seeded from the current CaliAccu, so it opens with the last-used
            // options; a null result from EditParam skips the run.
            m.DropDownItems.Add("Accuracy check", null, (s, e) =>
            {
                // 先编辑精度测试选项（复校 Retest、LAB、C模板、多次采样等）
                var p = _frm.EditParam(new CaliAccuParam(GetCaliAccu()), "Accuracy check");
                if (p != null) RunCali(() => StartCaliAccu(p), () => _frm.caliAccu.Stop());
            });
            m.DropDownItems.Add("Retest failed", null, (s, e) => RunCali(() =>
            {
                CaliAccu a = GetCaliAccu();
                // The retest list follows the current test type: FirstCaliAccu uses
                // listCaliGridDate, any other type uses listSecondCaliGridDate; only rows flagged
                // bError are re-run.
                var rows = a.CurrAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu ? a.listCaliGridDate : a.listSecondCaliGridDate;
                a.StartCaliAccuErrSegm(rows.Where(f => f.bError).ToList());
            }, () => _frm.caliAccu.Stop()));
            m.DropDownItems.Add("Equipment adjust", null, (s, e) => RunCali(() =>
            {
                var chls = GetCheckedChls();
                var tools = GetToolBoxes(chls);
                // SplitMutual runs while the arguments are evaluated, before StartEquipAdjust is
                // entered, so in mutual mode StartEquipAdjust receives chls already trimmed to the
                // first box. The tool map was built from the full list.
                GetEquipAdjust().StartEquipAdjust(chls, tools, GetMultBox(), true, SplitMutual(chls, tools, CailEnum.eToolRangeType.CommonMutillTool));
            }, () => _frm.equipAdjust.Stop()));
            m.DropDownItems.Add("Retest failed segments", null, (s, e) => RunCali(() =>
            {
                EquipAdjust a = GetEquipAdjust();
                // Re-runs only the failed rows of the last equipment adjustment on the worker
                // thread.
                a.StartEquipAdjustErrSegm(a.listCaliGridDate.Where(f => f.bError).ToList());
            }, () => _frm.equipAdjust.Stop()));
            m.DropDownItems.Add("Stop", null, (s, e) => StopCali());
            m.DropDownItems.Add("Manual accuracy", null, (s, e) => ShowManual(false));
            m.DropDownItems.Add("Manual adjust", null, (s, e) => ShowManual(true));
            m.DropDownItems.Add("Line sequence 1", null, (s, e) => RunCali(() =>
            {
                // The instance is created and wired once, so the log and grid handlers are
                // attached only a single time across repeated runs.
                if (_frm.lineSequence == null)
                {
                    _frm.lineSequence = new LineSequence(_frm.listClient, _frm.configCali, _frm.caliFunction, _frm.logInfo);
                    _frm.lineSequence.actAutoCaliSamp += _frm.ShowLog;
                    _frm.lineSequence.UpdateEvent = () => ShowCaliRows(_frm.lineSequence.listCaliGridDate);
                }
                _frm.lineSequence.StartLine(GetCheckedChls());
            }, null));
            m.DropDownItems.Add("Line sequence 2", null, (s, e) => RunCali(() =>
            {
                if (_frm.lineSequence2 == null)
                {
                    _frm.lineSequence2 = new LineSequence2(_frm.listClient, _frm.configCali, _frm.caliFunction, _frm.logInfo);
                    _frm.lineSequence2.actAutoCaliSamp += _frm.ShowLog;
                    _frm.lineSequence2.UpdateEvent = () => ShowCaliRows(_frm.lineSequence2.listCaliGridDate);
                }
                var chls = GetCheckedChls();
                string strErr = string.Empty;
                // StartLine reports problems through strErr instead of throwing; a non-blank value
                // is shown to the operator.
                _frm.lineSequence2.StartLine(chls, GetToolBoxes(chls), ref strErr);
                if (!string.IsNullOrWhiteSpace(strErr)) ShowMessage(strErr);
            }, null));
            m.DropDownItems.Add("Aux temperature", null, (s, e) => RunCali(() =>
            {
                if (auxTemperatureCali == null)
                {
                    auxTemperatureCali = new AuxTemperatureCali(_frm.listClient, _frm.configCali, _frm.caliFunction, _frm.logInfo);
                    auxTemperatureCali.actAutoCaliSamp += _frm.ShowLog;
                    auxTemperatureCali.UpdateEvent = () => ShowCaliRows(auxTemperatureCali.listCaliGridDate);
                }
                CailBox tempBox = GetTempBox();
                // The job ends here without touching the aux temperature object when no calibrator
                // IP is checked or online.
                if (tempBox == null) { ShowMessage("No temperature calibrator online."); return; }
                auxTemperatureCali.StartLine(GetCheckedChls(), tempBox);
            }, null));
            _frm.menu.Items.Add(m);
        }

        /// <summary>
        /// 精度测试：设置选项后对勾选通道开始；结束时上传校准任务完成
        /// </summary>
        private void StartCaliAccu(CaliAccuParam p)
        {
            var chls = GetCheckedChls();
            var tools = GetToolBoxes(chls);
            CaliAccu a = GetCaliAccu();
            // Copies the dialog options onto the shared CaliAccu before the run, so they also
            // persist for later retests and the next dialog.
            p.SetTo(a);
            a.Tempbox = GetTempBox();
            // Temperature compensation is on only when the config enables aux temperature and a
            // calibrator was found.
            a.IsTempcali = _frm.configCali.PrecTypeSel.bAuxTemp && a.Tempbox != null;
            // Mutual mode uses SecondMutualCali here, whereas equipment adjust uses
            // CommonMutillTool. When it applies, chls is trimmed in place to the first box before
            // both StartPrecisCali and the task-finished upload use it.
            a.StartPrecisCali(chls, tools, GetMultBox(), SplitMutual(chls, tools, CailEnum.eToolRangeType.SecondMutualCali));
            // 精度校准结束：上传校准任务完成
            MesMenu.UpTaskFinished(chls);
        }

        /// <summary>
        /// Any configured type other than 3458A falls back to the 34461A.
        /// </summary>
        private MultimeterImp GetMultimeter()
        {
            if (_multimeter == null)
            {
                // 设置中选定的万用表
                if (_frm.configCali.Multimetertype == MultimeterDefine.Multimetertype.Multimeter3458A)
                    _multimeter = new MultKeySight_3458A(_frm.configCali, _frm.caliFunction, _frm.logInfo);
                else
                    _multimeter = new MultKeySight_34461A(_frm.configCali, _frm.caliFunction, _frm.logInfo);
            }
            return _multimeter;
        }

        private CaliAccu GetCaliAccu()
        {
            if (_frm.caliAccu == null)
            {
                _frm.caliAccu = new CaliAccu(_frm.listClient, _frm.configCali, _frm.taskID, _frm.caliFunction, GetMultimeter(), _frm.logInfo);
                _frm.caliAccu.actAutoCaliSamp += _frm.ShowLog;
                // The list shown is chosen at each update, so switching CurrAccuTestType between
                // runs changes which grid list is displayed.
                _frm.caliAccu.UpdateEvent = () => ShowCaliRows(_frm.caliAccu.CurrAccuTestType == CailEnum.AutoCaliType.FirstCaliAccu ? _frm.caliAccu.listCaliGridDate : _frm.caliAccu.listSecondCaliGridDate);
                //复测由界面发起：在同一工作线程上复测错误点
                _frm.caliAccu.actStartCaliAccuErrSegmEvent += list => _frm.caliAccu.StartCaliAccuErrSegm(list);
            }
            return _frm.caliAccu;
        }

        private EquipAdjust GetEquipAdjust()
        {
            if (_frm.equipAdjust == null)
            {
                _frm.equipAdjust = new EquipAdjust(_frm.listClient, _frm.configCali, _frm.taskID, _frm.caliFunction, GetMultimeter(), _frm.logInfo);
                _frm.equipAdjust.actEquipAdjustSamp += _frm.ShowLog;
                _frm.equipAdjust.UpdateEvent = () => ShowCaliRows(_frm.equipAdjust.listCaliGridDate, true);
                _frm.equipAdjust.MessageboxShowEvent = ShowMessage;
                // The error dictionary is linked only when EquipAdjust is created. If equipment
                // adjust runs before any accuracy check, this method never links them later.
                if (_frm.caliAccu != null) _frm.equipAdjust.DicOneCaliErr = _frm.caliAccu.DicOneCaliErr;
            }
            return _frm.equipAdjust;
        }

        /// <summary>
        /// 在工作线程上执行校准，同一时间只允许一个
        /// </summary>
        private void RunCali(Action job, Action stop)
        {
            if (_threadCali != null && _threadCali.IsAlive)
            {
                ShowMessage("A calibration is running; stop it first.");
                return;
            }
            _actStopCali = stop;
            _threadCali = new Thread(() =>
            {
                try
                {
                    // Sets the configured language on this new thread before the job runs.
                    BTS.RefreshLanguage(_frm.configCali.Language, null, true);
                    job();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    LogNC.LogErr("RunCali Exception:" + ex.ToString());
                    ShowMessage(ex.Message);
                }
            });
            // A background thread does not keep the process alive when the main form closes.
            _threadCali.IsBackground = true;
            _threadCali.Start();
        }

        /// <summary>
        /// 停止当前校准
        /// </summary>
        public void StopCali()
        {
            try
            {
                _actStopCali?.Invoke();
            }
            catch (Exception ex)
            {
                LogNC.LogErr("StopCali Exception:" + ex.ToString());
            }
            if (_threadCali != null && _threadCali.IsAlive) _threadCali.Abort();
        }

        private void ShowMessage(string msg)
        {
            // BeginInvoke lets worker and thread-pool code show a message without blocking on the
            // UI thread.
            _frm.BeginInvoke(new Action(() => MessageBox.Show(_frm, msg, "Calibration")));
        }

        /// <summary>
        /// 树上勾选的通道
        /// </summary>
        private List<CaliChannel> GetCheckedChls()
        {
            var list = new List<CaliChannel>();
            // Callers run on worker threads, so the tree is read through the form's ControlInvoke.
            _frm.ControlInvoke(() => CollectNodes<CaliChlNode>(_frm.tvBox.Nodes, true).ForEach(n => list.Add(n.caliChl)));
            return list;
        }

        /// <summary>
        /// Depth-first and pre-order: a node is listed before its children, and children are
        /// searched even when the parent is unchecked or of another type. For example, a checked
        /// channel under an unchecked box node is still returned.
        /// </summary>
        internal static List<T> CollectNodes<T>(TreeNodeCollection nodes, bool onlyChecked) where T : TreeNode
        {
            var list = new List<T>();
            foreach (TreeNode node in nodes)
            {
                if (node is T t && (!onlyChecked || node.Checked)) list.Add(t);
                list.AddRange(CollectNodes<T>(node.Nodes, onlyChecked));
            }
            return list;
        }

        /// <summary>
        /// 通道对应的工装：勾选的工装，否则同一设备上的工装，否则树上第一个工装；
        /// 工装通道取配置的映射，未配置时取通道号
        /// </summary>
        private Dictionary<string, CailBox> GetToolBoxes(List<CaliChannel> chls)
        {
            // The map is keyed by the channel's ToString(). Channels that get no tool are left out
            // of the map, so callers that look them up find no key.
            var dic = new Dictionary<string, CailBox>();
            List<BoxNode> toolNodes = null;
            _frm.ControlInvoke(() => toolNodes = CollectNodes<BoxNode>(_frm.tvBox.Nodes, false).Where(n => IsToolBox(n.box)).ToList());
            // Only the first checked tool counts, and when one is checked it is used for every
            // channel.
            CailBox checkedTool = toolNodes.Where(n => n.Checked).Select(n => n.box).FirstOrDefault();
            foreach (CaliChannel chl in chls)
            {
                // Fallback order: the checked tool, then a tool on a device with the same IP as
                // the channel's box, then the first tool in the tree.
                CailBox tool = checkedTool
                    ?? toolNodes.Select(n => n.box).FirstOrDefault(b => b.dev != null && chl.Box.dev != null && b.dev.IP == chl.Box.dev.IP)
                    ?? toolNodes.Select(n => n.box).FirstOrDefault();
                if (tool == null) continue;
                dic[chl.ToString()] = tool;
                // Fills the shared config's device-to-tool channel map with a default only when no
                // mapping exists, so configured mappings are kept.
                if (!_frm.configCali.dicDevChlAndToolChlMap.ContainsKey(chl.ToString()))
                    _frm.configCali.dicDevChlAndToolChlMap[chl.ToString()] = new ToolMatchup().GetToolChlID(chl);
            }
            return dic;
        }

        /// <summary>
        /// 互校工装：第一个下位机上勾选的通道被校准，其他下位机上勾选的通道作为对端
        /// </summary>
        private static List<CaliChannel> SplitMutual(List<CaliChannel> chls, Dictionary<string, CailBox> tools, CailEnum.eToolRangeType mutualType)
        {
            // Returns null (no mutual mode) when there are no channels, the first channel has no
            // tool, or that tool's RangeType differs from mutualType.
            if (chls.Count == 0 || !tools.ContainsKey(chls[0].ToString()) || tools[chls[0].ToString()].RangeType != mutualType)
                return null;
            // The first channel's box is the side being calibrated; boxes are compared by
            // reference. For example, with A1 and A2 on box A and B1 on box B, chls becomes A1, A2
            // and [B1] is returned.
            CailBox box = chls[0].Box;
            List<CaliChannel> mutual = chls.Where(c => c.Box != box).ToList();
            chls.RemoveAll(c => c.Box != box);
            return mutual;
        }

        private static bool IsToolBox(CailBox box)
        {
            // A box counts as a tool if it has a Modbus master or is one of the two listed box
            // types.
            return box.ModbusMaster != null || box.boxType == CailEnum.BoxType.NewToolIT6802 || box.boxType == CailEnum.BoxType.OKIGBTProbeBox;
        }

        /// <summary>
        /// 万用表：勾选的万用表IP，否则第一个在线的
        /// </summary>
        private CailBox GetMultBox()
        {
            // The IP comes from a checked multimeter node, otherwise the first OK IP, otherwise
            // the first configured IP. It may still be null, and it is carried in both dev.IP and
            // conMultIP.
            string ip = null;
            _frm.ControlInvoke(() => ip = CollectNodes<ConMultIPNode>(_frm.tvBox.Nodes, true).Select(n => n.IP).FirstOrDefault());
            ip = ip ?? _frm.configCali.listOKMultIP.FirstOrDefault() ?? _frm.configCali.listMultIP.FirstOrDefault();
            return new CailBox(DevType.type.unknow, 1, 1, new Device { IP = ip }) { conMultIP = ip };
        }

        /// <summary>
        /// 温度校准仪：勾选的，否则第一个在线的；没有时为null
        /// </summary>
        private CailBox GetTempBox()
        {
            string ip = null;
            _frm.ControlInvoke(() => ip = CollectNodes<ConTempIPNode>(_frm.tvBox.Nodes, true).Select(n => n.IP).FirstOrDefault());
            ip = ip ?? _frm.configCali.listOKTempIP.FirstOrDefault();
            // A null return means no calibrator; Aux temperature aborts on it and the accuracy
            // check turns temperature compensation off.
            if (string.IsNullOrWhiteSpace(ip)) return null;
            return new CailBox(DevType.type.unknow, 1, 1, new Device { IP = ip }) { conTempIP = ip };
        }

        /// <summary>
        /// 结果表显示校准行
        /// </summary>
        private void ShowCaliRows(List<CaliGridDate> rows, bool bSegm = false)
        {
            // Re-enters itself on the UI thread when called from a worker, so the grid is only
            // touched by its own thread.
            if (_frm.dgvResult.InvokeRequired) { _frm.dgvResult.BeginInvoke(new Action(() => ShowCaliRows(rows, bSegm))); return; }
            // Columns are created only on the first call and are reused by every job afterwards.
            if (_frm.dgvResult.Columns.Count == 0)
            {
                foreach (string col in new[] { "Channel", "Type", "Range", "Point", "SetValue", "ShowValue", "MeterValue", "CurrSample", "VoltSample", "Result", "Error" })
                    _frm.dgvResult.Columns.Add(col, col);
            }
            _frm.dgvResult.Rows.Clear();
            // Iterates a copy so a worker adding rows during the redraw does not break the
            // enumeration.
            foreach (CaliGridDate r in rows.ToList())
            {
                // Indices are shown one-based. In segment mode the Point column is the segment
                // number, a dash and the point location (segIndex 2 gives "3-" followed by loc);
                // otherwise it is precIndex + 1.
                _frm.dgvResult.Rows.Add(r.caliChl?.ToString(), CaliType.Text(CaliType.GetType(r.byCaliType)), r.nRangeIndex + 1,
                    bSegm ? (r.segIndex + 1) + "-" + r.loc : (r.precIndex + 1).ToString(),
                    CaliType.byCaliTypeDisplayValue_Unit(r.byCaliType, r.SetValue),
                    CaliType.byCaliTypeDisplayValue_Unit(r.byCaliType, r.ShowValue),
                    CaliType.byCaliTypeDisplayValue_Unit(r.byCaliType, r.MeterValue),
                    r.CurrSampleValue.ToString("F4") + "A", r.VolSampleValue.ToString("F4") + "V", // 线序检测的采样值
                    r.bError ? "NG" : "OK", r.strErr);
            }
        }

        /// <summary>
        /// 手动精度测试 / 手动设备调整：在属性表中编辑点与万用表读数
        /// </summary>
        private void ShowManual(bool bAdjust)
        {
            // Needs at least one checked channel and works only on the first one.
            List<CaliChannel> chls = GetCheckedChls();
            if (chls.Count < 1) { ShowMessage("Check a channel in the device tree first."); return; }
            CaliChannel chl = chls[0];
            var param = new ManualCaliParam();
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = param };
            string title = (bAdjust ? "Manual adjust " : "Manual accuracy ") + chl;
            var frm = new Form { Text = title, Width = 420, Height = 520 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            frm.Controls.Add(grid);
            frm.Controls.Add(buttons);
            // Each button runs its action on the thread pool. An exception is written to Result
            // and shown, and the grid is refreshed in either case.
            Action<string, Action> addButton = (text, act) =>
            {
                var b = new Button { Text = text, AutoSize = true };
                b.Click += (s, e) => ThreadPool.QueueUserWorkItem(o =>
                {
                    try { act(); }
                    catch (Exception ex) { param.Result = ex.Message; ShowMessage(ex.Message); }
                    grid.BeginInvoke(new Action(grid.Refresh));
                });
                buttons.Controls.Add(b);
            };
            // Live samples go to ShowHigh for the high point and to ShowValue otherwise.
            Action<CaliGridDate> actShow = cgd => grid.BeginInvoke(new Action(() =>
            {
                if (cgd.loc == PointLoc.HighPoint) param.ShowHigh = cgd.ShowValue; else param.ShowValue = cgd.ShowValue;
                // 正在属性表中输入时不刷新（刷新会丢掉输入），采样值显示在标题上
                if (grid.ContainsFocus) frm.Text = title + "  " + CaliType.byCaliTypeDisplayValue_Unit(cgd.byCaliType, cgd.ShowValue);
                else grid.Refresh();
            }));
            if (!bAdjust)
            {
                var manual = new ManualCaliAccuracy(_frm.listClient, _frm.configCali, _frm.caliFunction, _frm.logInfo);
                manual.actSamplValues = actShow;
                manual.actAutoCaliSamp += _frm.ShowLog;
                // Shared by Run and Calculate, so Calculate needs a prior Run. Otherwise cgd is
                // null and the exception is reported through addButton.
                CaliGridDate cgd = null;
                addButton("Run", () =>
                {
                    // A manual accuracy point always uses segment index 0.
                    cgd = CaliCallMethod.GetInitCaliDate(chl, null, null, param.RangeIndex, 0, (byte)param.CaliType, param.SetValue);
                    manual.Run(cgd);
                });
                addButton("Calculate", () =>
                {
                    cgd.MeterValue = param.MeterValue;
                    cgd.EndTime = DateTime.Now;
                    cgd.strErr = manual.CalculatePrec(cgd);
                    cgd.err_code = manual.Error_code();
                    // A point fails exactly when CalculatePrec returns a non-blank message.
                    cgd.bError = !string.IsNullOrWhiteSpace(cgd.strErr);
                    param.Result = cgd.bError ? cgd.strErr : "OK";
                    ShowCaliRows(new List<CaliGridDate> { cgd });
                });
                addButton("Stop", () => manual.Stop(chl));
                // Closing the window stops the channel on the thread pool, so the UI thread does
                // not wait for it.
                frm.FormClosed += (s, e) => ThreadPool.QueueUserWorkItem(o => manual.Stop(chl));
            }
            else
            {
                var manual = new ManualEquipAdjust(_frm.listClient, _frm.configCali, _frm.caliFunction, _frm.logInfo);
                manual.actSamplValues = actShow;
                manual.actAutoCaliSamp += _frm.ShowLog;
                var data = new ManualEquipAdjustData();
                // Stops any running manual step before building the point. The low point uses
                // SetValue and the high point uses SetValueHigh; an error string is turned into an
                // exception so addButton reports it.
                Action<bool> run = bHigh =>
                {
                    string strErr = string.Empty;
                    manual.Stop(null);
                    if (!bHigh)
                    {
                        data.lowCaliDate = CaliCallMethod.GetInitCaliDate(chl, null, null, param.RangeIndex, param.SegIndex, (byte)param.CaliType, PointLoc.LowPoint, param.SetValue);
                        manual.RunLow(data, ref strErr);
                    }
                    else
                    {
                        data.highCaliDate = CaliCallMethod.GetInitCaliDate(chl, null, null, param.RangeIndex, param.SegIndex, (byte)param.CaliType, PointLoc.HighPoint, param.SetValueHigh);
                        manual.RunHigh(data, ref strErr);
                    }
                    if (!string.IsNullOrWhiteSpace(strErr)) throw new Exception(strErr);
                };
                addButton("Run low", () => run(false));
                addButton("Run high", () => run(true));
                // Needs both Run low and Run high first, since it reads both data points. The
                // operator's meter readings are copied in, and the low set value is passed to the
                // high point.
                addButton("Calculate KB", () =>
                {
                    manual.Stop(null);
                    data.lowCaliDate.MeterValue = param.MeterValue;
                    data.highCaliDate.MeterValue = param.MeterHigh;
                    data.highCaliDate.SetValue_Low = data.lowCaliDate.SetValue;
                    try
                    {
                        manual.CalculateKB(data);
                        param.Result = "OK";
                    }
                    finally
                    {
                        data.highCaliDate.bError = param.Result != "OK";
                        ShowCaliRows(new List<CaliGridDate> { data.lowCaliDate, data.highCaliDate }, true);
                    }
                });
                addButton("Stop", () => manual.Stop(chl));
                frm.FormClosed += (s, e) => ThreadPool.QueueUserWorkItem(o => manual.Stop(chl));
            }
            // Non-modal and owned by the main form, so calibration and the tree stay usable.
            frm.Show(_frm);
        }
    }

    /// <summary>
    /// 精度测试的选项，初值取自CaliAccu
    /// </summary>
    public class CaliAccuParam
    {
        /// <summary>
        /// Copies the nine options from the CaliAccu so the property grid edits a detached copy;
        /// SetTo writes the same nine back only after the dialog is confirmed.
        /// </summary>
        public CaliAccuParam(CaliAccu a)
        {
            CurrAccuTestType = a.CurrAccuTestType;
            IsCaliLab = a.IsCaliLab;
            CTemplate_ALDETOR = a.CTemplate_ALDETOR;
            IsMoreSampling = a.IsMoreSampling;
            nMoreSamplCount = a.nMoreSamplCount;
            nMoreSamplInterval = a.nMoreSamplInterval;
            OnlyCaliAccuErr = a.OnlyCaliAccuErr;
            IsToolErrPassCali = a._IsToolErrPassCali;
            IsClearOneCaliErr = a._IsClearOneCaliErr;
        }

        [System.ComponentModel.Description("FirstCaliAccu, or Retest: the re-check after equipment adjustment")]
        public CailEnum.AutoCaliType CurrAccuTestType { get; set; }
        public bool IsCaliLab { get; set; }
        public bool CTemplate_ALDETOR { get; set; }
        public bool IsMoreSampling { get; set; }
        public int nMoreSamplCount { get; set; }
        /// <summary>多次采样间隔(ms)</summary>
        public int nMoreSamplInterval { get; set; }
        public bool OnlyCaliAccuErr { get; set; }
        public bool IsToolErrPassCali { get; set; }
        public bool IsClearOneCaliErr { get; set; }

        public void SetTo(CaliAccu a)
        {
            a.CurrAccuTestType = CurrAccuTestType;
            a.IsCaliLab = IsCaliLab;
            a.CTemplate_ALDETOR = CTemplate_ALDETOR;
            a.IsMoreSampling = IsMoreSampling;
            a.nMoreSamplCount = nMoreSamplCount;
            a.nMoreSamplInterval = nMoreSamplInterval;
            a.OnlyCaliAccuErr = OnlyCaliAccuErr;
            a._IsToolErrPassCali = IsToolErrPassCali;
            a._IsClearOneCaliErr = IsClearOneCaliErr;
        }
    }

    /// <summary>
    /// 手动校准的点（基本单位V/A），万用表读数由操作员填入
    /// </summary>
    public class ManualCaliParam
    {
        /// <summary>
        /// Defaults give a CV point at range 0 with a 1 low/set value and a 4 high value.
        /// </summary>
        public CaliType.Type CaliType { get; set; } = Common.Cail.CaliType.Type.CV;
        /// <summary>量程序号(从0开始)</summary>
        public int RangeIndex { get; set; }
        /// <summary>调整段序号(从0开始)</summary>
        public int SegIndex { get; set; }
        /// <summary>设定值/调整低点</summary>
        public double SetValue { get; set; } = 1;
        /// <summary>调整高点</summary>
        public double SetValueHigh { get; set; } = 4;
        /// <summary>万用表读数(低点)</summary>
        public double MeterValue { get; set; }
        /// <summary>万用表读数(高点)</summary>
        public double MeterHigh { get; set; }
        /// <summary>
        /// Read-only in the property grid: ShowValue and ShowHigh are filled by live samples, and
        /// Result is filled by the buttons.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public double ShowValue { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public double ShowHigh { get; set; }
        [System.ComponentModel.ReadOnly(true)]
        public string Result { get; set; }
    }
}
