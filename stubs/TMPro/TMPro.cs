// Stand-in for TextMeshPro (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField,
// TMP_FontAsset and the style/alignment enums): text is kept and read back; nothing is drawn, so
// the preferred sizes are zero.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32,
    }

    public enum VerticalAlignmentOptions
    {
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        Baseline = 2048,
        Geometry = 4096,
        Capline = 8192,
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public float lineSpacing { get; set; }
        public FontStyles fontStyle { get; set; }
        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;

        /// <summary>Nothing is laid out, so the text takes no room.</summary>
        public float preferredWidth { get { return 0f; } }

        public float preferredHeight { get { return 0f; } }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, float arg0)
        {
            SetText(sourceText, arg0, 0f, 0f);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            SetText(sourceText, arg0, arg1, 0f);
        }

        /// <summary>
        /// Puts the numbers in the text's {0}, {1} and {2} markers; "{0:2}" gives two decimals, a
        /// marker without a count gives none.
        /// </summary>
        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            if (sourceText == null)
            {
                text = string.Empty;
                return;
            }
            float[] args = { arg0, arg1, arg2 };
            StringBuilder builder = new StringBuilder(sourceText.Length);
            for (int i = 0; i < sourceText.Length; i++)
            {
                int close = sourceText[i] == '{' ? sourceText.IndexOf('}', i) : -1;
                if (close > i + 1 && sourceText[i + 1] >= '0' && sourceText[i + 1] <= '2')
                {
                    int index = sourceText[i + 1] - '0';
                    string spec = sourceText.Substring(i + 2, close - i - 2);
                    int decimals = 0;
                    if (spec.Length == 0 || (spec[0] == ':' && int.TryParse(spec.Substring(1), out decimals)))
                    {
                        builder.Append(args[index].ToString("F" + decimals, CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                builder.Append(sourceText[i]);
            }
            text = builder.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public TMP_Text textComponent { get; set; }
        public int caretPosition { get; set; }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public bool customCaretColor { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// isFocused turns true at once here. TextMeshPro activates the field on its next update,
        /// so there it stays false until then.
        /// </summary>
        public void ActivateInputField()
        {
            isFocused = true;
        }

        /// <summary>
        /// Only the focus flag is cleared. TextMeshPro's deactivation also ends the edit and raises
        /// its end-edit event.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            isFocused = false;
        }
    }
}
