using System.Windows;
using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpdate.xaml
    /// </summary>
    public partial class FirmwareUpdate : UserControl
    {
        /// <summary>
        /// The constructor only builds the XAML tree, so any update logic belongs elsewhere.
        /// </summary>
        public FirmwareUpdate()
        {
            InitializeComponent();
        }
    }
}
