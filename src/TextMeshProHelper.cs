/*
 * Wraps TMP_Text.SetText so a null string becomes empty text. The overloads forward up to three
 * float arguments to TextMeshPro's formatted SetText.
 */
using System;
using TMPro;

namespace LansaLix
{
    public static class TextMeshProHelper
    {
        public static void SetTextSafe(this TMP_Text tmp_text, string text)
        {
            tmp_text.SetText( text ?? String.Empty, true );
        }

        public static void SetTextSafe(this TMP_Text tmp_text, string text, float arg0)
        {
            tmp_text.SetText(text ?? String.Empty, arg0);

        }

        public static void SetTextSafe(this TMP_Text tmp_text, string text, float arg0, float arg1)
        {
            tmp_text.SetText(text ?? String.Empty, arg0, arg1);

        }

        public static void SetTextSafe(this TMP_Text tmp_text, string text, float arg0, float arg1, float arg2)
        {
            tmp_text.SetText(text ?? String.Empty, arg0, arg1, arg2);

        }
    }
}
