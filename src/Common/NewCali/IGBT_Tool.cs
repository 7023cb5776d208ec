/*
 * Holds a tool's index, counted from 0, and its IP; ToString numbers from 1, so index 0 prints
 * IGBT1 followed by the IP.
 */
namespace Common.NewCali
{
    /// <summary>
    /// IGBT网络工装（Modbus TCP 502）
    /// </summary>
    public class IGBT_Tool
    {
        public IGBT_Tool(int index, string ip)
        {
            Index = index;
            IP = ip;
        }

        public int Index { get; private set; }
        public string IP { get; private set; }

        public override string ToString()
        {
            return "IGBT" + (Index + 1) + " " + IP;
        }
    }
}
