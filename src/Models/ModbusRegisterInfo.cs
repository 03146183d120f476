namespace Manager.Models
{
    /// <summary>
    /// One register of a register file and the bytes last read from the device.
    /// </summary>
    public class ModbusRegisterInfo
    {
        public string Name { get; set; }
        public ushort Address { get; set; }
        public ushort Count { get; set; }
        public byte[] Data { get; set; }
    }
}
