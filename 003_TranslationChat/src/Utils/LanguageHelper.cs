using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using WpsGoWifi;
using WpsGoWifi.Translate;

namespace TranslationChat.Utils
{
    internal static class LanguageHelper
    {
        /// <summary>
        /// The chat's language lists, built from TranslateLanguage: the codes are the service's
        /// (e.g. zh_tw). The host list keeps the enum order, because the host language is saved
        /// as an index.
        /// </summary>
        internal static class LanguageMenuHelper
        {
            /// <summary>Codes picked from the menu in this run, latest first.</summary>
            private static readonly List<string> recentCodes = new List<string>();

            public static void UpdateLanguageMenu(out ListCollectionView lcv, bool includeRecent, Action<LOG_LEVEL, string> log)
            {
                List<LangModel> items = GetLanguageItems(includeRecent);
                log?.Invoke(LOG_LEVEL.DEBUG, $"UpdateLanguageMenu() items={items.Count}, includeRecent={includeRecent}");
                lcv = new ListCollectionView(items);
            }

            /// <summary>
            /// Every language once; with includeRecent the recent picks come first.
            /// </summary>
            internal static List<LangModel> GetLanguageItems(bool includeRecent)
            {
                IEnumerable<string> codes = Enum.GetNames(typeof(TranslateLanguage));
                if (includeRecent)
                    codes = recentCodes.Concat(codes.Except(recentCodes));
                return codes.Select(c => new LangModel { Name = Languages.LanguageCodeToString(c), LanguageCode = c }).ToList();
            }

            public static void AddARecentItem(LangModel langModel)
            {
                recentCodes.Remove(langModel.LanguageCode);
                recentCodes.Insert(0, langModel.LanguageCode);
            }
        }
    }
}
