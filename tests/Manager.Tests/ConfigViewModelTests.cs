using System.Collections.Generic;

using Manager.Models;
using Manager.Operations;
using Manager.ViewModels;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Manager.Tests
{
    /// <summary>
    /// The program composed once, as MainWindow composes it: the Mediator is process-wide.
    /// </summary>
    public static class Program
    {
        public static readonly MainProbe Probe = new MainProbe();
        public static readonly ConfigViewModel Config = new ConfigViewModel(Probe);
        public static readonly List<Dictionary<string, string>> Errors = new List<Dictionary<string, string>>();
        public static readonly List<Dictionary<string, dynamic>> Sent = new List<Dictionary<string, dynamic>>();

        static Program()
        {
            Mediator.Register("LogError", e => Errors.Add((Dictionary<string, string>)e));
            Mediator.Register("ModbusCommsTx", p => Sent.Add((Dictionary<string, dynamic>)p));
        }
    }

    public class ConfigViewModelTests
    {
        [Fact]
        public void SavesBelowAdminPopUpAnErrorAndSendNothing()
        {
            Manager.Models.Probe.Access = RegisterAccess.User;
            foreach (var save in new[] { Program.Config.SaveGeneralRegistersCommand, Program.Config.SaveModbusRegistersCommand })
            {
                Program.Errors.Clear();
                Program.Sent.Clear();
                save.Execute(null);
                Assert.Equal("True", Assert.Single(Program.Errors)["PopUp"]);
                Assert.Empty(Program.Sent);
            }
        }
    }
}
