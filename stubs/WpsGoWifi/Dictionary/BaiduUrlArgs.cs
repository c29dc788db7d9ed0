// Stand-in for the vendor dictionary engine's event arguments: the page URL (or error text) it hands over.
using System;

namespace WpsGoWifi.Translate
{
    public class BaiduUrlArgs : EventArgs
    {
        public BaiduUrlArgs(string url)
        {
            URL = url;
        }

        public string URL { get; }
    }
}
