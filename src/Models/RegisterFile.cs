/*
 * Loads a comma-separated register table into a map from name to address and count; Data stays
 * null until a read fills it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Manager.Models
{
    /// <summary>
    /// The registers of one file, loaded from a table of Name,Address,Count.
    /// </summary>
    public class RegisterFile
    {
        private readonly Dictionary<string, ModbusRegisterInfo> _registers = new Dictionary<string, ModbusRegisterInfo>();

        public RegisterFile(string path)
        {
            // Skip(1) drops the header row.
            foreach (var line in File.ReadLines(path).Skip(1))
            {
                var cells = line.Split(',');
                // A repeated name keeps its last row; a non-numeric cell throws during loading.
                _registers[cells[0]] = new ModbusRegisterInfo { Address = ushort.Parse(cells[1]), Count = ushort.Parse(cells[2]) };
            }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException.
        /// </summary>
        public ModbusRegisterInfo GetModbusRegisterInfo(string name) => _registers[name];
    }
}
