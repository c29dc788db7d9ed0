/*
 * Persists activation state under one HKEY_CURRENT_USER key. It holds the activation code,
 * XOR-masked and Base64-encoded, plus three DWORD flags. Each setter opens or creates the key,
 * writes one value and disposes the key. Each getter opens the key read-only and treats a missing
 * key or value as null or false. Nothing is cached, so every call reads or writes the registry.
 * All failures are logged and swallowed: reads fall back to null or false, and a failed write is
 * silently lost.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// 與舊版激活程式共用同一套 registry：
    ///   Path  : HKEY_CURRENT_USER\Software\SollaNo\Ai VoiceWriter
    ///   Key   : VWID                 — 16 碼激活碼，XOR + Base64
    ///   Value : HasUsedHardware (DWORD)          — 1 = 用過筆型硬體連線
    ///   Value : HasShownTrialPrompt (DWORD)      — 1 = trial 已開過
    ///   Value : HasConnectedSuccessfully (DWORD) — 1 = 曾成功連線
    /// </summary>
    internal static class RegistryStore
    {
        private const string RegKeyPath = @"SOFTWARE\SollaNo\Ai VoiceWriter";
        private const string RegSerialValue = "VWID";
        private const string RegHasUsedHardwareValue = "HasUsedHardware";
        private const string RegHasShownTrialPromptValue = "HasShownTrialPrompt";
        private const string RegHasConnectedSuccessfullyValue = "HasConnectedSuccessfully";
        /// <summary>
        /// Key bytes are applied cyclically by index. Changing them makes any code already saved
        /// decode to different text rather than fail.
        /// </summary>
        private static readonly byte[] XorKey = Encoding.ASCII.GetBytes("XOR_KEY_PLACEHOLDER");

        public static void SaveSerial(string serial)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                {
                    // CreateSubKey opens the key for writing, creating it if absent. A null serial
                    // makes Encoding.UTF8.GetBytes throw, which is caught and logged here.
                    key?.SetValue(RegSerialValue, XorEncrypt(serial));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"SaveSerial error: {ex}");
            }
        }

        public static string LoadSerial()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyPath))
                {
                    // "as string" yields null when the value is missing or stored with a
                    // non-string type. Both cases, like an empty value, return null.
                    string encrypted = key?.GetValue(RegSerialValue) as string;
                    if (string.IsNullOrEmpty(encrypted)) return null;
                    return XorDecrypt(encrypted);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"LoadSerial error: {ex}");
                return null;
            }
        }

        public static void SetHasUsedHardware(bool value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                {
                    // The value is written explicitly as a DWORD so the getter's Convert.ToInt32
                    // receives an integer.
                    key?.SetValue(RegHasUsedHardwareValue, value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"SetHasUsedHardware error: {ex}");
            }
        }

        public static bool HasUsedHardware
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyPath))
                    {
                        object v = key?.GetValue(RegHasUsedHardwareValue);
                        // Any nonzero value counts as true. A value that cannot be converted to
                        // int throws and is reported as false.
                        return v != null && Convert.ToInt32(v) != 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                        $"HasUsedHardware read error: {ex}");
                    return false;
                }
            }
        }

        public static void SetHasShownTrialPrompt(bool value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                {
                    key?.SetValue(RegHasShownTrialPromptValue, value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"SetHasShownTrialPrompt error: {ex}");
            }
        }

        public static bool HasShownTrialPrompt
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyPath))
                    {
                        object v = key?.GetValue(RegHasShownTrialPromptValue);
                        return v != null && Convert.ToInt32(v) != 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                        $"HasShownTrialPrompt read error: {ex}");
                    return false;
                }
            }
        }

        public static void SetHasConnectedSuccessfully(bool value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                {
                    key?.SetValue(RegHasConnectedSuccessfullyValue, value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                    $"SetHasConnectedSuccessfully error: {ex}");
            }
        }

        public static bool HasConnectedSuccessfully
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyPath))
                    {
                        object v = key?.GetValue(RegHasConnectedSuccessfullyValue);
                        return v != null && Convert.ToInt32(v) != 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(nameof(RegistryStore), LOG_LEVEL.LL_SERIOUS_ERROR,
                        $"HasConnectedSuccessfully read error: {ex}");
                    return false;
                }
            }
        }

        // ---- XOR + Base64 ----

        private static string XorEncrypt(string input)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            // XOR is its own inverse: b ^ k ^ k == b. XorDecrypt therefore runs the same loop
            // after Base64 decoding. With a key of length n, byte i uses key[i % n].
            for (int i = 0; i < data.Length; ++i) data[i] ^= XorKey[i % XorKey.Length];
            return Convert.ToBase64String(data);
        }

        private static string XorDecrypt(string base64Input)
        {
            try
            {
                // Text that is not valid Base64 throws a FormatException, and the catch below
                // turns it into null, the same as having no saved code.
                byte[] data = Convert.FromBase64String(base64Input);
                for (int i = 0; i < data.Length; ++i) data[i] ^= XorKey[i % XorKey.Length];
                string s = Encoding.UTF8.GetString(data);
                // An empty decoded string also becomes null, so callers need only one null check.
                return string.IsNullOrEmpty(s) ? null : s;
            }
            catch
            {
                return null;
            }
        }
    }
}
