// Stand-in for the vendor Google machine translation: maps language codes to the Google page
// codes; the online translation service is not here, so TranslateContext always fails.
using System.Collections.Generic;

namespace WpsGoWifi.Translate
{
    public static class GoogleTranslate
    {
        /// <summary>
        /// The app's language codes that Google covers, with Google's code where it differs.
        /// </summary>
        private static readonly Dictionary<string, string> ids = new Dictionary<string, string>
        {
            ["fil"] = "tl",
            ["he"] = "iw",
        };

        static GoogleTranslate()
        {
            foreach (var code in "en es fr de it pt nl el ru bg uk ro pl cs hu sv da no fi ja ko th vi id ms ar tr zh-TW zh-CN".Split(' '))
                ids[code] = code;
        }

        /// <summary>
        /// Google's code for a language code (a region variant such as en-US falls back to its
        /// language); null when Google does not cover it.
        /// </summary>
        public static string GetPPTranslateId(string langCode)
        {
            if (langCode == null)
                return null;
            return ids.TryGetValue(langCode, out var id) || ids.TryGetValue(langCode.Split('-')[0], out id) ? id : null;
        }

        public static int GetUiLangId(string cultureNameLowerCase)
        {
            return GoogleDictionary.GetUiLangId(cultureNameLowerCase);
        }

        /// <summary>
        /// Returns 6 when a language is not covered, otherwise the failure of the missing service;
        /// target is then null and error says why.
        /// </summary>
        public static int TranslateContext(string src, string tgt, int uiLangId, string text, out string target, out string error)
        {
            target = null;
            if (src == null || tgt == null)
            {
                error = "Language pair not covered.";
                return Baidu.ERR_GOOGLE_NOT_COVERED;
            }
            error = "No translation service.";
            return Baidu.ERR_NO_SERVICE;
        }
    }
}
