/*
 * Static helpers shared by the localization code, plus the constant names, table references,
 * locale identifiers and regexes they use. The SmartFormat sources find their context objects with
 * TryGetSmartFormatArgOfType. The Safe wrappers let callers localize or apply parameters even when
 * the localization system reference is null, returning a fixed placeholder text instead. The
 * metadata helpers keep at most one metadata of each type per collection, and the keybinding
 * helpers turn an input action binding into display text. The no-draft helpers strip format codes
 * and either unwrap or drop nodraft sections before applying parameters.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Metadata;

namespace LansaLix
{
    public static class LocalizationSystemHelper
    {
        /// <summary>
        /// Returns the first argument of type T in list order, so when several arguments match, the
        /// earliest one wins; an empty list gives false and default.
        /// </summary>
        public static bool TryGetSmartFormatArgOfType<T>(IList<object> smartFormatArgs, out T argFound)
        {
            foreach (object arg in smartFormatArgs)
            {
                if (arg is T val)
                {
                    argFound = val;
                    return true;
                }
            }
            argFound = default;
            return false;
        }

        // Sometimes you need to localize something that MIGHT be locked behind a system that isn't here yet (for example main menu during bootstrap).
        // You can use this extension method to deal with that.
        public static string LocalizeSafe(this ILocalizationSystem localizationSystem, string locKey,
            ILocalizationParameterContext context = null, bool applyParameters = true, string languageCode = null)
        {
            // A null system gives the literal "<system null>". So does a non-null system whose
            // Localize returns null, because of the ?? operator.
            return localizationSystem?.Localize(locKey, context, null, applyParameters, languageCode) ?? "<system null>";
        }

        public static string ApplyParametersSafe(this ILocalizationSystem localizationSystem, string translation, ILocalizationParameterContext context = null)
        {
            // Uses the same fallback as LocalizeSafe: the placeholder text appears both for a null
            // system and for a null result.
            return localizationSystem?.ApplyParameters(translation, context) ?? "<system null>";
        }

        public static string GetReplacementStringKeyFromName(this ILocalizationSystem localizationSystem, string replacementStringName)
        {
            // A null system, an empty name and an unknown name all give an empty string, so
            // callers cannot tell these cases apart.
            if (localizationSystem == null || string.IsNullOrEmpty(replacementStringName))
            {
                return "";
            }

            if (localizationSystem.ReplacementStringLookupRo.TryGetReplacementString(replacementStringName, out ReplacementStringData replacementData))
            {
                return replacementData.ReplacementTextKey;
            }

            return string.Empty;
        }

        public static string Localize(this ILocalizationSystem localizationSystem, LocTextOrKey textOrKey)
        {
            // An invalid value logs an error and gives an empty string; plain text is returned as
            // it is, and only a key goes through LocalizeSafe.
            if (!textOrKey.IsValid())
            {
                Log.Error(LogGroups.Localization,
                    "Failed to localize LocTextOrKey because no value was set");
                return string.Empty;
            }

            if (!textOrKey.isKey)
            {
                return textOrKey.value;
            }

            return LocalizeSafe(localizationSystem,
                textOrKey.value);
        }

        public static string GetStringTableName(Type unityAssetClassType)
        {
            // Types without a LocTable attribute use the default SO table; ReplacementStringsData,
            // for example, resolves to the table named in its attribute.
            string stringTableName = LocalizationUtil.DefaultSoStringTable;
            LocTableAttribute locTableAttribute = ReflectionUtil.GetClassCustomAttribute<LocTableAttribute>(unityAssetClassType);
            if (locTableAttribute != null)
            {
                stringTableName = locTableAttribute.StringTableName;
            }

            return stringTableName;
        }

        public static string GetInkDialogLookupString(string speaker, string englishDialogueLine)
        {
            // Speaker and line are joined with no separator; for example, speaker "Guard" and line
            // "Halt" give "GuardHalt".
            return speaker + englishDialogueLine;
        }

        public static T GetSingleMetadata<T>(this IMetadataCollection metadataCollection, bool expectToFind = false) where T : IMetadata
        {
            // Every entry is scanned, even after a match, so when there are duplicates the assert
            // fires and the last match is returned.
            T singleOriginalColumnsMetadata = default(T);
            bool found = false;
            if (metadataCollection != null)
            {
                foreach (IMetadata metadataEntry in metadataCollection.MetadataEntries)
                {
                    if (metadataEntry is T typedMetadata)
                    {
                        Log.Assert(LogGroups.Localization,
                            !found,
                            "Two metadatas of type " + typeof(T).Name + " found when there should be at most one");
                        singleOriginalColumnsMetadata = typedMetadata;
                        found = true;
                    }
                }
            }

            // A missing metadata only triggers the assert when expectToFind is true; otherwise
            // default is returned without a message.
            Log.Assert(LogGroups.Localization,
                found || !expectToFind,
                "Metadata of type " + typeof(T).Name + " not found");
            return singleOriginalColumnsMetadata;
        }

        public static bool HasSingleMetadata<T>(this IMetadataCollection metadataCollection) where T : IMetadata
        {
            // Calls GetSingleMetadata without expectToFind, so a missing entry gives false without
            // triggering the assert.
            return GetSingleMetadata<T>(metadataCollection) != null;
        }

        // Useful when you want to ensure that a metadata is available, and create it if not found
        public static T GetOrAddSingleMetadata<T>(this IMetadataCollection metadataCollection, Func<T> createFn) where T : IMetadata
        {
            // createFn runs only when no metadata of this type exists, and its result is added to
            // the collection before it is returned.
            T foundMetadata = GetSingleMetadata<T>(metadataCollection);
            if (foundMetadata == null)
            {
                foundMetadata = createFn();
                metadataCollection.AddMetadata(foundMetadata);
            }

            return foundMetadata;
        }

        public static List<T> CheatGetMatchingNameDatas<T>(this AssetLibrary assetLibrary,
            string searchTerm,
            bool requireExactMatch,
            ILocalizationSystem localizationRo)
            where T : BaseData, INameable
        {
            List<T> matching = new List<T>();
            // The search term is lowercased and trimmed once, and each English name is normalized
            // the same way, so matching ignores case and surrounding whitespace.
            searchTerm = searchTerm.ToLower().Trim();
            foreach (T nameable in assetLibrary.GetDataList<T>())
            {
                // Match to name
                var key = nameable.NameKey ?? string.Empty;
                // Names are always compared in English, whatever the current language is; a null
                // name key becomes an empty string before it is localized.
                string dataName = localizationRo
                    .LocalizeToEnglish(key)
                    .ToLower()
                    .Trim();
                // For example, the term "sword" matches the name "Short Sword" only when
                // requireExactMatch is false.
                if (requireExactMatch ? dataName == searchTerm : dataName.Contains(searchTerm))
                {
                    matching.Add(nameable);
                }
            }

            return matching;
        }

        public static string GetKeybindingDesc(KeybindEntry keybindEntry,
            LocalizationSystem.State.IReadonly localizationRo, InputSystem.State.IGetKeybindingDesc inputRo)
        {
            // Uses the entry's first binding together with that binding's own index, rather than
            // index 0.
            return GetKeybindingDesc(inputRo.GameInputEnumToAction(keybindEntry.FirstBinding.inputName),
                keybindEntry.FirstBinding.bindingIndex, localizationRo);
        }

        public static string GetKeybindingDesc(GameInputName gameInput,
            LocalizationSystem.State.IReadonly localizationRo, InputSystem.State.IGetKeybindingDesc inputRo)
        {
            // Always reads binding index 0 of the action mapped from the game input.
            return GetKeybindingDesc(inputRo.GameInputEnumToAction(gameInput), 0, localizationRo);
        }

        public static string GetKeybindingDesc(InputAction inputAction,
            int bindingIndex, LocalizationSystem.State.IReadonly localizationRo)
        {
            string bindingDisplayString = inputAction.GetBindingDisplayStringSafe(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
            // Null, empty or whitespace-only display text is replaced with the localized
            // no-binding text.
            if (string.IsNullOrWhiteSpace(bindingDisplayString))
            {
                bindingDisplayString = localizationRo.Localize("UI_Settings_NoBinding");
            }

            return bindingDisplayString;
        }

        public static string ReplaceNoDraftForKey(this ILocalizationSystem localizationSystem, string locKey, bool removeFormatCodes, bool showNoDraftText, ILocalizationParameterContext localizationContext = null)
        {
            // The key is localized without applying parameters, so the no-draft handling works on
            // the raw text and parameters are applied only once, at the end.
            string translation = localizationSystem.LocalizeSafe(locKey, null, false);
            return ReplaceNoDraftInText(localizationSystem, translation, removeFormatCodes, showNoDraftText, localizationContext);
        }

        public static string ReplaceNoDraftInText(this ILocalizationSystem localizationSystem, string text, bool removeFormatCodes, bool showNoDraftText, ILocalizationParameterContext localizationContext = null)
        {
            if (removeFormatCodes)
            {
                // The two bracket codes are removed literally and case-sensitively.
                text = text.
                    Replace("[oa]", "").
                    Replace("[ca]", "");
            }

            // With showNoDraftText, the tags are removed and their inner text is kept through
            // group 1; otherwise the whole tagged section is dropped. For example,
            // "A<nodraft>B</nodraft>C" becomes "ABC" or "AC". The pattern is lazy, spans newlines
            // and ignores tag case.
            text = LocalizationUtil.NoDraftRegex.Replace(text, showNoDraftText ? "$1" : string.Empty);
            // Parameters are applied last, after the tags are gone, through the wrapper that
            // accepts a null system.
            text = localizationSystem.ApplyParametersSafe(text, localizationContext);
            return text;
        }
    }

    /// <summary>
    /// Shared table names, keys and locale codes; the reference and identifier fields are built
    /// once from these string constants.
    /// </summary>
    public static class LocalizationUtil
    {
        public const string InkNullKey = "InkLoc-0000";
        public const string ApplyParametersKey = "Misc_ApplyParameters";
        public const string DefaultStringTableName = "DefaultStringTable";
        public const string InkDialogueStringTableName = "InkDialogueStringTable";
        public const string QuestSetDataStringTableName = "SoQuestSetDataStringTable";
        public const string DefaultSoStringTable = "SoMiscStringTable";
        public const string EnglishLanguageCode = "en-US";
        public const string ChineseLanguageCode = "zh-CN";
        public const string JapaneseLanguageCode = "ja-JP";
        public const string GermanLanguageCode = "de-DE";
        public const string FrenchLanguageCode = "fr-FR";

        public const string InkKeyPrefix = "InkLoc-";
        public const string NullKey = "EmptyString-00000000-00000000000000000000000000000000";

        public static readonly UnityEngine.Localization.Tables.TableEntryReference ApplyParametersKeyRef = ApplyParametersKey;
        public static readonly UnityEngine.Localization.Tables.TableReference DefaultStringTableRef = DefaultStringTableName;
        public static readonly UnityEngine.Localization.Tables.TableReference InkDialogueStringTableRef = InkDialogueStringTableName;
        public static readonly UnityEngine.Localization.Tables.TableReference QuestSetDataStringTableRef = QuestSetDataStringTableName;

        /// <summary>
        /// Matches square brackets and any whitespace character.
        /// </summary>
        public static readonly System.Text.RegularExpressions.Regex RegexInvalidKeyChars = new System.Text.RegularExpressions.Regex(@"[\[\]\s]");
        public static readonly UnityEngine.Localization.LocaleIdentifier EnglishLanguageIdentifier = new UnityEngine.Localization.LocaleIdentifier(EnglishLanguageCode);
        public static readonly UnityEngine.Localization.LocaleIdentifier ChineseLanguageIdentifier = new UnityEngine.Localization.LocaleIdentifier(ChineseLanguageCode);
        public static readonly UnityEngine.Localization.LocaleIdentifier JapaneseLanguageIdentifier = new UnityEngine.Localization.LocaleIdentifier(JapaneseLanguageCode);
        public static readonly UnityEngine.Localization.LocaleIdentifier GermanLanguageIdentifier = new UnityEngine.Localization.LocaleIdentifier(GermanLanguageCode);
        public static readonly UnityEngine.Localization.LocaleIdentifier FrenchLanguageIdentifier = new UnityEngine.Localization.LocaleIdentifier(FrenchLanguageCode);

        public static readonly System.Text.RegularExpressions.Regex NoDraftRegex =
            new System.Text.RegularExpressions.Regex("<nodraft>(.*?)</nodraft>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);
    }

    /// <summary>
    /// A text paired with the language code it is written in; a null code, as in None, leaves the
    /// language unspecified.
    /// </summary>
    public struct TextInLanguage
    {
        public readonly string text;
        public readonly string languageCode;

        public TextInLanguage(string text, string languageCode)
        {
            this.text = text;
            this.languageCode = languageCode;
        }

        public TextInLanguage(string text)
        {
            this.text = text;
            this.languageCode = null;
        }

        public static TextInLanguage None = new TextInLanguage(string.Empty);
    }
} // Namespace
