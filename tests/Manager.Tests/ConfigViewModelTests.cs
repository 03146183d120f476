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

using StandIn = ProbeStandIn.ProbeStandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Manager.Tests
{
    /// <summary>
    /// The program composed once, as MainWindow composes it (the Mediator is process-wide), and
    /// connected over a socat pty pair to the probe stand-in.
    /// </summary>
    public static class Composition
    {
        public static readonly MainProbe Probe = new MainProbe();
        public static readonly CommsViewModel Comms = new CommsViewModel(Probe);
        public static readonly ConfigViewModel Config = new ConfigViewModel(Probe);
        public static readonly List<Dictionary<string, string>> Errors = new List<Dictionary<string, string>>();
        public static readonly List<object> Sent = new List<object>();
        public static readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public static readonly StandIn Device = new StandIn(Path.Combine(Folder, "probe"));

        static Composition()
        {
            Mediator.Register("LogError", errors => Errors.Add((Dictionary<string, string>)errors));
            Mediator.Register("ModbusCommsTx", Sent.Add);
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Folder}/probe pty,raw,echo=0,link={Folder}/manager")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => socat.Kill();
            SpinWait.SpinUntil(() => File.Exists(Folder + "/probe") && File.Exists(Folder + "/manager"), 5000);
            Device.Start();
            Comms.Port.PortName = Folder + "/manager";
        }

    }

    public class ConfigViewModelTests
    {
        readonly ConfigViewModel config = Composition.Config;
        readonly CommsViewModel comms = Composition.Comms;
        readonly ushort[] registers = Composition.Device.Registers;

        static ushort Name(string name) => Composition.Probe.Files["Unit"].GetModbusRegisterInfo(name).Address;
        static ushort Setting(string name) => Composition.Probe.Files["Configuration"].GetModbusRegisterInfo(name).Address;

        public ConfigViewModelTests()
        {
            Composition.Errors.Clear();
            Composition.Sent.Clear();
            comms.ServerAddress = 1;
            if (!comms.Port.IsOpen)
                comms.ConnectCommand.Execute(null);
        }

        [Fact]
        public void LoadNamesSwapsTheBytesOfEachWordBackAndShowsTheDeviceNameOnTheToolbar()
        {
            new ushort[] { 0x7250, 0x626F, 0x3165, 0, 0, 0, 0, 0 }.CopyTo(registers, Name("Application_Name"));
            new ushort[] { 0x4142, 0x0043, 0, 0, 0, 0, 0, 0 }.CopyTo(registers, Name("Device_Name"));

            config.LoadGeneralRegistersCommand.Execute(null);

            Assert.Empty(Composition.Errors);
            Assert.Equal("Probe1", config.AppName);
            Assert.Equal("BAC", config.DeviceName);
            Assert.Equal("BAC", comms.DeviceName);
        }

        [Fact]
        public void SaveNamesAsAdminWritesSwappedWordsCutAt16BytesAndReadsThemBack()
        {
            var accessCode = Setting("Access_Code");
            Array.Fill(registers, (ushort)0xFFFF, accessCode, 10);
            comms.Access = RegisterAccess.Admin;
            config.AppName = "Probe1";
            config.DeviceName = "ABCDEFGHIJKLMNOPQR";

            config.SaveGeneralRegistersCommand.Execute(null);

            Assert.Equal(new ushort[10], registers.Skip(accessCode).Take(10));
            Assert.Equal(new ushort[] { 0x7250, 0x626F, 0x3165, 0, 0, 0, 0, 0 }, registers.Skip(Name("Application_Name")).Take(8));
            Assert.Equal(new ushort[] { 0x4241, 0x4443, 0x4645, 0x4847, 0x4A49, 0x4C4B, 0x4E4D, 0x504F }, registers.Skip(Name("Device_Name")).Take(8));
            Assert.Equal("Probe1", config.AppName);
            Assert.Equal("ABCDEFGHIJKLMNOP", config.DeviceName);
        }

        [Fact]
        public void LoadModbusSettingsTurnsIndexesAndOffsetsIntoSelections()
        {
            registers[Setting("Baud_Rate")] = 2;
            registers[Setting("Stop_Bits")] = 2;
            registers[Setting("Data_Bits")] = 8;
            registers[Setting("Parity")] = 2;
            registers[Setting("Modbus_Server_Address")] = 17;

            config.LoadModbusRegistersCommand.Execute(null);

            Assert.Empty(Composition.Errors);
            Assert.Equal(new[] { "38400", "2", "8", "Even", "17" },
                new[] { config.SelectedBaudRate, config.SelectedStopBit, config.SelectedDataBits, config.SelectedParity, config.SelectedModbusAddress });
        }

        [Fact]
        public void SaveModbusSettingsAsAdminWritesEachRegisterRebootsAndDisconnects()
        {
            comms.Access = RegisterAccess.Admin;
            config.SelectedBaudRate = "115200";
            config.SelectedStopBit = "1";
            config.SelectedDataBits = "7";
            config.SelectedParity = "Odd";
            config.SelectedModbusAddress = "9";

            config.SaveModbusRegistersCommand.Execute(null);

            Assert.Equal(new ushort[] { 4, 1, 7, 1, 9, 0x5678, 1 },
                new[] { "Baud_Rate", "Stop_Bits", "Data_Bits", "Parity", "Modbus_Server_Address", "Access_Code", "Reboot_Product" }
                    .Select(name => registers[Setting(name)]));
            Assert.False(comms.Port.IsOpen);
        }

        [Fact]
        public void SavesBelowAdminPopUpAnErrorAndSendNothing()
        {
            comms.Access = RegisterAccess.User;

            config.SaveGeneralRegistersCommand.Execute(null);
            config.SaveModbusRegistersCommand.Execute(null);

            Assert.All(Composition.Errors, error => Assert.Equal("True", error["PopUp"]));
            Assert.Equal(2, Composition.Errors.Count);
            Assert.Empty(Composition.Sent);
        }

        [Fact]
        public void ConnectAndLoadsThatFailLogTheirOwnErrorsAndLeaveTheFields()
        {
            config.AppName = "Kept";
            config.SelectedBaudRate = "9600";
            comms.DisconnectCommand.Execute(null);
            comms.Port.PortName = Composition.Folder + "/none";
            comms.ConnectCommand.Execute(null);
            config.LoadGeneralRegistersCommand.Execute(null);
            comms.Port.PortName = Composition.Folder + "/manager";
            comms.ConnectCommand.Execute(null);
            comms.ServerAddress = 9;
            config.LoadModbusRegistersCommand.Execute(null);

            Assert.Equal("True", Composition.Errors[0]["PopUp"]);
            Assert.Equal(new[] { "NotConnected", "NoReply" }, Composition.Errors.Skip(1).Select(error => error["Error"]));
            Assert.Equal("Kept", config.AppName);
            Assert.Equal("9600", config.SelectedBaudRate);
        }

        [Fact]
        public void Crc16OfAKnownFrame()
        {
            Assert.Equal(0xCDC5, CommsViewModel.Crc16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }));
        }
    }
}
