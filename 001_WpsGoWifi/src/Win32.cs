using System;
using System.Runtime.InteropServices;
using WpsGoWifi.Tools;

namespace WpsGoWifi
{
    /// <summary>
    /// Win32 API
    /// </summary>
    internal static class Win32
    {
        internal const string VIATALK2_CLOSE = "VIATALK2_CLOSE";
        internal const string VIATALK2_LEAVE_MINI = "VIATALK2_LEAVE_MINI";

        private const int HWND_BROADCAST = 65535;

        [DllImport("kernel32.dll")]
        internal static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        internal static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        internal static extern bool FreeConsole();

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string msgName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SendNotifyMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Asks the USB key for its serial. Only a found serial is stored in GlobalEvent.UsbSerial.
        /// </summary>
        public static bool FindUsbSerial()
        {
            string serial = DongleHelper.GetUsbSerialNumber();
            if (string.IsNullOrEmpty(serial))
                return false;
            GlobalEvent.UsbSerial = serial;
            return true;
        }

        public static uint RegisterCloseMessage()
        {
            return RegisterWindowMessage(VIATALK2_CLOSE);
        }

        public static uint RegisterLeaveMiniMessage()
        {
            return RegisterWindowMessage(VIATALK2_LEAVE_MINI);
        }

        /// <summary>
        /// Tells the running copy's main window to restore itself.
        /// </summary>
        public static void BroadcastLeaveMini()
        {
            SendNotifyMessage((IntPtr)HWND_BROADCAST, RegisterLeaveMiniMessage(), IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// True only when Network List Manager reports IPv4 or IPv6 internet connectivity.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            ConnectivityStates ct = new NetworkListManagerClass().GetConnectivity();
            return ct.HasFlag(ConnectivityStates.NLM_CONNECTIVITY_IPV4_INTERNET) || ct.HasFlag(ConnectivityStates.NLM_CONNECTIVITY_IPV6_INTERNET);
        }
    }
}
