/*
 * Adds a Multimeter menu with one action that reads a single value. The dialog is pre-filled from
 * the calibration config. A background thread then connects to the chosen meter, sets current or
 * voltage with the chosen range and NPLC, reads one value and disconnects. The result or a failure
 * text is written to the log and shown in a message box.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“万用表”菜单：用设置中的万用表(34461A网口 / 3458A GPIB)读一次值
    /// </summary>
    public class MeterMenu
    {
        private readonly FrmMain _frm;

        public MeterMenu(FrmMain frm)
        {
            _frm = frm;
            var menu = new ToolStripMenuItem("Multimeter");
            menu.DropDownItems.Add("Read value...", null, (s, e) => ReadValue());
            frm.menu.Items.Add(menu);
        }

        private void ReadValue()
        {
            var cfg = _frm.configCali;
            var p = new MeterParam
            {
                MeterType = cfg.Multimetertype == Common.MultimeterDefine.Multimetertype.Multimeter3458A ? MultimeterEnum.MeterTypes.KeySight_3458A : MultimeterEnum.MeterTypes.KeySight_34461A,
                Ip = cfg.listMultIP.FirstOrDefault() ?? string.Empty,
                Gpib = int.Parse("0" + Regex.Replace(cfg.VISA_InterfaceID ?? "", "[^0-9]", "")),
                Address = int.Parse("0" + cfg.VISA_Address),
            };
            if (_frm.EditParam(p, "Multimeter") == null)
                return;
            new Thread(() =>
            {
                // A 3458A is opened by GPIB number and address, and any other type as a 34461A by
                // IP.
                IMultimeter meter = p.MeterType == MultimeterEnum.MeterTypes.KeySight_3458A ? (IMultimeter)new KeySight_3458A(p.Gpib, p.Address) : new KeySight_34461A(p.Ip);
                double value = 0;
                // The steps short-circuit: a failed connect or setup skips the read, and the
                // message then shows the failure text instead of value.
                bool ok = meter.Connect()
                    && (p.Measure == MultimeterEnum.MeasureTypes.Curr ? meter.SetCurrConf(p.Range, p.Nplc) : meter.SetVoltConf(p.Range, p.Nplc))
                    && meter.GetValue(p.Nplc, out value);
                // Disconnect runs whether or not the earlier steps succeeded.
                meter.Disconnect();
                string msg = string.Format("{0} {1}: {2}", MultimeterEnum.Text(p.MeterType), MultimeterEnum.Text(p.Measure),
                    ok ? value.ToString() : Common.Resource.Resource.failed);
                _frm.ShowLog(msg);
                _frm.BeginInvoke(new Action(() => MessageBox.Show(_frm, msg, "Multimeter")));
            }) { IsBackground = true }.Start();
        }

        public class MeterParam
        {
            public MultimeterEnum.MeterTypes MeterType { get; set; }
            public string Ip { get; set; }
            public int Gpib { get; set; }
            public int Address { get; set; }
            /// <summary>
            /// Defaults are a voltage reading on the 10 V range at NPLC 10.
            /// </summary>
            public MultimeterEnum.MeasureTypes Measure { get; set; } = MultimeterEnum.MeasureTypes.Volt;
            public MultimeterEnum.RangeTypes Range { get; set; } = MultimeterEnum.RangeTypes.R_10V;
            public MultimeterEnum.NplcTypes Nplc { get; set; } = MultimeterEnum.NplcTypes.NPLC_10;
        }
    }
}
