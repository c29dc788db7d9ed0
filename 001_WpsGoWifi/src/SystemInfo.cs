using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace WpsGoWifi
{
    internal static class SystemInfo
    {
        private static Version AppVersion => typeof(SystemInfo).Assembly.GetName().Version;

        /// <summary>
        /// For example "v1.2.3".
        /// </summary>
        public static string GetVersionInfo()
        {
            return "v" + AppVersion.ToString(3);
        }

        /// <summary>
        /// The version's digits without dots, e.g. "123" for 1.2.3, as the update server takes it.
        /// </summary>
        public static string GetUpdateVersionInfo()
        {
            Version v = AppVersion;
            return string.Concat(v.Major, v.Minor, v.Build);
        }

        public static string GetOSInfo()
        {
            return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture;
        }

        public static string GetFullSystemInfo()
        {
            return "OS: " + GetOSInfo() +
                "\n.NET: " + RuntimeInformation.FrameworkDescription +
                "\nVersion: " + GetVersionInfo() +
                "\nLocale: " + CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// The UI culture's LCID, e.g. 1033 for en-US.
        /// </summary>
        public static int GetUiLanguage()
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
