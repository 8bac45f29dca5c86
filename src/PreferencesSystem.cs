/*
 * Keeps the player's preferences in two parallel sets, a local one and a synced one, and stores
 * each as a JSON file in its own save directory. The nested State holds both sets: its getters
 * pick a set using a sync flag that is always read from the local set, while its setters write the
 * local set, copy into the synced set when that flag is on, and mark the state dirty. The system
 * loads both files asynchronously from Initialize. It first copies an old root-level file into
 * place, then upgrades each set to the current version, and the game FSM is held at the init
 * transition until loading ends. Update rewrites both files when there are unsaved changes and
 * more than a second has passed, and shutdown starts a final save that the FSM waits on for up to
 * one second; a single load-or-save flag on the shared State keeps these from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;
using CoreUtilShared = LansaLix.CoreUtilShared;

namespace LansaLix
{
    /// <summary>
    /// Runs as an ECS system whose hooks receive the Components bundle below; the system keeps no
    /// fields of its own, so all preference data lives on the State object that
    /// Components.preferences refers to.
    /// </summary>
    public sealed class PreferencesSystem : EcsSystem<PreferencesSystem.Components>
    {
        /// <summary>
        /// Bundles the services and shared state the hooks use; every field stays null until Init
        /// fills it from the application state.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public ISaveDirectory saveDirectory;
            public ISaveDataFileSystem saveDataFileSystem;
            public GlobalGameData globalGameData;
            public ClientConfig.IReadonly clientConfig;
            /// <summary>
            /// Refers to appState.Preferences, so loads and setters that go through this field
            /// change the application's own preferences object.
            /// </summary>
            public State preferences;
            public GameFsmSystem.State gameFsm;

            /// <summary>
            /// Receives the preferences-loaded event once both sets have been read.
            /// </summary>
            public EcsEventSystem.EventSystemState events;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                saveDirectory = appState.SaveDirectoryUtility;
                saveDataFileSystem = appState.SaveDataFileSystemUtility;
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                clientConfig = appState.GetClientConfigRo();
                preferences = appState.Preferences;
                gameFsm = appState.GameFsm;

                events = appState.EventSystemState;
            }

            /// <summary>
            /// Shallow copy: each field holds the same reference as the original.
            /// compsCopy.preferences in the async methods is therefore the very same State, and
            /// flags set through the copy are seen through comps.
            /// </summary>
            public Components Copy()
            {
                return new Components
                {
                    saveDirectory = this.saveDirectory,
                    saveDataFileSystem = this.saveDataFileSystem,
                    globalGameData = this.globalGameData,
                    clientConfig = this.clientConfig,
                    preferences = this.preferences,
                    gameFsm = this.gameFsm,

                    events = this.events
                };
            }
        }

        /// <summary>
        /// Holds both preference sets plus the load and save bookkeeping. The nested interface
        /// exposes getters only.
        /// </summary>
        public class State : State.IReadonly
        {
            /// <summary>
            /// Among the preference properties, MutedInBackground, SoloRankOverride and
            /// SoloChallengeRunDataGuid are public on State but are not part of this view.
            /// </summary>
            public interface IReadonly
            {
                bool PreferencesLoaded { get; }

                float GlobalVolume { get; } // takes channelEnabled into account
                float GlobalVolumeRaw { get; }
                bool GlobalVolumeEnabled { get; }

                float BgmVolume { get; } // takes bgmEnabled into account
                float BgmVolumeRaw { get; }
                bool BgmVolumeEnabled { get; }

                float SfxVolume { get; } // takes sfxEnabled into account
                float SfxVolumeRaw { get; }
                bool SfxVolumeEnabled { get; }

                float VoiceVolume { get; } // takes voiceEnabled into account
                float VoiceVolumeRaw { get; }
                bool VoiceVolumeEnabled { get; }

                WindowSettings WindowSettings { get; }
                GraphicsQuality GraphicsQuality { get; }
                AccessibilitySettings AccessibilitySettings { get; }
                string KeybindingsJson { get; }
                IReadOnlyList<ChatTabPreferenceItem> ChatTabPreferenceItems { get; }
                bool CombatDetailsAlwaysOn { get; }
                bool StatsHudOverlayEnabled { get; }
                string PreferredRegionOverrideCode { get; }
                string LanguageCodeOverride { get; }
                bool GatherAdditionalDebuggingData { get; }
                float GamepadReticleSpeedMultiplier { get; }
                bool KeyboardProximityInteractionEnabled { get; }
                bool EndTurnManaWarningEnabled { get; }
            }

            /// <summary>
            /// One audio channel. The level (0..1, clamped by the setters) is kept apart from the
            /// on/off switch, so turning a channel off and back on leaves its level unchanged.
            /// </summary>
            [Serializable]
            public sealed class VolumePreferenceItem
            {
                public float volume = 1;
                public bool channelEnabled = true;
            }

            [Serializable]
            public sealed class ChatTabPreferenceItem : ICopyTo<ChatTabPreferenceItem>
            {
                public const int MaxChatTabs = 3;

                public string tabName = string.Empty;
                public ChatCommunityFilterType communityFilters;
                public ChatSystemFilterType systemFilters;
                /// <summary>
                /// Copies all three fields into an existing instance and returns that instance, so
                /// no new object is allocated.
                /// </summary>
                public ChatTabPreferenceItem CopyTo(ChatTabPreferenceItem copyTo)
                {
                    copyTo.tabName = tabName;
                    copyTo.communityFilters = communityFilters;
                    copyTo.systemFilters = systemFilters;
                    return copyTo;
                }
            }

            [Serializable]
            public sealed class PreferenceItems
            {
                /// <summary>
                /// Schema number of the stored data. UpgradeVersion fills in fields added since
                /// that number and then raises it to CurrentVersion.
                /// </summary>
                public int version;
                public bool syncAudioSettings;
                public bool mutedInBackground;
                public VolumePreferenceItem globalVolume = new VolumePreferenceItem();
                public VolumePreferenceItem bgmVolume = new VolumePreferenceItem();
                public VolumePreferenceItem sfxVolume = new VolumePreferenceItem();
                public VolumePreferenceItem voiceVolume = new VolumePreferenceItem();
                public bool syncGraphicsSettings;
                public WindowSettings windowSettings = LansaLix.WindowSettings.CreateDefault();
                public GraphicsQuality graphicsQuality = LansaLix.GraphicsQuality.CreateDefault();
                public bool syncAccessibilitySettings = true;
                public AccessibilitySettings accessibilitySettings = LansaLix.AccessibilitySettings.CreateDefault();
                public bool syncTabSettings = true;
                public List<ChatTabPreferenceItem> chatTabPreferenceItems = new List<ChatTabPreferenceItem>();
                public bool syncKeybindings = true;
                public string keybindingsJson = string.Empty;
                public bool syncCombatDetailsAlwaysOn = true;
                public bool combatDetailsAlwaysOn = false;
                public bool gatherAdditionalDebuggingData = false;
                public float gamepadReticleSpeedMultiplier = 1.0f;
                public bool syncGamepadReticleSpeedMultiplier = true;
                public int soloRankOverride = -1;
                public bool syncSoloRankOverride = true;
                public string soloChallengeRunDataGuid = string.Empty;
                public bool syncSoloChallengeRunDataGuid = true;
                public bool syncStatsHudOverlayEnabled = true;
                public bool statsHudOverlayEnabled = true;
                public bool syncPreferredRegionOverride = true;
                public string preferredRegionOverride = string.Empty;
                public bool syncLanguageCodeOverride = true;
                public string languageCodeOverride = string.Empty;
                public bool syncKeyboardProximityInteractionEnabled = true;
                public bool keyboardProximityInteractionEnabled = true;
                public bool syncEndTurnManaWarningEnabled = true;
                public bool endTurnManaWarningEnabled = true;
            }

            public const string LocalPreferencesDir = "preferences-local";
            public const string SyncedPreferencesDir = "preferences-synced";
            /// <summary>
            /// Also the name of the old file at the save root that MigrateOldPreferencesFile copies
            /// from.
            /// </summary>
            public const string LocalPreferencesFileName = "preferences.json";
            public const string SyncedPreferencesFileName = "preferencesSynced.json";
            /// <summary>
            /// Minimum seconds between automatic saves. IsTimeToSave requires strictly more than
            /// this since the last save.
            /// </summary>
            public const float SaveFrequencySecs = 1.0f;
            /// <summary>
            /// UpgradeVersion's last step compares against this constant rather than a literal.
            /// Sets from CreateInitialPreferences are stamped with it, so they pass through every
            /// upgrade step unchanged.
            /// </summary>
            public const int CurrentVersion = 10;

            /// <summary>
            /// Null until a load assigns it. Until then the property below returns the shared
            /// static default instance.
            /// </summary>
            private PreferenceItems localPreferences = null;
            private PreferenceItems LocalPreferences => localPreferences ?? preferencesDefault;
            /// <summary>
            /// One static instance shared by every State. It stands in for both sets before loading
            /// and supplies the default values that UpgradeVersion copies into older data.
            /// </summary>
            private static readonly PreferenceItems preferencesDefault = new PreferenceItems();

            private PreferenceItems syncedPreferences = null;
            /// <summary>
            /// Same fallback for the synced set.
            /// </summary>
            private PreferenceItems SyncedPreferences => syncedPreferences ?? preferencesDefault;

            /// <summary>
            /// Filled on first read of the property below with autoplay-preferences/&lt;new
            /// guid&gt; and then kept. Load and save within one State therefore resolve to the same
            /// folder, and each State instance gets its own folder.
            /// </summary>
            private string autoplayPreferencesSubdirectory = string.Empty;
            public string AutoplayPreferencesSubdirectory
            {
                get
                {
                    if (string.IsNullOrEmpty(autoplayPreferencesSubdirectory))
                    {
                        autoplayPreferencesSubdirectory = Path.Combine("autoplay-preferences", GuidProvider.Runtime.CreateGuid());
                    }
                    return autoplayPreferencesSubdirectory;
                }
            }

            /// <summary>
            /// Set once both sets have been read. Update does not autosave before that, and the
            /// init transition waits on it.
            /// </summary>
            public bool PreferencesLoaded { get; set; } = false;
            /// <summary>
            /// Raised by every setter. The outer SavePreferencesAsync clears it when a save begins.
            /// </summary>
            public bool PreferencesDirty { get; set; } = false;
            /// <summary>
            /// Guard shared by load and save so that only one of them runs at a time. While it is
            /// set, Update's autosave is also held off.
            /// </summary>
            public bool PreferencesLoadSaving { get; set; } = false;
            /// <summary>
            /// Game time recorded at the end of the last save. It starts at 0, so the first
            /// autosave can only happen after game time passes one second.
            /// </summary>
            public float LastTimeSaved { get; set; } = 0.0f;

            /// <summary>
            /// Returns the stored object itself, not a copy, so callers that change its fields
            /// change the kept set. Any value other than Local selects the synced set.
            /// </summary>
            public PreferenceItems GetPreferences(WhichPrefs whichPrefs)
            {
                return WhichPrefs.Local == whichPrefs ? LocalPreferences : SyncedPreferences;
            }

            /// <summary>
            /// true selects the synced set. Callers pass a local sync flag to get the set that flag
            /// governs.
            /// </summary>
            public PreferenceItems GetPreferences(bool sync)
            {
                return GetPreferences(GetWhich(sync));
            }

            private static WhichPrefs GetWhich(bool sync)
            {
                return sync ? WhichPrefs.Synced : WhichPrefs.Local;
            }

            /// <summary>
            /// Replaces the whole object for one set. Passing null makes that set fall back to the
            /// static default instance.
            /// </summary>
            private void SetPreferences(WhichPrefs whichPrefs, PreferenceItems preferencesNew)
            {
                if (WhichPrefs.Local == whichPrefs)
                {
                    localPreferences = preferencesNew;
                }
                else
                {
                    syncedPreferences = preferencesNew;
                }
            }

            /// <summary>
            /// Fresh defaults stamped with CurrentVersion. They switch to the low-quality graphics
            /// preset when GraphicsSettingsSystemHelper reports a low-end device.
            /// </summary>
            private static PreferenceItems CreateInitialPreferences()
            {
                var defaultPreferences = new PreferenceItems();
                defaultPreferences.version = CurrentVersion;
                if (GraphicsSettingsSystemHelper.IsLowEndGraphicsDevice())
                {
                    defaultPreferences.graphicsQuality = GraphicsQuality.CreateLowQuality();
                }
                return defaultPreferences;
            }

            /// <summary>
            /// For the synced set, the current local set is serialized and deserialized, so the
            /// synced set becomes an independent copy of the local values. This needs the local set
            /// to be loaded first, which LoadPreferencesAsync ensures by loading Local before
            /// Synced.
            /// </summary>
            public void SetInitialPreferences(WhichPrefs whichPrefs)
            {
                var preferencesNew = CreateInitialPreferences();
                if (WhichPrefs.Local == whichPrefs)
                {
                    SetPreferences(WhichPrefs.Local, preferencesNew);
                }
                else
                {
                    SetPreferencesFromJson(GetPreferencesAsJson(WhichPrefs.Local), WhichPrefs.Synced);
                }
            }

            public string GetPreferencesAsJson(WhichPrefs whichPrefs)
            {
                var preferences = GetPreferences(whichPrefs);
                return JsonSerializerShared.Serialize(preferences);
            }

            public void SetPreferencesFromJson(string preferencesJson, WhichPrefs whichPrefs)
            {
                // Uses JsonSerializerShared.SettingsNoNull. Any exception raised here reaches the
                // per-set LoadPreferencesAsync, which falls back to initial values.
                var preferencesNew = JsonSerializerShared.Deserialize<PreferenceItems>(preferencesJson, JsonSerializerShared.SettingsNoNull);
                SetPreferences(whichPrefs, preferencesNew);
            }

            /// <summary>
            /// Upgrades a loaded set in place. It runs, in ascending order, every step whose
            /// threshold is above the stored version, then stamps the version. Example: data at
            /// version 7 runs the &lt;8, &lt;9 and &lt;CurrentVersion steps, which reset the solo
            /// rank, challenge-run and end-turn warning fields to the static defaults, and leaves
            /// fields from earlier steps alone. Each step copies from preferencesDefault, so newly
            /// added fields get the same values a fresh set would.
            /// </summary>
            public void UpgradeVersion(WhichPrefs whichPrefs)
            {
                var preferencesNew = GetPreferences(whichPrefs);
                if (preferencesNew.version < 1)
                {
                    // add new preferences that didn't used to exist
                    preferencesNew.syncAudioSettings = preferencesDefault.syncAudioSettings;
                    preferencesNew.syncGraphicsSettings = preferencesDefault.syncGraphicsSettings;
                    preferencesNew.syncAccessibilitySettings = preferencesDefault.syncAccessibilitySettings;
                    preferencesNew.syncTabSettings = preferencesDefault.syncTabSettings;
                    preferencesNew.syncKeybindings = preferencesDefault.syncKeybindings;
                }
                if (preferencesNew.version < 2)
                {
                    // Only the first tab named exactly Global gets the flag. A list with no such
                    // tab is left unchanged.
                    foreach (var chatTab in preferencesNew.chatTabPreferenceItems)
                    {
                        if (chatTab.tabName == "Global")
                        {
                            // add new chat filter type, DraftPicks
                            chatTab.systemFilters |= ChatSystemFilterType.DraftPicks;
                            break;
                        }
                    }
                }
                if (preferencesNew.version < 3)
                {
                    foreach (var chatTab in preferencesNew.chatTabPreferenceItems)
                    {
                        if (chatTab.tabName == "Global")
                        {
                            // Same lookup as the previous step. It must run before the rename step
                            // below, which changes Global to Chat.
                            chatTab.systemFilters |= ChatSystemFilterType.NpcChat;
                            break;
                        }
                    }
                }
                if (preferencesNew.version < 4)
                {
                    preferencesNew.syncCombatDetailsAlwaysOn = preferencesDefault.syncCombatDetailsAlwaysOn;
                }
                if (preferencesNew.version < 5)
                {
                    preferencesNew.syncStatsHudOverlayEnabled = preferencesDefault.syncStatsHudOverlayEnabled;
                    preferencesNew.statsHudOverlayEnabled = preferencesDefault.statsHudOverlayEnabled;
                }
                // Steps 2 and 3 find the tab by the name Global, so they have to run before this
                // rename. Keeping the ascending order of these blocks preserves that.
                if (preferencesNew.version < 6)
                {
                    // GENERAL-3861: Update default chat tabs
                    for (int index = 0; index < preferencesNew.chatTabPreferenceItems.Count; index++)
                    {
                        var chatTab = preferencesNew.chatTabPreferenceItems[index];
                        // Renames by position as well as by name: only a first tab called Global
                        // and a second tab called Party change. Tabs the player renamed keep their
                        // names.
                        if (index == 0 && chatTab.tabName == "Global")
                        {
                            chatTab.tabName = "Chat";
                        }
                        else if (index == 1 && chatTab.tabName == "Party")
                        {
                            chatTab.tabName = "Party Only";
                        }
                    }
                }
                if (preferencesNew.version < 7)
                {
                    // GENERAL-4090: Add reticle speed multiplier option
                    preferencesNew.syncGamepadReticleSpeedMultiplier = preferencesDefault.syncGamepadReticleSpeedMultiplier;
                    preferencesNew.gamepadReticleSpeedMultiplier = preferencesDefault.gamepadReticleSpeedMultiplier;
                }
                if (preferencesNew.version < 8)
                {
                    preferencesNew.syncSoloRankOverride = preferencesDefault.syncSoloRankOverride;
                    preferencesNew.soloRankOverride = preferencesDefault.soloRankOverride;
                }
                if (preferencesNew.version < 9)
                {
                    preferencesNew.syncSoloChallengeRunDataGuid = preferencesDefault.syncSoloChallengeRunDataGuid;
                    preferencesNew.soloChallengeRunDataGuid = preferencesDefault.soloChallengeRunDataGuid;
                }
                if (preferencesNew.version < CurrentVersion)
                {
                    preferencesNew.syncEndTurnManaWarningEnabled = preferencesDefault.syncEndTurnManaWarningEnabled;
                    preferencesNew.endTurnManaWarningEnabled = preferencesDefault.endTurnManaWarningEnabled;
                }
                // Stamped last, so a set that is upgraded a second time skips every step.
                preferencesNew.version = CurrentVersion;
            }

            /// <summary>
            /// Effective master level. It is 0 while muted-in-background is on and the application
            /// window lacks focus, 0 while the master channel is off, and otherwise the stored
            /// level. Both settings come from the synced set when the local syncAudioSettings flag
            /// is on.
            /// </summary>
            public float GlobalVolume
            {
                get
                {
                    var currentPrefs = GetPreferences(LocalPreferences.syncAudioSettings);
                    if (currentPrefs.mutedInBackground && !Application.isFocused)
                    {
                        return 0;
                    }
                    if (!currentPrefs.globalVolume.channelEnabled)
                    {
                        return 0;
                    }
                    return currentPrefs.globalVolume.volume;
                }
            }
            /// <summary>
            /// Stored level, ignoring the on/off switch and window focus.
            /// </summary>
            public float GlobalVolumeRaw => GetPreferences(LocalPreferences.syncAudioSettings).globalVolume.volume;
            public bool GlobalVolumeEnabled => GetPreferences(LocalPreferences.syncAudioSettings).globalVolume.channelEnabled;
            /// <summary>
            /// Clamps to 0..1 (1.3 becomes 1, -0.2 becomes 0), writes the local set, copies into
            /// the synced set only when audio sync is on, and flags the change for the next
            /// autosave.
            /// </summary>
            public void SetVolumeGlobal(float volumeZeroToOne)
            {
                LocalPreferences.globalVolume.volume = Mathf.Clamp01(volumeZeroToOne);
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.globalVolume.volume = LocalPreferences.globalVolume.volume;
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// Negates the value currently in effect, which may come from the synced set, and
            /// stores the result locally. Example: with sync on, synced enabled true and local
            /// false, both sets end up false, rather than the local value flipping to true.
            /// </summary>
            public void ToggleVolumeGlobalEnabled()
            {
                LocalPreferences.globalVolume.channelEnabled = !GetPreferences(LocalPreferences.syncAudioSettings).globalVolume.channelEnabled;
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.globalVolume.channelEnabled = LocalPreferences.globalVolume.channelEnabled;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Channel level, or 0 when the channel is off, multiplied by the effective master
            /// level. Example: bgm 0.5 with master 0.8 gives 0.4; a disabled master or a muted,
            /// unfocused window gives 0 whatever the channel says.
            /// </summary>
            public float BgmVolume
            {
                get
                {
                    var currentPrefs = GetPreferences(LocalPreferences.syncAudioSettings);
                    Log.Assert(LogGroups.Engine, currentPrefs.bgmVolume != null);
                    return (currentPrefs.bgmVolume.channelEnabled ? currentPrefs.bgmVolume.volume : 0) * GlobalVolume;
                }
            }
            public float BgmVolumeRaw => GetPreferences(LocalPreferences.syncAudioSettings).bgmVolume.volume;
            public bool BgmVolumeEnabled => GetPreferences(LocalPreferences.syncAudioSettings).bgmVolume.channelEnabled;
            /// <summary>
            /// Same clamp-write-copy-dirty sequence as SetVolumeGlobal, applied to the music
            /// channel.
            /// </summary>
            public void SetVolumeBgm(float volumeZeroToOne)
            {
                LocalPreferences.bgmVolume.volume = Mathf.Clamp01(volumeZeroToOne);
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.bgmVolume.volume = LocalPreferences.bgmVolume.volume;
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// Flips the setting in effect, as in ToggleVolumeGlobalEnabled. The stored level is
            /// not changed.
            /// </summary>
            public void ToggleVolumeBgmEnabled()
            {
                LocalPreferences.bgmVolume.channelEnabled = !GetPreferences(LocalPreferences.syncAudioSettings).bgmVolume.channelEnabled;
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.bgmVolume.channelEnabled = LocalPreferences.bgmVolume.channelEnabled;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Same formula as BgmVolume, applied to the sound-effects channel.
            /// </summary>
            public float SfxVolume
            {
                get
                {
                    var currentPrefs = GetPreferences(LocalPreferences.syncAudioSettings);
                    return (currentPrefs.sfxVolume.channelEnabled ? currentPrefs.sfxVolume.volume : 0) * GlobalVolume;
                }
            }
            public float SfxVolumeRaw => GetPreferences(LocalPreferences.syncAudioSettings).sfxVolume.volume;
            public bool SfxVolumeEnabled => GetPreferences(LocalPreferences.syncAudioSettings).sfxVolume.channelEnabled;
            public void SetVolumeSfx(float volumeZeroToOne)
            {
                LocalPreferences.sfxVolume.volume = Mathf.Clamp01(volumeZeroToOne);
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.sfxVolume.volume = LocalPreferences.sfxVolume.volume;
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// Same flip rule as the other channel toggles.
            /// </summary>
            public void ToggleVolumeSfxEnabled()
            {
                LocalPreferences.sfxVolume.channelEnabled = !GetPreferences(LocalPreferences.syncAudioSettings).sfxVolume.channelEnabled;
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.sfxVolume.channelEnabled = LocalPreferences.sfxVolume.channelEnabled;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Same formula as BgmVolume, applied to the voice channel, so the master switch and
            /// background muting silence voice too.
            /// </summary>
            public float VoiceVolume
            {
                get
                {
                    var currentPrefs = GetPreferences(LocalPreferences.syncAudioSettings);
                    return (currentPrefs.voiceVolume.channelEnabled ? currentPrefs.voiceVolume.volume : 0) * GlobalVolume;
                }
            }
            public float VoiceVolumeRaw => GetPreferences(LocalPreferences.syncAudioSettings).voiceVolume.volume;
            public bool VoiceVolumeEnabled => GetPreferences(LocalPreferences.syncAudioSettings).voiceVolume.channelEnabled;
            public void SetVolumeVoice(float volumeZeroToOne)
            {
                LocalPreferences.voiceVolume.volume = Mathf.Clamp01(volumeZeroToOne);
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.voiceVolume.volume = LocalPreferences.voiceVolume.volume;
                }
                PreferencesDirty = true;
            }
            public void ToggleVolumeVoiceEnabled()
            {
                LocalPreferences.voiceVolume.channelEnabled = !GetPreferences(LocalPreferences.syncAudioSettings).voiceVolume.channelEnabled;
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.voiceVolume.channelEnabled = LocalPreferences.voiceVolume.channelEnabled;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Read from the synced set when audio sync is on. GlobalVolume applies it together
            /// with window focus.
            /// </summary>
            public bool MutedInBackground => GetPreferences(LocalPreferences.syncAudioSettings).mutedInBackground;
            public void SetMutedInBackground(bool setMutedInBackground)
            {
                LocalPreferences.mutedInBackground = setMutedInBackground;
                if (LocalPreferences.syncAudioSettings)
                {
                    SyncedPreferences.mutedInBackground = LocalPreferences.mutedInBackground;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Returns the stored list of whichever set tab sync selects, typed read-only for
            /// callers.
            /// </summary>
            public IReadOnlyList<ChatTabPreferenceItem> ChatTabPreferenceItems => GetPreferences(LocalPreferences.syncTabSettings).chatTabPreferenceItems;
            /// <summary>
            /// Keeps the caller's list object itself as the local list, so later changes the caller
            /// makes to that list appear here. With tab sync on, CoreUtilShared.CopyTo receives the
            /// local list and the existing synced list.
            /// </summary>
            public void SetChatTabPreferenceItems(List<ChatTabPreferenceItem> setChatTabPreferenceItems)
            {
                LocalPreferences.chatTabPreferenceItems = setChatTabPreferenceItems;
                if (LocalPreferences.syncTabSettings)
                {
                    CoreUtilShared.CopyTo(LocalPreferences.chatTabPreferenceItems, SyncedPreferences.chatTabPreferenceItems);
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// XOR flips only the bits in the toggled value, applied to the filters currently in
            /// effect, and stores the result on the local tab at the same index. Example: current
            /// 0b0101 toggled by 0b0100 gives 0b0001. The index is asserted against the local
            /// list's count; with tab sync on, the synced list is indexed the same way, so both
            /// lists need at least tabIndex + 1 entries.
            /// </summary>
            public void ToggleCommunityFilterAtIndex(int tabIndex, ChatCommunityFilterType toggledCommunityFilter)
            {
                Log.Assert(LogGroups.Save, tabIndex >= 0 && tabIndex < LocalPreferences.chatTabPreferenceItems.Count, $"Trying to toggle community filter {toggledCommunityFilter} on tab index {tabIndex}, but only {LocalPreferences.chatTabPreferenceItems.Count} items exist");
                var currentCommunityFilter = GetPreferences(LocalPreferences.syncTabSettings).chatTabPreferenceItems[tabIndex].communityFilters;
                var newTabPreferences = LocalPreferences.chatTabPreferenceItems[tabIndex];
                newTabPreferences.communityFilters = currentCommunityFilter ^ toggledCommunityFilter;
                if (LocalPreferences.syncTabSettings)
                {
                    SyncedPreferences.chatTabPreferenceItems[tabIndex].communityFilters = newTabPreferences.communityFilters;
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// Same flip as the community toggle, then AlwaysOn is OR-ed back in, so this toggle
            /// cannot clear that flag on any tab.
            /// </summary>
            public void ToggleSystemFilterAtIndex(int tabIndex, ChatSystemFilterType toggledSystemFilter)
            {
                Log.Assert(LogGroups.Save, tabIndex >= 0 && tabIndex < LocalPreferences.chatTabPreferenceItems.Count, $"Trying to toggle system filter {toggledSystemFilter} on tab index {tabIndex}, but only {LocalPreferences.chatTabPreferenceItems.Count} items exist");
                var currentSystemFilter = GetPreferences(LocalPreferences.syncTabSettings).chatTabPreferenceItems[tabIndex].systemFilters;
                var newTabPreferences = LocalPreferences.chatTabPreferenceItems[tabIndex];
                newTabPreferences.systemFilters = currentSystemFilter ^ toggledSystemFilter;
                newTabPreferences.systemFilters |= ChatSystemFilterType.AlwaysOn;
                if (LocalPreferences.syncTabSettings)
                {
                    SyncedPreferences.chatTabPreferenceItems[tabIndex].systemFilters = newTabPreferences.systemFilters;
                }
                PreferencesDirty = true;
            }
            /// <summary>
            /// Writes the new name onto the existing local tab object, then onto the synced tab at
            /// the same index when tab sync is on. The name is stored as given.
            /// </summary>
            public void UpdateTabNameAtIndex(int tabIndex, string tabName)
            {
                Log.Assert(LogGroups.Save, tabIndex >= 0 && tabIndex < LocalPreferences.chatTabPreferenceItems.Count, $"Trying to set label name {tabName} on tab index {tabIndex}, but only {LocalPreferences.chatTabPreferenceItems.Count} items exist");
                var newTabPreferences = LocalPreferences.chatTabPreferenceItems[tabIndex];
                newTabPreferences.tabName = tabName;
                if (LocalPreferences.syncTabSettings)
                {
                    SyncedPreferences.chatTabPreferenceItems[tabIndex].tabName = newTabPreferences.tabName;
                }
                PreferencesDirty = true;
            }

            /// <summary>
            /// Window and quality settings share the syncGraphicsSettings flag, so one switch
            /// decides where both are read from and whether both are copied.
            /// </summary>
            public WindowSettings WindowSettings
            {
                get => GetPreferences(LocalPreferences.syncGraphicsSettings).windowSettings;
                set
                {
                    LocalPreferences.windowSettings = value;
                    if (LocalPreferences.syncGraphicsSettings)
                    {
                        SyncedPreferences.windowSettings = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public GraphicsQuality GraphicsQuality
            {
                get => GetPreferences(LocalPreferences.syncGraphicsSettings).graphicsQuality;
                set
                {
                    LocalPreferences.graphicsQuality = value;
                    if (LocalPreferences.syncGraphicsSettings)
                    {
                        SyncedPreferences.graphicsQuality = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// syncAccessibilitySettings defaults to true, while audio and graphics sync default to
            /// false, so fresh sets read accessibility from the synced set.
            /// </summary>
            public AccessibilitySettings AccessibilitySettings
            {
                get => GetPreferences(LocalPreferences.syncAccessibilitySettings).accessibilitySettings;
                set
                {
                    LocalPreferences.accessibilitySettings = value;
                    if (LocalPreferences.syncAccessibilitySettings)
                    {
                        SyncedPreferences.accessibilitySettings = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// The single-value properties from here down to KeybindingsJson follow one pattern:
            /// read from the set chosen by their own local sync flag, write the local set, copy
            /// into the synced set when that flag is on, and mark the state dirty.
            /// </summary>
            public bool CombatDetailsAlwaysOn
            {
                get => GetPreferences(LocalPreferences.syncCombatDetailsAlwaysOn).combatDetailsAlwaysOn;
                set
                {
                    LocalPreferences.combatDetailsAlwaysOn = value;
                    if (LocalPreferences.syncCombatDetailsAlwaysOn)
                    {
                        SyncedPreferences.combatDetailsAlwaysOn = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public float GamepadReticleSpeedMultiplier
            {
                get => GetPreferences(LocalPreferences.syncGamepadReticleSpeedMultiplier).gamepadReticleSpeedMultiplier;
                set
                {
                    LocalPreferences.gamepadReticleSpeedMultiplier = value;
                    if (LocalPreferences.syncGamepadReticleSpeedMultiplier)
                    {
                        SyncedPreferences.gamepadReticleSpeedMultiplier = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// Fresh sets, and sets upgraded from below version 8, hold -1 here.
            /// </summary>
            public int SoloRankOverride
            {
                get => GetPreferences(LocalPreferences.syncSoloRankOverride).soloRankOverride;
                set
                {
                    LocalPreferences.soloRankOverride = value;
                    if (LocalPreferences.syncSoloRankOverride)
                    {
                        SyncedPreferences.soloRankOverride = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// Fresh sets, and sets upgraded from below version 9, hold an empty string here.
            /// </summary>
            public string SoloChallengeRunDataGuid
            {
                get => GetPreferences(LocalPreferences.syncSoloChallengeRunDataGuid).soloChallengeRunDataGuid;
                set
                {
                    LocalPreferences.soloChallengeRunDataGuid = value;
                    if (LocalPreferences.syncSoloChallengeRunDataGuid)
                    {
                        SyncedPreferences.soloChallengeRunDataGuid = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public bool StatsHudOverlayEnabled
            {
                get => GetPreferences(LocalPreferences.syncStatsHudOverlayEnabled).statsHudOverlayEnabled;
                set
                {
                    LocalPreferences.statsHudOverlayEnabled = value;
                    if (LocalPreferences.syncStatsHudOverlayEnabled)
                    {
                        SyncedPreferences.statsHudOverlayEnabled = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public string PreferredRegionOverrideCode
            {
                get => GetPreferences(LocalPreferences.syncPreferredRegionOverride).preferredRegionOverride;
                set
                {
                    LocalPreferences.preferredRegionOverride = value;
                    if (LocalPreferences.syncPreferredRegionOverride)
                    {
                        SyncedPreferences.preferredRegionOverride = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public bool KeyboardProximityInteractionEnabled
            {
                get => GetPreferences(LocalPreferences.syncKeyboardProximityInteractionEnabled).keyboardProximityInteractionEnabled;
                set
                {
                    LocalPreferences.keyboardProximityInteractionEnabled = value;
                    if (LocalPreferences.syncKeyboardProximityInteractionEnabled)
                    {
                        SyncedPreferences.keyboardProximityInteractionEnabled = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public bool EndTurnManaWarningEnabled
            {
                get => GetPreferences(LocalPreferences.syncEndTurnManaWarningEnabled).endTurnManaWarningEnabled;
                set
                {
                    LocalPreferences.endTurnManaWarningEnabled = value;
                    if (LocalPreferences.syncEndTurnManaWarningEnabled)
                    {
                        SyncedPreferences.endTurnManaWarningEnabled = value;
                    }
                    PreferencesDirty = true;
                }
            }

            public string LanguageCodeOverride
            {
                get => GetPreferences(LocalPreferences.syncLanguageCodeOverride).languageCodeOverride;
                set
                {
                    LocalPreferences.languageCodeOverride = value;
                    if (LocalPreferences.syncLanguageCodeOverride)
                    {
                        SyncedPreferences.languageCodeOverride = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// The keybindings are stored as an opaque JSON string inside the preferences JSON.
            /// This property neither parses nor checks it.
            /// </summary>
            public string KeybindingsJson
            {
                get => GetPreferences(LocalPreferences.syncKeybindings).keybindingsJson;
                set
                {
                    LocalPreferences.keybindingsJson = value;
                    if (LocalPreferences.syncKeybindings)
                    {
                        SyncedPreferences.keybindingsJson = value;
                    }
                    PreferencesDirty = true;
                }
            }

            /// <summary>
            /// Has no sync flag. It is read and written on the local set only, and this setter
            /// never copies it into the synced set.
            /// </summary>
            public bool GatherAdditionalDebuggingData
            {
                get => LocalPreferences.gatherAdditionalDebuggingData;
                set
                {
                    LocalPreferences.gatherAdditionalDebuggingData = value;
                    PreferencesDirty = true;
                }
            }
        }

        /// <summary>
        /// Selects a set, and with it the directory and file name used on disk.
        /// </summary>
        public enum WhichPrefs
        {
            Local,
            Synced
        }

        /// <summary>
        /// Starts loading without awaiting it. Completion is signalled through PreferencesLoaded
        /// and the loaded event, not through the dropped task.
        /// </summary>
        public override void Initialize(Components comps)
        {
            LoadPreferencesAsync(comps);
        }
        public override void Deinitialize(Components comps)
        {
        }

        /// <summary>
        /// The wait predicate reads preferences through the application state on each check, so it
        /// ends once LoadPreferencesAsync sets PreferencesLoaded.
        /// </summary>
        public override void OnEnterState_InitTransitionOut(Components comps, bool transitionInFailed)
        {
            // wait until the preferences load completes before showing the screen
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
                nameof(State.PreferencesLoaded),
                (LoadingWaitList.Components a) => a.appState.GetPreferencesRo().PreferencesLoaded));
        }

        /// <summary>
        /// If a load or save is already running, SavePreferencesAsync returns at once and the wait
        /// ends immediately. Otherwise the transition waits up to one second for both files to be
        /// written.
        /// </summary>
        public override void OnEnterState_ShutDownTransitionIn(Components comps)
        {
            // wait until the preferences save completes before allowing the scene to load
            var savingTask = SavePreferencesAsync(comps);
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForTaskDone(savingTask, timeOutSecs: 1f));
        }

        /// <summary>
        /// Autosave starts only when all four hold: loading has finished, something has changed, no
        /// load or save is in flight, and more than SaveFrequencySecs has passed since the last
        /// save. The save task is not awaited, so Update returns while the writes continue.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            if (comps.preferences.PreferencesLoaded && comps.preferences.PreferencesDirty && !comps.preferences.PreferencesLoadSaving && IsTimeToSave(comps))
            {
                Log.Info(LogGroups.Save, "Saving preferences");
                SavePreferencesAsync(comps);
            }
        }

        /// <summary>
        /// Order matters here. Migration comes first so that a copied old file is found by the
        /// local load, and Local comes before Synced because a missing synced file is seeded from
        /// the local set. PreferencesLoadSaving stays set throughout, which also holds off
        /// autosave.
        /// </summary>
        private async Task LoadPreferencesAsync(Components comps)
        {
            // avoid calling this immediately more than once
            if (comps.preferences.PreferencesLoadSaving)
            {
                return;
            }
            comps.preferences.PreferencesLoadSaving = true;

            // The copy shares the State with comps, so the loads below fill the same preferences
            // object the rest of the client reads.
            var compsCopy = comps.Copy();

            await MigrateOldPreferencesFile(compsCopy).RecPlayAwait(5000);

            await LoadPreferencesAsync(compsCopy, WhichPrefs.Local).RecPlayAwait(5000);
            await LoadPreferencesAsync(compsCopy, WhichPrefs.Synced).RecPlayAwait(5000);

            // This is the flag the init transition's wait predicate checks. It is set only after
            // both sets have been loaded and upgraded.
            comps.preferences.PreferencesLoaded = true;
            comps.events.AddEvent(EcsEventSystem.EventOnPreferencesLoaded.Create());
            comps.preferences.PreferencesLoadSaving = false;
        }

        /// <summary>
        /// Has three outcomes, and each is followed by UpgradeVersion: a readable file is
        /// deserialized; a file that fails to read or parse is logged, replaced by initial values
        /// and rewritten; a missing file gets initial values and is written for the first time.
        /// Freshly created sets already carry CurrentVersion, so the upgrade changes nothing for
        /// them.
        /// </summary>
        private async Task LoadPreferencesAsync(Components compsCopy, WhichPrefs whichPrefs)
        {
            var preferencesFilePath = GetPreferencesFilePath(compsCopy, whichPrefs);

            if (await compsCopy.saveDataFileSystem.FileExists(preferencesFilePath).RecPlayAwait(5000))
            {
                try
                {
                    var preferencesJson = await compsCopy.saveDataFileSystem.ReadAllText(preferencesFilePath).RecPlayAwait(5000);
                    compsCopy.preferences.SetPreferencesFromJson(preferencesJson, whichPrefs);
                }
                catch (Exception e)
                {
                    Log.Warning(LogGroups.Engine, $"Error loading preferences (defaults will be used): {preferencesFilePath}\n\n{e}");
                    compsCopy.preferences.SetInitialPreferences(whichPrefs);
                    await SavePreferencesAsync(compsCopy, whichPrefs).RecPlayAwait(5000);
                }
            }
            else
            {
                Log.Info(LogGroups.Engine, "Initial creation of preferences file: " + preferencesFilePath);
                compsCopy.preferences.SetInitialPreferences(whichPrefs);
                await SavePreferencesAsync(compsCopy, whichPrefs).RecPlayAwait(5000);
            }

            compsCopy.preferences.UpgradeVersion(whichPrefs);
        }

        /// <summary>
        /// Clears PreferencesDirty before writing, so a change made while the files are being
        /// written raises it again and Update saves once more later. LastTimeSaved is recorded
        /// after both writes, even if one failed, because per-file errors are caught and logged
        /// below.
        /// </summary>
        private async Task SavePreferencesAsync(Components comps)
        {
            // avoid calling this immediately more than once
            if (comps.preferences.PreferencesLoadSaving)
            {
                return;
            }
            comps.preferences.PreferencesLoadSaving = true;

            var compsCopy = comps.Copy();
            compsCopy.preferences.PreferencesDirty = false;

            await SavePreferencesAsync(compsCopy, WhichPrefs.Local).RecPlayAwait(5000);
            await SavePreferencesAsync(compsCopy, WhichPrefs.Synced).RecPlayAwait(5000);

            compsCopy.preferences.LastTimeSaved = UnityTime.Time.time;
            compsCopy.preferences.PreferencesLoadSaving = false;
        }

        /// <summary>
        /// Creates the directory first if needed, then serializes the set as it is at the moment of
        /// writing. Any failure is logged and swallowed, so the caller goes on to the next set.
        /// </summary>
        private async Task SavePreferencesAsync(Components compsCopy, WhichPrefs whichPrefs)
        {
            try
            {
                var preferencesDir = GetPreferencesDirectory(compsCopy, whichPrefs);
                var preferencesFilePath = GetPreferencesFilePath(compsCopy, whichPrefs);

                // create the directory if needed
                if (! await compsCopy.saveDataFileSystem.DirectoryExists(preferencesDir).RecPlayAwait(5000))
                {
                    await compsCopy.saveDataFileSystem.DirectoryCreate(preferencesDir).RecPlayAwait(5000);
                }

                var preferencesJson = compsCopy.preferences.GetPreferencesAsJson(whichPrefs);
                await compsCopy.saveDataFileSystem.WriteAllTextAndFlush(preferencesFilePath, preferencesJson, backup: false).RecPlayAwait(5000);
            }
            catch(Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to save preferences: {e}");
            }
        }

        /// <summary>
        /// Local and synced sets live in different base directories supplied by saveDirectory.
        /// Under autoplay, both get the same per-State subdirectory appended, giving for example
        /// &lt;base&gt;/autoplay-preferences/&lt;guid&gt;.
        /// </summary>
        private string GetPreferencesDirectory(Components comps, WhichPrefs whichPrefs)
        {
            string preferencesDir = WhichPrefs.Local == whichPrefs ? comps.saveDirectory.GetLocalPreferencesDirectory() : comps.saveDirectory.GetPreferencesDirectory();
            if (comps.clientConfig.IsAutoplay())
            {
                preferencesDir = Path.Combine(preferencesDir, comps.preferences.AutoplayPreferencesSubdirectory);
            }
            return preferencesDir;
        }

        /// <summary>
        /// The local set is stored as preferences.json and the synced set as
        /// preferencesSynced.json, each inside the directory above.
        /// </summary>
        private string GetPreferencesFilePath(Components comps, WhichPrefs whichPrefs)
        {
            var preferencesDir = GetPreferencesDirectory(comps, whichPrefs);
            var preferencesFilename = WhichPrefs.Local == whichPrefs ? State.LocalPreferencesFileName : State.SyncedPreferencesFileName;
            return Path.Combine(preferencesDir, preferencesFilename);
        }

        /// <summary>
        /// Copies preferences.json from the save root into the local preferences directory, but
        /// only when the new file is absent and the old one exists. Nothing here deletes the old
        /// file. Errors are logged, so loading still proceeds with whatever files exist.
        /// </summary>
        private async Task MigrateOldPreferencesFile(Components compsCopy)
        {
            try
            {
                var filePathOld = Path.Combine(compsCopy.saveDirectory.GetRootDirectory(), State.LocalPreferencesFileName);
                var filePathNew = GetPreferencesFilePath(compsCopy, WhichPrefs.Local);

                // Checked in two steps, so the old path is only probed when the new file is
                // missing.
                bool bMigrateOldFile = ! await compsCopy.saveDataFileSystem.FileExists(filePathNew).RecPlayAwait(5000);

                if (bMigrateOldFile)
                {
                    bMigrateOldFile = await compsCopy.saveDataFileSystem.FileExists(filePathOld).RecPlayAwait(5000);
                }

                if (bMigrateOldFile)
                {
                    Log.Info(LogGroups.Save, "Copying old preference file to new location");

                    // The target directory may not exist yet on a first run, so it is created
                    // before the copy.
                    var directory = Path.GetDirectoryName(filePathNew);

                    if (!await compsCopy.saveDataFileSystem.DirectoryExists(directory).RecPlayAwait(5000))
                    {
                        await compsCopy.saveDataFileSystem.DirectoryCreate(directory).RecPlayAwait(5000);
                    }

                    await compsCopy.saveDataFileSystem.FileCopy(filePathOld, filePathNew).RecPlayAwait(5000);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to migrate preferences: {e}");
            }
        }

        /// <summary>
        /// Strict comparison: with LastTimeSaved at 10.0, a time of 11.0 gives exactly 1.0 and
        /// keeps waiting, while 11.1 saves. It uses the same UnityTime clock that
        /// SavePreferencesAsync records into LastTimeSaved.
        /// </summary>
        private bool IsTimeToSave(Components comps)
        {
            return (UnityTime.Time.time - comps.preferences.LastTimeSaved) > State.SaveFrequencySecs;
        }
    }
}
