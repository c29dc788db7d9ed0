/*
 * Runs the WPF startup sequence for the chat application. A named mutex admits a single running
 * instance, and any later copy broadcasts a restore message, may report which mode is already
 * running, and exits. The first instance picks a UI culture from marker files beside the
 * executable, finds a device serial from USB hardware or the registry, and parses the command line
 * to choose guest mode (a room id was given) or host mode (the given serial matches the device).
 * It then stores the guest room id in the current user's registry, redirects the settings file to
 * the path from Win32.GetUsbSavePath, and shows the main window modally. Each failed check ends
 * the process with its own exit code: 1 for a second instance, 2 for no serial, 3 for neither
 * guest nor host, and -1 for an exception.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using Window = System.Windows.Window;

namespace TranslationChat
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// Mutex for one instance only.
        private static readonly Mutex mutex = new Mutex(true, "{3E6C8A37-8ABD-4C3B-971D-FD866BFEE29C}");

        /// USB serial number.
        public static string UsbSerial { get; private set; }

        /// Guest mode roomId.
        public static string GuestRoomId { get; private set; }

        /// TestAPI
        public static bool IsTestAPI { get; private set; }

        /// <summary>
        /// Either runs the whole first-instance sequence and blocks in ShowDialog until the main
        /// window closes, or acts as a second instance and shuts down. Any exception on the way,
        /// including an abandoned-mutex exception from WaitOne, reaches the outer catch and gives
        /// exit code -1.
        /// </summary>
        private void Application_OnStartup(object sender, StartupEventArgs e)
        {
            WriteLog(WpsGoWifi.LOG_LEVEL.LOG_INFO, "TranslationChat startup.");

            try
            {
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // Catch all unhandled exceptions when running.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleOtherExceptions);

                    // 依程式目錄中的語系檔決定介面語系
                    System.Globalization.CultureInfo cultureLocale = null;
                    // The checks run in this fixed order and the first marker file found wins.
                    // With both en.txt and ja.txt present the UI becomes en-US; with none found
                    // the culture stays at the system default.
                    if (CheckFileExist("en.txt") || CheckFileExist("en-US.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("en-US");
                    else if (CheckFileExist("ja.txt") || CheckFileExist("ja-JP.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("ja-JP");
                    else if (CheckFileExist("zh-TW.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("zh-TW");
                    else if (CheckFileExist("zh-CN.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("zh-CN");
                    else if (CheckFileExist("de.txt") || CheckFileExist("de-DE.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("de-DE");
                    else if (CheckFileExist("es.txt") || CheckFileExist("es-ES.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("es-ES");
                    else if (CheckFileExist("fr.txt") || CheckFileExist("fr-FR.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("fr-FR");
                    else if (CheckFileExist("it.txt") || CheckFileExist("it-IT.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("it-IT");
                    else if (CheckFileExist("ko.txt") || CheckFileExist("ko-KR.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("ko-KR");
                    else if (CheckFileExist("sv.txt") || CheckFileExist("sv-SE.txt"))
                        cultureLocale = new System.Globalization.CultureInfo("sv-SE");

                    if (cultureLocale != null)
                    {
                        // Only the UI culture of the startup thread changes; number and date
                        // formatting still follow CurrentCulture.
                        System.Globalization.CultureInfo.CurrentUICulture = cultureLocale;
                        WriteLog(WpsGoWifi.LOG_LEVEL.LOG_WARN, $"Startup locale override: {System.Globalization.CultureInfo.CurrentUICulture.Name}");
                    }

                    // 是否為講師室，檢查USB序號是否一致，從閃存FTDI硬碟讀取
                    UsbSerial = Win32.FindUsbSerial();
                    // The hardware serial takes precedence and the registry copy is used only when
                    // no USB serial is found. With neither, host mode cannot be decided and the
                    // app exits with code 2.
                    if (string.IsNullOrEmpty(UsbSerial))
                    {
                        // USB已卸下，從Registry讀取
                        string serialFromRegistry = WpsGoWifi.Tools.SerialActivationHelper.TryGetSerialFromRegistry();
                        if (string.IsNullOrEmpty(serialFromRegistry))
                        {
                            MessageBox.Show(WpsGoWifi.Properties.Resources.MsgSerialNotFound, WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // Releasing the mutex before shutting down lets a later launch acquire
                            // it.
                            mutex.ReleaseMutex();
                            mutex.Dispose();
                            Shutdown(2);
                            return;
                        }
                        UsbSerial = serialFromRegistry;
                    }
                    else
                    {
                        // USB還插著，寫 Registry 同步
                        WpsGoWifi.Tools.SerialActivationHelper.MarkHasUsedHardware();
                    }

                    // Logged the same way whether the serial came from hardware or from the
                    // registry fallback.
                    WriteLog(WpsGoWifi.LOG_LEVEL.LOG_INFO, $"Found ViaTalk2 USB serial={UsbSerial}");

                    // 檢查命令列
                    string hostSerial = null;
                    // Arguments are scanned in order with no early stop, so when a flag appears
                    // twice the last value wins. Both -roomId= and -serial= are eight characters
                    // long, so Substring(8) yields just the value; for example, -roomId=A12 gives
                    // A12.
                    foreach (string arg in e.Args)
                    {
                        if (arg.StartsWith("-roomId="))
                        {
                            GuestRoomId = arg.Substring(8);
                        }

                        if (arg.StartsWith("-serial="))
                        {
                            hostSerial = arg.Substring(8);
                        }

                        // Matched exactly, so -TestAPI or -testapi=1 is not recognised.
                        if (arg == "-testapi")
                        {
                            IsTestAPI = true;
                        }
                    }

                    // Host mode needs a -serial= value equal to the device serial; without that
                    // argument hostSerial stays null and cannot equal the non-empty UsbSerial. A
                    // non-empty room id alone is enough for guest mode, and both modes can be true
                    // at once.
                    bool isHost = (hostSerial == UsbSerial);
                    if (string.IsNullOrEmpty(GuestRoomId) && !isHost)
                    {
                        WriteLog(WpsGoWifi.LOG_LEVEL.LOG_WARN, $"Not guest and no matching host={hostSerial}, will close.");
                        mutex.ReleaseMutex();
                        mutex.Dispose();
                        Shutdown(3);
                        return;
                    }

                    // ViaTalk2 測試環境 testapi.txt
                    try
                    {
                        string testapi_txt = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testapi.txt");
                        // CheckFileExist combines the name with the base directory again, but
                        // Path.Combine returns its second argument unchanged when that argument is
                        // already rooted, so the full path passes through intact.
                        if (CheckFileExist(testapi_txt))
                        {
                            // The marker file turns the test flag on even without -testapi, and
                            // nothing here turns it off again.
                            IsTestAPI = true;
                            WriteLog(WpsGoWifi.LOG_LEVEL.LOG_INFO, "Using evolaclass test site.");
                        }
                    }
                    catch
                    { }

                    // 寫入GuestRoomId，提供給WPSGo啟動用
                    KeepGuestRoomId(GuestRoomId);
                    WriteLog(WpsGoWifi.LOG_LEVEL.LOG_INFO, $"Guest roomId={GuestRoomId}, IsTestAPI={IsTestAPI}, isHost={isHost}");

                    // 升級設定資料
                    UpgradeSettings();

                    // 啟動程式
                    MainWindow window = new MainWindow();
                    // ShowDialog blocks this handler until the window closes, so the mutex stays
                    // held for as long as the main window is open.
                    window.ShowDialog();
                }
                else
                {
                    // RegisterWindowMessage returns the same id in every process for the same
                    // name, so any process registering TCHAT_RESTORE gets the id this broadcast
                    // carries.
                    uint msg = Win32.RegisterWindowMessage("TCHAT_RESTORE");
                    Win32.Broadcast(msg);

                    // Workaround, since if we are debugging, the release of mutex will not work.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        mutex.Dispose();
                    }

                    foreach (string arg in e.Args)
                    {
                        if (arg.StartsWith("-roomId="))
                        {
                            // 執行一個檢查的訊息框，可以給WebPilot.exe回報
                            try
                            {
                                string roomId = arg.Substring("-roomId=".Length);
                                // Compares the room id stored by the running instance with the one
                                // passed to this copy. A match shows the guest-running message.
                                // Any other value, including the empty string stored by a host
                                // run, shows the host-running message.
                                if (roomId.Equals(GetGuestRoomId()))
                                {
                                    MessageBox.Show(WpsGoWifi.Properties.Resources.MsgTChatGuestRunning, WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    MessageBox.Show(WpsGoWifi.Properties.Resources.MsgTChatHostRunning, WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            catch (Exception)
                            {
                                // ignore
                            }
                            // Only the first -roomId= argument produces a message.
                            break;
                        }
                    }

                    WriteLog(WpsGoWifi.LOG_LEVEL.LOG_WARN, "Not getting mutex, will close.");
                    // Exit code 1 marks a second instance.
                    Shutdown(1);
                }
            }
            catch (Exception ex)
            {
                WriteLog(WpsGoWifi.LOG_LEVEL.LOG_ERROR, "Not getting mutex, error: " + ex);
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Handles exceptions that no code caught. It may run on a worker thread, which is why the
        /// mutex release and the shutdown go through the dispatcher. An exception object that is
        /// not an Exception is shown by its ToString text.
        /// </summary>
        private void HandleOtherExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // Get message and stack trace.
            string message = (e.ExceptionObject as Exception)?.Message ?? e.ExceptionObject.ToString();

            // Show message.
            MessageBox.Show(message, WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Warning);
            // Only the owning (UI) thread may release the mutex and shut down.
            Dispatcher.Invoke(mutex.ReleaseMutex);

            // Log error.
            WriteLog(WpsGoWifi.LOG_LEVEL.LOG_ERROR, message);

            // Exit process
            Dispatcher.Invoke(() => Shutdown(-1));
        }

        // Keep roomId to registry.
        private static string SUB_KEY_PATH = @"SOFTWARE\SollaNo\LocalServer\AiVoiceWriter";
        /// <summary>
        /// Stores the room id under the current user's hive and creates the key when it is absent.
        /// A null id is written as an empty string, so a host run overwrites any room id left by an
        /// earlier guest run. Failures are logged and otherwise ignored.
        /// </summary>
        private static void KeepGuestRoomId(string id)
        {
            try
            {
                Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH, true);
                if (subKey == null)
                    subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    subKey.SetValue("GuestRoomId", (id ?? string.Empty));

                    subKey.Close();
                    subKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                WriteLog(WpsGoWifi.LOG_LEVEL.LOG_ERROR, ex.Message);
            }
        }

        // Get roomId from registry.
        private static string GetGuestRoomId()
        {
            try
            {
                // Opened read-only. When the key is missing it is created, so the read then finds
                // no value.
                Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SUB_KEY_PATH);
                if (subKey == null)
                    subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SUB_KEY_PATH, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subKey != null)
                {
                    object val = subKey.GetValue("GuestRoomId");
                    subKey.Close();
                    if (val != null)
                        return val.ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MyTracer() error: " + ex);
            }
            // Returned both when no value is stored and when reading fails, so a non-empty room id
            // never matches it.
            return string.Empty;
        }

        // Write log.
        private static void WriteLog(WpsGoWifi.LOG_LEVEL level, string log)
        {
            // Every entry from this class is written under the TChat tag.
            WpsGoWifi.Logger.WriteLog("TChat", level, log);
        }

        private static void UpgradeSettings()
        {
            try
            {
                // 對應 WPS Go 之 %LocalAppData%\SollaNo\AiVoiceWriter 設定檔名稱之歷史原因
                // 所以存檔位置要與之關連，修正執行檔存檔問題
                string settingsFolder = Win32.GetUsbSavePath();
                WriteLog(WpsGoWifi.LOG_LEVEL.LOG_INFO, $"GetUsbSavePath(): {settingsFolder}");

                // The file name and directory are static settings of the provider and are set
                // before ApplyProvider attaches it to the default settings object. If any step
                // throws, including the path lookup, the error is logged and startup continues.
                Bluegrams.Application.PortableSettingsProvider.SettingsFileName = "tchat-settings.config"; // 跟 AiVoiceWriter.exe同目錄 不然會覆蓋原來的設定值
                Bluegrams.Application.PortableSettingsProviderBase.SettingsDirectory = settingsFolder;
                Bluegrams.Application.PortableSettingsProvider.ApplyProvider(TranslationChat.Properties.Settings.Default);
            }
            catch (Exception ex)
            {
                WriteLog(WpsGoWifi.LOG_LEVEL.LOG_ERROR, $"Failed to apply custom setting path: {ex}");
            }
        }

        /// <summary>
        /// Resolves a relative name against the executable's base directory only. Any exception,
        /// such as an invalid character in the name, is treated as the file not existing.
        /// </summary>
        private static bool CheckFileExist(string fileName)
        {
            try
            {
                string fullPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (System.IO.File.Exists(fullPath))
                    return true;
            }
            catch
            { }
            return false;
        }
    }
}
