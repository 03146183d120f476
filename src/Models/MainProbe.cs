/*
 * Gives the probe's device two register files, each built from a CSV shipped with the program and
 * keyed by a localized name, plus the Modbus function codes for reading and writing holding
 * registers.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Language = Manager.Resources.Languages.Language;

namespace Manager.Models
{
    /// <summary>
    /// The MainProbe and the register files of the device hosting it.
    /// </summary>
    public class MainProbe
    {
        public enum ModbusControlChars : byte
        {
            READ_HOLDING_REGISTER = 0x03,
            WRITE_HOLDING_REGISTER = 0x10,      // Write multiple registers
        }

        /// <summary>
        /// Both files are built when each MainProbe is created.
        /// </summary>
        public Dictionary<string, RegisterFile> Files { get; } = new Dictionary<string, RegisterFile>
        {
            { Language.Unit, new RegisterFile(RegistersPath("Unit.csv")) },
            { Language.Configuration, new RegisterFile(RegistersPath("Configuration.csv")) },
        };

        /// <summary>
        /// Resolves against the application's base directory, so the CSVs are found whatever the
        /// working directory is.
        /// </summary>
        static string RegistersPath(string file) => Path.Combine(AppContext.BaseDirectory, "Resources", "Registers", file);
    }
}
