using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// The USB key, through DongleHelper.dll.
    /// </summary>
    internal static class DongleHelper
    {
        [DllImport("DongleHelper.dll", CharSet = CharSet.Ansi)]
        private static extern bool GetUsbSerialNumber(uint dwVid, uint dwPid, string snCheck, out IntPtr snReturn);

        [DllImport("DongleHelper.dll", CharSet = CharSet.Ansi)]
        private static extern bool FindDongleDriveLetter(out char cResult);

        /// <summary>
        /// The key's serial, or null when no key answers (a missing DLL included).
        /// </summary>
        public static string GetUsbSerialNumber()
        {
            try
            {
                if (GetUsbSerialNumber(1423, 25479, "99", out IntPtr snPtr) && snPtr != IntPtr.Zero)
                {
                    string result = Marshal.PtrToStringAnsi(snPtr);
                    Marshal.FreeHGlobal(snPtr);
                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "GetUsbSerialNumber error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A Settings folder on the key's drive, or else one under local application data. The
        /// folder is created if missing. Null on any failure.
        /// </summary>
        public static string GetUsbSavePath()
        {
            try
            {
                string path;
                if (FindDongleDriveLetter(out char driveLetter))
                    path = string.Format(@"{0}:\Settings", driveLetter);
                else
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SollaNo\Ai VoiceWriter\Settings");
                Directory.CreateDirectory(path);
                return path;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_ALARM, "GetUsbSavePath error: " + ex);
                return null;
            }
        }
    }
}
