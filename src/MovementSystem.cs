/*
 * Tracks whether the local player may move, and keeps movement-radius displays and totem aura
 * proximity in step with world state, once per frame through Update. The nested State holds flags
 * shared through appState.Movement. Subscribed event handlers set the combat, turn, lock,
 * cinematic and radius flags, and Update then derives combat movement permission and the UI wait
 * from them. Components caches database and app-state references in Init. Outside the World game
 * state, events go to QueueEvents instead of HandleEvents and no per-frame checks run. Totem
 * proximity compares each unit, totem and aura combination with its stored result from the
 * previous frame and raises enter or exit events when it changes.
 */
using System;
using FixedPointy;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class MovementSystem : EcsSystem<MovementSystem.Components>
    {
        /// <summary>
        /// Mutable movement flags plus per-frame aura memory; readers given IReadonly see only the
        /// combined IsMovementAllowed permission.
        /// </summary>
        public sealed class State : State.IReadonly
        {
            public interface IReadonly
            {
                bool IsMovementAllowed { get; }
            }

            public bool IsMovementLocked { get; set; }
            public bool IsWaitingForUI { get; set; }
            public bool InCombat { get; set; }
            public bool IsPlayerTurn { get; set; }
            public bool IsCombatMovementAllowed { get; set; }
            public bool DisplayMovementRadius { get; set; }
            public bool IsInCombatEndSequence { get; set; }
            public bool CinematicIsPlaying { get; set; }
            public bool ViewDistance { get; set; }

            /// <summary>
            /// Created with SystemId.Movement and markHandled set; Initialize subscribes handlers
            /// on it and Update either drains or queues through it.
            /// </summary>
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.Movement, markHandled: true, LogGroups.Engine, "MovementSystem");

            /// <summary>
            /// Builds the dictionary key used by PreviousIsAuraApplied, so one unit near one totem
            /// gets a separate entry for each aura guid.
            /// </summary>
            public static (EntityHandle unitHandle, EntityHandle totemHandle, string auraDataId) GetUnitTotemAuraCombo(
                EntityHandle unitHandle,
                EntityHandle totemHandle,
                string auraDataId)
            {
                return (unitHandle, totemHandle, auraDataId);
            }
            /// <summary>
            /// Combines the flags: for example, InCombat true with IsCombatMovementAllowed false
            /// gives false, while out of combat movement is allowed unless the combat end sequence,
            /// a UI wait or a cinematic blocks it. IsMovementLocked only takes part through
            /// IsCombatMovementAllowed.
            /// </summary>
            public bool IsMovementAllowed =>
                !IsInCombatEndSequence && (!InCombat || IsCombatMovementAllowed) && !IsWaitingForUI && !CinematicIsPlaying;

            /// <summary>
            /// True once an enter event has been raised for the combination and no exit event has
            /// followed; read and rewritten each frame by UpdateTotemProximityEvents.
            /// </summary>
            public Dictionary<(EntityHandle unitHandle, EntityHandle totemHandle, string auraDataId), bool> PreviousIsAuraApplied =
                new Dictionary<(EntityHandle unitHandle, EntityHandle totemHandle, string auraDataId), bool>();

            /// <summary>
            /// Empties the aura memory, so in the next world any unit already in range gets a fresh
            /// enter event on the first frame.
            /// </summary>
            public void Clear()
            {
                IsMovementLocked = false;
                InCombat = false;
                IsPlayerTurn = false;
                IsCombatMovementAllowed = false;
                DisplayMovementRadius = false;
                ViewDistance = false;
                CinematicIsPlaying = false;
                PreviousIsAuraApplied.Clear();
            }
        }

        public sealed class Components : EcsComponents
        {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldBoardDB.IReadonly worldBoardDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public UnitResourceDB.IReadonly unitResourceDbRo;
            public AbilityDB.IReadonly abilityDbRo;
            public TotemDB.IReadonly totemDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public AssetLibrary assetLibrary;
            public NetworkSystem.State.IReadonly networkRo;
            public TargetingSystem.State.IReadonly targetingRo;
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            public GlobalGameData globalGameData;
            public ScreenSystem.State screenSys;
            public WorldClient worldClient;
            public AppViewersDB viewers;
            public MovementSystem.State movement;
            public InputSystem.State input;
            public EventSystemState events;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                // All database views come from the world client's predicted world state, so
                // movement and aura checks read that state rather than a separate copy.
                var worldState = appState.GetWorldClientRo().GetPredictedWorldStateRo();
                unitCombatDbRo = worldState.GetUnitCombatDBRo();
                worldBoardDbRo = worldState.GetWorldBoardDBRo();
                combatZoneDbRo = worldState.GetCombatZoneDBRo();
                unitResourceDbRo = worldState.GetUnitResourceDBRo();
                networkRo = appState.GetNetworkRo();
                targetingRo = appState.GetTargetingRo();
                resourcesRo = appState.GetResourceRegistryRo();
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                abilityDbRo = worldState.GetAbilityDBRo();
                totemDbRo = worldState.GetTotemDBRo();
                statusEffectDbRo = worldState.GetStatusEffectDBRo();
                scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
                assetLibrary = appState.AssetLibrary;
                screenSys = appState.Screens;
                worldClient = appState.WorldClient;
                viewers = appState.AppViewersDB;
                movement = appState.Movement;
                input = appState.Input;
                events = appState.EventSystemState;
            }

            /// <summary>
            /// Only the database views are released; app-state references such as movement and
            /// events stay assigned.
            /// </summary>
            public override void Deinit()
            {
                unitCombatDbRo = null;
                worldBoardDbRo = null;
                combatZoneDbRo = null;
                unitResourceDbRo = null;
                abilityDbRo = null;
                totemDbRo = null;
                statusEffectDbRo = null;
                scriptableObjectDbRo = null;
            }
        }

        /// <summary>
        /// Each handler runs inside HandleEvents during Update and receives this Components
        /// instance as its last argument.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnMovementLocked>(comps.events, HandleEventOnMovementLocked);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnMovementUnlocked>(comps.events, HandleEventOnMovementUnlocked);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnUnitEnterCombatWorldSync>(comps.events, HandleEventOnUnitEnterCombatWorldSync);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnUnitEnterCombat>(comps.events, HandleEventOnUnitEnterCombat);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnUnitExitCombat>(comps.events, HandleEventOnUnitExitCombat);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventOnTurnPhaseWorldSync>(comps.events, HandleEventOnTurnPhaseInitWorld);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventDisplayMovementRadiusEarly>(comps.events, HandleEventDisplayMovementRadiusEarly);
            comps.movement.eventHandlers.Subscribe<EcsEventSystem.EventCinematicPlaying>(comps.events, HandleEventCinematicPlaying);
        }

        /// <summary>
        /// Removes subscriptions by event type through the same eventHandlers instance used in
        /// Initialize.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnMovementLocked>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnMovementUnlocked>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnUnitEnterCombatWorldSync>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnUnitEnterCombat>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnUnitExitCombat>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnTurnPhaseAdvanced>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventOnTurnPhaseWorldSync>(comps.events);
            comps.movement.eventHandlers.Unsubscribe<EcsEventSystem.EventDisplayMovementRadiusEarly>(comps.events);
        }

        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            // Queued events are dropped before the flags reset, so nothing from the world being
            // left is handled after the transition.
            comps.movement.eventHandlers.ClearQueuedEvents();
            comps.movement.Clear();
        }

        public override void Update(Components comps, GameState gameState)
        {
            bool isInWorld = gameState == GameState.World;
            // Being in World without a valid local entity handle is treated as an assertion
            // failure, and the frame falls back to the not-in-world path so no checks run against
            // an invalid handle.
            if (isInWorld && comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
            {
                Log.Assert(LogGroups.Engine, false);
                isInWorld = false;
            }

            if (isInWorld)
            {
                // Events are handled before the checks below, so flags changed by this frame's
                // events feed into this frame's permission and radius updates.
                comps.movement.eventHandlers.HandleEvents(comps.events, comps);

                // local player movement request
                {
                    // Either input requests a recenter, but the command is buffered only if the
                    // local unit has not ended its turn and it is the player's turn.
                    if (comps.input.HasInput(GameInputName.ResetPosition) || comps.input.HasInput(GameInputName.L3Generic))
                    {
                        if (!comps.unitCombatDbRo.GetHasEndedTurnState(comps.networkRo.LocalEntityHandleInWorld))
                        {
                            if (comps.movement.IsPlayerTurn)
                            {
                                var command = new WorldCommandRecenterCombatPosition(comps.networkRo.LocalEntityHandleInWorld);
                                comps.worldClient.BufferWorldCommand(command);
                            }
                        }
                    }
                }

                // Order matters: combat permission may change DisplayMovementRadius, which
                // UpdateMoveRadiusViewers reads next, and UpdateCheckWaitingForUI must refresh
                // IsWaitingForUI before other systems read IsMovementAllowed.
                UpdateCheckCombatMovementAllowed(comps);
                UpdateCheckWaitingForUI(comps);
                UpdateMoveRadiusViewers(comps);
                UpdateTotemProximityEvents(comps);
            }
            else
            {
                // Outside the world, events are handed to QueueEvents instead of being dispatched
                // to handlers now.
                comps.movement.eventHandlers.QueueEvents(comps.events);
            }
        }
        static void HandleEventOnMovementLocked(EcsEventSystem.EventOnMovementLocked ev, bool wasQueued, Components comps)
        {
            comps.movement.IsMovementLocked = true;
        }
        static void HandleEventOnMovementUnlocked(EcsEventSystem.EventOnMovementUnlocked ev, bool wasQueued, Components comps)
        {
            comps.movement.IsMovementLocked = false;
        }
        /// <summary>
        /// Lets the radius appear before combat movement is allowed;
        /// UpdateCheckCombatMovementAllowed overwrites it only when that permission flips.
        /// </summary>
        static void HandleEventDisplayMovementRadiusEarly(EcsEventSystem.EventDisplayMovementRadiusEarly ev, bool wasQueued, Components comps)
        {
            comps.movement.DisplayMovementRadius = true;
        }
        static void HandleEventCinematicPlaying(EcsEventSystem.EventCinematicPlaying ev, bool wasQueued, Components comps)
        {
            comps.movement.CinematicIsPlaying = ev.IsPlaying;
        }
        /// <summary>
        /// Only the local player's unit affects InCombat; events about other units are ignored.
        /// </summary>
        static void HandleEventOnUnitEnterCombatWorldSync(EcsEventSystem.EventOnUnitEnterCombatWorldSync ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandle)
            {
                comps.movement.InCombat = true;
            }
        }
        static void HandleEventOnUnitEnterCombat(EcsEventSystem.EventOnUnitEnterCombat ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandle)
            {
                comps.movement.InCombat = true;
            }
        }
        static void HandleEventOnUnitExitCombat(EcsEventSystem.EventOnUnitExitCombat ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandle)
            {
                comps.movement.InCombat = false;
            }
        }
        /// <summary>
        /// A world sync sets the turn flag for every phase: the player turn's start phase grants the turn and
        /// any other phase clears it.
        /// </summary>
        static void HandleEventOnTurnPhaseInitWorld(EcsEventSystem.EventOnTurnPhaseWorldSync ev, bool wasQueued, Components comps)
        {
            switch (ev.WorldStateChange.NewTurnPhase)
            {
                case TurnPhase.StartPlayerTurn:
                    comps.movement.IsPlayerTurn = true;
                    break;
                default:
                    comps.movement.IsPlayerTurn = false;
                    break;
            }
        }
        /// <summary>
        /// Only the start and end of the player turn change the flag; any other phase leaves it as
        /// it was, unlike the world-sync handler, which sets it for every phase.
        /// </summary>
        static void HandleEventOnTurnPhaseAdvanced(EcsEventSystem.EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
        {
            switch (ev.WorldStateChange.NewTurnPhase)
            {
                case TurnPhase.StartPlayerTurn:
                    comps.movement.IsPlayerTurn = true;
                    break;
                case TurnPhase.EndPlayerTurn:
                    comps.movement.IsPlayerTurn = false;
                    break;
            }
        }
        /// <summary>
        /// Each event flips the flag, so two events in a row restore the original value.
        /// </summary>
        static void HandleEventCheatViewDistance(EcsEventSystem.EventCheatViewDistance ev, bool wasQueued, Components comps)
        {
            comps.movement.ViewDistance = !comps.movement.ViewDistance;
        }
        /// <summary>
        /// Combat movement needs all four conditions. For example, InCombat and IsPlayerTurn both
        /// true, not locked, but the unit has ended its turn, gives false.
        /// </summary>
        static void UpdateCheckCombatMovementAllowed(Components comps)
        {
            bool previousMovementAllowed = comps.movement.IsCombatMovementAllowed;
            var localPlayerUnitHandle = comps.networkRo.LocalEntityHandle;
            bool hasEndedTurnState = comps.unitCombatDbRo.GetHasEndedTurnState(localPlayerUnitHandle);
            comps.movement.IsCombatMovementAllowed =
                !comps.movement.IsMovementLocked &&
                comps.movement.InCombat &&
                comps.movement.IsPlayerTurn &&
                !hasEndedTurnState;
            // The radius display follows the permission only on a change. If the permission stays
            // false, an earlier DisplayMovementRadiusEarly setting survives, and when it drops
            // from true to false the radius is hidden.
            if (comps.movement.IsCombatMovementAllowed != previousMovementAllowed)
            {
                comps.movement.DisplayMovementRadius = comps.movement.IsCombatMovementAllowed;
            }
        }

        static void UpdateCheckWaitingForUI(Components comps)
        {
            // The discarded out value is not needed; only whether the loading screen is open and
            // visible matters.
            comps.movement.IsWaitingForUI = comps.screenSys.IsScreenOpenAndVisible(ScreenName.Loading, out _);
        }

        static void UpdateMoveRadiusViewers(Components comps)
        {
            // Every friendly unit with a local-player viewer is updated each frame, so the radius
            // is shown or hidden every frame and not only when flags change.
            var playerTeamUnits = comps.unitCombatDbRo.GetUnitsOnTeam(Team.Friendly);
            foreach (var unitHandle in playerTeamUnits)
            {
                if (comps.viewers.TryGetViewer(unitHandle, out IDataViewerUnitLocalPlayer viewer))
                {
                    var combatZoneHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(unitHandle);
                    // Shown only while the unit belongs to a combat zone, the display flag is on
                    // and no cinematic plays; otherwise the else branch hides it.
                    if (combatZoneHandle.IsValid &&
                        comps.movement.DisplayMovementRadius &&
                        !comps.movement.CinematicIsPlaying)
                    {
                        // XZ keeps the two horizontal components of the viewer's world position
                        // for the flat radius display.
                        var viewerPosition = viewer.GetEntityWorldPosition().XZ;
                        var lastWorldPositionInCombat = comps.unitCombatDbRo.GetLastWorldPositionInCombat(unitHandle);
                        // The second output of the radius calculation is discarded; moveRadius is
                        // fixed-point and converted to float only when passed to the viewer.
                        WorldEngineHelper.CalculateMaxMovementRadiusForPlayer(unitHandle, comps.unitCombatDbRo, out Fix moveRadius, out _);
                        var combatOriginPos = comps.worldBoardDbRo.GetEntityPosition(combatZoneHandle);

                        bool isGodModeEnabled = comps.unitCombatDbRo.GetGodModeEnabled(unitHandle);
                        // Holding DisplayFullInfo is passed through each frame, so the viewer sees
                        // it change as soon as the input changes.
                        bool isFullInfoOverride = comps.input.HasInput(GameInputName.DisplayFullInfo);
                        viewer.SetUnitMovementRadiusVisible(true, lastWorldPositionInCombat, viewerPosition, moveRadius.ToFloat(), combatOriginPos, isGodModeEnabled, isFullInfoOverride);
                    }
                    else
                    {
                        // When hiding, the positions and radius arguments are fixed values,
                        // because only the visibility flag is meant to take effect.
                        viewer.SetUnitMovementRadiusVisible(false, new FixVec2(), new FixVec2(), setMaxMoveRadius: 1.0f, new FixVec2());
                    }
                }
            }
        }

        /// <summary>
        /// Walks every combat zone, each totem in it, each unit in the same zone and each aura of
        /// the totem. It compares the current state with PreviousIsAuraApplied and adds an enter or
        /// exit event only on a transition.
        /// </summary>
        static void UpdateTotemProximityEvents(Components comps)
        {
            var combatZoneDb = comps.combatZoneDbRo;
            var totemDb = comps.totemDbRo;
            var worldBoardDb = comps.worldBoardDbRo;
            var unitCombatDb = comps.unitCombatDbRo;
            var scriptableObjectDb = comps.scriptableObjectDbRo;
            var statusEffectDb = comps.statusEffectDbRo;
            var assetLibrary = comps.assetLibrary;
            var combatZones = combatZoneDb.GetCombatZones();
            foreach (var combatZoneHandle in combatZones)
            {
                var totemHandlesInCombatZone = totemDb.GetTotemsInCombatZone(combatZoneHandle);
                foreach (var totemHandle in totemHandlesInCombatZone)
                {
                    var totemPosition = worldBoardDb.GetEntityPosition(totemHandle);
                    // A totem without a data guid, or whose guid has no TotemData asset, is logged
                    // and skipped, and its aura entries keep their previous values.
                    if (!totemDb.TryGetTotemDataGuid(totemHandle, out string totemSODataId) || !assetLibrary.TryGetData<Ares.SharedSOs.TotemData>(totemSODataId, out var totemSOData))
                    {
                        Log.Error(LogGroups.Gameplay, $"Failed to get totem data for totem while updating totem aura proximity: {totemHandle}");
                        continue;
                    }
                    // Team alignment depends on the creator, so a totem with no creator is logged
                    // and skipped.
                    if (!totemDb.TryGetCreatorUnitHandle(totemHandle, out var creatorUnitHandle))
                    {
                        Log.Error(LogGroups.Gameplay, $"Failed to get creator unit for totem while updating totem aura proximity: {totemHandle}");
                        continue;
                    }
                    // A creator with no unit-combat entry is skipped silently, without logging.
                    if (!unitCombatDb.GetHasEntity(creatorUnitHandle))
                    {
                        continue;
                    }
                    // The creator's team stands in for the totem's team when each aura's alignment
                    // is matched.
                    var totemTeam = unitCombatDb.GetTeam(creatorUnitHandle);
                    var unitHandlesInCombatZone = unitCombatDb.GetUnitsInCombatZone(combatZoneHandle);
                    foreach (var unitHandle in unitHandlesInCombatZone)
                    {
                        if (!scriptableObjectDb.TryGetGuid(unitHandle, out var unitSODataId) || !assetLibrary.TryGetData<Ares.SharedSOs.UnitData>(unitSODataId, out var unitSOData))
                        {
                            Log.Error(LogGroups.Gameplay, $"Failed to get unit data for unit {unitHandle} while updating totem aura proximity: {totemHandle}");
                            continue;
                        }
                        var unitPosition = worldBoardDb.GetEntityPosition(unitHandle);
                        var unitTeam = unitCombatDb.GetTeam(unitHandle);
                        var unitTargetingRadius = unitSOData.GetTargetingRadius();
                        // The unit's targeting radius is subtracted from the center distance, so
                        // units touching the aura edge count. For example, distance 5, targeting
                        // radius 1 and aura range 4 gives 5 - 1 = 4 <= 4, so the unit is near.
                        var isUnitNearTotem = (unitPosition - totemPosition).GetMagnitude() - unitTargetingRadius <= totemSOData.AuraRange;
                        foreach (var totemAuraSOData in totemSOData.Auras)
                        {
                            var auraTeam = totemAuraSOData.TeamAlignment;
                            // TeamAlignment is treated as a bit mask. If it shares no bits with
                            // the alignment between the totem's team and the unit's team, the aura
                            // does not apply to this unit, and its entry is neither read nor
                            // written.
                            if ((auraTeam & TeamAlignmentHelper.GetTeamAlignment(totemTeam, unitTeam)) == 0)
                            {
                                continue;
                            }
                            var unitTotemAuraHandles = State.GetUnitTotemAuraCombo(unitHandle, totemHandle, totemAuraSOData.Guid);
                            var unlocked = TotemHelper.IsAuraUnlocked(statusEffectDb, creatorUnitHandle, totemAuraSOData);
                            // A missing entry counts as not applied, so a new combination behaves
                            // like one that was previously out of range.
                            bool wasUnitInPreviousApplied = comps.movement.PreviousIsAuraApplied.TryGetValue(unitTotemAuraHandles, out bool isPreviousApplied) && isPreviousApplied;
                            bool isAuraApplied = wasUnitInPreviousApplied;
                            // Enter fires only on a transition into unlocked-and-near. Exit fires
                            // when a previously applied aura becomes locked or the unit leaves
                            // range. If nothing changes, the previous value is kept and no event
                            // is raised.
                            if (!wasUnitInPreviousApplied && unlocked && isUnitNearTotem)
                            {
                                comps.events.AddEvent(EventOnUnitEnterTotemAuraRange.Create(unitHandle, totemHandle, totemAuraSOData));
                                isAuraApplied = true;
                            }
                            else if (wasUnitInPreviousApplied && (!unlocked || !isUnitNearTotem))
                            {
                                comps.events.AddEvent(EventOnUnitExitTotemAuraRange.Create(unitHandle, totemHandle, totemAuraSOData));
                                isAuraApplied = false;
                            }
                            // Written back each frame, including unchanged values, so the next
                            // frame compares against this frame's result.
                            comps.movement.PreviousIsAuraApplied[unitTotemAuraHandles] = isAuraApplied;
                        }
                    }
                }
            }
        }
    }
}
