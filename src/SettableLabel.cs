/*
 * A label component that shows a string or a TextInLanguage, activating its object on Set and
 * deactivating it on Clear. Set stores the content, writes the text null-safely and passes the
 * language code to a font helper that is looked up lazily on the label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public class SettableLabel : MonoBehaviour, IDataView<string>, IDataView<TextInLanguage>
    {
        [SerializeField]
        private TMP_Text label;

        private ILocalizeFontHelper fontHelper;

        public TextInLanguage content { get; private set; }

        public ILocalizeFontHelper FontHelper
        {
            get
            {
                // Tries LocalizeStringEvent first, then LocalizeFontEvent. If neither is found,
                // the lookup repeats on every access and Set skips the override.
                if (fontHelper == null)
                {
                    fontHelper = label.GetComponent<LocalizeStringEvent>();
                    if (fontHelper == null)
                    {
                        fontHelper = label.GetComponent<LocalizeFontEvent>();
                    }
                }
                return fontHelper;
            }
        }

        public void Clear()
        {
            gameObject.SetActive(false);
        }

        public void Set(string data, int index = 0)
        {
            Set(new TextInLanguage(data), index);
        }

        public void Set(TextInLanguage data, int index = 0)
        {
            gameObject.SetActive(true);

            content = data;
            label.SetTextSafe(data.text);
            FontHelper?.SetLanguageCodeOverride(data.languageCode);
        }

        public void SetColor(Color c)
        {
            label.color = c;
        }

        /// <summary>
        /// Only switches between bold and normal text. Visibility is controlled by Set and Clear
        /// instead.
        /// </summary>
        public void SetActive(bool isActive)
        {
            label.fontStyle = isActive ? FontStyles.Bold : FontStyles.Normal;
        }
    }
}
