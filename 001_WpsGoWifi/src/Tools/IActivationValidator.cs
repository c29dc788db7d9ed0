/*
 * Defines the check ActivationCodeWindow runs on a code; a failed result carries the message it
 * shows.
 */
using System.Threading.Tasks;

namespace WpsGoWifi.Tools
{
    internal interface IActivationValidator
    {
        Task<ActivationResult> ValidateAsync(string code);
    }

    internal class ActivationResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
    }
}
