/*
 * Builds one MainProbe, hands it to both view models, and logs errors sent through the mediator.
 * The comms view model becomes the window's data context. The config view model is kept as a field
 * so that every Settings window opens on the same instance and keeps its field values between
 * openings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using Manager.Models;
using Manager.ViewModels;
using Manager.Views;

using Mediator = Manager.Operations.Mediator;

namespace Manager
{
    /// <summary>
    /// Composes the program: one MainProbe shared by the view models, the error log and the screens.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ConfigViewModel _config;

        public MainWindow()
        {
            InitializeComponent();
            // Registered before the view models are created, so LogError already has a handler
            // when any of them publishes it.
            Mediator.Register("LogError", LogError);
            var probe = new MainProbe();
            DataContext = new CommsViewModel(probe);
            _config = new ConfigViewModel(probe);
        }

        void LogError(object obj)
        {
            var error = (Dictionary<string, string>)obj;
            Trace.WriteLine(string.Join(", ", error));
            // Only the presence of the PopUp key shows the box, whatever its value; the Error and
            // Source keys must then exist.
            if (error.ContainsKey("PopUp"))
                MessageBox.Show(this, error["Error"], error["Source"], MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void OpenSettings(object sender, RoutedEventArgs e) => new Settings { Owner = this, DataContext = _config }.Show();

        void OpenMeasurementOptions(object sender, RoutedEventArgs e) => new MeasurementOptions { Owner = this }.Show();

        void OpenModbusPacket(object sender, RoutedEventArgs e) => new ModbusPacket { Owner = this }.Show();
    }
}
