/*
 * Validates an activation code online by awaiting PPAIVWReg.Reg.Active, then turns the returned
 * status into an ActivationResult. Every attempt is logged with the code masked by MaskSn. Only
 * the default (zero) status counts as success. MapErrorMessage gives the three license statuses
 * their own messages and maps every other status to the network error. Any exception from the call
 * also becomes the network error, so callers never see an exception from ValidateAsync.
 */
using System;
using System.Threading.Tasks;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// 線上額度激活實作 — 透過 PPAIVWReg.Reg.Active 驗證激活碼。
    ///
    /// 錯誤碼：
    ///   ActiveRtn_LICENSE_NOT_EXIST  (4) — 序號不存在
    ///   ActiveRtn_LICENSE_EXPIRED    (5) — 序號已失效
    ///   ActiveRtn_LICENSE_ACTIVED    (6) — 序號已被使用
    ///   其他失敗碼                       — 網路失敗 / 未知 server 回應 → 顯示網路錯誤訊息
    /// </summary>
    internal class PpAivwRegActivationValidator : IActivationValidator
    {
        public async Task<ActivationResult> ValidateAsync(string code)
        {
            try
            {
                // The code is passed as given, with empty strings for the other two arguments.
                // Item1 of the returned tuple is the status, and Item2 is a server string that is
                // only logged.
                var rtn = await PPAIVWReg.Reg.Active(code, "", "");
                Logger.WriteLog("PpAivwRegValidator", LOG_LEVEL.LL_TRACE_LOG,
                    $"Active sn={MaskSn(code)} retCode={rtn.Item1} retString={rtn.Item2}");

                // 回傳碼 0 表示激活成功
                if (rtn.Item1 == default(PPAIVWReg.Reg.ActiveRtn))
                    return new ActivationResult { IsValid = true };

                return new ActivationResult
                {
                    IsValid = false,
                    ErrorMessage = MapErrorMessage(rtn.Item1)
                };
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PpAivwRegValidator", LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"Active threw: {ex}");
                return new ActivationResult
                {
                    IsValid = false,
                    ErrorMessage = Properties.Resources.ActivationErrNetwork
                };
            }
        }

        /// <summary>
        /// Internal and static, so other classes can reuse the same status-to-message mapping.
        /// </summary>
        internal static string MapErrorMessage(PPAIVWReg.Reg.ActiveRtn rtn)
        {
            switch (rtn)
            {
                case PPAIVWReg.Reg.ActiveRtn.ActiveRtn_LICENSE_NOT_EXIST:
                    return Properties.Resources.ActivationErrInvalidCode;
                case PPAIVWReg.Reg.ActiveRtn.ActiveRtn_LICENSE_EXPIRED:
                    return Properties.Resources.ActivationErrCodeExpired;
                case PPAIVWReg.Reg.ActiveRtn.ActiveRtn_LICENSE_ACTIVED:
                    return Properties.Resources.ActivationErrCodeUsed;
                default:
                    return Properties.Resources.ActivationErrNetwork;
            }
        }

        // 序號打 log 時保留前 4 + 後 4 碼，中間遮罩
        private static string MaskSn(string sn)
        {
            // Example: a 16-character code ABCD1234EFGH5678 is logged as ABCD********5678. Codes
            // of 8 characters or fewer are fully starred, because showing the first 4 and last 4
            // would reveal the whole code.
            if (string.IsNullOrEmpty(sn)) return "(empty)";
            if (sn.Length <= 8) return new string('*', sn.Length);
            return sn.Substring(0, 4) + new string('*', sn.Length - 8) + sn.Substring(sn.Length - 4);
        }
    }
}
