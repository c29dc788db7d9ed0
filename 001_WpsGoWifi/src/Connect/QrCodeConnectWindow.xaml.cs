/*
 * Runs the window that links the USB device's serial to a remote client over a websocket,
 * advancing through a chain of steps: connect, register, pair, find, then read device info. After
 * load, either a tutorial is shown first or connecting starts at once; WaitConnect and ConnectTask
 * start the chain, and each WpsGoClient event handler sends the next request. The isRegistered and
 * isPaired flags let ConnectTask resume from the furthest step reached. One five-minute
 * DispatcherTimer bounds the attempt, and a stopped timer also stops further retries. On close the
 * window drops its handlers and either keeps the connection alive with a heartbeat or closes it.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using QRCoder;
using WpsGoWifi.Properties;
using WpsGoWifi.Tools;
using WpsGoWifi.Win;
using WpsGoWifi.Translate;

namespace WpsGoWifi.Connect
{
    public partial class QrCodeConnectWindow : BaseConnectWindow
    {
        /// <summary>
        /// The timer bounds the whole attempt, from WaitConnect starting it until device info
        /// arrives or a failure stops it.
        /// </summary>
        private const int STOP_TIMEOUT_MINUTES = 5;
        private const int CONNECT_TIMEOUT_SECONDS = 3;
        /// <summary>
        /// Wait before a retry, used after a failed find and after a pen disconnect.
        /// </summary>
        private const int CONNECT_DELAY_MS = 3000;

        /// <summary>
        /// Id of the registered close message that WndProc compares against; a value of zero never
        /// matches.
        /// </summary>
        private uint closeMsg;
        private HwndSource hSource;
        /// <summary>
        /// Set at the end of OnClosing; async handlers check it after their delays so they stop
        /// retrying and leave the UI alone once the window has closed.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Progress flags read by ConnectTask to pick the next request; they are reset on
        /// disconnect, timeout and going back.
        /// </summary>
        private bool isRegistered;
        private bool isPaired;
        /// <summary>
        /// Set by the timer tick and cleared again each time WaitConnect starts.
        /// </summary>
        private bool isTimeout;
        /// <summary>
        /// Chosen on load; when a find fails it decides between retrying (true) and ending the
        /// attempt (false).
        /// </summary>
        private bool isFirstUseFlow;
        private readonly DispatcherTimer timeoutTimer;

        public QrCodeConnectWindow()
        {
            InitializeComponent();

            if (Win32.FindUsbSerial())
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Found ViaTalk2 USB serial={GlobalEvent.UsbSerial}");
            }

            // Created here but not started; WaitConnect starts it. A DispatcherTimer ticks on the
            // UI thread, so TimeoutTimer_Tick can show a message box directly.
            timeoutTimer = new DispatcherTimer();
            timeoutTimer.Interval = TimeSpan.FromMinutes(STOP_TIMEOUT_MINUTES);
            timeoutTimer.Tick += TimeoutTimer_Tick;

            // The combined case is tested first because the single-flag cases are else-if
            // branches.
            if (GlobalEvent.IsTestWebSocket && GlobalEvent.IsTestAPI)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = "Test WebSocket + API";
            }
            else if (GlobalEvent.IsTestWebSocket)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = "Test WebSocket";
            }
            else if (GlobalEvent.IsTestAPI)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = "Test API";
            }

            labelVersion.Content = SystemInfo.GetVersionInfo();
        }

        private async void QrCodeConnectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hook is added here rather than in the constructor because the HwndSource exists
            // only once the window is shown; OnClosing removes it.
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // A missing serial sets Success to false before closing, while the internet check
            // below closes without touching Success.
            if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
            {
                MessageBox.Show(this, Properties.Resources.MsgSerialNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                Success = false;
                Close();
                return;
            }

            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
                return;
            }

            lableSerial.Content = Properties.Resources.ConnectVoiceId + GlobalEvent.UsbSerial;

            // Each handler added here is removed again in QrCodeConnectWindow_OnClosing.
            WpsGoClient.ServerConnected += WpsGoClient_ServerConnected;
            WpsGoClient.Paired += WpsGoClient_Paired;
            WpsGoClient.Found += WpsGoClient_Found;
            WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected += WpsGoClient_PenDisconnected;

            // An existing Uid is kept here; ConnectTask replaces it with a new one whenever it
            // opens a new socket.
            if (string.IsNullOrEmpty(WpsGoClient.Uid))
                WpsGoClient.Uid = Tools.Uid.GenerateUid();
            WpsGoClient.PenId = GlobalEvent.UsbSerial;

            qrControl.GenerateQrCode();

            // Closes any connection that was open before this window's flow begins.
            WpsGoClient.Close(true);

            // With both session flags false and LastPenId set, the tutorial is skipped and
            // connecting starts at once. Any one of the three being true shows the tutorial.
            isFirstUseFlow = GlobalEvent.IsActivatedThisSession || GlobalEvent.IsFirstHardwareUse || string.IsNullOrEmpty(Settings.Default.LastPenId);

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"OnLoaded isFirstUseFlow={isFirstUseFlow}, IsActivatedThisSession={GlobalEvent.IsActivatedThisSession}, IsFirstHardwareUse={GlobalEvent.IsFirstHardwareUse}, LastPenId={Settings.Default.LastPenId}, UsbSerial={GlobalEvent.UsbSerial}");
            if(isFirstUseFlow)
            {
                GlobalEvent.IsActivatedThisSession = false; // show install tutiorial only once per session
                GlobalEvent.IsFirstHardwareUse = false; // show install tutiorial only once per session

                // With the tutorial showing, connecting waits until AppConnectTutorial_OnNext
                // calls WaitConnect.
                appConnectTutorial.Visibility = Visibility.Visible;

                // After a success earlier in this session, the app-install step of the tutorial is
                // clicked through.
                if (GlobalEvent.HasConnectedSuccessfully)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "OnLoaded HasConnectedSuccessfully, skip app install tutorial.");
                    appConnectTutorial.ClickAppInstalled();
                }
                return;
            }

            // Yields to the dispatcher for 100 ms before starting.
            await Task.Delay(100);
            await WaitConnect();
        }

        /// <summary>
        /// Runs when the tutorial's Next fires; it swaps the tutorial for the QR view and then
        /// starts connecting.
        /// </summary>
        private async void AppConnectTutorial_OnNext(object sender, EventArgs e)
        {
            // switch on main window 
            appConnectTutorial.Visibility = Visibility.Hidden;
            qrControl.Visibility = Visibility.Visible;

            await Task.Delay(100);
            await WaitConnect();
        }

        /// <summary>
        /// Starts one connect attempt: it resets the status UI, starts the timeout and calls
        /// ConnectTask. On success it returns at once and the event handlers finish the chain; on
        /// failure the Retry button is enabled again.
        /// </summary>
        private async Task WaitConnect()
        {
            if (!Win32.IsConnectedToInternet())
            {
                EnableConnectOnUi(Properties.Resources.MsgCheckInternetOnConnect);
                return;
            }

            // The connecting image shows only while the QR view is hidden.
            if (qrControl.Visibility == Visibility.Visible)
            {
                imageConnectFail.Visibility = imageConnecting.Visibility = Visibility.Hidden;
            }
            else
            {
                imageConnecting.Visibility = Visibility.Visible;
                imageConnectFail.Visibility = Visibility.Hidden;
            }

            timeoutText.Visibility = Visibility.Hidden;
            connectTextPanel.Visibility = Visibility.Visible;
            btnRetry.IsEnabled = false;
            // The timer starts before isTimeout is cleared; both run on the UI thread, so the tick
            // cannot come in between.
            timeoutTimer.Start();
            isTimeout = false;

            // Removing before adding leaves exactly one subscription, even when Retry calls this
            // method many times.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.ServerDisconnected += WpsGoClient_ServerDisconnected;

            var serverConnected = await ConnectTask();
            if (serverConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WaitConnect()... leave on success.");
                return;
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WaitConnect()... failed.");
            // A null message makes EnableConnectOnUi stop the timer and enable Retry without
            // showing a message box.
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        /// <summary>
        /// Sends only the request for the furthest step reached, and returns true if that request
        /// succeeds. For example, isRegistered true and isPaired false sends RequestPair, and its
        /// success later raises Paired. The branches are exclusive, so a failed RequestFind returns
        /// false without trying the earlier steps.
        /// </summary>
        private async Task<bool> ConnectTask()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask()...");

            // Once the timer has stopped, whether by timeout, success or EnableConnectOnUi, every
            // delayed retry that reaches here gives up.
            if (!timeoutTimer.IsEnabled || isTimeout)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() exit because timeout is reached.");
                return false;
            }

            if (isPaired)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() already paired, requesting find...");
                if (await WpsGoClient.RequestFind())
                {
                    return true;
                }
            }
            else if (isRegistered)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() server already registered, requesting pair...");
                if (await WpsGoClient.RequestPair())
                {
                    return true;
                }
            }
            else if (WpsGoClient.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() websocket already connected, requesting register...");
                if (await WpsGoClient.RequestConnect())
                {
                    return true;
                }
            }
            else if (WpsGoClient.Connect(CONNECT_TIMEOUT_SECONDS))
            {
                WpsGoClient.Uid = Tools.Uid.GenerateUid();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"ConnectTask() connect success, requesting register with uid: {WpsGoClient.Uid}");

                GlobalEvent.CurrentConnectType = ConnectType.WpsGO;

                if (await WpsGoClient.RequestConnect())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs after registration succeeds. A server whose major version is not 1, such as
        /// "2.0.1", is disconnected and the upgrade prompt is shown. A missing or unparsable
        /// version still goes on to pairing.
        /// </summary>
        private async void WpsGoClient_ServerConnected(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(WpsGoClient.ServerVersion))
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Server connected, version=" + WpsGoClient.ServerVersion);

                if (Version.TryParse(WpsGoClient.ServerVersion, out var serverVersion))
                {
                    if (serverVersion.Major != 1)
                    {
                        WpsGoClient.Close(true);
                        ShowUpgradeRequiredMessage();
                        return;
                    }
                }
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Server connected, but version is null!");
            }

            isRegistered = true;
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Server connected, requesting pair.");
            if (!await WpsGoClient.RequestPair())
            {
                // EnableConnectOnUi shows the message and, while the QR view is visible, goes back
                // to the first page.
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        /// <summary>
        /// Marks the pairing so that ConnectTask retries begin at find, then asks the server to
        /// find the device.
        /// </summary>
        private async void WpsGoClient_Paired(object sender, EventArgs e)
        {
            isPaired = true;
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Paired, requesting find.");
            if (!await WpsGoClient.RequestFind())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        /// <summary>
        /// A successful find asks for device info, and WpsGoClient_DeviceInfo then finishes the
        /// chain. A failed find in the first-use flow waits 3 s and calls ConnectTask again;
        /// because isPaired is set, this repeats RequestFind. Outside that flow,
        /// DEVICE_NOT_CONNECTED still closes the window with Success true, and any other code shows
        /// the disconnect message.
        /// </summary>
        private async void WpsGoClient_Found(object sender, FindResult e)
        {
            if (e.Code == DeviceReturnCode.SUCCESS)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found success, requesting device info.");
                await WpsGoClient.RequestDeviceInfo();
            }
            else
            {
                if(isFirstUseFlow)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found fail in first-use flow, try again.");
                    Console.WriteLine("WpsGoClient_Found calling ConnectTask()");

                    await Task.Delay(CONNECT_DELAY_MS);
                    // The window or the timer may have changed during the 3-second wait, so this
                    // is checked again before retrying.
                    if (!timeoutTimer.IsEnabled || isClosed || isTimeout)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_Found()... leave on timeout.");
                        return;
                    }

                    var serverConnected = await ConnectTask();
                    if (serverConnected)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_Found()... leave on success retry.");
                        return;
                    }
                    // Passing EventArgs.Empty makes that handler skip its message box. If the
                    // timer is still running, it waits and retries once more before tearing down.
                    WpsGoClient_PenDisconnected(null, EventArgs.Empty);
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found fail and has LastPenId, code=" + e.Code);
                    if(e.Code == DeviceReturnCode.DEVICE_NOT_CONNECTED)
                    {
                        // CloseAction runs through the dispatcher, so Success becomes true and the
                        // window closes on the UI thread.
                        Dispatcher.Invoke(CloseAction);
                    }
                    else
                    {
                        EnableConnectOnUi(Properties.Resources.MsgDisconnected);
                    }
                }
            }
        }

        /// <summary>
        /// Last step of the chain. Stopping the timer first keeps the timeout from firing on a
        /// finished connection. The saved LastPenId makes the next load skip the tutorial when the
        /// session flags are false. HasConnectedSuccessfully makes the install step be skipped on
        /// later loads in this session.
        /// </summary>
        private void WpsGoClient_DeviceInfo(object sender, WpsGoDeviceInfo e)
        {
            timeoutTimer.Stop();

            (string scanLang, string scanLangVariant) = Languages.OcrIdToLanguageCodeWpsGo(e.ScanLang.ToString(), false);
         
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Got device info, setting language id={e.ScanLang} name={scanLang} varian={scanLangVariant}.");
            Settings.Default.LastScanLang = scanLang;
            Settings.Default.LastScanLangVariant = scanLangVariant;
            Settings.Default.LastPenId = WpsGoClient.PenId;
            Settings.Default.Save();

            GlobalEvent.HasConnectedSuccessfully = true;

            WpsGoClient.StartHeartbeat();

            Dispatcher.Invoke(CloseAction);
        }

        /// <summary>
        /// Marks the outcome as successful before closing, so OnClosing and the caller see Success
        /// as true.
        /// </summary>
        private void CloseAction()
        {
            Success = true;
            Close();
        }

        /// <summary>
        /// While the timer runs, it first makes one delayed retry. If that cannot start, or the
        /// timer is already stopped, it tears down: it drops the ServerDisconnected handler, closes
        /// the client, resets progress, stops the timer and shows the failed state.
        /// </summary>
        private async void WpsGoClient_PenDisconnected(object sender, EventArgs e)
        {
            if (timeoutTimer.IsEnabled)
            {
                Console.WriteLine("WpsGoClient_PenDisconnected calling ConnectTask()");

                await Task.Delay(CONNECT_DELAY_MS);
                // Closing during the wait has already kept or closed the connection.
                if (isClosed)
                    return;

                var serverConnected = await ConnectTask();
                if (serverConnected)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_PenDisconnected()... leave on success retry.");
                    return;
                }
            }

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "WpsGoClient_PenDisconnected()");
            // The ServerDisconnected handler is removed before Close(false); the next WaitConnect
            // adds it back.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Close(false);

            isRegistered = false;
            isPaired = false;
            timeoutTimer.Stop();

            string msg = Properties.Resources.MsgDisconnected;
            // Only the internal call from WpsGoClient_Found passes EventArgs.Empty, so only that
            // path closes silently.
            if (e != EventArgs.Empty)
                EnableConnectOnUi(msg);

            GlobalEvent.CurrentConnectType = ConnectType.None;
            
            // The fail image shows only when the QR view is hidden; the timeout text is shown in
            // both cases.
            Dispatcher.Invoke(() => 
            {
                timeoutText.Visibility= Visibility.Visible;
                imageConnecting.Visibility = Visibility.Hidden;
                if (qrControl.Visibility == Visibility.Visible)
                    imageConnectFail.Visibility = Visibility.Hidden;
                else
                    imageConnectFail.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Clearing both flags makes the next ConnectTask start again from register or from a
        /// socket connect, depending on WpsGoClient.IsConnected.
        /// </summary>
        private void WpsGoClient_ServerDisconnected(object sender, MessageArgs e)
        {
            string msg = Properties.Resources.MsgDisconnected;
            EnableConnectOnUi(msg);

            GlobalEvent.CurrentConnectType = ConnectType.None;

            isRegistered = false;
            isPaired = false;
        }

        /// <summary>
        /// The registered close message closes the window with Success false and shuts the
        /// application down. The msg != 0 test keeps a closeMsg of zero from matching message 0.
        /// Every message returns zero with handled left unchanged.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got VIATALK2_CLOSE message, will close.");
                Success = false;
                Close();
                Application.Current.Shutdown();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Stops the timer and removes every client handler first. The connection is kept with a
        /// heartbeat when the pen is connected, or when pairing succeeded and a LastPenId is saved;
        /// otherwise it is closed.
        /// </summary>
        private void QrCodeConnectWindow_OnClosing(object sender, CancelEventArgs e)
        {
            timeoutTimer.Stop();

            WpsGoClient.ServerConnected -= WpsGoClient_ServerConnected;
            WpsGoClient.Paired -= WpsGoClient_Paired;
            WpsGoClient.Found -= WpsGoClient_Found;
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected -= WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;

            if (!WpsGoClient.IsPenConnected)
            {
                if(isPaired && !string.IsNullOrEmpty(Settings.Default.LastPenId) )
                {
                    Console.WriteLine("Already paired and has LastPenId, will not close websocket.");
                    WpsGoClient.StartHeartbeat();
                    Settings.Default.LastConnectType = (int) ConnectType.WpsGO;
                }
                else
                    WpsGoClient.Close(true);
            }
            else
            {
                WpsGoClient.StartHeartbeat();
                Settings.Default.LastConnectType = (int) ConnectType.WpsGO;
            }

            // Set only after cleanup; async handlers resuming from Task.Delay check it and stop.
            isClosed = true;

            hSource?.RemoveHook(WndProc);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType);
        }

        private async void BtnRetry_OnClick(object sender, RoutedEventArgs e)
        {
            await WaitConnect();
        }

        /// <summary>
        /// Acts only while the window is open and no pen is connected. It closes the client, resets
        /// progress, reports the timeout and returns to the tutorial.
        /// </summary>
        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached.");
            timeoutTimer.Stop();
            isTimeout = true;

            if (!isClosed && !WpsGoClient.IsPenConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                WpsGoClient.Close(false);
                // Called with null so that only the timeout message below is shown, not a second
                // one.
                EnableConnectOnUi(null);
                isRegistered = false;
                isPaired = false;

                MessageBox.Show(this, Properties.Resources.MsgConnectTimeout, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);

                BackToFirstPage();
            }
        }

        /// <summary>
        /// Always stops the timer, even when the UI part is skipped, and runs the UI part on the
        /// dispatcher thread. The UI part does nothing after close or while the tutorial is
        /// visible. A non-empty message is shown, and a visible QR view then goes back to the first
        /// page.
        /// </summary>
        private void EnableConnectOnUi(string errorMessage)
        {
            timeoutTimer.Stop();

            if (Dispatcher.CheckAccess())
                InternalEnableConnect();
            else
                Dispatcher.Invoke(InternalEnableConnect);

            void InternalEnableConnect()
            {
                if (isClosed)
                    return;

                if (appConnectTutorial.Visibility == Visibility.Visible)
                {
                    // skip error message
                    return;
                }

                connectTextPanel.Visibility = Visibility.Hidden;
                btnRetry.IsEnabled = true;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);

                    if(qrControl.Visibility == Visibility.Visible)
                    {
                        // BackToFirstPage shows the tutorial before its own EnableConnectOnUi
                        // call, so that nested call returns early instead of looping.
                        BackToFirstPage();
                    }
                }
            }
        }

        /// <summary>
        /// Tags every entry with the "QrCodeConnect" source.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("QrCodeConnect", level, log);
        }

        private void BtnShowQR_OnClick(object sender, RoutedEventArgs e)
        {
            qrControl.Visibility = Visibility.Visible;
            imageConnectFail.Visibility = imageConnecting.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs on the dispatcher: shows the update prompt, opens the fixed download address
        /// through Utility.GoURL, then closes the window.
        /// </summary>
        private void ShowUpgradeRequiredMessage()
        {
            this.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(Properties.Resources.MsgPcNeedUpdate, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                string urlDownload = "https://dw.vendor.example/public/Download/AIVoiceWriter/AiVoiceWriterSetup.exe";
                Utility.GoURL(urlDownload);
                this.Close();
            });
        }

        /// <summary>
        /// Handles going back from the QR view to the tutorial. The tutorial's
        /// ConnectAndGenerateQrCode runs only when its ask grid is not visible. Connecting then
        /// stops with Close(true).
        /// </summary>
        private async void QrControl_OnBack(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // switch into app tutorial page, regenerate another qr code if need
            appConnectTutorial.Visibility = Visibility.Visible;

            if (!appConnectTutorial.askGrid.Visibility.Equals(Visibility.Visible))
            {
                await appConnectTutorial.ConnectAndGenerateQrCode();
            }

            qrControl.Visibility = Visibility.Hidden;

            await Task.Delay(100);
            timeoutTimer.Stop();
            WpsGoClient.Close(true);
            // The tutorial is visible by now, so this call only stops the timer.
            EnableConnectOnUi(null);
            isRegistered = false;
            isPaired = false;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Works like QrControl_OnBack, but it steps the tutorial back through its BtnBack_OnClick
        /// and closes the client with Close(false).
        /// </summary>
        private async void BackToFirstPage()
        {
            this.Cursor = Cursors.Wait;

            // switch into app tutorial page, regenerate another qr code if need
            appConnectTutorial.Visibility = Visibility.Visible;
            appConnectTutorial.BtnBack_OnClick(null, null);

            qrControl.Visibility = Visibility.Hidden;

            await Task.Delay(100);
            timeoutTimer.Stop();
            WpsGoClient.Close(false);
            // The tutorial is visible by now, so this call only stops the timer and adds no
            // message box.
            EnableConnectOnUi(null);
            isRegistered = false;
            isPaired = false;
            this.Cursor = Cursors.Arrow;
        }
    }
}
