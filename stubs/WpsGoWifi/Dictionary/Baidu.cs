// Stand-in for the vendor web dictionary engine (the Google and Baidu dictionary pages shown in
// WebView2, Baidu machine translation): it builds the page URL for a word and language pair and
// hands it over through UrlCallback; the online translation service is not here, so Translate fails.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Web.WebView2.Core;

namespace WpsGoWifi.Translate
{
    public static class Baidu
    {
        internal const int OK = 0;
        internal const int ERR_NO_SERVICE = 1;
        internal const int ERR_SAME_LANG = 4;
        internal const int ERR_GOOGLE_NOT_COVERED = 6;
        internal const int ERR_BAIDU_NOT_COVERED = 7;
        internal const int ERR_NO_RUNTIME = 100;
        internal const int ERR_OLD_RUNTIME = 103;

        /// <summary>
        /// The first release of the WebView2 runtime, which the SDK calls used here need.
        /// </summary>
        private const string MIN_RUNTIME = "86.0.616.0";

        /// <summary>
        /// The app's language codes that the Baidu page covers, with the page's codes.
        /// </summary>
        private static readonly Dictionary<string, string> baiduIds = new Dictionary<string, string>
        {
            ["en"] = "en", ["zh-CN"] = "zh", ["zh-TW"] = "cht", ["ja"] = "jp", ["ko"] = "kor",
            ["fr"] = "fra", ["es"] = "spa", ["de"] = "de", ["it"] = "it", ["pt"] = "pt", ["ru"] = "ru",
            ["ar"] = "ara", ["th"] = "th", ["vi"] = "vie", ["nl"] = "nl", ["el"] = "el", ["bg"] = "bul",
            ["pl"] = "pl", ["cs"] = "cs", ["hu"] = "hu", ["sv"] = "swe", ["da"] = "dan", ["fi"] = "fin",
            ["ro"] = "rom",
        };

        /// <summary>
        /// Counts the URLs handed over; a posted URL is only delivered while it is the latest and
        /// ForceStop has not been called since.
        /// </summary>
        private static int lookup;

        public static event EventHandler<BaiduUrlArgs> UrlCallback;
#pragma warning disable CS0067 // Nothing fails here once a URL is handed over.
        public static event EventHandler<BaiduUrlArgs> ErrorCallback;
#pragma warning restore CS0067

        /// <summary>
        /// 0: the page URL follows through UrlCallback (the Yahoo dictionary for en to zh-TW,
        /// otherwise the Google page). 6: a language is not covered; 4: source and target are the
        /// same; 100: no WebView2 runtime; 103: the runtime is too old.
        /// </summary>
        public static int GoogleDictionaryWV2(string src, string tgt, string text, int uiLangId)
        {
            if (GoogleDictionary.RuntimeVersion == null)
                return ERR_NO_RUNTIME;
            if (CoreWebView2Environment.CompareBrowserVersions(GoogleDictionary.RuntimeVersion, MIN_RUNTIME) < 0)
                return ERR_OLD_RUNTIME;

            string s = GoogleTranslate.GetPPTranslateId(src), t = GoogleTranslate.GetPPTranslateId(tgt);
            if (s == null || t == null)
                return ERR_GOOGLE_NOT_COVERED;
            if (s == t)
                return ERR_SAME_LANG;

            string word = Uri.EscapeDataString(text);
            if (s == "en" && t == "zh-TW")
                Deliver("https://tw.dictionary.search.yahoo.com/search?p=" + word);
            else
                Deliver($"https://translate.google.com/?sl={s}&tl={t}&text={word}&op=translate&hl={GoogleDictionary.UiLangs[uiLangId]}");
            return OK;
        }

        /// <summary>
        /// 0: the page URL follows through UrlCallback. 7: a language is not covered; 4: source
        /// and target are the same.
        /// </summary>
        public static int BaiduDictionaryWV2(string src, string tgt, string text, int uiLangId)
        {
            string s = GetBaiduTranslateId(src), t = GetBaiduTranslateId(tgt);
            if (s == null || t == null)
                return ERR_BAIDU_NOT_COVERED;
            if (s == t)
                return ERR_SAME_LANG;

            Deliver($"https://fanyi.baidu.com/#{s}/{t}/{Uri.EscapeDataString(text)}");
            return OK;
        }

        /// <summary>
        /// The Baidu page code of a language code (a region variant falls back to its language);
        /// null when it is not covered.
        /// </summary>
        public static string GetBaiduTranslateId(string langCode)
        {
            if (langCode == null)
                return null;
            return baiduIds.TryGetValue(langCode, out var id) || baiduIds.TryGetValue(langCode.Split('-')[0], out id) ? id : null;
        }

        /// <summary>
        /// Returns 7 when a language is not covered, otherwise the failure of the missing service.
        /// </summary>
        public static int Translate(string src, string tgt, string text, out string target)
        {
            target = null;
            return src == null || tgt == null ? ERR_BAIDU_NOT_COVERED : ERR_NO_SERVICE;
        }

        public static void ForceStop()
        {
            lookup++;
        }

        /// <summary>
        /// Raises UrlCallback on the calling thread once the engine call has returned its code.
        /// </summary>
        private static void Deliver(string url)
        {
            int current = ++lookup;
            SynchronizationContext.Current.Post(_ =>
            {
                if (current == lookup)
                    UrlCallback?.Invoke(null, new BaiduUrlArgs(url));
            }, null);
        }
    }
}
