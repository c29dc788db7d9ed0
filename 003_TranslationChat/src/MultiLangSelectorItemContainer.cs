/*
 * Holds an observable list of language selector items with a maximum count. SetHost puts a host
 * entry first and drops any earlier host. Each item gets DeleteItem as a callback so it can remove
 * itself. Non-host codes are saved to and restored from user settings; restoring goes through
 * AddItemTomultiLangSelector, so its cap and its duplicate-name check also apply to stored
 * entries. Most methods swallow exceptions rather than report them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using WpsGoWifi;
using WpsGoWifi.Translate;

namespace TranslationChat
{
    public class MultiLangSelectorItemContainer
    {
        public MultiLangSelectorItemContainer(int max_item)
        {
            this.max_item = max_item;
        }

        public ObservableCollection<MultiLangSelectorItemModel> MultiLangSelectorItemModels { get; } = new ObservableCollection<MultiLangSelectorItemModel>();
        /// <summary>
        /// The initializer is always overwritten by the constructor, so the cap is whatever
        /// max_item the caller passes in.
        /// </summary>
        private int max_item = 3;

        public bool IsFull => MultiLangSelectorItemModels.Count >= max_item;

        public void SetHost(LangModel langModel)
        {
            try
            {
                // Keeps the non-host items whose code differs from the new host, in their order.
                // For example, [host en, ja, fr] with SetHost(ja) becomes [host ja, fr]. No cap
                // check is made, so the count may end up above max_item.
                var others = MultiLangSelectorItemModels.Where(x => x.LanguageCode != langModel.LanguageCode && x.IsHostLanguage == false).ToList();
                MultiLangSelectorItemModels.Clear();

                MultiLangSelectorItemModels.Add(new MultiLangSelectorItemModel(langModel, DeleteItem, isHost: true));
                foreach (var model in others)
                {
                    MultiLangSelectorItemModels.Add(model);
                }
            }
            catch (Exception)
            {
            }
        }

        public void AddItemTomultiLangSelector(LangModel langModel)
        {
            if (MultiLangSelectorItemModels.Count >= max_item)
            {
                return;
            }

            try
            {
                // Duplicates are matched by Name, not LanguageCode. A duplicate, or an exception
                // during the check, silently skips the add.
                if (MultiLangSelectorItemModels.Any(x => x.Name == langModel.Name))
                {
                    return;
                }
            }
            catch (Exception)
            {                
                return;
            }

            MultiLangSelectorItemModels.Add(new MultiLangSelectorItemModel(langModel, DeleteItem));
        }

        public string[] GetLangCodeArray()
        {
            string[] array;
            try
            {
                // Host and other languages alike are converted, e.g. "zh-TW" to "zh_tw". An item
                // with an empty code yields a null entry, and any exception returns null for the
                // whole array.
                array = MultiLangSelectorItemModels.Select(x => TChatApi.LocalToTChatLanguage(x.LanguageCode)).ToArray();
            }
            catch (Exception)
            {
                return null;
            }

            return array;
        }

        public void SaveSelectedLanguageWithoutHost()
        {
            try
            {
                // Creates the collection on first save, so the list below is never null when it is
                // filled.
                if (TranslationChat.Properties.Settings.Default.LastSelectedLang == null)
                {
                    TranslationChat.Properties.Settings.Default.LastSelectedLang = new System.Collections.Specialized.StringCollection();
                }

                var list = TranslationChat.Properties.Settings.Default.LastSelectedLang;
                list?.Clear();

                // Only non-host codes are stored, in list order; the saved list replaces the
                // previous one.
                string[] codes = MultiLangSelectorItemModels.Where(x => !x.IsHostLanguage).Select(x => x.LanguageCode).ToArray();
                foreach (var s in codes)
                {
                    list.Add(s);
                }

                TranslationChat.Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
                
            }
        }

        public void LoadSelectedLanguageWithoutHost()
        {
            try
            {
                var list = TranslationChat.Properties.Settings.Default.LastSelectedLang;
                if (list != null)
                {
                    foreach (string s in list)
                    {
                        // Names are rebuilt from the stored codes. Because adding de-duplicates by
                        // Name, two codes with the same name keep only the first, and entries past
                        // the cap are dropped.
                        var lm = new LangModel() { Name = Languages.LanguageCodeToString(s), LanguageCode = s };
                        AddItemTomultiLangSelector(lm);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void DeleteItem(MultiLangSelectorItemModel itemModel)
        {
            MultiLangSelectorItemModels.Remove(itemModel);
        }

    }

}
