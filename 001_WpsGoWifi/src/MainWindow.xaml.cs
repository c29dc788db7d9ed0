using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using WpsGoWifi.Connect;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;
using WpsGoWifi.Win;

namespace WpsGoWifi
{
    /// <summary>
    /// The main window. Closing it ends the program.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The SDK adds PPUpdate below it; this whole folder is deleted when there is no update.
        /// </summary>
        private static readonly string UpdateDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SollaNo\Ai VoiceWriter\Update\");

        /// <summary>
        /// True: the connect window opens once this window is loaded.
        /// </summary>
        private readonly bool openConnect;
        private readonly SollanoUpdate update = new SollanoUpdate();
        private uint leaveMiniMsg;
        private HwndSource hSource;
        private DictionaryWindow dictionaryWindow;

        public MainWindow(bool openConnect)
        {
            InitializeComponent();
            this.openConnect = openConnect;
            Title = Properties.Resources.TitleMessage;
            labelVersion.Content = SystemInfo.GetVersionInfo();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            leaveMiniMsg = Win32.RegisterLeaveMiniMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            update.RunUpdate(AppDomain.CurrentDomain.BaseDirectory, UpdateDirectory, Update_OnReady);

            if (openConnect)
                OpenConnectWindow();
        }

        /// <summary>
        /// Called from the update SDK's thread.
        /// </summary>
        private void Update_OnReady(string releaseNote, string setupFilePath, string version)
        {
            Dispatcher.Invoke(() => new SollaNoUpdateDlg(releaseNote, setupFilePath, version) { Owner = this }.Show());
        }

        /// <summary>
        /// A second copy broadcasts the leave-mini message before it exits; this copy then comes
        /// back to the front.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != 0 && msg == leaveMiniMsg)
            {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Got leave-mini message, restoring main window.");
                Show();
                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// On success the window has saved the pen's scan language in Settings.LastScanLang.
        /// </summary>
        private void OpenConnectWindow()
        {
            var connectWindow = new QrCodeConnectWindow { Owner = this };
            connectWindow.ShowDialog();
            Logger.WriteLog("Startup", LOG_LEVEL.LL_NORMAL_LOG, "Connect window closed, Success=" + connectWindow.Success);
        }

        private void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            OpenConnectWindow();
        }

        /// <summary>
        /// One dictionary at a time, looking words up from the pen's scan language; clicking again
        /// brings it back with the current scan language.
        /// </summary>
        private void BtnDictionary_OnClick(object sender, RoutedEventArgs e)
        {
            string scanLang = Properties.Settings.Default.LastScanLang;
            if (dictionaryWindow == null)
            {
                dictionaryWindow = new DictionaryWindow(null, scanLang, null);
                dictionaryWindow.Closed += (s, a) => dictionaryWindow = null;
                dictionaryWindow.Show();
            }
            else
            {
                dictionaryWindow.SetSourceLanguage(scanLang);
                dictionaryWindow.Activate();
            }
        }

        private void BtnAiAssistant_OnClick(object sender, RoutedEventArgs e)
        {
            Utility.LaunchAiAssistant();
        }

        private void BtnSupportMail_OnClick(object sender, RoutedEventArgs e)
        {
            string error = MailToUtility.SendSupportMail(true);
            if (!string.IsNullOrEmpty(error))
                MessageBox.Show(this, error, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            update.Abort();
            WpsGoClient.Close(true);
            Properties.Settings.Default.Save();
            hSource?.RemoveHook(WndProc);
            GlobalEvent.RaiseCloseApp();
            GlobalEvent.RaiseFreeMutex();
        }
    }
}
