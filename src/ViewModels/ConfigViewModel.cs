/*
 * Reads and writes a probe's name and serial-link settings over Modbus by building request
 * dictionaries (ControlChar, Register, optional Payload) and publishing them, one register at a
 * time, on the Mediator's "ModbusCommsTx" channel. The load commands read holding registers in a
 * fixed order, stop at the first read for which Probe.MsgRxd is false and log it, and refresh the
 * screen only when every read succeeded. The save commands first reject any access level below
 * admin, then write Access_Code, then send each value with its bytes reordered for the device.
 * Saving the names ends by reading them back; saving the link settings ends with a reboot write
 * and a forced disconnect.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;

using System.Timers;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using Manager.Models;

using Mediator = Manager.Operations.Mediator;
using Language = Manager.Resources.Languages.Language;

namespace Manager.ViewModels
{
    /// <summary>
    /// Handles the setup of the communication protocol used to talk to the device hosting the MainProbe.
    /// </summary>
    public partial class ConfigViewModel : ViewModelBase
    {
        [RelayCommand]
        void LoadGeneralRegisters()
        {
            Trace.WriteLine("LoadGeneralRegisters");
            // Load Application and Device names
            var regs = new List<string>()
            {
                { "Application_Name" },
                { "Device_Name" },
            };
            foreach (var reg in regs)
            {
                // Both names are looked up in the Language.Unit register file, whereas Access_Code
                // and the serial settings come from Language.Configuration.
                var param = new Dictionary<string, dynamic>
                {
                    { "ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER },
                    { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo(reg) }
                };

                Mediator.Publish("ModbusCommsTx", param);

                // MsgRxd is read straight after Publish returns, so this check depends on the
                // ModbusCommsTx handler having finished the exchange by then; a failed
                // Application_Name read means Device_Name is never requested.
                if (Probe.MsgRxd == false)
                {
                    var errors = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() }
                    };
                    Mediator.Publish("LogError", errors);
                    // Returning here skips both screen refreshes below, so nothing is redrawn
                    // after a partial read.
                    return;
                }
            }

            // Update Screen after data loaded from DAQ
            ConfigViewModelUpdateGUI(null);

            // Update Communications Screeen
            Mediator.Publish("CommsViewModelUpdateGUI", null);
        }

        /// <summary>
        /// Writes the application and device names to the probe and reads them back
        /// </summary>
        [RelayCommand]
        void SaveGeneralRegisters()
        {
            // This buffer is the Access_Code payload sent below and is then reused to hold each
            // name's bytes inside the loop.
            byte[] data = new byte[20];

            // The comparison relies on the ordering of RegisterAccess, so every level ordered
            // below Admin is rejected before anything is sent; the error carries a PopUp entry set
            // to True along with the message.
            if (Probe.Access < RegisterAccess.Admin)
            {
                Trace.WriteLine("Incorrect Access Level.");
                var pass = new Dictionary<string, string>
                {
                    { "Source", "Config" },
                    { "Object", "Probe" },
                    { "Error", "Incorrect Access Level. Please log into admin mode." },
                    { "PopUp", "True" },
                };
                Mediator.Publish("LogError", pass);
                return;
            }

            Array.Reverse(data);
            var param = new Dictionary<string, dynamic>
            {
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Access_Code") }
            };
            param.Add("Payload", data);
            // Access_Code is written before either name, and none of the writes in this method is
            // followed by a check of Probe.MsgRxd.
            Mediator.Publish("ModbusCommsTx", param);

            var regs = new List<string>()
            {
                { "Application_Name" },
                { "Device_Name" },
            };

            foreach (var reg in regs)
            {
                switch(reg)
                {
                    case "Device_Name":
                        // Encoding.ASCII turns any character outside ASCII into '?', so the stored
                        // name can differ from the text the user typed.
                        data = System.Text.Encoding.ASCII.GetBytes(DeviceName);
                        break;
                    case "Application_Name":
                        data = System.Text.Encoding.ASCII.GetBytes(AppName);
                        break;
                }
                // Names longer than 16 bytes are cut to 16 and shorter ones are padded with zero
                // bytes, so each name always fills exactly eight 16-bit registers.
                Array.Resize(ref data, 16);

                // Reversing the eight shorts and then the sixteen bytes nets out to swapping the
                // two bytes inside each pair while keeping the pair order: "ABCD" becomes B A D C
                // followed by 12 zero bytes.
                short[] shortArray = new short[data.Length / 2];

                // converting byte array to short array elements  
                Buffer.BlockCopy(data, 0, shortArray, 0, data.Length);

                // Array.Reverse() method  
                Array.Reverse(shortArray);

                // Converting short array to byte array elements  
                Buffer.BlockCopy(shortArray, 0, data, 0, data.Length);
                Array.Reverse(data);

                Trace.WriteLine($"{reg} - {data}");
                param = new Dictionary<string, dynamic>
                {
                    { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                    { "Register", _probe.Files[Language.Unit].GetModbusRegisterInfo(reg) }
                };
                param.Add("Payload", data);
                Mediator.Publish("ModbusCommsTx", param);
            }

            // Read the names back from the device
            LoadGeneralRegisters();
        }

        /// <summary>
        /// Reads the five serial settings in the order listed; like the general load it stops at
        /// the first unanswered read, but it refreshes only this screen and not the communications
        /// one.
        /// </summary>
        [RelayCommand]
        void LoadModbusRegisters()
        {
            Trace.WriteLine("User Interaction - LoadModbusRegisters");
            // Load Modbus communication settings
            var regs = new List<string>()
            {
                { "Baud_Rate" },
                { "Stop_Bits" },
                { "Data_Bits" },
                { "Parity" },
                { "Modbus_Server_Address" },
            };
            foreach (var reg in regs)
            {
                var param = new Dictionary<string, dynamic>
                {
                    { "ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTER },
                    { "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(reg) }
                };

                Mediator.Publish("ModbusCommsTx", param);

                if (Probe.MsgRxd == false)
                {
                    var errors = new Dictionary<string, string>
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() }
                    };
                    Mediator.Publish("LogError", errors);
                    return;
                }
            }

            // Update Screen after data loaded from DAQ
            ConfigViewModelUpdateGUI(null);
        }

        [RelayCommand]
        void SaveModbusRegisters()
        {
            // Held as an int so that -1 can mark a setting with no usable value; it is cast to
            // short only when the payload is built.
            int data = 0;
            Dictionary<string, dynamic> param;

            if (Probe.Access < RegisterAccess.Admin)
            {
                Trace.WriteLine("Incorrect Access Level.");
                var pass = new Dictionary<string, string>
                {
                    { "Source", "Config" },
                    { "Object", "Probe" },
                    { "Error", "Incorrect Access Level. Please log into admin mode." },
                    { "PopUp", "True" },
                };
                Mediator.Publish("LogError", pass);
                return;
            }

            // Disable the user code
            byte[] code = BitConverter.GetBytes(Int16.Parse("5678", System.Globalization.NumberStyles.HexNumber));
            // Parsing "5678" as hex gives 0x5678; BitConverter yields 78 56 on a little-endian
            // host, and the reverse puts it on the wire as 56 78.
            Array.Reverse(code);
            param = new Dictionary<string, dynamic>
            {
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Access_Code") }
            };
            param.Add("Payload", code);
            Mediator.Publish("ModbusCommsTx", param);

            var regs = new List<string>()
            {
                { "Baud_Rate" },
                { "Stop_Bits" },
                { "Data_Bits" },
                { "Parity" },
                { "Modbus_Server_Address" },
            };

            foreach (var reg in regs)
            {
                // Assign the value to the variable and convert to bytes for writing
                switch (reg)
                {
                    // Convert from text to values for the write command
                    case "Baud_Rate":
                        data = GetParameterIndex(BaudRates, SelectedBaudRate);
                        // The code treats -1 from GetParameterIndex as no usable selection;
                        // continue skips only this register's write, and the remaining settings
                        // are still sent.
                        if (data == -1)
                            continue;
                        break;

                    case "Stop_Bits":
                        data = GetParameterIndex(StopBits, SelectedStopBit);
                        if (data == -1)
                            continue;
                        // For example, index 0 in StopBits is written as 1 and index 1 as 2.
                        data++;                                                 // Add 1 to the stop bits to map to register memory
                        break;

                    case "Data_Bits":
                        data = GetParameterIndex(DataBits, SelectedDataBits);
                        if (data == -1)
                            continue;
                        // For example, index 0 in DataBits is written as 7 and index 1 as 8.
                        data += 7;                                              // Add 7 to the data bits to map to register memory
                        break;

                    case "Parity":
                        data = GetParameterIndex(Parity, SelectedParity);
                        if (data == -1)
                            continue;
                        break;

                    case "Modbus_Server_Address":
                        // Empty or non-numeric text, or a value outside -32768..32767, gives -1,
                        // which skips this register as the lists above do; the reboot is still sent.
                        data = Int16.TryParse(SelectedModbusAddress, out short address) ? address : -1;
                        // A typed address of -1 is skipped too, because it cannot be told apart
                        // from the failed-parse marker.
                        if (data == -1)
                            continue;
                        break;
                }

                // The value is sent high byte first, so 9 is sent as 00 09.
                code = BitConverter.GetBytes((short)data);
                Array.Reverse(code);

                Trace.WriteLine($"{reg} - {data}");
                param = new Dictionary<string, dynamic>
                {
                    { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                    { "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo(reg) }
                };
                param.Add("Payload", code);
                // Each setting goes out as its own write request, straight after the previous one,
                // with no check of Probe.MsgRxd in between.
                Mediator.Publish("ModbusCommsTx", param);
            }

            // Write 1 to reboot if any of these values have changed
            param = new Dictionary<string, dynamic>
            {
                { "ControlChar", MainProbe.ModbusControlChars.WRITE_HOLDING_REGISTER },
                { "Register", _probe.Files[Language.Configuration].GetModbusRegisterInfo("Reboot_Product") }
            };
            // 1 << 8 is 256, whose little-endian bytes are 00 01, which is the value 1 sent high
            // byte first.
            param.Add("Payload", BitConverter.GetBytes((short)(1 << 8)));   // Shifted as the BitConverter swaps it to the incorrect Endianness
            // The reboot request is sent even when every setting was skipped, and the same
            // dictionary is then passed as the argument of ForceDisconnect.
            Mediator.Publish("ModbusCommsTx", param);

            // Force a disconnect
            Mediator.Publish("ForceDisconnect", param);
        }
    }
}
