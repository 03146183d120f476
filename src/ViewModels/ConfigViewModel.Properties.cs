/*
 * Holds the Settings window's fields and refills them from register bytes read through the comms
 * layer. Names come from the Unit file as ASCII with each word's bytes swapped. Serial settings
 * come from the Configuration file as big-endian numbers that index a list after a per-register
 * offset is subtracted. For example, Baud_Rate 2 with offset 0 selects "38400".
 */
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CommunityToolkit.Mvvm.ComponentModel;

using Manager.Models;

using Language = Manager.Resources.Languages.Language;

namespace Manager.ViewModels
{
    /// <summary>
    /// The probe's names and Modbus settings as the Settings window shows them.
    /// </summary>
    public partial class ConfigViewModel
    {
        /// <summary>
        /// The same instance is given to CommsViewModel by MainWindow, so both see the same
        /// register data.
        /// </summary>
        private readonly MainProbe _probe;

        [ObservableProperty] private string appName = "";
        [ObservableProperty] private string deviceName = "";
        /// <summary>
        /// These stay null until an update finds a valid value or the user picks one.
        /// </summary>
        [ObservableProperty] private string selectedBaudRate;
        [ObservableProperty] private string selectedStopBit;
        [ObservableProperty] private string selectedDataBits;
        [ObservableProperty] private string selectedParity;
        [ObservableProperty] private string selectedModbusAddress;

        /// <summary>
        /// List order is the register encoding, so reordering or inserting entries changes what
        /// each stored value means.
        /// </summary>
        public List<string> BaudRates { get; } = new List<string> { "9600", "19200", "38400", "57600", "115200" };
        public List<string> StopBits { get; } = new List<string> { "1", "2" };
        public List<string> DataBits { get; } = new List<string> { "7", "8" };
        public List<string> Parity { get; } = new List<string> { "None", "Odd", "Even" };

        public ConfigViewModel(MainProbe probe)
        {
            _probe = probe;
        }

        /// <summary>
        /// Returns -1 when the value is null or not in the list.
        /// </summary>
        public static int GetParameterIndex(List<string> list, string value) => list.IndexOf(value);

        /// <summary>
        /// Fills the fields from the bytes last read, undoing the saves. A register never read, or a
        /// value outside its list, leaves its field as it is.
        /// </summary>
        public void ConfigViewModelUpdateGUI(object obj)
        {
            // Looking up a register name that is missing from its file throws, which stops the
            // rest of the update.
            var unit = _probe.Files[Language.Unit];
            var config = _probe.Files[Language.Configuration];
            AppName = BytesToName(unit.GetModbusRegisterInfo("Application_Name").Data) ?? AppName;
            DeviceName = BytesToName(unit.GetModbusRegisterInfo("Device_Name").Data) ?? DeviceName;
            SelectedBaudRate = ListEntry(BaudRates, config.GetModbusRegisterInfo("Baud_Rate"), 0) ?? SelectedBaudRate;
            // Offset 1 means a register value of 2 selects index 1, which is "2".
            SelectedStopBit = ListEntry(StopBits, config.GetModbusRegisterInfo("Stop_Bits"), 1) ?? SelectedStopBit;
            // Offset 7 means a register value of 8 selects index 1, which is "8".
            SelectedDataBits = ListEntry(DataBits, config.GetModbusRegisterInfo("Data_Bits"), 7) ?? SelectedDataBits;
            SelectedParity = ListEntry(Parity, config.GetModbusRegisterInfo("Parity"), 0) ?? SelectedParity;
            var address = config.GetModbusRegisterInfo("Modbus_Server_Address").Data;
            if (address != null)
                SelectedModbusAddress = BinaryPrimitives.ReadInt16BigEndian(address).ToString();
        }

        // Swaps the two bytes of each word back and drops the trailing zeros; null if never read
        public static string BytesToName(byte[] data)
        {
            if (data == null)
                return null;
            var bytes = (byte[])data.Clone();
            // With an odd length the last byte stays where it is. For example, 'e','D','v','i'
            // becomes "Devi".
            for (int i = 0; i + 1 < bytes.Length; i += 2)
                (bytes[i], bytes[i + 1]) = (bytes[i + 1], bytes[i]);
            // Only trailing zero padding is removed; zeros inside the name remain.
            return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }

        private static string ListEntry(List<string> list, ModbusRegisterInfo register, int offset) =>
            register.Data == null ? null : list.ElementAtOrDefault(BinaryPrimitives.ReadUInt16BigEndian(register.Data) - offset);
    }
}
