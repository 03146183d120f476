/*
 * Runs the serial link to the device and the toolbar bound to it. Other code sends register
 * requests through the ModbusCommsTx token, and the mediator runs them synchronously. Each request
 * builds an RTU frame and reads the reply in two steps. The outcome goes to the static Probe
 * state, and read bytes are stored on the register object. Failures to connect are published as
 * LogError messages flagged for a pop-up.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Manager.Models;

using Mediator = Manager.Operations.Mediator;
using Language = Manager.Resources.Languages.Language;

namespace Manager.ViewModels
{
    /// <summary>
    /// The comms toolbar and the Modbus RTU master that talks to the device hosting the MainProbe.
    /// </summary>
    public partial class CommsViewModel : ViewModelBase
    {
        /// <summary>
        /// A silent device makes Port.Read throw TimeoutException after one second, which
        /// ModbusCommsTx reports as NoReply.
        /// </summary>
        public SerialPort Port { get; } = new SerialPort { ReadTimeout = 1000 };

        [ObservableProperty] private byte serverAddress = 1;
        [ObservableProperty] private string deviceName = "";

        public RegisterAccess[] AccessLevels { get; } = Enum.GetValues<RegisterAccess>();

        public RegisterAccess Access
        {
            get => Probe.Access;
            // Writes the static Probe.Access and raises PropertyChanged only when the value
            // actually changes.
            set => SetProperty(Probe.Access, value, access => Probe.Access = access);
        }

        public CommsViewModel(MainProbe probe)
        {
            Mediator.Register("ModbusCommsTx", ModbusCommsTx);
            Mediator.Register("ForceDisconnect", obj => Port.Close());
            // Decodes the bytes last read from Device_Name; if that register was never read,
            // BytesToName gives null.
            Mediator.Register("CommsViewModelUpdateGUI", obj => DeviceName =
                ConfigViewModel.BytesToName(probe.Files[Language.Unit].GetModbusRegisterInfo("Device_Name").Data));
        }

        [RelayCommand]
        void Connect()
        {
            try
            {
                Port.Open();
            }
            catch (Exception e)
            {
                var errors = new Dictionary<string, string>
                {
                    { "Source", "CommsToolbar" },
                    { "Object", Port.PortName },
                    { "Error", e.Message },
                    { "PopUp", "True" },
                };
                Mediator.Publish("LogError", errors);
            }
        }

        [RelayCommand]
        void Disconnect() => Port.Close();

        /// <summary>
        /// One RTU transaction: a read stores the data on the register. Sets Probe.MsgRxd and Probe.ActiveError.
        /// </summary>
        void ModbusCommsTx(object obj)
        {
            var param = (Dictionary<string, dynamic>)obj;
            ModbusRegisterInfo register = param["Register"];
            byte function = (byte)param["ControlChar"];
            byte[] payload = param.ContainsKey("Payload") ? param["Payload"] : null;

            // Cleared first so that every early return leaves it false.
            Probe.MsgRxd = false;
            if (!Port.IsOpen)
            {
                Probe.ActiveError = ProbeError.NotConnected;
                return;
            }

            // Count is in registers: a 4-byte payload gives 2 registers with a byte count of 4,
            // while a read sends register.Count.
            int count = payload == null ? register.Count : payload.Length / 2;
            // The address and count go big-endian: address 0x0102 becomes the bytes 0x01, 0x02.
            var frame = new List<byte> { ServerAddress, function, (byte)(register.Address >> 8), (byte)register.Address, (byte)(count >> 8), (byte)count };
            if (payload != null)
            {
                frame.Add((byte)payload.Length);
                frame.AddRange(payload);
            }
            // The CRC goes low byte first, so 0x1234 is sent as 0x34, 0x12.
            ushort crc = Crc16(frame);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));

            var reply = new List<byte>();
            try
            {
                // Stale bytes are dropped so that the reply read next belongs to this frame.
                Port.DiscardInBuffer();
                Port.Write(frame.ToArray(), 0, frame.Count);
                // Reads the address, the function, and the byte count or exception code. After
                // that, an exception needs 2 more bytes, a read of 2 registers (byte count 4)
                // needs 6, and a write needs 5.
                Receive(reply, 3);
                // An exception reply ends after its code, a read's after its data, a write's after its count
                Receive(reply, (reply[1] & 0x80) != 0 ? 2 : payload == null ? reply[2] + 2 : 5);
            }
            catch (TimeoutException)
            {
                // Bytes read before the timeout are dropped, and the register's Data stays
                // unchanged.
                Probe.ActiveError = ProbeError.NoReply;
                return;
            }

            // The CRC of a whole frame, its own CRC included, is zero
            if (reply[0] != ServerAddress || (reply[1] & 0x7F) != function || Crc16(reply) != 0)
                Probe.ActiveError = ProbeError.BadReply;
            else if (reply[1] != function)
                Probe.ActiveError = ProbeError.ExceptionReply;
            else
            {
                // Copies reply[2] bytes starting at index 3, so a byte count of 4 takes bytes 3 to
                // 6; a write only confirms.
                if (payload == null)
                    register.Data = reply.GetRange(3, reply[2]).ToArray();
                Probe.ActiveError = ProbeError.None;
                Probe.MsgRxd = true;
            }
        }

        void Receive(List<byte> reply, int length)
        {
            var buffer = new byte[length];
            // Port.Read may return fewer bytes than asked for, so it loops until the length is
            // reached or a read times out.
            for (int read = 0; read < length; )
                read += Port.Read(buffer, read, length - read);
            reply.AddRange(buffer);
        }

        /// <summary>
        /// CRC-16/Modbus, sent low byte first.
        /// </summary>
        public static ushort Crc16(IEnumerable<byte> data)
        {
            // 0xA001 is the bit-reversed form of polynomial 0x8005. Each byte is shifted out least
            // significant bit first, starting from 0xFFFF.
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
