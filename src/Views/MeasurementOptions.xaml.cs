using System.Windows;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for MeasurementOptions.xaml
    /// </summary>
    public partial class MeasurementOptions : Window
    {
        /// <summary>
        /// A Window rather than a UserControl, so callers must show and close it themselves.
        /// </summary>
        public MeasurementOptions()
        {
            InitializeComponent();
        }
    }
}
