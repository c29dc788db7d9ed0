/*
 * Holds four settable identity strings with preset defaults and renders them as one line of
 * space-separated KEY=value pairs.
 */
namespace TranslationChat {
    class AppInfo {
        public string USER_ID { get; set; } = "9900000001";
        public string PRODUCT_NAME { get; set; } = "voice-writer";
        public string PLATFORM { get; set; } = "WINDOWS";
        public string PRODUCT_VERSION { get; set; } = "1.0.0";

        /// <summary>
        /// String concatenation turns a null property into an empty value, such as "PLATFORM="
        /// followed directly by the next pair.
        /// </summary>
        public override string ToString() {
            return "USER_ID=" + USER_ID + " PRODUCT_NAME=" + PRODUCT_NAME + " PLATFORM=" + PLATFORM + " PRODUCT_VERSION=" + PRODUCT_VERSION;
        }
    }
}
