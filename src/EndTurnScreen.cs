/*
 * Drives the local player's end-turn HUD button and the class, trinket and class-passive icons
 * beside it. InitializeInternal subscribes to combat, turn-phase, death, tutorial and
 * request-result events, and UpdateInternalWithVisual dispatches them before refreshing the icons
 * each frame. A button press is deferred through AddCallback and sends either a resume or an
 * end-turn request, possibly after a mana warning dialog. hasPendingRequest is set when a request
 * is sent and cleared by the matching success or failure event and by other handlers; while it is
 * set, further requests are refused and UpdateCombatState does nothing. UpdateCombatState rebuilds
 * the Locked, Inactive or Active state from the tutorial block, the end-run screen, the combat
 * zone, the turn phase, the ended-turn flag and death.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Screen registered under ScreenName.EndTurn; it pairs with EndTurnScreenVisual and reads the
    /// world only through the read-only views in its nested Components.
    /// </summary>
    [ScreenName(ScreenName.EndTurn)]
    public sealed class EndTurnScreen : BaseScreen<EndTurnScreenVisual, EndTurnScreen.Components>
    {
        /// <summary>
        /// True from the moment EndTurn or ResumeTurn queues its request event until a handler
        /// clears it. While true, a second press only logs, and UpdateCombatState returns without
        /// touching the visual, so an optimistic state set by the press is not overwritten before
        /// the reply arrives.
        /// </summary>
        private bool hasPendingRequest;

        public override ScreenName GetScreenName() => ScreenName.EndTurn;
        public override string GetVisualResourceName() => nameof(EndTurnScreenVisual);
        public override bool DoesBlockInteractions() => false;
        protected override SystemId EventSystemId => SystemId.EndTurnScreen;

        /// <summary>
        /// Each handler either sets the visual directly or clears hasPendingRequest and then calls
        /// UpdateCombatState. The clear comes first because UpdateCombatState does nothing while a
        /// request is pending.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOnUnitPlayedAbility>(comps.events, HandleEventOnUnitPlayedAbility);
            EventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced);
            EventHandlers.Subscribe<EventScreenWorldSync>(comps.events, HandleEventScreenWorldSync);
            EventHandlers.Subscribe<EventOnUnitExitCombat>(comps.events, HandleEventOnUnitExitCombat);
            EventHandlers.Subscribe<EventOnResumeTurnSucceeded>(comps.events, HandleEventResumeTurn);
            EventHandlers.Subscribe<EventOnEndTurnRequestSucceeded>(comps.events, HandleEventEndTurn);
            EventHandlers.Subscribe<EventOnResumeTurnStateRequestFailed>(comps.events, HandleEventResumeTurnRequestFailed);
            EventHandlers.Subscribe<EventOnEndTurnStateRequestFailed>(comps.events, HandleEndTurnStateRequestFailed);
            EventHandlers.Subscribe<EventOnAbilityBeginTargetingUnlocked>(comps.events, HandleEventOnAbilityBeginTargetingUnlocked);
            EventHandlers.Subscribe<EventOnUnitDied>(comps.events, HandleEventPlayerDied);
            EventHandlers.Subscribe<EventOnUnitRespawned>(comps.events, HandleEventPlayerRespawned);
            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleOnTutorialStateChanged);
        }

        protected override void OnRegisterVisual(EndTurnScreenVisual visual, Components comps)
        {
            // The visual passes its current state. The work is deferred with AddCallback so it
            // runs later with the screen's Components.
            visual.OnEndTurnButtonPressed = state =>
            {
                AddCallback(comps =>
                {
                    // A press while the targeting system is targeting is dropped entirely, so
                    // neither a request nor a dialog is sent.
                    if (comps.targetingRo.GetIsTargeting())
                    {
                        return;
                    }

                    // If the ability hand is mid-targeting, its ability is deactivated first and
                    // the press then goes on to the resume or end-turn logic in the same callback.
                    AbilityHandScreen abilityHandScreen = comps.screens.FindScreen(ScreenName.AbilityHand) as AbilityHandScreen;
                    if (abilityHandScreen != null && abilityHandScreen.IsTargeting())
                    {
                        comps.events.AddEvent(EventAbilityDeactivate.Create(false));
                    }

                    // An Active state reported by the visual routes to ResumeTurn. Every other
                    // state routes to EndTurn, either directly or through the mana warning.
                    if (state == EndTurnScreenVisual.EndTurnScreenState.Active)
                    {
                        ResumeTurn(visual, comps);
                    }
                    else
                    {
                        // Example: with 2 mana left and the warning preference on, the dialog
                        // opens. Accept queues EndTurn through another AddCallback, while Cancel
                        // and the escape hotkey (mapped to button 2) do nothing. With 0 mana, or
                        // with the preference off, EndTurn runs at once.
                        int manaCount = comps.unitResourceDbRo.GetResourceCount(comps.networkRo.LocalEntityHandleInWorld, ResourceType.ManaPoints);
                        bool manaWarningOption = comps.preferencesRo.EndTurnManaWarningEnabled;
                        if (manaCount > 0 && manaWarningOption)
                        {
                            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams
                            {
                                titleDialogType = DialogType.EndTurnWithMana,
                                button1Option = DialogOptionType.Accept,
                                button1Callback = () => { AddCallback(comps => EndTurn(visual, comps)); },
                                button2Option = DialogOptionType.Cancel,
                                button2Callback = () => { }, // Empty action
                                escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                            }));
                        }
                        else
                        {
                            EndTurn(visual, comps);
                        }
                    }
                });
            };

            // Opens the card screen for the trinket that was clicked, tied to the local entity.
            visual.OnTrinketDetailsRequested = trinketData =>
            {
                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventOpenCardScreen.Create(comps.networkRo.LocalEntityHandleInWorld, trinketData));
                });
            };
            // Trinket hover and unhover are only forwarded as events; this screen keeps no hover
            // state.
            visual.OnTrinketHovered = trinketData =>
            {
                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventHoverTrinket.Create(trinketData));
                });
            };

            visual.OnTrinketUnhovered = () =>
            {
                AddCallback(comps => comps.events.AddEvent(EventUnhoverTrinket.Create()));
            };
            // The local entity is passed for both entity arguments and the hover position for both
            // position arguments. The tooltip is anchored middle-bottom and shown with showXHide
            // set.
            visual.OnPassiveHovered = (statusEffectData, statusHandle, pos) =>
            {
                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(
                        comps.networkRo.LocalEntityHandleInWorld,
                        comps.networkRo.LocalEntityHandleInWorld,
                        statusEffectData,
                        statusHandle,
                        pos, pos,
                        TooltipAnchor.MiddleBottom,
                        showXHide: true));
                });
            };
            // One generic unhover event closes whichever UI tooltip is open, including the passive
            // one opened above.
            visual.OnGeneralUnhovered = () =>
            {
                AddCallback(comps => comps.events.AddEvent(EventUnhoverUI.Create()));
            };

            // The visual gets the client asset DB, the event DB and the client-only properties
            // before UpdateCombatState runs. That call sets the initial button state at once
            // instead of waiting for the next combat event.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.globalGameData.GetClientOnlyPropertiesData());
            UpdateCombatState(comps);
        }

        /// <summary>
        /// Only the change-detection caches are reset here. The next registered visual then gets
        /// SetClass and SetPassiveStatusEffect on its first update even if nothing in the world
        /// changed.
        /// </summary>
        protected override void OnUnRegisterVisual(Components comps)
        {
            // Clear cache on unregister so we don't skip visualizations on re-entry
            lastClassGuid = string.Empty;
            lastStatusHash = -1;
        }

        protected override void UpdateInternalWithVisual(EndTurnScreenVisual visual, Components comps)
        {
            // Everything below, including event dispatch, is skipped unless the local entity is
            // valid, is a known unit and has a status-effect list. Subscribed events therefore
            // wait here until the local unit is present.
            EntityHandle localEntity = comps.networkRo.LocalEntityHandleInWorld;
            if (!localEntity.IsInvalid && comps.clientUnitStateRo.HasUnit(localEntity, false) &&
                comps.clientUnitStateRo.TryGetUnitStatusEffects(localEntity, out IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> unitStatusEffects))
            {
                EventHandlers.HandleEvents(comps.events, comps);
                // Recomputed every frame from the gamepad UI context so the visual can follow the
                // current bottom-HUD focus.
                visual.CurrentBottomHudLocation = comps.gamepadUIContextSystem.GetCurrentBottomHudLocation(comps.screens);

                // SetClass is called only when the class guid differs from the cached one. The
                // guid is cached even when the asset lookup fails, so a missing asset is not
                // retried until the guid changes or the visual is registered again.
                if (comps.worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntity, out string classGuid))
                {
                    if (lastClassGuid != classGuid)
                    {
                        lastClassGuid = classGuid;
                        if (comps.assetLibrary.TryGetData(classGuid, out CharacterClassData classData))
                        {
                            visual.SetClass(classData, localEntity);
                        }
                    }
                }

                // The pooled list is returned to the pool when the using block ends, so it must
                // not be kept beyond it.
                using (GenericPools.GetList(out List<TrinketData> trinkets))
                {
                    bool trinketVisualized = false;

                    if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(localEntity, trinkets, comps.worldStateRo, comps.assetLibrary))
                    {
                        // Only the first equipped trinket for the current class is shown. Unlike
                        // the class and passive icons, SetTrinket is called every frame without
                        // change detection.
                        TrinketData primaryTrinketData = trinkets.FirstOrDefault();
                        if (primaryTrinketData != null)
                        {
                            trinketVisualized = true;
                            // Resolve the numeral stack from the trinket passive status effect if one is configured
                            int trinketOtherNumber = -1;
                            string refGuid = primaryTrinketData.TrinketStatusEffectNumeralReferenceGuid;
                            if (!string.IsNullOrEmpty(refGuid))
                            {
                                trinketOtherNumber = 0;
                                trinketOtherNumber = unitStatusEffects.FirstOrDefault(s => s.statusEffectData.Guid == refGuid)?.stacks ?? 0;
                            }
                            visual.SetTrinket(primaryTrinketData, trinketOtherNumber, localEntity);
                        }
                    }

                    // Covers a failed lookup, an empty trinket list and a null first entry; each
                    // clears the trinket slot with null, -1 and an invalid entity.
                    if (!trinketVisualized)
                    {
                        visual.SetTrinket(null, -1, EntityHandle.InvalidEntity);
                    }
                }

                // Find ClassPassiveHudIcon status effect
                ClientUnitState.ClientUnitStatusEffectStateData classPassiveState = unitStatusEffects.FirstOrDefault(s =>
                    s.statusEffectData.GetVisualizeInUILocation() == VisualizeInUILocation.ClassPassiveHudIcon);

                // Follows the same numeral rule as the trinket: -1 when there is no passive or no
                // reference guid, 0 when the referenced effect is absent, else its stacks.
                int otherNumber = -1;
                if (classPassiveState != null)
                {
                    StatusEffectData statusEffectData = classPassiveState.statusEffectData;
                    // Resolve the numeral stack from the class passive frame status effect if one is configured
                    string refGuid = statusEffectData.ClassPassiveStatusEffectNumeralReferenceGuid;
                    if (!string.IsNullOrEmpty(refGuid))
                    {
                        otherNumber = 0;
                        otherNumber = unitStatusEffects.FirstOrDefault(s => s.statusEffectData.Guid == refGuid)?.stacks ?? 0;
                    }
                }

                // Detect changes using VerifyHash
                var hash = new VerifyHash(null);
                // A default-constructed state is hashed when no passive exists, so "no passive"
                // also yields a stable hash. The numeral is hashed too, so a change in the
                // referenced effect's stacks alone triggers a refresh.
                hash.Advance(classPassiveState ?? new ClientUnitState.ClientUnitStatusEffectStateData());
                hash.Advance(otherNumber);
                int newStatusHash = hash.hash;

                // Only apply visuals if the specific passive has changed
                if (lastStatusHash != newStatusHash)
                {
                    // The hash is stored before the visual is updated. A given passive and numeral
                    // combination is therefore applied only once until it changes or the cache is
                    // reset.
                    lastStatusHash = newStatusHash;
                    if (classPassiveState != null)
                    {
                        visual.SetPassiveStatusEffect(classPassiveState.statusEffectData, classPassiveState.statusEffectHandle, otherNumber, localEntity);
                    }
                    else
                    {
                        // Clears the passive icon with null data, an invalid status handle, -1 and
                        // an invalid entity.
                        visual.SetPassiveStatusEffect(null, Handle<Ares.WorldHandle.StatusEffect>.Invalid, -1, EntityHandle.InvalidEntity);
                    }
                }

                // Only the boolean result of AreAnyHudScreensSelectable is used; all five out
                // values are discarded. If the HudInspect screen is not found, the HUD state is
                // left as it was.
                if (comps.screens.FindScreen(ScreenName.HudInspect) is HudInspectScreen hudInspect)
                {
                    visual.SetHudScreenState(hudInspect.AreAnyHudScreensSelectable(
                        comps.screens,
                        out bool _, out bool _, out bool _, out bool _, out bool _));
                }                 
                // The prologue flag is pushed every frame from whether the current world is the
                // intro stage.
                visual.SetInPrologue(comps.worldGenerationDbRo.IsCurrentWorldIntroStage(comps.globalGameData));
            }
        }

        /// <summary>
        /// Refreshes only the zero-mana indicator after an ability is played. Nothing is done
        /// outside combat or after the local player has ended the turn. The button state itself is
        /// left alone.
        /// </summary>
        private void HandleEventOnUnitPlayedAbility(EventOnUnitPlayedAbility ev, bool wasQueued, Components comps)
        {
            EndTurnScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            EntityHandle localEntity = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntity.IsInvalid)
            {
                return;
            }

            EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(localEntity);
            if (!combatZoneEntityHandle.IsValid)
            {
                return;
            }

            bool hasEndedTurn = comps.unitCombatDbRo.GetHasEndedTurnState(localEntity);
            if (hasEndedTurn)
            {
                return;
            }

            int manaCount = comps.unitResourceDbRo.GetResourceCount(comps.networkRo.LocalEntityHandleInWorld, ResourceType.ManaPoints);
            // SetMana receives true when the mana count is exactly 0.
            visual.SetMana(manaCount == 0);
        }

        private void HandleEventResumeTurn(EventOnResumeTurnSucceeded ev, bool wasQueued, Components comps)
        {
            // Only a success for the local unit clears the pending flag. Successes for other units
            // are ignored and leave any pending request waiting.
            if (ev.WorldStateChange.UnitEntityHandle != comps.networkRo.LocalEntityHandle)
            {
                return;
            }

            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        private void HandleEventEndTurn(EventOnEndTurnRequestSucceeded ev, bool wasQueued, Components comps)
        {
            // Same rule as the resume success: only the local unit's end-turn success clears the
            // pending flag and recomputes the state.
            if (ev.WorldStateChange.UnitEntityHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }

            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        private void HandleEventOnAbilityBeginTargetingUnlocked(EventOnAbilityBeginTargetingUnlocked ev, bool wasQueued, Components comps)
        {
            // Recomputes the state without clearing hasPendingRequest, so it has no effect while a
            // request is pending.
            UpdateCombatState(comps);
        }

        private void HandleEventPlayerDied(EventOnUnitDied ev, bool wasQueued, Components comps)
        {
            // Death of the local unit locks the button directly. It bypasses UpdateCombatState and
            // does not change hasPendingRequest.
            EndTurnScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            if (ev.WorldStateChange.UnitEntityHandle == comps.networkRo.LocalEntityHandleInWorld)
            {
                visual.Set(EndTurnScreenVisual.EndTurnScreenState.Locked);
            }
        }

        private void HandleEventPlayerRespawned(EventOnUnitRespawned ev, bool wasQueued, Components comps)
        {
            // Respawn does not clear the pending flag, so the button is recomputed only if no
            // request is outstanding.
            UpdateCombatState(comps);
        }

        /// <summary>
        /// Sets the visual directly from the new phase instead of calling UpdateCombatState. In
        /// combat, StartPlayerTurn makes the button Active with the zero-mana flag. Leaving combat
        /// or reaching EndPlayerTurn locks it. Any other phase only refreshes the mana indicator.
        /// </summary>
        private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
        {
            EndTurnScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            EntityHandle localEntity = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntity.IsInvalid)
            {
                return;
            }

            int manaCount = comps.unitResourceDbRo.GetResourceCount(localEntity, ResourceType.ManaPoints);
            bool isInCombat = comps.unitCombatDbRo.GetCombatZoneEntityHandle(localEntity).IsValid;
            // When the tutorial blocks ending the turn, the pending flag is cleared and the button
            // is locked. The phase branches below still run afterwards.
            if (comps.tutorialSystemStateRo.IsEndTurnBlocked())
            {
                hasPendingRequest = false;
                visual.Set(EndTurnScreenVisual.EndTurnScreenState.Locked);
            }

            if (isInCombat && ev.WorldStateChange.NewTurnPhase == TurnPhase.StartPlayerTurn)
            {
                hasPendingRequest = false;
                visual.Set(EndTurnScreenVisual.EndTurnScreenState.Active, manaCount == 0);
            }
            else if (!isInCombat || ev.WorldStateChange.NewTurnPhase == TurnPhase.EndPlayerTurn)
            {
                hasPendingRequest = false;
                visual.Set(EndTurnScreenVisual.EndTurnScreenState.Locked);
            }
            else
            {
                visual.SetMana(manaCount == 0);
            }
        }

        private void HandleEventScreenWorldSync(EventScreenWorldSync ev, bool wasQueued, Components comps)
        {
            // A world sync recomputes the state but leaves hasPendingRequest untouched, so it is
            // ignored while a request is pending.
            UpdateCombatState(comps);
        }

        private void HandleEventOnUnitExitCombat(EventOnUnitExitCombat ev, bool wasQueued, Components comps)
        {
            // Leaving combat clears the pending flag first. The recompute then falls into the
            // locked branch because there is no valid combat zone.
            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        private void HandleEventResumeTurnRequestFailed(EventOnResumeTurnStateRequestFailed ev, bool wasQueued, Components comps)
        {
            // A failed request is released here; the recompute then restores the state the world
            // actually holds, replacing the optimistic state set by the press.
            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        private void HandleEndTurnStateRequestFailed(EventOnEndTurnStateRequestFailed ev, bool wasQueued, Components comps)
        {
            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        private void HandleOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps)
        {
            // A tutorial change can lift or add the end-turn block, so the flag is cleared to let
            // UpdateCombatState re-evaluate right away.
            hasPendingRequest = false;
            UpdateCombatState(comps);
        }

        /// <summary>
        /// Sets the button Inactive before the server replies, queues EventEndCombatTurn and marks
        /// the request pending. One of the success, failure or other clearing handlers must reset
        /// the flag before another press is accepted.
        /// </summary>
        private void EndTurn(EndTurnScreenVisual visual, Components comps)
        {
            if (hasPendingRequest)
            {
                Log.Info(LogGroups.Gameplay, "Player tried to resume turn while awaiting previous response");
                return;
            }

            visual.Set(EndTurnScreenVisual.EndTurnScreenState.Inactive);
            comps.events.AddEvent(EventEndCombatTurn.Create());
            hasPendingRequest = true;
        }

        /// <summary>
        /// Refused when the local entity is invalid or a request is pending. Otherwise it sets the
        /// button Active with the current zero-mana flag, queues EventResumeCombatTurn and marks
        /// the request pending.
        /// </summary>
        private void ResumeTurn(EndTurnScreenVisual visual, Components comps)
        {
            EntityHandle localEntity = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntity.IsInvalid || hasPendingRequest)
            {
                Log.Info(LogGroups.Gameplay, "Player tried to resume turn while awaiting previous response");
                return;
            }

            int manaCount = comps.unitResourceDbRo.GetResourceCount(localEntity, ResourceType.ManaPoints);
            visual.Set(EndTurnScreenVisual.EndTurnScreenState.Active, manaCount == 0);
            comps.events.AddEvent(EventResumeCombatTurn.Create());
            hasPendingRequest = true;
        }

        /// <summary>
        /// Recomputes the button from world state; it does nothing without a visual or while a
        /// request is pending. Example: in combat, in the PlayerTurn phase, alive, not ended and
        /// with 0 mana, the button becomes Active with the mana flag true. Having ended the turn
        /// gives Inactive. Being dead or being outside PlayerTurn gives Locked with the mana flag
        /// false.
        /// </summary>
        private void UpdateCombatState(Components comps)
        {
            EndTurnScreenVisual visual = GetVisualSpecific();
            if (visual == null || hasPendingRequest)
            {
                return;
            }

            EntityHandle localEntity = comps.networkRo.LocalEntityHandleInWorld;
            if (localEntity.IsInvalid)
            {
                return;
            }

            EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(localEntity);
            bool isEndRunScreenOpen = comps.screens.IsScreenOpenAndVisible(ScreenName.EndRun, out _);
            // Every condition must hold for the button to be usable: no tutorial block, no visible
            // end-run screen, a valid combat zone and a readable combat state. Failing any one of
            // them clears the pending flag and locks the button.
            if (!comps.tutorialSystemStateRo.IsEndTurnBlocked()
                && !isEndRunScreenOpen
                && combatZoneEntityHandle.IsValid
                && comps.combatZoneDbRo.TryGetCombatStateRo(combatZoneEntityHandle, out CombatState.IReadonly combatStateRo))
            {
                if (!hasPendingRequest)
                {
                    EndTurnScreenVisual.EndTurnScreenState state = EndTurnScreenVisual.EndTurnScreenState.Locked;
                    bool isPlayerTurn = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == TurnPhase.PlayerTurn;
                    // The ended-turn flag is read only during PlayerTurn; in other phases it stays
                    // false, and the logged value shows that.
                    bool hasEndedTurn = isPlayerTurn && comps.unitCombatDbRo.GetHasEndedTurnState(localEntity);
                    bool isDead = comps.unitCombatDbRo.GetIsDead(localEntity);
                    if (isPlayerTurn && !isDead)
                        state = hasEndedTurn ? EndTurnScreenVisual.EndTurnScreenState.Inactive : EndTurnScreenVisual.EndTurnScreenState.Active;

                    Log.Info(LogGroups.Gameplay, $"End Turn Screen resolving state. -isPlayerTurn: {isPlayerTurn} - hasEndedTurn:{hasEndedTurn}");

                    int manaCount = comps.unitResourceDbRo.GetResourceCount(localEntity, ResourceType.ManaPoints);
                    // The zero-mana flag is forced to false when the state is Locked, so a locked
                    // button never shows the no-mana cue.
                    visual.Set(state, state != EndTurnScreenVisual.EndTurnScreenState.Locked && manaCount == 0);
                }
            }
            else
            {
                hasPendingRequest = false;
                visual.Set(EndTurnScreenVisual.EndTurnScreenState.Locked);
            }
        }

        /// <summary>
        /// Caches read-only views taken from the application state when it is initialised.
        /// DeinitInternal clears only the views obtained from the world state; the asset library,
        /// global data, client asset DB, client unit state, targeting, tutorial and preference
        /// references stay set.
        /// </summary>
        public sealed class Components : BaseScreen<EndTurnScreenVisual, Components>.Components
        {
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;
            public ClientAssetDB clientAssetDb;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public TargetingSystem.State.IReadonly targetingRo;
            public WorldState.IReadonly worldStateRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public TutorialSystem.State.IReadonly tutorialSystemStateRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public UnitResourceDB.IReadonly unitResourceDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public PreferencesSystem.State.IReadonly preferencesRo;
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                assetLibrary = appState.AssetLibrary;
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                clientAssetDb = appState.ClientAssetDB;
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                targetingRo = appState.GetTargetingRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                // These databases are all taken from the same worldStateRo fetched on the previous
                // line, so they stay consistent with it.
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                tutorialSystemStateRo = appState.GetTutorialSystemRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                unitResourceDbRo = worldStateRo.GetUnitResourceDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                preferencesRo = appState.GetPreferencesRo();
            }

            public override void DeinitInternal()
            {
                worldStateRo = null;
                characterClassDbRo = null;
                combatZoneDbRo = null;
                inventoryDbRo = null;
                unitCombatDbRo = null;
                unitResourceDbRo = null;
                worldGenerationDbRo = null;
            }
        }
        /// <summary>
        /// Change-detection caches for the class icon and the passive icon. OnUnRegisterVisual sets
        /// them back to these start values.
        /// </summary>
        private string lastClassGuid = string.Empty;
        private int lastStatusHash = -1;
    }
}
