using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// First-use steps: asks whether the phone app is installed, shows the install step if not,
    /// then the connection QR code. Next on the last step hands over to the host window.
    /// </summary>
    public partial class AppConnectTutorial : UserControl
    {
        public event EventHandler Next;

        public AppConnectTutorial()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Skips the app-install step and goes to the QR code step.
        /// </summary>
        public void ClickAppInstalled()
        {
            askGrid.Visibility = installGrid.Visibility = Visibility.Hidden;
            scanGrid.Visibility = Visibility.Visible;
            _ = ConnectAndGenerateQrCode();
        }

        /// <summary>
        /// Shows the connection QR code, generated and cached by the host's QrCodeControl.
        /// </summary>
        public Task ConnectAndGenerateQrCode()
        {
            qrImage.Source = GlobalEvent.CachedQrCode;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Back to the first step.
        /// </summary>
        public void BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            installGrid.Visibility = scanGrid.Visibility = Visibility.Hidden;
            askGrid.Visibility = Visibility.Visible;
        }

        private void BtnInstalled_OnClick(object sender, RoutedEventArgs e)
        {
            ClickAppInstalled();
        }

        private void BtnNotInstalled_OnClick(object sender, RoutedEventArgs e)
        {
            askGrid.Visibility = Visibility.Hidden;
            installGrid.Visibility = Visibility.Visible;
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            Next?.Invoke(this, EventArgs.Empty);
        }
    }
}
