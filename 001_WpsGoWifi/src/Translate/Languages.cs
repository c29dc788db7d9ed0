using System;
using System.Collections.Generic;
using System.Linq;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// A language in a list; lists show its Name.
    /// </summary>
    public class LangModel
    {
        public string Name { get; set; }
        public string LanguageCode { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Languages
    {
        /// <summary>
        /// Codes in the "zh-TW" form. The pen's OCR language id is the position in this list,
        /// counted from 1.
        /// </summary>
        private static readonly string[,] table =
        {
            { "en", "English" }, { "es", "Spanish" }, { "fr", "French" }, { "de", "German" },
            { "it", "Italian" }, { "pt", "Portuguese" }, { "nl", "Dutch" }, { "el", "Greek" },
            { "ru", "Russian" }, { "bg", "Bulgarian" }, { "uk", "Ukrainian" }, { "ro", "Romanian" },
            { "pl", "Polish" }, { "cs", "Czech" }, { "hu", "Hungarian" }, { "sv", "Swedish" },
            { "da", "Danish" }, { "no", "Norwegian" }, { "fi", "Finnish" },
            { "zh-TW", "Chinese (Traditional)" }, { "zh-CN", "Chinese (Simplified)" },
            { "zh-HK", "Chinese (Hong Kong)" }, { "ja", "Japanese" }, { "ko", "Korean" },
            { "th", "Thai" }, { "vi", "Vietnamese" }, { "id", "Indonesian" }, { "ms", "Malay" },
            { "fil", "Filipino" }, { "ar", "Arabic" }, { "tr", "Turkish" }, { "he", "Hebrew" },
        };

        private static readonly string[] rtlLanguages = { "ar", "he", "fa", "ur" };

        public static List<LangModel> TargetDictLangs { get; private set; } = new List<LangModel>();

        public static void InitLanguages()
        {
            var list = new List<LangModel>();
            for (int i = 0; i < table.GetLength(0); i++)
                list.Add(new LangModel { LanguageCode = table[i, 0], Name = table[i, 1] });
            TargetDictLangs = list;
        }

        public static bool IsRTL(string langCode)
        {
            if (string.IsNullOrEmpty(langCode))
                return false;
            return rtlLanguages.Contains(langCode.Split('-', '_')[0].ToLowerInvariant());
        }

        /// <summary>
        /// The display name for a code in either form ("zh-TW" or "zh_tw"); an unknown code is
        /// returned as given.
        /// </summary>
        public static string LanguageCodeToString(string langCode)
        {
            int i = IndexOf(langCode);
            return i < 0 ? langCode : table[i, 1];
        }

        /// <summary>
        /// The language of the pen's OCR id and its region variant ("TW" for zh-TW, "" if none);
        /// with serviceForm the code comes in the chat service's form ("zh_tw"). An unknown id
        /// gives nulls.
        /// </summary>
        public static (string, string) OcrIdToLanguageCodeWpsGo(string ocrId, bool serviceForm)
        {
            if (!int.TryParse(ocrId, out int id) || id < 1 || id > table.GetLength(0))
                return (null, null);
            string code = table[id - 1, 0];
            int dash = code.IndexOf('-');
            string variant = dash < 0 ? string.Empty : code.Substring(dash + 1);
            if (serviceForm)
                code = code.ToLowerInvariant().Replace('-', '_');
            return (code, variant);
        }

        private static int IndexOf(string langCode)
        {
            if (string.IsNullOrEmpty(langCode))
                return -1;
            string code = langCode.Replace('_', '-');
            for (int i = 0; i < table.GetLength(0); i++)
            {
                if (string.Equals(table[i, 0], code, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
