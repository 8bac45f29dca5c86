/*
 * Drives the stat overlay that sits over gameplay without blocking interactions. Components
 * fetches read-only combat and world-generation data plus preferences when the screen is
 * initialized. Two subscribed events track whether the sea breach screen is open. Each update
 * decides visibility and refreshes the visual's stat values, skipping the work while a hash of
 * stats and flags is unchanged.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix {
    [ScreenName(ScreenName.StatHud)]
    public sealed class StatHudScreen : BaseScreen<StatHudScreenVisual, StatHudScreen.Components> {
        public sealed class Components : BaseScreen<StatHudScreenVisual, Components>.Components {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            public PreferencesSystem.State.IReadonly preferencesRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState) {
                var worldStateRo = appState.WorldClient.GetPredictedWorldStateRo();
                this.unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                this.worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                this.clientAssetDb = appState.ClientAssetDB;
                this.assetLibrary = appState.AssetLibrary;
                this.globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                this.preferencesRo = appState.GetPreferencesRo();
            }

            public override void DeinitInternal() {
                // Only the two world-derived read-only views are cleared; the other fields keep
                // their references.
                this.unitCombatDbRo = null;
                this.worldGenerationDbRo = null;
            }
        }

        protected override SystemId EventSystemId => SystemId.StatHudScreen;
        
        /// <summary>
        /// Hash of the last stats and flags pushed to the visual; -1 forces a push on the next
        /// update.
        /// </summary>
        private int lastHash = -1;
        /// <summary>
        /// Set only by the sea breach open and close events, and used by the resolution check in
        /// the update.
        /// </summary>
        private bool isSeaBreachOpen;

        public override ScreenName GetScreenName() {
            return ScreenName.StatHud;
        }

        public override string GetVisualResourceName() {
            return StatHudScreenVisual.ResourceName;
        }

        public override bool DoesBlockInteractions() {
            return false;
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null) {
            EventHandlers.Subscribe<EventOpenSeaBreachScreen>(
                comps.events,
                HandleEventOpenSeaBreachScreen,
                true,
                false,
                LogType.Debug
            );
            EventHandlers.Subscribe<EventCloseSeaBreachScreen>(
                comps.events,
                HandleEventCloseSeaBreachScreen,
                true,
                false,
                LogType.Debug
            );
        }

        protected override void OnRegisterVisual(StatHudScreenVisual visual, Components comps) {
            // A newly registered visual has received no values yet, so the cached hash is reset to
            // make the next update push everything.
            lastHash = -1;
            visual.Initialize(
                comps.networkRo.LocalEntityHandleInWorld,
                comps.unitCombatDbRo,
                comps.clientAssetDb,
                comps.events.GetEventDB(),
                comps.localizationRo
            );
        }

        private void HandleEventOpenSeaBreachScreen(EventOpenSeaBreachScreen ev, bool wasQueued, Components comps) {
            isSeaBreachOpen = true;
        }

        private void HandleEventCloseSeaBreachScreen(EventCloseSeaBreachScreen ev, bool wasQueued, Components comps) {
            isSeaBreachOpen = false;
        }

        protected override void UpdateInternalWithVisual(StatHudScreenVisual visual, Components comps) {
            if (!StandardUpdateWithVisual(visual, comps)) return;

            // Nothing is updated while the local entity has no stats entry.
            if (comps.unitCombatDbRo.TryGetStatsRo(comps.networkRo.LocalEntityHandleInWorld, out var stats)) {
                var isUserPreferenceEnabled = comps.preferencesRo.StatsHudOverlayEnabled;
                var isInIntroStage = WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldGenerationDbRo, comps.globalGameData);
                var isInHub = WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo);
                // The overlay needs the user preference on and must be outside both the intro
                // stage and the hub.
                var shouldBeVisible = isUserPreferenceEnabled && !isInIntroStage && !isInHub;

                // True allows showing: it is true when the sea breach screen is closed, or when it
                // is open and the window is larger than the 4:3 dimensions. Only an open sea
                // breach on a window at or below that size hides the HUD.
                var hideForSmallResolution = !isSeaBreachOpen || WindowDimensionHelper.AreCurrentDimensionsGreaterThan(WindowDimensionHelper.Dimensions4_3);
                
                // Stats and both flags go into one hash, so a change in any of them, even toggling
                // the preference alone, triggers a refresh.
                var hash        = new VerifyHash(null);
                hash.Advance(stats);
                hash.Advance(shouldBeVisible);
                hash.Advance(hideForSmallResolution);
                
                if (lastHash != hash.hash) {
                    lastHash = hash.hash;
                    foreach (var stat in stats.GetStatEntriesEnumerableRo()) {
                        // Each value is read as the functional stat for the local entity, the same
                        // call the detail panel uses for its starting values.
                        var val = comps.unitCombatDbRo.GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, stat.StatDataGuid);
                        visual.SetStat(stat.StatDataGuid, val);
                    }

                    // Visibility is set only inside the changed branch, so it keeps its last value
                    // until the hash changes.
                    visual.SetVisible(shouldBeVisible && hideForSmallResolution);
                }
            }
        }
    }
}
