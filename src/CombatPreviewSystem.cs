/*
 * Builds a client-side preview of combat outcomes by copying the predicted world state into two
 * scratch WorldStates and running work on them through a private WorldEngine. On one copy it plays
 * the local player's targeted ability; on the other it advances the coming turn phases. Event
 * handlers and the per-frame Update set flags in State (combat, player turn, targeting, movement)
 * and raise trigger flags. UpdateSimulation then handles at most one trigger per frame: it
 * refreshes the matching copy from WorldClient and resolves it with logging muted. currentState
 * picks which copy other systems read through State.IReadonly, and the local unit's HP stats are
 * inflated for the run and restored afterwards.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem.SystemTime;
using LansaLix.ReplaySystem.UnityPlayerPrefs;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix {
    /// <summary>
    /// ECS system: Initialize subscribes handlers and seeds the copies, Update runs each frame
    /// while subscribed, and Deinitialize drops every subscription.
    /// </summary>
    public class CombatPreviewSystem : EcsSystem<CombatPreviewSystem.Components> {
        /// <summary>
        /// Factor applied to the local unit's two HP stats during a simulation; with a max of 50
        /// the stat becomes 5000 and the stored added amount is 4950.
        /// </summary>
        private const int hpOverkillAdjustmentMultiplier = 100;

        /// <summary>
        /// References gathered from the client application state in Init, plus a WorldEngine owned
        /// only by this system.
        /// </summary>
        public sealed class Components : EcsComponents {
            public WorldEngine worldEngine;
            public WorldClient worldClient;
            public WorldState.IReadonly worldStateRo;
            public WorldState.IReadonly predictedWorldStateRo;
            public NetworkSystem.State.IReadonly networkRo;
            public TargetingSystem.State.IReadonly targetingSystemRo;
            public AssetLibrary assetLibrary;
            public InputSystem.State.IReadonly inputSystemRo;
            public State combatPrediction;
            public EventSystemState events;
            public AbilityDB.IReadonly abilityDbRo;
            public PreferencesSystem.State.IReadonly preferencesRo;

            /// <summary>
            /// Must run before Initialize, which reads worldClient, assetLibrary and
            /// targetingSystemRo from here.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState) {
                worldClient = appState.WorldClient;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                predictedWorldStateRo = appState.WorldClient.GetPredictedWorldStateRo();
                networkRo = appState.Network;
                assetLibrary = appState.AssetLibrary;
                combatPrediction = appState.CombatPreviewState;
                events = appState.EventSystemState;
                targetingSystemRo = appState.GetTargetingRo();
                inputSystemRo = appState.GetInputRo();
                // Taken from the live world state, not from a copy; it maps the targeting system's
                // ability handle to a data id.
                abilityDbRo = appState.WorldClient.GetWorldStateRo().GetAbilityDBRo();
                preferencesRo = appState.GetPreferencesRo();

                // Every preview command and turn-phase loop resolves through this engine, not
                // through the WorldClient's own.
                worldEngine = new WorldEngine(OfflineType.None, appState.AnalyticsIdentity, true);
                // Navigation and asset bindings are needed because ability validity checks and
                // resolution read them from this engine.
                worldEngine.BindNavigation(appState.WorldClient.GetNavigation());
                worldEngine.BindAssetLibrary(appState.AssetLibrary);
            }

            /// <summary>
            /// Clears only the three world-state read views; the engine and other references stay
            /// set.
            /// </summary>
            public override void Deinit() {
                worldStateRo = null;
                predictedWorldStateRo = null;
                abilityDbRo = null;
            }
        }

        /// <summary>
        /// Shared preview state: two scratch world copies with their change logs, status flags,
        /// trigger flags and the selected preview mode. Other systems use it through IReadonly.
        /// </summary>
        public class State : State.IReadonly {
            /// <summary>
            /// Scratch world for ability previews. It is overwritten from the predicted state
            /// before each ability run, and also whenever the ability target is invalid.
            /// </summary>
            public readonly WorldState simulatedAbilityWorldStateCopy = new WorldState();
            /// <summary>
            /// Scratch world for turn-phase previews, overwritten from the predicted state before
            /// each turn-phase run.
            /// </summary>
            public readonly WorldState simulatedTurnWorldStateCopy = new WorldState();
            /// <summary>
            /// Changes recorded by the last ability simulation; cleared at the start of each one.
            /// </summary>
            public readonly WorldStateChanges abilitySimulatedWorldStateChanges = new WorldStateChanges();
            public readonly WorldStateChanges turnPhaseSimulatedWorldStateChanges = new WorldStateChanges();
            /// <summary>
            /// Queue of subscribed handlers; Update drains it through HandleEvents each frame.
            /// </summary>
            public readonly EventHandlers<Components> eventHandlers = new EventHandlers<Components>(
                SystemId.CombatPredictionSystem,
                true,
                LogGroups.Engine,
                nameof(CombatPreviewSystem));

            /// <summary>
            /// True while the turn phase is StartPlayerTurn or PlayerTurn, as reported by
            /// phase-advance and world-sync events.
            /// </summary>
            public bool IsPlayerTurn { get; set; }

            public bool IsInCombat { get; set; }

            /// <summary>
            /// Set each frame in UpdateAltState. ClearStates resets it to the CombatDetailsAlwaysOn
            /// preference.
            /// </summary>
            public bool DisplayFullPreviewInformation { get; set; }

            public bool IsTargeting { get; set; }

            public bool PlayerIsMoving { get; set; }

            /// <summary>
            /// Raised by TriggerAbilityUpdate, cleared when UpdateSimulation consumes it; it takes
            /// priority over the turn-phase trigger.
            /// </summary>
            public bool TriggerAbilitySimulationUpdate { get; set; }

            /// <summary>
            /// Raised by TriggerTurnPhaseUpdate, cleared when UpdateSimulation runs the turn-phase
            /// preview.
            /// </summary>
            public bool TriggerTurnPhaseSimulationUpdate { get; set; }

            /// <summary>
            /// Restarted by every trigger and every run; a run waits until its elapsed milliseconds
            /// reach MaxSimulationFrequencyMs.
            /// </summary>
            public Stopwatch TriggerStopwatch { get; } = new Stopwatch();

            /// <summary>
            /// Cached result of CanSimulatePrediction, refreshed at the end of each frame's state
            /// updates.
            /// </summary>
            public bool CanSimulate { get; set; }

            public bool SimulationIsEnabled { get; set; }

            /// <summary>
            /// Loaded from global game data in Initialize; at 0 a pending trigger runs on the next
            /// eligible frame.
            /// </summary>
            public FixedPointy.Fix MaxSimulationFrequencyMs { get; set; } = 0;

            /// <summary>
            /// Updated from the ability's target info on each targeting update; the previous value
            /// stays if the data is not found.
            /// </summary>
            public bool CurrentAbilityRequiresTarget { get; set; }

            /// <summary>
            /// Snapshot of the targeting system's target units, compared each frame to detect
            /// changes.
            /// </summary>
            public HashSet<EntityHandle> TargetedEntities { get; } = new HashSet<EntityHandle>();

            /// <summary>
            /// Snapshot of units targeting the player; a change reruns the turn-phase preview. It
            /// is emptied when a player phase begins.
            /// </summary>
            public HashSet<EntityHandle> EntitiesTargetingPlayer { get; } = new HashSet<EntityHandle>();

            /// <summary>
            /// Assigned in Initialize; read by TryGetPredictedManaAfterAbility.
            /// </summary>
            public TargetingSystem.State.IReadonly TargetingSystemRo { get; set; }

            /// <summary>
            /// PlayerPrefs key holding 1 for enabled and 0 for disabled.
            /// </summary>
            public const string LocalModePref = "CombatPreviewEnabled";

            /// <summary>
            /// Static, so it is shared by all instances. Only in the editor does it gate state
            /// changes and simulation runs; outside the editor ChangeState and Update ignore it.
            /// </summary>
            public static bool localModePreviewIsEnabled = false;

            /// <summary>
            /// Selects which copy the Try readers use; it is written only through ChangeState.
            /// </summary>
            public CombatPreviewState currentState = CombatPreviewState.None;

            /// <summary>
            /// Amount added to the local unit's max HP stat during a simulation; zero outside one.
            /// </summary>
            public int currentlyModifiedMaxHp = 0;

            /// <summary>
            /// Amount added to the local unit's HP stat during a simulation; zero outside one.
            /// </summary>
            public int currentlyModifiedHp = 0;

            public WorldState.IReadonly SimulatedAbilityWorldStateCopy {
                get => simulatedAbilityWorldStateCopy;
            }

            public WorldState.IReadonly SimulatedTurnWorldStateCopy {
                get => simulatedTurnWorldStateCopy;
            }

            public WorldStateChanges.IReadonly AbilitySimulatedWorldStateChanges {
                get => abilitySimulatedWorldStateChanges;
            }

            public WorldStateChanges.IReadonly TurnPhaseSimulatedWorldStateChanges {
                get => turnPhaseSimulatedWorldStateChanges;
            }

            /// <summary>
            /// Reads the copy chosen by currentState. It reports true only when that copy has the
            /// entity and marks it despawned, with despawnedHp taken from its "m9SkooKD" stat. In
            /// every other case, including state None, it returns false and 0.
            /// </summary>
            public bool TryGetPreviewEntityIsDespawned(EntityHandle entityHandle, out int despawnedHp) {
                if (TryGetPredictedWorldStateCopy(out var worldStateCopyRo) && worldStateCopyRo != null) {
                    var unitCombatDbRo = worldStateCopyRo.GetUnitCombatDBRo();
                    if (unitCombatDbRo.GetHasEntity(entityHandle) && unitCombatDbRo.GetIsDespawned(entityHandle)) {
                        despawnedHp = unitCombatDbRo.GetFunctionalStat(entityHandle, "m9SkooKD");
                        return true;
                    }
                }

                despawnedHp = 0;
                return false;
            }

            /// <summary>
            /// Same copy selection as the despawn check; false when there is no preview or the
            /// entity is absent from the copy.
            /// </summary>
            public bool TryGetPreviewEntityIsNearDeath(EntityHandle entityHandle) {
                if (TryGetPredictedWorldStateCopy(out var worldStateCopyRo) && worldStateCopyRo != null) {
                    var unitCombatDbRo = worldStateCopyRo.GetUnitCombatDBRo();
                    return unitCombatDbRo.GetHasEntity(entityHandle) && unitCombatDbRo.GetIsNearDeath(entityHandle);
                }

                return false;
            }

            /// <summary>
            /// None yields null and false. The two preview modes always return their copy, even one
            /// not yet re-simulated.
            /// </summary>
            public bool TryGetPredictedWorldStateCopy(out WorldState.IReadonly previewWorldStateCopy) {
                switch (currentState) {
                    case CombatPreviewState.AbilityPreview: {
                        previewWorldStateCopy = simulatedAbilityWorldStateCopy;
                        return true;
                    }
                    case CombatPreviewState.AltPreview: {
                        previewWorldStateCopy = simulatedTurnWorldStateCopy;
                        return true;
                    }
                    default: {
                        previewWorldStateCopy = null;
                        return false;
                    }
                }
            }

            /// <summary>
            /// Ignores currentState and reads the turn copy whenever it is the player's turn in
            /// combat, even while an ability preview is shown.
            /// </summary>
            public bool TryGetPredictedTurnPhaseHpEnergyShield(EntityHandle entityHandle, out HpEnergyShield hpEnergyShield) {
                hpEnergyShield = default;

                if (IsPlayerTurn && IsInCombat) {
                    var unitCd = SimulatedTurnWorldStateCopy.GetUnitCombatDBRo();
                    if (!unitCd.GetHasEntity(entityHandle)) {
                        return false;
                    }

                    hpEnergyShield =
                        UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle, SimulatedTurnWorldStateCopy.GetUnitCombatDBRo());

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Needs the player's turn and combat. The copy is then chosen by currentState, and
            /// None returns false with a default value.
            /// </summary>
            public bool TryGetPredictedHpEnergyShield(EntityHandle entityHandle, out HpEnergyShield hpEnergyShield) {
                hpEnergyShield = default;

                if (!IsPlayerTurn || !IsInCombat) {
                    return false;
                }

                switch (currentState) {
                    case CombatPreviewState.AbilityPreview: {
                        var unitCd = simulatedAbilityWorldStateCopy.GetUnitCombatDBRo();
                        if (!unitCd.GetHasEntity(entityHandle)) {
                            return false;
                        }

                        hpEnergyShield =
                            UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle, simulatedAbilityWorldStateCopy.GetUnitCombatDBRo());

                        return true;
                    }
                    case CombatPreviewState.AltPreview: {
                        var unitCd = SimulatedTurnWorldStateCopy.GetUnitCombatDBRo();
                        if (!unitCd.GetHasEntity(entityHandle)) {
                            return false;
                        }

                        hpEnergyShield =
                            UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle, SimulatedTurnWorldStateCopy.GetUnitCombatDBRo());

                        return true;
                    }
                    default: {
                        hpEnergyShield = default;
                        return false;
                    }
                }
            }

            /// <summary>
            /// Reads only the ability copy. It needs active targeting with a valid target but does
            /// not check currentState.
            /// </summary>
            public bool TryGetPredictedManaAfterAbility(EntityHandle entityHandle, out int predictedMana) {
                predictedMana = 0;

                if (!IsTargeting || !TargetingSystemRo.TargetIsValid) {
                    return false;
                }

                var unitResourceDb = this.simulatedAbilityWorldStateCopy.GetUnitResourceDBRo();
                if (!unitResourceDb.GetHasEntity(entityHandle)) {
                    return false;
                }

                predictedMana = unitResourceDb.GetResourceCount(entityHandle, ResourceType.ManaPoints);
                return true;
            }

            /// <summary>
            /// Read surface handed to other systems; it exposes no setters for the flags.
            /// </summary>
            public interface IReadonly {
                WorldState.IReadonly SimulatedAbilityWorldStateCopy { get; }

                WorldState.IReadonly SimulatedTurnWorldStateCopy { get; }

                WorldStateChanges.IReadonly AbilitySimulatedWorldStateChanges { get; }

                WorldStateChanges.IReadonly TurnPhaseSimulatedWorldStateChanges { get; }

                bool TryGetPredictedWorldStateCopy(out WorldState.IReadonly previewWorldStateCopy);

                bool TryGetPredictedHpEnergyShield(EntityHandle entityHandle, out HpEnergyShield hpEnergyShield);

                bool TryGetPredictedTurnPhaseHpEnergyShield(EntityHandle entityHandle, out HpEnergyShield hpEnergyShield);

                bool TryGetPreviewEntityIsNearDeath(EntityHandle entityHandle);

                bool TryGetPreviewEntityIsDespawned(EntityHandle entityHandle, out int despawnedHp);

                bool TryGetPredictedManaAfterAbility(EntityHandle entityHandle, out int predictedMana);

                bool DisplayFullPreviewInformation { get; }

                bool IsPlayerTurn { get; }
            }
        }

        /// <summary>
        /// A missing key reads as 0, so local-mode preview starts disabled.
        /// </summary>
        private static bool IsLocalModeCombatPreviewEnabled() {
            var value = PlayerPrefs.GetInt(State.LocalModePref, 0);
            return value != 0;
        }

        /// <summary>
        /// The new value comes from the stored pref, not the static field, so both end up in step;
        /// it is saved at once.
        /// </summary>
        public static void ToggleLocalModeCombatPreviewEnabled() {
            State.localModePreviewIsEnabled = !IsLocalModeCombatPreviewEnabled();
            PlayerPrefs.SetInt(State.LocalModePref, State.localModePreviewIsEnabled ? 1 : 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Handlers only queue here; they run inside Update through HandleEvents.
        /// </summary>
        public override void Initialize(Components comps) {
            var predictionState = comps.combatPrediction;
            predictionState.eventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
            predictionState.eventHandlers.Subscribe<EventOnUnitPlayedAbility>(comps.events, HandleEventOnAbilityPlayed);
            predictionState.eventHandlers.Subscribe<EventOnUnitMoved>(comps.events, HandleEventOnUnitMoved);
            predictionState.eventHandlers.Subscribe<EventOnUnitEnterCombat>(comps.events, HandleEventOnUnitEnterCombat);
            predictionState.eventHandlers.Subscribe<EventOnUnitExitCombat>(comps.events, HandleEventOnUnitExitCombat);
            predictionState.eventHandlers.Subscribe<EventSetGameState>(comps.events, HandleEventSetGameState);
            predictionState.eventHandlers.Subscribe<EventTargetingUpdated>(comps.events, HandleEventTargetingUpdated);
            predictionState.eventHandlers.Subscribe<EventOnUnitDied>(comps.events, HandleEventOnUnitDied);
            predictionState.eventHandlers.Subscribe<EventOnTurnPhaseWorldSync>(comps.events, HandleEventOnTurnPhaseWorldSync);
            predictionState.eventHandlers.Subscribe<EventOnUnitConsumedEquipment>(comps.events, HandleEventOnUnitConsumedEquipment);
            predictionState.eventHandlers.Subscribe<EventOnPickUpLootCompleted>(comps.events, HandleEventOnPickUpLootCompleted);

            // Starts the throttle clock so the first trigger is measured from initialization.
            predictionState.TriggerStopwatch.Start();

            var gameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            predictionState.SimulationIsEnabled = gameData.CombatSimulationIsEnabled;
            predictionState.MaxSimulationFrequencyMs = (Fix)gameData.MaxCombatSimulationFrequencyMs; // Prevents "maxing out" Cpu usage when holding mouse over abilities.

            // Seeds both copies so readers see the current predicted state before any simulation
            // has run.
            comps.worldClient.GetPredictedWorldStateCopy(predictionState.simulatedAbilityWorldStateCopy);
            comps.worldClient.GetPredictedWorldStateCopy(predictionState.simulatedTurnWorldStateCopy);
            predictionState.TargetingSystemRo = comps.targetingSystemRo;

            // In the editor the preview stays off unless the pref was set earlier.
            if (CoreUtilShared.IsEditor()) {
                State.localModePreviewIsEnabled = IsLocalModeCombatPreviewEnabled();
            }
        }

        /// <summary>
        /// Removes every handler registered in Initialize from the shared event system.
        /// </summary>
        public override void Deinitialize(Components comps) {
            comps.combatPrediction.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// When the local unit handle is invalid, events are still handled (without simulating).
        /// This lets events such as EventSetGameState still reset the preview.
        /// </summary>
        public override void Update(Components comps, GameState gameState) {
            // Without a local unit, events still drain so resets like EventSetGameState clear the
            // flags, but nothing else runs.
            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid) {
                // Need to have local player handle some events (e.g. EventSetGameState) to properly clean up simulations
                comps.combatPrediction.eventHandlers.HandleEvents(comps.events, comps);
                return;
            }

            var predictionState = comps.combatPrediction;
            // Handlers run before the state updates, so flags and triggers they set are seen in
            // this same frame.
            predictionState.eventHandlers.HandleEvents(comps.events, comps);

            if (predictionState.SimulationIsEnabled == false) {
                return;
            }

            if (!predictionState.IsInCombat) {
                return;
            }

            var worldEngine = comps.worldEngine;
            var localEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntityHandle.IsInvalid) {
                return;
            }

            UnitCombatDB.IReadonly readCombatDb = comps.worldStateRo.GetUnitCombatDBRo();
            if (!readCombatDb.GetHasEntity(localEntityHandle)) {
                return;
            }

            // A unit outside a combat zone gets no preview even with IsInCombat set.
            var combatZoneEntityHandle = comps.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(localEntityHandle);
            if (combatZoneEntityHandle.IsInvalid) {
                return;
            }

            var stageMutatorDBRo = comps.worldStateRo.GetWorldGenerationDBRo();
            var currentMutators = stageMutatorDBRo.GetStageMutatorsGuids();
            // A stage mutator with guid "3h18v2kY" disables the preview entirely; the state
            // updates below are skipped, so the flags keep their last values.
            if (IEnumerableUtility.Contains(currentMutators, "3h18v2kY")) {
                return;
            }

            // UpdateCanSimulateState runs last, so UpdateAltState and UpdateTargetingState see
            // last frame's CanSimulate; a change takes effect one frame later.
            UpdateMovementState(comps);
            UpdateAltState(comps);
            UpdateTargetingState(comps);
            UpdateCanSimulateState(comps);

            // In the editor without local mode, the state still tracks input but no simulation
            // runs.
            if (CoreUtilShared.IsEditor() && !State.localModePreviewIsEnabled) {
                return;
            }

            UpdateSimulation(comps, localEntityHandle, worldEngine);
        }

        /// <summary>
        /// Acts only on a change in the local unit's moving flag on the predicted board, starting
        /// or stopping. Each change reruns both previews when prediction is allowed.
        /// </summary>
        private void UpdateMovementState(Components comps) {
            var combatPrediction = comps.combatPrediction;
            // If the unit is missing from the predicted board, PlayerIsMoving keeps its old value.
            if (!comps.predictedWorldStateRo.GetWorldBoardDBRo().GetHasEntity(comps.networkRo.LocalEntityHandleInWorld)) {
                return;
            }

            var currentPlayerIsMoving =
                comps.predictedWorldStateRo.GetWorldBoardDBRo().GetEntityIsMoving(comps.networkRo.LocalEntityHandleInWorld);
            if (currentPlayerIsMoving == combatPrediction.PlayerIsMoving) {
                return;
            }

            combatPrediction.PlayerIsMoving = currentPlayerIsMoving;
            if (CanSimulatePrediction(comps)) {
                TriggerTurnPhaseUpdate(comps);
                TriggerAbilityUpdate(comps);
            }
        }

        /// <summary>
        /// Decides the preview mode from the detail input, targeting and turn state;
        /// DisplayFullPreviewInformation is updated even when simulation is off.
        /// </summary>
        private static void UpdateAltState(Components comps) {
            var combatPrediction = comps.combatPrediction;
            // Since != binds tighter than &&, this is (key held differs from the always-on
            // preference) and player turn. For example, with the preference on and the key held
            // the result is false, and with the key released it is true.
            var requestDetailedPredictionInformation = comps.inputSystemRo.HasInput(GameInputName.DisplayFullInfo) !=
                comps.preferencesRo.CombatDetailsAlwaysOn && combatPrediction.IsPlayerTurn;
            // Matches the player-turn part of CanSimulatePrediction: either targeting is not
            // finalize-locked, or the local unit has ended its turn.
            var canTriggerPhasePrediction = combatPrediction.IsPlayerTurn &&
                                            (!comps.targetingSystemRo.GetIsTargetFinalizeLocked() ||
                                                comps.worldStateRo.GetUnitCombatDBRo()
                                                    .GetHasEndedTurnState(comps.networkRo.LocalEntityHandleInWorld));
            combatPrediction.DisplayFullPreviewInformation = requestDetailedPredictionInformation;
            if (!combatPrediction.CanSimulate) {
                return;
            }

            // Targeting always wins: the alt preview is chosen only when not targeting, and
            // otherwise the mode falls back to None.
            if (canTriggerPhasePrediction && requestDetailedPredictionInformation &&
                !combatPrediction.IsTargeting) {
                ChangeState(comps, CombatPreviewState.AltPreview);
            }
            else if (combatPrediction.IsTargeting) {
                ChangeState(comps, CombatPreviewState.AbilityPreview);
            }
            else {
                ChangeState(comps, CombatPreviewState.None);
            }
        }

        /// <summary>
        /// In the editor without local mode the call is ignored, so currentState stays unchanged.
        /// </summary>
        private static void ChangeState(Components comps, CombatPreviewState combatPreviewState) {
            if (CoreUtilShared.IsEditor() == false || State.localModePreviewIsEnabled) {
                comps.combatPrediction.currentState = combatPreviewState;
            }
        }

        /// <summary>
        /// Handles edges of the targeting flag first. It returns after an edge, so target-set
        /// comparisons wait until the next frame.
        /// </summary>
        private void UpdateTargetingState(Components comps) {
            var combatPrediction = comps.combatPrediction;
            var requestedIsTargeting = comps.targetingSystemRo.GetIsTargeting();
            if (requestedIsTargeting != combatPrediction.IsTargeting) {
                // While simulation is not allowed the edge is left pending; IsTargeting keeps its
                // old value and the edge is retried next frame.
                if (!combatPrediction.CanSimulate) {
                    return;
                }

                if (requestedIsTargeting) {
                    combatPrediction.IsTargeting = requestedIsTargeting;
                    TriggerAbilityUpdate(comps);
                    ChangeState(comps, CombatPreviewState.AbilityPreview);
                    // Snapshots the targets so the next frame's comparison starts from them.
                    comps.targetingSystemRo.GetTargetUnitHandles()
                        .ShallowCopyTo(combatPrediction.TargetedEntities);
                }
                else {
                    // While targeting is finalize-locked, IsTargeting stays true, which keeps the
                    // ability preview up until the lock is released.
                    if (comps.targetingSystemRo.GetIsTargetFinalizeLocked()) {
                        return;
                    }

                    combatPrediction.IsTargeting = requestedIsTargeting;
                    ChangeState(comps, combatPrediction.DisplayFullPreviewInformation
                        ? CombatPreviewState.AltPreview
                        : CombatPreviewState.None);
                }
                return;
            }

            // Checked even when not targeting, because the units targeting the player change the
            // turn-phase outcome.
            var unitHandlesTargetingPlayer = comps.targetingSystemRo.GetUnitHandlesTargetingPlayer();
            if (UnitHashIsDifferent(combatPrediction.EntitiesTargetingPlayer, unitHandlesTargetingPlayer)) {
                TriggerTurnPhaseUpdate(comps);
                unitHandlesTargetingPlayer.ShallowCopyTo(combatPrediction.EntitiesTargetingPlayer);
            }

            if (!requestedIsTargeting) {
                return;
            }

            var unitHandlesTargeted = comps.targetingSystemRo.GetTargetUnitHandles();
            // A new target set reruns the ability preview and becomes the new snapshot.
            if (UnitHashIsDifferent(combatPrediction.TargetedEntities, unitHandlesTargeted)) {
                TriggerAbilityUpdate(comps);
                unitHandlesTargeted.ShallowCopyTo(combatPrediction.TargetedEntities);
            }
        }

        /// <summary>
        /// A count mismatch means different. With equal counts it compares the first element of
        /// each enumeration, then checks that each target is in the snapshot. For example, snapshot
        /// {A,B} against targets enumerated as B,A returns true at the first element.
        /// </summary>
        private static bool UnitHashIsDifferent(HashSet<EntityHandle> targetedEntities,
            IReadOnlyCollection<EntityHandle> targets) {
            if (targetedEntities.Count != targets.Count) {
                return true;
            }

            // The index only makes the first-element comparison happen once.
            var index = 0;
            foreach (var handle in targets) {
                if (index == 0) {
                    foreach (var target in targetedEntities) {
                        if (target != handle) {
                            return true;
                        }

                        break;
                    }
                }

                index++;
                if (!targetedEntities.Contains(handle)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when the allowed state flips. Losing it resets the mode to None unless
        /// targeting is finalize-locked.
        /// </summary>
        private void UpdateCanSimulateState(Components comps) {
            var combatPrediction = comps.combatPrediction;
            var requestCanSimulate = CanSimulatePrediction(comps);
            if (requestCanSimulate == combatPrediction.CanSimulate) {
                return;
            }

            combatPrediction.CanSimulate = requestCanSimulate;
            if (!requestCanSimulate && comps.targetingSystemRo.GetIsTargetFinalizeLocked() == false) {
                ChangeState(comps, CombatPreviewState.None);
            }
        }

        /// <summary>
        /// Runs only when simulation is allowed, a trigger is pending and the throttle has elapsed.
        /// Each trigger restarts the stopwatch, so with a 50 ms limit and triggers every 20 ms, the
        /// run happens 50 ms after the last trigger.
        /// </summary>
        private static void UpdateSimulation(Components comps, EntityHandle localEntityHandle, WorldEngine worldEngine) {
            var combatPrediction = comps.combatPrediction;
            if (!combatPrediction.CanSimulate ||
            !(combatPrediction.TriggerAbilitySimulationUpdate ||
                  combatPrediction.TriggerTurnPhaseSimulationUpdate) || combatPrediction.TriggerStopwatch.Elapsed.Milliseconds <
                combatPrediction.MaxSimulationFrequencyMs) {
                return;
            }

            // Restarted here so the completion log reports the simulation's own duration.
            combatPrediction.TriggerStopwatch.Restart();

            var currentState = CombatPreviewState.None;
            CombatState combatState = null;
            var combatZoneEntityHandle = comps.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(localEntityHandle);
            // Returning here leaves both triggers set, so they are retried on a later frame.
            if (combatZoneEntityHandle.IsInvalid) {
                return;
            }


            // When both are pending, the turn-phase trigger stays set and runs on a later frame
            // after another throttle wait.
            if (combatPrediction.TriggerAbilitySimulationUpdate) {
                combatPrediction.TriggerAbilitySimulationUpdate = false;
                currentState = CombatPreviewState.AbilityPreview;

                // Each run starts from the current predicted state instead of stacking on the
                // previous preview.
                comps.worldClient.GetPredictedWorldStateCopy(combatPrediction.simulatedAbilityWorldStateCopy);
                combatState = combatPrediction.simulatedAbilityWorldStateCopy.GetCombatZoneDB()
                    .GetCombatState(combatZoneEntityHandle);
            }
            else if (combatPrediction.TriggerTurnPhaseSimulationUpdate) {
                combatPrediction.TriggerTurnPhaseSimulationUpdate = false;
                currentState = CombatPreviewState.AltPreview;

                comps.worldClient.GetPredictedWorldStateCopy(combatPrediction.simulatedTurnWorldStateCopy);
                combatState = combatPrediction.simulatedTurnWorldStateCopy.GetCombatZoneDB()
                    .GetCombatState(combatZoneEntityHandle);
            }

            // If the copy has no combat state for the zone, nothing runs, though the trigger has
            // already been cleared.
            if (combatState != null) {
                // Logging is muted while the engine works on a copy and is switched back on in
                // both catch and finally.
                Log.ToggleLogSystem(false);
                var exceptionThrown = false;
                try {
                    if(currentState == CombatPreviewState.AbilityPreview) {
                        UpdateTargetingSimulation(comps, combatPrediction, localEntityHandle, worldEngine);
                    } else if(currentState == CombatPreviewState.AltPreview) {
                        UpdateAdvanceTurnPhaseSimulation(comps, combatPrediction, worldEngine, combatState, combatZoneEntityHandle);
                    }
                }
                catch (Exception e) {
                    exceptionThrown = true;
                    Log.ToggleLogSystem(true);
                    Log.Warning(LogGroups.Gameplay,
                        $"Combat Simulation threw an exception {e} and failed to complete.");
                    // The warning is logged and the exception rethrown; finally still restores
                    // logging but skips the timing log.
                    throw;
                }
                finally {
                    Log.ToggleLogSystem(true);
                    if (!exceptionThrown) {
                        Log.Info(LogGroups.Gameplay, $"Combat Simulation completed in {comps.combatPrediction.TriggerStopwatch.Elapsed.Milliseconds} milliseconds");
                    }
                }
            }
        }

        /// <summary>
        /// True only in combat, during the player's turn, with the local unit in the live combat
        /// database, and with targeting either unlocked or the turn ended.
        /// </summary>
        private static bool CanSimulatePrediction(Components comps) {
            var combatPrediction = comps.combatPrediction;
            EntityHandle localEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            UnitCombatDB.IReadonly combatDb = comps.worldStateRo.GetUnitCombatDBRo();
            var canSimulateState = combatPrediction.IsPlayerTurn && (!comps.targetingSystemRo.GetIsTargetFinalizeLocked() ||
                                                                     comps.worldStateRo.GetUnitCombatDBRo()
                                                                         .GetHasEndedTurnState(comps.networkRo
                                                                             .LocalEntityHandleInWorld));
            if (!combatPrediction.IsInCombat || !combatDb.GetHasEntity(localEntityHandle) || !canSimulateState) {
                return false;
            }

            return combatPrediction.IsPlayerTurn;
        }

        /// <summary>
        /// True when targeting is active and not finalize-locked, and there is a target or the
        /// ability needs none.
        /// </summary>
        private static bool CanSimulateAbility(Components comps) {
            var combatPrediction = comps.combatPrediction;
            return !comps.targetingSystemRo.GetIsTargetFinalizeLocked() && combatPrediction.IsTargeting &&
                   (combatPrediction.TargetedEntities.Count > 0 ||
                    !combatPrediction.CurrentAbilityRequiresTarget);
        }

        /// <summary>
        /// The HP inflate and restore always bracket the run. If the ability data is missing or the
        /// play is invalid, the copy only goes through that round trip.
        /// </summary>
        private static void UpdateTargetingSimulation(Components comps, State combatPrediction, EntityHandle localEntityHandle,
            WorldEngine worldEngine) {
            combatPrediction.abilitySimulatedWorldStateChanges.Clear();

            AdjustHpOverkillSimulation(combatPrediction.simulatedAbilityWorldStateCopy, comps, true);

            WorldHandle.Handle<WorldHandle.AbilityInUse> currentAbilityHandle = comps.targetingSystemRo.AbilityHandle;
            // The ability id comes from the live ability database, while positions and status
            // effects below are read from the copy.
            var identifier = comps.abilityDbRo.GetAbilityInUseDataId(localEntityHandle, currentAbilityHandle);
            var statusEffectDbRo = combatPrediction.simulatedAbilityWorldStateCopy.GetStatusEffectDBRo();
            Ares.SharedSOs.TargetInfoSource abilityTargetInfoSource;
            if (comps.assetLibrary.TryGetData(identifier, out Ares.SharedSOs.AbilityData abilityData, true)) {
                var casterPos = combatPrediction.simulatedAbilityWorldStateCopy.GetWorldBoardDBRo()
                    .GetEntityPosition(localEntityHandle);

                // The target position is resolved against the copy, using target info that status
                // effects in the copy may alter, and the targeting system's pointer.
                var targetPosition = TargetSelector.FindTargetPosition(localEntityHandle,
                    AbilityDBHelper.GetTargetInfoDefaultOrMutation(abilityData,
                        localEntityHandle,
                        statusEffectDbRo,
                        out abilityTargetInfoSource,
                        out _),
                    comps.targetingSystemRo.GetPointerPos(),
                    combatPrediction.simulatedAbilityWorldStateCopy,
                    combatPrediction.simulatedAbilityWorldStateCopy.GetWorldBoardDBRo(),
                    combatPrediction.simulatedAbilityWorldStateCopy.GetTotemDBRo());

                var targetRotation = TargetingSystem.FindTargetRotation(casterPos, targetPosition);
                var worldCommandPlayAbility = new WorldCommandPlayAbility(localEntityHandle,
                    comps.targetingSystemRo.AbilityHandle, targetPosition, targetRotation);
                // The validity check also runs against the copy, so an invalid play leaves it
                // unchanged apart from the HP round trip.
                if (worldCommandPlayAbility.CheckPlayValidity(worldEngine.GetNavigationRo(),
                        combatPrediction.simulatedAbilityWorldStateCopy, comps.assetLibrary)) {
                    worldCommandPlayAbility.Resolve(worldEngine, combatPrediction.simulatedAbilityWorldStateCopy,
                        comps.assetLibrary, combatPrediction.abilitySimulatedWorldStateChanges);
                }
            }

            AdjustHpOverkillSimulation(combatPrediction.simulatedAbilityWorldStateCopy, comps, false);
        }

        /// <summary>
        /// Advances the copied world's turn phases from the current phase through to BoardEffects and
        /// then resolves the action stack. This shows what the coming enemy phase will do.
        /// </summary>
        private static void UpdateAdvanceTurnPhaseSimulation(Components comps, State combatPrediction,
            WorldEngine worldEngine,
            CombatState combatState, EntityHandle combatZoneEntityHandle) {

            // Cleared so the log holds only this run's changes.
            combatPrediction.turnPhaseSimulatedWorldStateChanges.Clear();
            AdjustHpOverkillSimulation(combatPrediction.simulatedTurnWorldStateCopy, comps, true);
            // Taken from the combat state that UpdateSimulation fetched from the turn copy's
            // combat zone database.
            var turnPhaseStateMachine = combatState.turnPhaseStateMachine;

            CombatEngineHelper.AdvanceTurnPhaseLoop(worldEngine, combatPrediction.simulatedTurnWorldStateCopy,
                comps.assetLibrary,
                combatPrediction.turnPhaseSimulatedWorldStateChanges, turnPhaseStateMachine,
                combatZoneEntityHandle,
                TurnPhase.BoardEffects);

            // Resolves the action stack left by the phase loop, recording into the same change log
            // before HP is restored.
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.CombatPreview,
                combatPrediction.simulatedTurnWorldStateCopy, combatPrediction.turnPhaseSimulatedWorldStateChanges);
            AdjustHpOverkillSimulation(combatPrediction.simulatedTurnWorldStateCopy, comps, false);

        }

        /// <summary>
        /// Must be called with true and then false on the same copy, because the added amounts live
        /// on shared State. For example, max 40 and HP 30 become 4000 and 3000; after 50 damage, HP
        /// 2950 restores to 2950 - 2970 = -20 against max 40, keeping the overkill visible.
        /// </summary>
        private static void AdjustHpOverkillSimulation(WorldState worldState, Components comps, bool adjustUp) {
            if (adjustUp) {
                var localEntityMaxHp = worldState.GetUnitCombatDB().GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, "VOj3zfre");
                var localEntityHp = worldState.GetUnitCombatDB().GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, "nJj1wHLS");

                // We want to simulate the overkill by "making" the player 100x time bigger.
                comps.combatPrediction.currentlyModifiedMaxHp =
                    (localEntityMaxHp * hpOverkillAdjustmentMultiplier) - localEntityMaxHp;
                // Stored as the amount added rather than the original value, so changes made
                // during the simulation survive the restore.
                comps.combatPrediction.currentlyModifiedHp = (localEntityHp * hpOverkillAdjustmentMultiplier) - localEntityHp;

                worldState.GetUnitCombatDB()
                    .SetStat(comps.networkRo.LocalEntityHandleInWorld, "VOj3zfre",
                        localEntityMaxHp + comps.combatPrediction.currentlyModifiedMaxHp);
                worldState.GetUnitCombatDB().SetStat(comps.networkRo.LocalEntityHandleInWorld, "nJj1wHLS",
                        localEntityHp + comps.combatPrediction.currentlyModifiedHp);
            }
            else {
                // Backout simulated overkill values that were added to HP by ability.
                var localEntityMaxHp = worldState.GetUnitCombatDB().GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, "VOj3zfre") -
                                        comps.combatPrediction.currentlyModifiedMaxHp;
                var localEntityHp = worldState.GetUnitCombatDB().GetFunctionalStat(comps.networkRo.LocalEntityHandleInWorld, "nJj1wHLS") -
                                     comps.combatPrediction.currentlyModifiedHp;
                // Healing past max is capped here. For example, 3000 healed by 500 restores to 530
                // and is clamped to 40.
                localEntityHp = Math.Min(localEntityHp, localEntityMaxHp);

                worldState.GetUnitCombatDB()
                    .SetStat(comps.networkRo.LocalEntityHandleInWorld, "VOj3zfre", localEntityMaxHp);
                worldState.GetUnitCombatDB().SetStat(comps.networkRo.LocalEntityHandleInWorld, "nJj1wHLS", localEntityHp);

                // Reset so a later restore without a matching inflate subtracts nothing.
                comps.combatPrediction.currentlyModifiedMaxHp = 0;
                comps.combatPrediction.currentlyModifiedHp = 0;
            }
        }

        /// <summary>
        /// Player phases empty the attacker snapshot so the next targeting check can rerun the turn
        /// preview. Other phases clear targeting and the preview mode.
        /// </summary>
        private static void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps) {

            var newPhase = ev.WorldStateChange.NewTurnPhase;
            if (newPhase is TurnPhase.StartPlayerTurn or TurnPhase.PlayerTurn) {
                comps.combatPrediction.EntitiesTargetingPlayer.Clear();
                comps.combatPrediction.IsPlayerTurn = true;
            }
            else {
                comps.combatPrediction.IsPlayerTurn = false;
                ClearStates(comps);
            }
        }

        /// <summary>
        /// Only the local unit entering combat counts; other units are ignored.
        /// </summary>
        private static void HandleEventOnUnitEnterCombat(EventOnUnitEnterCombat ev, bool wasQueued, Components comps) {
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandleInWorld) {
                comps.combatPrediction.IsInCombat = true;
            }
        }

        /// <summary>
        /// A world sync sets both flags from the synced phase. INITIAL and FINAL count as outside
        /// combat. Other non-player phases stay in combat but are not the player's turn.
        /// </summary>
        private static void HandleEventOnTurnPhaseWorldSync(EventOnTurnPhaseWorldSync ev, bool wasQueued,
            Components comps) {
            var newPhase = ev.WorldStateChange.NewTurnPhase;
            switch (newPhase) {
                case TurnPhase.INITIAL or TurnPhase.FINAL:
                    comps.combatPrediction.IsPlayerTurn = false;
                    comps.combatPrediction.IsInCombat = false;
                    break;
                case TurnPhase.StartPlayerTurn or TurnPhase.PlayerTurn:
                    comps.combatPrediction.IsPlayerTurn = true;
                    comps.combatPrediction.IsInCombat = true;
                    // Syncing into a player phase reruns the turn preview, because the synced
                    // world may differ from the last copy.
                    TriggerTurnPhaseUpdate(comps);
                    break;
                default:
                    comps.combatPrediction.IsPlayerTurn = false;
                    comps.combatPrediction.IsInCombat = true;
                    break;
            }
        }

        /// <summary>
        /// Refreshes whether the ability needs a target, then asks for an ability rerun;
        /// TriggerAbilityUpdate decides whether it is valid.
        /// </summary>
        private static void HandleEventTargetingUpdated(EventTargetingUpdated ev, bool wasQueued, Components comps) {
            if (comps.assetLibrary.TryGetData(comps.targetingSystemRo.AbilityId, out AbilityData abilityData, false))
            {
                comps.combatPrediction.CurrentAbilityRequiresTarget = abilityData.GetTargetInfo().RequiresTarget;
            }

            TriggerAbilityUpdate(comps);
        }

        /// <summary>
        /// Full reset on a game-state change; it runs even without a local unit because Update
        /// drains events first.
        /// </summary>
        private static void HandleEventSetGameState(EventSetGameState ev, bool wasQueued, Components comps) {
            comps.combatPrediction.IsInCombat = false;
            comps.combatPrediction.IsPlayerTurn = false;
            ChangeState(comps, CombatPreviewState.None);
            ClearStates(comps);
        }

        /// <summary>
        /// Only the local unit leaving combat resets the preview.
        /// </summary>
        private static void HandleEventOnUnitExitCombat(EventOnUnitExitCombat ev, bool wasQueued, Components comps) {
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandleInWorld) {
                comps.combatPrediction.IsInCombat = false;
                comps.combatPrediction.IsPlayerTurn = false;
                ChangeState(comps, CombatPreviewState.None);
                ClearStates(comps);
            }
        }

        private static void HandleEventOnUnitDied(EventOnUnitDied ev, bool wasQueued, Components comps) {}

        /// <summary>
        /// Movement changes positions for the ability preview only; the turn preview reruns on
        /// movement edges in UpdateMovementState.
        /// </summary>
        private static void HandleEventOnUnitMoved(EventOnUnitMoved ev, bool wasQueued, Components comps) {
            if (CanSimulatePrediction(comps)) {
                TriggerAbilityUpdate(comps);
            }
        }

        /// <summary>
        /// Loot can change stats and resources, so both previews rerun.
        /// </summary>
        private void HandleEventOnPickUpLootCompleted(EventOnPickUpLootCompleted ev, bool wasQueued, Components comps) {
            TriggerTurnPhaseUpdate(comps);
            TriggerAbilityUpdate(comps);
        }

        /// <summary>
        /// Consumed equipment can change stats, so both previews rerun.
        /// </summary>
        private void HandleEventOnUnitConsumedEquipment(EventOnUnitConsumedEquipment ev, bool wasQueued, Components comps) {
            TriggerTurnPhaseUpdate(comps);
            TriggerAbilityUpdate(comps);
        }

        /// <summary>
        /// A played ability changes the world, so both previews rerun.
        /// </summary>
        private static void HandleEventOnAbilityPlayed(EventOnUnitPlayedAbility ev, bool wasQueued, Components comps) {
            TriggerTurnPhaseUpdate(comps);
            TriggerAbilityUpdate(comps);
        }

        /// <summary>
        /// A valid target at the pointer queues a throttled rerun. An invalid one overwrites the
        /// ability copy with the predicted state at once, so readers do not keep seeing a preview
        /// for an old target.
        /// </summary>
        private static void TriggerAbilityUpdate(Components comps) {
            if (TargetSelector.IsValid(comps.networkRo.LocalEntityHandleInWorld,
                comps.targetingSystemRo.GetTargetInfo(),
                comps.targetingSystemRo.GetPointerPos(),
                comps.predictedWorldStateRo)) {
                comps.combatPrediction.TriggerAbilitySimulationUpdate = true;
                comps.combatPrediction.TriggerStopwatch.Restart();
            }
            else {
                comps.worldClient.GetPredictedWorldStateCopy(comps.combatPrediction.simulatedAbilityWorldStateCopy);
            }
        }

        /// <summary>
        /// Always queues a rerun and restarts the throttle; whether it runs is decided in
        /// UpdateSimulation.
        /// </summary>
        private static void TriggerTurnPhaseUpdate(Components comps) {
            comps.combatPrediction.TriggerTurnPhaseSimulationUpdate = true;
            comps.combatPrediction.TriggerStopwatch.Restart();
        }

        /// <summary>
        /// Resets the targeting and display state, but leaves IsInCombat, IsPlayerTurn, the
        /// attacker snapshot and pending triggers as they are.
        /// </summary>
        private static void ClearStates(Components comps) {
            comps.combatPrediction.DisplayFullPreviewInformation = comps.preferencesRo.CombatDetailsAlwaysOn;
            comps.combatPrediction.TargetedEntities.Clear();
            comps.combatPrediction.IsTargeting = false;
            comps.combatPrediction.PlayerIsMoving = false;
            ChangeState(comps, CombatPreviewState.None);
        }

        /// <summary>
        /// None exposes no copy, AbilityPreview exposes the ability copy, and AltPreview exposes
        /// the turn-phase copy.
        /// </summary>
        public enum CombatPreviewState {
            None,
            AbilityPreview,
            AltPreview,
        }
    }
}
