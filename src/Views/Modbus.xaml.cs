using System.IO.Ports;

namespace Manager.Views
{
    /// <summary>Provides an interface to send Modbus command.</summary>
    public partial class Modbus
    {
        /// <summary>Initialises a new instance of the <see cref="Modbus"/> class.</summary>
        public Modbus()
        {
            // Loads the XAML; GroupBoxRegister and BackAndForthComms stay null until this runs.
            InitializeComponent();
        }
    }
}
