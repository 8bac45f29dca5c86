/*
 * Tracks which gamepad input context is active (no gamepad, gameplay, world ping or UI) and keeps
 * a stack of navigable UI layers, each with one focused region, so gamepad buttons reach the right
 * target. Event handlers change that state: they push layers through AddLayer, pop them on removal
 * events, clear the stack on stage changes and seed the bottom-HUD cursor when swap screens open.
 * Each Update first drains those events and then routes this frame's gamepad input through a chain
 * of early returns. The chain checks, in order, a device change, a pending transition, the radial
 * menu, HUD select, back, world ping and shoulder-button HUD navigation. SetMode and
 * UpdateEventSystemSelectable keep the mode consistent with the stack and move the UI selection to
 * the focused screen's first selectable. Other systems read the shared State through its IReadonly
 * view.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix {
    /// <summary>
    /// The system's work happens through Components, which carries the cached references, the
    /// shared State and the player handles that every handler and Update receive.
    /// </summary>
    public sealed class GamepadUIContextSystem : EcsSystem<GamepadUIContextSystem.Components> {
        /// <summary>
        /// Holds references taken from the application state once in Init, so handlers use these
        /// fields instead of going back through the app state each time.
        /// </summary>
        public sealed class Components : EcsComponents {
            public AssetLibrary assetLibrary;
            public InputSystem.State input;
            public ScreenSystem.State screens;
            public State state;
            public EventSystemState events;
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            public TargetingSystem.State.IReadonly targetingRo;
            public WorldState.IReadonly worldStateRo;
            public AbilityDB.IReadonly abilityDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldBoardDB.IReadonly predictedWorldBoardDbRo;
            public WorldState.IReadonly predictedWorldStateRo;
            public CreateUnityEntitiesSystem.State.IReadonly entitiesRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;

            /// <summary>
            /// Starts invalid and is replaced in Init by the local entity handle from the network
            /// view; world-ping and bottom-HUD logic return early while it is invalid.
            /// </summary>
            public EntityHandle playerEntityHandle = EntityHandle.InvalidEntity;
            /// <summary>
            /// Records the enemy whose overhead UI was entered from world ping, so
            /// StopOverheadNavigation can send the unhover event for that same entity.
            /// </summary>
            public EntityHandle pingSelectionEntityHandle = EntityHandle.InvalidEntity;

            public override void Init(ClientApplicationState appState, GameState gameState) {
                // Initialize all the references held by this Component so they don't have to keep accessing properties of ClientApplicationState
                assetLibrary = appState.AssetLibrary;
                input = appState.Input;
                screens = appState.Screens;
                state = appState.GamepadUIContextSystem;
                events = appState.EventSystemState;
                resourcesRo = appState.ResourceRegistry;
                targetingRo = appState.GetTargetingRo();
                // The player handle is read once here and is not refreshed anywhere else in this
                // system.
                playerEntityHandle = appState.GetNetworkRo().LocalEntityHandle;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();

                // These assignments overwrite the ability, character class and inventory views set
                // just above with views from a second GetWorldStateRo call.
                var dbReadonlyState = appState.WorldClient.GetWorldStateRo();
                abilityDbRo = dbReadonlyState.GetAbilityDBRo();
                characterClassDbRo = dbReadonlyState.GetCharacterClassDBRo();

                // The predicted world state is a separate view from the one above, and the world
                // board view is taken from the predicted state.
                predictedWorldStateRo = appState.WorldClient.GetPredictedWorldStateRo();
                predictedWorldBoardDbRo = predictedWorldStateRo.GetWorldBoardDBRo();

                inventoryDbRo = dbReadonlyState.GetInventoryDBRo();
                entitiesRo = appState.UnityEntities;
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            /// <summary>
            /// Only the world-state-derived views are cleared here; the app-state references and
            /// handles keep their values until Init assigns them again.
            /// </summary>
            public override void Deinit() {
                worldStateRo = null;
                abilityDbRo = null;
                characterClassDbRo = null;
                inventoryDbRo = null;
                unitCombatDbRo = null;
                abilityDbRo = null;
                characterClassDbRo = null;
                predictedWorldStateRo = null;
                predictedWorldBoardDbRo = null;
                inventoryDbRo = null;
            }
        }

        public const float NavigationDeadzone = 0.25f;

        /// <summary>
        /// One entry on the layer stack: a fixed region map plus the location of the region that
        /// currently has focus. TryReturnToCenterElement changes the focus location in place.
        /// </summary>
        public sealed class CurrentLayerData {
            public readonly GamepadUILayerRegions layerRegions;

            public GamepadUILayerLocation currentElementLocation;

            public CurrentLayerData(
                GamepadUILayerRegions setLayerRegions,
                GamepadUILayerLocation setCurrentElementLocation
            ) {
                layerRegions = setLayerRegions;
                currentElementLocation = setCurrentElementLocation;
            }

            /// <summary>
            /// The screen comes from the region element and the live screen state, so the same
            /// location can resolve to different screens as screens open and close.
            /// </summary>
            public ScreenName GetScreenNameForLocation(GamepadUILayerLocation location, ScreenSystem.State screenState) {
                return layerRegions.GetElementAtLocation(location)
                    .GetActiveScreenName(screenState);
            }
        }

        /// <summary>
        /// Shared mutable state for this system; other systems get the IReadonly view, which
        /// exposes the mode, the top layer, the bottom-HUD location and the overhead flag.
        /// </summary>
        public sealed class State : State.IReadonly {
            public interface IReadonly {
                Mode Mode { get; }
                CurrentLayerData TopGamepadLayerData { get; }
                BottomHudLocation GetCurrentBottomHudLocation(ScreenSystem.State screens);
                bool IsNavigatingOverheads { get; }
            }

            /// <summary>
            /// Handlers registered in Initialize are invoked from HandleEvents at the start of
            /// Update, receiving the Components passed there.
            /// </summary>
            public readonly EventHandlers<Components> eventHandlers = new EventHandlers<Components>(
                SystemId.GamepadUIContextSystem,
                true,
                LogGroups.Engine,
                "GamepadUIContextSystem"
            );

            /// <summary>
            /// The top entry is the active layer, but only while the mode is UI. AddLayer pushes
            /// entries, the layer-removed handler and StopOverheadNavigation pop them, and
            /// transitions and SetMode clear the stack.
            /// </summary>
            public readonly Stack<CurrentLayerData> gamepadUILayerStack = new Stack<CurrentLayerData>();
            /// <summary>
            /// Null until the resource handler stores it; while it is null, default-layer requests
            /// are ignored and IsCenterScreenAvailable reports false.
            /// </summary>
            public GamepadUILayerData defaultGamepadUILayerData;

            /// <summary>
            /// The enum default is NoGamepad (value 0), and SetMode is the only place that assigns
            /// this field.
            /// </summary>
            private Mode mode;
            public Mode Mode => mode;

            /// <summary>
            /// Cursor for shoulder-button navigation along the bottom HUD;
            /// GetCurrentBottomHudLocation only exposes it when the mode allows.
            /// </summary>
            public BottomHudLocation lastBottomHudLocation;

            public bool IsNavigatingOverheads { get; set; }
            /// <summary>
            /// The enemy whose overhead UI is being navigated; the unit-death handler compares
            /// against it to end the ping.
            /// </summary>
            public EntityHandle? OverheadNavigationEntityHandle { get; set; }

            /// <summary>
            /// False whenever there is no top layer, which includes every mode other than UI,
            /// because the null-propagated comparison against DefaultHUD then fails.
            /// </summary>
            public bool IsTopLayerDefaultLayer =>
                TopGamepadLayerData?.layerRegions.GamepadUILayerType == GamepadUILayerType.DefaultHUD;

            public EntityHandle LastPingedSelectedEntityHandle { get; set; } = EntityHandle.InvalidEntity;

            public EntityType LastPingedEntityType { get; set; }
            /// <summary>
            /// Set by the wait-for-transition event. While it is true, Update consumes all input
            /// and the bottom-HUD location reads as NONE. Adding or popping a layer clears it.
            /// </summary>
            public bool WaitForTransition { get; set; }

            /// <summary>
            /// Gives NONE unless the mode is Gameplay, or the mode is UI with the Swap screen
            /// focused, and always gives NONE while waiting for a transition. For example,
            /// WorldPing gives NONE, while UI with Swap focused and no pending transition gives
            /// lastBottomHudLocation. Only Swap counts here, whereas SetMode also treats
            /// UpgradeDraft and SeaBreach as swap-type screens.
            /// </summary>
            public BottomHudLocation GetCurrentBottomHudLocation(ScreenSystem.State screens) {
                bool isInSwapScreen = mode == Mode.UI
                                   && TopGamepadLayerData?.layerRegions.GetElementAtLocation(
                                           TopGamepadLayerData.currentElementLocation
                                       )
                                       .GetActiveScreenName(screens) == ScreenName.Swap;
                if ((mode != Mode.Gameplay && !isInSwapScreen) || WaitForTransition) {
                    return BottomHudLocation.NONE;
                }

                return lastBottomHudLocation;
            }

            /// <summary>
            /// Returns null outside UI mode even when the stack holds entries; in Gameplay with one
            /// layer pushed, this returns null.
            /// </summary>
            public CurrentLayerData TopGamepadLayerData {
                get {
                    if (mode == Mode.UI && gamepadUILayerStack.TryPeek(out var topLayerData)) {
                        return topLayerData;
                    }

                    return null;
                }
            }
            
            public void StopWorldPing(Components comps) {
                // This does nothing outside WorldPing and overhead navigation, so it can be called
                // from turn-phase and unit-death handlers without checking first.
                if (comps.state.Mode != Mode.WorldPing && !comps.state.IsNavigatingOverheads) {
                    return;
                }

                // Overhead navigation is torn down first, which pops the top layer and sends its
                // own stop and unhover events.
                if (comps.state.IsNavigatingOverheads) {
                    comps.state.StopOverheadNavigation(comps);
                }

                // The stored ping target gets matching unavailable and unhover events and is then
                // reset to invalid and None, so a second call sends nothing for it.
                if (comps.state.LastPingedSelectedEntityHandle != EntityHandle.InvalidEntity) {
                    comps.events.AddEvent(
                        EventOnProximityInteractUnavailable.Create(
                            comps.playerEntityHandle,
                            comps.state.LastPingedSelectedEntityHandle
                        )
                    );

                    comps.events.AddEvent(EventInputHoverEntity.Create(
                        comps.playerEntityHandle,
                        comps.state.LastPingedSelectedEntityHandle,
                        comps.state.LastPingedEntityType,
                        false
                    ));

                    comps.state.LastPingedSelectedEntityHandle = EntityHandle.InvalidEntity;
                    comps.state.LastPingedEntityType = EntityType.None;
                }

                // If the mode is UI at this point and a swap-type screen is focused on the
                // remaining top layer, SetMode keeps UI instead of Gameplay.
                comps.state.SetMode(Mode.Gameplay, comps);
                // This system's own handler for this event only changes mode while still in
                // WorldPing, which the SetMode call above has already left.
                comps.events.AddEvent(EventStopGamepadWorldPing.Create());
            }
            
            public void StopOverheadNavigation(Components comps) {
                // Clears the flag, the UI selection and the top layer without checking which layer
                // is on top; an empty stack is skipped, and only a pop clears WaitForTransition.
                comps.state.IsNavigatingOverheads = false;

                NavigationHelper.ClearNavigationSelectable();

                if (comps.state.gamepadUILayerStack.Count > 0) {
                    comps.state.gamepadUILayerStack.Pop();
                    comps.state.WaitForTransition = false;
                }

                comps.events.AddEvent(EventStopGamepadPingOverheadSelection.Create());

                // The unhover targets pingSelectionEntityHandle, set when navigation started,
                // rather than OverheadNavigationEntityHandle.
                comps.events.AddEvent(EventInputHoverEntity.Create(
                    comps.playerEntityHandle,
                    comps.pingSelectionEntityHandle,
                    EntityType.Unit,
                    false
                ));
                // Reset to InvalidEntity rather than null, so later unit-death comparisons do not
                // match a living unit.
                comps.state.OverheadNavigationEntityHandle = EntityHandle.InvalidEntity;
            }

            public void SetMode(Mode setMode, Components comps) {
                // The focused screen is read before the mode changes; isInSwapScreen is only true
                // when the current mode is UI and the focused screen is Swap, UpgradeDraft or
                // SeaBreach.
                CurrentLayerData layerData = comps.state.TopGamepadLayerData;
                ScreenName? topScreenName = layerData?.layerRegions.GetElementAtLocation(
                        layerData.currentElementLocation
                    )
                    .GetActiveScreenName(comps.screens);
                bool isInSwapScreen = comps.state.Mode == Mode.UI &&
                                      (topScreenName == ScreenName.Swap ||
                                       topScreenName == ScreenName.UpgradeDraft ||
                                       topScreenName == ScreenName.SeaBreach);
                
                // StopWorldPing calls SetMode(Gameplay) re-entrantly, so mode is Gameplay when
                // control returns. The default-layer check below then sees no top layer, and mode
                // ends as NoGamepad.
                if (setMode == Mode.NoGamepad && mode == Mode.WorldPing) {
                    comps.state.StopWorldPing(comps);
                    comps.events.AddEvent(EventStopGamepadWorldPing.Create());
                }

                // Losing the gamepad clears the whole stack only when the default HUD layer is on
                // top and no swap-type screen is focused; otherwise the layers stay stacked.
                if (setMode == Mode.NoGamepad && IsTopLayerDefaultLayer && !isInSwapScreen) {
                    gamepadUILayerStack.Clear();
                }
                else if (setMode == Mode.Gameplay && isInSwapScreen) {
                    setMode = Mode.UI;
                }

                mode = setMode;
            }
        }

        /// <summary>
        /// NoGamepad is 0, so a fresh State starts in NoGamepad until Update syncs the mode with
        /// the input device.
        /// </summary>
        public enum Mode {
            NoGamepad = 0,
            Gameplay = 1,
            WorldPing = 2,
            UI = 3,
            ALL = 4,
        }

        /// <summary>
        /// Layer lifecycle, resource, ping-stop and default-layer events get dedicated handlers.
        /// Card and Feedback opens and vestige or trinket hovers push single-screen layers. Their
        /// close and unhover events, and the upgrade-draft and sea-breach closes, re-emit a generic
        /// layer-removed event.
        /// </summary>
        public override void Initialize(Components comps) {
            comps.state.eventHandlers.Subscribe<EventGamepadUILayerAdded>(
                comps.events,
                HandleEventGamepadUILayerAdded
            );
            comps.state.eventHandlers.Subscribe<EventGamepadUILayerRemoved>(
                comps.events,
                HandleGamepadUILayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventGamepadUILayerWaitForTransition>(
                comps.events,
                HandleEventGamepadUILayerWaitForTransition
            );

            comps.state.eventHandlers.Subscribe<EventResourceRegistered>(
                comps.events,
                HandleEventResourceRegistered
            );
            comps.state.eventHandlers.Subscribe<EventStopGamepadWorldPing>(
                comps.events,
                HandleEventStopGamepadWorldPing
            );

            comps.state.eventHandlers.Subscribe<EventGamepadRequestDefaultLayerAdded>(
                comps.events,
                HandleEventGamepadRequestDefaultLayerAdded
            );
            // The lambdas ignore the event and wasQueued arguments; only the Components argument
            // is used to build the layer.
            comps.state.eventHandlers.Subscribe<EventOpenCardScreen>(
                comps.events,
                (_, _, c) => CreateGamepadLayer(ScreenName.Card, c)
            );

            comps.state.eventHandlers.Subscribe<EventHoverVestige>(
                comps.events,
                (_, _, d) => CreateGamepadLayer(ScreenName.Card, d)
            );
            comps.state.eventHandlers.Subscribe<EventHoverTrinket>(
                comps.events,
                (_, _, e) => CreateGamepadLayer(ScreenName.Card, e)
            );
            comps.state.eventHandlers.Subscribe<EventOpenFeedbackScreen>(
                comps.events,
                (_, _, f) => CreateGamepadLayer(ScreenName.Feedback, f)
            );

            // These close events only enqueue EventGamepadUILayerRemoved, so the actual pop
            // happens when HandleGamepadUILayerRemoved processes that queued event.
            comps.state.eventHandlers.Subscribe<EventCloseCardScreen>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventUnhoverVestige>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventUnhoverTrinket>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventCloseFeedbackScreen>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventCloseUpgradeDraftScreen>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventCloseSeaBreachScreen>(
                comps.events,
                HandleGenericEventGamepadLayerRemoved
            );
            comps.state.eventHandlers.Subscribe<EventOpenSwapScreen>(
                comps.events,
                HandleSwapScreenOpened
            );

            comps.state.eventHandlers.Subscribe<EventOnUnitDied>(comps.events, HandleEventUnitDied);
            comps.state.eventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(
                comps.events,
                HandleEventOnTurnPhaseAdvanced
            );
            comps.state.eventHandlers.Subscribe<EventOnVestigeModificationStarted>(
                comps.events,
                HandleEventOnVestigeModificationStarted
            );

            comps.state.eventHandlers.Subscribe<EventOnStageChanged>(
                comps.events,
                HandleEventOnStageChanged
            );
        }

        /// <summary>
        /// Removes every subscription, including the resource subscription if it is still active.
        /// </summary>
        public override void Deinitialize(Components comps) {
            comps.state.eventHandlers.UnsubscribeAll(comps.events);
        }

        public override void Update(Components comps, GameState gameState) {
            // Events are drained first so the layer stack and mode already reflect this frame's
            // changes before any input is read.
            comps.state.eventHandlers.HandleEvents(comps.events, comps);

            using UsingGenericPoolObject<InputSignal> inputSignalObj = InputSignal.GetFromPool(out var inputSignal);

            // Compares whether the mode implies a gamepad with what the input system reports. For
            // example, mode Gameplay with IsUsingGamepad false gives true != false, so the mode
            // resyncs to NoGamepad. A device switch spends the whole frame on this resync.
            if (comps.state.Mode != Mode.NoGamepad != comps.input.IsUsingGamepad) {
                comps.state.SetMode(comps.input.IsUsingGamepad ? Mode.Gameplay : Mode.NoGamepad, comps);
                if (comps.input.IsUsingGamepad) {
                    // On switching to gamepad, this moves into UI if layers are stacked and
                    // selects the focused screen's first selectable.
                    UpdateEventSystemSelectable(comps);
                }
                else {
                    NavigationHelper.ClearNavigationSelectable();
                }

                return;
            }

            // During a transition, every input is consumed so nothing acts on presses made
            // mid-transition.
            if (comps.state.WaitForTransition) {
                comps.input.ConsumeAllInputs();
                return;
            }

            // A radial-menu press ends this frame's processing in any mode, but only Gameplay
            // opens the menu and consumes the input.
            if (comps.input.TryGetHasInput(GameInputName.RadialMenu, inputSignal)) {
                if (comps.state.Mode == Mode.Gameplay) {
                    comps.events.AddEvent(EventOpenRadialMenuScreen.Create());
                    comps.input.ConsumeInput(GameInputName.RadialMenu);
                }

                return;
            }

            var topLayerData = comps.state.TopGamepadLayerData;

            bool isDefaultHUDLayer = comps.state.Mode == Mode.UI && comps.state.IsTopLayerDefaultLayer;
            // True when there is no top layer or the focused region is anything but Center; the
            // back button uses it to decide whether to jump back to Center.
            bool isCenterScreenTopScreen = topLayerData == null ||
                                           topLayerData.currentElementLocation != GamepadUILayerLocation.Center;
            if (comps.input.TryGetHasInput(GameInputName.SelectHUD, inputSignal)) {
                // While the tutorial display is active, HUD select does nothing and its input
                // stays unconsumed.
                if (comps.screens.IsScreenOpenAndVisible(ScreenName.Tutorial, out var tutorialScreen)) {
                    if (tutorialScreen?.GetVisual() is TutorialScreenVisual screenVisual
                        && screenVisual.IsDisplayActive()) {
                        return;
                    }
                }

                if (comps.state.Mode == Mode.Gameplay || isDefaultHUDLayer) {
                    // From the default HUD, that layer is first removed through the queued event
                    // and selection is cleared before the inspect screen is requested.
                    if (isDefaultHUDLayer) {
                        NavigationHelper.ClearNavigationSelectable();
                        comps.events.AddEvent(EventUnhoverUI.Create());
                        comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
                    }
                    
                    // The focused region's index, or -1 when there is no top layer (for example in
                    // Gameplay), is cast to GamepadUILayerLocation for the event.
                    int existingLayerLocation = topLayerData != null
                        ? (int)topLayerData.currentElementLocation
                        : -1;
                    
                    comps.events.AddEvent(
                        EventOpenHudInspectScreen.Create((GamepadUILayerLocation)existingLayerLocation)
                    );
                    comps.input.ConsumeInput(GameInputName.SelectHUD);
                }

                return;
            }

            if (comps.input.TryGetHasInput(GameInputName.BGeneric, inputSignal)) {
                // On the default HUD with focus away from Center, back tries to refocus Center; if
                // Center has no screen or selectable, the layer is removed instead.
                if (isDefaultHUDLayer && isCenterScreenTopScreen) {
                    if (!TryReturnToCenterElement(comps)) {
                        comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
                    }

                    comps.input.ConsumeInput(GameInputName.BGeneric);
                    return;
                }

                // In Gameplay, back opens the default layer focused on Center only when its center
                // screen has a selectable. Otherwise the B input stays unconsumed for world-ping
                // handling, which also reads it.
                if (comps.state.Mode == Mode.Gameplay && IsCenterScreenAvailable(comps)) {
                    comps.events.AddEvent(EventGamepadRequestDefaultLayerAdded.Create(GamepadUILayerLocation.Center));
                    comps.input.ConsumeInput(GameInputName.BGeneric);
                    return;
                }
            }

            // World-ping handling consumes its own inputs; when it acted, shoulder-button
            // navigation is skipped this frame.
            if (UpdateWorldPingBehavior(comps, inputSignal)) {
                return;
            }

            // Only the Swap screen enables shoulder navigation in UI mode here.
            bool isInSwapScreen = comps.state.Mode == Mode.UI &&
                                  topLayerData?.layerRegions.GetElementAtLocation(
                                      topLayerData.currentElementLocation
                                  ).GetActiveScreenName(comps.screens) == ScreenName.Swap;
            if (comps.state.Mode == Mode.Gameplay || isInSwapScreen) {
                // LB is checked first, so when both are pressed only LB is consumed and RB is
                // never queried; InputName then shows which one matched.
                if (comps.input.TryGetConsumeInput(GameInputName.LBGeneric, inputSignal) ||
                    comps.input.TryGetConsumeInput(GameInputName.RBGeneric, inputSignal)) {
                    UpdateBottomHudNavigation(
                        comps,
                        inputSignal.InputName == GameInputName.LBGeneric,
                        isInSwapScreen
                    );
                }
            }
        }

        private bool UpdateWorldPingBehavior(Components comps, InputSignal inputSignal) {
            // Returns true only when it acted on ping input. With no player entity, or in combat
            // while targeting-begin is locked, it does nothing and returns false.
            if (comps.playerEntityHandle.IsInvalid) {
                return false;
            }

            // Missing combat information counts as not in combat.
            var inCombat = comps.clientUnitStateRo.TryGetUnitIsInCombat(comps.playerEntityHandle, out bool val)
                           && val;
            if (inCombat && comps.targetingRo.GetIsTargetingBeginLocked()) {
                return false;
            }
            
            bool inputHandled = false;
            // Back during overhead navigation returns to plain world ping rather than leaving it,
            // and re-announces the previously pinged entity as interactable.
            if (comps.state.IsNavigatingOverheads && comps.input.TryGetConsumeInput(GameInputName.BGeneric, inputSignal)) {
                comps.state.StopOverheadNavigation(comps);
                comps.state.SetMode(Mode.WorldPing, comps);
                if (comps.state.LastPingedSelectedEntityHandle != EntityHandle.InvalidEntity) {
                    comps.events.AddEvent(
                        EventOnProximityInteractAvailable.Create(
                            comps.playerEntityHandle,
                            comps.state.LastPingedSelectedEntityHandle,
                            comps.targetingRo.GetPingedEntityType(),
                            true,
                            comps.targetingRo.GetPingedEntityTeam() == Team.Enemy
                        )
                    );
                }

                return true;
            }

            if (comps.state.Mode == Mode.WorldPing) {
                // Each frame in WorldPing, the pinged entity is compared with the last one seen,
                // and events are sent only on change.
                EntityHandle pingedEntityHandle = comps.targetingRo.GetPingedEntityHandle();
                if (pingedEntityHandle != comps.state.LastPingedSelectedEntityHandle) {
                    EntityType pingedEntityType = comps.targetingRo.GetPingedEntityType();
                    // A new valid target other than the player gets available and hover events. An
                    // invalid target gets unavailable and unhover events for the previous entity.
                    // Pinging the player sends nothing but is still recorded below.
                    if (pingedEntityHandle.IsValid && pingedEntityHandle != comps.playerEntityHandle) {
                        comps.events.AddEvent(
                            EventOnProximityInteractAvailable.Create(
                                comps.playerEntityHandle,
                                pingedEntityHandle,
                                pingedEntityType,
                                true,
                                comps.targetingRo.GetPingedEntityTeam() == Team.Enemy
                            )
                        );
                        comps.events.AddEvent(EventInputHoverEntity.Create(
                            comps.playerEntityHandle,
                            pingedEntityHandle,
                            pingedEntityType,
                            true
                        ));
                    }
                    else if (pingedEntityHandle.IsInvalid) {
                        comps.events.AddEvent(
                            EventOnProximityInteractUnavailable.Create(
                                comps.playerEntityHandle,
                                comps.state.LastPingedSelectedEntityHandle
                            )
                        );
                        comps.events.AddEvent(EventInputHoverEntity.Create(
                            comps.playerEntityHandle,
                            comps.state.LastPingedSelectedEntityHandle,
                            pingedEntityType,
                            false
                        ));
                    }

                    comps.state.LastPingedSelectedEntityHandle = pingedEntityHandle;
                    comps.state.LastPingedEntityType = pingedEntityType;
                }

                // At most one action runs per frame. Back exits ping. A fresh X press on an enemy
                // enters overhead navigation. Ping click pings and exits. A pings and stays. Once
                // a consuming check succeeds, the later inputs are left unconsumed.
                if (comps.input.TryGetConsumeInput(GameInputName.BGeneric, inputSignal)) {
                    comps.state.StopWorldPing(comps);
                    inputHandled = true;
                }

                else if (
                    !comps.state.IsNavigatingOverheads && comps.input.TryGetConsumeInput(
                        GameInputName.XGeneric,
                        inputSignal
                    ) && inputSignal.GetDidPressThisFrame(GameInputName.XGeneric)
                ) {
                    // The X branch never sets inputHandled, so Update goes on to its
                    // shoulder-button checks; those only act in Gameplay or on the Swap screen.
                    Team pingedEntityTeam = comps.targetingRo.GetPingedEntityTeam();
                    if (pingedEntityHandle.IsValid && pingedEntityTeam == Team.Enemy) {
                        // Overhead navigation starts only if the enemy's overhead UI exists and
                        // has a first gamepad selectable; otherwise the consumed X press has no
                        // effect.
                        if (comps.screens.FindScreen(ScreenName.Overhead)?.GetVisual() is OverheadScreenVisual
                            screenVisual
                            && screenVisual.TryFindOverheadUI(pingedEntityHandle, out var ui)
                            && ui.FirstGamepadSelectable != null) {
                            comps.state.IsNavigatingOverheads = true;
                            comps.state.OverheadNavigationEntityHandle = pingedEntityHandle;
                            comps.events.AddEvent(EventInputHoverEntity.Create(
                                comps.playerEntityHandle,
                                pingedEntityHandle,
                                EntityType.Unit,
                                true
                            ));

                            // Stored so StopOverheadNavigation can unhover this entity. The
                            // Overhead layer is pushed when the queued layer-added event is
                            // handled, which moves the mode to UI through
                            // UpdateEventSystemSelectable.
                            comps.pingSelectionEntityHandle = pingedEntityHandle;
                            screenVisual.SetGamepadNavigationEntity(pingedEntityHandle);

                            comps.events.AddEvent(EventGamepadUILayerAdded.Create(ScreenName.Overhead));
                            comps.events.AddEvent(EventStartGamepadPingOverheadSelection.Create());
                        }
                    }
                }

                else if (comps.input.TryGetConsumeInput(GameInputName.PingClickDown, inputSignal)) {
                    Ping(comps, pingedEntityHandle);
                    comps.state.StopWorldPing(comps);
                    inputHandled = true;
                }

                else if (comps.input.TryGetConsumeInput(GameInputName.AGeneric, inputSignal)) {
                    Ping(comps, pingedEntityHandle, false);
                    inputHandled = true;
                }
            }
            else if (comps.state.Mode == Mode.Gameplay && comps.input.TryGetConsumeInput(
                         GameInputName.PingClickDown,
                         inputSignal
                     )) {
                // Any active ability targeting is deactivated before ping mode starts.
                if (comps.targetingRo.GetIsTargeting()) {
                    comps.events.AddEvent(EventAbilityDeactivate.Create(false));
                }

                comps.state.SetMode(Mode.WorldPing, comps);
                comps.events.AddEvent(EventStartGamepadWorldPing.Create());
                inputHandled = true;
            }

            return inputHandled;
        }

        private static void Ping(Components comps, EntityHandle pingedEntityHandle, bool willExitPing = true) {
            // A valid entity gets an entity ping, plus an unavailable event for the last pinged
            // entity when the ping is exiting. An invalid entity gets a world-position ping at the
            // virtual reticle, converted with ToFixVec2.
            if (pingedEntityHandle.IsValid) {
                comps.events.AddEvent(
                    EventInputPingTargetEntity.Create(comps.playerEntityHandle, pingedEntityHandle, true)
                );
                if (willExitPing) {
                    comps.events.AddEvent(
                        EventOnProximityInteractUnavailable.Create(
                            comps.playerEntityHandle,
                            comps.state.LastPingedSelectedEntityHandle
                        )
                    );
                }
            }
            else {
                comps.events.AddEvent(EventInputPingWorldPosition.Create(
                    comps.playerEntityHandle,
                    comps.targetingRo.GetGamepadVirtualReticleWorldPosition()
                        .ToFixVec2(), true
                ));
            }
        }

        private bool TryReturnToCenterElement(Components comps) {
            // Moves the top layer's focus to its Center region when that region has an active
            // screen with a first selectable, then selects it. Returns false with nothing changed
            // otherwise, and the caller then removes the layer.
            CurrentLayerData topLayerData = comps.state.TopGamepadLayerData;
            if (topLayerData == null) {
                return false;
            }

            GamepadUILayerElement layerElement = topLayerData.layerRegions.GetElementAtLocation(
                GamepadUILayerLocation.Center
            );
            ScreenName screenName = layerElement.GetActiveScreenName(comps.screens);

            if (screenName == ScreenName.None) {
                return false;
            }

            if (TryGetFirstSelectable(comps.screens, screenName, out var firstSelectable)) {
                topLayerData.currentElementLocation = layerElement.GamepadUILayerLocation;
                UpdateEventSystemSelectable(comps);
                return true;
            }

            return false;
        }

        private bool IsCenterScreenAvailable(Components comps) {
            // Runs the same Center check against the default layer data without changing any
            // state; it returns false while that data has not been loaded.
            GamepadUILayerData defaultLayerData = comps.state.defaultGamepadUILayerData;
            if(defaultLayerData == null) {
                return false;
            }
            GamepadUILayerElement defaultCenterLayerElement = defaultLayerData.Regions.GetElementAtLocation(
                GamepadUILayerLocation.Center
            );
            ScreenName centerScreenName = defaultCenterLayerElement.GetActiveScreenName(comps.screens);

            if (centerScreenName == ScreenName.None) {
                return false;
            }

            if (TryGetFirstSelectable(comps.screens, centerScreenName, out var firstSelectable)) {
                return true;
            }

            return false;
        }

        // navLeft should be true if navigating with LBGeneric input, false if RBGeneric input
        private void UpdateBottomHudNavigation(Components comps, bool navLeft, bool isInSwapScreen) {
            // Steps the bottom-HUD cursor one slot left or right and keeps stepping until a usable
            // slot is found. If a full cycle finds none, the cursor stays where it was. It does
            // nothing without a player entity.
            if (comps.playerEntityHandle.IsInvalid) {
                return;
            }

            var playerSpecialization = CharacterClassDBHelper.GetCharacterClassType(
                comps.playerEntityHandle,
                comps.characterClassDbRo,
                comps.assetLibrary
            );
            // For this class type the cursor is reset to NONE and no search runs.
            if (playerSpecialization == CharacterClassType.C06_StarterClass) {
                comps.state.lastBottomHudLocation = BottomHudLocation.NONE;
                return;
            }

            bool isTargeting = comps.targetingRo.GetIsTargeting();

            // The search wraps over indices 0 to 16, which is 17 positions. For example, moving
            // left from 0 goes to 16, then 15, and the loop stops after coming back to its start.
            int searchStart = (int)comps.state.lastBottomHudLocation;
            int searchIndex = (int)comps.state.lastBottomHudLocation;
            SwapScreen.SwapScreenType swapType = SwapScreen.SwapScreenType.None;

            // On the Swap screen, the swap type limits which slots count as candidates; None means
            // no restriction.
            if (isInSwapScreen) {
                if (comps.screens.FindScreen(ScreenName.Swap) is SwapScreen screen) {
                    swapType = screen.SwapType;
                }
            }

            do {
                if (navLeft) {
                    searchIndex--;
                    if (searchIndex < 0) {
                        searchIndex = 16;
                    }
                }
                else {
                    searchIndex++;
                    if (searchIndex >= 17) {
                        searchIndex = 0;
                    }
                }

                BottomHudLocation nextLocation = (BottomHudLocation)searchIndex;

                // Ability slots count only outside a swap or in an Ability swap, and only when an
                // ability is in use at that slot index.
                if (BottomHudLocationHelper.IsAbility(nextLocation, out int abilityLocationIndex)) {
                    if (swapType == SwapScreen.SwapScreenType.None ||
                        swapType == SwapScreen.SwapScreenType.Ability) {
                        WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle =
                            comps.abilityDbRo.GetAbilityInUseAtLocationIndex(
                                comps.playerEntityHandle,
                                abilityLocationIndex
                            );
                        if (abilityInUseHandle.IsValid) {
                            break;
                        }
                    }
                }
                else if (BottomHudLocationHelper.IsInventoryItem(nextLocation, out var paperdollLocation)) {
                    // Because && binds tighter than ||, the rule is: any item slot with no swap,
                    // only non-consumable slots in a Vestige swap, and only consumable slots in a
                    // Consumable swap. The paperdoll location must also hold an inventory entry.
                    if (swapType == SwapScreen.SwapScreenType.None ||
                        swapType == SwapScreen.SwapScreenType.Vestige &&
                        !BottomHudLocationHelper.IsConsumable(nextLocation, out _) ||
                        swapType == SwapScreen.SwapScreenType.Consumable &&
                        BottomHudLocationHelper.IsConsumable(nextLocation, out _)) {
                        WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle =
                            comps.inventoryDbRo.GetInventoryStateAtLocation(
                                comps.playerEntityHandle,
                                new InventoryLocation(
                                    InventoryLocationType.Paperdoll,
                                    paperdollLocation.ToLocationIndex()
                                ),
                                false
                            );
                        if (inventoryHandle.IsValid) {
                            break;
                        }
                    }
                }
                else if (swapType == SwapScreen.SwapScreenType.None && nextLocation == BottomHudLocation.ClassPassive) {
                    break;
                }
                else if (swapType == SwapScreen.SwapScreenType.None &&
                         nextLocation == BottomHudLocation.EndTurnButton) {
                    EntityHandle combatZoneHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(
                        comps.playerEntityHandle
                    );
                    if (combatZoneHandle.IsValid) {
                        break;
                    }
                }
                else if (swapType == SwapScreen.SwapScreenType.None && nextLocation == BottomHudLocation.Trinket) {
                    // The pooled list is disposed at the end of each iteration that reaches this
                    // branch.
                    using var trinkets = GenericPools.GetList<TrinketData>(out var allTrinkets);
                    bool hasTrinkets = TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(
                        comps.playerEntityHandle,
                        allTrinkets,
                        comps.worldStateRo,
                        comps.assetLibrary
                    );
                    if (hasTrinkets && allTrinkets.FirstOrDefault() != null) {
                        break;
                    }
                }
            } while (searchIndex != searchStart);

            // When no slot qualifies, searchIndex has returned to searchStart, so this writes back
            // the same location.
            comps.state.lastBottomHudLocation = (BottomHudLocation)searchIndex;

            // Moving the HUD cursor while targeting asks for the targeting to be cleared.
            if (isTargeting) {
                comps.events.AddEvent(EventGamepadRequestTargetingCleared.Create());
            }
        }

        private bool TryGetFirstSelectable(
            ScreenSystem.State screenRo,
            ScreenName screenName,
            out Selectable firstSelectable
        ) {
            // Returns false, leaving firstSelectable null, when the screen is not found, has no
            // visual, or has no first gamepad selectable.
            firstSelectable = null;
            if (screenRo.FindScreen(screenName) is IScreen screen) {
                var screenVisual = screen.GetVisualRo();
                if (screenVisual != null) {
                    firstSelectable = screenVisual.FirstGamepadSelectable;
                    return firstSelectable != null;
                }
            }

            return false;
        }

        private void UpdateEventSystemSelectable(Components comps) {
            // First reconciles the mode with the stack: Gameplay, or overhead navigation in
            // WorldPing, switches to UI when layers exist, and UI with an empty stack switches to
            // Gameplay. Then, in UI, it selects the focused screen's first selectable and logs the
            // region.
            if (comps.state.Mode == Mode.WorldPing && comps.state.IsNavigatingOverheads ||
                comps.state.Mode == Mode.Gameplay) {
                if (comps.state.gamepadUILayerStack.Count > 0) {
                    comps.state.SetMode(Mode.UI, comps);
                }
            }
            else if (comps.state.Mode == Mode.UI && comps.state.gamepadUILayerStack.Count <= 0) {
                comps.state.SetMode(Mode.Gameplay, comps);
            }

            if (comps.state.Mode == Mode.UI) {
                var layerData = comps.state.TopGamepadLayerData;
                if (layerData != null) {
                    ScreenName screenName = layerData.layerRegions.GetElementAtLocation(layerData.currentElementLocation)
                        .GetActiveScreenName(comps.screens);
                    if (TryGetFirstSelectable(comps.screens, screenName, out var firstSelectable)) {
                        if (firstSelectable != null) {
                            // If no selectable is found, the current selection is left unchanged;
                            // callers clear it beforehand where needed.
                            NavigationHelper.SetNavigationSelectable(firstSelectable);
                            Log.Info(
                                LogGroups.Gameflow,
                                $"Gamepad region updated: {layerData.currentElementLocation} - {screenName}"
                            );
                        }
                    }
                }
            }
        }

        private void AddLayer(
            GamepadUILayerRegions gamepadUILayerRegions,
            GamepadUILayerLocation initialLayer,
            Components comps
        ) {
            // Pushes the layer focused on the first default location whose screen has a
            // selectable, or on the requested location only when one is given. With NONE and
            // defaults A then B, where A's screen has no selectable, B is tried next.
            IReadOnlyList<GamepadUILayerLocation> defaultElementLocations = gamepadUILayerRegions
                .DefaultElementLocations;
            bool layerFound = false;
            foreach (GamepadUILayerLocation layerLocation in defaultElementLocations) {
                if (initialLayer == GamepadUILayerLocation.NONE || layerLocation == initialLayer) {
                    CurrentLayerData layerData = new CurrentLayerData(gamepadUILayerRegions, layerLocation);
                    ScreenName screenName = layerData.layerRegions.GetElementAtLocation(layerData.currentElementLocation)
                        .GetActiveScreenName(comps.screens);
                    if (TryGetFirstSelectable(comps.screens, screenName, out var firstSelectable)) {
                        if (firstSelectable != null) {
                            NavigationHelper.ClearNavigationSelectable();
                            comps.state.gamepadUILayerStack.Push(layerData);
                            UpdateEventSystemSelectable(comps);
                            layerFound = true;
                            break;
                        }
                    }
                }
            }

            // When no location qualifies, the layer is still pushed, focused on Center even if
            // Center has no selectable, so a later remove event has an entry to pop.
            if (!layerFound) {
                NavigationHelper.ClearNavigationSelectable();
                var centerCenterLayerData = new CurrentLayerData(
                    gamepadUILayerRegions,
                    GamepadUILayerLocation.Center
                );
                comps.state.gamepadUILayerStack.Push(centerCenterLayerData);
                UpdateEventSystemSelectable(comps);
            }

            // Adding a layer always ends any pending transition wait, whichever branch pushed it.
            comps.state.WaitForTransition = false;
        }

        private void HandleEventOnStageChanged(EventOnStageChanged ev, bool wasQueued, Components comps) {
            // A stage change resets gamepad UI the same way as entering the world transition-in
            // state.
            ClearLayerStackOnTransition(comps);
        }

        public override void OnEnterState_WorldTransitionIn(Components comps) {
            ClearLayerStackOnTransition(comps);
        }

        private void ClearLayerStackOnTransition(Components comps) {
            // Both callers run the base class's transition-in hook before the stack is cleared and
            // the mode returns to Gameplay.
            base.OnEnterState_WorldTransitionIn(comps);

            NavigationHelper.ClearNavigationSelectable();
            comps.state.gamepadUILayerStack.Clear();
            comps.state.SetMode(Mode.Gameplay, comps);
        }

        private void HandleEventGamepadUILayerAdded(
            EventGamepadUILayerAdded ev,
            bool wasQueued,
            Components comps
        ) {
            // An event without regions is logged as an error and pushes nothing.
            if (ev.GamepadUILayerRegions != null) {
                AddLayer(ev.GamepadUILayerRegions, GamepadUILayerLocation.NONE, comps);
            }
            else {
                Log.Error(
                    LogGroups.Gameplay,
                    $"New gamepad UI layer requested to be added, but EventGamepadUILayerAdded doesn't provided GamepadUILayerRegions"
                );
            }
        }

        private void HandleGamepadUILayerRemoved(
            EventGamepadUILayerRemoved ev,
            bool wasQueued,
            Components comps
        ) {
            // An empty stack is ignored; a pop clears the transition wait and lets
            // UpdateEventSystemSelectable fall back to Gameplay when the stack becomes empty.
            if (comps.state.gamepadUILayerStack.Count > 0) {
                NavigationHelper.ClearNavigationSelectable();
                comps.state.gamepadUILayerStack.Pop();
                comps.state.WaitForTransition = false;
                UpdateEventSystemSelectable(comps);
            }
        }

        private void HandleEventGamepadUILayerWaitForTransition(
            EventGamepadUILayerWaitForTransition ev,
            bool wasQueued,
            Components comps
        ) {
            // Update consumes all input until a layer push or pop clears this flag.
            comps.state.WaitForTransition = true;
            NavigationHelper.ClearNavigationSelectable();
        }

        private void HandleEventStopGamepadWorldPing(EventStopGamepadWorldPing ev, bool wasQueued, Components comps) {
            // Acts only if still in WorldPing, and picks Gameplay or NoGamepad from the current
            // device.
            if (comps.state.Mode == Mode.WorldPing) {
                comps.state.SetMode(comps.input.IsUsingGamepad ? Mode.Gameplay : Mode.NoGamepad, comps);
            }
        }

        private void HandleEventResourceRegistered(EventResourceRegistered ev, bool wasQueued, Components comps) {
            // Only a registration of the GamepadUILayerData resource counts. The subscription is
            // dropped after the first non-null lookup, so later registrations are ignored.
            if (ev.IsRegistering() && ev.GetResourceName() == "GamepadUILayerData") {
                var gamepadUILayerData = comps.resourcesRo.GetResource<GamepadUILayerData>(
                    "GamepadUILayerData"
                );
                if (gamepadUILayerData != null) {
                    comps.state.defaultGamepadUILayerData = gamepadUILayerData;

                    comps.state.eventHandlers.Unsubscribe<EventResourceRegistered>(comps.events);
                }
            }
        }

        private void HandleEventGamepadRequestDefaultLayerAdded(
            EventGamepadRequestDefaultLayerAdded ev,
            bool wasQueued,
            Components comps
        ) {
            // Ignored until the default layer data has been registered; InitialLayerLocation
            // chooses which region gets focus.
            if (comps.state.defaultGamepadUILayerData != null) {
                AddLayer(comps.state.defaultGamepadUILayerData.Regions, ev.InitialLayerLocation, comps);
            }
        }

        private void CreateGamepadLayer(ScreenName screenName, Components comps) {
            // Builds a one-screen region map for the given screen and lets AddLayer choose its
            // focus.
            AddLayer(new GamepadUILayerRegions(screenName), GamepadUILayerLocation.NONE, comps);
        }

        private void HandleGenericEventGamepadLayerRemoved(Event ev, bool wasQueued, Components comps) {
            // The close event is translated into the generic removal event, which is handled in a
            // later HandleEvents pass.
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }

        private void HandleEventUnitDied(EventOnUnitDied ev, bool wasQueued, Components comps) {
            // Only the death of the unit whose overhead UI is being navigated ends the ping.
            if (comps.state.IsNavigatingOverheads) {
                EntityHandle unitHandle = ev.WorldStateChange.UnitEntityHandle;
                if (unitHandle == comps.state.OverheadNavigationEntityHandle) {
                    comps.state.StopWorldPing(comps);
                }
            }
        }

        private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps) {
            // Every turn-phase advance ends world ping; StopWorldPing returns immediately when
            // neither ping nor overhead navigation is active.
            comps.state.StopWorldPing(comps);
        }

        private void HandleSwapScreenOpened(EventOpenSwapScreen ev, bool wasQueued, Components comps) {
            // Ability data takes priority over equipment data. WorldItem equipment means a
            // consumable swap, any other equipment a vestige swap, and with neither the type stays
            // None and the cursor is left unchanged.
            var swapScreenType = SwapScreen.SwapScreenType.None;
            if (ev.AbilityData != null) {
                swapScreenType = SwapScreen.SwapScreenType.Ability;
            }
            else if (ev.EquipmentData != null) {
                switch (ev.EquipmentData.EquipmentType) {
                    case EquipmentType.WorldItem: {
                        swapScreenType = SwapScreen.SwapScreenType.Consumable;
                        break;
                    }

                    default: {
                        swapScreenType = SwapScreen.SwapScreenType.Vestige;
                        break;
                    }
                }
            }

            // Seeds the bottom-HUD cursor so shoulder navigation on the Swap screen starts at a
            // matching slot, falling back to the first slot of that kind when the inventory hand
            // screen is not found.
            switch (swapScreenType) {
                case SwapScreen.SwapScreenType.Ability: {
                    comps.state.lastBottomHudLocation = BottomHudLocation.Ability1;
                    break;
                }

                case SwapScreen.SwapScreenType.Consumable: {
                    if (comps.screens.FindScreen(ScreenName.InventoryHand) is InventoryHandScreen inventoryHand) {
                        comps.state.lastBottomHudLocation = inventoryHand.GetFirstValidSwappableConsumableLocation();
                    }
                    else {
                        comps.state.lastBottomHudLocation = BottomHudLocation.Consumable1;
                    }

                    break;
                }

                case SwapScreen.SwapScreenType.Vestige: {
                    if (comps.screens.FindScreen(ScreenName.InventoryHand) is InventoryHandScreen inventoryHand) {
                        comps.state.lastBottomHudLocation = inventoryHand.GetFirstValidSwappableVestigeLocation();
                    }
                    else {
                        comps.state.lastBottomHudLocation = BottomHudLocation.Vestige1;
                    }

                    break;
                }
            }
        }

        private void HandleEventOnVestigeModificationStarted(
            EventOnVestigeModificationStarted ev,
            bool wasQueued,
            Components comps
        ) {
            // Places the bottom-HUD cursor on the first swappable vestige slot, or on Vestige1
            // when the inventory hand screen is not found.
            if (comps.screens.FindScreen(ScreenName.InventoryHand) is InventoryHandScreen inventoryHand) {
                comps.state.lastBottomHudLocation = inventoryHand.GetFirstValidSwappableVestigeLocation();
            }
            else {
                comps.state.lastBottomHudLocation = BottomHudLocation.Vestige1;
            }
        }
    }
}
