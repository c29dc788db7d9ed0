/*
 * Runs a floating dictionary window that looks up the typed word through an online engine and
 * shows the result in a WebView2 browser hosted by a separate owned window laid over the browser
 * area. Typing restarts a one-second timer. When it fires, TimerCheckInput_Tick locks the input
 * and calls the selected engine, which either returns text shown at once through ShowResult or
 * later reports a page URL through Baidu.UrlCallback. That URL is opened, and
 * CoreWebView2_NavigationCompleted injects a page-trimming script before ShowResult reveals the
 * page. The waitBaidu flag links these steps: it is set when a lookup starts and cleared by
 * ShowResult, so only navigations belonging to a lookup are handled.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WpsGoWifi.Tools;
using WpsGoWifi.Properties;
using WpsGoWifi.Translate;
using Microsoft.Web.WebView2.Wpf;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// DictionaryWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DictionaryWindow : Window
    {
        /// <summary>
        /// Module name passed with every log entry written by this window.
        /// </summary>
        private const string LOG_MODULE = "Dictionary";
        /// <summary>
        /// File name inside Utility.RecoveryDirectory from which RecoverFromTTS reads a word to
        /// restore; the file is deleted after reading.
        /// </summary>
        private const string TTS_RECOVERY_FILENAME = "dict.txt";

        /// <summary>
        /// Debounce interval in milliseconds: a lookup starts 1000 ms after the last edit of
        /// tbText.
        /// </summary>
        private const int SEARCH_DELAY = 1000;
        /// <summary>
        /// Longest wait, in seconds, for the injected script in CoreWebView2_NavigationCompleted
        /// before the page is revealed anyway.
        /// </summary>
        private const int JS_DELAY_S = 10;
        /// <summary>
        /// Seconds after opening an engine URL before BaiduWaitTimer_Tick reloads the page, unless
        /// a successful NavigationCompleted stops the timer first.
        /// </summary>
        private const int RETRY_DELAY = 3;

        /// <summary>
        /// Horizontal offset added to this window's Left to place the browser window, used both at
        /// creation and in DictionaryWindow_OnLocationChanged so the two stay aligned.
        /// </summary>
        private const int BROWSER_X = 25;//(int)(2.5 * 10) = 25
        /// <summary>
        /// Vertical offset added to this window's Top; a window at Top 200 puts the browser window
        /// at Top 318.
        /// </summary>
        private const int BROWSER_Y = 118;//(int)(11.8 * 10) = 118

        /// <summary>
        /// Step applied to the browser zoom factor by Font_Larger and Font_Smaller, which keep the
        /// factor roughly between the two bounds below.
        /// </summary>
        private const double DELTA_BROWSER_ZOOM = 0.1;
        private const double MAX_ZOOM = 1.5;
        private const double MIN_ZOOM = 0.5;

        /// <summary>
        /// Debounce timer restarted on every text change; its tick runs the lookup and stops the
        /// timer, so it fires once per pause in typing.
        /// </summary>
        private readonly DispatcherTimer m_TimerCheckInput = new DispatcherTimer();
        /// <summary>
        /// One-shot retry timer started after navigating to an engine URL; stopped by a successful
        /// navigation, by Baidu_ErrorCallback, or on closing.
        /// </summary>
        private readonly DispatcherTimer baiduWaitTimer = new DispatcherTimer();
        /// <summary>
        /// Language of the typed word; changed through SetSourceLanguage and also used to decide
        /// whether speech is available.
        /// </summary>
        private string sourceLangCode;
        /// <summary>
        /// Target language, assigned only in CbTargetLang_OnSelectionChanged from the selected
        /// LangModel, so it stays null until the combo box has a selection.
        /// </summary>
        private string targetLangCode;
        /// <summary>
        /// Set once WebView2 is initialized; until then SetWord buffers the word and language
        /// changes do not start a lookup.
        /// </summary>
        private bool browserReady;

        /// <summary>
        /// Word to show first; read once in BrowserTraslated_Loaded and may be replaced by SetWord
        /// or RecoverFromTTS before that.
        /// </summary>
        private string initialWord;

        /// <summary>
        /// WebView2 environment with this app's user data folder, created once in
        /// InitWebviewEnvironment and passed to EnsureCoreWebView2Async.
        /// </summary>
        private Microsoft.Web.WebView2.Core.CoreWebView2Environment env;
        /// <summary>
        /// Owned window that hosts the browser control over browserGrid; null before loading and
        /// after closing, which several handlers check before using it.
        /// </summary>
        private WebView2Win webView2Win;

        /// <summary>
        /// True while a lookup waits for an engine page; CoreWebView2_NavigationCompleted ignores
        /// navigations while it is false, and ShowResult clears it.
        /// </summary>
        private bool waitBaidu = false;

        /// <summary>
        /// Only the word and source language are kept; the target language comes from the saved
        /// setting through SetLastTargetLang once the window has loaded.
        /// </summary>
        public DictionaryWindow(string word, string sourceLangCode, string targetLangCode)//ori=true
        {
            InitializeComponent();

            this.sourceLangCode = sourceLangCode;
            this.initialWord = word;

            m_TimerCheckInput.Tick += TimerCheckInput_Tick;
            m_TimerCheckInput.Interval = new TimeSpan(0, 0, 0, 0, SEARCH_DELAY);

            // Sets the speak button from the source language and the current text.
            CheckTtsSource(sourceLangCode);

            GoogleDictionary.Init();

            // The retry timer is armed only in Baidu_UrlCallback, after each engine page is
            // opened.
            baiduWaitTimer.Interval = new TimeSpan(0, 0, 0, RETRY_DELAY);
            baiduWaitTimer.Tick += BaiduWaitTimer_Tick;

            // With a zh-CN UI the search buttons switch to the local services, and engine index 1
            // is selected, which TimerCheckInput_Tick routes to Baidu.BaiduDictionaryWV2; this
            // happens before this constructor attaches CbEngine_OnSelectionChanged.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN")
            {
                btnSearchGoogle.Visibility = btnSearchYoutube.Visibility = btnSearchWiki.Visibility = Visibility.Collapsed;
                btnSearchBaidu.Visibility = btnSearchYouku.Visibility = btnSearchBdWiki.Visibility = System.Windows.Visibility.Visible;
                cbEngine.SelectedIndex = 1;
            }

            // Speech stays off until there is text; CheckTtsSource re-evaluates it on each text
            // change.
            btnSpeak.IsEnabled = false;

            // Handlers are attached after the defaults are set; the target list is bound next, and
            // its selection, and with it targetLangCode, is set later by SetLastTargetLang.
            cbEngine.SelectionChanged += CbEngine_OnSelectionChanged;
            cbTargetLang.SelectionChanged += CbTargetLang_OnSelectionChanged;
            cbTargetLang.ItemsSource = Languages.TargetDictLangs;

            // Browser setup needs this window's final size and position, so it waits for Loaded.
            Loaded += DictionaryWindow_Loaded;
        }

        private async void DictionaryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so the setup runs only once, even if Loaded is raised again.
            Loaded -= DictionaryWindow_Loaded;

            // Without a WebView2 environment nothing can be shown, so the window closes;
            // InitWebviewEnvironment has already told the user why.
            bool initResult = await InitWebviewEnvironment();
            if (!initResult)
            {
                Close();
                return;
            }

            // The browser lives in its own owned window so it can sit above this window's content,
            // sized to browserGrid and offset by BROWSER_X and BROWSER_Y.
            webView2Win = new WebView2Win();
            webView2Win.Owner = this;
            webView2Win.Width = browserGrid.ActualWidth;
            webView2Win.Height = browserGrid.ActualHeight;
            webView2Win.Left = this.Left + BROWSER_X;
            webView2Win.Top = this.Top + BROWSER_Y;

            webView2Win.browserTraslated.Loaded += BrowserTraslated_Loaded;

            // Showing the window lets its browser control load and raise browserTraslated.Loaded;
            // it is then hidden until a result is ready.
            webView2Win.Show();
            webView2Win.Visibility = Visibility.Hidden;

            // Selecting the saved target language raises CbTargetLang_OnSelectionChanged, which
            // fills targetLangCode; browserReady is still false here, so no lookup starts.
            SetLastTargetLang();

            // BrowserTraslated_Loaded reads initialWord only after awaiting WebView2
            // initialization, so a word recovered here is normally the one shown.
            RecoverFromTTS();
        }

        /// <summary>
        /// Restores a word saved for the dictionary when the RecoverDictFromTTS setting is set,
        /// replacing initialWord.
        /// </summary>
        private void RecoverFromTTS()
        {
            if (Settings.Default.RecoverDictFromTTS)
            {
                // The flag is cleared and saved before reading, so a missing or unreadable file
                // does not trigger recovery again on the next open.
                Settings.Default.RecoverDictFromTTS = false;
                Settings.Default.Save();
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG, "Recovering TTS dictionary...");

                string text = null;
                var path = Path.Combine(Utility.RecoveryDirectory, TTS_RECOVERY_FILENAME);

                // Reading and deleting share one try: if reading fails the file is left and text
                // stays null; if only the delete fails, the text already read is still used.
                try
                {
                    text = File.ReadAllText(path);
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, "Failed to recover TTS dictionary text. " + ex);
                }

                // An empty or failed recovery keeps the word passed to the constructor or to
                // SetWord.
                if (string.IsNullOrEmpty(text))
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG, "Recover TTS dictionary text, but text is empty!");
                }
                else
                {
                    this.initialWord = text;
                }
            }
        }

        /// <summary>
        /// Finishes browser setup with the shared env, then marks the window ready and enables
        /// input; any exception is only logged, and the input stays disabled.
        /// </summary>
        private async void BrowserTraslated_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // CoreWebView2 is null until this completes, so the settings below must follow the
                // await.
                await webView2Win.browserTraslated.EnsureCoreWebView2Async(env);

                // 事件：網頁導航事件處理邏輯
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDevToolsEnabled = false;
                webView2Win.browserTraslated.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // Engine results arrive through these events; DictionaryWindow_OnClosing detaches
                // them.
                Baidu.UrlCallback += Baidu_UrlCallback;
                Baidu.ErrorCallback += Baidu_ErrorCallback;

                // Set before the text is assigned, so later SetWord and SetSourceLanguage calls
                // act directly instead of buffering.
                browserReady = true;
                // Assigning the text raises TextChanged, which starts the debounced first lookup;
                // a blank or whitespace-only word is not shown.
                if (!string.IsNullOrWhiteSpace(initialWord))
                    tbText.Text = initialWord;

                // Input is enabled only once the browser can show results, so no lookup can run
                // against an uninitialized browser.
                tbText.IsEnabled = true;
                cbTargetLang.IsEnabled = cbEngine.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SERIOUS_ERROR, "Failed to init webview2: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Creates the user data folder if needed and the shared environment; returns false after
        /// logging and telling the user when creation fails, for example when the WebView2 runtime
        /// is missing.
        /// </summary>
        private async Task<bool> InitWebviewEnvironment()
        {
            string tempPath = Utility.Webview2Directory;

            try
            {
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // User data goes to Utility.Webview2Directory instead of the default folder next
                // to the executable.
                env = await CoreWebView2Environment.CreateAsync(userDataFolder: tempPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SERIOUS_ERROR, "Failed to set webview2 data: " + ex?.ToString());

                MessageBox.Show(this, Properties.Resources.MsgWebviewNotFound,
                        Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);

                return false;
            }
        }

        /// <summary>
        /// Restarts the debounce: stopping first means each keystroke pushes the lookup a further
        /// 1000 ms away; clearing the text leaves the timer stopped, so the last result stays
        /// shown.
        /// </summary>
        private void TbText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            m_TimerCheckInput.Stop();

            // Keeps the speak button in step with the text: enabled only for non-empty text in a
            // supported language.
            CheckTtsSource(sourceLangCode);

            if (!string.IsNullOrEmpty(tbText.Text))
            {
                m_TimerCheckInput.Start();
            }
        }

        /// <summary>
        /// Runs one lookup. It is called by the debounce timer, by the one-shot 20 ms timer from
        /// CbEngine_OnSelectionChanged, and directly with a null sender; stopping whichever timer
        /// sent the tick makes each timer fire once.
        /// </summary>
        private void TimerCheckInput_Tick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            timer?.Stop();

            // Empty text: reveal a blank browser and unlock the pickers; any failure of
            // NavigateToString(null) is ignored.
            if (string.IsNullOrEmpty(tbText.Text))
            {
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbEngine.IsHitTestVisible = cbTargetLang.IsHitTestVisible = true;
                try
                {
                    webView2Win.browserTraslated.NavigateToString(null);
                }
                catch { }
            }
            else if (!Win32.IsConnectedToInternet())
            {
                // Offline: tell the user, then restore the same idle state as for empty text
                // without calling any engine.
                MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict,
                       Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbEngine.IsHitTestVisible = cbTargetLang.IsHitTestVisible = true;
                try
                {
                    webView2Win.browserTraslated.NavigateToString(null);
                }
                catch { }
            }
            else
            {
                // Input and pickers stay locked, with the progress bar shown, until ShowResult
                // restores them; hiding the browser window keeps the previous page out of sight
                // while waiting.
                tbText.IsReadOnly = true;
                webView2Win.Visibility = Visibility.Hidden;
                progressBar.Visibility = Visibility.Visible;
                webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
                cbEngine.IsHitTestVisible = cbTargetLang.IsHitTestVisible = false;

                // Layout direction follows the target language, so right-to-left results are laid
                // out correctly.
                if (Languages.IsRTL(targetLangCode))
                {
                    webView2Win.FlowDirection = webView2Win.browserTraslated.FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    webView2Win.FlowDirection = webView2Win.browserTraslated.FlowDirection = FlowDirection.LeftToRight;
                }

                // From here a navigation to an engine page counts as part of this lookup;
                // ShowResult ends it.
                waitBaidu = true;

                // UI language id taken from the lowercased culture name, such as "zh-tw".
                int uilangid = GoogleDictionary.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower());

                if (cbEngine.SelectedIndex == 0)
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_TRACE_LOG,
                        $"GoogleDictionaryWV2() source={sourceLangCode}, target={targetLangCode}, text={tbText.Text}, ui={uilangid}");

                    // A return of 0 shows nothing here: the window stays locked until the page
                    // path (Baidu.UrlCallback, then CoreWebView2_NavigationCompleted) or
                    // Baidu_ErrorCallback calls ShowResult.
                    var retCode = Baidu.GoogleDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, uilangid);
                    // Code 6 falls back to plain translation; on success retCode becomes 0, so the
                    // chain below shows no message and only records analytics. Example: dictionary
                    // returns 6 and translation returns 0, so the wrapped translation is shown
                    // with the Google notice.
                    if (retCode == 6)
                    {
                        // dictionary not supported
                        Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG,
                            $"Google dict not supported, try translate, source={sourceLangCode}, target={targetLangCode}");

                        string target;
                        retCode = GoogleTranslate.TranslateContext(GoogleTranslate.GetPPTranslateId(sourceLangCode),
                            GoogleTranslate.GetPPTranslateId(targetLangCode), GoogleTranslate.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower()),
                            tbText.Text, out target, out _);

                        if (retCode == 0)
                        {
                            bool isRTL = Languages.IsRTL(targetLangCode);
                            target = WrapHtml(target, isRTL);
                            ShowResult(target, Properties.Resources.CopyrightGoogle);
                        }
                    }

                    if (retCode == 7 || retCode == 4 || retCode == 6)
                    {
                        //not support
                        ShowResult(" ", null);
                        MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict,
                           Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (retCode == 100 || retCode == 101 || retCode == 102)
                    {
                        //can't
                        ShowResult(null, null);
                        // Codes 100 to 102 get the WebView2-not-found message; ShowResult(null,
                        // null) only unlocks the UI and keeps the current page.
                        MessageBox.Show(FindOwner(), Properties.Resources.MsgWebviewNotFound,
                           Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (retCode >= 103)
                    {
                        //can't
                        ShowResult(null, null);
                        // Any code of 103 or above gets the WebView2-too-low message instead.
                        MessageBox.Show(this, Properties.Resources.MsgWebviewTooLow,
                           Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Any other nonzero code, negative ones included, shows the escaped input
                        // text as the result; analytics are recorded both for these codes and for
                        // 0.
                        if (retCode != 0)
                        {
                            string s = GenerateFakeResult();
                            ShowResult(s, Properties.Resources.CopyrightGoogle);

                            Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, $"Google dict error: {retCode}, source={sourceLangCode}, target={targetLangCode}");
                        }

                        MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Google, sourceLangCode, targetLangCode);
                    }
                }
                else if (cbEngine.SelectedIndex == 1)
                {
                    // Same pattern for the Baidu engine, but the fallback triggers on 7 and uses
                    // Baidu.Translate; codes of 100 and above get no special message here and end
                    // with the echoed input.
                    var retCode = Baidu.BaiduDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, uilangid);

                    if (retCode == 7)
                    {
                        //not support
                        Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG,
                            $"Baidu dict not supported, try translate, source={sourceLangCode}, target={targetLangCode}");

                        string target;
                        retCode = Baidu.Translate(Baidu.GetBaiduTranslateId(sourceLangCode),
                            Baidu.GetBaiduTranslateId(targetLangCode), tbText.Text, out target);
                        if (retCode == 0)
                        {
                            bool isRTL = Languages.IsRTL(targetLangCode);
                            target = WrapHtml(target, isRTL);
                            ShowResult(target, Properties.Resources.CopyrightBaidu);
                        }
                    }

                    if (retCode == 7 || retCode == 4)
                    {
                        //not support
                        ShowResult(" ", null);
                        MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict,
                           Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Codes other than 0, 7 and 4 end with the escaped input shown as the
                        // result.
                        if (retCode != 0)
                        {
                            string s = GenerateFakeResult();
                            ShowResult(s, Properties.Resources.CopyrightBaidu);

                            Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, $"Baidu dict error: {retCode}, source={sourceLangCode}, target={targetLangCode}");
                        }

                        MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Baidu, sourceLangCode, targetLangCode);
                    }
                }
            }
        }
        /// <summary>
        /// Fires once, RETRY_DELAY seconds after an engine URL was opened without a successful
        /// completion; the reload raises NavigationCompleted again, which is then handled as usual.
        /// </summary>
        private void BaiduWaitTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                baiduWaitTimer.Stop();
                webView2Win.browserTraslated.Reload();
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, "Wait timer reached! Try refresh browser.");
            }
            catch (Exception ex)
            {
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, "BaiduWaitTimer_Tick() error: " + ex?.ToString());
            }
        }
        /// <summary>
        /// Opens the engine page URL for the current lookup and arms the retry timer; the
        /// CanDictionaryProcessUrl gate and an empty URL each make it do nothing.
        /// </summary>
        private void Baidu_UrlCallback(object sender, BaiduUrlArgs e)
        {
            if (!GlobalEvent.CanDictionaryProcessUrl)
                return;

            Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_TRACE_LOG, "UrlCallback: " + e.URL);

            if (!string.IsNullOrEmpty(e.URL))
            {
                try
                {
                    // Navigate only starts the load; its outcome arrives in
                    // CoreWebView2_NavigationCompleted.
                    webView2Win.browserTraslated.CoreWebView2.Navigate(e.URL);
                    baiduWaitTimer.Start();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, "Baidu_UrlCallback() error: " + ex?.ToString());
                }
            }
        }
        /// <summary>
        /// Handles an engine page. It does nothing unless a lookup is waiting. Network errors end
        /// the lookup with the typed text and a connection message, aborted or canceled loads keep
        /// waiting, and success injects a page-trimming script and then reveals the page.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_TRACE_LOG, "CoreWebView2_NavigationCompleted()");

            if (!waitBaidu)
                return;
            else
            {
                // Aborted and canceled loads are excluded here; the next check logs them and
                // returns without stopping the retry timer, so a reload can still follow.
                if (e.WebErrorStatus != 0 && e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted &&
                    e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
                {
                    // Shows the HTML-encoded input as the page, so "a<b" becomes "a&lt;b";
                    // ShowResult also clears waitBaidu, so later completions are ignored.
                    ShowResult(WebUtility.HtmlEncode(tbText.Text), null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict,
                       Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (e.WebErrorStatus != 0)
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_TRACE_LOG, "WebErrorStatus=" + e.WebErrorStatus.ToString());
                    return;
                }

                // The page loaded, so no reload is needed.
                baiduWaitTimer.Stop();

                // Started before the script is chosen, so the 10-second limit counts from the
                // completed navigation.
                Task jsDelayTask = Task.Delay(new TimeSpan(0, 0, 0, JS_DELAY_S));

                string script = "";

                if (cbEngine.SelectedIndex == 0)
                {
                    // The page address picks the Google-side variant. Both variants poll every 1
                    // ms, send the first matching result text once through the WebViewCallback
                    // host object, and stop after more than 3000 ticks.
                    if (webView2Win?.browserTraslated != null && webView2Win.browserTraslated.CoreWebView2.Source.Contains("dictionary.search.yahoo.com")) //for zh-TW
                    {
                        // A first interval adds the tohide and tocutmargin style rules once the
                        // head exists, guarded by dodo so they are added only once; the second
                        // hides the listed elements by replacing their class with tohide.
                        script = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
                    document.head.insertAdjacentHTML('beforeend', '<style>.tocutmargin{margin:0}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);
                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;   
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;     
                    var timeoutID = setInterval(function() {
                        if(document.getElementById('sticky-hd')){
                            document.getElementById('sticky-hd').setAttribute('class','tohide');
                        }
                        if(document.getElementById('ys')){
                            document.getElementById('ys').setAttribute('class','tohide');
                        }
                        if(document.getElementById('sidebar')){
                            document.getElementById('sidebar').setAttribute('class','tohide');
                        }
                        if(document.getElementById('right')){
                            document.getElementById('right').setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('bdc').length>0){
                            document.getElementsByClassName('bdc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_k_plus').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_k_plus')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_native_ads').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_native_ads')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compText mt-15 mb-15').length>0){
                            document.getElementsByClassName('compText mt-15 mb-15')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compTextList').length>0){
                            document.getElementsByClassName('compTextList')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementById('results')){
                            document.getElementById('results').setAttribute('class','tocutmargin');
                            document.getElementById('results').removeAttribute('id','results');
                        }
                        if(!isGetResult && document.getElementsByClassName('fz-16 fl-l dictionaryExplanation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('fz-16 fl-l dictionaryExplanation')[0].innerText,'Yahoo',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('w-100p fz-16 va-mid ta-c').length>0){
                            Callback.SendMessage('','Yahoo',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                    }
                    else
                    {
                        // Other pages use the same two-interval pattern. It adds tohide plus an
                        // adjustheight rule applied to the first frame element, hides the listed
                        // blocks, and checks several result classes in order, reporting the first
                        // one found.
                        script = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
//hide用
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
//有時高度會壞
                    document.head.insertAdjacentHTML('beforeend', '<style>.adjustheight{height:auto}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);

                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;    
                    var timeoutID = setInterval(function() {
// adjust height
                        if(document.getElementsByClassName('frame').length>0){
                            document.getElementsByClassName('frame')[0].setAttribute('class','adjustheight');
                        }
//google 可能出現兩種頁面
//跳出框
                        if(document.getElementsByClassName('notification-area').length>0){
                            document.getElementsByClassName('notification-area')[0].setAttribute('class','tohide');
                        }
//額頭
                        if(document.getElementsByClassName('pGxpHc').length>0){
                            document.getElementsByClassName('pGxpHc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('gb_Vd').length>0){
                            document.getElementsByClassName('gb_Vd')[0].setAttribute('class','tohide');
                        }
// 結果大框框的上半部
                        if(document.getElementsByClassName('rm1UF dHeVVb UnxENd').length>0){
                            document.getElementsByClassName('rm1UF dHeVVb UnxENd')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('aCQag').length>0){
                            document.getElementsByClassName('aCQag')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('hgbeOc').length>0){
                            document.getElementsByClassName('hgbeOc')[0].setAttribute('class','tohide');
                        }
// 結果大框框，有底部翻譯再刪
                        if(document.getElementsByClassName('ccvoYb').length>0 && document.getElementsByClassName('jTj8gd').length>0){
                            //document.getElementsByClassName('ccvoYb')[0].setAttribute('class','tohide');
                            if(!isGetResult && document.getElementsByClassName('kgnlhe').length>0){
                                Callback.SendMessage(document.getElementsByClassName('kgnlhe')[0].innerText, 'Google',count);
                                isGetResult = true;
                            }
                        }
                        //if(document.getElementsByClassName('tlid-source-target').length>0 && document.getElementsByClassName('gt-cd-c').length>1){
                            //if(document.getElementsByClassName('gt-cd-c')[1].childElementCount >0)
                                //document.getElementsByClassName('tlid-source-target')[0].setAttribute('class','tohide');
                        //}
//'提供意見'字串
                        if(document.getElementsByClassName('a88hkc').length>0){
                            document.getElementsByClassName('a88hkc')[0].setAttribute('class','tohide');
                        }
//底部
                        if(document.getElementsByClassName('VlPnLc').length>0){
                            document.getElementsByClassName('VlPnLc')[0].setAttribute('class','tohide');
                        }
//上方空白
                        if(document.getElementsByClassName('VjFXz').length>0){
                            document.getElementsByClassName('VjFXz')[0].setAttribute('class','tohide');
                        }
// find result
                        if(!isGetResult && document.getElementsByClassName('VIiyi').length>0){
                            Callback.SendMessage(document.getElementsByClassName('VIiyi')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('tlid-translation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('tlid-translation')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                    }
                }
                else if (cbEngine.SelectedIndex == 1)
                {

                    // Baidu scripts run on DOM ready through the page's $ function. clearAd.init
                    // hides the listed ids and classes, narrows containers to min-content and
                    // sends the first output text once; it repeats every 10 ms for up to 3000
                    // counts.
                    if ((targetLangCode == "zh-CN") && (sourceLangCode == "en"))
                    {
                        // For en to zh-CN it also hides extra elements, removes the first
                        // trans-left column inside the main translation block, and hides that
                        // block when a simple dictionary block is present.
                        script = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight',
                                        'app-read'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'translate-left',
                                        'spread-wrap',
                                        'output-hd',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(document.getElementsByClassName('translate-main clearfix').length>0){
                                        if(document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left').length>0){
                                            document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left')[0].remove();
                                        }
                                    }
                                    if(document.getElementsByClassName('simple-dict simple-dict-f').length>0){
                                        $('.translate-main').hide();
                                    }
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);
                        })";
                    }
                    else
                    {
                        // Every other pair uses the same routine with shorter hide lists and no
                        // column removal.
                        script = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'trans-left',
                                        'output-hd',
                                        'spread-wrap',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);                   
                        })";
                    }
                }

                // Closing sets webView2Win to null, so a completion arriving after closing stops
                // here.
                if (webView2Win == null)
                {
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG, "Navigated but webView2Win is null!");
                    return;
                }

                try
                {
                    // WhenAny continues on whichever ends first: ExecuteScriptAsync, which
                    // completes once the script's top level has run while its intervals keep
                    // working on the page, or the 10-second delay.
                    Task browserTask = webView2Win.browserTraslated.ExecuteScriptAsync(script);

                    await Task.WhenAny(new[] { jsDelayTask, browserTask });
                    // The window may have been closed during the wait.
                    if (webView2Win == null)
                        return;

                    ShowResult(null, null);

                    if (cbEngine.SelectedIndex == 1)
                        lbCopyright.Content = Properties.Resources.CopyrightBaidu;
                    else if ((sourceLangCode == "en") && (targetLangCode == "zh-TW"))
                        lbCopyright.Content = Properties.Resources.CopyrightYahoo;
                    else
                        lbCopyright.Content = Properties.Resources.CopyrightGoogle;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    MessageBox.Show(FindOwner(), "Navigate error: " + ex?.ToString());
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, "Navigate error: " + ex?.ToString());
                }
            }
        }

        /// <summary>
        /// Ends the lookup with the error text from e.URL as the page content and stops the retry
        /// timer.
        /// </summary>
        private void Baidu_ErrorCallback(object sender, BaiduUrlArgs e)
        {
            string s = "Error: " + e.URL;
            Console.WriteLine(s);
            Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SUB_FUNC, s);

            // NavigateToString treats the text as HTML markup.
            ShowResult(e.URL, null);
            baiduWaitTimer.Stop();
        }

        private void ShowResult(string resultText, string copyright)
        {
            // Cleared before NavigateToString, so the completion it raises is ignored by
            // CoreWebView2_NavigationCompleted.
            waitBaidu = false;

            webView2Win.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Collapsed;
            tbText.IsReadOnly = false;
            webView2Win.browserTraslated.Visibility = Visibility.Visible;

            cbEngine.IsHitTestVisible = cbTargetLang.IsHitTestVisible = true;

            if (string.IsNullOrEmpty(resultText))
            {
                Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_NORMAL_LOG, "Show empty result.");
                lbCopyright.Content = null;
            }
            else
            {
                try
                {
                    lbCopyright.Content = copyright;
                    webView2Win.browserTraslated.NavigateToString(resultText);
                }
                catch (Exception ex)
                {
                    // If the string cannot be shown, the browser control is hidden rather than
                    // left on an old page.
                    Console.WriteLine(ex);
                    Logger.WriteLog(LOG_MODULE, LOG_LEVEL.LL_SERIOUS_ERROR, "NavigateToString error: " + ex.Message);
                    webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Picks the target language: the saved setting, or else one derived from the UI culture.
        /// Examples: "zh-HK" gives "zh", which is not "zh-CN", so "zh-TW"; an English UI gives
        /// "es"; "fr-FR" gives "fr".
        /// </summary>
        private void SetLastTargetLang()
        {
            string lastLangCode = Settings.Default.LastDictionaryLang;

            if (string.IsNullOrEmpty(lastLangCode))
            {
                lastLangCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                if (lastLangCode == "zh")
                {
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                        lastLangCode = "zh-CN";
                    else
                        lastLangCode = "zh-TW"; // Nothing or 中国香港
                }
                else if (lastLangCode == "en")
                    lastLangCode = "es";
            }

            // If no item matches, the first item in the list is selected; the setting is not set
            // here, but the selection handler then stores the first item's code if the index changes.
            int i = 0;

            // Linear search by code over the LangModel items, skipping other item types; a match
            // is written to the setting without saving it here.
            for (int k = 0; k < cbTargetLang.Items.Count; k++)
            {
                var language = cbTargetLang.Items[k] as LangModel;
                if (language != null)
                {
                    if (language.LanguageCode == lastLangCode)
                    {
                        i = k;
                        Settings.Default.LastDictionaryLang = lastLangCode;
                        break;
                    }
                }
            }

            // Changing the index raises CbTargetLang_OnSelectionChanged, which sets targetLangCode
            // and saves the setting.
            cbTargetLang.SelectedIndex = i;
        }

        /// <summary>
        /// Re-applies the target language, then defers the lookup by 20 ms on a one-shot timer that
        /// TimerCheckInput_Tick stops through its sender; a new timer is made on each change.
        /// </summary>
        private void CbEngine_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLastTargetLang();

            if (tbText == null) return;

            DispatcherTimer timerDelay = new DispatcherTimer();
            timerDelay.Interval = TimeSpan.FromMilliseconds(20);
            timerDelay.Tick += TimerCheckInput_Tick;
            timerDelay.Start();
        }

        /// <summary>
        /// Stores the new target in targetLangCode and in the saved settings, then reruns the
        /// lookup at once if the browser is ready and there is text.
        /// </summary>
        private void CbTargetLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var targetLanguage = cbTargetLang.SelectedItem as LangModel;
            if (targetLanguage != null)
            {
                Settings.Default.LastDictionaryLang = targetLangCode = targetLanguage.LanguageCode;
                Settings.Default.Save();

                // Direct call with a null sender; TimerCheckInput_Tick stops a timer only when a
                // timer sent the tick.
                if (browserReady && !string.IsNullOrEmpty(tbText.Text))
                {
                    TimerCheckInput_Tick(null, null);
                }
            }
        }

        /// <summary>
        /// Raises zoom by 0.1 while it is below 1.5; the check comes before the step, so from 1.4
        /// one more click is taken. Errors are ignored.
        /// </summary>
        private void Font_Larger(object sender, RoutedEventArgs e)
        {
            try
            {
                if (webView2Win.browserTraslated.ZoomFactor < MAX_ZOOM)
                    webView2Win.browserTraslated.ZoomFactor += DELTA_BROWSER_ZOOM;
            }
            catch { }
        }

        /// <summary>
        /// Lowers zoom by 0.1, applying the new value only if it stays above 0.5.
        /// </summary>
        private void Font_Smaller(object sender, RoutedEventArgs e)
        {
            double d = webView2Win.browserTraslated.ZoomFactor - DELTA_BROWSER_ZOOM;
            try
            {
                if (d > MIN_ZOOM)
                    webView2Win.browserTraslated.ZoomFactor = d;
            }
            catch { }
        }

        /// <summary>
        /// Speech is offered only when TTS.IsLangSupport returns 0 or more and there is text.
        /// </summary>
        private void CheckTtsSource(string langCode)
        {
            if (TTS.IsLangSupport(langCode) < 0)
                btnSpeak.IsEnabled = false;
            else
                btnSpeak.IsEnabled = !string.IsNullOrEmpty(tbText.Text);
        }

        /// <summary>
        /// Timers stop first so no tick touches the closing browser; the completion handler is
        /// detached, then the child window is closed and the field set to null, which later
        /// handlers check.
        /// </summary>
        private void DictionaryWindow_OnClosing(object sender, CancelEventArgs e)
        {
            m_TimerCheckInput.Stop();
            baiduWaitTimer.Stop();

            if (webView2Win != null)
            {
                if (webView2Win.browserTraslated.CoreWebView2 != null)
                    webView2Win.browserTraslated.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                webView2Win.Close();
                webView2Win = null;
            }

            // Stops engine work and detaches from engine events, so results are no longer
            // delivered to this closed window.
            Baidu.ForceStop();

            Baidu.UrlCallback -= Baidu_UrlCallback;
            Baidu.ErrorCallback -= Baidu_ErrorCallback;
        }

        /// <summary>
        /// Speaks the source text in the source language; analytics are recorded only when
        /// StartSpeak reports success.
        /// </summary>
        private void BtnSpeak_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbText.Text))
                return;

            if (TTS.StartSpeak(sourceLangCode, tbText.Text))
            {
                MatomoAnalytics.TrackTTS(SPEAK_AREA.Dictionary, sourceLangCode);
            }
        }

        /// <summary>
        /// Builds a minimal UTF-8 page showing the typed text HTML-encoded, used when an engine
        /// returns an error code.
        /// </summary>
        private string GenerateFakeResult()
        {
            string html = "<head>\n" +
           "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>\n" +
           "</head>\n" +
           "<body>\n" +
           "<p>\n" + WebUtility.HtmlEncode(tbText.Text) + "</p>\n" +
           "</body>\n";

            return html;
        }
        /// <summary>
        /// Wraps a translation in a UTF-8 page with an Arial paragraph, marked dir='rtl' for
        /// right-to-left targets. Returns null for empty input, which ShowResult treats as keeping
        /// the current page.
        /// </summary>
        private static string WrapHtml(string resultText, bool isRTL)
        {
            if (string.IsNullOrEmpty(resultText))
                return null;

            string dir = isRTL ? " dir='rtl'" : string.Empty;

            string html = "<head>\n" +
            "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>\n" +
            "<style>\n" +
            ".p1 {font-family: 'Arial', sans-serif;}\n" +
            "</style>\n" +
            "</head>\n" +
            "<body>\n" +
            "<p class='p1'" + dir + ">" + WebUtility.HtmlEncode(resultText) + "</p>\n" +
            "</body>\n";

            return html;
        }

        #region Search

        /// <summary>
        /// Each search button passes the current text to its search helper.
        /// </summary>
        private void BtnSearchYoutube_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYoutube(tbText.Text);
        }

        private void BtnSearchWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchWiki(tbText.Text);
        }

        private void BtnSearchGoogle_OnClick(object sender, RoutedEventArgs e)
        {
            SearchGoogle(tbText.Text);
        }

        private void BtnSearchBaidu_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaidu(tbText.Text);
        }

        private void BtnSearchYouku_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYouku(tbText.Text);
        }

        private void BtnSearchBdWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaiduWiki(tbText.Text);
        }

        /// <summary>
        /// Each search escapes the keyword with Uri.EscapeDataString, null becoming empty ("hello
        /// world" becomes "hello%20world"), opens the URL through Utility.GoURL with this window,
        /// and records the search target.
        /// </summary>
        private void SearchGoogle(string keyword)
        {
            string url = "https://www.google.com/search?q=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Google);
        }

        private void SearchWiki(string keyword)
        {
            string url = "https://en.wikipedia.org/wiki/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Wiki);
        }

        private void SearchYoutube(string keyword)
        {
            string url = "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.YouTube);
        }

        private void SearchBaidu(string keyword)
        {
            string url = "https://www.baidu.com/s?wd=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Baidu);
        }

        private void SearchYouku(string keyword)
        {
            string url = "https://so.youku.com/search_video/q_" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Youku);
        }


        private void SearchBaiduWiki(string keyword)
        {
            string url = "https://baike.baidu.com/item/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.BaiduBaike);
        }

        private void GoURL(string url)
        {
            Utility.GoURL(url, this);
        }
        #endregion


        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Close this window
            Close();
        }

        /// <summary>
        /// DragMove only works while the left button is down, which this handler ensures.
        /// </summary>
        private void TitleGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Ignores blank text. Before the browser is ready the word is kept for
        /// BrowserTraslated_Loaded; after that it goes into tbText and the usual debounced lookup.
        /// </summary>
        public void SetWord(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                if (!browserReady)
                    initialWord = text;
                else
                    tbText.Text = text;
        }

        /// <summary>
        /// On a real change it reruns the lookup at once if ready; with empty text that only resets
        /// the browser to blank.
        /// </summary>
        public void SetSourceLanguage(string langCode)
        {
            if (langCode != sourceLangCode)
            {
                sourceLangCode = langCode;

                if (browserReady)
                    TimerCheckInput_Tick(null, null);
            }
        }

        /// <summary>
        /// Keeps the browser window pinned at the same offsets while this window moves; a Left of
        /// 100 puts it at Left 125.
        /// </summary>
        private void DictionaryWindow_OnLocationChanged(object sender, EventArgs e)
        {
            if (webView2Win == null)
                return;

            webView2Win.Left = this.Left + BROWSER_X;
            webView2Win.Top = this.Top + BROWSER_Y;
        }

        /// <summary>
        /// Owner for message boxes: the browser window while visible, so the box appears above it;
        /// otherwise this window, or null before this window has loaded.
        /// </summary>
        private Window FindOwner()
        {
            if (webView2Win != null && webView2Win.Visibility == Visibility.Visible)
                return webView2Win;
            else
            {
                if (this.IsLoaded == false)
                    return null;
                else
                    return this;
            }
        }

        /// <summary>
        /// Lets other code show or hide the browser window; does nothing before it exists or after
        /// closing.
        /// </summary>
        public void SetWebviewVisible(Visibility isVisible)
        {
            if (webView2Win != null)
            {
                webView2Win.Visibility = isVisible;
            }
        }
    }
}
