using System;
using WpsGoWifi.Translate;

namespace TranslationChat
{
    /// <summary>
    /// One language of the room in MultiLangSelectorItemContainer.
    /// </summary>
    public class MultiLangSelectorItemModel
    {
        private readonly Action<MultiLangSelectorItemModel> delete;

        public MultiLangSelectorItemModel(LangModel langModel, Action<MultiLangSelectorItemModel> delete, bool isHost = false)
        {
            Name = langModel.Name;
            LanguageCode = langModel.LanguageCode;
            IsHostLanguage = isHost;
            this.delete = delete;
        }

        public string Name { get; }
        public string LanguageCode { get; }
        public bool IsHostLanguage { get; }

        /// <summary>
        /// Removes this item from its list.
        /// </summary>
        public void Delete()
        {
            delete?.Invoke(this);
        }
    }
}
