/*
 * Declares a temperature-meter contract: connect by IP, set an output temperature for a board and
 * component, and disconnect.
 */
namespace DorveMex
{
    public interface ITempmeter
    {
        TempmeterEnum.MeterTypes MeterType { get; }
        string Ip { get; }
        bool IsConnected { get; }
        bool Connect();
        bool SetTempValue(double dValue, TempmeterEnum.OutputTypes ot, TempmeterEnum.TempComponentTypes t, byte bBoardId, bool bTempCompensation);
        void Disconnect();
    }
}
