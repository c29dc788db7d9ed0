using System.Windows.Controls;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Busy indicator: a dashed ring that keeps turning while it is shown.
    /// </summary>
    public partial class LoadingIcon : UserControl
    {
        public LoadingIcon()
        {
            InitializeComponent();
        }
    }
}
