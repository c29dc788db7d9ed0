/*
 * A dialog window's code-behind. On load it shrinks the window to fit the work area of the monitor
 * it is on. A checkbox click stores the "not show" flag in user settings, and the button closes
 * the dialog with a true result. GetMonitorHeight returns the work-area height in physical pixels,
 * or 0 if any native call fails; Window_Loaded converts that to WPF units with the window's DPI
 * scale.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace TranslationChat
{
    /// <summary>
    /// AiMeetingAssistantWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AiMeetingAssistantWindow : Window
    {
        public AiMeetingAssistantWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            int monHeight = GetMonitorHeight(wih.Handle);

            System.Windows.DpiScale dpiScale = System.Windows.Media.VisualTreeHelper.GetDpi(this);

            // monHeight is in physical pixels, so Height is scaled before comparing. For example,
            // Height 900 at scale 1.5 is 1350 px, which is larger than a 1040 px work area. A
            // result of 0 skips resizing.
            if (monHeight > 0 && (int)(this.Height * dpiScale.DpiScaleY) > monHeight)
            {
                Top = 10;

                // MinHeight is lowered first so the new Height is not clamped by an older, larger
                // MinHeight. It is then raised to the new height, for example 1040 / 1.5 - 10 ≈
                // 683, with 100 as the floor.
                MinHeight = 100;
                Height = monHeight / dpiScale.DpiScaleY - 10;
                MinHeight = Math.Max(100, Height);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var sbtn = sender as CheckBox;
            if (sbtn != null)
            {
                TranslationChat.Properties.Settings.Default.NotShowAssistantBeginWnd = sbtn.IsChecked ?? false;
                TranslationChat.Properties.Settings.Default.Save();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private static int GetMonitorHeight(IntPtr handle)
        {
            if (Win32.GetWindowRect(handle, out var rect))
            {
                // The monitor is chosen from the window's centre point, or the nearest monitor if
                // the centre is off-screen.
                int x = rect.Left + (rect.Right - rect.Left) / 2;
                int y = rect.Top + (rect.Bottom - rect.Top) / 2;

                var monitor = Win32.MonitorFromPoint(new Win32.NativePoint { x = x, y = y }, Win32.MONITOR_DEFAULTTONEAREST);
                if (monitor != IntPtr.Zero)
                {
                    var mi = new Win32.NativeMonitorInfo();
                    if (Win32.GetMonitorInfo(monitor, mi))
                    {
                        // Work is the monitor's work area, which leaves out the taskbar.
                        return mi.Work.Bottom - mi.Work.Top;
                    }
                }
            }

            return 0;
        }
    }
}
