/*
 * Controls the party invite screen. It subscribes to the open, close and friends-list-request
 * events and hands the visual callbacks that queue events through AddCallback. Opening announces a
 * gamepad UI layer, refreshes both tabs, selects the Parties tab and shows the visual. The friends
 * tab merges the platform friend list with a backend activity response that arrives
 * asynchronously, then sorts the result and pushes it to the visual. The party tab is re-checked
 * every update but redrawn only when the member-count hash changes.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.PartyInvite)]
    public sealed class PartyInviteScreen : BaseScreen<PartyInviteScreenVisual, PartyInviteScreen.Components>
    {
        /// <summary>
        /// Holds the system states captured in InitInternal. DeinitInternal drops only the two
        /// database readers.
        /// </summary>
        public sealed class Components : BaseScreen<PartyInviteScreenVisual, Components>.Components
        {
            public IPlatformSystemState platform;
            public IPlayerAccountSystemState playerAccount;
            public LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo;
            public MessagingSystem.State messaging;
            public PartySystem.State party;
            public LansaLix.Ares.SharedSOs.GlobalGameData globalGameData;
            public NetworkSystem.State network;
            public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDbRo;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                platform = appState.Platform;
                playerAccount = appState.PlayerAccount;
                unitCombatDbRo = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetUnitCombatDBRo();
                messaging = appState.Messaging;
                party = appState.Party;
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                network = appState.Network;
                worldGenerationDbRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
            }

            public override void DeinitInternal()
            {
                unitCombatDbRo = null;
                worldGenerationDbRo = null;
            }
        }
        
        /// <summary>
        /// Persists across refreshes. A failed backend response leaves the previous contents, which
        /// are re-sorted and shown again.
        /// </summary>
        private readonly List<PlatformFriend> friendsWithActivity = new List<PlatformFriend>();
        
        protected override SystemId EventSystemId => SystemId.PartyInviteScreen;

        /// <summary>
        /// Hash of the party member count last pushed to the visual. RefreshPartyTab compares
        /// against it to skip redundant redraws.
        /// </summary>
        private int lastPartyHash = -1;
        
        public override ScreenName GetScreenName() => ScreenName.PartyInvite;

        public override string GetVisualResourceName() => PartyInviteScreenVisual.ResourceName;

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EcsEventSystem.EventOpenPartyInviteScreen>(comps.events, HandleEventOpenPartyInviteScreen);
            EventHandlers.Subscribe<EcsEventSystem.EventClosePartyInviteScreen>(comps.events, HandleEventClosePartyInviteScreen);
            EventHandlers.Subscribe<EcsEventSystem.EventRequestFriendsList>(comps.events , HandleEventRequestFriendList); 
            
            screenStateHelper.SetMustClose();
            
        }
        
        protected override void OnRegisterVisual( PartyInviteScreenVisual visual, Components comps)
        {
            // The optional sound and the close event are queued in that order inside the deferred
            // callback. A null audioRef plays nothing.
            visual.OnXButtonPressed = (FMODUnity.EventReference? audioRef) =>
            {
                AddCallback(a =>
                {
                    if (audioRef != null)
                    {
                        a.events.AddEvent(EcsEventSystem.EventPlaySound.Create(audioRef.Value));
                    }
                    a.events.AddEvent(EcsEventSystem.EventClosePartyInviteScreen.Create());
                });
            };
            
            // The matchmaking start is queued before the close, so the request is emitted even
            // though the screen is closing.
            visual.Party_OnStartMatchmaking = (pools, partySizes) =>
            {
                AddCallback(b =>
                {
                    b.events.AddEvent(EcsEventSystem.EventPartyMatchmakingStart.Create(pools, partySizes));
                    b.events.AddEvent(EcsEventSystem.EventClosePartyInviteScreen.Create());
                });
            };
            
            visual.Friends_OnInviteButtonPressed = (platformFriend) =>
            {
                AddCallback(c =>
                {
                    // The invite targets the friend's playerId and is tagged as a friend invite.
                    c.events.AddEvent(EcsEventSystem.EventPartyInviteSend.Create(platformFriend.playerId, PartySystem.State.PartyFormedMethod.FriendInvite));
                });
            };
            
            visual.Friends_OnRequestFriendListsRefresh = () =>
            {
                AddCallback(d =>
                {
                    // Shows the spinner again before refetching. The async response hides it.
                    visual.SetFriendsSpinnerVisible(true);
                    RefreshFriendsTab(visual, d);
                });
            };
            
            // Must follow the assignments above, because the visual's Initialize copies these
            // delegate values into its inner areas.
            visual.Initialize();
        }

        protected override void UpdateInternalWithVisual(PartyInviteScreenVisual visual, Components comps)
        {
            // Party state is not polled unless the standard update succeeds.
            if (!StandardUpdateWithVisual(visual, comps))
            {
                return;
            }
            
            // Runs on every update, but the hash gate in RefreshPartyTab limits redraws to changes
            // in member count.
            RefreshPartyTab(visual, comps);
        }
        
        private void HandleEventOpenPartyInviteScreen(EcsEventSystem.EventOpenPartyInviteScreen ev, bool wasQueued, Components comps)
        {
            // The gamepad layer is announced even when no visual exists.
            comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerAdded.Create(GetScreenName()));
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                RefreshPartyTab(visual, comps);
                RefreshFriendsTab(visual, comps);
                // The Parties tab is selected on every open, whichever tab was shown before.
                visual.SetTab(PartyInviteScreenVisual.Tab.Parties);
                visual.SetVisible(true);
            }
        }
        
        private void RefreshPartyTab(PartyInviteScreenVisual visual, Components comps, bool isForceUpdate = false)
        {
            var numPartyMembers = comps.party.GetNumPartyMembers();
            // Only the member count feeds the hash. The parties area allows matchmaking only for a
            // solo party: 1 member shows search, 2 shows the in-party object.
            VerifyHash verifyHash = new VerifyHash(null);
            verifyHash.Advance(numPartyMembers);
            var hash = verifyHash.hash;
            if (lastPartyHash != hash || isForceUpdate)
            {
                lastPartyHash = hash;
                visual.SetPartiesArea(numPartyMembers == 1);
            }
        }
        
        private void RefreshFriendsTab(PartyInviteScreenVisual visual, Components comps)
        {
            // The platform list read here is captured by the response closure and merged when the
            // response is handled.
            var platformFriends = comps.platform.GetFriends();
            var friendsActivityRequestData = new LansaLix.Ares.Networking.BackendPlayerService.FriendsActivityRequestData
            {
                playerId = comps.playerAccount.PlayerId,
                friendPlayerIds = GetFriendPlayerIds(platformFriends),
            };
            // When PlayerService is null, no request is made and the friends area is not updated.
            comps.network.PlayerService?.GetDefault(comps.network).GetFriendActivityData(
                friendsActivityRequestData, (result, friendsActivitiesWrapper) =>
                {
                    // The merge runs through AddCallback, so the party checks below use the
                    // components current at handling time.
                    AddCallback(a =>
                    {
                        if (result.Success && friendsActivitiesWrapper != null)
                        {
                            // The list is rebuilt only on a successful response with data.
                            friendsWithActivity.Clear();
                            foreach (var friend in platformFriends)
                            {
                                // Builds a copy that carries the platform fields and is marked as
                                // a friend. The activity fields are filled only when the backend
                                // returned a matching entry.
                                var friendsWithActivityTemp = new PlatformFriend
                                {
                                    playerId = friend.playerId,
                                    displayName = friend.displayName,
                                    isOnline = friend.isOnline,
                                    rankedModeDifficultyLevel = friend.rankedModeDifficultyLevel,
                                    isFriend = true
                                };
                                
                                // Matches player ids case-insensitively and takes the first match.
                                var friendActivityIndex = IEnumerableUtility.IndexOf(friendsActivitiesWrapper.friendsActivities, f => f.playerId.Equals(friend.playerId, StringComparison.OrdinalIgnoreCase));
                                if (friendActivityIndex >= 0)
                                {
                                    var friendActivity = friendsActivitiesWrapper.friendsActivities[friendActivityIndex];
                                    // Any backend activity marks the friend as online and playing,
                                    // overriding an offline platform status.
                                    friendsWithActivityTemp.isOnline = true;
                                    friendsWithActivityTemp.isPlayingArtemis = true;
                                    friendsWithActivityTemp.isInHub = friendActivity.isInHub;
                                    friendsWithActivityTemp.activeHubGameSessionId = friendActivity.activeHubGameSessionId;
                                    friendsWithActivityTemp.rankedModeDifficultyLevel = friendActivity.rankedModeDifficultyLevel;
                                    friendsWithActivityTemp.partyId = friendActivity.partyId;
                                    friendsWithActivityTemp.party = friendActivity.party;
                                }
                                
                                friendsWithActivity.Add(friendsWithActivityTemp);
                            }
                        }
                        
                        SortPlatformFriends(friendsWithActivity);
                        // Inviting is allowed while the party is below its maximum size.
                        var isPlayerAllowedToUseInvite = a.party.GetNumPartyMembers() < PartySystem.PartyMaxSize;
                        visual.SetFriendsArea(friendsWithActivity, isPlayerAllowedToUseInvite, a.party.PartyId);
                        // Also refreshes the parties area from the solo check without touching
                        // lastPartyHash, so the next update may push the count-based state again.
                        visual.SetPartiesArea(a.party.IsInSoloParty());
                        visual.SetFriendsSpinnerVisible(false);
                    });
                });
        }
        
        private void HandleEventClosePartyInviteScreen(EcsEventSystem.EventClosePartyInviteScreen ev, bool wasQueued, Components comps)
        {
            // The gamepad layer is removed even when no visual exists.
            comps.events.AddEvent(EcsEventSystem.EventGamepadUILayerRemoved.Create());
            {
                var visual = GetVisualSpecific();
                if (visual != null)
                {
                    visual.SetVisible(false);
                }
            }
        }

        private void HandleEventRequestFriendList(EcsEventSystem.EventRequestFriendsList ev, bool wasQueued, Components comps)
        {
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                RefreshFriendsTab(visual, comps);
            }
        }

        /// <summary>
        /// Orders friends online first, then those playing, then by display name ignoring case.
        /// Example: an online "Zed" comes before an offline "Ann", and among online players "bob"
        /// comes before "Carl".
        /// </summary>
        private void SortPlatformFriends(List<PlatformFriend> friends)
        {
            friends.Sort((a, b) =>
            {
                // Sort by Online first!
                int onlineA = a.isOnline ? 0 : 1;
                int onlineB = b.isOnline ? 0 : 1;
                if (onlineA != onlineB)
                    return onlineA.CompareTo(onlineB);
                    
                // Then by whether they are playing this game
                int rankedA = a.isPlayingArtemis ? 0 : 1;
                int rankedB = b.isPlayingArtemis ? 0 : 1;
                if (rankedA != rankedB)
                    return rankedA.CompareTo(rankedB);
                    
                // Finally by name
                return String.Compare(a.displayName, b.displayName, StringComparison.InvariantCultureIgnoreCase);
            });
        }

        /// <summary>
        /// Returns ids in the same order as the input list. An empty list yields an empty array.
        /// </summary>
        private string[] GetFriendPlayerIds(IReadOnlyList<PlatformFriend> friends)
        {
            string[] friendPlayerIds = new string[friends.Count];
            for (int i=0; i<friends.Count; i++)
                friendPlayerIds[i] = friends[i].playerId;
            return friendPlayerIds;
        }
    }
}
