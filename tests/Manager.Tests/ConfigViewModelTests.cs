using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Manager.Models;
using Manager.Operations;
using Manager.ViewModels;

using Xunit;

namespace Manager.Tests
{
    // Composed once, as MainWindow does (the Mediator is process-wide), and linked to the stand-in by socat
    public class ConfigViewModelTests
    {
        /// <summary>
        /// Static, so every test shares one probe, both view models and one socat link. The
        /// constructor resets what carries over.
        /// </summary>
        static readonly MainProbe probe = new MainProbe();
        static readonly CommsViewModel comms = new CommsViewModel(probe);
        static readonly ConfigViewModel config = new ConfigViewModel(probe);
        static readonly List<Dictionary<string, string>> errors = new List<Dictionary<string, string>>();
        static readonly List<object> sent = new List<object>();
        static readonly string folder = Directory.CreateTempSubdirectory().FullName;
        static readonly ProbeStandIn.ProbeStandIn device = new ProbeStandIn.ProbeStandIn(folder + "/probe");
        static readonly ushort[] registers = device.Registers;

        static ConfigViewModelTests()
        {
            // Collects what MainWindow.LogError would receive.
            Mediator.Register("LogError", error => errors.Add((Dictionary<string, string>)error));
            // Records each request, so a refused save can be shown to send nothing.
            Mediator.Register("ModbusCommsTx", sent.Add);
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={folder}/probe pty,raw,echo=0,link={folder}/manager") { RedirectStandardError = true });
            // socat outlives the tests unless it is killed at exit.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => socat.Kill();
            // Waits up to 5 seconds for socat to create both links.
            SpinWait.SpinUntil(() => File.Exists(folder + "/probe") && File.Exists(folder + "/manager"), 5000);
            device.Start();
            comms.Port.PortName = folder + "/manager";
        }

        public ConfigViewModelTests()
        {
            // Each test starts with empty logs, server address 1 and an open port.
            errors.Clear();
            sent.Clear();
            comms.ServerAddress = 1;
            if (!comms.Port.IsOpen)
                comms.ConnectCommand.Execute(null);
        }

        static ushort Address(string file, string name) => probe.Files[file].GetModbusRegisterInfo(name).Address;

        [Fact]
        public void LoadNamesSwapsTheBytesOfEachWordBackAndShowsTheDeviceNameOnTheToolbar()
        {
            // Each word holds two characters, low byte first: 0x7250 reads as "Pr", and the three
            // words give "Probe1".
            new ushort[] { 0x7250, 0x626F, 0x3165, 0 }.CopyTo(registers, Address("Unit", "Application_Name"));
            new ushort[] { 0x4142, 0x0043, 0 }.CopyTo(registers, Address("Unit", "Device_Name"));

            config.LoadGeneralRegistersCommand.Execute(null);

            Assert.Empty(errors);
            Assert.Equal(("Probe1", "BAC", "BAC"), (config.AppName, config.DeviceName, comms.DeviceName));
        }

        [Fact]
        public void SaveNamesAsAdminWritesSwappedWordsCutAt16BytesAndReadsThemBack()
        {
            comms.Access = RegisterAccess.Admin;
            config.AppName = "Probe1";
            config.DeviceName = "ABCDEFGHIJKLMNOPQR";

            config.SaveGeneralRegistersCommand.Execute(null);

            // Names are cut at 16 bytes, which is 8 registers, so the 18-character device name
            // loses "QR".
            Assert.Equal(new ushort[] { 0x7250, 0x626F, 0x3165, 0, 0, 0, 0, 0 }, registers.Skip(Address("Unit", "Application_Name")).Take(8));
            Assert.Equal(new ushort[] { 0x4241, 0x4443, 0x4645, 0x4847, 0x4A49, 0x4C4B, 0x4E4D, 0x504F }, registers.Skip(Address("Unit", "Device_Name")).Take(8));
            Assert.Equal(("Probe1", "ABCDEFGHIJKLMNOP"), (config.AppName, config.DeviceName));
        }

