/*
 * Holds application-wide constants and helpers: storage folders under local application data,
 * launching URLs and the AI assistant process, MD5 hex hashing, and character tests used to decide
 * whether a speech-to-text fragment ends with a space. It also checks for the WebView2 runtime,
 * converts icons for WPF, adds access keys, and builds the app URI that carries
 * GlobalEvent.UsbSerial and the protocol version. GenerateQrcodeUrl combines APP_URI_PREFIX with
 * VIATALK2_PROTOCOL_OVERRIDE, and LaunchAiAssistant reads GlobalEvent and Logger state at call
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpsGoWifi.Viatalk;

namespace WpsGoWifi.Tools
{
    public static class Utility
    {
        public const string PRODUCT_ID = "AiVoiceWriter";    // URI of alias
        public const string APP_URI_PREFIX = "aivw://?device_id=";  // AI VOICE WRITER APP URI

        public const int VIATALK2_PROTOCOL_VERSION = 3;              // Transfer protocl version of ViaTalk2

        public const int SERVER_PROTOCOL_VERSION = 1;              // Transfer protocl version of UpdateServer and device (unit_commoin\Device.h)

        /// <summary>
        /// Each folder path is joined as a string and ends in a backslash, so callers can append a
        /// file name directly.
        /// </summary>
        public static readonly string RecoveryDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendorsoft\Ai VoiceWriter\Recovery\";
        public static readonly string Webview2Tutorial = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendorsoft\Ai VoiceWriter\WV2Tutorial\";
        public static readonly string Webview2TChat = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendorsoft\Ai VoiceWriter\WV2TChat\";
        public static readonly string Webview2Directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vendorsoft\Ai VoiceWriter\WV2Dictionary\";
        /// <summary>
        /// Starts equal to VIATALK2_PROTOCOL_VERSION but is a mutable static. GenerateQrcodeUrl
        /// reads this value, not the constant.
        /// </summary>
        public static int VIATALK2_PROTOCOL_OVERRIDE = VIATALK2_PROTOCOL_VERSION;

        public static void GoURL(string url, Window parent = null)
        {
            // UseShellExecute makes the shell open the URL or document with its registered handler
            // instead of running it as an executable.
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };

            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_MAIN_FUNC, "GoURL() error: " + ex);
                // With a parent the error box is owned by that window, otherwise it is shown
                // unowned.
                if (parent != null)
                    MessageBox.Show(parent, ex.Message, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show(ex.Message, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public static byte[] GetHash(string inputString)
        {
            // The input is encoded as UTF-8 before MD5 hashing, so the result is always 16 bytes.
            using (HashAlgorithm algorithm = MD5.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            // Null, empty or whitespace-only input returns null instead of the hash of an empty
            // string.
            if (string.IsNullOrWhiteSpace(inputString)) return null;

            var sb = new StringBuilder();
            // "X2" writes each byte as two uppercase hex digits (0x0A gives "0A"), so the result
            // is 32 characters.
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        public static string ComposeFwVersion(string fw, string app)
        {
            // For example, ("1.2", "3.4") gives "FW-1.2 SW-3.4".
            return "FW-" + fw + " SW-" + app;
        }

        public static bool IsLatin(char c)
        {
            // Digits and ASCII punctuation match no range below and return false.
            if (c >= 'A' && c <= 'Z')
                return true;

            if (c >= 'a' && c <= 'z')
                return true;

            // Latin-1 Supplement block (192 – 255) + a few extended characters
            // https://en.wikipedia.org/wiki/List_of_Unicode_characters#Latin-1_Supplement
            // https://stackoverflow.com/questions/2841263/c-sharp-how-to-check-that-a-character-is-a-european-character
            if (c >= 192 && c <= 696)
            {
                // The multiplication and division signs fall inside 192–696 but are not letters,
                // so they are excluded.
                if (c == '÷' || c == '×')
                    return false;

                // These four click-consonant letters are also excluded from the range.
                if (c == 'ǃ' || c == 'ǀ' || c == 'ǁ' || c == 'ǂ')
                    return false;

                // The range 902–1327 below reaches beyond Greek into the Cyrillic blocks, so
                // Cyrillic letters also count as Latin here.
                return true;
            }

            // Greek and Coptic
            // https://en.wikipedia.org/wiki/Greek_and_Coptic
            if (c >= 902 && c <= 1327)
                return true;

            // Doesn't match any known range is NOT latin
            return false;
        }

        public static bool IsKorean(char c)
        {
            // Reference: https://zh.wikipedia.org/wiki/%E8%B0%9A%E6%96%87
            // Basic Block
            if (c >= 0x1100 && c <= 0x11FF)
                return true;

            // Compatibility Jamo布組字塊
            if (c >= 0x3131 && c <= 0x318E)
                return true;

            // Only jamo blocks are tested, so precomposed Hangul syllables such as '한' return
            // false.
            return false;
        }

        public static bool IsSymbol(char c)
        {
            // Only these four punctuation marks count. '!' and '?' return false.
            if (c == '.' || c == ',' || c == ';' || c == ':')
                return true;

            return false;
        }

        public static string AppendLatinWhitespace(string value)
        {
            // Null or whitespace-only input is returned unchanged.
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Append whitespace to the STT.
                if (IsLatin(value.Last()))
                    value += " ";
                else if (value.Length > 1 && IsSymbol(value.Last()) && IsLatin(value[value.Length - 2]))
                {
                    // "hello" becomes "hello ", and "hello." becomes "hello. " because the
                    // character before the period is Latin. A lone "." has length 1 and is left as
                    // is, and text ending in CJK gets no space.
                    value += " ";
                }
            }

            return value;
        }

        /// <summary>
        /// Launch AIAssistant.exe, placed under AI_Assistant\ sub-folder of Ai VoiceWriter.
        /// </summary>
        /// <returns></returns>
        public static bool LaunchAiAssistant()
        {
            string lang = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();

            // zh-cn maps to "cn", and every other zh culture, such as zh-tw or zh-hk, maps to
            // "tw". ja and ko need the exact ja-jp or ko-kr names, while de, es, fr, it and sv
            // match by prefix (fr-ca gives "fr"). Anything else falls back to "en".
            if (lang == "zh-cn")
                lang = "cn";
            else if (lang.StartsWith("zh"))
                lang = "tw";
            else if (lang == "ja-jp")
                lang = "ja";
            else if (lang == "ko-kr")
                lang = "ko";
            else if (lang.StartsWith("de"))
                lang = "de";
            else if (lang.StartsWith("es"))
                lang = "es";
            else if (lang.StartsWith("fr"))
                lang = "fr";
            else if (lang.StartsWith("it"))
                lang = "it";
            else if (lang.StartsWith("sv"))
                lang = "sv";
            else
                lang = "en";

            // The caption is wrapped in quotes so a title containing spaces stays one argument.
            // With lang "tw" the result begins "-lang_tw -mutex_AiVoiceWriter".
            string args = "-lang_" + lang + " -mutex_AiVoiceWriter -pid_AiVoiceWriter -caption_\"" + Properties.Resources.TitleMessage + "\" -connid_" + GlobalEvent.UsbSerial;

            // "-debug" is added only when the current log level is at least LL_TRACE_LOG.
            if (Logger.GetLogLevel() >= LOG_LEVEL.LL_TRACE_LOG)
                args += " -debug";

            if (GlobalEvent.IsTestAPI)
                args += " -usetestapi";

            Logger.WriteLog(nameof(Main), LOG_LEVEL.LL_TRACE_LOG, $"LaunchAiAssistant() args={args}");

            try
            {
                // The executable is looked up in the AI_Assistant subfolder of the application's
                // base directory.
                string executablePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AI_Assistant", "AIAssistant.exe");
                using Process myProcess = new Process();
                myProcess.StartInfo.FileName = executablePath;
                myProcess.StartInfo.Arguments = args;
                // The method returns true as soon as the process starts, without waiting for it.
                // Disposing the Process object does not end the child process.
                myProcess.Start();
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(Main), LOG_LEVEL.LL_SUB_FUNC, "LaunchAiAssistant() error: " + ex);
                return false;
            }

        }
        public static bool IsWebview2RuntimeInstalled()
        {
            try
            {
                // check 64 and 32 bit
                object regValueA = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", null);
                // Both the WOW6432Node path and the native path are read, so either registry view
                // can report the runtime.
                object regValueB = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", null);

                // GetValue returns null when the key is absent and when the key lacks "pv",
                // because the default passed is null.
                if (regValueA == null && regValueB == null)
                {
                    Logger.WriteLog(nameof(Main), LOG_LEVEL.LL_SUB_FUNC, $"IsWebview2RuntimeInstalled() not detected.");
                    return false;
                }
                else
                {
                    Logger.WriteLog(nameof(Main), LOG_LEVEL.LL_SUB_FUNC, $"IsWebview2RuntimeInstalled() detected={regValueA ?? regValueB}");
                }
            }
            catch (Exception ex)
            {
                // A registry read failure is treated the same as "not installed".
                Logger.WriteLog(nameof(Main), LOG_LEVEL.LL_SUB_FUNC, "IsWebview2RuntimeInstalled() error: " + ex);
                return false;
            }

            return true;
        }


        internal static ImageSource ToImageSource(this Icon icon)
        {
            // Int32Rect.Empty and FromEmptyOptions convert the whole icon at its own size into a
            // WPF BitmapSource.
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(
                                icon.Handle,
                                Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());

            return imageSource;
        }
        #region Extensions to help with WPF keyboard accellerator

        internal static string TryAddKeyboardAccellerator(this string input)
        {
            // Any existing underscore is taken as an access key already set, so "E_xit" is
            // unchanged while "Save" becomes "_Save".
            if (input.Contains("_")) return input;
            else return "_" + input;
        }

        #endregion
        //===============================================================================
        // VIATALK2 protocol
        //===============================================================================

        internal static string GenerateQrcodeUrl()
        {
            return APP_URI_PREFIX + GlobalEvent.UsbSerial + "&ver=" + VIATALK2_PROTOCOL_OVERRIDE + "&platform=Win";
        }

    }

}
