/*
 * Checks the capped language-selection list. The host language is pinned first, duplicates are
 * refused by display name, and the non-host picks are stored in application settings so that a new
 * container can load them back. Each test builds its own container with a cap of 3.
 */
using System.Linq;
using TranslationChat;
using WpsGoWifi;
using WpsGoWifi.Translate;
using Xunit;
using ChatSettings = TranslationChat.Properties.Settings;

namespace Tests.TranslationChat
{
    public class MultiLangSelectorItemContainerTests
    {
        /// <summary>
        /// Each code gets its own display name, so the by-name duplicate check never takes two
        /// different codes for one.
        /// </summary>
        private static LangModel L(string code) => new LangModel { Name = "N-" + code, LanguageCode = code };

        [Fact]
        public void HostComesFirstAndCountsTowardTheCap()
        {
            var c = new MultiLangSelectorItemContainer(3);
            c.AddItemTomultiLangSelector(L("ja"));
            c.SetHost(L("en"));
            c.AddItemTomultiLangSelector(L("zh-TW"));
            // The host plus ja and zh-TW fill the cap of 3, so ko is dropped without error. The
            // host still sits in front, though it was set after ja.
            c.AddItemTomultiLangSelector(L("ko"));
            Assert.True(c.IsFull);
            Assert.Equal(new[] { "en", "ja", "zh-TW" }, c.MultiLangSelectorItemModels.Select(x => x.LanguageCode));
            Assert.True(c.MultiLangSelectorItemModels[0].IsHostLanguage);
            // GetLangCodeArray gives service codes, so zh-TW comes out as zh_tw while the items
            // keep the local form.
            Assert.Equal(new[] { "en", "ja", "zh_tw" }, c.GetLangCodeArray());

            // A new host replaces the old one and the entry with its code.
            c.SetHost(L("ja"));
            // Making ja the host drops the old host en and the existing ja entry, leaving two
            // items.
            Assert.Equal(new[] { "ja", "zh-TW" }, c.MultiLangSelectorItemModels.Select(x => x.LanguageCode));

            // An item's delete action takes it out of the list.
            c.MultiLangSelectorItemModels[1].Delete();
            Assert.Single(c.MultiLangSelectorItemModels);
        }

        [Fact]
        public void DuplicatesAreFoundByName()
        {
            var c = new MultiLangSelectorItemContainer(3);
            c.AddItemTomultiLangSelector(new LangModel { Name = "English", LanguageCode = "en" });
            c.AddItemTomultiLangSelector(new LangModel { Name = "English", LanguageCode = "en_us" });
            c.AddItemTomultiLangSelector(new LangModel { Name = "Other", LanguageCode = "en" });
            // The second English is refused although its code differs. Other is kept although its
            // code repeats en.
            Assert.Equal(new[] { "en", "en" }, c.MultiLangSelectorItemModels.Select(x => x.LanguageCode));
        }

        [Fact]
        public void SavedLanguagesLeaveTheHostOut()
        {
            var c = new MultiLangSelectorItemContainer(3);
            c.SetHost(L("en"));
            c.AddItemTomultiLangSelector(L("ja"));
            c.AddItemTomultiLangSelector(L("fr"));
            c.SaveSelectedLanguageWithoutHost();
            // Settings.Default is shared across the process, so this value is whatever the last
            // save wrote.
            Assert.Equal(new[] { "ja", "fr" }, ChatSettings.Default.LastSelectedLang.Cast<string>());

            var next = new MultiLangSelectorItemContainer(3);
            next.SetHost(L("de"));
            next.LoadSelectedLanguageWithoutHost();
            Assert.Equal(new[] { "de", "ja", "fr" }, next.MultiLangSelectorItemModels.Select(x => x.LanguageCode));
            // Loaded entries take their names from the language table, since the saved values hold
            // codes only.
            Assert.Equal(Languages.LanguageCodeToString("ja"), next.MultiLangSelectorItemModels[1].Name);
        }
    }
}
