/*
 * Drives the player's ability hotbar screen. InitInternal caches read-only world databases and app
 * systems in Components. Each update checks that the local player entity exists in those
 * databases, drains queued events through the subscribed handlers, and pushes alive, combat,
 * tutorial-block and HUD-location state into the visual. Visual callbacks turn clicks, hovers and
 * pings into events queued through AddCallback. The handlers deselect, lock or unlock the visual,
 * switch swap mode, refresh keybind labels and track whether the screen sorts above the tutorial
 * screen. That sort change stays flagged until ClearSortOrderChanged is called.
 */
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix {
    [ScreenNameAttribute(ScreenName.AbilityHand)]
    public sealed class AbilityHandScreen : BaseScreen<AbilityHandScreenVisual, AbilityHandScreen.Components> {
        /// <summary>
        /// Holds the database and system references the screen reads each frame, filled by
        /// InitInternal from the application state.
        /// </summary>
        public sealed class Components : BaseScreen<AbilityHandScreenVisual, Components>.Components {
            public AbilityDB.IReadonly abilityDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public UnitResourceDB.IReadonly unitResourceDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public EventDB eventDb;
            public GameFsmSystem.State.IReadonly gameFsmRo;
            public TutorialSystem.State.IReadonly tutorialStateRo;
            public ScreenSystem.State.IReadonly screenSystemStateRo;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState) {
                // All six simulation databases come from this one world state object, so they
                // describe the same world snapshot.
                var worldStateRo = appState.WorldClient.GetPredictedWorldStateRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                unitResourceDbRo = worldStateRo.GetUnitResourceDBRo();
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                eventDb = appState.EventSystemState.GetEventDB();
                gameFsmRo = appState.GetGameFsmRo();
                tutorialStateRo = appState.GetTutorialSystemRo();
                screenSystemStateRo = appState.GetScreensRo();
            }

            /// <summary>
            /// Only the ability, combat, zone, resource and status-effect references are cleared
            /// here; the character class database, asset references and system states keep their
            /// values.
            /// </summary>
            public override void DeinitInternal() {
                abilityDbRo = null;
                unitCombatDbRo = null;
                combatZoneDbRo = null;
                unitResourceDbRo = null;
                statusEffectDbRo = null;
            }
        }
        
        /// <summary>
        /// Set when sortAboveTutorialScreen flips and left true until ClearSortOrderChanged resets
        /// it, so a caller polling GetSortOrderChanged sees every flip even if it reads late.
        /// </summary>
        private bool sortOrderChanged;
        /// <summary>
        /// Chooses which ScreenName GetSortScreenName reports; only
        /// HandleEventOnTutorialStateChanged changes it.
        /// </summary>
        private bool sortAboveTutorialScreen;
        
        protected sealed override SystemId EventSystemId => SystemId.AbilityHandScreen;
        
        public sealed override ScreenName GetScreenName() {
            return ScreenName.AbilityHand;
        }

        public sealed override string GetVisualResourceName() {
            return "AbilityHandScreenVisual";
        }

        public sealed override bool DoesBlockInteractions() {
            return false;
        }

        public override ScreenName GetSortScreenName() {
            return sortAboveTutorialScreen ? ScreenName.AboveTutorial : ScreenName.AbilityHand;
        }

        public bool GetSortOrderChanged() => sortOrderChanged;
        
        /// <summary>
        /// Copies the local in-world handle and database references into outs so the update works
        /// with locals. The outs are assigned even when the result is false. True only when the
        /// handle is valid and the entity exists in the ability, combat, resource and status-effect
        /// databases; the combat zone database is not checked.
        /// </summary>
        private bool IsInternalReady(Components comps,
                                out EntityHandle entHandle,
                                out AbilityDB.IReadonly abilityDbRo,
                                out UnitCombatDB.IReadonly unitCombatDbRo,
                                out CombatZoneDB.IReadonly combatZoneDbRo,
                                out UnitResourceDB.IReadonly unitResourceDbRo,
                                out StatusEffectDB.IReadonly statusEffectDbRo) {
            entHandle = comps.networkRo.LocalEntityHandleInWorld;
            abilityDbRo = comps.abilityDbRo;
            unitCombatDbRo = comps.unitCombatDbRo;
            combatZoneDbRo = comps.combatZoneDbRo;
            unitResourceDbRo = comps.unitResourceDbRo;
            statusEffectDbRo = comps.statusEffectDbRo;
            // Short-circuit order means an invalid handle returns false before any database lookup
            // runs.
            return entHandle.IsValid && 
                   abilityDbRo.GetHasEntity(entHandle) &&
                   unitCombatDbRo.GetHasEntity(entHandle) && 
                   unitResourceDbRo.GetHasEntity(entHandle) &&
                   statusEffectDbRo.GetHasEntity(entHandle);
        }
        
        /// <summary>
        /// Handlers run only when EventHandlers.HandleEvents is called in UpdateInternalWithVisual,
        /// which happens after the readiness check passes.
        /// </summary>
        protected sealed override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null) {
            EventHandlers.Subscribe<EventOnUnitPlayedAbility>(comps.events, HandleEventOnUnitPlayedAbility); 
            EventHandlers.Subscribe<EventOnAbilityBeginTargetingLocked>(comps.events, HandleEventOnAbilityBeginTargetingLocked); 
            EventHandlers.Subscribe<EventOnAbilityBeginTargetingUnlocked>(comps.events, HandleEventOnAbilityBeginTargetingUnlocked); 
            EventHandlers.Subscribe<EventAbilityDeactivate>(comps.events, HandleEventAbilityDeactivated);
            EventHandlers.Subscribe<EventOnInteractiveKeybindStateChange>(comps.events, HandleKeybindChanged);
            EventHandlers.Subscribe<EventRequestResetKeybinding>(comps.events, HandleKeybindReset);
            EventHandlers.Subscribe<EventRequestResetAllKeybindings>(comps.events, HandleAllKeybindsReset);
            EventHandlers.Subscribe<EventOpenSwapScreen>(comps.events, HandleEventOpenSwapScreen);
            EventHandlers.Subscribe<EventCloseSwapScreen>(comps.events, HandleEventCloseSwapScreen);
            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleEventOnTutorialStateChanged);
            EventHandlers.Subscribe<EventOnPlayerClassChanged>(comps.events, HandleEventOnPlayerClassChanged);
        }

        protected sealed override void OnRegisterVisual(AbilityHandScreenVisual visual, Components comps) {
            // If the swap screen is open and visible, a click is reported as a slot selection for
            // swapping and nothing is activated. Otherwise a deactivation is always queued first,
            // then an activation only for a selected, valid handle. So deselecting a slot sends
            // one event, and selecting a valid ability sends deactivate followed by activate.
            visual.OnAbilitySelected = (abilityHandle, abilityLocationIndex, isSelected) => {
                AddCallback(builderComp => {
                    if (builderComp.screens.IsScreenOpenAndVisible(ScreenName.Swap, out _)) {
                        builderComp.events.AddEvent(EventAbilitySlotSelected.Create(abilityHandle, abilityLocationIndex));
                        return;
                    }
                    builderComp.events.AddEvent(EventAbilityDeactivate.Create(false));
                    if (isSelected && abilityHandle.IsValid) {
                        builderComp.events.AddEvent(EventAbilityActivate.Create(abilityHandle));
                    }
                });
            };
            // Opens the card screen for the clicked card, owned by the local in-world entity.
            visual.OnAbilityDetailsRequested = (cardHandle) => {
                AddCallback(c => {
                    c.events.AddEvent(EventOpenCardScreen.Create(c.networkRo.LocalEntityHandleInWorld, cardHandle));
                });
            };
            visual.OnAbilityPinged = (abilityHandle) => {
                AddCallback(d => {
                    // Unlike the other callbacks this uses LocalEntityHandle rather than
                    // LocalEntityHandleInWorld, and marks the local player as the ping's
                    // instigator.
                    d.events.AddEvent(EventInputPingAbilityHotbar.Create(d.networkRo.LocalEntityHandle, abilityHandle, setWasInstigator:true));
                });
            };
            visual.OnAbilityHovered = (abilityHandle, pos) => {
                AddCallback(e => {
                    // Sends a generic hover with the same position for both position arguments,
                    // anchored middle-bottom, plus an ability-specific hover; OnAbilityUnhovered
                    // clears both kinds.
                    e.events.AddEvent(EventHoverUI.Create(
                        e.networkRo.LocalEntityHandleInWorld, 
                        abilityHandle, 
                        showXHide:true, 
                        pos, 
                        pos, 
                        TooltipAnchor.MiddleBottom));
                    e.events.AddEvent(EventHoverAbilityUI.Create(abilityHandle));
                });
            };
            visual.OnAbilityUnhovered = () => {
                AddCallback(f => {
                    f.events.AddEvent(EventUnhoverUI.Create());
                    f.events.AddEvent(EventUnhoverAbilityUI.Create());
                });
            };
            // Runs after all callbacks are assigned, so the visual has its handlers before
            // initialization, and the gamepad icon state is set once up front rather than waiting
            // for a class change event.
            visual.Initialize(comps.clientAssetDb, comps.eventDb);
            UpdateGamepadIconAvailabilityFromCharacterClass(comps);
        }
        
        protected sealed override void UpdateInternalWithVisual(AbilityHandScreenVisual visual, Components comps) {
            if (!IsInternalReady(comps, out var playerHandle,
                    out var abilityDbRo, 
                    out var unitCombatDbRo, 
                    out var combatZoneDbRo,
                    out var unitResourceDbRo,
                    out var statusEffectDbRo)) {
                return;
            }
            
            // Events are dispatched only once the player is ready; on frames that fail the check
            // above, no handler here runs.
            EventHandlers.HandleEvents(comps.events, comps);
            
           GetAliveAndInCombat(playerHandle, unitCombatDbRo, combatZoneDbRo, out var isAlive, out var isInCombat);

            // Zone combat counts only in the World game state; for example, a player inside a
            // combat zone while the game FSM is in another state is treated as out of combat.
            isInCombat = isInCombat && comps.gameFsmRo.GetGameState() == GameState.World;


            if (abilityDbRo.GetHasEntity(playerHandle)) {
                // The tutorial mask is recomputed every frame from the current tutorial state for
                // the local in-world entity.
                var blockMask = comps.tutorialStateRo.GetTutorialAbilityBlockMask(
                    comps.networkRo.LocalEntityHandleInWorld, 
                    comps.abilityDbRo);
                // The bottom HUD location from the gamepad UI context is passed so the visual can
                // lay out its hand for that location.
                var location = comps.gamepadUIContextSystem.GetCurrentBottomHudLocation(comps.screens);

                visual.UpdateAbilities(playerHandle, 
                    isAlive, 
                    isInCombat, 
                    blockMask, 
                    location,
                    abilityDbRo,
                    unitCombatDbRo, 
                    unitResourceDbRo,
                    statusEffectDbRo,
                    comps.assetLibrary);
            }
        }

        /// <summary>
        /// Returns false when no visual is registered.
        /// </summary>
        public bool IsTargeting() {
            var visual = GetVisualSpecific();
            return visual != null && visual.IsTargeting();
        }

        private void GetAliveAndInCombat(EntityHandle playerHandle, 
            UnitCombatDB.IReadonly unitCombatDbRo, 
            CombatZoneDB.IReadonly combatZoneDbRo, 
            out bool isAlive, 
            out bool isInCombat)
        {
            // Alive is simply the negation of the combat database's dead flag; combat status is
            // delegated to CombatZoneDBHelper.
            isAlive = !unitCombatDbRo.GetIsDead(playerHandle);
            isInCombat = CombatZoneDBHelper.IsInCombat(playerHandle, unitCombatDbRo, combatZoneDbRo);
        }

        private void HandleEventOnUnitPlayedAbility(EventOnUnitPlayedAbility ev, bool wasQueued, Components comps) {
            // Compares against LocalEntityHandle, not the in-world handle used by the swap and
            // class handlers, and ignores abilities played by other units.
            if (ev.WorldStateChange.UnitEntityHandle != comps.networkRo.LocalEntityHandle) {
                return;
            }

            var visual = GetVisualSpecific();
            if (visual != null) {
                visual.DeselectAll();
            }
        }

        private void HandleEventAbilityDeactivated(EventAbilityDeactivate ev, bool wasQueued, Components comps) {
            // Only deactivations flagged SimForcedDeactivation clear the visual's selection; any
            // other deactivation leaves it as the visual set it.
            if (!ev.SimForcedDeactivation) {
                return;
            }
            var visual = GetVisualSpecific();
            if (visual != null) {
                visual.DeselectAll();
            }
        }
        
        private void HandleKeybindChanged(EventOnInteractiveKeybindStateChange ev, bool wasQueued, Components comps) {
            // Intermediate rebinding states are ignored; labels refresh once the rebind reports
            // Done.
            if (ev.State != EventOnInteractiveKeybindStateChange.StateType.Done)
                return;
            
            RefreshKeybindDisplay();
        }
        
        private void HandleKeybindReset(EventRequestResetKeybinding ev, bool wasQueued, Components comps) {
            RefreshKeybindDisplay();
        }

        private void HandleAllKeybindsReset(EventRequestResetAllKeybindings ev, bool wasQueued, Components comps) {
            RefreshKeybindDisplay();
        }

        private void RefreshKeybindDisplay() {
            var visual = GetVisualSpecific();
            if (visual != null) {
                visual.RefreshKeybindDisplay();
            }
        }

        /// <summary>
        /// Locks the visual while targeting is locked; the matching unlock event releases it.
        /// </summary>
        private void HandleEventOnAbilityBeginTargetingLocked(EventOnAbilityBeginTargetingLocked ev, bool wasQueued, Components comps) {
            var visual = GetVisualSpecific();
            if (visual != null) {
                screenStateHelper.Lock(visual);
            }
        }

        private void HandleEventOnAbilityBeginTargetingUnlocked(EventOnAbilityBeginTargetingUnlocked ev, bool wasQueued, Components comps) {
            var visual = GetVisualSpecific();
            if (visual != null) {
                screenStateHelper.Unlock(visual);
            }
        }
        
        /// <summary>
        /// Checks run in order: visual present, then event for the local in-world player, then swap
        /// mode is set.
        /// </summary>
        private void HandleEventOpenSwapScreen(EventOpenSwapScreen ev, bool wasQueued, Components comps) {
            var visual = GetVisualSpecific();
            if (visual == null) {
                return;
            }
            
            if (ev.PlayerEntityHandle != comps.networkRo.LocalEntityHandleInWorld) {
                return;
            }
            
            // A non-null AbilityData means the swap screen opened to place a new ability, giving
            // ActivelySwapping; otherwise the mode is Default and the lock state is left as it is.
            var isOpenForNewAbility= ev.AbilityData != null;
            var swapType = isOpenForNewAbility ? SwapInteractionType.ActivelySwapping : SwapInteractionType.Default;
            visual.SetSwapInteractionType(swapType);

            if (isOpenForNewAbility) {
                // Unlock here so the hand is interactable.
                screenStateHelper.Unlock(visual);
            }
        }
        
        private void HandleEventCloseSwapScreen(EventCloseSwapScreen ev, bool wasQueued, Components comps) {
            var visual = GetVisualSpecific();
            if (visual == null) {
                return;
            }
            
            if (ev.PlayerEntityHandle != comps.networkRo.LocalEntityHandleInWorld) {
                return;
            }
            
            // Resets swap mode only; no lock or unlock happens on close.
            visual.SetSwapInteractionType(SwapInteractionType.Default);
        }
        
        private void HandleEventOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps) {
            var tutorialState = ev.CurrentState;
            
            var visual = GetVisualSpecific();
            if (visual == null) {
                return;
            }

            var wasSortAboveTutorialScreen = sortAboveTutorialScreen;
            // Sorting above the tutorial and locking both require a modal dialog that highlights
            // the crit ability; any other tutorial state unlocks the visual and drops back to the
            // normal sort.
            if (tutorialState.UseModalDialog && tutorialState.HighlightCritAbility) {
                sortAboveTutorialScreen = true;
                screenStateHelper.Lock(visual);
            }
            else {
                sortAboveTutorialScreen = false;
                screenStateHelper.Unlock(visual);
            }
            // The OR keeps a pending change: if the sort goes false to true and back to false
            // before a caller clears the flag, sortOrderChanged stays true.
            sortOrderChanged |= sortAboveTutorialScreen != wasSortAboveTutorialScreen;
        }
        
        private void HandleEventOnPlayerClassChanged(EventOnPlayerClassChanged ev, bool wasQueued, Components comps) {
            if (ev.WorldStateChange.PlayerUnitHandle != comps.networkRo.LocalEntityHandleInWorld) {
                return;
            }
            // Recomputes gamepad icon availability only for the local player's own class changes.
            UpdateGamepadIconAvailabilityFromCharacterClass(comps);
        }
        
        /// <summary>
        /// Does nothing when no visual is registered, so the call from OnRegisterVisual supplies
        /// the initial value.
        /// </summary>
        private void UpdateGamepadIconAvailabilityFromCharacterClass(Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null) {
                var characterClass = CharacterClassDBHelper.GetCharacterClassType(
                    comps.networkRo.LocalEntityHandleInWorld, 
                    comps.characterClassDbRo, 
                    comps.assetLibrary, 
                    expectToFind:true);
                // Gamepad icons are hidden for no class and for C06_StarterClass, and shown for
                // every other class type.
                bool gamepadIconsAvailable= characterClass != CharacterClassType.NONE && characterClass != CharacterClassType.C06_StarterClass;
                visual.SetGamepadIconAvailabilityFromCharacterClass(gamepadIconsAvailable);
            }
        }

        /// <summary>
        /// Resets the flag set by tutorial sort changes, normally after a caller has acted on
        /// GetSortOrderChanged.
        /// </summary>
        public void ClearSortOrderChanged() {
            sortOrderChanged = false;
        }
    }
}
