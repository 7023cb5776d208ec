/*
 * Exports the results of the last calibration runs on a background thread. It takes the form's
 * existing calibration objects, or new empty ones for tests that never ran, and gathers the
 * distinct channels from all their result lists. It then configures ExpMain with reference
 * standards for the first channel's box, verifies every configured test type, and exports each in
 * turn. The standards come from the config, or from JSON files in a devinfo folder when the config
 * has none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using DorveMex.BLL;
using DorveMex.BLL.Export;
using Newtonsoft.Json;

namespace DorveMex
{
    /// <summary>
    /// 主窗口的“导出”菜单：按设置中的导出项导出上一次各项测试的结果
    /// </summary>
    public class ExportMenu
    {
        private readonly FrmMain _frm;

        /// <summary>“Experiment”模板的填写内容</summary>
        public ExperTemplInfo experTemplInfo = new ExperTemplInfo();

        public ExportMenu(FrmMain frm)
        {
            _frm = frm;
            var menu = new ToolStripMenuItem("Export");
            // Each click starts a new background thread so the export does not block the UI.
            menu.DropDownItems.Add("Export results of the last run", null, (s, e) => new Thread(() => Export()) { IsBackground = true }.Start());
            frm.menu.Items.Add(menu);
        }

        /// <summary>
        /// 上一次运行的测试对象（未运行的用空对象，其导出报告无数据）交给 ExpMain，逐个测试类型校验导出路径后导出
        /// </summary>
        public void Export()
        {
            CaliSystemConfig cfg = _frm.configCali;
            ITipLog log = _frm.logInfo;
            // The new objects get no multimeter and have empty result lists, so they add no
            // channels.
            CaliAccu caliAccu = _frm.caliAccu ?? new CaliAccu(_frm.listClient, cfg, _frm.taskID, _frm.caliFunction, null, log);
            EquipAdjust equipAdjust = _frm.equipAdjust ?? new EquipAdjust(_frm.listClient, cfg, _frm.taskID, _frm.caliFunction, null, log);
            LineSequence lineSequence = _frm.lineSequence ?? new LineSequence(_frm.listClient, cfg, _frm.caliFunction, log);
            LineSequence2 lineSequence2 = _frm.lineSequence2 ?? new LineSequence2(_frm.listClient, cfg, _frm.caliFunction, log);

            // Channels are merged from every result list and deduplicated, so a channel tested in
            // several jobs appears once.
            List<CaliChannel> listCaliChl = caliAccu.listCaliGridDate.Concat(caliAccu.listSecondCaliGridDate).Concat(equipAdjust.listCaliGridDate)
                .Concat(lineSequence.listCaliGridDate).Concat(lineSequence2.listCaliGridDate).Select(f => f.caliChl).Distinct().ToList();
            if (listCaliChl.Count == 0)
            {
                log.SendTip(Leaver.Error, Common.Resource.Resource.ExportFailedNoCalibrationAccuracyData);
                return;
            }
            ExpMain expMain = new ExpMain(_frm.taskID, cfg, log, equipAdjust, caliAccu, lineSequence, lineSequence2);
            expMain.listCaliChl = listCaliChl;
            expMain.experTemplInfo = experTemplInfo;
            // Standards are matched to the first channel's box only.
            SetStandards(expMain, cfg, listCaliChl[0].Box);

            // Every test type is verified before any export begins, so one failed check exports
            // nothing.
            List<CailEnum.CaliTestType> listType = cfg.listExConfigpItem.Select(f => f.caliTestType).Distinct().ToList();
            string strErr;
            if (!expMain.Verify(listType, out strErr))
            {
                _frm.BeginInvoke(new Action(() => MessageBox.Show(_frm, strErr, "Export")));
                return;
            }
            foreach (CailEnum.CaliTestType type in listType)
            {
                expMain.StartExport(type);
            }
        }

        /// <summary>
        /// 标准器：万用表取第一个及其第一份证书；分流器证书按额定电流对应到箱子的电流档
        /// </summary>
        public static void SetStandards(ExpMain expMain, CaliSystemConfig cfg, CailBox box)
        {
            List<ResisMeterInfo> list = cfg.listResisMeterInfo;
            if (list.Count == 0)
            {
                // The devinfo files are used only when the config holds no instrument entries.
                list = LoadDevInfo();
            }
            // Only the first multimeter entry is used, together with its first certificate, which
            // may be null.
            DigitalMeterDevInfo meter = list.Where(f => f.bResisMeter).Select(f => f.digitalMeterDevInfo).FirstOrDefault();
            if (meter != null)
            {
                expMain.digitalMeterDevInfo = meter;
                expMain.meterCalInfo = meter.lCalInfo.FirstOrDefault();
            }
            var dicResisDevInfo = new Dictionary<int, ResisDevInfo>();
            var dicResisCalInfo = new Dictionary<int, ResisCalInfo>();
            foreach (ResisDevInfo shunt in list.Where(f => !f.bResisMeter).Select(f => f.resisDevInfo))
            {
                foreach (ResisCalInfo cal in shunt.lCalInfo)
                {
                    // A certificate applies to every current range of the box whose value matches
                    // cal.Range within 1e-9, and later matches overwrite earlier ones. For
                    // example, a range with index 2 and value 100 matched by a certificate for 100
                    // maps index 2 to that shunt and certificate.
                    foreach (int nRangeIndex in box.CCRangeHigh.Keys.Where(k => Math.Abs(BoxCalc.GetBoxCurrRangeVal(box, k) - cal.Range) < 1e-9))
                    {
                        dicResisDevInfo[nRangeIndex] = shunt;
                        dicResisCalInfo[nRangeIndex] = cal;
                    }
                }
            }
            expMain.dicResisDevInfo = dicResisDevInfo;
            expMain.dicResisCalInfo = dicResisCalInfo;
        }

        /// <summary>
        /// devinfo 目录下的万用表（*.dinfo）与分流器（*.rinfo）
        /// </summary>
        private static List<ResisMeterInfo> LoadDevInfo()
        {
            var list = new List<ResisMeterInfo>();
            // The path is relative to the working directory; a missing folder yields an empty
            // list.
            if (!Directory.Exists("devinfo"))
            {
                return list;
            }
            foreach (string file in Directory.GetFiles("devinfo"))
            {
                // Files with other extensions are ignored, and a file that fails to read or parse
                // is logged and skipped.
                try
                {
                    if (file.EndsWith(".dinfo"))
                        list.Add(new ResisMeterInfo { bResisMeter = true, digitalMeterDevInfo = JsonConvert.DeserializeObject<DigitalMeterDevInfo>(File.ReadAllText(file)) });
                    else if (file.EndsWith(".rinfo"))
                        list.Add(new ResisMeterInfo { bResisMeter = false, resisDevInfo = JsonConvert.DeserializeObject<ResisDevInfo>(File.ReadAllText(file)) });
                }
                catch (Exception ex)
                {
                    LogNC.LogErr("ExportMenu LoadDevInfo " + file + " " + ex.Message);
                }
            }
            return list;
        }
    }
}
