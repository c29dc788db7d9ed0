/*
 * Native interop declarations and helpers. They find a device serial number, pick a settings
 * folder, broadcast registered window messages, check internet connectivity, and define the
 * structs used for monitor geometry. FindUsbSerial tries the dongle library first, then serial.txt
 * in the working directory, then serial.txt beside the executable, and takes the first non-empty
 * result. GetUsbSavePath prefers a Settings folder on the dongle's drive, falls back to the user's
 * local application data, and creates the folder if needed.
 */
using System;
using System.Runtime.InteropServices;
using WpsGoWifi.Tools;

namespace TranslationChat
{
    /// <summary>
    /// Win32 API
    /// </summary>
    internal class Win32
    {
        // Monitor
        internal const int MONITOR_DEFAULTTONEAREST = 0x00000002;
        internal const int MONITOR_DEFAULTTONULL = 0x00000000;

        /// <summary>
        /// The serial number comes back as an unmanaged pointer, which GetUsbSerialNumber below
        /// copies and frees with Marshal.FreeHGlobal.
        /// </summary>
        [DllImport("DongleHelper.dll", CharSet = CharSet.Ansi)]
        private static extern bool GetUsbSerialNumber(uint dwVid, uint dwPid, string snCheck, out IntPtr snReturn);

        [DllImport("DongleHelper.dll", CharSet = CharSet.Ansi)]
        private static extern bool FindDongleDriveLetter(out char cResult);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern uint RegisterWindowMessage(string msgName);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool GetWindowRect(IntPtr hwnd, out NativeRectangle lpRect);

        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromPoint(NativePoint pt, int flags);

        [DllImport("user32.dll")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, NativeMonitorInfo lpmi);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SendNotifyMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        internal const string VIATALK2_CLOSE = "VIATALK2_CLOSE";
        internal const string TCHAT_RESTORE = "TCHAT_RESTORE";

        private const int HWND_BROADCAST = 65535;

        /// <summary>
        /// A relative "serial.txt" resolves against the current working directory, which can differ
        /// from the application folder checked next.
        /// </summary>
        public static string FindUsbSerial()
        {
            // Dongle
            string serial = GetUsbSerialNumber();
            if (string.IsNullOrEmpty(serial))
            {
                // serial.txt
                serial = ReadSerialText("serial.txt");
                if (string.IsNullOrEmpty(serial))
                {
                    // serial.txt in application folder.
                    string pSerialTextPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serial.txt");
                    serial = ReadSerialText(pSerialTextPath);
                }
                if (string.IsNullOrEmpty(serial) && System.Diagnostics.Debugger.IsAttached)
                {
                    // This value is used only while a debugger is attached; otherwise the result
                    // can be null or empty.
                    serial = "9912345678";//Debug
                }
            }

            return serial;
        }

        private static string ReadSerialText(string txtPath)
        {
            try
            {
                if (System.IO.File.Exists(txtPath))
                {
                    string text = System.IO.File.ReadAllText(txtPath);
                    // Text is accepted only if it starts with "99" and has at least 10 characters,
                    // and only the first 10 are returned. For example, "9900001111\r\n" becomes
                    // "9900001111", with the line break dropped.
                    if (!string.IsNullOrEmpty(text) && text.StartsWith("99") && text.Length >= 10)
                    {
                        return text.Substring(0, 10);
                    }
                }
            }
            catch { }
            // A missing file, unreadable file or rejected content all return null.
            return null;
        }

        private static string GetUsbSerialNumber()
        {
            try
            {
                if (GetUsbSerialNumber(1423, 25479, "99", out IntPtr snPtr) && snPtr != IntPtr.Zero)
                {
                    // The string is copied into managed memory before the native buffer is freed,
                    // so the pointer is not read after release.
                    string result = Marshal.PtrToStringAnsi(snPtr);
                    Marshal.FreeHGlobal(snPtr);
                    return result;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetUsbSavePath()
        {
            try
            {
                string path;
                
                if (FindDongleDriveLetter(out char driveLetter))
                {
                    // For example, drive letter E gives "E:\Settings".
                    path = string.Format(@"{0}:\Settings", driveLetter);
                }
                else
                {
                    path = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = System.IO.Path.Combine(path, @"SollaNo\Ai VoiceWriter\Settings");
                }
                // CreateDirectory also creates any missing parent folders. Any failure in this
                // method returns null.
                if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to retrieve save path. " + ex);
                return null;
            }
        }


        internal static bool Broadcast(uint msg)
        {
            // Sends to every top-level window. SendNotifyMessage does not wait for windows owned
            // by other threads. The result only reports whether the message was sent, not whether
            // anyone handled it.
            return SendNotifyMessage((IntPtr)HWND_BROADCAST, msg, IntPtr.Zero, IntPtr.Zero);
        }

        internal static bool IsConnectedToInternet()
        {
            NetworkListManagerClass networkListManager = new NetworkListManagerClass();
            // Asks the Network List Manager COM object for connectivity. Only the IPv4 or IPv6
            // internet flags count, so local-network-only connectivity returns false.
            ConnectivityStates ct = networkListManager.GetConnectivity();
            if (ct.HasFlag(ConnectivityStates.NLM_CONNECTIVITY_IPV4_INTERNET) || ct.HasFlag(ConnectivityStates.NLM_CONNECTIVITY_IPV6_INTERNET))
                return true;
            return false;
        }

        #region Native Structs
        [Serializable]
        internal struct NativeRectangle
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// The field order Left, Top, Right, Bottom matches the Win32 RECT layout that
            /// GetWindowRect fills.
            /// </summary>
            public NativeRectangle(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        [Serializable]
        internal struct NativePoint
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Mirrors Win32 MONITORINFO in sequential layout. Size is set by its initializer, as
        /// GetMonitorInfo requires. Being a class, it is passed by reference, so GetMonitorInfo
        /// fills Monitor and Work in place; Work is the work area read by the window's height
        /// check.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal sealed class NativeMonitorInfo
        {
            public int Size = Marshal.SizeOf(typeof(NativeMonitorInfo));
            public NativeRectangle Monitor;
            public NativeRectangle Work;
            public int Flags;
        }
        #endregion
    }

}
