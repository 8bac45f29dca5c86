namespace LansaLix
{
    /// <summary>
    /// A label component that can show its text in the font of another language than the current
    /// one, for text tagged with a language.
    /// </summary>
    public interface ILocalizeFontHelper
    {
        /// <summary>
        /// Null or empty goes back to the current language.
        /// </summary>
        void SetLanguageCodeOverride(string languageCode);
    }
}
