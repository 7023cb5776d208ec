/*
 * Drives a temperature calibrator over TCP on port 8080. Connect opens or reuses a TcpNega link
 * and waits for it. SetTempValue builds a small command frame from the configured probe type and
 * compensation flag. Close stops the receive thread. Without a prior Connect, SetTempValue sends
 * nothing.
 */
using Common;
using Common.Cail;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Resource;

namespace DorveMex.BLL
{
    public class TemperatureCaliTool
    {
        private CaliSystemConfig _configCali = null;
        private ITipLog _logInfo = null;
        private TcpNega _TcpNega = null;

        public TemperatureCaliTool(CaliSystemConfig configCali, ITipLog logInfo)
        {
            _configCali = configCali;
            _logInfo = logInfo;
        }

        /// <summary>
        /// Creates a new link only when none exists or the old one is down. It returns true as soon
        /// as IsTcpConnect is set.
        /// </summary>
        public bool Connect(string ip)
        {
            if (_TcpNega == null || _TcpNega.IsTcpConnect == false)
            {
                _TcpNega = new TcpNega(ip, 8080);
                _TcpNega.StartRecv();
            }
            // Polls 60 times at 50 ms, about 3 s in all. If the link never comes up, it throws
            // with the formatted IP message instead of returning false.
            for (int i = 0; i < 60; i++)
            {
                if (_TcpNega != null && _TcpNega.IsTcpConnect)
                    {
                    return true;
                }
                System.Threading.Thread.Sleep(50);                
            }
            throw new Exception(string.Format(Resource1.IPTcpCantConnect,ip));
            
        }

        public void SetTempValue(double value)
        {
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
            list.Add(1);
            list.Add(3);
            // The temperature is sent in hundredths. For example, 25.37 becomes 2537 after
            // truncation toward zero.
            value *= 100.0;
            list.Add(0);
            byte b = 3;
            if (_configCali.tempCaliProbetype == Common.Cail.CailEnum.TempCaliProbetype.PT100Ohm)
            {
                b = 3;
            }
            else
            {
                b = 4;
            }

            if (_configCali.OpenTemperatureCompensation)
            {
                // Adding 32 sets bit 5 of the probe byte, so 3 becomes 35 and 4 becomes 36.
                byte b_tem = (byte)((int)b + 32);
                list.Add(b_tem);
            }
            else
            {
                list.Add(b);
            }

            
            if (value < 0.0)
            {
                // Negative values become a sign-magnitude pattern. For example, -12.5 gives
                // magnitude 1250, and 1250 + 2^31 wraps in the int cast to 0x800004E2.
                value = (int)((int)System.Math.Abs(value) + 2147483647L + 1L);
            }

            Common.EncodeDecodeBase.EncodeValue(list, (int)value, true);
            // Short frames are zero-padded to 10 bytes. Longer frames are sent as they are.
            while (list.Count < 10)
            {
                list.Add(0);
            }
            // When Connect was never called, _TcpNega is null and the frame is dropped silently.
            _TcpNega?.Send(list.ToArray());
        }
        public void Close()
        {
            _TcpNega?.StopRecvThread();
        }
    }
}
