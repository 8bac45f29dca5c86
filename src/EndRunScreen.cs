/*
 * Runs the end-of-run screen. On init it opens the emote, card and party-details side screens.
 * When the visual registers, it wires the visual's buttons and hovers to callbacks that only add
 * UI events, and it plays victory or defeat music based on the run's end type. On the first update
 * that has both a visual and a valid local entity, it gathers boss, stage, daily-challenge,
 * status, accolade and difficulty data once and hands it to the visual, along with the player
 * previews. The hub button closes the side screens and previews, then goes to credits, the logbook
 * or the hub, in that order of priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// The attribute, GetScreenName and the close event in the hub flow all refer to
    /// ScreenName.EndRun, so they must stay in step with one another.
    /// </summary>
    [ScreenName(ScreenName.EndRun)]
    public sealed class EndRunScreen : BaseScreen<EndRunScreenVisual, EndRunScreen.Components>
    {
        // Music events for this screen
        private EventReference victoryScreenMusic;
        private EventReference defeatScreenMusic;

        /// <summary>
        /// Guards SetVisual so the visual is populated once. It turns true on the first update that
        /// has both a visual and a valid local entity, and this class never sets it back to false.
        /// </summary>
        private bool isSet;

        protected override SystemId EventSystemId => SystemId.EndRunScreen;

        public override ScreenName GetScreenName() => ScreenName.EndRun;
        public override string GetVisualSceneToLoad() => nameof(ScreenName.EndRun);
        public override string GetVisualResourceName() => nameof(EndRunScreenVisual);
        public override bool DoesBlockInteractions() => false;
        public override bool ShouldDrawWorldBehind() => false;

        protected override LoadingScreen.DisplayParams GetFadeTransitionParams()
        {
            return DefaultFullScreenFadeTransition;
        }

        /// <summary>
        /// The three subscriptions route cosmetic play-state changes and emote-wheel open and close
        /// events to the handlers further down. The side screens opened here are closed again by
        /// the hub button flow in OnRegisterVisual.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventOnCosmeticPlayStateChanged>(comps.events, HandleEventOnCosmeticPlayStateChanged, true);
            EventHandlers.Subscribe<EventOpenEmotePlayScreen>(comps.events, HandleEventOpenEmotePlayScreen);
            EventHandlers.Subscribe<EventCloseEmotePlayScreen>(comps.events, HandleEventCloseEmotePlayScreen);

            // Open side screens
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.EmotePlay));
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Card));
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.PartyDetails));
        }

        /// <summary>
        /// Undoes what OnRegisterVisual starts: the run-outcome music is stopped, and the gamepad
        /// layer added at the end of that method is matched by a removal event.
        /// </summary>
        protected override void DeinitializeInternal(Components comps)
        {
            // Stop any playing music
            comps.audioRequest.StopMusic();
            
            // This screen is always removed, so ensure we close the gamepad layer
            comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
        }

        /// <summary>
        /// Every handler assigned here passes its work to AddCallback, whose lambda receives the
        /// screen's Components. Inside it the work only adds events or buffers a world command; the
        /// visual itself never reads the world views.
        /// </summary>
        protected override void OnRegisterVisual(EndRunScreenVisual visual, Components comps)
        {
            // The exit runs in this order: drop this handler, close the three side screens and
            // then this screen, close the four end-run previews, and finally choose credits, the
            // logbook or the hub.
            visual.OnHubButtonPressed = () =>
            {
                AddCallback(a =>
                {
                    // Cleared the first time this callback runs, so the visual no longer holds the
                    // exit action and later presses cannot start the sequence again through it.
                    visual.OnHubButtonPressed = null;

                    // Close side screens
                    a.events.AddEvent(EventScreenClose.Create(ScreenName.EmotePlay));
                    a.events.AddEvent(EventScreenClose.Create(ScreenName.Card));
                    a.events.AddEvent(EventScreenClose.Create(ScreenName.PartyDetails));

                    a.events.AddEvent(EventScreenClose.Create(ScreenName.EndRun));
                    
                    // Close actively-looping ambient character emotes
                    a.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.EndRun1));
                    // All four end-run preview slots are closed whatever the party size, so slots
                    // left unused by a smaller party are closed too.
                    a.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.EndRun2));
                    a.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.EndRun3));
                    a.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.EndRun4));

                    // End credits check
                    if (ShouldShowEndCredits(a))
                    {
                        // Credits take priority over the logbook and the hub. The record written
                        // next uses the same id that ShouldShowEndCredits reads in its second
                        // query. Once the buffered command applies, that check returns false, and
                        // the next exit goes to the logbook or the hub.
                        a.events.AddEvent(EventScreenOpen.Create(ScreenName.Credits));
                        a.worldClient.BufferWorldCommand(new WorldCommandSetPlayerRecord(
                            a.networkRo.LocalEntityHandleInWorld, 
                            "9gzoK2C5", // PlayerRecordEndCreditsWatched
                            true));
                    }
                    // Logbook interception: if the player ended a daily challenge, a new season stage, or
                    // a new class, transition to the logbook so they can see season/daily/class
                    // sequencing before returning to the hub or continuing.
                    else if (ShouldTransitionToLogbookSequencing(a))
                    {
                        // Computed only on the logbook branch, even when the run was not a daily
                        // challenge. The leaderboard option is the current party member count, for
                        // example 3 for a three-member party.
                        var dayOffset = DailyChallengeHelper.GetDayOffsetOfCurrentDailyChallenge(
                            a.worldStateRo, a.assetLibrary);
                        a.events.AddEvent(EventOpenLogbookScreen.Create(
                            openReason: LogbookScreen.OpenReason.EndRunFlow,
                            initialTab: LogbookScreenVisual.Tab.Season,
                            questType: default(QuestType),
                            questData: null,
                            leaderboardPlayerCountOption: a.partyRo.GetNumPartyMembers(),
                            leaderboardFocusPlayerOnOpen: true,
                            dailyChallengeOffset: dayOffset));
                    }
                    else
                    {
                        // Reached when both the credits check and the logbook check return false,
                        // including when the local entity is invalid or the world is the intro
                        // stage.
                        LoadWorldSystemHelper.ReturnToHubFromScreen(a.loadWorldState, a.screens, a.events);
                    }
                });
            };

            visual.OnEmoteButtonPressed = () =>
            {
                // Decides between open and close at callback time from whether EmotePlay is open
                // and visible, so the button acts as a toggle. The open and close handlers below
                // then mirror that state on the visual.
                AddCallback(c =>
                {
                    // Toggle the emote wheel
                    // No cost atm.
                    if (c.screens.IsScreenOpenAndVisible(ScreenName.EmotePlay, out _))
                    {
                        c.events.AddEvent(EventCloseEmotePlayScreen.Create());
                    }
                    else
                    {
                        c.events.AddEvent(EventOpenEmotePlayScreen.Create());
                    }
                });
            };

            visual.OnPartyDetailsButtonPressed = () =>
            {
                AddCallback(d =>
                {
                    // Open the Party Details screen
                    // No cost atm.
                    d.events.AddEvent(EventOpenPartyDetailsScreen.Create());
                });
            };

            // Ability details callback
            visual.OnAbilityDetailsRequested = (ui, ownerEntHandle) =>
            {
                AddCallback(e =>
                {
                    // The card screen opens only for a valid ability handle. Clicking a slot whose
                    // handle is invalid does nothing.
                    WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle = ui.AbilityHandle;
                    if (abilityInUseHandle.IsValid)
                        e.events.AddEvent(EventOpenCardScreen.Create(ownerEntHandle, abilityInUseHandle));
                });
            };

            // Ability hover callback
            visual.OnAbilityHovered = (ui, ownerEntHandle) =>
            {
                AddCallback(f =>
                {
                    // A tooltip is raised only for a valid ability handle, while the matching
                    // unhover callback always sends EventUnhoverUI, so unhovering an empty slot
                    // still clears cleanly.
                    WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle = ui.AbilityHandle;
                    if (abilityInUseHandle.IsValid)
                    {
                        // Specific positions don't matter as this will be below everything else
                        PartyDetailsScreen.GetTooltipPositions(
                            ui.transform, 
                            out Vector3 tooltipPadding, 
                            out Vector3 tooltipPosition, 
                            out Vector3 compareTooltipPosition, 
                            out Vector3 comparePadding);

                        f.events.AddEvent(EventHoverUI.Create(
                            ownerEntHandle, 
                            abilityInUseHandle, 
                            false, 
                            tooltipPadding, 
                            tooltipPadding,
                            TooltipAnchor.MiddleBottom));
                    }
                });
            };
            
            // Ability unhover callback
            visual.OnAbilityUnhovered = () =>
            {
                AddCallback(g =>
                {
                    // Every unhover callback in this method sends the same argument-free
                    // EventUnhoverUI, whichever kind of hover came before it.
                    g.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Item details callback
            visual.OnItemDetailsRequested = (ui, ownerEntHandle) =>
            {
                AddCallback(h =>
                {
                    // Items are tested for null data rather than for a valid handle. The item
                    // entity handle travels with the item data to the card screen.
                    IItemable itemAbstractHandle = ui.ItemData;
                    if (itemAbstractHandle != null)
                        h.events.AddEvent(EventOpenCardScreen.Create(ownerEntHandle, itemAbstractHandle, ui.ItemEntityHandle));
                });
            };
            
            // Item hover callback
            visual.OnItemHovered = (ui, ownerEntHandle) =>
            {
                AddCallback(i =>
                {
                    IItemable itemable = ui.ItemData;

                    // Same null test as the item details callback: a slot with no item data raises
                    // no tooltip.
                    if (itemable != null)
                    {
                        // Specific positions don't matter as this will be below everything else
                        PartyDetailsScreen.GetTooltipPositions(
                            ui.transform, 
                            out Vector3 tooltipPadding, 
                            out Vector3 tooltipPosition, 
                            out Vector3 compareTooltipPosition, 
                            out Vector3 comparePadding);

                        i.events.AddEvent(EventHoverUI.Create(ownerEntHandle, itemable, ui.ItemEntityHandle,
                            tooltipPadding, tooltipPadding, TooltipAnchor.MiddleBottom));
                    }
                });
            };
            
            // Item unhover callback
            visual.OnItemUnhovered = () =>
            {
                AddCallback(j =>
                {
                    j.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Vestige set hover callback
            visual.OnVestigeSetHovered = (vestigeSet, ownerEntHandle, transform) =>
            {
                // Vestige set, class and trinket hovers have no validity test before building the
                // tooltip, so each of those hovers always raises one.
                AddCallback(l =>
                {
                    // Specific positions don't matter as this will be below everything else
                    PartyDetailsScreen.GetTooltipPositions(
                        transform,
                        out Vector3 tooltipPadding,
                        out Vector3 tooltipPosition, 
                        out Vector3 compareTooltipPosition,
                        out Vector3 comparePadding);
                    
                    l.events.AddEvent(EventHoverUI.Create(ownerEntHandle, vestigeSet, 
                        tooltipPadding, tooltipPadding, TooltipAnchor.MiddleBottom));
                });
            };
            
            // Vestige set unhover callback
            visual.OnVestigeSetUnhovered = () =>
            {
                AddCallback(m =>
                {
                    m.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // Class hover callback
            visual.OnClassHovered = (characterClass, ownerEntHandle, transform) =>
            {
                AddCallback(o =>
                {
                    // Specific positions don't matter as this will be below everything else
                    PartyDetailsScreen.GetTooltipPositions(
                        transform,
                        out Vector3 tooltipPadding,
                        out Vector3 tooltipPosition, 
                        out Vector3 compareTooltipPosition,
                        out Vector3 comparePadding);
                    
                    o.events.AddEvent(EventHoverUI.Create(
                        ownerEntHandle, characterClass, tooltipPadding, tooltipPadding, TooltipAnchor.MiddleBottom));
                });
            };
            
            // Class unhover callback
            visual.OnClassUnhovered = () =>
            {
                AddCallback(p =>
                {
                    p.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // Trinket hover callback
            visual.OnTrinketHovered = (trinket, ownerEntHandle, transform) =>
            {
                AddCallback(q =>
                {
                    // Specific positions don't matter as this will be below everything else
                    PartyDetailsScreen.GetTooltipPositions(
                        transform, 
                        out Vector3 tooltipPadding, 
                        out Vector3 tooltipPosition, 
                        out Vector3 compareTooltipPosition, 
                        out Vector3 comparePadding);

                    q.events.AddEvent(EventHoverUI.Create(
                        ownerEntHandle, 
                        trinket,
                        true, 
                        tooltipPadding, 
                        tooltipPadding,
                        TooltipAnchor.MiddleBottom));
                });
            };
            
            // Trinket unhover callback
            visual.OnTrinketUnhovered = () =>
            {
                AddCallback(r =>
                {
                    r.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // Passive hover callback
            visual.OnPassiveHovered = (status, statusHandle, ownerEntHandle, transform) =>
            {
                AddCallback(s =>
                {
                    // Specific positions don't matter as this will be below everything else
                    PartyDetailsScreen.GetTooltipPositions(
                        transform, 
                        out Vector3 tooltipPadding, 
                        out Vector3 tooltipPosition, 
                        out Vector3 compareTooltipPosition, 
                        out Vector3 comparePadding);

                    // The owner handle is passed in both of the first two handle positions,
                    // followed by the status and its handle.
                    s.events.AddEvent(EventHoverUI.Create(ownerEntHandle, ownerEntHandle, status, statusHandle, 
                        tooltipPadding, tooltipPadding, TooltipAnchor.MiddleBottom, false));
                });
            };
            
            // Passive unhover callback
            visual.OnPassiveUnhovered = () =>
            {
                AddCallback(t =>
                {
                    t.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            // Daily Challenge hover callback
            visual.OnDailyHovered = (titleKey, descriptionKey, pos) =>
            {
                AddCallback(
                    (u =>
                    {
                        // Both keys are localized at callback time. The tooltip is attached to the
                        // local player's entity, uses the given position for both placement
                        // arguments, and is anchored left-top, unlike the other hovers here, which
                        // anchor middle-bottom.
                        var title = u.localizationRo.Localize(titleKey);
                        var description = u.localizationRo.Localize(descriptionKey);
                        u.events.AddEvent(EventHoverUI.Create(
                            u.networkRo.LocalEntityHandleInWorld, title, description, null, pos, pos, 
                            TooltipAnchor.LeftTop));
                    }));
            };
            
            // Daily Challenge unhover callback
            visual.OnDailyUnhovered = () =>
            {
                AddCallback(v =>
                {
                    v.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // Get the audio events to play for this screen
            victoryScreenMusic = visual.GetVictoryScreenMusic();
            defeatScreenMusic = visual.GetDefeatScreenMusic();

            // Play the music for the run outcome
            RunEndType runEndType = comps.runTrackingDbRo.GetRunEndType();
            // Only Victory and Defeat play music; any other end type leaves the screen silent. An
            // EventReference with IsNull true, meaning no event is assigned, is skipped, so
            // PlayMusic is never asked for an empty GUID.
            switch (runEndType)
            {
                case RunEndType.Victory:
                    if (!victoryScreenMusic.IsNull)
                    {
                        comps.audioRequest.PlayMusic(victoryScreenMusic.Guid);
                    }
                    break;

                case RunEndType.Defeat:
                    if (!defeatScreenMusic.IsNull)
                    {
                        comps.audioRequest.PlayMusic(defeatScreenMusic.Guid);
                    }
                    break;
            }

            // Add a Gamepad UI Layer
            comps.events.AddEvent(EventGamepadUILayerAdded.Create(this.GetScreenName()));
        }

        /// <summary>
        /// Without a visual, events are only queued here. Once a visual exists,
        /// UpdateInternalWithVisual dispatches them through HandleEvents.
        /// </summary>
        protected override void UpdateInternal(Components comps)
        {
            if (!HasVisual())
            {
                // No visual is impossible if this screen is maintained with buffered requests
                // Ensure that the events are processed anyway on the frame that they were added
                EventHandlers.QueueEvents(comps.events);
            }
        }

        protected override void UpdateInternalWithVisual(EndRunScreenVisual visual, Components comps)
        {
            EntityHandle playerHandle = comps.networkRo.LocalEntityHandleInWorld;
            // Until the local entity handle is valid, SetVisual, event dispatch and preview
            // updates are all skipped for that frame.
            if (playerHandle.IsInvalid)
            {
                return;
            }

            // Push initial data to visual
            if (!isSet)
            {
                // Set before the call, so SetVisual is not retried on a later frame even if it
                // throws partway through.
                isSet = true;
                SetVisual(visual, playerHandle, comps);
            }

            // Call all event handlers
            EventHandlers.HandleEvents(comps.events, comps);
            
            // Runs every frame after event handling, unlike SetVisual, which runs once.
            visual.UpdatePlayerPreviews(comps.vfxState, comps.worldStateRo);
        }

        private void SetVisual(EndRunScreenVisual visual, EntityHandle playerHandle, Components comps)
        {
            WorldEngine.IReadonly worldEngineRo = comps.worldEngineRo;
            WorldState.IReadonly worldStateRo = comps.worldStateRo;
            AbilityDB.IReadonly abilityDbRo = comps.abilityDbRo;
            InventoryDB.IReadonly inventoryDbRo = comps.inventoryDbRo;
            RunTrackingDB.IReadonly runTrackingDbRo = comps.runTrackingDbRo;
            RunTrackingSystem.State.IReadonly runTrackingSystemStateRo = comps.runTrackingSystemStateRo;
            StatusEffectDB.IReadonly statusEffectDbRo = comps.statusEffectDbRo;
            UnitCombatDB.IReadonly unitCombatDbRo = comps.unitCombatDbRo;
            WorldGenerationDB.IReadonly worldGenerationDbRo = comps.worldGenerationDbRo;
            CharacterClassDB.IReadonly characterClassDbRo = comps.characterClassDbRo;
            AssetLibrary assetLibrary = comps.assetLibrary;
            QuestDB.IReadonly questDbRo = comps.questDbRo;

            // Initializes the visual before visual.Set and before any SetPlayerPreview call below.
            visual.Initialize(comps.networkRo.LocalEntityHandleInWorld, comps.clientAssetDb, comps.events.GetEventDB(), comps.resources, comps.assetLibrary);
            
            // Setup the information for the specific screen visual
            var loc = "UI_EndRunScreen_UnknownBoss";

            // If the boss guid does not resolve (a lost run has defeated none), the unknown boss key
            // is shown; the stage lookup below falls back to the unknown stage key and empty art
            // addresses in the same way.
            if (assetLibrary.TryGetData(runTrackingDbRo.GetDefeatedBossGuid(), out UnitData bossData, false))
            {
                loc = bossData.NameKey;
            }

            // Decides whether a daily-challenge score breakdown is computed. For any other run,
            // null reaches visual.Set.
            var isDailyChallenge = worldGenerationDbRo.GetIsDailyChallenge();

            var stageLoc = "UI_EndRunScreen_UnknownStage";
            // These empty art addresses, like the unknown stage key, are what the visual receives
            // when the stage guid does not resolve.
            var bgArtArt = "";
            var lossArt = "";

            if (assetLibrary.TryGetData(worldGenerationDbRo.GetStageGuid(), out Stage stage))
            {
                stageLoc = stage.NameKey;
                bgArtArt = stage.AssetAddressBgArt;
                lossArt = stage.AssetAddressBgArtLoss;
            }
            
            // Read from the same run tracking view as the music choice in OnRegisterVisual, so
            // music and layout agree on the outcome.
            RunEndType runEndType = runTrackingDbRo.GetRunEndType();
            DailyChallengeScoreBreakdown? dailyChallengeScore = null;
            if (isDailyChallenge)
            {
                dailyChallengeScore = DailyChallengeHelper.CalculateComponentizedDailyChallengeScore(
                    playerHandle, worldStateRo, assetLibrary);
            }
            
            // Status Effects
            IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> statusEffects = Array.Empty<ClientUnitState.ClientUnitStatusEffectStateData>();
            // When the client holds no status-effect data for the player, the shared empty array
            // is passed instead of null.
            if (comps.clientUnitStateRo.TryGetUnitStatusEffects(playerHandle, out var statusEffectStateData))
            {
                statusEffects = statusEffectStateData;
            }
            
            // Superlatives
            using var _0 = GenericPools.GetList<PlayerSuperlativeEndRunEntry>(out var superlativesGlobal);

            var superlativeSets = assetLibrary.GetOrLoadGlobalGameData().GetActiveSuperlativeSetDatas();
            SuperlativeSetData runSuperlativeSet = null;
            // Takes the first active set marked IsRunSet; any later run set in the list is
            // ignored.
            foreach (var superlativeSet in superlativeSets)
            {
                if (superlativeSet.IsRunSet)
                {
                    runSuperlativeSet = superlativeSet;
                    break;
                }
            }
            
            // If there is no run set, the assert reports it and the null check right after leaves
            // superlativesGlobal empty, so visual.Set receives no accolades.
            Log.Assert(LogGroups.UI, runSuperlativeSet != null,
                $"No {nameof(SuperlativeSetData)} in {nameof(GlobalGameData)} is marked as a run set. Cannot render accolades in {nameof(EndRunScreen)}.");

            if (runSuperlativeSet != null)
            {
                foreach (PartyMember partyMember in comps.partyRo.Members)
                {
                    // Members without a combat entity are skipped here and contribute no entries.
                    var entityHandle = unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                    if (entityHandle.IsValid)
                    {
                        // The branch depends on the whole party's size, not on this member. With
                        // two or more members every member gets team-best entries; with exactly
                        // one, personal bests are used.
                        if (comps.partyRo.Members.Length > 1)
                        {
                            using var _1 =
                                GenericPools.GetList<SuperlativeData>(out var teamBestSuperlatives);

                            comps.runTrackingSystemStateRo.GetTeamBestSuperlatives(
                                entityHandle, runSuperlativeSet, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, teamBestSuperlatives);
                            
                            foreach (var teamBestSuperlative in teamBestSuperlatives)
                            {
                                // The boolean argument is true on this team-best path and false on
                                // the personal-best path below, matching the AccoladeType stored
                                // in each entry.
                                var value = SuperlativeHelper.GetSuperlativeValue(
                                    entityHandle, teamBestSuperlative, true, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
                                
                                // Only values above zero become entries. For example, a
                                // superlative that computes to 0 for this member is dropped.
                                if (value > 0)
                                {
                                    var variableData = new PlayerSuperlativeEndRunEntry(
                                        entityHandle, partyMember.characterDisplayName, teamBestSuperlative, value, SuperlativeUI.AccoladeType.TeamBest);
                                    superlativesGlobal.Add(variableData);
                                }
                            }
                        }
                        else
                        {
                            // For solo play we'll show player bests.  Team bests are for cooperative lifetime superlative
                            // tracking and do not serve much use in solo play.
                            using var _2 =
                                GenericPools.GetList<SuperlativeData>(out var personalBestSuperlatives);

                            comps.runTrackingSystemStateRo.GetPersonalBestSuperlatives(
                                entityHandle, runSuperlativeSet, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, personalBestSuperlatives);
                            
                            foreach (var personalBestSuperlative in personalBestSuperlatives)
                            {
                                var value = SuperlativeHelper.GetSuperlativeValue(
                                    entityHandle, personalBestSuperlative, false, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
                                
                                if (value > 0)
                                {
                                    var variableData = new PlayerSuperlativeEndRunEntry(
                                        entityHandle, partyMember.characterDisplayName, personalBestSuperlative, value, SuperlativeUI.AccoladeType.PersonalBest);
                                    superlativesGlobal.Add(variableData);
                                }
                            }
                        }
                    }
                }

                // With several members, each member keeps at most one of their own entries, picked
                // at random. For example, member A with two entries, B with none and C with one
                // gives one of A's two entries, nothing for B and C's single entry: two in total.
                if (comps.partyRo.Members.Length > 1)
                {
                    // Distribute different Superlative wins to different party members across the party when more than one party member could win.
                    var rng = new RNG(ConsistentHash.GetHash(comps.partyRo.PartyId));
                    // Picks go into a separate list so that superlativesGlobal is not changed
                    // while it is still being filtered per member.
                    using var _4 = GenericPools.GetList<PlayerSuperlativeEndRunEntry>(out var distributedSuperlativesGlobal);
                    foreach (PartyMember partyMember in comps.partyRo.Members)
                    {
                        var entityHandle = unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId);
                        if (!entityHandle.IsValid)
                            continue;
                        
                        // Filters this member's entries into a new list before drawing. A member
                        // with no entries adds nothing.
                        if (superlativesGlobal
                            .Where(e => e.entityHandle == entityHandle)
                            .ToList()
                            .TryGetRandomElement(rng, out var randomSuperlativeEntityData, out _))
                        {
                            distributedSuperlativesGlobal.Add(randomSuperlativeEntityData);
                        }
                    }
                    // The per-member picks replace the full list. The sort then orders the entries
                    // by player name, ignoring case.
                    superlativesGlobal.Clear();
                    superlativesGlobal.AddRange(distributedSuperlativesGlobal);
                    // Sort by name for deterministic order
                    superlativesGlobal.Sort((a, b) => string.Compare(a.playerName, b.playerName, StringComparison.OrdinalIgnoreCase));
                }
            }
            
            // The second output of the tier lookup is discarded; only the tier data reaches
            // visual.Set.
            DifficultyTierData difficultyTierData = DifficultyHelper.GetDifficultyTierData(
                assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDbRo.GetRunDifficultyLevel(), out _);
            
            ChallengeRunData challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDbRo.GetChallengeRunDataGuid(), assetLibrary);
            
            // Set up the actual visual
            visual.Set(runEndType, difficultyTierData, challengeRunData, dailyChallengeScore, loc, stageLoc, bgArtArt, lossArt, 
                comps.partyRo.Members.Length, playerHandle, worldEngineRo, worldStateRo, statusEffects, superlativesGlobal, comps.localizationRo, assetLibrary);
                     
            // Preview slots come from the run's player entities rather than from party members.
            // Sorting moves the local player to index 0 so it fills the first preview.
            using var _3 = GenericPools.GetList<EntityHandle>(out var playerEntityHandles);
            PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerEntityHandles);
            
            // Put local player first in the list
            playerEntityHandles.Sort((a, b) =>
            {
                // Ranks the local player 0 and everyone else 1. List.Sort is not stable, so the
                // other players need not keep the order in which they were found.
                int sortA = a == playerHandle ? 0 : 1;
                int sortB = b == playerHandle ? 0 : 1;
                return sortA.CompareTo(sortB);
            });

            // The loop index doubles as the preview slot number given to the visual.
            var playerCount = playerEntityHandles.Count;
            for (int i = 0; i < playerCount; i++)
            {
                EntityHandle playerEntityHandle = playerEntityHandles[i];
                string playerName = unitCombatDbRo.GetDisplayName(playerEntityHandle);
                visual.SetPlayerPreview(playerEntityHandles[i], playerName, i, comps.vfxState, comps.worldStateRo);
            }
            
            // For cosmetics which are supposed to play immediately on visual set
            CosmeticSlotType emoteSlot = runEndType == RunEndType.Victory ? CosmeticSlotType.EmoteVictory : CosmeticSlotType.EmoteDefeat;
            // Any end type other than Victory uses the defeat emote slot. When the local player
            // has a cosmetic in that slot, an EventOnPlayCosmetic is added right away so it plays
            // as soon as the screen is set.
            if(CosmeticsHelper.TryGetCosmeticInSlot(playerHandle, emoteSlot, inventoryDbRo, characterClassDbRo, assetLibrary, out CosmeticData cosmeticData))
            {
                comps.events.AddEvent(EventOnPlayCosmetic.Create(playerHandle, cosmeticData.Guid, true));
            }
        }
        
        /// <summary>
        /// Ignored when there is no visual or when the change does not report playing. Only a
        /// playing state whose cosmetic id resolves in the asset library starts an emote on that
        /// unit's preview.
        /// </summary>
        private void HandleEventOnCosmeticPlayStateChanged(EventOnCosmeticPlayStateChanged ev, bool wasQueued, Components comps)
        {
            EndRunScreenVisual visual = GetVisualSpecific();
            
            if (visual != null && ev.WorldStateChange.Playing)
            {
                if (comps.assetLibrary.TryGetData(ev.WorldStateChange.CosmeticDataId, out CosmeticData cosmeticData, true))
                {
                    visual.PlayEmote(ev.WorldStateChange.UnitEntityHandle, cosmeticData);
                }
            }
        }
        
        /// <summary>
        /// Keeps the visual's emote-screen flag in step with the toggle. With no visual the event
        /// has no effect here.
        /// </summary>
        private void HandleEventOpenEmotePlayScreen(EventOpenEmotePlayScreen ev, bool wasQueued, Components comps)
        {
            EndRunScreenVisual visual = GetVisualSpecific();
            
            if (visual != null)
            {
                visual.SetEmoteScreenOpen(true);
            }
        }
        
        private void HandleEventCloseEmotePlayScreen(EventCloseEmotePlayScreen ev, bool wasQueued, Components comps)
        {
            EndRunScreenVisual visual = GetVisualSpecific();
            
            if (visual != null)
            {
                visual.SetEmoteScreenOpen(false);
            }
        }
        
        /// <summary>
        /// Returns true only when the first record is set and the second is not. Sequence viewed
        /// and credits not watched gives true; both set gives false; sequence not viewed gives
        /// false whatever the second record holds.
        /// </summary>
        private bool ShouldShowEndCredits(Components comps)
        {
            bool hasViewedEndCreditSequence = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(
                comps.networkRo.LocalEntityHandleInWorld,
                "DfN6GWGF", // PlayerRecordEndCreditSequenceViewed
                comps.worldEngineRo,
                comps.worldStateRo,
                comps.assetLibrary);
            bool hasSeenEndCredits = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(
                comps.networkRo.LocalEntityHandleInWorld,
                "9gzoK2C5", // PlayerRecordEndCreditsWatched
                comps.worldEngineRo,
                comps.worldStateRo,
                comps.assetLibrary);
            return hasViewedEndCreditSequence && !hasSeenEndCredits;
        }

        /// <summary>
        /// Returns true when the just-ended run should be followed by a logbook sequencing
        /// moment instead of returning straight to the hub. Conditions (any):
        ///   - the run counted as a started daily challenge,
        ///   - the class level or xp changed during this run, or
        ///   - the ranked difficulty stat for the party size changed during this run.
        /// The intro stage never qualifies.
        /// </summary>
        private bool ShouldTransitionToLogbookSequencing(Components comps)
        {
            // The combat and world generation views are taken from worldStateRo here rather than
            // from the matching Components fields.
            var runStateRo = comps.runTrackingSystemStateRo;
            var worldStateRo = comps.worldStateRo;
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            var localEntity = comps.networkRo.LocalEntityHandleInWorld;

            // The intro stage never interrupts the flow.
            if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRo, comps.assetLibrary.GetOrLoadGlobalGameData()))
            {
                return false;
            }
            // Without a local combat entity none of the stat comparisons below can run, so false
            // is returned and the exit falls through to the hub.
            if (localEntity.IsInvalid || !unitCombatDbRo.GetHasEntity(localEntity))
            {
                return false;
            }

            // 1. Daily Challenge runs that count as started.
            if (WorldGenerationHelper.IsCurrentRunDailyChallengeThatCountsAsStarted(worldGenerationDbRo))
            {
                // Checked before any class stat, so a counted daily challenge returns true even
                // when no progress was made.
                return true;
            }

            // 2. Class progress this run: the class level or xp differs from what was present at run start.
            var initialClassLevel = runStateRo.InitialLevel;
            // For example, a run that started at level 3 and ends at level 4 returns true here
            // without looking at xp. Equal levels fall through to the xp check.
            var currentClassLevel = unitCombatDbRo.GetFunctionalStat(localEntity, "ggntvzpF"); // PlayerRunLevel
            if (initialClassLevel != currentClassLevel)
            {
                return true;
            }
            // For example, a run at the same level with 120 xp at start and 180 now returns true.
            var initialClassXp = runStateRo.InitialXp;
            var currentClassXp = unitCombatDbRo.GetFunctionalStat(localEntity, "RPXu6D7I"); // PlayerRunXP
            if (initialClassXp != currentClassXp)
            {
                return true;
            }

            // 3. Season stage progress: compare the per-party-size ranked difficulty stat against run start.
            if (runStateRo.WorldStateAtRunStartRo != null)
            {
                // Both values read the same stat, chosen from the player count in the run-start
                // snapshot. Without a snapshot this step is skipped and the method returns false.
                var compareWorldState = runStateRo.WorldStateAtRunStartRo;
                var compareUnitCombatDb = compareWorldState.GetUnitCombatDBRo();
                var partySize = PlayerRecordHelper.GetNumPlayersInRun(compareUnitCombatDb);
                var preferredStat = StatDataGuids.GetRankedDifficultyStat(partySize);
                var initialPreferred = compareUnitCombatDb.GetFunctionalStat(localEntity, preferredStat);
                var currentPreferred = unitCombatDbRo.GetFunctionalStat(localEntity, preferredStat);
                if (initialPreferred != currentPreferred)
                {
                    return true;
                }
            }

            // Reached only when none of the three progress conditions held.
            return false;
        }
        
        #region Components

        /// <summary>
        /// Holds references fetched once in InitInternal. The screen's methods read these fields
        /// instead of returning to the app state.
        /// </summary>
        public sealed class Components : BaseScreen<EndRunScreenVisual, Components>.Components
        {
            public WorldEngine.IReadonly worldEngineRo;
            public WorldState.IReadonly worldStateRo;
            public AbilityDB.IReadonly abilityDbRo;
            public InventoryDB.IReadonly inventoryDbRo;
            public RunTrackingDB.IReadonly runTrackingDbRo;
            public RunTrackingSystem.State.IReadonly runTrackingSystemStateRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public VisualEffectsSystem.State.IFxRequest vfxState;
            public LoadWorldSystem.State loadWorldState;
            public QuestDB.IReadonly questDbRo;
            public PartySystem.State.IReadonly partyRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public WorldClient worldClient;

			/// <summary>
			/// Most database views come from the world state view fetched just above, so
			/// worldStateRo must be assigned before them. runTrackingSystemStateRo, partyRo,
			/// clientUnitStateRo and the asset and effect references come from the app state
			/// instead.
			/// </summary>
			public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldClient = appState.WorldClient;
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                inventoryDbRo = worldStateRo.GetInventoryDBRo();
                runTrackingDbRo = worldStateRo.GetRunTrackingDBRo();
                runTrackingSystemStateRo = appState.RunTrackingState;
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                vfxState = appState.VisualEffectsState;
                loadWorldState = appState.LoadWorld;
                questDbRo = worldStateRo.GetQuestDBRo();
                partyRo = appState.GetPartyRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            }

            /// <summary>
            /// Resets the world-state-derived database views to default. worldClient, worldEngineRo
            /// and the app-state references keep their values until the next InitInternal
            /// overwrites them.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = default;
                abilityDbRo = default;
                inventoryDbRo = default;
                runTrackingDbRo = default;
                statusEffectDbRo = default;
                unitCombatDbRo = default;
                worldGenerationDbRo = default;
                characterClassDbRo = default;
                questDbRo = default;
			}
        }

        #endregion
    }
}
