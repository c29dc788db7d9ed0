using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;

namespace WpsGoWifi.Translate
{
    /// <summary>
    /// Text to speech through the voices installed in Windows.
    /// </summary>
    public static class TTS
    {
        private static SpeechSynthesizer synthesizer;
        private static ReadOnlyCollection<InstalledVoice> voices;

        public static void Init()
        {
            try
            {
                synthesizer = new SpeechSynthesizer();
                synthesizer.SetOutputToDefaultAudioDevice();
                voices = synthesizer.GetInstalledVoices();
                Logger.WriteLog("TTS", LOG_LEVEL.LL_TRACE_LOG, "Voices: " + string.Join(", ", voices.Select(v => v.VoiceInfo.Culture.Name)));
            }
            catch (Exception ex)
            {
                synthesizer = null;
                Logger.WriteLog("TTS", LOG_LEVEL.LL_SUB_FUNC, "TTS init failed: " + ex);
            }
        }

        /// <summary>
        /// The index of an enabled voice for the language (one for its exact culture first, else
        /// one of the same language), or -1 when none speaks it.
        /// </summary>
        public static int IsLangSupport(string langCode)
        {
            if (voices == null || string.IsNullOrEmpty(langCode))
                return -1;
            string language = langCode.Split('-', '_')[0];
            int sameLanguage = -1;
            for (int i = 0; i < voices.Count; i++)
            {
                if (!voices[i].Enabled)
                    continue;
                CultureInfo culture = voices[i].VoiceInfo.Culture;
                if (string.Equals(culture.Name, langCode.Replace('_', '-'), StringComparison.OrdinalIgnoreCase))
                    return i;
                if (sameLanguage < 0 && string.Equals(culture.TwoLetterISOLanguageName, language, StringComparison.OrdinalIgnoreCase))
                    sameLanguage = i;
            }
            return sameLanguage;
        }

        /// <summary>
        /// Stops any speech under way and starts speaking the text; false when no voice speaks
        /// the language.
        /// </summary>
        public static bool StartSpeak(string langCode, string text)
        {
            int i = IsLangSupport(langCode);
            if (i < 0 || synthesizer == null)
                return false;
            try
            {
                synthesizer.SpeakAsyncCancelAll();
                synthesizer.SelectVoice(voices[i].VoiceInfo.Name);
                synthesizer.SpeakAsync(text);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("TTS", LOG_LEVEL.LL_SUB_FUNC, "StartSpeak error: " + ex);
                return false;
            }
        }
    }
}
