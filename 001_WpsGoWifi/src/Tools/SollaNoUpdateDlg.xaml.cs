/*
 * A WPF dialog that offers an already downloaded update. It shows the release notes and a version
 * message, and runs the setup file when Update is clicked. On closing, it saves whether automatic
 * update checks stay on. It subscribes to GlobalEvent.OnCloseApp, so an application-wide close
 * request also closes this window.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Interaction logic for SollaNoUpdateDlg.xaml
    /// </summary>
    public partial class SollaNoUpdateDlg : Window
    {
        readonly string m_SetupFilePath;

        public SollaNoUpdateDlg(string releaseNote, string setupFilePath, string version)
        {
            InitializeComponent();
            m_SetupFilePath = setupFilePath;
            // Setting ContextMenu to null removes the text box's default right-click menu.
            TB_RELEASE_NOTE_CONTENT.ContextMenu = null;
            TB_RELEASE_NOTE_CONTENT.Text = releaseNote;
            // The version sits between two localized resource fragments with single spaces.
            TB_UPDATE_MSG.Text = Properties.Resources.UpdateVersionText1 + " " + version + " " + Properties.Resources.UpdateVersionText2;
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void SollaNoUpdateDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            image1.Source = IconUtilities.GetIcon(MessageBoxImage.Information);
            image3.Source = IconUtilities.GetIcon(MessageBoxImage.Exclamation);
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }

        private void MainWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A checked CB_NEXT_CHECK turns AutoUpdate off. An indeterminate (null) state counts
            // as unchecked, which leaves AutoUpdate on. Save persists the choice for later runs.
            Properties.Settings.Default.AutoUpdate = !CB_NEXT_CHECK.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();
        }

        private void BTN_UPDATE_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = m_SetupFilePath;
                // Shell execution lets Windows start the setup file through its file association.
                // A failure to start it is only logged, and the dialog closes either way.
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.RedirectStandardOutput = false;
                process.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("AutoUpdate", LOG_LEVEL.LL_SERIOUS_ERROR, "Run update installer error: " + ex.Message);
            }
            Close();
        }

        private void BTN_NOT_NOW_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
