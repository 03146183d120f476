using System.Windows;
using System.Windows.Controls;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Home.xaml
    /// </summary>
    public partial class Home : UserControl
    {
        /// <summary>
        /// Only InitializeComponent runs here, so the XAML defines all content and bindings.
        /// </summary>
        public Home()
        {
            InitializeComponent();
        }
    }
}
