/*
 * Modal screen for switching between online and offline mode and for picking a region override.
 * OnRegisterVisual connects the visual's actions to deferred callbacks that queue screen events,
 * open a confirmation dialog, or write the preferred region into preferences. It also passes the
 * visual the offline state and the latency regions. Opening refreshes the region dropdown and adds
 * a gamepad UI layer, which the close path removes again. Language-change events, dispatched each
 * update, rebuild the dropdown so the region texts use the new language.
 */
using System;
using LansaLix.Ares.Networking;
using UnityEngine.Localization;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    [ScreenName(ScreenName.OfflineModal)]
    public sealed class OfflineModalScreen : BaseScreen<OfflineModalScreenVisual, OfflineModalScreen.Components>
    {
        /// <summary>
        /// Keeps the preferences state from init so the region callback can write the chosen
        /// override into it.
        /// </summary>
        public sealed class Components : BaseScreen<OfflineModalScreenVisual, Components>.Components
        {
            public PreferencesSystem.State preferences;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                preferences = appState.Preferences;
            }
        }

        protected override SystemId EventSystemId => SystemId.OfflineModalScreen;

        public override ScreenName GetScreenName() => ScreenName.OfflineModal;

        public override string GetVisualResourceName() => OfflineModalScreenVisual.ResourceName;

        /// <summary>
        /// Swallows input only while the modal is open.
        /// </summary>
        public override bool IsConsumingInputs() => IsOpen();

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Subscribed once at init; events are dispatched from UpdateInternalWithVisual.
            EventHandlers.Subscribe<EventOnCurrentLanguageChanged>(comps.events, HandleEventOnCurrentLanguageChanged);
        }

        protected override void OnRegisterVisual(OfflineModalScreenVisual visual, Components comps)
        {
            visual.OnXButtonPressed = () =>
            {
                AddCallback(d =>
                {
                    // The close is paired with removing the gamepad layer that OpenInternal adds.
                    d.events.AddEvent(EventScreenClose.Create(GetScreenName()));
                    d.events.AddEvent(EventGamepadUILayerRemoved.Create());
                });
            };
            visual.OnOnlineOrOfflineButtonPressed = () =>
            {
                AddCallback(e =>
                {
                    // The dialog title describes the switch to be made; when currently offline, it
                    // asks to switch to online.
                    var p = new SimpleDialogScreenVisual.OpenParams
                    {
                        titleDialogType = e.offline.IsOfflineMode() ? DialogType.MainMenu_SwitchToOnlineMode : DialogType.MainMenu_SwitchToOfflineMode,
                        button1Callback = () =>
                        {
                            // Offline mode is read again at confirm time, inverted, and then the
                            // application shuts down.
                            AddCallback(b => OfflineModeSystemHelper.SetOfflineModeAndShutDown(!b.offline.IsOfflineMode()));
                        },
                        button2Callback = () => { },
                        button1Option = DialogOptionType.ShutDown,
                        button2Option = DialogOptionType.Cancel,
                        escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                    };

                    e.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, p));
                });
            };
            visual.OnRegionOverrideSelected = regionOverrideKey =>
            {
                // An empty key comes from the dropdown's first "use default" entry.
                AddCallback(g => { g.preferences.PreferredRegionOverrideCode = regionOverrideKey; });
            };
            // The pooled list lives only until this method ends; the visual copies it into its own
            // list while populating.
            using var _ = GenericPools.GetList(out var latencyRegions, comps.networkRo.LatencyRegions);
            visual.Initialize(comps.offline, comps.preferences, comps.localizationRo, latencyRegions);
        }

        protected override void OpenInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            var visual = GetVisualSpecific();
            // Without a visual, neither the dropdown refresh nor the gamepad layer event happens.
            if (visual != null)
            {
                visual.PopulateAvailableRegionsDropdown(comps.networkRo.LatencyRegions, comps.preferences.PreferredRegionOverrideCode, comps.localizationRo);
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            }
        }

        protected override void UpdateInternalWithVisual(OfflineModalScreenVisual visual, Components comps)
        {
            EventHandlers.HandleEvents(comps.events, comps);
        }

        /// <summary>
        /// Rebuilds the options with the current override so the selection survives the
        /// relocalization.
        /// </summary>
        private void HandleEventOnCurrentLanguageChanged(EventOnCurrentLanguageChanged ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.PopulateAvailableRegionsDropdown(comps.networkRo.LatencyRegions, comps.preferences.PreferredRegionOverrideCode, comps.localizationRo);
            }
        }
    }
}
