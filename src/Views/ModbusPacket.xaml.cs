using Manager.ViewModels;
using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for ModbusPacket.xaml
    /// </summary>
    public partial class ModbusPacket : Window
    {
        /// <summary>
        /// A separate Window, so callers must open it and own its lifetime.
        /// </summary>
        public ModbusPacket()
        {
            InitializeComponent();
        }
    }
}
