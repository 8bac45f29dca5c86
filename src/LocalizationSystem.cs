/*
 * Loads Unity Localization settings, picks the game language from player preferences, and turns
 * localization keys into text for the rest of the game. Initialize subscribes to game events and
 * to Unity's locale-change event. Entering the init transition-out state starts an async chain
 * that holds the state transition open. That chain waits for Unity's settings, builds the
 * supported-language list, waits for preferences, selects a locale, loads shared string tables and
 * the Ink dialogue lookup, and then raises a language-changed event. Later locale changes pass
 * through a replay callback and a deferred callback that Update runs. Asynchronous steps are
 * wrapped in replay handles so they take part in recording and playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using LansaLix.Ares.Networking;

namespace LansaLix
{
/// <summary>
/// ECS system whose only working data lives in the nested State, reached through Components; the
/// system's own methods are static and stateless.
/// </summary>
public sealed class LocalizationSystem : EcsSystem<LocalizationSystem.Components>
{
    /// <summary>
    /// References taken from the application state in Init, so the system and other systems share
    /// the same Localization, events and preferences objects.
    /// </summary>
    public sealed class Components : EcsComponents
    {
        public ResourceRegistrySystem.State.IReadonly resourcesRo;
        public EventSystemState events;
        public State localization;
        public AssetLibrary assetLibrary;
        public GameFsmSystem.State gameFsm;

        public PreferencesSystem.State.IReadonly preferencesRo;
        
        public override void Init(ClientApplicationState appState, GameState gameState)
        {
            resourcesRo = appState.ResourceRegistry;
            events = appState.EventSystemState;
            localization = appState.Localization;
            assetLibrary = appState.AssetLibrary;
            gameFsm = appState.GameFsm;
            preferencesRo = appState.Preferences;
        }
    }
    public override void Initialize(Components comps)
    {
        // The GUID lookup is filled from the asset library before any handler that could need it
        // is subscribed.
        comps.localization.LocSoGuidLookup.Init(comps.assetLibrary);

        // This handler unsubscribes itself once the replacement strings resource has been found
        // and loaded.
        comps.localization.eventHandlers.Subscribe<EventResourceRegistered>(comps.events, HandleEventResourceRegistered);
        comps.localization.eventHandlers.Subscribe<EventOnLanguagePreferenceChanged>(comps.events, HandleEventOnLanguagePreferenceChanged);

        // Unity's locale-change event is routed through this named replay callback, so the
        // reaction can be recorded and replayed.
        comps.localization.replayCallbackOnSelectedLocaleChanged.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, comps.localization.OnSelectedLocaleChanged, "LocalizationSystem.OnSelectedLocaleChanged");

        // Removing the handler before adding it keeps a repeated Initialize from subscribing it
        // twice, because removing a handler that is not attached does nothing.
        LocalizationSettings.SelectedLocaleChanged -= comps.localization.OnSelectedLocaleChangedFromUnity;
        LocalizationSettings.SelectedLocaleChanged += comps.localization.OnSelectedLocaleChangedFromUnity;
    }

    public override void Deinitialize(Components comps)
    {
        // Mirrors Initialize: the event subscriptions, the replay callback and the Unity handler
        // are all released.
        comps.localization.eventHandlers.UnsubscribeAll(comps.events);
        comps.localization.replayCallbackOnSelectedLocaleChanged.Unregister();
        LocalizationSettings.SelectedLocaleChanged -= comps.localization.OnSelectedLocaleChangedFromUnity;
    }

    public override void OnEnterState_InitTransitionOut(Components comps, bool transitionInFailed)
    {
        // The returned task is not awaited here; the async method registers a wait that keeps the
        // state transition open until it finishes.
        InitializeLocalization(comps);
    }

    public override void Update(Components comps, GameState gameState)
    {
        // Deferred callbacks, such as the locale-change reload, run before the queued events for
        // this frame are handled.
        comps.localization.DeferredCallbacks.InvokeAll(comps);
        comps.localization.eventHandlers.HandleEvents(comps.events, comps);
    }

    private static async Task InitializeLocalization(Components comps)
    {
        var detectDone = false;
        comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate("InitialLoadLocalization", a => detectDone, null, LoadingScreen.DisplayStyle.FullScreen));


        // Exceptions are caught and logged so that execution still reaches the flag assignment,
        // and a failed init does not hold the transition forever.
        try
        {
            await InitializeLocalization(comps.localization, comps.preferencesRo, comps.events).RecPlayAwait();
        }
        catch (Exception e)
        {
            Log.Error(LogGroups.Localization, $"Localization initialization failed: {e}");
        }

        detectDone = true;
    }

    private static async Task InitializeLocalization(State localization, PreferencesSystem.State.IReadonly preferencesRo, EventSystemState events)
    {
        // Init must be called before any LocalizationSettings are used!
        await new ReplayAsyncOperationHandle<Locale>(LocalizationSettings.SelectedLocaleAsync).RecPlayAwait();
        // Both the selected-locale operation and the settings initialization must finish before
        // AvailableLocales and SelectedLocale below are read.
        await new ReplayAsyncOperationHandle<LocalizationSettings>(LocalizationSettings.InitializationOperation).RecPlayAwait();

        // The list is rebuilt in a fixed order with en-US first. Each Find returns null when that
        // code is missing from the project's locales.
        localization.availableLanguages.Clear();
        localization.availableLanguages.Add(LocalizationSettings.AvailableLocales.Locales.Find((Locale l) => l.Identifier.Code == "en-US"));
        localization.availableLanguages.Add(LocalizationSettings.AvailableLocales.Locales.Find((Locale l) => l.Identifier.Code == "zh-CN"));
        localization.availableLanguages.Add(LocalizationSettings.AvailableLocales.Locales.Find((Locale l) => l.Identifier.Code == "ja-JP"));
        localization.availableLanguages.Add(LocalizationSettings.AvailableLocales.Locales.Find((Locale l) => l.Identifier.Code == "de-DE"));
        localization.availableLanguages.Add(LocalizationSettings.AvailableLocales.Locales.Find((Locale l) => l.Identifier.Code == "fr-FR"));

        CoreUtilShared.IsDevelopmentBuild();

        // The language Unity selected on startup becomes the default only if it is one of the five
        // supported ones. For example, an es-ES system locale falls back to ProjectLocale.
        localization.defaultLanguage = LocalizationSettings.SelectedLocale;

        if (!localization.availableLanguages.Any(l => l.Identifier.Code == localization.defaultLanguage.Identifier.Code))
        {
            localization.defaultLanguage = LocalizationSettings.ProjectLocale;
        }

        // Wait until language settings are loaded
        await CoreUtilShared.WaitUntil(() => preferencesRo.PreferencesLoaded, 25).RecPlayAwait();

        // Deduce the language to be used
        RefreshCurrentLanguage(true, localization, preferencesRo, events);

        // load shared string tables
        var replayLoadingOperation = new ReplayAsyncOperationHandle<IList<StringTable>>(LocalizationSettings.StringDatabase.GetAllTables());
        await replayLoadingOperation.RecPlayAwait();

        // During full client playback the table list is fetched synchronously from the live
        // database rather than taken from the recorded operation's result.
        var tables = ReplayHelper.Replay.IsPlayingClientFull()
            ? LocalizationSettings.StringDatabase.GetAllTables().WaitForCompletion()
            : replayLoadingOperation.Result;
        // Only each table's SharedData is kept; TryGetTable searches these in this order to find
        // which collection owns a key.
        localization.sharedTables.Clear();
        foreach (StringTable table in tables)
        {
            localization.sharedTables.Add(table.SharedData);
        }

        // Must run after availableLanguages is filled, because InitInkDialogueLookup calls First
        // for en-US and throws if it is absent.
        await localization.InitInkDialogueLookup().RecPlayAwait();

        // Raised only after the tables and Ink lookup are ready, so listeners can localize
        // immediately.
        events.AddEvent(EventOnCurrentLanguageChanged.Create());

        Log.Info(LogGroups.Localization, $"Shared tables loaded: {localization.sharedTables.Count}");
    }

    private static void RefreshCurrentLanguage(bool force, State localization, PreferencesSystem.State.IReadonly preferencesRo, EventSystemState events)
    {
        // The override is matched case-insensitively against the supported codes, so "fr-fr"
        // selects fr-FR. No match, including an empty override, means defaultLanguage is used.
        var languageCodeDesired = preferencesRo.LanguageCodeOverride;

        Locale locale = localization.AvailableLanguages.FirstOrDefault(l => l.Identifier.Code.Equals(languageCodeDesired, StringComparison.OrdinalIgnoreCase));
        if (locale == null)
        {
            locale = localization.defaultLanguage;
        }

        // Unforced calls skip SetSelectedLocale when the locale is already selected, which avoids
        // raising Unity's change event again.
        if (locale != LocalizationSettings.SelectedLocale || force)
        {
            LocalizationSettings.Instance.SetSelectedLocale(locale, force);
            Log.Info(LogGroups.Engine, $"Game language: {locale}", force ? LogOptions.Essential : LogOptions.Summary);
        }
    }

    /// <summary>
    /// Runs from DeferredCallbacks in Update. It waits for GetAllTables on the newly selected
    /// locale before announcing the language change.
    /// </summary>
    private static async void OnSelectedLocaleChanged(Components comps)
    {
        var events = comps.events;

        // Reload shared string tables
        var loadingOperation = new ReplayAsyncOperationHandle<IList<StringTable>>(LocalizationSettings.StringDatabase.GetAllTables());
        await loadingOperation.RecPlayAwait();

        events.AddEvent(EventOnCurrentLanguageChanged.Create());
    }

    /// <summary>
    /// Not forced, so picking the language that is already active does nothing.
    /// </summary>
    private static void HandleEventOnLanguagePreferenceChanged(EventOnLanguagePreferenceChanged ev, bool wasQueued, Components comps)
    {
        RefreshCurrentLanguage(false, comps.localization, comps.preferencesRo, comps.events);
    }

    private static void HandleEventResourceRegistered(EventResourceRegistered ev, bool wasQueued, Components comps)
    {
        // Only a registration of the resource named "AllReplacementStringsData" initializes the
        // replacement lookup. If the resource is still null, the subscription stays so a later
        // registration can try again.
        if (ev.IsRegistering())
        {
            if (ev.GetResourceName() == "AllReplacementStringsData")
            {
                var allReplacementStringsData = comps.resourcesRo.GetResource<AllReplacementStringsData>("AllReplacementStringsData");
                if (allReplacementStringsData != null)
                {
                    comps.localization.ReplacementStringLookup.Init(allReplacementStringsData);
                    comps.localization.eventHandlers.Unsubscribe<EventResourceRegistered>(comps.events);
                }
            }
        }
    }

    /// <summary>
    /// Holds the loaded languages, table data and lookups, and provides the key-to-text methods
    /// used through IReadonly and ILocalizationSystem.
    /// </summary>
    public sealed class State : State.IReadonly, ILocalizationSystem
    {
        public readonly List<Locale> availableLanguages = new List<Locale>();
        public IReadOnlyList<Locale> AvailableLanguages => availableLanguages;
        public ReplacementStringLookup ReplacementStringLookup { get; } = new ReplacementStringLookup();
        public IReplacementStringLookup ReplacementStringLookupRo => ReplacementStringLookup;
        public readonly List<SharedTableData> sharedTables = new List<SharedTableData>();
        /// <summary>
        /// Maps the helper's speaker-plus-English-line string to the string table entry key; it is
        /// filled once from the en-US Ink table.
        /// </summary>
        private readonly Dictionary<string, string> inkDialogueLookupDict = new Dictionary<string, string>();
        /// <summary>
        /// Used when the preference override matches no supported language; set during
        /// InitializeLocalization.
        /// </summary>
        public Locale defaultLanguage;
        public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();
        public LocSoGuidLookup LocSoGuidLookup { get; } = new LocSoGuidLookup();
        public ILocSoGuidLookup LocSoGuidLookupRo => LocSoGuidLookup;

        /// <summary>
        /// PlayerPrefs key read by IsWrapKeyNotFoundEnabled; a nonzero stored int means missing
        /// keys are shown wrapped in &gt;&gt; &lt;&lt;.
        /// </summary>
        public const string WrapKeyNotFoundPref = "WrapLocKeyNotFoundEnabled";

        /// <summary>
        /// Subscriptions made in Initialize are stored here and drained by Update through
        /// HandleEvents.
        /// </summary>
        public readonly EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.LocalizationSystem, true, LogGroups.Engine, "LocalizationSystem");
        public readonly ReplayCallback replayCallbackOnSelectedLocaleChanged = new ReplayCallback();

        /// <summary>
        /// A single instance reused by Localize(MsgLocalizedText), which clears it before each use.
        /// </summary>
        private readonly LocalizedString tempLocalizedString = new LocalizedString();

        public interface IReadonly : ILocalizationSystem
        {
            bool TryLocalize(string locKey, out string locText);
            Locale GetCurrentLanguage();
            IReadOnlyList<Locale> AvailableLanguages { get; }
            string GetInkKeyFromEnglish(string speaker, string englishText);
            TableReference FindTable(string locKey);
            string Localize(MsgLocalizedText localizedText);
            string LocalizeList(IEnumerable<string> localizedStrings);
        }

        public async Task InitInkDialogueLookup()
        {
            inkDialogueLookupDict.Clear();

            // The dictionary is built from the en-US table only, because its keys are the English
            // line text.
            var locale = AvailableLanguages.First(l => l.Identifier.Code == "en-US");
           
            var loadingOperation = LocalizationSettings.StringDatabase.GetTableAsync(LocalizationUtil.InkDialogueStringTableRef, locale);
            var replayLoadingOperation = new ReplayAsyncOperationHandle<StringTable>(loadingOperation);
            await replayLoadingOperation.RecPlayAwait();
            var table = replayLoadingOperation.Result;

            if (table == null)
            {
                Log.Error(LogGroups.Localization, "Ink dialogue string table not found: InkDialogueStringTable");
                return;
            }

            // Entries with empty text are skipped. Entries without dialogue metadata are logged
            // and skipped. When two lines give the same lookup string, the first one seen is kept.
            foreach (StringTableEntry entry in table.Values)
            {
                if (entry != null && !string.IsNullOrEmpty(entry.LocalizedValue))
                {
                    var dialogMetadata = LocalizationSystemHelper.GetSingleMetadata<DialogueLineLocMetadata>(entry.SharedEntry.Metadata, false);
                    if (dialogMetadata == null)
                    {
                        Log.Warning(LogGroups.Localization, "No metadata found for Ink dialogue line [DDI]: " + entry.LocalizedValue);
                        continue;
                    }
                    var newKey = LocalizationSystemHelper.GetInkDialogLookupString(dialogMetadata.speaker, entry.LocalizedValue);
                    if (!inkDialogueLookupDict.ContainsKey(newKey))
                    {
                        inkDialogueLookupDict.Add(newKey, entry.Key);
                    }
                    else
                    {
                        Log.Warning(LogGroups.Localization, "Duplicate Ink dialogue line [DDI]: " + newKey);
                    }
                }
            }
        }

        public Locale GetCurrentLanguage()
        {
            return LocalizationSettings.SelectedLocale;
        }

        /// <summary>
        /// The new locale argument is ignored; the replay callback invokes OnSelectedLocaleChanged
        /// below, which was registered in Initialize.
        /// </summary>
        public void OnSelectedLocaleChangedFromUnity(Locale localeNew)
        {
            replayCallbackOnSelectedLocaleChanged?.Invoke();
        }

        public void OnSelectedLocaleChanged()
        {
            // This can be called during an EnterState, which may attempt to acquire a lock that another thread owns.
            this.DeferredCallbacks.AddCallback(LocalizationSystem.OnSelectedLocaleChanged);
        }

        /// <summary>
        /// Each (name, value) pair goes into one pooled LocArgDict, which is passed as the only
        /// format argument. For example, ("count", 3) makes the template argument named count equal
        /// 3. A repeated name makes Add throw.
        /// </summary>
        public string Localize(string locKey, ValueTuple<string, object> nameValueArg1, params ValueTuple<string, object>[] nameValueArgsMore)
        {
            using (GenericPools.Get<LocArgDict>(out var locArgDict))
            {
                locArgDict.Add(nameValueArg1.Item1, nameValueArg1.Item2);
                for (int i = 0; i < nameValueArgsMore.Length; i++)
                {
                    locArgDict.Add(nameValueArgsMore[i].Item1, nameValueArgsMore[i].Item2);
                }
                using (GenericPools.GetList<object>(out var args))
                {
                    args.Add(locArgDict);
                    // No context is passed, parameters are applied, and the current language is
                    // used.
                    return Localize(locKey, null, args, true);
                }
            }
        }

        /// <summary>
        /// An empty key gives an empty string. An unresolved key gives the key itself, or
        /// "&gt;&gt;key&lt;&lt;" when the wrap preference is on.
        /// </summary>
        public string Localize(string locKey, ILocalizationParameterContext context = null, IEnumerable<object> args = null, bool applyParameters = true, string languageCode = null)
        {
            if (string.IsNullOrEmpty(locKey))
            {
                return string.Empty;
            }

            if (TryLocalize(locKey, context, args, applyParameters, languageCode, out var locText))
            {
                return locText;
            }

            // Return the key if localization key could not be found
            if (LocalizationSystem.IsWrapKeyNotFoundEnabled())
            {
                return $">>{locKey}<<";
            }

            return locKey;
        }

        public string LocalizeToEnglish(string locKey, ILocalizationParameterContext context = null, IEnumerable<object> args = null, bool applyParameters = true)
        {
            // Forces en-US whatever the selected locale is.
            return Localize(locKey, context, args, applyParameters, "en-US");
        }

        public bool TryLocalize(string locKey, out string locText)
        {
            return TryLocalize(locKey, null, null, true, null, out locText);
        }

        /// <summary>
        /// A second lookup in en-US is made when the first one fails or returns empty text. For
        /// example, a de-DE entry with an empty value yields the English text.
        /// </summary>
        public bool TryLocalize(string locKey, ILocalizationParameterContext context, IEnumerable<object> args, bool applyParameters, string languageCode, out string locText)
        {
            var yay = TryLocalizeInternal(locKey, context, args, applyParameters, languageCode, out locText);

            if (yay == false || string.IsNullOrEmpty(locText))
            {
                return TryLocalizeInternal(locKey, context, args, applyParameters, "en-US", out locText);
            }

            return yay;
        }

        private bool TryLocalizeInternal(string locKey, ILocalizationParameterContext context, IEnumerable<object> args, bool applyParameters, string languageCode, out string locText)
        {
            locText = string.Empty;

            if (string.IsNullOrEmpty(locKey))
            {
                return false;
            }

            // A null locale, either because no code was given or because the code is not in
            // availableLanguages, lets the string database use the selected locale.
            Locale locale = languageCode != null ? FindLocale(languageCode) : null;
            if (TryGetEntry(locKey, locale, out var entry))
            {
                if (applyParameters)
                {
                    using (GenericPools.GetList<object>(out var args_combined))
                    {
                        if (args != null)
                        {
                            args_combined.AddRange(args);
                        }
                        // Caller arguments come first, then this State, then the optional context,
                        // so the entry's parameters can draw on all three.
                        args_combined.Add(this);
                        if (context != null)
                        {
                            args_combined.Add(context);
                        }

                        locText = entry.GetLocalizedString(args_combined);
                    }
                }
                else
                {
                    // Without parameter application, the raw stored value is returned with any
                    // placeholders left as they are.
                    locText = entry.LocalizedValue;
                }

                return true;
            }

            // Loc key not found

            return false;
        }

        /// <summary>
        /// Finds the owning table through the shared data, then asks for the entry in the given
        /// locale. If that fails and the locale is not the project locale, it retries once with the
        /// project locale.
        /// </summary>
        private bool TryGetEntry(string locKey, Locale locale, out StringTableEntry entry)
        {
            if (TryGetTable(locKey, out var tableRef))
            {
                entry = LocalizationSettings.StringDatabase.GetTableEntry(tableRef, locKey, locale).Entry;
                if (entry != null)
                {
                    return true;
                }

                if (locale == null)
                {
                    locale = LocalizationSettings.SelectedLocale;
                }

                // The recursive call passes ProjectLocale, so this branch cannot run a second time
                // and the recursion stops after one retry.
                if (locale != LocalizationSettings.ProjectLocale)
                {
                    // Get from default language
                    return TryGetEntry(locKey, LocalizationSettings.ProjectLocale, out entry);
                }
            }

            entry = null;
            return false;
        }

        /// <summary>
        /// Returns the default TableReference and logs a warning when no loaded table holds the
        /// key.
        /// </summary>
        public TableReference FindTable(string locKey)
        {
            if (TryGetTable(locKey, out var tableRef))
            {
                return tableRef;
            }

            Log.Warning(LogGroups.Localization, $"Localization string table not found for key [DDI]: {locKey}");
            return default;
        }

        /// <summary>
        /// The first shared table whose data contains the key wins, in the order the tables were
        /// loaded.
        /// </summary>
        private bool TryGetTable(string locKey, out TableReference tableRef)
        {
            foreach (var sharedTable in sharedTables)
            {
                var entry = sharedTable.GetEntry(locKey);
                if (entry != null)
                {
                    tableRef = sharedTable.TableCollectionNameGuid;
                    return true;
                }
            }

            tableRef = default;
            return false;
        }

        /// <summary>
        /// Matches codes exactly and case-sensitively, unlike the case-insensitive match in
        /// RefreshCurrentLanguage.
        /// </summary>
        private Locale FindLocale(string languageCode)
        {
            for (int i = 0; i < availableLanguages.Count; i++)
            {
                if (availableLanguages[i].Identifier.Code == languageCode)
                {
                    return availableLanguages[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Formats arbitrary text by putting it into a known table entry for a moment and calling
        /// GetLocalizedString on it. If that entry is missing, the text is returned unchanged.
        /// </summary>
        public string ApplyParameters(string translation, ILocalizationParameterContext context = null, IEnumerable<object> args = null)
        {
            // Wrap the translation in a localized string & apply parameters

            // Store original LocalizedValue
            var applyParametersKeyEntry = LocalizationSettings.StringDatabase.GetTableEntry(LocalizationUtil.DefaultStringTableRef, LocalizationUtil.ApplyParametersKeyRef).Entry;
            if (applyParametersKeyEntry != null)
            {
                string oldValue = applyParametersKeyEntry.Value;

                // Manually set value
                // Cannot use applyParametersKeyEntry.AddSmartEntry method as this operates on Editor-only data
                applyParametersKeyEntry.Value = translation;

                using (GenericPools.GetList<object>(out var args_combined))
                {
                    if (args != null)
                    {
                        args_combined.AddRange(args);
                    }
                    args_combined.Add(this);
                    if (context != null)
                    {
                        args_combined.Add(context);
                    }

                    translation = applyParametersKeyEntry.GetLocalizedString(args_combined);

                    // Restore value
                    applyParametersKeyEntry.Value = oldValue;
                }
            }

            return translation;
        }

        /// <summary>
        /// Converts a speaker and English line into the helper's lookup string and returns the
        /// matching table key. When the line is not found, it returns the English text.
        /// </summary>
        public string GetInkKeyFromEnglish(string speaker, string englishText)
        {
            var lookupKey = LocalizationSystemHelper.GetInkDialogLookupString(speaker, englishText);

            if (inkDialogueLookupDict.TryGetValue(lookupKey, out string key))
            {
                return key;
            }

            if (!string.IsNullOrEmpty(lookupKey))
            {
                Log.Warning(LogGroups.Localization, "Ink dialog line not found [DDI]: " + lookupKey);
                return englishText;
            }

            // Reached only when the lookup string is null or empty, and returns this fixed key
            // string.
            return "EmptyString-00000000-00000000000000000000000000000000";
        }

        /// <summary>
        /// Fills the shared temporary LocalizedString from the message via LocalizationHelper, then
        /// formats it in the current locale.
        /// </summary>
        public string Localize(MsgLocalizedText localizedText)
        {
            tempLocalizedString.Clear();
            LocalizationHelper.SetLocalization(tempLocalizedString, localizedText, this);
            return tempLocalizedString.GetLocalizedString();
        }

        /// <summary>
        /// Passes the whole sequence as the single named Items argument of the GeneralList key, so
        /// that key's text decides how the items are joined.
        /// </summary>
        public string LocalizeList(IEnumerable<string> localizedStrings)
        {
            return this.Localize(MsgLocKey.GeneralList.GetKey(), (MsgLocArg.Items.GetArgName(), localizedStrings));
        }
    }

    public static bool IsWrapKeyNotFoundEnabled()
    {
        // Read through the replay system's PlayerPrefs wrapper; a missing key counts as 0, which
        // means disabled.
        return ReplaySystem.UnityPlayerPrefs.PlayerPrefs.GetInt(State.WrapKeyNotFoundPref, 0) != 0;
    }

    public static void SetWrapKeyNotFoundEnabled(bool enabled)
    {
        // Stores 1 or 0 under the same key that IsWrapKeyNotFoundEnabled reads.
        ReplaySystem.UnityPlayerPrefs.PlayerPrefs.SetInt(State.WrapKeyNotFoundPref, enabled ? 1 : 0);
    }
}
}
