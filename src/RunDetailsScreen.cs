/*
 * Runs the run-details screen, where the party's rank and optional challenge are shown and chosen.
 * Components caches world, party, asset and account state from the application state. On
 * registration the visual's callbacks are turned into events: close, or EventPartyRankSet for both
 * a rank choice and an authored challenge pick. RefreshVisuals builds the list of rank options and
 * the party's current rank. It runs once at registration and again on every party refresh, so the
 * screen follows party changes. Closing fades out, then unloads the scene, destroys the screen and
 * removes the gamepad UI layer added at registration.
 */
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    [ScreenNameAttribute(ScreenName.RunDetails)]
    public sealed class RunDetailsScreen : BaseScreen<RunDetailsScreenVisual, RunDetailsScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.RunDetailsScreen;

        public sealed class Components : BaseScreen<RunDetailsScreenVisual, Components>.Components
        {
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public AssetLibrary assetLibrary;
            public ClientAssetDB clientAssetDb;
            public WorldClient worldClient;
            public PartySystem.State.IReadonly partySystemStateRo;
            public WorldState.IReadonly worldStateRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public IPlayerAccountSystemState playerAccountSystemState;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
                assetLibrary = appState.AssetLibrary;
                clientAssetDb = appState.ClientAssetDB;
                worldClient = appState.WorldClient;
                partySystemStateRo = appState.GetPartyRo();
                worldStateRo = worldClient.GetWorldStateRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                playerAccountSystemState = appState.PlayerAccount;
            }

            /// <summary>
            /// Only the world-derived read-only views are released here. The other references stay
            /// assigned.
            /// </summary>
            public override void DeinitInternal()
            {
                worldGenerationDbRo = null;
                worldStateRo = null;
                unitCombatDbRo = null;
            }
        }

        public override ScreenName GetScreenName()
        {
            return ScreenName.RunDetails;
        }

        public override string GetVisualSceneToLoad()
        {
            return "RunDetails";
        }

        public override string GetVisualResourceName()
        {
            return "RunDetailsScreenVisual";
        }

        public override bool DoesBlockInteractions()
        {
            // Blocks other interactions for as long as the screen is open.
            return IsOpen();
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            screenStateHelper.CheckCloseScreen();
            EventHandlers.Subscribe<EventCloseRunDetailsScreen>(comps.events, HandleEventCloseRunDetailsScreen);
            EventHandlers.Subscribe<EventPartyRefreshed>(comps.events, HandleEventPartyRefreshed);
        }

        protected override void OnRegisterVisual(RunDetailsScreenVisual visual, Components comps)
        {
            visual.OnCloseSelected = () =>
            {
                comps.events.AddEvent(EventCloseRunDetailsScreen.Create());
            };

            // Rank changes are not applied here. They go out as EventPartyRankSet through
            // AddCallback.
            visual.OnRankChoiceChanged = (difficultyTierData, optionalChallengeRunData) =>
            {
                AddCallback(comps =>
                {
                    comps.events.AddEvent(EventPartyRankSet.Create(difficultyTierData, optionalChallengeRunData));
                });
            };

            // Turns a guid into the challenge's data and the tier data for its TierDefinition,
            // then raises the same event as a rank choice. An unknown guid raises nothing.
            visual.OnAuthoredChallengeSelected = (guid) =>
            {
                AddCallback(comps =>
                {
                    if (comps.assetLibrary.TryGetData<SharedSOs.ChallengeRunData>(guid, out var challengeRunData))
                    {
                        var tier = challengeRunData.TierDefinition;
                        var difficultyTierData = DifficultyHelper.GetDifficultyTierDataAtTierNumber(comps.assetLibrary.GetOrLoadGlobalGameData(), tier);
                        comps.events.AddEvent(EventPartyRankSet.Create(difficultyTierData, challengeRunData));
                    }
                });
            };

            visual.Initialize(
                comps.networkRo.LocalEntityHandleInWorld,
                comps.clientAssetDb,
                comps.events.GetEventDB(),
                comps.localizationRo
            );

            RefreshVisuals(visual, comps);
            
            // Announces the gamepad layer only after the visual has been filled. The close handler
            // removes the layer again.
            AddCallback(comps =>
            {
                comps.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            });
        }

        protected override bool UseStandardUpdateWithVisual => true;

        private void RefreshVisuals(RunDetailsScreenVisual visual, Components comps)
        {
            using var gr = GenericPools.GetList<(SharedSOs.DifficultyTierData, SharedSOs.ChallengeRunData)>(out var rankChoiceOptionsBuffer);
            GetRankChoiceOptions(comps, rankChoiceOptionsBuffer);

            // The party's difficulty points decide the initial rank shown. The current challenge
            // comes from the guid stored on the party.
            var partyDifficultyPoints = DifficultyHelper.CalculateTeamRunDifficultyLevel(comps.partySystemStateRo.PartyId, comps.partySystemStateRo.GetNumPartyMembers(), comps.partySystemStateRo.RankedModeDifficultyLevelOverride, comps.worldStateRo);
            var initialRankData = DifficultyHelper.GetDifficultyTierData(comps.assetLibrary.GetOrLoadGlobalGameData(), partyDifficultyPoints, out _);
            var initialRankedChallengeRunData = DifficultyHelper.GetChallengeRunData(comps.partySystemStateRo.OptionalChallengeRunDataGuid, comps.assetLibrary);

            // The last option's tier is passed as the top choice. After GetRankChoiceOptions, this
            // is the highest ranked level the loop added, or the fixed challenge's tier if the
            // loop added none.
            visual.SetRankedRun(comps.networkRo.LocalEntityHandleInWorld, initialRankData, initialRankedChallengeRunData, rankChoiceOptionsBuffer[^1].Item1, comps.worldStateRo, comps.assetLibrary);
            // Leadership is worked out for the local player's current character and passed on with
            // the options.
            var isPartyLeader = comps.partySystemStateRo.IsPartyLeader(comps.playerAccountSystemState.PlayerId, comps.playerAccountSystemState.CurrentCharacterId);
            visual.SetRankChoiceOptions(rankChoiceOptionsBuffer, initialRankData, comps.partySystemStateRo.OptionalChallengeRunDataGuid, isPartyLeader);
        }

        private void HandleEventPartyRefreshed(EventPartyRefreshed ev, bool wasQueued, Components comps)
        {
            // Party refreshes can arrive while no visual is registered, and then there is nothing
            // to update.
            var visual = GetVisualSpecific();
            if (visual == null)
                return;

            RefreshVisuals(visual, comps);
        }

        void HandleEventCloseRunDetailsScreen(EventCloseRunDetailsScreen ev, bool wasQueued, Components comps)
        {
            // Clears any hover before the fade, so no hover state remains on a closing screen.
            comps.events.AddEvent(EventUnhoverUI.Create());
            DoFadeTransitionToCloseScreen(comps, comps =>
            {
                comps.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                comps.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
                comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            });
        }

        /// <summary>
        /// Fills results with the options in display order. The challenge for a fixed guid comes
        /// first, as long as ranked levels exist and that asset loads. Ranked levels follow without
        /// a challenge.
        /// </summary>
        void GetRankChoiceOptions(Components comps, System.Collections.Generic.List<(SharedSOs.DifficultyTierData, SharedSOs.ChallengeRunData)> results)
        {
            var unitCombatDb = comps.unitCombatDbRo;
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var rankedDifficultyLevelData = globalGameData.RankedDifficultyData.DifficultyLevelData;

            if(rankedDifficultyLevelData.Count > 0 && comps.assetLibrary.TryGetData<SharedSOs.ChallengeRunData>("K7Lj5nIH", out var fireZoomersChallenge))
            {
                var fireZoomersTierData = DifficultyHelper.GetDifficultyTierDataAtTierNumber(globalGameData, fireZoomersChallenge.TierDefinition);
                results.Add(new(fireZoomersTierData, fireZoomersChallenge));
            }
            
            int maxLvlIndex =
                DifficultyHelper.GetMaxPartyTierLevel(comps.networkRo.LocalEntityHandleInWorld, unitCombatDb, comps.assetLibrary.GetOrLoadGlobalGameData(), comps.partySystemStateRo.Members);
            // Adds levels 0 through maxLvlIndex, capped by the data. For example, a max of 2 with
            // five levels adds three entries, while a max of 4 with two levels adds two.
            for (int i = 0; i <= maxLvlIndex; i++)
            {
                if (i >= rankedDifficultyLevelData.Count)
                    break;

                results.Add(new(rankedDifficultyLevelData[i], null));
            }
        }
    }
}
