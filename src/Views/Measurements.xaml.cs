/*
 * Code-behind for a WPF user control whose constructor only builds the layout declared in its
 * XAML.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows;
using System.Windows.Controls;
using Manager.ViewModels;

namespace Manager.Views
{
    /// <summary>
    /// Interaction logic for Measurements.xaml
    /// </summary>
    public partial class Measurements : UserControl
    {
        public Measurements()
        {
            // Creates the elements declared in the XAML; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
