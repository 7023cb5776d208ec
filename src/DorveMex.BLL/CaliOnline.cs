/*
 * Brings a calibration setup online in two ways. External instruments are pinged in the
 * background, and those that answer are recorded in the shared calibration config. A middle
 * machine is first checked for its work and occupancy state, and then each of its boxes is
 * connected and read. IsPingIpOK and Online_Dev catch their own exceptions and only log them, so
 * callers learn of failures only from the logs and from what ends up in the online lists. All
 * per-box queries go through the CaliFunction given to the constructor.
 */
using Common;
using Common.Cail;
using Common.Resource;
using Network;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using static DorveMex.Methods.CaliMethodsEx;

namespace DorveMex.BLL
{
    /// <summary>
    /// 设备、外部仪器上线：ping仪器IP，中位机上线时查询其下位机信息
    /// </summary>
    public class CaliOnline
    {
        /// <summary>
        /// Selects which online-IP list of the config a successful ping adds to.
        /// </summary>
        public enum ExternalInstrumentType
        {
            multimeter,
            temperature,
            IGBT_Tool,
        }

        private List<Client> _listClient;
        private CaliSystemConfig _configCali;
        private CaliFunction _caliFunction;
        private ITipLog _logInfo;

        /// <summary>
        /// 万用表资产信息（序列号→资产）
        /// </summary>
        public Action<Dictionary<string, AssetsDetailModel>> actdicMutiMeterAssetInfo;

        /// <summary>
        /// Timeout in milliseconds for each ping; a reply that does not arrive in time is not
        /// Success, so it is logged as a failure.
        /// </summary>
        public int PingTimeout { get; set; } = 1000;

        /// <summary>
        /// The config is shared with the ping callbacks, which lock on it while adding, so code
        /// reading the online lists from other threads should lock on the same object.
        /// </summary>
        public CaliOnline(List<Client> listClient, CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
        {
            _listClient = listClient;
            _configCali = configCali;
            _caliFunction = caliFunction;
            _logInfo = logInfo;
        }

        /// <summary>
        /// ping仪器IP，通则加入配置中对应的在线列表（异步）
        /// </summary>
        public void IsPingIpOK(string strIP, ExternalInstrumentType t)
        {
            try
            {
                // The ping runs inside this delegate so it can start on another thread; any
                // exception from Ping, such as an unknown host or no network, yields false, just
                // like no reply.
                Func<bool> d = new Func<bool>(delegate ()
                {
                    try
                    {
                        Ping pingCtrl = new Ping();
                        PingReply pingReply = pingCtrl.Send(strIP, PingTimeout);
                        return pingReply.Status == IPStatus.Success;
                    }
                    catch
                    {
                        return false;
                    }
                });
                // Runs when the ping finishes; EndInvoke collects the delegate's result.
                AsyncCallback c = new AsyncCallback(delegate (IAsyncResult bResult)
                {
                    if (d.EndInvoke(bResult))
                    {
                        // Callbacks of several pings may run at the same time, so the lists are
                        // changed only under the config lock.
                        lock (_configCali) switch (t)
                        {
                            case ExternalInstrumentType.multimeter:
                                _configCali.listOKMultIP.Add(strIP);
                                break;
                            case ExternalInstrumentType.temperature:
                                _configCali.listOKTempIP.Add(strIP);
                                break;
                            case ExternalInstrumentType.IGBT_Tool:
                                _configCali.listOKIGBT_ToolIp.Add(strIP);
                                break;
                        }
                    }
                    else
                    {
                        LogHit("ping " + strIP + " fail");
                    }
                });
                // Returns at once; the result arrives later in the callback, so the online lists
                // are not yet filled when this method returns.
                d.BeginInvoke(c, null);
            }
            catch (Exception ex)
            {
                // Only failures in starting the ping reach here; failures of the ping itself are
                // handled inside the delegate.
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// 中位机上线：查询工作、占用状态，逐个下位机联机并读基本信息、量程、校准信息
        /// </summary>
        public void Online_Dev(Device dev)
        {
            // Any exception, from the client lookup or from a query, jumps to the catch below and
            // ends the walk, so the remaining boxes are not queried.
            try
            {
                // A null device is ignored without a log entry.
                if (dev == null)
                    return;
                LogHit(string.Format(Resource1.StartToQueryTheWorkingStatusOfChannelEquipment, dev.IP));
                // Work state and occupancy are checked in this order, and either failure stops the
                // whole device before any box is touched.
                if (!_caliFunction.QueryDevWorkState(dev))
                {
                    LogNC.LogErr(string.Format(Resource1.FailedToQueryTheWorkingStatusOfTheChannelDevice, dev.IP));
                    return;
                }
                if (!_caliFunction.QueryDevOccupied(dev))
                {
                    LogNC.LogErr(string.Format(Resource1.FailedToQueryTheOccupiedStateOfTheChannelDevice, dev.IP));
                    return;
                }
                // The server connection is chosen by the server IP the device reports.
                Client c = ClientSelect.GetClient(_listClient, dev.SvrIP);
                // Each box that matches the device's type and ID is brought online on its own; a
                // failed connect or base-info query skips only that box.
                foreach (CailBox box in c.LookForBox(dev.DevType, dev.DevID))
                {
                    LogHit(string.Format(Resource1.StartGettingOnline, box.ToString()));
                    if (!_caliFunction.GetConnect(box))
                    {
                        LogNC.LogErr(string.Format(Resource1.FailedToGetOnline, box.ToString()));
                        continue;
                    }
                    LogHit(string.Format(Resource1.StartToGetBasicInformation, box.ToString()));
                    if (!_caliFunction.GetBoxBaseInfo(box))
                    {
                        LogNC.LogErr(string.Format(Resource1.FailedToObtainBasicInformation, box.ToString()));
                        continue;
                    }
                    // Range counts are read from the box after GetBoxBaseInfo has succeeded;
                    // indices run from 0 to count-1, so 2 ranges query 0 and 1, and a count of 0
                    // queries none. The results of these queries are not checked.
                    for (byte i = 0; i < box.VoltRangeNum; i++)
                        _caliFunction.GetBoxVoltBaseInfo(box, i);
                    // Each current range index is read for charge first and then for discharge.
                    for (byte i = 0; i < box.CurrRangeNum; i++)
                    {
                        _caliFunction.GetBoxChgCurrBaseInfo(box, i);
                        _caliFunction.GetBoxDisChgCurrBaseInfo(box, i);
                    }
                    // Calibration info is read last, after all range information, and its result
                    // is not checked either.
                    _caliFunction.GetCaliInfo(box);
                }
            }
            catch (Exception ex)
            {
                LogNC.LogErr(ex.ToString());
            }
        }

        /// <summary>
        /// Writes to the log and, when a tip target was given, also shows the message at Info
        /// level; a null tip log skips only the second step.
        /// </summary>
        public void LogHit(string msg)
        {
            LogNC.LogHit(msg);
            _logInfo?.SendTip(Common.Log.Leaver.Info, msg);
        }
    }
}
