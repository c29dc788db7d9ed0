/*
 * Shows a draggable notice with an information icon and the application title, and when OK is
 * pressed it stores the "hide unplug hint" checkbox in user settings and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Interaction logic for ShutDownMessageBox.xaml
    /// </summary>
    public partial class ShutDownMessageBox : Window
    {
        public ShutDownMessageBox()
        {
            InitializeComponent();

            tbCaption.Text = Properties.Resources.TitleMessage;
            // The caption text block stands in for a title bar, so pressing on it moves the
            // window.
            tbCaption.MouseDown += Window_MouseDown;

            imgInstructionIcon.Source = IconUtilities.GetIcon(MessageBoxImage.Asterisk);
        }

        void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            // A null IsChecked, from an indeterminate checkbox, counts as false, and Save() keeps
            // the choice for later runs.
            Settings.Default.HideUnplugHint = checkHideHint.IsChecked ?? false;
            Settings.Default.Save();
            Close();
        }

        #region Title Area Functions

        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove() only works while the left button is held down, so other buttons are
            // ignored here.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        #endregion
    }
}
