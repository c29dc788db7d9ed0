/*
 * Runs the translation chat window. On load it checks the internet connection and sets up an
 * embedded WebView2 browser. It then either joins a guest room straight away or lets the host pick
 * a name, a host language and guest languages before creating a room through TChatApi. A shared
 * TaskManager holds the room info and the current TaskState: each handler reports its step to it,
 * and the closing handler asks it which step comes next, cancelling the close while a chat or
 * export is running. Messages posted by the web page drive the export, and window messages
 * registered by name let another process close or restore the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Documents;
using AiVoiceWriter;
using LLMTasksHelper;
using LLMTasksHelper.Translate;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using TranslationChat.Properties;
using TranslationChat.Utils;
using WpsGoWifi;
using WpsGoWifi.Tools;
using WpsGoWifi.Translate;
using static System.String;
using static LLMTasksHelper.TaskModel;
using static TranslationChat.Utils.LanguageHelper;
using TCHAT_OP = WpsGoWifi.Tools.TCHAT_OP;
using LOG_LEVEL = WpsGoWifi.LOG_LEVEL;

namespace TranslationChat
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Client for the chat service, pointed at the test or live endpoint by App.IsTestAPI; it
        /// is disposed only in the final branch of the closing handler.
        /// </summary>
        private readonly TChatApi _chatApi;
        /// <summary>
        /// JWT built once per window from the app identity; used for the room check, for creating a
        /// room and in the guest room URL.
        /// </summary>
        private readonly string _token;
        /// <summary>
        /// Holds the current TaskState and the RoomInfo of a created room; state changes go through
        /// TellingNextAction, whose bool result gates some steps below.
        /// </summary>
        private readonly TaskManager taskManager = new TaskManager();

        /// <summary>
        /// Set on load and used both to add and to remove the WndProc hook.
        /// </summary>
        private HwndSource? hwndSource;
        /// <summary>
        /// Registering the same name in any process yields the same message ID, so another program
        /// can post these to this window; WndProc compares incoming messages against both values.
        /// </summary>
        private readonly uint closeMsg = Win32.RegisterWindowMessage("VIATALK2_CLOSE");
        private readonly uint restoreMsg = Win32.RegisterWindowMessage("TCHAT_RESTORE");
        private const int _max_lang = 3;
        private readonly MultiLangSelectorItemContainer multiLangSelectorItemContainer = new MultiLangSelectorItemContainer(_max_lang);
        /// <summary>
        /// Limits checked by CheckInformationsForCreating: the user limit must be 2 to _max_guests
        /// and the host name at most _max_name_length characters.
        /// </summary>
        private const int _max_guests = 10;
        private const int _max_name_length = 20;

        public MainWindow()
        {
            InitializeComponent();
            _chatApi = new TChatApi(App.IsTestAPI);
            _token = JwtUtil.GenerateJWT(new AppInfo
            {
                USER_ID = App.UsbSerial,
                PLATFORM = "Windows",
                PRODUCT_NAME = "AiVoiceWriter",
                PRODUCT_VERSION = "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3)
            });

            // Labels the window when the test endpoint is in use.
            if (App.IsTestAPI)
            {
                labelDebug.Content = "Test API";
            }

            WriteLog(LOG_LEVEL.DEBUG, "TChat MainWindow created with url=" + _chatApi.ENDPOINT);
        }

        /// <summary>
        /// async void because it is an event handler, so exceptions after an await are not returned
        /// to any caller. Order matters: the WebView2 core must exist before its settings and
        /// events are touched, and the host menu must be filled before the saved index is applied.
        /// </summary>
        private async void AiChatWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.WARN, "AiChatWindow_OnLoaded");
            // Without a connection the window closes right away, before any WebView2 setup.
            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgCheckInternetOnConnect,
                    WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
                return;
            }
            // InitWebviewEnvironment shows its own message when it fails, so on false the user
            // sees that message and then this one before the window closes.
            if (!await InitWebviewEnvironment())
            {
                MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgWebviewTooLow,
                    WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
                return;
            }
            // Context menus and dev tools stay enabled only against the test API.
            if (!App.IsTestAPI)
            {
                webView2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView2.CoreWebView2.Settings.AreDevToolsEnabled = false; // F12
            }

            // Pop-up requests from the page are routed to the system's default handler instead of
            // opening new WebView2 windows.
            webView2.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            WindowInteropHelper helper = new WindowInteropHelper(this);
            int screenHeight = GetMonitorHeight(helper.Handle);
            WriteLog(LOG_LEVEL.DEBUG, "screenHeight:" + screenHeight);
            DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
            // Height is in device-independent units while the monitor work area is in pixels, so
            // it is scaled by DpiScaleY first. Example: Height 900 at 150% is 1350 px; on a 1040
            // px work area the window moves to Top 10 and gets Height 1040/1.5 - 10 ≈ 683.3. A
            // screenHeight of 0 means the monitor query failed, and no resize happens.
            if (screenHeight > 0 && (int)(Height * dpiScale.DpiScaleY) > screenHeight)
            {
                Top = 10;
                // MinHeight is lowered first so that the smaller Height can be set, then raised to
                // the new Height, with a floor of 100, so the user cannot shrink the window below
                // it.
                MinHeight = 100;
                Height = screenHeight / dpiScale.DpiScaleY - 10;
                MinHeight = Math.Max(100, Height);
                WriteLog(LOG_LEVEL.WARN, "Set new height to:" + Height);
            }

            // Hooks WndProc so the registered close and restore messages reach this window; if the
            // window has no HwndSource the cast gives null and the hook is skipped.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource?.AddHook(WndProc);
            MatomoAnalytics.Init();

            // Guest mode: a room ID passed to the app skips host setup, the room check and the
            // option panel, and joins the room with this window's token. The logged URL leaves the
            // token out.
            if (!IsNullOrEmpty(App.GuestRoomId))
            {
                string url = _chatApi.ENDPOINT + "/room/" + App.GuestRoomId + "?token=" + _token;
                WriteLog(LOG_LEVEL.DEBUG, "Start guest with url: " + _chatApi.ENDPOINT + "/room/" + App.GuestRoomId);
                webView2.Source = new Uri(url);
                webView2.Visibility = Visibility.Visible;
                optionPanel.Visibility = Visibility.Collapsed;
                taskManager.TellingNextAction(TaskState.Chating_notHost);
                MatomoAnalytics.TrackTChat(TCHAT_OP.START_GUEST);
                return;
            }
            MatomoAnalytics.TrackTChat(TCHAT_OP.START_HOST);
            // Two separate views are built, one for the host combo box and one for the
            // add-language context menu, with a different second argument for each.
            LanguageMenuHelper.UpdateLanguageMenu(out var lcvh, false, WriteLog);
            cbHostLang.ItemsSource = lcvh;
            // Subscribed after ItemsSource is set and before the saved index is applied, so
            // restoring the index below also passes the host language to the selector container.
            cbHostLang.SelectionChanged += cbHostLang_SelectionChanged;
            LanguageMenuHelper.UpdateLanguageMenu(out var lcv, true, WriteLog);
            bcmAddLang.ItemsSource = lcv;
            
            // A negative saved index means no host language was saved yet. The UI culture is then
            // matched against each item's LanguageCode, for example de-DE gives the key "de". If
            // nothing matches, the selection is left as it is.
            if (Settings.Default.HostLanguage >= 0)
            {
                cbHostLang.SelectedIndex = Settings.Default.HostLanguage;
            }
            else
            {
                string locale = CultureInfo.CurrentUICulture.Name;
                string? key = locale switch
                {
                    "zh-TW" => "zh_tw",
                    "zh-CN" => "zh_tw",
                    "zh-HK" => "zh_tw",
                    _ => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                };
                for (int i = 0; i < cbHostLang.Items.Count; i++)
                {
                    LangModel? item = cbHostLang.Items[i] as LangModel;
                    if (item != null)
                    {
                        if (item.LanguageCode == key)
                        {
                            cbHostLang.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            tbHostName.Text = Settings.Default.HostUserName;
            // With no selection, SelectedIndex is -1 and GetItemAt throws; the error is only
            // logged and loading continues.
            try
            {
                LangModel hostItem = lcvh.GetItemAt(cbHostLang.SelectedIndex) as LangModel;
                multiLangSelectorItemContainer.SetHost(hostItem);
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.WARN, "SetHost() error: " + ex);
            }
            // Guest languages from the last session are loaded, then the list box is bound to the
            // container's item collection.
            multiLangSelectorItemContainer.LoadSelectedLanguageWithoutHost();
            lbMultiLang.ItemsSource = multiLangSelectorItemContainer.MultiLangSelectorItemModels;

            // The status decides the flow. 202 leads to room creation, 403 asks whether to
            // continue the last chat, 401 and 440 show token and clock messages, and any other
            // value is shown with its number. The option panel becomes usable only on 202, or on
            // 403 when the user answers No.
            int status = await CheckChatroom();
            WriteLog(LOG_LEVEL.DEBUG, "CheckChatroom() status=" + status);
            if (status == 403)
            {
                if (MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgContinueLastChat,
                        WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.Yes)
                {
                    // Continue sends only the host name and language; the user limit stays -1 and
                    // no guest languages are sent.
                    await CreateChatroom(CreateTChatAction.Continue);
                    MatomoAnalytics.TrackTChat(TCHAT_OP.CONTINUE);
                    return;
                }
            }
            else if (status != 202)
            {
                if (status == 401)
                    MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgInvalidToken, WpsGoWifi.Properties.Resources.TitleTChat,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (status == 440)
                {
                    MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgClockOff, WpsGoWifi.Properties.Resources.TitleTChat,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                } else
                {
                    string msg = WpsGoWifi.Properties.Resources.MsgConnectTimeout + $" ({status})";
                    MessageBox.Show(this, msg, WpsGoWifi.Properties.Resources.TitleTChat,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            taskManager.TellingNextAction(TaskState.CreatingRoom);
            optionPanel.IsEnabled = true;
        }

        /// <summary>
        /// Every new-window request is cancelled. Only absolute http, https and mailto URIs go to
        /// the shell, so other schemes such as file are dropped after being logged.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            WriteLog(LOG_LEVEL.INFO, $"CoreWebView2_NewWindowRequested {e.Uri}");
            e.Handled = true;
            if (!IsNullOrEmpty(e.Uri) && Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri? uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
            {
                try
                {
                    // UseShellExecute is needed on .NET Core and later for a URL to open in the
                    // default browser or mail client.
                    Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.WARN, "Error opening URL: " + ex);
                }
            }
        }

        /// <summary>
        /// Closing follows the TaskState that TaskManager reports. Every branch except the last
        /// cancels this close and may call Close later, which runs this handler again with the new
        /// state. Only the final branch releases the API client, the WebView2 control and the hook,
        /// and saves the host settings.
        /// </summary>
        private void AiChatWindow_OnClosing(object? sender, CancelEventArgs e)
        {
            WriteLog(LOG_LEVEL.DEBUG, "AiChatWindow_OnClosing");
            TaskState nextState = taskManager.AskForClosingWindow();
            WriteLog(LOG_LEVEL.DEBUG, "nextState =" + nextState);
            // A host with a room goes to the export flow instead of closing.
            if (nextState == TaskState.AskingDownload)
            {
                e.Cancel = true;
                OpenDownloadPage();
            }
            else if (nextState == TaskState.AskingDownload_notHost)
            {
                // A guest has no room to delete, so only the download step is entered.
                e.Cancel = true;
                NavigateToDownloadPage();
            }
            else if (nextState is TaskState.ChoosingDownloadOptions or TaskState.DuringDownload)
            {
                // During an export the user must confirm leaving. On Yes the state becomes
                // Closing, MessageBoxHelper is told the box has closed, and Close runs again after
                // a 500 ms pause.
                e.Cancel = true;
                // Invoke with an async lambda returns at the first await, so the delay and the
                // second Close run later on the UI thread, after this handler has finished.
                Dispatcher.Invoke(async () =>
                {
                    if (MessageBoxWithTaskStore.ShowWithYesNo(this, taskManager.GetMakeSureMessage(), WpsGoWifi.Properties.Resources.TitleTChat))
                    {
                        taskManager.TellingNextAction(TaskState.Closing);
                        MessageBoxHelper.NotifyMessageBoxIsClosed(out _);
                        await Task.Delay(500);
                        Close();
                    }
                });
            }
            else if (nextState == TaskState.Chating)
            {
                // A host with a live chat must confirm; Yes leads to the same export flow as
                // AskingDownload rather than to closing.
                e.Cancel = true;
                Dispatcher.Invoke(() =>
                {
                    if (MessageBoxWithTaskStore.ShowWithYesNo(this, WpsGoWifi.Properties.Resources.MsgExistChat, WpsGoWifi.Properties.Resources.TitleTChat))
                    {
                        taskManager.TellingNextAction(TaskState.AskingDownload);
                        OpenDownloadPage();
                    }
                });
            }
            else if (nextState == TaskState.Chating_notHost)
            {
                // A guest in a chat closes directly after confirming, using the same Closing,
                // notify and delay steps as the export case.
                e.Cancel = true;
                Dispatcher.Invoke(async () =>
                {
                    if (MessageBoxWithTaskStore.ShowWithYesNo(this, WpsGoWifi.Properties.Resources.MsgExistChat, WpsGoWifi.Properties.Resources.TitleTChat))
                    {
                        taskManager.TellingNextAction(TaskState.Closing);
                        MessageBoxHelper.NotifyMessageBoxIsClosed(out _);
                        await Task.Delay(500);
                        Close();
                    }
                });
            }
            else
            {
                // Final teardown. The controls are still readable after webView2 is disposed. The
                // host language is stored by index, so restoring it relies on the language list
                // keeping the same order between runs.
                _chatApi.Dispose();
                webView2.Dispose();
                hwndSource?.RemoveHook(WndProc);
                multiLangSelectorItemContainer?.SaveSelectedLanguageWithoutHost();
                Settings.Default.HostLanguage = cbHostLang.SelectedIndex;
                Settings.Default.HostUserName = tbHostName.Text;
                Settings.Default.Save();
            }
        }

        private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Uses a fixed user data folder for the browser. Any failure, such as a missing WebView2
        /// runtime, is caught, shown to the user and returned as false.
        /// </summary>
        private async Task<bool> InitWebviewEnvironment()
        {
            WriteLog(LOG_LEVEL.DEBUG, "InitWebviewEnvironment...");
            string tempPath = Utility.Webview2TChat;
            try
            {
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                var env = await CoreWebView2Environment.CreateAsync(null, tempPath);
                await webView2.EnsureCoreWebView2Async(env);
                // Subscribed once the core exists; messages from the page drive the export flow.
                webView2.WebMessageReceived += WebView2_WebMessageReceived;
                WriteLog(LOG_LEVEL.DEBUG, "InitWebviewEnvironment... done.");
                return true;
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.ERROR, "Failed to set webview2 data: " + e);
                MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgWebviewNotFound,
                    WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Messages arrive as JSON whose type string is compared with WebviewMessageType names.
        /// Unknown types are ignored, and any parse error is only logged.
        /// </summary>
        private void WebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            WriteLog(LOG_LEVEL.DEBUG, "WebView2_WebMessageReceived");
            try
            {
                var msg = System.Text.Json.JsonSerializer.Deserialize<WebviewMessage>(e.WebMessageAsJson);
                WriteLog(LOG_LEVEL.DEBUG, "Webveiw2 message type = " + msg.type);
                if (msg.type == WebviewMessageType.closeChatroom.ToString())
                {
                    // BeginInvoke defers the close until this handler has returned; the window
                    // closes only if TaskManager accepts TellClosed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (taskManager.TellingNextAction(TaskState.TellClosed))
                            Close();
                    }));
                }
                else if (msg.type == WebviewMessageType.startDownloading.ToString())
                {
                    taskManager.TellingNextAction(TaskState.DuringDownload);
                }
                else if (msg.type == WebviewMessageType.chatDownload.ToString())
                {
                    // msg.data is itself a JSON string and is parsed again into
                    // ExportedChatDataResult; the save goes ahead only if TaskManager accepts
                    // ChoosingOutputPath.
                    if (!IsNullOrEmpty(msg.data) && taskManager.TellingNextAction(TaskState.ChoosingOutputPath))
                    {
                        WriteLog(LOG_LEVEL.DEBUG, "Webveiw2 message data = " + msg.data);
                        var msg_data = System.Text.Json.JsonSerializer.Deserialize<ExportedChatDataResult>(msg.data);
                        if (msg_data != null)
                        {
                            // The save starts a BackgroundWorker, which hands SaveExportedData
                            // back to the UI thread for the folder dialog and the message boxes.
                            Action startSave = () =>
                            {
                                BackgroundWorker bw = new BackgroundWorker();
                                bw.DoWork += BackgroundWorker_DoWork;
                                bw.RunWorkerAsync(msg_data);
                            };
                            // If TryStoreTaskDuringMessageBox takes the action, it is left to run
                            // later; when it returns false the save starts now.
                            if (!MessageBoxWithTaskStore.TryStoreTaskDuringMessageBox(startSave))
                            {
                                startSave();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "WebView2_WebMessageReceived error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a pool thread. Dispatcher.Invoke blocks it until the save, including its
        /// dialogs, is finished; only then is the worker unsubscribed and disposed.
        /// </summary>
        private void BackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            WriteLog(LOG_LEVEL.DEBUG, "BackgroundWorker_DoWork ... SaveExportedData");
            if (e.Argument is ExportedChatDataResult data)
            {
                Dispatcher.Invoke(() =>
                {
                    SaveExportedData(data);
                });
            }

            if (sender is BackgroundWorker bw)
            {
                bw.DoWork -= BackgroundWorker_DoWork;
                bw.Dispose();
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every window instance and saves run one at a time.
        /// </summary>
        private static readonly object _saveExportedData_lock = new object();
        /// <summary>
        /// The summary, checklist and chat history are each written in their own try, so one
        /// failure does not stop the others; failures are listed under the finish message. Missing
        /// content is written as an empty string, and a missing file name falls back to
        /// ExportedChatData.GetExportedFileName for that type and language.
        /// </summary>
        private void SaveExportedData(ExportedChatDataResult data)
        {
            WriteLog(LOG_LEVEL.INFO, "SaveExportedData...");
            lock (_saveExportedData_lock)
            {
                WriteLog(LOG_LEVEL.INFO, "SaveExportedData ... enter");
                string? destFolder = FileManager.OpenFolderBrowser(out var folderError);
                // A folder error is only logged; an empty folder then takes the branch for no
                // chosen folder.
                if (!IsNullOrEmpty(folderError))
                {
                    WriteLog(LOG_LEVEL.ERROR, folderError);
                }
                if (!IsNullOrEmpty(destFolder))
                {
                    List<string> msglist = new List<string>();
                    try
                    {
                        FileManager.WriteFile(data.summary_rel ?? "", destFolder, GetExportFileName(destFolder, data.summary_fileName ?? ExportedChatData.GetExportedFileName(ExportedChatDataType.summary, data.lang_id)));
                    }
                    catch (Exception e)
                    {
                        WriteLog(LOG_LEVEL.ERROR, "SaveExportedData error1: " + e.Message);
                        msglist.Add(WpsGoWifi.Properties.Resources.ExportSummaryFailed + ' ' + e.Message);
                    }
                    try
                    {
                        FileManager.WriteFile(data.checklist_rel ?? "", destFolder, GetExportFileName(destFolder, data.checklist_fileName ?? ExportedChatData.GetExportedFileName(ExportedChatDataType.checklist, data.lang_id)));
                    }
                    catch (Exception e)
                    {
                        WriteLog(LOG_LEVEL.ERROR, "SaveExportedData error2: " + e.Message);
                        msglist.Add(WpsGoWifi.Properties.Resources.ExportChecklistFailed + ' ' + e.Message);
                    }
                    try
                    {
                        FileManager.WriteFile(data.chatHistory_rel ?? "", destFolder, GetExportFileName(destFolder, data.chatHistory_fileName ?? ExportedChatData.GetExportedFileName(ExportedChatDataType.chatHistory, data.lang_id)));
                    }
                    catch (Exception e)
                    {
                        WriteLog(LOG_LEVEL.ERROR, "SaveExportedData error3: " + e.Message);
                        msglist.Add(WpsGoWifi.Properties.Resources.ExportChatHistoryFailed + ' ' + e.Message);
                    }

                    // After the summary message the folder opens in Explorer and the window closes
                    // with the state set to Closing.
                    try
                    {
                        MessageBox.Show(this, WpsGoWifi.Properties.Resources.FinishDownloading + '\n' + Join("\n", msglist),
                            WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Information);
                        Process.Start("explorer.exe", destFolder);
                        taskManager.TellingNextAction(TaskState.Closing);
                        Close();
                    }
                    catch (Exception e)
                    {
                        WriteLog(LOG_LEVEL.ERROR, "SaveExportedData error4: " + e.Message);
                    }
                }
                else
                {
                    // With no folder chosen, the state goes back to ChoosingDownloadOptions, and
                    // true is passed on to TaskManager as the second argument.
                    WriteLog(LOG_LEVEL.WARN, "SaveExportedData error: not choose output folder.");
                    taskManager.TellingNextAction(TaskState.ChoosingDownloadOptions, true);
                }
            }

            WriteLog(LOG_LEVEL.INFO, "SaveExportedData... done.");
        }

        /// <summary>
        /// Rejects names that resolve outside destFolder by comparing full paths against the base
        /// plus a trailing separator. Example: C:\Out becomes C:\Out\; "a.txt" resolves to
        /// C:\Out\a.txt and passes, while "..\x.txt" resolves to C:\x.txt and throws IOException,
        /// which the caller records as that file's failure. The separator keeps C:\Out2 from
        /// matching C:\Out, and case is ignored.
        /// </summary>
        private static string GetExportFileName(string destFolder, string fileName)
        {
            string baseFull = Path.GetFullPath(destFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(destFolder, fileName));
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Invalid file name: " + fileName);
            }
            return fileName;
        }

        /// <summary>
        /// Each member name becomes the type string of a message sent to the page.
        /// </summary>
        private enum SendToWebviewType
        {
            chatData,
        }

        /// <summary>
        /// Wraps data as a {type, data} object, serialises it with Newtonsoft and posts it as a
        /// plain string, which the page must parse itself. If the WebView2 core is not ready, the
        /// null-conditional calls skip the post.
        /// </summary>
        private void SendToWebview(SendToWebviewType type, object data)
        {
            WriteLog(LOG_LEVEL.INFO, "SendToWebview");
            string msg = JsonConvert.SerializeObject(new
            {
                type = type.ToString(),
                data = data,
            });
            try
            {
                webView2?.CoreWebView2?.PostWebMessageAsString(msg);
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "SendToWebview error: " + ex.Message);
            }
        }

        /// <summary>
        /// Hides old errors before validating. The event is tracked when validation passes and
        /// creation was tried, whether or not the server accepted the room.
        /// </summary>
        private async void BtnCreate_OnClick(object sender, RoutedEventArgs e)
        {
            tbHostNameError.Visibility = lbNotifyError.Visibility = Visibility.Collapsed;
            if (!await CheckInformationsForCreating()) return;
            MatomoAnalytics.TrackTChat(TCHAT_OP.NEW);
        }

        private async Task<bool> CheckInformationsForCreating()
        {
            WriteLog(LOG_LEVEL.INFO, "CheckInformationsForCreating()");
            // The user limit must parse and lie between 2 and 10; values such as 1, 11 or
            // non-numbers show the general error.
            if (!int.TryParse(tbUserLimit.Text, out var userLimit) || userLimit <= 1 || userLimit > _max_guests)
            {
                lbNotifyError.Visibility = Visibility.Visible;
                lbNotifyError.Text = WpsGoWifi.Properties.Resources.IlligalInputAndPleaseRetry;
                return false;
            }
            // The name must not be blank and may have at most 20 characters. Length is measured
            // before trimming, while CreateChatroom sends the trimmed name.
            if (IsNullOrWhiteSpace(tbHostName.Text) || tbHostName.Text.Length > _max_name_length)
            {
                tbHostNameError.Visibility = Visibility.Visible;
                tbHostNameError.Text = WpsGoWifi.Properties.Resources.MsgUserNameTooLong;
                return false;
            }

            await CreateChatroom(CreateTChatAction.New, multiLangSelectorItemContainer.GetLangCodeArray(), userLimit);
            return true;
        }

        /// <summary>
        /// Host export flow: deleting the room on the server returns the chat data, which is passed
        /// to the page, and the window shrinks to 450x450 for the download options. Without stored
        /// room info or returned data the window closes instead.
        /// </summary>
        private async void OpenDownloadPage()
        {
            WriteLog(LOG_LEVEL.INFO, "OpenDownloadPage()");
            if (!taskManager.GetRoomInfo(out RoomInfo roomInfo))
            {
                WriteLog(LOG_LEVEL.ERROR, "OpenDownloadPage() failed by empty room info");
                taskManager.TellingNextAction(TaskState.Closing);
                Close();
                return;
            }
            var delRel = await _chatApi.DeleteTChat(roomInfo.RoomId, roomInfo.Token);
            if (delRel?.data != null)
            {
                // The intro dialog is modal, so the data is sent only after the user dismisses it,
                // unless the setting turns the dialog off.
                if (!Settings.Default.NotShowAssistantBeginWnd)
                {
                    AiMeetingAssistantWindow w = new AiMeetingAssistantWindow();
                    w.Owner = this;
                    w.ShowDialog();
                }

                SendToWebview(SendToWebviewType.chatData, delRel.data);
                MinHeight = 450;
                Height = 450;
                MinWidth = 450;
                Width = 450;
                taskManager.TellingNextAction(TaskState.ChoosingDownloadOptions);
            }
            else
            {
                WriteLog(LOG_LEVEL.INFO, "OpenDownloadPage() close because no TChat data!");
                taskManager.TellingNextAction(TaskState.Closing);
                Close();
            }
        }

        /// <summary>
        /// Guest version of OpenDownloadPage: no server call and no resize, only the optional intro
        /// dialog and the state change.
        /// </summary>
        private void NavigateToDownloadPage()
        {
            WriteLog(LOG_LEVEL.INFO, "NavigateToDownloadPage()");

            if (!Settings.Default.NotShowAssistantBeginWnd)
            {
                AiMeetingAssistantWindow w = new AiMeetingAssistantWindow();
                w.Owner = this;
                w.ShowDialog();
            }

            taskManager.TellingNextAction(TaskState.ChoosingDownloadOptions);
        }

        /// <summary>
        /// Disables the options while the request runs. On 200 the returned room id and token build
        /// the room URL and are stored in TaskManager for the later delete. On any other status the
        /// server message is shown and the options are enabled again.
        /// </summary>
        private async Task CreateChatroom(CreateTChatAction action, string[]? supportedLanguages = null, int userLimit = -1)
        {
            WriteLog(LOG_LEVEL.INFO, "CreateChatroom() action=" + action);
            optionPanel.IsEnabled = false;
            // If no host item is selected, a null code is passed to LocalToTChatLanguage.
            TChatRequest request = new TChatRequest()
            {
                hostDisplayName = tbHostName.Text.Trim(),
                hostLanguage = TChatApi.LocalToTChatLanguage((cbHostLang.SelectedItem as LangModel)?.LanguageCode),
                userLimit = userLimit,
                supportedLanguages = supportedLanguages,
                createTChatAction = action
            };
            TChatInfoResponse response = await _chatApi.CreateTChat(request, _token);
            WriteLog(LOG_LEVEL.INFO, "CreateChatroom() status=" + response.status);
            if (response.status == 200)
            {
                string url = _chatApi.ENDPOINT + "/room/" + response.data.id + "?token=" + response.data.token;
                webView2.Source = new Uri(url);
                webView2.Visibility = Visibility.Visible;
                optionPanel.Visibility = Visibility.Collapsed;
                taskManager.StoreRoomInfo(new RoomInfo { RoomId = response.data.id, Token = response.data.token });
                taskManager.TellingNextAction(TaskState.Chating);
            }
            else
            {
                WriteLog(LOG_LEVEL.ERROR, "CreateChatroom() error message=" + response.message + ", request=" + request?.ToString());
                MessageBox.Show(this, response.message, 
                    WpsGoWifi.Properties.Resources.TitleTChat, MessageBoxButton.OK, MessageBoxImage.Warning);
                optionPanel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Probes the server through the create endpoint with action None and empty fields; only
        /// the status is used.
        /// </summary>
        private async Task<int> CheckChatroom()
        {
            TChatRequest request = new TChatRequest()
            {
                hostDisplayName = "",
                hostLanguage = null,
                userLimit = -1,
                supportedLanguages = null,
                createTChatAction = CreateTChatAction.None
            };
            TChatInfoResponse response = await _chatApi.CreateTChat(request, _token);
            WriteLog(LOG_LEVEL.DEBUG, $"CheckChatroom()={response.status}, message={response.message}");
            return response.status;
        }

        /// <summary>
        /// Every log line from this window carries the tag AiChatWindow.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("AiChatWindow", level, log);
        }

        #region private function

        /// <summary>
        /// Always returns zero and leaves handled false, so WPF still processes every message after
        /// this check.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.DEBUG, "Got close message, will close.");
                Close();
            }
            else if (msg == restoreMsg)
            {
                // A minimised window is restored first; Activate then brings it to the front.
                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
            }

            return IntPtr.Zero;
        }
        
        /// <summary>
        /// When the container is full a message is shown instead of the menu; otherwise the
        /// button's context menu opens below the language list.
        /// </summary>
        private void btnAddMultiLang_Click(object sender, RoutedEventArgs e)
        {
            if (multiLangSelectorItemContainer.IsFull)
            {
                MessageBox.Show(this, WpsGoWifi.Properties.Resources.MsgChatLanguageCountExceeded, WpsGoWifi.Properties.Resources.TitleTChat,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (sender is Button button && button.ContextMenu != null)
                {
                    button.ContextMenu.PlacementTarget = lbMultiLang;
                    button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    button.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Adds the language, records it as recent and rebuilds the menu view so the new recent
        /// entry shows; the menu closes either way.
        /// </summary>
        private void miAddMultiLang_Click(object sender, RoutedEventArgs e)
        {
            if (((MenuItem)sender).DataContext is LangModel lm)
            {
                multiLangSelectorItemContainer.AddItemTomultiLangSelector(lm);
                LanguageMenuHelper.AddARecentItem(lm);
                LanguageMenuHelper.UpdateLanguageMenu(out var lcv, true, WriteLog);
                bcmAddLang.ItemsSource = lcv;
            }

            bcmAddLang.IsOpen = false;
        }

        /// <summary>
        /// The remove button of a guest language in lbMultiLang; the host language has none.
        /// </summary>
        private void btnDeleteMultiLang_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as MultiLangSelectorItemModel)?.Delete();
        }

        /// <summary>
        /// Keeps the container's host language in step with the combo box; a null selection leaves
        /// the host unchanged.
        /// </summary>
        private void cbHostLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            LangModel selectedItem = cb.SelectedItem as LangModel;
            if (selectedItem != null)
            {
                multiLangSelectorItemContainer.SetHost(selectedItem);
            }
        }

        /// <summary>
        /// Takes the monitor nearest the window centre and returns the height of its work area in
        /// pixels, which excludes the taskbar. Example: a rect from (100,50) to (900,650) gives the
        /// centre (500,350). Returns 0 if any Win32 call fails.
        /// </summary>
        private static int GetMonitorHeight(IntPtr handle)
        {
            if (Win32.GetWindowRect(handle, out Win32.NativeRectangle lpRect))
            {
                int cx = lpRect.Left + (lpRect.Right - lpRect.Left)/2;
                int cy = lpRect.Top + (lpRect.Bottom - lpRect.Top) / 2;
                WriteLog(LOG_LEVEL.DEBUG, $"center: ({cx}, {cy})");
                IntPtr handleMonitor = Win32.MonitorFromPoint(new Win32.NativePoint{x=cx, y=cy}, Win32.MONITOR_DEFAULTTONEAREST);
                if (handleMonitor != IntPtr.Zero)
                {
                    Win32.NativeMonitorInfo monitorInfo = new Win32.NativeMonitorInfo();
                    if (Win32.GetMonitorInfo(handleMonitor, monitorInfo))
                    {
                        return monitorInfo.Work.Bottom - monitorInfo.Work.Top;
                    }
                }
            }
            return 0;
        }

        #endregion
    }
}
