/*
 * Declares the operations a multimeter driver exposes: connect by an IP string, configure voltage
 * or current range and NPLC setting (DC unless stated), read values, and disconnect.
 */
using Ivi.Visa.Interop;

namespace DorveMex
{
    public interface IMultimeter
    {
        MultimeterEnum.MeterTypes MeterType { get; }
        string Ip { get; }
        bool IsConnected { get; }
        string SerialNumber { get; set; }
        bool HasAssetNumber { get; }
        string AssetNumber { get; set; }
        bool Connect();
        bool SetVoltConf(MultimeterEnum.RangeTypes rt, MultimeterEnum.NplcTypes nt, MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC);
        bool SetCurrConf(MultimeterEnum.RangeTypes rt, MultimeterEnum.NplcTypes nt, MultimeterEnum.ElectricityTypes et = MultimeterEnum.ElectricityTypes.DC);
        /// <summary>
        /// Success is returned as a bool, while the measured reading comes back through dValue.
        /// </summary>
        bool GetValue(MultimeterEnum.NplcTypes t, out double dValue);
        void Disconnect();
    }
}
