/*
 * Holds either a localization key or literal display text in one string, with isKey telling which;
 * IsValid rejects only null, while IsEmpty also counts an empty string.
 */
namespace LansaLix
{
    public struct LocTextOrKey
    {
        public bool isKey;
        public string value;

        public static LocTextOrKey CreateKey(string key)
        {
            return new LocTextOrKey() {
                isKey = true,
                value = key
            };
        }

        public static LocTextOrKey CreateText(string text)
        {
            return new LocTextOrKey() {
                isKey = false,
                value = text
            };
        }

        public bool IsValid()
        {
            return value != null;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
