// Stands in for MatomoAnalytics, the analytics service: each tracked event is written to the
// log instead of being sent.
namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Each Track method formats its arguments into one line, such as "Dictionary Google en&gt;ja",
    /// and logs it under Analytics.
    /// </summary>
    public enum WPS_OP { Dictionary }

    public enum WPS_DICT_TYPE { Google, Baidu }

    public enum SPEAK_AREA { Dictionary }

    public enum SEARCH_TARGET { Google, Wiki, YouTube, Baidu, Youku, BaiduBaike }

    public enum TCHAT_OP { START_GUEST, START_HOST, CONTINUE, NEW }

    public static class MatomoAnalytics
    {
        public static void Init()
        {
            Track("Init");
        }

        public static void TrackDict(WPS_OP op, WPS_DICT_TYPE type, string srcLang, string tgtLang)
        {
            Track($"{op} {type} {srcLang}>{tgtLang}");
        }

        public static void TrackTTS(SPEAK_AREA area, string langCode)
        {
            Track($"TTS {area} {langCode}");
        }

        public static void TrackSearch(SEARCH_TARGET target)
        {
            Track($"Search {target}");
        }

        public static void TrackTChat(TCHAT_OP op)
        {
            Track($"TChat {op}");
        }

        private static void Track(string eventText)
        {
            Logger.WriteLog("Analytics", LOG_LEVEL.LL_TRACE_LOG, eventText);
        }
    }
}
