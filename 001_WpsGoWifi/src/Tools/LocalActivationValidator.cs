/*
 * Checks an activation code offline, without any network call. It rejects a null or blank code,
 * then any code whose length is not 16, then any code with a character outside uppercase A-Z and
 * 0-9. Each case returns an already completed task carrying the matching resource message.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// 本地格式校驗 — 不連線，只檢查 16 碼 A-Z + 0-9 的格式。
    /// </summary>
    internal class LocalActivationValidator : IActivationValidator
    {
        public Task<ActivationResult> ValidateAsync(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return Task.FromResult(new ActivationResult
                {
                    IsValid = false,
                    ErrorMessage = Properties.Resources.ActivationErrEmpty
                });

            // The length check comes before the regex, so a wrong-length code gets the
            // invalid-code message without a regex match; the regex repeats the 16-character rule
            // anyway.
            if (code.Length != 16)
                return Task.FromResult(new ActivationResult
                {
                    IsValid = false,
                    ErrorMessage = Properties.Resources.ActivationErrInvalidCode
                });

            if (!ValidCodeRegex.IsMatch(code))
                return Task.FromResult(new ActivationResult
                {
                    IsValid = false,
                    ErrorMessage = Properties.Resources.ActivationErrInvalidCode
                });

            return Task.FromResult(new ActivationResult { IsValid = true });
        }

        /// <summary>
        /// The ^ and $ anchors force the whole string to match, and no IgnoreCase option is given,
        /// so lowercase letters fail.
        /// </summary>
        private static readonly Regex ValidCodeRegex = new Regex(@"^[A-Z0-9]{16}$", RegexOptions.Compiled);
    }
}
