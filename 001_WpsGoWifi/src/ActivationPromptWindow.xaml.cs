using System.Windows;

namespace WpsGoWifi
{
    /// <summary>
    /// Asks whether to activate; ShowDialog gives true only for Activate.
    /// </summary>
    public partial class ActivationPromptWindow : Window
    {
        public ActivationPromptWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleMessage;
        }

        private void BtnActivate_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
