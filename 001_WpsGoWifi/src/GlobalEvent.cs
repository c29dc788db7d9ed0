using System;
using System.Windows.Media;
using WpsGoWifi.Tools;

namespace WpsGoWifi
{
    /// <summary>
    /// Log levels 1..4, lower is more severe. 001's and 003's names stand side by side.
    /// </summary>
    public enum LOG_LEVEL
    {
        LL_SERIOUS_ERROR = 1, LL_ALARM = 1, LOG_ERROR = 1, ERROR = 1,
        LL_MAIN_FUNC = 2, LL_SUB_FUNC = 2, LOG_WARN = 2, WARN = 2,
        LL_NORMAL_LOG = 3, LOG_INFO = 3, INFO = 3,
        LL_TRACE_LOG = 4, DEBUG = 4,
    }

    public enum ConnectType
    {
        None,
        WpsGO,
    }

    /// <summary>
    /// State words of "adb devices -l". The default value is not device.
    /// </summary>
    public enum AdbState
    {
        unknown,
        device,
    }

    /// <summary>
    /// Process-wide state and the events that end the program.
    /// </summary>
    public static class GlobalEvent
    {
        public static ConnectType PreferredConnectType { get; set; }
        public static ConnectType CurrentConnectType { get; set; }

        public static event EventHandler OnFreeMutex;
        public static event EventHandler OnFreeMutexAndRestart;
        public static event EventHandler OnCloseApp;

        public static string UsbSerial { get; set; }
        public static bool IsFirstHardwareUse { get; set; }
        public static bool IsTestAPI { get; set; }
        public static bool IsTestWebSocket { get; set; }
        public static bool IsTrial { get; set; }
        public static bool IsActivatedThisSession { get; set; }
        public static bool CanDictionaryProcessUrl { get; set; } = true;

        /// <summary>
        /// Kept in the registry, so it lasts beyond the session.
        /// </summary>
        public static bool HasConnectedSuccessfully
        {
            get { return RegistryStore.HasConnectedSuccessfully; }
            set { RegistryStore.SetHasConnectedSuccessfully(value); }
        }

        /// <summary>
        /// Reused until set back to null.
        /// </summary>
        public static ImageSource CachedQrCode { get; set; }

        public static void RaiseFreeMutex()
        {
            OnFreeMutex?.Invoke(null, EventArgs.Empty);
        }

        public static void RaiseFreeMutexAndRestart()
        {
            OnFreeMutexAndRestart?.Invoke(null, EventArgs.Empty);
        }

        public static void RaiseCloseApp()
        {
            OnCloseApp?.Invoke(null, EventArgs.Empty);
        }
    }
}
