/*
 * Manages the daily challenge details popup. When the visual registers, its UI callbacks are bound
 * to events, it is filled for the current party size, and a gamepad UI layer is added. Closing
 * goes through a subscribed event that fades out, then unloads the scene, destroys the screen and
 * removes that layer. The visual reports player count as a zero-based dropdown index, and it is
 * turned into a one-based count before it selects the active challenge or opens the leaderboard.
 * Most callbacks queue their work through AddCallback and use the components passed to it; the
 * close button adds its event directly with the registration-time components.
 */
using System;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.DailyChallengeDetails)]
    public sealed class DailyChallengeDetailsScreen : BaseScreen<DailyChallengeDetailsScreenVisual, DailyChallengeDetailsScreen.Components>
    {
        public sealed class Components : BaseScreen<DailyChallengeDetailsScreenVisual, DailyChallengeDetailsScreen.Components>.Components
        {
            /// <summary>
            /// Read by UpdateVisualsForPlayerCount to find the active daily challenge for a given
            /// player count.
            /// </summary>
            public WorldGenerationDB.IReadonly worldGenerationDbRo;
            public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
            public WorldClient worldClient;
            public ClientAssetDB clientAssetDb;
            public WorldState.IReadonly worldStateRo;
            public PartySystem.State.IReadonly partySystemStateRo;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
                assetLibrary = appState.AssetLibrary;
                worldClient = appState.WorldClient;
                clientAssetDb = appState.ClientAssetDB;
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                partySystemStateRo = appState.Party;
            }

            /// <summary>
            /// Only the two world-state views are cleared here; the client, asset and party
            /// references stay set.
            /// </summary>
            public override void DeinitInternal()
            {
                worldGenerationDbRo = null;
                worldStateRo = null;
            }
        }

        public override string GetVisualSceneToLoad()
        {
            return DailyChallengeDetailsScreenVisual.SceneName;
        }

        protected override SystemId EventSystemId
        {
            get
            {
                return SystemId.DailyChallengeDetailsScreen;
            }
        }

        public override ScreenName GetScreenName()
        {
            return ScreenName.DailyChallengeDetails;
        }

        public override string GetVisualResourceName()
        {
            return DailyChallengeDetailsScreenVisual.ResourceName;
        }

        /// <summary>
        /// The screen blocks other interactions exactly while it is open.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            return IsOpen();
        }

        protected override void OnRegisterVisual(DailyChallengeDetailsScreenVisual visual, Components comps)
        {
            visual.OnCloseSelected = () =>
            {
                comps.events.AddEvent(EventCloseDailyChallengeDetailsScreen.Create());
            };

            visual.OnPlayerCountChanged = (playerCountOptionIndex) =>
            {
                AddCallback(components =>
                {
                    // For example, dropdown option 0 gives a count of 1 player, and option 3 gives
                    // 4 players.
                    int playerCount = playerCountOptionIndex + 1; //Add 1 to go 0-index to 1-index
                    UpdateVisualsForPlayerCount(visual, components, playerCount);
                });
            };

            visual.OnLeaderboardButtonPressed = (playerCountOptionIndex) =>
            {
                AddCallback(components =>
                {
                    // The close event is queued before the logbook open event, so the details
                    // popup tears down as the leaderboard tab opens with the same one-based player
                    // count.
                    components.events.AddEvent(EventCloseDailyChallengeDetailsScreen.Create());
                    components.events.AddEvent(EventOpenLogbookScreen.Create(LogbookScreen.OpenReason.PlayerInput, LogbookScreenVisual.Tab.Leaderboard, questType:null, questData: null, playerCountOptionIndex + 1, false, 0));
                });
            };

            visual.OnCharacterClassHovered = (characterClassData, leftTooltipPos, rightTooltipPos) =>
            {
                AddCallback(components =>
                {
                    // The tooltip event takes the right position before the left one, anchored
                    // left-centre. The trinket version below adds an extra true flag before the
                    // positions.
                    components.events.AddEvent(EventHoverUI.Create(components.networkRo.LocalEntityHandleInWorld, characterClassData, rightTooltipPos, leftTooltipPos, TooltipAnchor.LeftCenter));
                });
            };

            visual.OnTrinketHovered = (trinketData, leftTooltipPos, rightTooltipPos) =>
            {
                AddCallback(components =>
                {
                    components.events.AddEvent(EventHoverUI.Create(components.networkRo.LocalEntityHandleInWorld, trinketData, true, rightTooltipPos, leftTooltipPos, TooltipAnchor.LeftCenter));
                });
            };

            visual.OnUnhovered = () =>
            {
                AddCallback(components =>
                {
                    components.events.AddEvent(EventUnhoverUI.Create());
                });
            };

            visual.Initialize(comps.localizationRo, comps.clientAssetDb, comps.events.GetEventDB());
            // The first fill uses the party's member count, so a two-member party sees the
            // two-player challenge and the dropdown starts at index 1.
            int playerCount = comps.partySystemStateRo.Members.Length;
            UpdateVisualsForPlayerCount(visual, comps, playerCount);

            AddCallback(c =>
            {
                c.events.AddEvent(EventGamepadUILayerAdded.Create(GetScreenName()));
            });
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            screenStateHelper.CheckCloseScreen();

            EventHandlers.Subscribe<EventCloseDailyChallengeDetailsScreen>(comps.events, HandleEventCloseDailyChallengeDetailsScreen, true); 
        }

        protected override bool UseStandardUpdateWithVisual => true;

        /// <summary>
        /// Rebuilds the visual for one player count. When there is no valid local entity, or no
        /// active challenge for that count, it returns without touching the visual, which keeps
        /// whatever it showed before.
        /// </summary>
        private void UpdateVisualsForPlayerCount(DailyChallengeDetailsScreenVisual visual, Components comps, int playerCount)
        {
            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
            {
                return;
            }

            var ac = comps.worldGenerationDbRo.GetActiveDailyChallenge(playerCount);

            if (ac == null)
            {
                return;
            }

            // Wraps the raw challenge with the local entity, world state, party and assets so the
            // visual reads prepared villain, book, mutator, trinket, class and scoring data.
            var activeChallengeWrapper = new ActiveDailyChallengeWrapper(comps.networkRo.LocalEntityHandleInWorld, ac, comps.worldStateRo, comps.partySystemStateRo, comps.assetLibrary);

            // Set Data
            visual.SetDailyChallenge(comps.networkRo.LocalEntityHandleInWorld, activeChallengeWrapper, playerCount, comps.localizationRo, comps.assetLibrary);
        }

        private void HandleEventCloseDailyChallengeDetailsScreen(EventCloseDailyChallengeDetailsScreen ev, bool wasQueued, Components comps)
        {
            // Removes any open tooltip at once, before the fade begins.
            comps.events.AddEvent(EventUnhoverUI.Create());

            // The teardown events are queued only after the fade completes, so the scene stays
            // loaded and visible during the transition.
            DoFadeTransitionToCloseScreen(comps, (comps) =>
            {
                comps.events.AddEvent(EventUnloadScene.Create(GetVisualSceneToLoad()));
                comps.events.AddEvent(EventScreenDestroy.Create(GetScreenName()));
                comps.events.AddEvent(EventGamepadUILayerRemoved.Create());
            });
        }
    }
}
