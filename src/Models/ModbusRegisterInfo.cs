namespace Manager.Models
{
    /// <summary>
    /// A register's place and the bytes last read from the device.
    /// </summary>
    public class ModbusRegisterInfo
    {
        public ushort Address { get; set; }
        public ushort Count { get; set; }
        public byte[] Data { get; set; }
    }
}
