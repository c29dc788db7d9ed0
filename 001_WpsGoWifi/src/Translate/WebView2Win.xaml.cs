using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;
using System.Windows;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// The owned window that DictionaryWindow places over its browserGrid. Once the browser is
    /// initialized, the page gets the WebViewCallback host object that the injected scripts call.
    /// </summary>
    public partial class WebView2Win : Window
    {
        public WebView2Win()
        {
            InitializeComponent();

            browserTraslated.CoreWebView2InitializationCompleted += BrowserTraslated_CoreWebView2InitializationCompleted;
        }

        private void BrowserTraslated_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
                browserTraslated.CoreWebView2.AddHostObjectToScript("WebViewCallback", new WebViewCallback());
        }
    }

    /// <summary>
    /// Host object of the injected scripts: chrome.webview.hostObjects.WebViewCallback.
    /// DictionaryWindow shows the cleaned page itself, so the text the script found (empty when
    /// the page shows no result) and the poll tick it was found at are logged.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WebViewCallback
    {
        public void SendMessage(string text, string engine, int count)
        {
            Logger.WriteLog("Dictionary", LOG_LEVEL.LL_TRACE_LOG, $"WebViewCallback: engine={engine}, count={count}, text={text}");
        }
    }
}
