using System.Globalization;

namespace WpsGoWifi.Tools
{
    internal static class GeoInfoHelper
    {
        /// <summary>
        /// The region the system is set to; no network is asked.
        /// </summary>
        public static RegionInfo GetGeoInformation()
        {
            RegionInfo region = RegionInfo.CurrentRegion;
            Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Region: " + region.Name + " (" + region.EnglishName + ")");
            return region;
        }
    }
}
