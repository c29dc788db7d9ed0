/*
 * Checks two start-up lookups: that no serial is found when no source supplies one, and that the
 * language menu lists every TranslateLanguage name with recent picks moved to the front.
 */
using System;
using System.Linq;
using TranslationChat;
using WpsGoWifi.Translate;
using Xunit;
using static TranslationChat.Utils.LanguageHelper;

namespace Tests.TranslationChat
{
    public class StartAndLanguageTests
    {
        [Fact]
        public void StartFindsNoSerialWithoutKeyOrSerialFile()
        {
            // No USB key (its DLL is absent here) and no serial.txt: the start falls back to the
            // registry, where the licence stand-in refuses, and ends with 2.
            Assert.True(string.IsNullOrEmpty(Win32.FindUsbSerial()));
        }

        [Fact]
        public void LanguageMenuUsesServiceCodesAndPutsRecentPicksFirst()
        {
            string[] all = Enum.GetNames(typeof(TranslateLanguage));
            var host = LanguageMenuHelper.GetLanguageItems(false);
            Assert.Equal(all, host.Select(x => x.LanguageCode));
            Assert.Equal(Languages.LanguageCodeToString("zh_tw"), host.Single(x => x.LanguageCode == "zh_tw").Name);

            // Picking fr again after ja moves it ahead of ja instead of adding a second entry, so
            // the recent part reads fr, ja.
            LanguageMenuHelper.AddARecentItem(host.Single(x => x.LanguageCode == "fr"));
            LanguageMenuHelper.AddARecentItem(host.Single(x => x.LanguageCode == "ja"));
            LanguageMenuHelper.AddARecentItem(host.Single(x => x.LanguageCode == "fr"));
            var menu = LanguageMenuHelper.GetLanguageItems(true).Select(x => x.LanguageCode).ToArray();
            Assert.Equal(new[] { "fr", "ja" }, menu.Take(2));
            // The sorted comparison shows recent items are moved, not copied: each code is still
            // in the menu exactly once.
            Assert.Equal(all.OrderBy(x => x), menu.OrderBy(x => x));
            // The plain list ignores recent picks and keeps enum order.
            Assert.Equal(all, LanguageMenuHelper.GetLanguageItems(false).Select(x => x.LanguageCode));
        }
    }
}
