/*
 * Drives the run HUD panel that shows the villain, the difficulty tier, stage and daily-challenge
 * mutators, the local player's combiner-key status effects and the daily score. Initialization
 * subscribes handlers to world, party and score events. On each event a handler reads the
 * read-only databases held in Components and pushes the derived data into the visual. In the other
 * direction, hover callbacks from the visual are wrapped in AddCallback and turned into hover or
 * unhover UI events. Party refreshes and world syncs both rebuild the difficulty area, which also
 * re-lists status effects and unlocks the screen state helper.
 */
using static LansaLix.PartySystem;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using System;
using System.Linq;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.HudRunInfo)]
    public sealed class HudRunInfoScreen : BaseScreen<HudRunInfoScreenVisual, HudRunInfoScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.HudRunInfoScreen;

        public override ScreenName GetScreenName()
        {
            return ScreenName.HudRunInfo;
        }

        public override string GetVisualResourceName()
        {
            return "HudRunInfoScreenVisual";
        }

        /// <summary>
        /// The gameplay HUD and interface are always relevant and shouldn't block interactions.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            return false;
        }

        /// <summary>
        /// Registers all seven handlers, then lets the screen state helper decide whether to close
        /// at once. Each handler receives the shared Components, so it reads world state as it
        /// stands when the event is handled.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventScreenWorldSync>(comps.events, HandleEventScreenWorldSync);
            EventHandlers.Subscribe<EventOnArtifactAdded>(comps.events, HandleEventOnArtifactAdded);
            EventHandlers.Subscribe<EventOnUnitStatusEffectStacksAdded>(comps.events, HandleEventOnUnitStatusEffectStacksAdded);
            EventHandlers.Subscribe<EventOnUnitStatusEffectStacksRemoved>(comps.events, HandleEventOnUnitStatusEffectStacksRemoved);
            EventHandlers.Subscribe<EventOnVillainVoteFinished>(comps.events, HandleEventOnVillainVoteFinished);
            EventHandlers.Subscribe<EventOnDailyRunScoreUpdated>(comps.events, HandleEventOnDailyRunScoreUpdated);
            EventHandlers.Subscribe<EventPartyRefreshed>(comps.events, HandleEventPartyRefreshed);

            screenStateHelper.CheckCloseScreen();
        }

        protected override void OnRegisterVisual(HudRunInfoScreenVisual visual, Components comps)
        {
            // Each hover callback from the visual only schedules work through AddCallback, which
            // supplies the Components. The UI event is therefore built there rather than inside
            // the visual, and every tooltip is anchored RightTop at the hovered position.
            visual.OnMutatorHovered = (StageMutatorData stageMutatorData, Vector3 pos) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, stageMutatorData, pos, pos, TooltipAnchor.RightTop));
                });
            };

            // Passes the local player's handle in both entity positions, together with the
            // specific status effect instance handle. The trailing false is passed through as
            // given.
            visual.OnStatusEffectHovered = (StatusEffectData statusEffectData, Handle<StatusEffect> statusEffectHandle, Vector3 pos) =>
            {
                AddCallback((comps) =>
                {
                    var ev = EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld,
                        comps.networkRo.LocalEntityHandleInWorld, statusEffectData,
                        statusEffectHandle ,pos, pos, TooltipAnchor.RightTop, false);

                    comps.events.AddEvent(ev);
                });
            };


            visual.OnVillainAndDifficultyTierHovered = (VillainData villainData, DifficultyTierData difficultyTierData, ChallengeRunData challengeRunData, Vector3 pos, string dailyTitle, string dailyDescription) =>
            {
                AddCallback((comps) =>
                {
                    // In the hub no villain or difficulty tooltip is raised at all, even when data
                    // is supplied.
                    if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDbRo))
                    {
                        return;
                    }

                    // With villain, tier and challenge data all null nothing is sent. Any one of
                    // them being non-null is enough to create the tooltip.
                    if (villainData != null || difficultyTierData != null || challengeRunData != null)
                    {
                        var ev = EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, villainData, difficultyTierData, challengeRunData, pos, pos, TooltipAnchor.RightTop);
                        // The daily title and description from the visual are attached only during
                        // a daily challenge; otherwise they are ignored.
                        if (comps.worldGenerationDbRo.GetIsDailyChallenge())
                        { 
                            ev.AppendManualHelper(dailyTitle, dailyDescription);
                        }
                        comps.events.AddEvent(ev);
                    }
                });
            };

            visual.OnGenericHovered = (string title, string desc, Vector3 pos) =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventHoverUI.Create(comps.networkRo.LocalEntityHandleInWorld, title, desc, null, pos, pos, TooltipAnchor.RightTop));
                });
            };
            // One unhover event is sent whichever element was left, so a single hide clears any of
            // the tooltips above.
            visual.OnElementUnhovered = () =>
            {
                AddCallback((comps) =>
                {
                    comps.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            // The visual gets its asset database and event database before the first party-area
            // refresh pushes difficulty and status effect data into it.
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB());
            RefreshVisualPartyArea(comps);
        }

        protected override bool UseStandardUpdateWithVisual => true;

        /// <summary>
        /// Visibility follows IsCurrentWorldIntroStage: the panel is shown whenever the current
        /// world is not the intro stage. Villain, mutator and score data are pushed only in that
        /// case, while the party area is refreshed either way.
        /// </summary>
        void HandleEventScreenWorldSync(EventScreenWorldSync ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            var assetLibrary = comps.assetLibrary;
            if (visual != null)
            {
                var worldGenerationDbRo = comps.worldGenerationDbRo;
                var localplayer = comps.networkRo.LocalEntityHandleInWorld;
                var introStage = WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRo, comps.globalGameData);
                var isRankedRun = worldGenerationDbRo.GetIsRankedRun();
                var isNotHub = !introStage;
                visual.SetVisible(isNotHub);
                RefreshVisualPartyArea(comps);
                if (isNotHub)
                {
                    string villainGuid = worldGenerationDbRo.GetVillainGuid();
                    SetVillain(villainGuid, localplayer, comps.assetLibrary, visual);

                    // For ranked runs, adhoc mutators are only added here instead of being hooked up through EventOnArtifactAdded.
                    if (isRankedRun)
                    {
                        // Mutator guids that do not resolve to StageMutatorData, or whose data is
                        // hidden from the UI, are skipped without error.
                        foreach (var mutatorData in worldGenerationDbRo.GetStageMutatorsGuids())
                        {
                            if (assetLibrary.TryGetData(mutatorData, out StageMutatorData data, true))
                            {
                                if (!data.IsHiddenFromUI)
                                {
                                    visual.SetStageMutatorData(localplayer, data);
                                }
                            }
                        }
                    }

                    // Daily challenges list their mutators separately from stage mutators, so a
                    // run can fill both rows.
                    if (worldGenerationDbRo.GetIsDailyChallenge())
                    {
                        foreach (var mutatorData in worldGenerationDbRo.GetDailyChallengeMutatorGuids())
                        {
                            if (assetLibrary.TryGetData(mutatorData, out StageMutatorData data, true))
                            {
                                if (!data.IsHiddenFromUI)
                                {
                                    visual.SetDailyChallengeMutatorData(localplayer, data);
                                }
                            }
                        }
                        // The score is recomputed from world state, so after a sync the display
                        // matches current state without waiting for EventOnDailyRunScoreUpdated.
                        var score = DailyChallengeHelper.CalculateDailyChallengeScore(localplayer, comps.worldStateRo, comps.assetLibrary);
                        HandleUpdateScore(score);
                    }
                }
            }
        }

        void HandleEventOnArtifactAdded(EventOnArtifactAdded ev, bool wasQueued, Components comps)
        {
            // We only want to update visuals here when
            // 1. Ranked run - mid run additions shows up immediately, mutators from start will be handled in EventScreenWorldSync
            // 2. Daily challenge - it is here mutators are added.
            if (!comps.worldGenerationDbRo.GetIsRankedRun() && !comps.worldGenerationDbRo.GetIsDailyChallenge())
            {
                return;
            }

            // Hidden mutators never reach the visual, whatever the run type.
            if (ev.WorldStateChange.MutatorData.IsHiddenFromUI)
            {
                return;
            }

            var visual = GetVisualSpecific();
            if (visual != null)
            {
                // The mid-run check comes first, so a run that is both ranked and daily sends
                // mid-run mutators to the stage row and all others to the daily row. A ranked,
                // non-daily mutator that was not applied mid-run falls through both branches and
                // is left for the world sync.
                if (ev.WorldStateChange.WasAppliedMidRun && comps.worldGenerationDbRo.GetIsRankedRun())
                {
                    visual.SetStageMutatorData(comps.networkRo.LocalEntityHandleInWorld, ev.WorldStateChange.MutatorData);
                }
                else if (comps.worldGenerationDbRo.GetIsDailyChallenge())
                {
                    visual.SetDailyChallengeMutatorData(comps.networkRo.LocalEntityHandleInWorld, ev.WorldStateChange.MutatorData);
                }
            }
        }

        void HandleEventOnUnitStatusEffectStacksAdded(EventOnUnitStatusEffectStacksAdded ev, bool wasQueued, Components comps)
        {
            InnerHandleGenericEventStatusEffectStacksChanged(comps);
        }

        void HandleEventOnUnitStatusEffectStacksRemoved(EventOnUnitStatusEffectStacksRemoved ev, bool wasQueued, Components comps)
        {
            InnerHandleGenericEventStatusEffectStacksChanged(comps);
        }

        /// <summary>
        /// Rebuilds the combiner-key list from scratch. A status effect qualifies only if it has
        /// more than zero stacks, its data id resolves, its asset loads, and it is marked
        /// VisualizeInUILocation.CombinerKeys. The list is sent even when empty, so the visual can
        /// clear entries that are gone.
        /// </summary>
        void InnerHandleGenericEventStatusEffectStacksChanged(Components comps)
        {
            var localPlayerEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            // Without a valid local player entity there is nothing to list, and the current
            // display stays as it is.
            if (localPlayerEntityHandle.IsInvalid)
                return;

            var visual = GetVisualSpecific();
            if (visual == null)
                return;

            // The list comes from GenericPools and is handed back when the using block ends, so it
            // is only meant to be read during SetCombinerStatusEffects.
            using (GenericPools.GetList<(Handle<StatusEffect>, StatusEffectData)>(out var validStatusEffectInstances))
            {
                foreach (var statusEffectInstance in comps.statusEffectDbRo.GetStatusEffects(localPlayerEntityHandle))
                {
                    if (statusEffectInstance.Stacks > 0 && comps.statusEffectDbRo.TryFindStatusEffectDataId(localPlayerEntityHandle, statusEffectInstance.InstanceHandle, out var statusEffectDataId, false))
                    {
                        if (comps.assetLibrary.TryGetData<StatusEffectData>(statusEffectDataId, out var statusEffectData, true))
                        {
                            if (statusEffectData.GetVisualizeInUILocation() == VisualizeInUILocation.CombinerKeys)
                            {
                                validStatusEffectInstances.Add((statusEffectInstance.InstanceHandle, statusEffectData));
                            }
                        }
                    }
                }

                visual.SetCombinerStatusEffects(validStatusEffectInstances, localPlayerEntityHandle);
            }
        }

        void HandleEventOnVillainVoteFinished(EventOnVillainVoteFinished ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                var entityHandle = comps.networkRo.LocalEntityHandleInWorld;
                string villainGuid = ev.WorldStateChange.villainGuid;
                SetVillain(villainGuid, entityHandle, comps.assetLibrary, visual);
            }
        }

        /// <summary>
        /// An empty or null guid, or one with no VillainData asset, leaves the villain display
        /// unchanged rather than clearing it.
        /// </summary>
        void SetVillain(string villainGuid, EntityHandle playerEntHandle, AssetLibrary assetLibrary, HudRunInfoScreenVisual visual)
        {
            if (!string.IsNullOrEmpty(villainGuid))
            {
                if (assetLibrary.TryGetData<VillainData>(villainGuid, out var data, true))
                {
                    visual.SetVillainData(data, playerEntHandle);
                }
            }
        }

        void HandleEventOnDailyRunScoreUpdated(EventOnDailyRunScoreUpdated ev, bool wasQueued, Components comps)
        {
            HandleUpdateScore(ev.WorldStateChange.NewTotalScore);
        }

        /// <summary>
        /// Selects the difficulty level by context. In the hub it is the party's ranked tier level;
        /// in a ranked run it is the tier derived from the run's difficulty; anywhere else it stays
        /// 0. For example, a normal unranked run always indexes DifficultyLevelData[0]. The level
        /// then indexes the ranked difficulty table directly.
        /// </summary>
        void RefreshVisualPartyArea(Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                var worldGenerationDbRo = comps.worldGenerationDbRo;
                var isInHubMenu = WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo);
                var isRankedRun = worldGenerationDbRo.GetIsRankedRun();
                int difficultyLevel = 0;

                if (isInHubMenu)
                {
                    difficultyLevel = comps.partyRo.GetPartyRankedModeTierLevel(comps.globalGameData, comps.networkRo, comps.unitCombatDbRo);
                }
                else if (isRankedRun)
                {
                    difficultyLevel = DifficultyHelper.GetTierLevel(comps.globalGameData, worldGenerationDbRo.GetRunDifficultyLevel());
                }
                

                var difficultyData = comps.globalGameData.RankedDifficultyData.DifficultyLevelData[difficultyLevel];
                // Challenge run data comes from the party's optional guid, so it can change on
                // EventPartyRefreshed without any world change.
                var challengeRunData = DifficultyHelper.GetChallengeRunData(comps.partyRo.OptionalChallengeRunDataGuid, comps.assetLibrary);

                visual.SetDifficultyTierData(difficultyData, challengeRunData, difficultyLevel, isRankedRun, isInHubMenu);

                // Status effects are re-listed on every party or world refresh as well as on stack
                // changes.
                InnerHandleGenericEventStatusEffectStacksChanged(comps);

                // Unlocking happens only after tier and status effect data have been set, and only
                // when a visual exists.
                screenStateHelper.Unlock(visual);
            }
        }

        void HandleEventPartyRefreshed(EventPartyRefreshed ev, bool wasQueued, Components comps)
        {
            RefreshVisualPartyArea(comps);
        }

        /// <summary>
        /// Takes the full total rather than a delta: the score event passes NewTotalScore and the
        /// world sync passes a freshly calculated score, so repeated calls simply overwrite the
        /// shown value.
        /// </summary>
        void HandleUpdateScore(int newTotalScore)
        {
            HudRunInfoScreenVisual visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.SetDailyChallengeScore(newTotalScore);
            }
        }

        /// <summary>
        /// Holds the read-only views and assets the handlers use, filled from the client
        /// application state when the screen initializes.
        /// </summary>
        public sealed class Components : BaseScreen<HudRunInfoScreenVisual, Components>.Components
        {
            public WorldState.IReadonly worldStateRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public PartySystem.State.IReadonly partyRo;
            public IPlayerAccountSystemStateReadonly playerAccountSystemState;
            public ClientAssetDB clientAssetDb;
            public AssetLibrary assetLibrary;
            public GlobalGameData globalGameData;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                // The status effect, world generation and unit combat views are all taken from the
                // same world state view, so they describe one world.
                statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
                worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                partyRo = appState.GetPartyRo();
                playerAccountSystemState = appState.PlayerAccount;
                clientAssetDb = appState.ClientAssetDB;
                assetLibrary = appState.AssetLibrary;
                // Global game data is fetched once here and supplies the ranked difficulty table
                // indexed in RefreshVisualPartyArea.
                globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            }

            /// <summary>
            /// Only the four world-state views are cleared; the party, player account, asset
            /// database, asset library and global game data references stay set.
            /// </summary>
            public override void DeinitInternal()
            {
                worldStateRo = null;
                statusEffectDbRo = null;
                worldGenerationDbRo = null;
                unitCombatDbRo = null;
            }
        }
    }
}