        static readonly string[] settings = { "Baud_Rate", "Stop_Bits", "Data_Bits", "Parity", "Modbus_Server_Address", "Access_Code", "Reboot_Product" };

        [Fact]
        public void LoadModbusSettingsTurnsIndexesAndOffsetsIntoSelections()
        {
            // Zip stops after five values, leaving Access_Code and Reboot_Product alone. Stop_Bits
            // 2 minus 1 is index 1, "2", and Parity 2 is "Even".
            foreach (var (name, value) in settings.Zip(new ushort[] { 2, 2, 8, 2, 17 }))
                registers[Address("Configuration", name)] = value;

            config.LoadModbusRegistersCommand.Execute(null);

            Assert.Empty(errors);
            Assert.Equal(("38400", "2", "8", "Even", "17"),
                (config.SelectedBaudRate, config.SelectedStopBit, config.SelectedDataBits, config.SelectedParity, config.SelectedModbusAddress));
        }

        [Fact]
        public void SaveModbusSettingsAsAdminWritesEachRegisterRebootsAndDisconnects()
        {
            comms.Access = RegisterAccess.Admin;
            (config.SelectedBaudRate, config.SelectedStopBit, config.SelectedDataBits, config.SelectedParity, config.SelectedModbusAddress) =
                ("115200", "1", "7", "Odd", "9");

            config.SaveModbusRegistersCommand.Execute(null);

            // 115200 is index 4 and Odd is index 1, while stop and data bits go as numbers. The
            // save also leaves 0x5678 in Access_Code and 1 in Reboot_Product.
            Assert.Equal(new ushort[] { 4, 1, 7, 1, 9, 0x5678, 1 }, settings.Select(name => registers[Address("Configuration", name)]));
            Assert.False(comms.Port.IsOpen);
        }

        [Fact]
        public void SaveModbusSettingsWithNoServerAddressSkipsItAndStillReboots()
        {
            comms.Access = RegisterAccess.Admin;
            config.SelectedModbusAddress = "";
            // Cleared, so the assert shows that this save set it.
            registers[Address("Configuration", "Reboot_Product")] = 0;

            config.SaveModbusRegistersCommand.Execute(null);

            Assert.Equal(1, registers[Address("Configuration", "Reboot_Product")]);
        }

        [Fact]
        public void SavesBelowAdminPopUpAnErrorAndSendNothing()
        {
            comms.Access = RegisterAccess.User;

            config.SaveGeneralRegistersCommand.Execute(null);
            config.SaveModbusRegistersCommand.Execute(null);

            // Both refusals pop up, and neither request reaches the Mediator.
            Assert.Equal(new[] { "True", "True" }, errors.Select(error => error["PopUp"]));
            Assert.Empty(sent);
        }

        [Fact]
        public void ConnectAndLoadsThatFailLogTheirOwnErrorsAndLeaveTheFields()
        {
            (config.AppName, config.SelectedBaudRate) = ("Kept", "9600");
            comms.DisconnectCommand.Execute(null);
            // A path with no port behind it, so Connect logs the pop-up error and the next load
            // finds the port closed.
            comms.Port.PortName = folder + "/none";
            comms.ConnectCommand.Execute(null);
            config.LoadGeneralRegistersCommand.Execute(null);
            comms.Port.PortName = folder + "/manager";
            comms.ConnectCommand.Execute(null);
            comms.ServerAddress = 9;
            config.LoadModbusRegistersCommand.Execute(null);

            Assert.Equal("True", errors[0]["PopUp"]);
            Assert.Equal(new[] { "NotConnected", "NoReply" }, errors.Skip(1).Select(error => error["Error"]));
            Assert.Equal(("Kept", "9600"), (config.AppName, config.SelectedBaudRate));
        }

        [Fact]
        public void Crc16OfAKnownFrame()
        {
            // A read of 10 registers from address 0 on server 1.
            Assert.Equal(0xCDC5, CommsViewModel.Crc16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }));
        }
    }
}
