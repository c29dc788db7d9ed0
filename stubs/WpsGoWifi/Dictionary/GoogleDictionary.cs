// Stand-in for the vendor Google dictionary engine: the page interface language ids, and the
// installed WebView2 runtime that the Google dictionary pages need.
using Microsoft.Web.WebView2.Core;
using System;

namespace WpsGoWifi.Translate
{
    public static class GoogleDictionary
    {
        /// <summary>
        /// Interface languages of the dictionary pages (the app's UI languages); a UI language id
        /// is an index into this list.
        /// </summary>
        internal static readonly string[] UiLangs = { "en", "ja", "zh-TW", "zh-CN", "de", "es", "fr", "it", "ko", "sv" };

        /// <summary>
        /// The installed WebView2 runtime version, read by Init; null when no runtime can be used.
        /// </summary>
        internal static string RuntimeVersion { get; private set; }

        public static void Init()
        {
            try
            {
                RuntimeVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception ex)
            {
                RuntimeVersion = null;
                Logger.WriteLog("Dictionary", LOG_LEVEL.LL_SUB_FUNC, "WebView2 runtime not found: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes a lower-case culture name such as zh-tw or de-de. Chinese other than zh-cn gets
        /// zh-TW; a culture outside the list gets English (0).
        /// </summary>
        public static int GetUiLangId(string cultureNameLowerCase)
        {
            string name = cultureNameLowerCase ?? string.Empty;
            if (name.StartsWith("zh"))
                name = name == "zh-cn" ? "zh-cn" : "zh-tw";

            for (int i = 0; i < UiLangs.Length; i++)
            {
                if (name == UiLangs[i].ToLower() || name.Split('-')[0] == UiLangs[i])
                    return i;
            }
            return 0;
        }
    }
}
