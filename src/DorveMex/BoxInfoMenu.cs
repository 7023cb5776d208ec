/*
 * Builds a Box menu on the main form whose items act on the box selected in the device tree,
 * either directly or through one of its channels. Each item has a preparation step that runs on
 * the UI thread and asks for parameters or confirmation; it can cancel by returning null.
 * Otherwise it returns a job that runs on a background thread and produces text for the log and a
 * message box. Work that needs sole use of a box goes through InCaliMode, which occupies the box's
 * channels and enters calibration mode around the action, then undoes both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Resource;
using DorveMex.BLL;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“Box”菜单：ModifyBoxInfo的下位机配置修改与维护命令，作用于设备树中选中的下位机（或选中通道所在的下位机）
    /// </summary>
    public class BoxInfoMenu
    {
        private readonly FrmMain _frm;
        private readonly ModifyBoxInfo _modify;

        public BoxInfoMenu(FrmMain frm)
        {
            _frm = frm;
            // One ModifyBoxInfo serves every item, so jobs started from several items at once all
            // share this instance.
            _modify = new ModifyBoxInfo(frm.caliFunction) { logInfo = frm.logInfo };
            var menu = new ToolStripMenuItem("Box");
            Add(menu, "Modify configuration...", box =>
            {
                var p = _frm.EditParam(new BoxConfigParam(box));
                // A null from EditParam ends the item without starting a job.
                if (p == null) return null;
                return () =>
                {
                    // The reread of the device that follows runs whether ok is true or false.
                    bool ok = _modify.StartModify(p.ToConfig(), box);
                    // 重新读取下位机信息
                    _frm.caliOnline.Online_Dev(box.dev);
                    return box + ": " + (ok ? Resource.success : Resource.modifyErrPleaseCheck);
                };
            });
            Add(menu, "Initialise NVRAM (keep box number)", box =>
            {
                // Asks on the UI thread before anything is sent to the box; any answer but Yes
                // cancels.
                if (MessageBox.Show(_frm, box + ": initialise NVRAM?", "Box", MessageBoxButtons.YesNo) != DialogResult.Yes) return null;
                return () => InCaliMode(box, () =>
                {
                    string info;
                    _modify.SetBoxInitEEPROM(box, out info);
                    // The info text returned by the box fills placeholder {0} of the resource
                    // format string.
                    return string.Format(Resource1.ClearEERestartSearchAgain, info);
                });
            });
            Add(menu, "Zero-point calibration...", box =>
            {
                var p = _frm.EditParam(new ZeroParam());
                if (p == null) return null;
                return () => InCaliMode(box, () =>
                {
                    string info;
                    _modify.SetStartZeroPointCali(box, p.ZeroCaliType, out info);
                    // 零点校准结果（成功与否）上传MES
                    AuxZeroPointCaliResult_Up._strErr = string.Empty;
                    // _strErr is static and is cleared just before the upload, so only this
                    // upload's error is added to info; a successful upload leaves info unchanged.
                    if (!AuxZeroPointCaliResult_Up.ZeroPointCaliResult_Upload(box))
                        info += AuxZeroPointCaliResult_Up._strErr;
                    return box + ": " + info;
                });
            });
            Add(menu, "Set resistor value...", box =>
            {
                var p = _frm.EditParam(new ResisParam());
                if (p == null) return null;
                // Runs without InCaliMode, so no channels are occupied first; the channel number
                // comes from the parameter, not from the tree selection.
                return () => box + " " + Resource.chl + p.ChlID + ": " + (_modify.SetBoxResisValue(box, p.RangeIndex, p.Ohm, p.ChlID) ? Resource.success : Resource.failed);
            });
            Add(menu, "Read resistor value...", box =>
            {
                var p = _frm.EditParam(new ResisParam());
                if (p == null) return null;
                // On success the text shows whatever box.SplitFlow holds after GetBoxResisValue
                // returns true.
                return () => box + " " + Resource.chl + p.ChlID + ": " + (_modify.GetBoxResisValue(box, p.RangeIndex, p.ChlID) ? box.SplitFlow + " Ω" : Resource.failed);
            });
            Add(menu, "Temperature-resistance table...", box =>
            {
                var p = _frm.EditParam(new TempTableParam());
                if (p == null) return null;
                // The CSV is read on the UI thread, so a missing file or a number that cannot be
                // parsed fails here and is shown by Add's catch before any job starts.
                var table = p.ReadTable();
                return () => InCaliMode(box, () => SetTable(box, p, table) ? Resource.CompleLoadingTempCompTable : Resource.FailedToLoadTemperatureComparTable);
            });
            // The selected channel is captured when the item is clicked; a null channel means the
            // whole box.
            Add(menu, "Occupy channels", box => { var chl = SelectedChl(); return () => Occupy(box, chl, true); });
            Add(menu, "Release channels", box => { var chl = SelectedChl(); return () => Occupy(box, chl, false); });
            // These jobs return null, so nothing is logged or shown when they finish.
            Add(menu, "Enter calibration mode", box => () => { _modify.ChlStartCali(box); return null; });
            Add(menu, "Exit calibration mode", box => () => { _modify.ChlEndCali(box); return null; });
            Add(menu, "Reset multimeter box info", box => () => box + ": " + (_modify.SetConfigMultimeterXWJInfo(box) ? Resource.success : Resource.failed));
            frm.menu.Items.Add(menu);
        }

        /// <summary>
        /// 菜单项：prepare在界面线程上取参数，返回的操作在工作线程上执行，其结果文字以消息框显示
        /// </summary>
        private void Add(ToolStripMenuItem menu, string text, Func<CailBox, Func<string>> prepare)
        {
            menu.DropDownItems.Add(text, null, (s, e) =>
            {
                try
                {
                    var node = _frm.tvBox.SelectedNode;
                    // A BoxNode gives its own box and a CaliChlNode gives its channel's Box; any
                    // other node, or no selection, leads to the prompt below.
                    CailBox box = (node as BoxNode)?.box ?? (node as CaliChlNode)?.caliChl.Box;
                    if (box == null)
                    {
                        MessageBox.Show(_frm, "Select a box (or one of its channels) in the device tree.", text);
                        return;
                    }
                    Func<string> job = prepare(box);
                    if (job == null)
                        return;
                    // The job runs on a background thread so the form stays responsive, and
                    // IsBackground means the thread does not keep the process alive on exit.
                    new Thread(() =>
                    {
                        string msg;
                        try
                        {
                            // Called on each new worker thread before the job runs, with the
                            // form's configured language.
                            BTS.RefreshLanguage(_frm.configCali.Language, null, true);
                            msg = job();
                        }
                        catch (Exception ex)
                        {
                            LogNC.LogErr(ex.ToString());
                            // An exception in the job is logged in full, and its message becomes
                            // the result text.
                            msg = ex.Message;
                        }
                        if (msg != null)
                        {
                            _frm.ShowLog(msg);
                            // The message box has to be shown on the UI thread, so it is posted
                            // with BeginInvoke and the worker does not wait for it.
                            _frm.BeginInvoke(new Action(() => MessageBox.Show(_frm, msg, text)));
                        }
                    }) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    // Catches failures in the UI-thread part only: resolving the selection,
                    // running prepare and starting the thread.
                    MessageBox.Show(_frm, ex.Message, text);
                }
            });
        }

        /// <summary>
        /// 占用全部通道 → 进入校准模式 → 操作 → 退出校准模式 → 释放
        /// </summary>
        private string InCaliMode(CailBox box, Func<string> act)
        {
            // If occupying fails, nothing else is sent and the try block is never entered, so no
            // exit or release is attempted.
            if (!_modify.QccupyAllXwjChl(box, true))
                return box + ": " + Resource.FailedToOccupyChannel;
            try
            {
                // Exit from calibration mode and release still run when ChlStartCali or act
                // throws, and the exception then reaches Add's worker, which reports it.
                _modify.ChlStartCali(box);
                return act();
            }
            finally
            {
                _modify.ChlEndCali(box);
                _modify.QccupyAllXwjChl(box, false);
            }
        }

        /// <summary>
        /// 占用/释放：选中通道时只对该通道
        /// </summary>
        private string Occupy(CailBox box, CaliChannel chl, bool occupy)
        {
            bool ok = chl != null ? _modify.QccupyXwjChl(box, chl.ChlID, occupy) : _modify.QccupyAllXwjChl(box, occupy);
            return (chl != null ? chl.ToString() : box.ToString()) + " " + (occupy ? "occupy" : "release") + ": " + (ok ? Resource.success : Resource.failed);
        }

        private CaliChannel SelectedChl()
        {
            return (_frm.tvBox.SelectedNode as CaliChlNode)?.caliChl;
        }

        /// <summary>
        /// 温度对照表：包1为最高/最低温度与间隔，之后每包7个值
        /// </summary>
        private bool SetTable(CailBox box, TempTableParam p, List<TempeTable> table)
        {
            byte sensorType = p.Thermocouple ? (byte)0 : (byte)1;
            // Packet 0x01 carries the temperature of the last CSV row, then that of the first row,
            // each ×10 as Int16, and the interval ×10 as a byte; for example 125.5 becomes 1255
            // and an interval of 10 becomes 100. An empty table throws here before anything is
            // sent, and Convert throws OverflowException outside the type ranges, for example for
            // an interval above 25.5.
            if (!_modify.SetBoxTresistorTable(box, 0x01, sensorType, Convert.ToInt16(table[table.Count - 1].Temperature * 10),
                Convert.ToInt16(table[0].Temperature * 10), Convert.ToByte(p.Interval * 10)))
                return false;
            // Values are turned into integers by ×100 for thermocouples and ×1000 otherwise, and
            // the cast truncates, so 1.2345 × 1000 gives 1234.
            int unitRate = p.Thermocouple ? 100 : 1000;
            // Rows go seven to a packet, with packets numbered from 0x02: 15 rows give packets
            // 0x02, 0x03 and 0x04, and the last holds one value and six zeros. The first packet
            // that fails stops the upload.
            for (int n = 0; n * 7 < table.Count; n++)
            {
                int[] data = new int[7];
                for (int i = 0; i < 7 && n * 7 + i < table.Count; i++)
                    data[i] = (int)(table[n * 7 + i].value * unitRate);
                if (!_modify.SetBoxTresistorTable(box, (byte)(0x02 + n), sensorType, 0, data))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// boxModifyconfig的编辑对象，初值取自下位机；只写入与下位机不同的勾选项
        /// </summary>
        public class BoxConfigParam
        {
            public BoxConfigParam(CailBox box)
            {
                BoxID = box.xwjID;
                // Initial values are read from the box, so the editor opens showing the box's
                // current configuration.
                VoltRange = BoxCalc.GetBoxVoltRangeVal(box, -1);
                // Current ranges are listed in ascending key order, and ToConfig writes them back
                // under keys 0 to n-1 in that order.
                CurrRanges = box.CCRangeHigh.OrderBy(f => f.Key).Select(f => f.Value).ToArray();
                CurrEffectiveRangeNumber = box.CurrRangeNum;
                VoltSection = box.VoltPeriodNumber;
                CurrSection = box.CurrPeriodNumber;
                SampleRate = box.SampleRate;
                DVSupport = BoxCalc.DVSupport(box);
                LogicChlNum = box.btLogicChlNum;
                LogicStartIndex = box.LogicStart;
                ToolLogicChlNum = box.ToolLogicChlNum;
                TempType = box.TempType;
            }

            [Description("Items to write (only those that differ from the box are sent)")]
            public eboxConfig[] Items { get; set; } = (eboxConfig[])Enum.GetValues(typeof(eboxConfig));
            public int BoxID { get; set; }
            public double VoltRange { get; set; }
            [Description("Full scale of each current range")]
            public double[] CurrRanges { get; set; }
            public int CurrEffectiveRangeNumber { get; set; }
            public int VoltSection { get; set; }
            public int CurrSection { get; set; }
            public int SampleRate { get; set; }
            public bool DVSupport { get; set; }
            public byte LogicChlNum { get; set; }
            public int LogicStartIndex { get; set; }
            public ushort ToolLogicChlNum { get; set; }
            public CailEnum.AuxTempType TempType { get; set; }

            public boxModifyconfig ToConfig()
            {
                var conf = new boxModifyconfig
                {
                    nBoxiD = BoxID,
                    currEffectiveRangeNumber = CurrEffectiveRangeNumber,
                    nVoltSection = VoltSection,
                    nCurrSection = CurrSection,
                    SampleRate = SampleRate,
                    ByteDVSupport = (byte)(DVSupport ? 1 : 0),
                    btLogicChlNum = LogicChlNum,
                    LogicStartIndex = LogicStartIndex,
                    ToolLogicChlNum = ToolLogicChlNum,
                    TempType = TempType,
                    listBoxConfig = Items.ToList()
                };
                // Only one voltage range is written, under key 0, while current ranges fill keys
                // from 0 in array order; for example, ranges that came from keys 1 and 2 go back
                // under keys 0 and 1.
                conf.dicVoltRange[0] = VoltRange;
                for (int i = 0; i < CurrRanges.Length; i++)
                    conf.dicCurrRange[i] = CurrRanges[i];
                return conf;
            }
        }

        /// <summary>
        /// Editor defaults: zero calibration type 1, channel 1, range index 0, 0.001 Ω,
        /// thermocouple sensor and interval 10.
        /// </summary>
        public class ZeroParam { public byte ZeroCaliType { get; set; } = 1; }
        public class ResisParam { public int ChlID { get; set; } = 1; public byte RangeIndex { get; set; } public double Ohm { get; set; } = 0.001; }
        public class TempTableParam
        {
            public bool Thermocouple { get; set; } = true;
            public double Interval { get; set; } = 10;
            public string CsvFile { get; set; } = string.Empty;

            /// <summary>CSV：每行 温度,值</summary>
            public List<TempeTable> ReadTable()
            {
                // Lines with fewer than two comma-separated fields are skipped and extra fields
                // are ignored; double.Parse uses the current culture, and a header line with text
                // in its first two fields throws FormatException.
                return File.ReadAllLines(CsvFile).Select(f => f.Split(',')).Where(f => f.Length >= 2)
                    .Select(f => new TempeTable { Temperature = double.Parse(f[0]), value = double.Parse(f[1]) }).ToList();
            }
        }
    }
}
