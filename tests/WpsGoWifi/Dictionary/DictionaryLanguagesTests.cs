using System.Linq;
using WpsGoWifi.Translate;
using Xunit;

namespace Tests.WpsGoWifi.Dictionary
{
    public class DictionaryLanguagesTests
    {
        // DictionaryWindow lists TargetDictLangs by name and picks the saved target, or its default
        // (es for an English UI, zh-CN / zh-TW for Chinese), by LanguageCode.
        [Fact]
        public void TargetListHoldsTheWindowsDefaultTargetsOnceEachWithNames()
        {
            Languages.InitLanguages();
            var codes = Languages.TargetDictLangs.Select(l => l.LanguageCode).ToList();

            Assert.Contains("es", codes);
            Assert.Contains("zh-CN", codes);
            Assert.Contains("zh-TW", codes);
            Assert.Equal(codes.Count, codes.Distinct().Count());
            Assert.All(Languages.TargetDictLangs, l => Assert.False(string.IsNullOrEmpty(l.ToString())));
        }

        // A lookup can run before a target is chosen (an empty target list): the page is then laid
        // out left-to-right.
        [Fact]
        public void NoTargetYetIsLeftToRight()
        {
            Assert.False(Languages.IsRTL(null));
            Assert.False(Languages.IsRTL(""));
        }
    }
}
