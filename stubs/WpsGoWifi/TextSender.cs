// Stands in for TextSender, the native text-output component (PPSendWord), which is not here:
// it reports that it cannot start.
namespace WpsGoWifi
{
    public static class TextSender
    {
        public static bool Init()
        {
            return false;
        }

        /// <summary>
        /// No component, so no version.
        /// </summary>
        public static string GetVersion()
        {
            return null;
        }
    }
}
