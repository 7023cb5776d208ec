/*
 * A serial number record for one box GUID, with a normal flag that defaults to true and a text
 * describing any abnormality.
 */
namespace DorveMex.Models
{
    /// <summary>
    /// GuidToSerial 目录下保存的下位机序列号（JSON）
    /// </summary>
    public class SerialSave
    {
        public string Guid { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public bool Normalflag { get; set; } = true;
        public string AbnormalString { get; set; } = string.Empty;
    }
}
