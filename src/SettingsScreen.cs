/*
 * Runs the settings screen. It subscribes to settings-related events and wires the control
 * callbacks of SettingsScreenVisual; most callbacks compare the chosen value with the stored
 * preference, write it through PreferencesSystemHelper or the preferences state, and redraw the
 * current page. Queued events are drained each frame in UpdateInternalWithVisual, which routes
 * them to the HandleEvent methods. Those methods open or close the screen, add or remove the
 * gamepad UI layer, and refresh the page after keybinding, window or language changes. Components
 * gathers the system states from the application state, so callbacks, handlers and the
 * player-deletion flow all share the same objects.
 */
using System;
using System.Threading.Tasks;
using LansaLix.EcsEventSystem;
using LansaLix.UI;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    /// <summary>
    /// Screen bound to SettingsScreenVisual. The attribute and GetScreenName both give
    /// ScreenName.Settings, and the open and close events this class raises for itself carry that
    /// name.
    /// </summary>
    [ScreenName(ScreenName.Settings)]
    public sealed class SettingsScreen : BaseScreen<SettingsScreenVisual, SettingsScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.SettingsScreen;

        public override ScreenName GetScreenName() { return ScreenName.Settings; }

        public override string GetVisualResourceName() { return "SettingsScreenVisual"; }

        /// <summary>
        /// Input counts as consumed exactly while the screen is open, so a closed settings screen
        /// claims no input.
        /// </summary>
        public override bool IsConsumingInputs()
        {
            return IsOpen();
        }

        /// <summary>
        /// Registers eight handlers on comps.events, all with the same flags and Debug log level.
        /// They run when UpdateInternalWithVisual calls HandleEvents, not at the moment an event is
        /// added.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventScreenOpen>(comps.events, HandleEventScreenOpen, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOpenSettingsScreen>(comps.events, HandleEventOpenSettingsScreen, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventCloseSettingsScreen>(comps.events, HandleEventCloseSettingsScreen, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOnInteractiveKeybindStateChange>(comps.events, HandleEventOnInteractiveKeybindStateChange, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOnKeybindingsChanged>(comps.events, HandleEventOnKeybindingsChanged, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOnWindowOptionsChanged>(comps.events, HandleEventOnWindowOptionsChanged, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOnWindowChanged>(comps.events, HandleEventOnWindowChanged, true, false, LogType.Debug);
            EventHandlers.Subscribe<EventOnCurrentLanguageChanged>(comps.events, HandleEventOnCurrentLanguageChanged, true, false, LogType.Debug);
        }

        /// <summary>
        /// Every delegate is assigned before visual.Initialize runs at the end. Each delegate goes
        /// through AddCallback, which hands the lambda the screen's Components as c.
        /// </summary>
        protected override void OnRegisterVisual(SettingsScreenVisual visual, Components comps)
        {
            // The remapping flag is cleared before the close request, so closing during key
            // capture does not leave the visual in remapping mode. The actual close happens later
            // in HandleEventCloseSettingsScreen.
            visual.OnXButtonSelected = () => AddCallback(c =>
            {
                visual.SetIsRemappingInput(false);
                c.events.AddEvent(EventCloseSettingsScreen.Create());
            });
            visual.OnButtonToPageEntrySelected = (entry) => AddCallback(c => visual.SelectButtonPage(entry, c));
            // Picking the mode already stored returns early, with no log, no SetWindowMode and no
            // redraw. This is the only display helper that also receives graphicsRo.
            visual.Display_OnWindowModeOptionChanged = (fullscreenOption) => AddCallback(c =>
            {
                if (fullscreenOption == c.preferences.WindowSettings.FullscreenOption)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(DisplaySettingsPage)} - Window mode changed: {fullscreenOption}");
                PreferencesSystemHelper.SetWindowMode(fullscreenOption, c.preferences, c.events, c.graphicsRo);
                visual.RefreshCurrentPage(c);
            });
            // The comparison is against the live window size in graphicsRo, not against
            // preferences. For example, choosing 1920x1080 while the window is 1920x1080 returns
            // at once. Unlike the other display handlers, this one does not call
            // RefreshCurrentPage itself.
            visual.Display_OnWindowResolutionChanged = (resolutionSetting) => AddCallback(c =>
            {
                var currentResolution = c.graphicsRo.CurrentWindowSettings.resolution;
                if (resolutionSetting.width == currentResolution.width && resolutionSetting.height == currentResolution.height)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(DisplaySettingsPage)} - Window resolution changed: {resolutionSetting}");
                PreferencesSystemHelper.SetWindowResolution(resolutionSetting.width, resolutionSetting.height, c.preferences, c.events);
            });
            visual.Display_OnVSyncChanged = (vsync) => AddCallback(c =>
            {
                if (vsync == c.preferences.WindowSettings.IsVSyncOn)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(DisplaySettingsPage)} - vsync changed: {vsync}");
                PreferencesSystemHelper.SetVSyncOn(vsync, c.preferences, c.events);
                visual.RefreshCurrentPage(c);
            });
            visual.Display_OnFramerateChanged = (fps) => AddCallback(c =>
            {
                // The comparison uses framerateForVsyncCount0, the frame rate stored for a vsync
                // count of zero.
                if (fps == c.preferences.WindowSettings.framerateForVsyncCount0)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(DisplaySettingsPage)} - fps changed: {fps}");
                PreferencesSystemHelper.SetTargetFramerate(fps, c.preferences, c.events);
                visual.RefreshCurrentPage(c);
            });
            visual.Display_OnMsaaOptionChanged = (msaaType) => AddCallback(c =>
            {
                if (msaaType == c.preferences.GraphicsQuality.Msaa)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(DisplaySettingsPage)} - MSAA changed: {c.preferences.GraphicsQuality.Msaa} -> {msaaType}");
                PreferencesSystemHelper.SetMsaa(msaaType, c.preferences, c.events);
                visual.RefreshCurrentPage(c);
            });
            // All four volumes are written on every call, with no equality check, and
            // EventAdjustVolume is raised each time. The page is not redrawn, since the sliders
            // already show the values.
            visual.Volume_OnVolumeChanged = (masterVolume, bgmVolume, sfxVolume, voiceVolume) => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(VolumeSettingsPage)} - volume changed: {masterVolume} {bgmVolume} {sfxVolume} {voiceVolume}");
                c.preferences.SetVolumeGlobal(masterVolume);
                c.preferences.SetVolumeBgm(bgmVolume);
                c.preferences.SetVolumeSfx(sfxVolume);
                c.preferences.SetVolumeVoice(voiceVolume);
                c.events.AddEvent(EventAdjustVolume.Create());
            });
            visual.Volume_OnToggleMute = (volumeType) => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(VolumeSettingsPage)} - toggle mute: {volumeType}");
                // A volumeType outside the four cases toggles nothing, but the code below still
                // raises EventAdjustVolume and redraws the page.
                switch (volumeType)
                {
                    case VolumeSettingsPage.VolumeType.Master:
                        c.preferences.ToggleVolumeGlobalEnabled();
                        break;
                    case VolumeSettingsPage.VolumeType.Bgm:
                        c.preferences.ToggleVolumeBgmEnabled();
                        break;
                    case VolumeSettingsPage.VolumeType.Sfx:
                        c.preferences.ToggleVolumeSfxEnabled();
                        break;
                    case VolumeSettingsPage.VolumeType.Voice:
                        c.preferences.ToggleVolumeVoiceEnabled();
                        break;
                }
                c.events.AddEvent(EventAdjustVolume.Create());
                visual.RefreshCurrentPage(c);
            });
            visual.Volume_OnMutedInBackgroundChanged = (mutedInBackground) => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(VolumeSettingsPage)} - muted in background changed: {mutedInBackground}");
                c.preferences.SetMutedInBackground(mutedInBackground);
                c.events.AddEvent(EventAdjustVolume.Create());
                visual.RefreshCurrentPage(c);
            });
            // The request goes out as an event, and the visual enters remapping mode. That mode
            // lasts until the X button, a Done state in
            // HandleEventOnInteractiveKeybindStateChange, or HandleEventOnKeybindingsChanged
            // clears it.
            visual.KeyBindings_OnSetInputCaptureOn = (keybindEntry) => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(KeyBindingsSettingsPage)} - set capture on: {keybindEntry}");
                c.events.AddEvent(EventRequestStartInteractiveKeybind.Create(keybindEntry));
                visual.SetIsRemappingInput(true);
            });
            // Resetting one binding also puts the visual in remapping mode. It is cleared when
            // EventOnKeybindingsChanged is handled.
            visual.KeyBindings_OnResetDefaultsEntrySelected = (keybindEntry) => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(KeyBindingsSettingsPage)} - reset keybinding for: {keybindEntry}");
                c.events.AddEvent(EventRequestResetKeybinding.Create(keybindEntry));
                visual.SetIsRemappingInput(true);
            });
            // Same flow as the single reset, but for all bindings at once.
            visual.KeyBindings_OnResetAllDefaultsSelected = () => AddCallback(c =>
            {
                Log.Info(LogGroups.UI, $"{nameof(KeyBindingsSettingsPage)} - reset all defaults");
                c.events.AddEvent(EventRequestResetAllKeybindings.Create());
                visual.SetIsRemappingInput(true);
            });
            visual.Other_OnScreenShakeChanged = (isScreenShakeEnabled) => AddCallback(c =>
            {
                // The control reports "enabled", while preferences store "disabled", so the value
                // is inverted before comparing. For example, ticking the box gives enabled true
                // and disabled false; if isScreenShakeDisabled is already false, the handler
                // returns.
                bool isScreenShakeDisabled = !isScreenShakeEnabled;
                if (isScreenShakeDisabled == c.preferences.AccessibilitySettings.isScreenShakeDisabled)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - is screen shake disabled changed: {isScreenShakeDisabled}");
                PreferencesSystemHelper.SetIsScreenShakeDisabled(isScreenShakeDisabled, c.preferences, c.events);
                visual.RefreshCurrentPage(c);
            });
            // This setting is written straight to preferences, with no helper call and no event.
            // Only the page redraw follows.
            visual.Other_OnCombatDetailsModeChanged = (combatDetailsAlwaysOn) => AddCallback(c =>
            {
                if (combatDetailsAlwaysOn == c.preferences.CombatDetailsAlwaysOn)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - combat details always on changed: {combatDetailsAlwaysOn}");
                c.preferences.CombatDetailsAlwaysOn = combatDetailsAlwaysOn;
                visual.RefreshCurrentPage(c);
            });
            visual.Other_OnStatsHudOverlayChanged = (statsHudOverlayEnabled) => AddCallback(c =>
            {
                if (statsHudOverlayEnabled == c.preferences.StatsHudOverlayEnabled)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - stats hud overlay changed: {statsHudOverlayEnabled}");
                c.preferences.StatsHudOverlayEnabled = statsHudOverlayEnabled;
                visual.RefreshCurrentPage(c);
            });
            visual.Other_OnEndTurnManaWarningChanged = (endTurnManaWarningEnabled) => AddCallback(c =>
            {
                if (endTurnManaWarningEnabled == c.preferences.EndTurnManaWarningEnabled)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - end turn mana warning changed: {endTurnManaWarningEnabled}");
                c.preferences.EndTurnManaWarningEnabled = endTurnManaWarningEnabled;
                visual.RefreshCurrentPage(c);
            });
            // Block-bodied form, but it behaves like the boolean handlers above: compare, log,
            // assign, redraw.
            visual.Other_OnKeyboardProximityInteractionChanged = (kbProximityInteractionEnabled) =>
            {
                AddCallback((c) =>
                {
                    if (kbProximityInteractionEnabled == c.preferences.KeyboardProximityInteractionEnabled)
                        return;
                    Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - keyboard/mouse proximity interaction changed: {kbProximityInteractionEnabled}");
                    c.preferences.KeyboardProximityInteractionEnabled = kbProximityInteractionEnabled;
                    visual.RefreshCurrentPage(c);
                });
            };
            visual.Other_OnLanguageOptionChanged = (languageCode) => AddCallback(c =>
            {
                // The comparison is against LanguageCodeOverride. The helper receives events, and
                // the screen also redraws when EventOnCurrentLanguageChanged arrives.
                if (languageCode == c.preferences.LanguageCodeOverride)
                    return;
                Log.Info(LogGroups.UI, $"{nameof(OtherSettingsPage)} - Language changed: {languageCode}");
                PreferencesSystemHelper.SetLanguageCodeOverride(languageCode, c.preferences, c.events);
                visual.RefreshCurrentPage(c);
            });
            visual.Other_OnDeleteButtonPressed = () => AddCallback(c =>
            {
                // Deletion first opens the general dialog with Delete and Cancel buttons and a
                // 5-second timer. Escape acts as Cancel, and Cancel does nothing.
                c.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams
                {
                    titleDialogType = DialogType.ConfirmDeletePlayer,
                    button1Option = DialogOptionType.Delete,
                    button2Option = DialogOptionType.Cancel,
                    button1Callback = () => AddCallback(confirmComps =>
                    {
                        // The close event is queued before deletion starts. DeletePlayer's Task is
                        // not awaited, so this callback returns while deletion is still running.
                        confirmComps.events.AddEvent(EventCloseSettingsScreen.Create());
                        DeletePlayer(confirmComps);
                    }),
                    button2Callback = () => { },
                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                    deletePlayerFlow = true,
                    showTimer = true,
                    timerSeconds = 5
                }));
            });
            visual.Other_OnOnlineModeButtonPressed = () => AddCallback(c =>
            {
                // Opens OfflineModal with null open params.
                c.events.AddEvent(EventScreenOpen.Create(ScreenName.OfflineModal, null));
            });
            // The build number and comps go to the visual only after every delegate above is in
            // place.
            visual.Initialize(comps.buildNumber, comps);
        }

        protected override void UpdateInternalWithVisual(SettingsScreenVisual visual, Components comps)
        {
            // Queued events are dispatched first, so the gamepad flag set afterwards reflects this
            // frame's input state after any handler-driven changes.
            EventHandlers.HandleEvents(comps.events, comps, false);
            visual.SetUsingGamepad(comps.input.IsUsingGamepad);
        }

        void HandleEventScreenOpen(EventScreenOpen ev, Boolean wasQueued, Components comps)
        {
            // EventScreenOpen is shared by all screens, so events for other screens are ignored.
            // The gamepad layer is added only when a visual exists, which pairs with the removal
            // in HandleEventCloseSettingsScreen.
            if (ev.ScreenName != GetScreenName())
                return;
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
            {
                visualSpecific.RefreshCurrentPage(comps);
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            }
        }

        void HandleEventOpenSettingsScreen(EventOpenSettingsScreen ev, Boolean wasQueued, Components comps)
        {
            // Turns the settings-specific request into the generic screen-open event. That event
            // comes back through HandleEventScreenOpen to refresh the page and add the gamepad
            // layer.
            comps.events.AddEvent(EventScreenOpen.Create(GetScreenName(), null));
        }

        void HandleEventCloseSettingsScreen(EventCloseSettingsScreen ev, Boolean wasQueued, Components comps)
        {
            // Screen close and gamepad-layer removal are raised together, undoing what
            // HandleEventScreenOpen added.
            comps.events.AddEvent(EventScreenClose.Create(GetScreenName(), null));
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }

        void HandleEventOnInteractiveKeybindStateChange(EventOnInteractiveKeybindStateChange ev, Boolean wasQueued, Components comps)
        {
            // Only the Done state ends capture. Intermediate states leave the visual in remapping
            // mode without a redraw.
            if(ev.State != EventOnInteractiveKeybindStateChange.StateType.Done)
                return;
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
            {
                visualSpecific.SetIsRemappingInput(false);
                visualSpecific.RefreshCurrentPage(comps);
            }
        }

        void HandleEventOnKeybindingsChanged(EventOnKeybindingsChanged ev, Boolean wasQueued, Components comps)
        {
            // Any keybinding change ends remapping mode and redraws. This covers the reset
            // requests, which have no Done state of their own here.
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
            {
                visualSpecific.SetIsRemappingInput(false);
                visualSpecific.RefreshCurrentPage(comps);
            }
        }

        void HandleEventOnWindowOptionsChanged(EventOnWindowOptionsChanged ev, Boolean wasQueued, Components comps)
        {
            // The window handlers below only redraw, so the page reflects settings changed
            // elsewhere.
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
                visualSpecific.RefreshCurrentPage(comps);
        }

        void HandleEventOnWindowChanged(EventOnWindowChanged ev, Boolean wasQueued, Components comps)
        {
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
                visualSpecific.RefreshCurrentPage(comps);
        }

        void HandleEventOnCurrentLanguageChanged(EventOnCurrentLanguageChanged ev, Boolean wasQueued, Components comps)
        {
            var visualSpecific = GetVisualSpecific();
            if (visualSpecific != null)
                visualSpecific.RefreshCurrentPage(comps);
        }

        /// <summary>
        /// Shows a spinner wait whose predicate reads the captured local isDeleteDone. It then
        /// awaits DeletePlayerData through RecPlayAwait with 5000 as its second argument. Whatever
        /// the outcome, it moves the game to the Error state with a dialog describing it.
        /// </summary>
        async Task DeletePlayer(Components comps)
        {
            // The event database reference is taken before the await, and this captured reference
            // is the one used after it.
            var events = comps.events;
            bool isDeleteDone = false;
            comps.screens.LoadingWaits.AddWait(new WaitForPredicate("Deleting Player", waitComps => isDeleteDone, null, LoadingScreen.DisplayStyle.Spinner));
            bool deleted = await ReplayTaskExtensions.RecPlayAwait(
                NetworkSystemHelper.DeletePlayerData(false, false, comps.network, comps.gameFsmRo, comps.party, comps.playerAccount, comps.messaging, comps.saveGame, comps.offline, comps.assetLibrary),
                5000);
            // The flag is set whether or not deletion succeeded, so the spinner's predicate
            // becomes true in both cases.
            isDeleteDone = true;
            // The result picks the dialog. For example, deleted true gives PlayerDataDeleted, and
            // false gives PlayerDataDeleteFailed.
            var dialogType = deleted ? DialogType.PlayerDataDeleted : DialogType.PlayerDataDeleteFailed;
            events.GetEventDB().AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.Error,
                new GameStateParamsError(dialogType, false, false, null, default((string, int)?), default((string, string)?), null))));
        }

        /// <summary>
        /// Holds the state shared by callbacks and handlers. The fields stay unset, and buildNumber
        /// stays empty, until InitInternal fills them.
        /// </summary>
        public sealed class Components : BaseScreen<SettingsScreenVisual, Components>.Components
        {
            public string buildNumber = string.Empty;
            public PreferencesSystem.State preferences;
            public GraphicsSettingsSystem.State.IReadonly graphicsRo;
            public NetworkSystem.State network;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public PartySystem.State party;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public MessagingSystem.State messaging;
            public SaveGameSystem.State saveGame;
            public AssetLibrary assetLibrary;

            /// <summary>
            /// Copies references from appState. Preferences and the other states are the
            /// application's objects, so callback writes land in shared state. graphicsRo and
            /// gameFsmRo are read-only views.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                buildNumber = appState.BuildNumber;
                preferences = appState.Preferences;
                graphicsRo = appState.GetGraphicsSettingsRo();
                network = appState.Network;
                gameFsmRo = appState.GameFsm;
                party = appState.Party;
                playerAccount = appState.PlayerAccount;
                messaging = appState.Messaging;
                saveGame = appState.SaveGame;
                assetLibrary = appState.AssetLibrary;
            }
        }
    }
}
