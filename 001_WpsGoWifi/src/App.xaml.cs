/*
 * Runs the WPF startup sequence. A named mutex keeps the app to a single instance. Marker files in
 * the program folder switch the UI language, logging and test endpoints. The app then either uses
 * a USB serial or falls back to software-only activation, stored in the registry, before it shows
 * a modal splash and then the main window. Because shutdown mode is explicit, every exit path
 * calls Shutdown with its own code: 0 when global events ask for it, 1 for a second instance, 2
 * when activation does not succeed, -1 on errors and -2 when a DLL is missing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using WpsGoWifi.Tools;
using System.Windows.Interop;
using System.IO;
using System.Windows.Input;
using System.Threading.Tasks;

namespace WpsGoWifi
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created with initial ownership by the type initializer's thread. If another process
        /// already holds this name, ownership is not granted, so the zero-timeout WaitOne in
        /// startup fails. Mutex ownership is per thread, so release calls must come from the thread
        /// that acquired it.
        /// </summary>
        private static readonly Mutex mutex = new Mutex (true, @"{273B8F28-0E2B-45CC-8C0E-51A84E16A7F4}");

        /// <summary>
        /// Runs once the splash dialog has closed. The connect type is set before MainWindow is
        /// constructed, so the window sees it during construction.
        /// </summary>
        private void MainFunction(SplashScreeWin splash)
        {
            GlobalEvent.PreferredConnectType = ConnectType.WpsGO;

            try {
                MainWindow win = new MainWindow(true);
                win.Show();
            }catch(Exception ex) {
                Console.WriteLine(ex);
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Unhandled app error:\n" + ex);
                // Without a main window nothing would end the app (explicit shutdown mode).
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Every branch of this handler either ends with an explicit Shutdown or leaves a main
        /// window open. With ShutdownMode set to explicit, WPF will not exit by itself.
        /// </summary>
        private void Application_OnStartup(object sender, StartupEventArgs e)
        {
            Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "AiVoiceWriter start " + SystemInfo.GetVersionInfo());

            try {
                // The timeout is zero, so a second instance does not wait; it takes the else
                // branch at once. A mutex the thread already owns from its constructor is
                // re-entered, and the call returns true.
                if(mutex.WaitOne(TimeSpan.Zero, true)) {
                    // Only the instance that owns the mutex registers this handler, because the
                    // handler releases the mutex.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleOtherExceptions);
                    if(CheckFileExist("consolelog.txt"))
                        Logger.InitConsole();

                    // Override locale if manual test files exist
                    System.Globalization.CultureInfo cultureOverride = null;
                    // The checks run in order and the first match wins. If both en.txt and ja.txt
                    // exist, the result is en-US.
                    if (CheckFileExist("en.txt") || CheckFileExist("en-US.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("en-US");
                    } else if (CheckFileExist("ja.txt") || CheckFileExist("ja-JP.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("ja-JP");
                    } else if (CheckFileExist("zh-TW.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("zh-TW");
                    } else if (CheckFileExist("zh-CN.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("zh-CN");
                    } else if (CheckFileExist("de.txt") || CheckFileExist("de-DE.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("de-DE");
                    } else if (CheckFileExist("es.txt") || CheckFileExist("es-ES.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("es-ES");
                    } else if (CheckFileExist("fr.txt") || CheckFileExist("fr-FR.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("fr-FR");
                    } else if (CheckFileExist("it.txt") || CheckFileExist("it-IT.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("it-IT");
                    } else if (CheckFileExist("ko.txt") || CheckFileExist("ko-KR.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("ko-KR");
                    } else if (CheckFileExist("sv.txt") || CheckFileExist("sv-SE.txt")) {
                        cultureOverride = new System.Globalization.CultureInfo("sv-SE");
                    }
                    if (cultureOverride != null) {
                        // Only the UI culture changes, which selects resource strings. Number and
                        // date formatting stay on CurrentCulture.
                        System.Globalization.CultureInfo.CurrentUICulture = cultureOverride;
                        Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Startup locale override: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                    } else {
                        Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Startup locale: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                    }
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "System info: " + SystemInfo.GetOSInfo());

                    // Set before any dialog or the splash opens. Under the default
                    // OnLastWindowClose mode, closing the first activation dialog or the splash
                    // would end the application before MainWindow exists.
                    Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    // These handlers release the mutex on request. Subscribing only here ties them
                    // to the instance that owns it.
                    GlobalEvent.OnFreeMutex += GlobalEvent_OnFreeMutex;
                    GlobalEvent.OnFreeMutexAndRestart += GlobalEvent_OnFreeMutexAndRestart;
                    
                    // AI VoiceWriter: use the USB device if found, otherwise resolve the serial without hardware.
                    if (Win32.FindUsbSerial()) {
                        Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Found ViaTalk2 USB serial=" + GlobalEvent.UsbSerial);

                        // Serial resolution order (spec: software-only → registry; verify when present):
                        // 1. If HasUsedHardware → show "Serial not found" and exit (hardware only).
                        // 2. Else saved serial in registry → verify (CheckActived); if valid, use it, show splash, no prompt.
                        // 3. Else no serial or verify failed → software-only activation dialog.

                        // First run with USB hardware = user has previously used AI Voice Writer
                        GlobalEvent.IsFirstHardwareUse =
                            !RegistryStore.HasUsedHardware &&
                            !string.IsNullOrEmpty(RegistryStore.LoadSerial());
                        // Persisting this flag makes any later run without the device stop at the
                        // first check in TryResolveSerialWithoutHardware.
                        RegistryStore.SetHasUsedHardware(true);

                        // Clear driver-side active flag when using USB
                        try {
                            // A failure here is only logged; startup continues with the USB
                            // serial.
                            PPAIVWReg.Reg.ClearActive();
                            Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "PPAIVWReg ClearActive called.");
                        } catch (Exception ex) {
                            Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "PPAIVWReg ClearActive error: " + ex);
                        }

                        // Shortcut removal runs only while a process with this name is running. It
                        // targets the all-users desktop folder.
                        if (Process.GetProcessesByName("AiVoiceWriterRun").Length > 0) {
                            string desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory));
                            string[] shortcutNames = { "AI 聽寫王.lnk", "AI 听写王.lnk", "AI VoiceWriter.lnk" };
                            foreach (string shortcutName in shortcutNames) {
                                string shortcutPath = Path.Combine(desktopPath, shortcutName);
                                // Each shortcut has its own try, so a failed delete (for example,
                                // no permission on the shared desktop) is logged and the remaining
                                // names are still tried.
                                try {
                                    if (File.Exists(shortcutPath)) {
                                        File.Delete(shortcutPath);
                                        Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Deleted shortcut: " + shortcutPath);
                                    }
                                } catch (Exception ex) {
                                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Failed to delete shortcut " + shortcutPath + ": " + ex);
                                }
                            }
                        }
                    } else if (!TryResolveSerialWithoutHardware()) {
                        // The mutex is released and disposed here because the Shutdown call below
                        // skips the global mutex events.
                        mutex.ReleaseMutex();
                        mutex.Dispose();
                        Shutdown(2); // 2 = software-only: user canceled activation
                        return;
                    }

                    // Test flags are read only after the serial is resolved, so a canceled
                    // activation never reaches them.
                    if (CheckFileExist("testapi.txt")) {
                        GlobalEvent.IsTestAPI = true;
                        Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Using evolaclass test site.");
                    }
                    if (CheckFileExist("testwebsocket.txt")) {
                        GlobalEvent.IsTestWebSocket = true;
                        Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Using test websocket.");
                    }
                    // The file content goes through Int32.Parse, which accepts surrounding
                    // whitespace: "3\n" becomes 3. Unparsable or unreadable content is swallowed,
                    // and the override keeps its previous value.
                    if (CheckFileExist("protocal.txt")) {
                        try {
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "protocal.txt");
                            string version = File.ReadAllText(path);
                            Utility.VIATALK2_PROTOCOL_OVERRIDE = Int32.Parse(version);
                            Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Using protocal version=" + version);
                        }
                        catch {

                        }
                    }
                    
                    // ShowDialog blocks until the splash closes. Only after that does MainFunction
                    // create the main window.
                    var splash = new SplashScreeWin();
                    splash.ShowDialog();

                    MainFunction(splash);
                } else {
                    
                    // This instance did not get the mutex, so it never registered the release
                    // handlers and exits with code 1.
                    Win32.BroadcastLeaveMini();
                    if (Debugger.IsAttached) {
                        mutex.Dispose();
                    }
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Not getting mutex, will close.");
                    Shutdown(1);
                }
            } catch (DllNotFoundException ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "DllNotFoundException: " + ex);
                System.Windows.MessageBox.Show(ex.Message, WpsGoWifi.Properties.Resources.TitleMessage, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                mutex.ReleaseMutex();
                mutex.Dispose();
                Shutdown(-2);

            } catch (Exception ex) {
                // Any other startup exception exits with -1 without showing a dialog.
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Not getting mutex, error: " + ex);
                Shutdown(-1);
            }
        }

        private void GlobalEvent_OnFreeMutexAndRestart(object sender, EventArgs e)
        {
            // The mutex is released before the replacement is launched, so the new process can
            // acquire it.
            mutex.ReleaseMutex();
            mutex.Dispose();
            try {
                ProcessStartInfo Info = new ProcessStartInfo();
                // cmd runs choice with a one-second timeout that defaults to Y, which works as a
                // delay. START then launches this executable; the empty quoted string is START's
                // window title argument.
                Info.Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + Environment.ProcessPath + "\"";
                Info.WindowStyle = ProcessWindowStyle.Hidden;
                Info.CreateNoWindow = true;
                Info.FileName = "cmd.exe";
                Process.Start(Info);
            } catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }

            Logger.FreeConsole();
            // Kill ends the process at once and leaves the delayed cmd command to start the new
            // instance.
            Process.GetCurrentProcess().Kill();
            Shutdown(0);
        }
        
        private void GlobalEvent_OnFreeMutex(object sender, EventArgs e)
        {
            // Unlike the restart handler, this one releases the mutex without disposing it.
            mutex.ReleaseMutex();
            Logger.FreeConsole();
            Shutdown(0);
        }
        
        private void HandleOtherExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception. In that case its own ToString is used.
            string message = (e.ExceptionObject as Exception)?.ToString() ?? e.ExceptionObject.ToString();
            System.Windows.MessageBox.Show(message, WpsGoWifi.Properties.Resources.TitleMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            
            // Only the owning (UI) thread may release the mutex.
            Dispatcher.Invoke(mutex.ReleaseMutex);
            // The log entry is written only after the user closes the message box and the UI
            // thread has released the mutex.
            Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "OtherExceptions: " + message);
        }

        /// <summary>
        /// No USB: software-only activation only (verify if we have serial).
        /// Returns true if user activated or serial exists; false if user canceled (close → exit).
        /// </summary>
        private bool TryResolveSerialWithoutHardware()
        {
            // Once USB hardware has been used on this machine, software-only activation is refused
            // outright. Returning false makes startup exit with code 2.
            if (RegistryStore.HasUsedHardware) {
                MessageBox.Show(WpsGoWifi.Properties.Resources.MsgSerialNotFound, WpsGoWifi.Properties.Resources.TitleMessage,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            var savedSerial = RegistryStore.LoadSerial();
            if (!string.IsNullOrEmpty(savedSerial)) {
                PPAIVWReg.Reg.ActiveRtn rtn;
                // The wait cursor covers the blocking check. The finally block puts the previous
                // cursor back even if the check throws.
                var savedCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                try {
                    // The check runs on a pool thread, but the UI thread blocks until it finishes.
                    // GetAwaiter().GetResult() rethrows the original exception rather than an
                    // AggregateException.
                    rtn = Task.Run(() => PPAIVWReg.Reg.CheckActived()).GetAwaiter().GetResult();
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "PPAIVWReg CheckActived ret=" + rtn);
                } catch (Exception ex) {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "PPAIVWReg CheckActived error: " + ex);
                    // -1 matches neither Active nor TrialExpirate. A failed check therefore falls
                    // through to the code window, with an error text mapped from -1.
                    rtn = (PPAIVWReg.Reg.ActiveRtn)(-1);
                } finally {
                    Mouse.OverrideCursor = savedCursor;
                }

                // A verified saved serial is adopted as the session serial. The trial reminder
                // runs before startup continues.
                if (rtn == PPAIVWReg.Reg.ActiveRtn.Active) {
                    GlobalEvent.UsbSerial = savedSerial;
                    GlobalEvent.IsTrial = true;
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Loaded serial from registry, CheckActived OK.");
                    CheckAndHandleTrialReminder();
                    return true;
                }

                // An expired trial shows a message, opens the purchase page and returns false. If
                // either of those throws, the empty catch lets execution fall through to the code
                // window.
                if (rtn == PPAIVWReg.Reg.ActiveRtn.TrialExpirate) {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG,
                        "Serial expired (SN_IS_OUT_OFFDATE), prompting purchase.");
                    try {
                        MessageBox.Show(WpsGoWifi.Properties.Resources.MsgTrialExpired, WpsGoWifi.Properties.Resources.TitleMessage,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        Process.Start(new ProcessStartInfo("https://shop.example/products/ai-voicewriter") { UseShellExecute = true });
                        return false;
                    } catch { /* ignore purchase page errors */ }
                }

                // An empty InitialError is possible only through that fall-through from the
                // expired case. Every other result shows the mapped error for rtn.
                var codeRetryWin = new ActivationCodeWindow {
                    InitialError = rtn == PPAIVWReg.Reg.ActiveRtn.TrialExpirate
                        ? string.Empty
                        : PpAivwRegActivationValidator.MapErrorMessage(rtn)
                };
                codeRetryWin.ShowDialog();
                if (codeRetryWin.DialogResult == true && !string.IsNullOrEmpty(codeRetryWin.ConfirmedCode)) {
                    // The serial stored is "99" followed by the confirmed code; for example, code
                    // ABCD is stored as 99ABCD. LastPenId is cleared and saved, so no earlier pen
                    // id carries over to the new activation.
                    var fromVerifier = "99" + codeRetryWin.ConfirmedCode;
                    GlobalEvent.UsbSerial = fromVerifier;
                    GlobalEvent.IsTrial = true;
                    GlobalEvent.IsActivatedThisSession = true;
                    RegistryStore.SaveSerial(fromVerifier);
                    WpsGoWifi.Properties.Settings.Default.LastPenId = null;
                    WpsGoWifi.Properties.Settings.Default.Save();
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Re-activated with new code after CheckActived failure.");
                    return true;
                }

                // Reached when the code window is canceled or returns no code. The user is sent to
                // the purchase page, and false makes startup exit.
                try {
                    MessageBox.Show(WpsGoWifi.Properties.Resources.MsgTrialExpiringSoon, WpsGoWifi.Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Process.Start(new ProcessStartInfo("https://shop.example/products/ai-voicewriter") { UseShellExecute = true });
                } catch { }
                return false;
            }

            // With no saved serial, the prompt must be accepted before the code window appears.
            // Canceling either one returns false.
            var promptWin = new ActivationPromptWindow();
            if (promptWin.ShowDialog() != true)
                return false;
            var codeWin = new ActivationCodeWindow();
            codeWin.ShowDialog();
            if (codeWin.DialogResult == true && !string.IsNullOrEmpty(codeWin.ConfirmedCode)) {
                var fromVerifier = "99" + codeWin.ConfirmedCode;
                GlobalEvent.UsbSerial = fromVerifier;
                GlobalEvent.IsTrial = true;
                GlobalEvent.IsActivatedThisSession = true;
                RegistryStore.SaveSerial(fromVerifier);
                WpsGoWifi.Properties.Settings.Default.LastPenId = null;
                WpsGoWifi.Properties.Settings.Default.Save();
                Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Activated with activation code.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the software-only trial is within 10 days of expiry, show a reminder dialog and open the purchase page.
        /// </summary>
        private static void CheckAndHandleTrialReminder()
        {
            // Any exception while reading or comparing the date is logged and ignored, so the
            // reminder never blocks startup.
            try {
                DateTime validDate = PPAIVWReg.Reg.GetValidateDate();
                // MinValue and MaxValue are treated as "no date". Skipping MinValue also keeps
                // AddDays(-10) from going out of range.
                if (validDate <= DateTime.MinValue || validDate >= DateTime.MaxValue)
                    return;
                // Example: validity ending on day 30 gives a trigger on day 20. A start on day 22
                // shows the reminder, while a start on day 15 does not.
                DateTime triggerDate = validDate.AddDays(-10); // show when within 10 days of expiry
                // The comparison uses UtcNow, so the validity date is read as a UTC time.
                if (DateTime.UtcNow >= triggerDate) {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Trial expiring within 10 days, opening purchase page.");
                    MessageBox.Show(WpsGoWifi.Properties.Resources.MsgTrialExpiringSoon, WpsGoWifi.Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    Process.Start(new ProcessStartInfo("https://shop.example/products/ai-voicewriter") { UseShellExecute = true });
                }
            } catch (Exception ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "CheckAndHandleTrialReminder error: " + ex);
            }
        }
        
        /// <summary>
        /// Paths resolve against the application base directory, not the working directory. Any
        /// exception counts as "not found".
        /// </summary>
        private static bool CheckFileExist(string fileName)
        {
            try {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(path))
                    return true;
            } catch {

            }
            return false;
        }
    }
}
