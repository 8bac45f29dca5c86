// Stand-in for Unity Localization (UnityEngine.Localization, .Settings, .Components: Locale,
// LocaleIdentifier, LocalizedString, LocalizationSettings with the project's font mapping,
// LocalizedStringDatabase, LocalizeStringEvent). There is no project asset to load: the locales
// and string tables are the ones added to LocalizationSettings. LocalizedString keeps its table
// and entry; GetLocalizedString() returns the entry's text from a loaded string table, with its
// variables put in for their {name} placeholders, else the key. A LocalizeStringEvent shows its
// string each time the string is refreshed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        private readonly string m_Code;

        public LocaleIdentifier(string code)
        {
            m_Code = code ?? string.Empty;
        }

        public LocaleIdentifier(CultureInfo culture) : this(culture != null ? culture.Name : string.Empty) { }

        public string Code { get { return m_Code ?? string.Empty; } }

        /// <summary>The culture of the code, or null when .NET knows no culture by that name.</summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code))
                {
                    return null;
                }
                try
                {
                    return CultureInfo.GetCultureInfo(m_Code);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }

        public static implicit operator LocaleIdentifier(string code)
        {
            return new LocaleIdentifier(code);
        }

        public static implicit operator LocaleIdentifier(CultureInfo culture)
        {
            return new LocaleIdentifier(culture);
        }

        public static bool operator ==(LocaleIdentifier l1, LocaleIdentifier l2)
        {
            return l1.Equals(l2);
        }

        public static bool operator !=(LocaleIdentifier l1, LocaleIdentifier l2)
        {
            return !l1.Equals(l2);
        }

        public bool Equals(LocaleIdentifier other)
        {
            return string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is LocaleIdentifier other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Code.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Code;
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }

        public string LocaleName { get; set; }

        public static Locale CreateLocale(string code)
        {
            Locale locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.LocaleName = code;
            locale.name = code;
            return locale;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(LocaleName) ? Identifier.Code : LocaleName;
        }
    }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
        void AddLocale(Locale locale);
        bool RemoveLocale(Locale locale);
    }

    /// <summary>
    /// A table and an entry, plus the variables and arguments the text would be formatted with.
    /// </summary>
    [Serializable]
    public class LocalizedString : IVariable, IDictionary<string, IVariable>
    {
        private readonly Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }

        public TableEntryReference TableEntryReference { get; set; }

        public IList<object> Arguments { get; set; }

        public bool IsEmpty
        {
            get
            {
                return TableReference.ReferenceType == TableReference.Type.Empty
                    || TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;
            }
        }

        public delegate void ChangeHandler(string value);

        /// <summary>The string, each time it is refreshed.</summary>
        public event ChangeHandler StringChanged;

        public string GetLocalizedString()
        {
            StringTableEntry entry = LocalizationSettings.StringDatabase.GetTableEntry(TableReference, TableEntryReference).Entry;
            if (entry != null && entry.Value != null)
            {
                // Only {name} placeholders that name a held variable are filled in here, with
                // their value's ToString(), and Arguments are never used; the package formats the
                // entry with Smart Format, selectors and formatters included.
                return Regex.Replace(entry.Value, @"\{(\w+)\}", m => m_Variables.TryGetValue(m.Groups[1].Value, out IVariable variable) ? variable.GetSourceValue(null)?.ToString() : m.Value);
            }
            // With no entry in a loaded table of the selected locale, this gives the entry
            // reference as text; the package also tries the fallback locales before giving up.
            return TableEntryReference.ToString() ?? string.Empty;
        }

        public string GetLocalizedString(params object[] arguments)
        {
            // The arguments are ignored here; the package formats the text with them.
            return GetLocalizedString();
        }

        public bool RefreshString()
        {
            if (IsEmpty)
            {
                return false;
            }
            StringChanged?.Invoke(GetLocalizedString());
            return true;
        }

        public object GetSourceValue(ISelectorInfo selector)
        {
            return GetLocalizedString();
        }

        public override string ToString()
        {
            return "[" + TableReference + "]" + TableEntryReference;
        }

        public IVariable this[string name]
        {
            get { return m_Variables[name]; }
            set { m_Variables[name] = value; }
        }

        public ICollection<string> Keys { get { return m_Variables.Keys; } }

        public ICollection<IVariable> Values { get { return m_Variables.Values; } }

        public int Count { get { return m_Variables.Count; } }

        public bool IsReadOnly { get { return false; } }

        // The callers set a variable of another kind under a name already held (a chat line's unit name, a key one
        // message and plain text the next) with Add: it takes the name's new variable.
        public void Add(string name, IVariable variable)
        {
            m_Variables[name] = variable;
        }

        public void Add(KeyValuePair<string, IVariable> item)
        {
            m_Variables.Add(item.Key, item.Value);
        }

        public bool Remove(string name)
        {
            return m_Variables.Remove(name);
        }

        public bool Remove(KeyValuePair<string, IVariable> item)
        {
            return ((ICollection<KeyValuePair<string, IVariable>>)m_Variables).Remove(item);
        }

        public bool ContainsKey(string name)
        {
            return m_Variables.ContainsKey(name);
        }

        public bool Contains(KeyValuePair<string, IVariable> item)
        {
            return ((ICollection<KeyValuePair<string, IVariable>>)m_Variables).Contains(item);
        }

        public bool TryGetValue(string name, out IVariable value)
        {
            return m_Variables.TryGetValue(name, out value);
        }

        public void Clear()
        {
            m_Variables.Clear();
        }

        public void CopyTo(KeyValuePair<string, IVariable>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, IVariable>>)m_Variables).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, IVariable>> GetEnumerator()
        {
            return m_Variables.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Variables.GetEnumerator();
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(ILocalesProvider availableLocales);
    }

    public class LocalesProvider : ILocalesProvider
    {
        private readonly List<Locale> m_Locales = new List<Locale>();

        public List<Locale> Locales { get { return m_Locales; } }

        public Locale GetLocale(LocaleIdentifier id)
        {
            return m_Locales.Find(l => l != null && l.Identifier == id);
        }

        public Locale GetLocale(string code)
        {
            return GetLocale(new LocaleIdentifier(code));
        }

        public Locale GetLocale(CultureInfo cultureInfo)
        {
            return cultureInfo != null ? GetLocale(new LocaleIdentifier(cultureInfo)) : null;
        }

        public void AddLocale(Locale locale)
        {
            if (locale != null && !m_Locales.Contains(locale))
            {
                m_Locales.Add(locale);
            }
        }

        public bool RemoveLocale(Locale locale)
        {
            return m_Locales.Remove(locale);
        }
    }

    public struct TableEntryResult
    {
        public TableEntryResult(StringTableEntry entry, StringTable table)
        {
            Entry = entry;
            Table = table;
        }

        public StringTableEntry Entry { get; }
        public StringTable Table { get; }
    }

    /// <summary>The string tables that were added, found by table collection and locale.</summary>
    public class LocalizedStringDatabase
    {
        private readonly List<StringTable> m_Tables = new List<StringTable>();

        public void AddTable(StringTable table)
        {
            if (table != null && !m_Tables.Contains(table))
            {
                m_Tables.Add(table);
            }
        }

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            if (locale == null)
            {
                locale = LocalizationSettings.SelectedLocale;
            }
            LocaleIdentifier localeId = locale != null ? locale.Identifier : default;
            return m_Tables.Find(t => tableReference.Matches(t.SharedData) && (locale == null || t.LocaleIdentifier == localeId));
        }

        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference, Locale locale = null)
        {
            // The handle is always completed at once here, since the table is only looked up in
            // the added list; the package may load the table in the background.
            return Addressables.ResourceManager.CreateCompletedOperation(GetTable(tableReference, locale), null);
        }

        /// <summary>The tables of the selected locale.</summary>
        public AsyncOperationHandle<IList<StringTable>> GetAllTables(Locale locale = null)
        {
            if (locale == null)
            {
                locale = LocalizationSettings.SelectedLocale;
            }
            LocaleIdentifier localeId = locale != null ? locale.Identifier : default;
            IList<StringTable> tables = m_Tables.FindAll(t => locale == null || t.LocaleIdentifier == localeId);
            return Addressables.ResourceManager.CreateCompletedOperation(tables, null);
        }

        public TableEntryResult GetTableEntry(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null)
        {
            StringTable table = GetTable(tableReference, locale);
            return new TableEntryResult(table != null ? table.GetEntryFromReference(tableEntryReference) : null, table);
        }
    }

    /// <summary>The project's fonts for each language: a font given for a language code replaces the English one.</summary>
    [Serializable]
    public class FontMapping
    {
        private readonly Dictionary<(TMP_FontAsset, string), TMP_FontAsset> m_Fonts = new Dictionary<(TMP_FontAsset, string), TMP_FontAsset>();

        public void SetFont(TMP_FontAsset englishFont, string languageCode, TMP_FontAsset font)
        {
            m_Fonts[(englishFont, languageCode)] = font;
        }

        public TMP_FontAsset GetFont(TMP_FontAsset englishFont, string languageCode)
        {
            return m_Fonts.TryGetValue((englishFont, languageCode), out TMP_FontAsset font) && font != null ? font : englishFont;
        }
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings s_Instance;

        private readonly LocalesProvider m_AvailableLocales = new LocalesProvider();
        private readonly LocalizedStringDatabase m_StringDatabase = new LocalizedStringDatabase();
        private readonly List<IStartupLocaleSelector> m_StartupSelectors = new List<IStartupLocaleSelector>();
        private Locale m_SelectedLocale;
        private Locale m_ProjectLocale;

        public FontMapping m_FontMapping = new FontMapping();

        public static LocalizationSettings Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    // A blank settings object is made here, with no locales or tables until code
                    // adds them; the package loads the project's localization settings asset.
                    s_Instance = CreateInstance<LocalizationSettings>();
                }
                return s_Instance;
            }
            set { s_Instance = value; }
        }

        public static event Action<Locale> SelectedLocaleChanged;

        public static ILocalesProvider AvailableLocales { get { return Instance.m_AvailableLocales; } }

        public static LocalizedStringDatabase StringDatabase { get { return Instance.m_StringDatabase; } }

        public static List<IStartupLocaleSelector> StartupLocaleSelectors { get { return Instance.m_StartupSelectors; } }

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            // Always completed at once here, as nothing is loaded; the package finishes
            // initialising only after it has loaded the locales and preloaded tables.
            get { return Addressables.ResourceManager.CreateCompletedOperation(Instance, null); }
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync
        {
            get { return Addressables.ResourceManager.CreateCompletedOperation(SelectedLocale, null); }
        }

        /// <summary>The project locale, else the first available locale.</summary>
        public static Locale ProjectLocale
        {
            get
            {
                LocalizationSettings settings = Instance;
                if (settings.m_ProjectLocale == null && settings.m_AvailableLocales.Locales.Count > 0)
                {
                    return settings.m_AvailableLocales.Locales[0];
                }
                return settings.m_ProjectLocale;
            }
            set { Instance.m_ProjectLocale = value; }
        }

        /// <summary>
        /// Until one is set, the first locale that a startup selector picks, else the project locale.
        /// </summary>
        public static Locale SelectedLocale
        {
            get
            {
                LocalizationSettings settings = Instance;
                if (settings.m_SelectedLocale == null)
                {
                    foreach (IStartupLocaleSelector selector in settings.m_StartupSelectors)
                    {
                        Locale locale = selector.GetStartupLocale(settings.m_AvailableLocales);
                        if (locale != null)
                        {
                            settings.m_SelectedLocale = locale;
                            break;
                        }
                    }
                    if (settings.m_SelectedLocale == null)
                    {
                        settings.m_SelectedLocale = ProjectLocale;
                    }
                }
                return settings.m_SelectedLocale;
            }
            set { Instance.SetSelectedLocale(value); }
        }

        public void SetSelectedLocale(Locale locale, bool forceRefresh = false)
        {
            if (m_SelectedLocale == locale && !forceRefresh)
            {
                return;
            }
            m_SelectedLocale = locale;
            SelectedLocaleChanged?.Invoke(locale);
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour, LansaLix.ILocalizeFontHelper
    {
        [Serializable]
        public class StringUnityEvent : UnityEvent<string> { }

        private LocalizedString m_StringReference;
        private bool m_EmptyTextOverride;
        private string m_LanguageCodeOverride;

        public StringUnityEvent OnUpdateString { get; set; } = new StringUnityEvent();

        public LocalizeStringEvent()
        {
            Watch(new LocalizedString());
        }

        public LocalizedString StringReference
        {
            get { return m_StringReference; }
            set
            {
                m_EmptyTextOverride = false;
                Watch(value);
                RefreshString();
            }
        }

        private void Watch(LocalizedString stringReference)
        {
            if (m_StringReference != null)
            {
                m_StringReference.StringChanged -= UpdateString;
            }
            m_StringReference = stringReference;
            if (stringReference != null)
            {
                // Subscribing shows nothing until RefreshString is called, and a change of the
                // selected locale refreshes nothing here; the package's LocalizedString sends its
                // string when the first handler is added and again after each locale change.
                stringReference.StringChanged += UpdateString;
            }
        }

        public string LanguageCodeOverride { get { return m_LanguageCodeOverride; } }

        public TMP_FontAsset LocalizedFont { get; private set; }

        public void SetTable(TableReference tableReference)
        {
            if (m_StringReference == null)
            {
                Watch(new LocalizedString());
            }
            m_EmptyTextOverride = false;
            m_StringReference.TableReference = tableReference;
        }

        public void SetEntry(TableEntryReference entryReference)
        {
            if (m_StringReference == null)
            {
                Watch(new LocalizedString());
            }
            m_EmptyTextOverride = false;
            m_StringReference.TableEntryReference = entryReference;
        }

        /// <summary>Shows empty text instead of the entry until the override is cleared or a new string, table or entry is set.</summary>
        public void SetEmptyTextOverride(bool refreshString = true)
        {
            m_EmptyTextOverride = true;
            if (refreshString)
            {
                RefreshString();
            }
        }

        public void ClearEmptyTextOverride(bool refreshString = true)
        {
            m_EmptyTextOverride = false;
            if (refreshString)
            {
                RefreshString();
            }
        }

        public void SetLanguageCodeOverride(string languageCode)
        {
            m_LanguageCodeOverride = languageCode;
        }

        /// <summary>The font the text is shown in, put on the text beside this component.</summary>
        public void SetLocalizedFont(TMP_FontAsset font)
        {
            LocalizedFont = font;
            TMP_Text label = GetComponent<TMP_Text>();
            if (label != null)
            {
                label.font = font;
            }
        }

        /// <summary>Sends the text to OnUpdateString and to the text beside this component.</summary>
        public void RefreshString()
        {
            if (m_EmptyTextOverride)
            {
                UpdateString(string.Empty);
            }
            else
            {
                m_StringReference?.RefreshString();
            }
        }

        private void UpdateString(string text)
        {
            if (m_EmptyTextOverride)
            {
                text = string.Empty;
            }
            // This component writes the text into a TMP_Text on the same object itself here; the
            // package's LocalizeStringEvent only raises OnUpdateString and leaves the text to its
            // listeners.
            TMP_Text label = GetComponent<TMP_Text>();
            if (label != null)
            {
                label.text = text;
            }
            OnUpdateString.Invoke(text);
        }
    }
}
