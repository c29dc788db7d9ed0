using System.Windows;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// Base of the connect windows; the opener reads Success after the window closes.
    /// </summary>
    public class BaseConnectWindow : Window
    {
        /// <summary>
        /// True when the pen is connected.
        /// </summary>
        public bool Success { get; set; }
    }
}
