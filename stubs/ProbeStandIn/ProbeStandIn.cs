// A plain stand-in for the device hosting the MainProbe, which can't be had here. It is a Modbus RTU
// server on a serial port at one address (default 1): function 0x03 returns its holding registers and
// 0x10 stores them. Registers start at zero. Run: dotnet run --project stubs/ProbeStandIn -- PORT [ADDRESS]
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace ProbeStandIn
{
    public class ProbeStandIn
    {
        static readonly ushort[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            for (int bit = 0; bit < 8; bit++)
                n = (n >> 1) ^ (-(n & 1) & 0xA001);
            return (ushort)n;
        }).ToArray();

        private readonly SerialPort _port;
        private readonly byte _address;

        public ushort[] Registers { get; } = new ushort[65536];

        public ProbeStandIn(string portName, byte address = 1)
        {
            _port = new SerialPort(portName);
            _address = address;
        }

        public static void Main(string[] args)
        {
            new ProbeStandIn(args[0], args.Length > 1 ? byte.Parse(args[1]) : (byte)1).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the port and answers on a background thread.</summary>
        public void Start()
        {
            _port.Open();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                // Address, function, start and count, then a write's byte count, values and CRC, or a read's CRC
                var frame = Receive(7);
                frame.AddRange(Receive(frame[1] == 0x10 ? frame[6] + 2 : 1));
                if (Crc(frame) != 0 || frame[0] != _address)
                    continue;

                int start = frame[2] << 8 | frame[3], count = frame[4] << 8 | frame[5];
                var reply = frame.Take(2).ToList();
                if (frame[1] == 0x03)
                {
                    reply.Add((byte)(count * 2));
                    foreach (var value in Registers.Skip(start).Take(count))
                        reply.AddRange(new[] { (byte)(value >> 8), (byte)value });
                }
                else
                {
                    for (int i = 0; i < count; i++)
                        Registers[start + i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                    reply.AddRange(frame.Skip(2).Take(4));
                }
                var crc = Crc(reply);
                reply.AddRange(new[] { (byte)crc, (byte)(crc >> 8) });
                _port.Write(reply.ToArray(), 0, reply.Count);
            }
        }

        List<byte> Receive(int length)
        {
            var buffer = new byte[length];
            for (int read = 0; read < length; )
                read += _port.Read(buffer, read, length - read);
            return buffer.ToList();
        }

        static ushort Crc(IEnumerable<byte> bytes) =>
            bytes.Aggregate((ushort)0xFFFF, (crc, b) => (ushort)((crc >> 8) ^ CrcTable[(crc ^ b) & 0xFF]));
    }
}
