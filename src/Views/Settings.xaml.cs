using System.Windows;
using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// A Window, so callers decide whether it is shown modally.
        /// </summary>
        public Settings()
        {
            InitializeComponent();
        }
    }
}
