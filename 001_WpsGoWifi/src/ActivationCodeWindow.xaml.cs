/*
 * Reads the code from the box and passes it through two validators in turn, stopping at the first
 * rejection and showing that validator's message in the error text. The OK button is disabled and
 * the wait cursor shown for as long as the checks run. When neither validator rejects the code,
 * the trimmed code is kept in ConfirmedCode before the dialog closes.
 */
using System.Windows;
using System.Windows.Input;
using WpsGoWifi.Tools;

namespace WpsGoWifi
{
    /// <summary>
    /// Code entry. OK checks the code's form, then asks the licence server; only a code both
    /// accept closes the dialog with true.
    /// </summary>
    public partial class ActivationCodeWindow : Window
    {
        public ActivationCodeWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleMessage;
        }

        /// <summary>
        /// Set-only, so a caller can show an error before the dialog opens.
        /// </summary>
        public string InitialError
        {
            set { tbError.Text = value; }
        }

        public string ConfirmedCode { get; private set; }

        private async void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The trimmed value is both checked and stored, so surrounding spaces never reach a
            // validator or the caller.
            string code = tbCode.Text.Trim();
            // Disabled across the awaits so a second click cannot start a parallel check.
            btnOk.IsEnabled = false;
            Cursor = Cursors.Wait;
            try
            {
                // The order matters: the second validator runs only after the first accepts the
                // code.
                IActivationValidator[] validators = { new LocalActivationValidator(), new PpAivwRegActivationValidator() };
                foreach (IActivationValidator validator in validators)
                {
                    ActivationResult result = await validator.ValidateAsync(code);
                    if (!result.IsValid)
                    {
                        tbError.Text = result.ErrorMessage;
                        // Returning inside try still runs the finally block, which restores the
                        // cursor and button, and the dialog stays open.
                        return;
                    }
                }
            }
            finally
            {
                Cursor = null;
                btnOk.IsEnabled = true;
            }

            // Reached only when every validator accepted the code.
            ConfirmedCode = code;
            DialogResult = true;
        }
    }
}
