using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TranslationChat
{
    /// <summary>
    /// StringEnumConverter writes members by name, so "zh_tw" is stored as text, not its number;
    /// renaming a member breaks saved data, while reordering does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    enum TranslateLanguage
    {
        en, //	English
        es, //	Spanish
        fr, //	French
        de, //	German
        it, //  Italian
        pt, //	Portuguese
        nl, //	Dutch
        el, //	Greek
        ru, //	Russian
        bg, //	Bulgarian
        uk, //	Ukrainian
        ro, //	Romanian
        pl, //	Polish
        cs, //	Czech
        hu, //	Hungarian
        sv, //	Swedish
        da, //	Danish
        no, //	Norwegian
        fi, //	Finnish
        /// <summary>
        /// Underscores stand in for hyphens, which identifiers cannot hold.
        /// </summary>
        zh_tw, //	Chinese (Traditional)
        zh_cn, //	Chinese (Simplified)
        zh_hk, //	Chinese (Traditional, Hong Kong)
        ja, //	Japanese
        ko, //	Korean
        th, //	Thai
        vi, //	Vietnamese
        id, //	Indonesian
        ms, //	Malay
        fil, //	Filipino
        ar, //	Arabic
        tr, //	Turkish
        he, //	Hebrew
    }
}
