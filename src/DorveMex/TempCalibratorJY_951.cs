/*
 * Holds the network address of one JY-951 temperature calibrator and displays it as "JY-951 "
 * followed by the IP.
 */
namespace DorveMex
{
    /// <summary>
    /// JY-951 温度校验仪（网口）
    /// </summary>
    public class TempCalibratorJY_951
    {
        public TempCalibratorJY_951(string strIP)
        {
            Ip = strIP;
        }

        public string Ip { get; private set; }

        public override string ToString()
        {
            return "JY-951 " + Ip;
        }
    }
}
