/*
 * Keeps the client's party membership in step with a backend party service and reacts to party,
 * invite, kick, matchmaking and rank events. Components collects read-only world databases and
 * shared read-write state from the application state, and State holds membership, candidate ids,
 * the ranked override and matchmaking flags behind a read-only view. Initialize subscribes the
 * handlers, and each Update first polls server messages, then dispatches queued events, then
 * drains DeferredCallbacks. Most backend replies do not touch state directly; they queue a
 * callback so the result is applied during a later Update with fresh Components. New membership is
 * installed through SetParty, which also adjusts the rank override, joins the party chat channel
 * and raises EventPartyRefreshed.
 */
using System;
using System.Collections.Generic;
using static LansaLix.AnalyticsTracking.AnalyticsEvent;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.WebSocketMessage;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using static LansaLix.Ares.WorldEngine;
using static LansaLix.Ares.WorldState;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
/// <summary>
/// ECS system that owns party behaviour. All mutable party data lives in State (reached through
/// Components.party), so the system itself keeps no per-instance fields and every method takes the
/// Components it works on.
/// </summary>
public sealed class PartySystem : EcsSystem<PartySystem.Components>
{
    public sealed class Components : EcsComponents
    {
        // =========================================
        // Read-only state
        public IPlayerAccountSystemState playerAccount;

        /// <summary>
        /// Read from the predicted world state, the same source as worldGenerationDB, so membership
        /// checks and functional stat reads match what the client is currently simulating.
        /// </summary>
        public LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDB;
        public LansaLix.Ares.WorldGenerationDB.IReadonly worldGenerationDB;
        public GlobalGameData globalGameData;
        public ClientConfig.IReadonly clientConfig;
        public LansaLix.Ares.WorldState.IReadonly worldState;
        public AssetLibrary assetLibrary;
        public AnalyticsIdentity.IReadonly analyticsIdentity;
        public LocalizationSystem.State.IReadonly localizationRo;

        // =========================================
        // Read-write state
        public PreferencesSystem.State preferencesSystem;

        public NetworkSystem.State network;

        public EventSystemState events;
        public State party;
        public GameFsmSystem.State gameFsm;

        // =========================================
        // Core/helper systems
        public MessagingSystem.State messaging;

        public ScreenSystem.State screens;
        public LansaLix.Ares.WorldClient worldClient;

        /// <summary>
        /// Called once before the system runs. Copies references out of the application state so
        /// handlers and deferred callbacks can reach them without going back through appState.
        /// </summary>
        public override void Init(ClientApplicationState appState, GameState gameState)
        {
            playerAccount = appState.PlayerAccount;
            unitCombatDB = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetUnitCombatDBRo();
            worldGenerationDB = appState.WorldClient.GetPredictedWorldStateRo().GetWorldGenerationDBRo();
            globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
            clientConfig = appState.GetClientConfigRo();
            // Unlike the two databases above, this is the non-predicted world state view;
            // MatchmakingJoin reads its unit combat database rather than the predicted one.
            worldState = appState.WorldClient.GetWorldStateRo();
            assetLibrary = appState.AssetLibrary;
            analyticsIdentity = appState.AnalyticsIdentity;
            localizationRo = appState.GetLocalizationRo();

            preferencesSystem = appState.Preferences;
            gameFsm = appState.GameFsm;
            network = appState.Network;
            events = appState.EventSystemState;
            party = appState.Party;
            messaging = appState.Messaging;
            screens = appState.Screens;
            worldClient = appState.WorldClient;
        }

        /// <summary>
        /// Only the three world-state views are cleared; every other reference set in Init stays in
        /// place after this call.
        /// </summary>
        public override void Deinit()
        {
            // WorldState readonly/predicted objects become unusable after Ares WorldClient
            // shutdown, so clear those to make it safe to deinit the system
            unitCombatDB = null;
            worldGenerationDB = null;
            worldState = null;
        }
    }

    /// <summary>
    /// Shared party state. Other systems get it through IReadonly, while this system writes to it
    /// through the setters and methods below.
    /// </summary>
    public class State : State.IReadonly
    {
        public interface IReadonly
        {
            public string PartyId { get; }
            public string CandidatePartyId { get; }

            public bool IsInParty();
            public bool IsInSoloParty();
            public bool IsPartyValid();
            public int GetNumPartyMembers();
            public bool IsPartyLeader(string playerId, string characterId);
            public bool IsPartyMember(EntityHandle handle, LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo);
            public PartyMember GetPartyLeader();
            public PartyMember[] Members { get; }
            public string[] GetMemberPlayerIds();

            public int RankedModeDifficultyLevelOverride { get; }
            public bool IsRankedModeDifficultyLevelOverridden { get; }
            public string OptionalChallengeRunDataGuid { get; }
            public int GetPartyRankedModeTierLevel(GlobalGameData globalGameData, NetworkSystem.State.IReadonly networkRo, LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo);

            public PartyWrapper[] PartyList { get; }
            public bool IsRefreshingJoinableList { get; }

            public bool IsMatchmakingInProgress { get; }
        }

        /// <summary>
        /// Sentinel shared by RankedModeDifficultyLevelOverride and the solo rank preference.
        /// SetParty tests overrides with "greater than" this value, so any real override must be
        /// zero or above.
        /// </summary>
        public const int RankedModeOverrideNotSet = -1;
        public const int DefaultTimeBetweenPartiesRefresh = 1;
        /// <summary>
        /// Passed to MatchmakingPingTimer.StartTimer both when joining the pools and after each
        /// ping sent from Update.
        /// </summary>
        public const int MatchmakingPingTimerIntervalSeconds = 15;

        // =========================================
        // State
        public PartyMember[] Members { get; set; } = Array.Empty<PartyMember>();

        /// <summary>
        /// An empty id is what IsInParty treats as "not in any party"; ClearParty returns it to
        /// that value.
        /// </summary>
        public string PartyId { get; set; } = string.Empty;
        /// <summary>
        /// Consumed once by Update during WorldTransitionIn: the party is fetched and this is
        /// cleared right away, whether or not the fetch later succeeds.
        /// </summary>
        public string CandidatePartyId { get; set; } = string.Empty;
        /// <summary>
        /// Filled from the restored party's active run session id, then cleared by Update once the
        /// network reports FullySynced in the World state.
        /// </summary>
        public string CandidateGameSessionId { get; set; } = string.Empty;

        /// <summary>
        /// Set on entering WorldTransitionIn and consumed on the first World update, which then
        /// sends either the join-run message or the run-start handling depending on the next flag.
        /// </summary>
        public bool ShouldSendPartyRunStartNotification { get; set; }
        public bool ShouldSendPartyJoinRunNotification { get; set; }

        /// <summary>
        /// True while a candidate party fetch or solo party creation is pending, which stops Update
        /// from starting a second solo creation in the meantime.
        /// </summary>
        public bool PartyInitializing { get; set; }
        /// <summary>
        /// Set when the accept or decline dialog for an invite opens; while set, further incoming
        /// invites are rejected. Cleared by the decline button or after the ChangeParty reply on
        /// accept.
        /// </summary>
        public bool IsProcessingPartyInvite { get; set; }

        public PlayerAppearanceCache PlayerAppearanceCache { get; } = new PlayerAppearanceCache();

        /// <summary>
        /// Holds a tier's starting threshold rather than a tier number: TrySetRankOverride sends
        /// StartingThreshold, and readers convert back with DifficultyHelper.GetTierLevel.
        /// </summary>
        public int RankedModeDifficultyLevelOverride { get; set; } = RankedModeOverrideNotSet;

        public bool IsRankedModeDifficultyLevelOverridden =>
            RankedModeDifficultyLevelOverride != RankedModeOverrideNotSet;

        /// <summary>
        /// Set while a ranked override request is outstanding; the rank set and rank reset handlers
        /// refuse to start another one until the reply clears it.
        /// </summary>
        public bool RankedModeOverrideProcessing { get; set; }

        public string OptionalChallengeRunDataGuid { get; set; } = String.Empty;

        public PartyWrapper[] PartyList { get; set; } = Array.Empty<PartyWrapper>();

        public DateTime DateTimeLastReceivedPartyList { get; set; }

        public int CooldownDurationPartyListRefresh { get; set; } = DefaultTimeBetweenPartiesRefresh;

        public bool IsRefreshingJoinableList { get; set; }

        public bool IsMatchmakingInProgress { get; set; }

        /// <summary>
        /// Remembered from the last match found so MatchmakingLeave can name the pool and match
        /// when leaving; reset to Invalid afterwards.
        /// </summary>
        public MatchmakingPool LastMatchmakingPool { get; set; }

        public string LastMatchId { get; set; } = String.Empty;

        /// <summary>
        /// Set once a confirmed match is waiting on the server; on leaving the World state the
        /// waiting dialog is closed and this is cleared.
        /// </summary>
        public bool IsMatchmakingWaitingForServer { get; set; }

        /// <summary>
        /// Created stopped; it only starts when a join request succeeds, so Update sends no pings
        /// before then.
        /// </summary>
        public ExpirationTimer MatchmakingPingTimer { get; set; } = new ExpirationTimer(false);

        /// <summary>
        /// Queue that Update drains at the end of every frame. Backend replies push work here so it
        /// runs inside the system's own update with a current Components.
        /// </summary>
        public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();

        public LansaLix.EcsEventSystem.EventHandlers<Components> EventHandlers { get; } =
            new LansaLix.EcsEventSystem.EventHandlers<Components>(
                SystemId.PartySystem,
                logGroup: LogGroups.Engine);

        /// <summary>
        /// Recorded per invited player and reported through analytics when that player shows up in
        /// a group roster; None suppresses the event.
        /// </summary>
        public enum PartyFormedMethod
        {
            None,
            SlashCommandInvite,
            ChatDisplayNameInvite,
            FriendInvite,
            Matchmaking
        }

        /// <summary>
        /// Flag values let several pools be requested at once, for example Quick | Deep is 6.
        /// Enum.ToString on a combined value yields "Quick, Deep", which RequestPlacement's name
        /// comparison does not match.
        /// </summary>
        [Flags]
        public enum MatchmakingPool
        {
            Invalid = 0,
            Quick = 2,
            Deep = 4,
            Daily = 8
        }

        /// <summary>
        /// Same flag layout as MatchmakingPool, so accepted party sizes can be combined, for
        /// example Two | Four is 10.
        /// </summary>
        [Flags]
        public enum MatchmakingPartySize
        {
            Invalid = 0,
            Two = 2,
            Three = 4,
            Four = 8
        }

        // =========================================
        // Public methods
        // =========================================
        public bool IsInParty()
        {
            // Null and empty both count as "not in a party".
            return !string.IsNullOrEmpty(PartyId);
        }

        public bool IsInSoloParty()
        {
            // Exactly one member with a party id; an empty party with no id is neither solo nor in
            // a party.
            return IsInParty() && Members.Length == 1;
        }

        /// <summary>
        /// Only the id and roster are reset; the ranked override, challenge guid, candidate ids and
        /// chat channel are left as they were.
        /// </summary>
        public void ClearParty()
        {
            PartyId = string.Empty;
            Members = Array.Empty<PartyMember>();
        }

        /// <summary>
        /// Returns the first member flagged as leader, or null when the roster is empty or nobody
        /// carries the flag.
        /// </summary>
        public PartyMember GetPartyLeader()
        {
            foreach (PartyMember member in Members)
            {
                if (member.isLeader)
                {
                    return member;
                }
            }

            return null;
        }

        /// <summary>
        /// Both ids are compared case-insensitively; with no leader found the result is false, so
        /// every leader-only action is refused.
        /// </summary>
        public bool IsPartyLeader(string playerId, string characterId)
        {
            PartyMember leader = GetPartyLeader();

            return leader != null && leader.playerId.Equals(playerId, StringComparison.OrdinalIgnoreCase) &&
                   leader.characterId.Equals(characterId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Used in assertions after asynchronous party changes: a valid party needs both an id and
        /// at least one member.
        /// </summary>
        public bool IsPartyValid()
        {
            return IsInParty() && Members.Length > 0;
        }

        public int GetNumPartyMembers()
        {
            return Members.Length;
        }

        /// <summary>
        /// Builds a new array on each call, so callers may keep or modify it without affecting
        /// Members.
        /// </summary>
        public string[] GetMemberPlayerIds()
        {
            string[] playerIds = new string[Members.Length];

            for (var i = 0; i < Members.Length; i++)
            {
                playerIds[i] = Members[i].playerId;
            }

            return playerIds;
        }

        public string[] GetMemberDisplayNames()
        {
            string[] displayNames = new string[Members.Length];

            for (var i = 0; i < Members.Length; i++)
            {
                displayNames[i] = Members[i].characterDisplayName;
            }

            return displayNames;
        }

        public void SetCandidatePartyId(string partyId)
        {
            CandidatePartyId = partyId;
        }

        public bool IsPartyMember(EntityHandle handle, LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo)
        {
            return PartyMemberHelper.Contains(Members, handle, unitCombatDbRo);
        }

        /// <summary>
        /// A second invite to the same player overwrites the earlier method, so only the latest one
        /// is reported.
        /// </summary>
        public void AddPendingPartyInvite(string playerId, PartyFormedMethod formedMethod)
        {
            pendingPartyInvites[playerId] = formedMethod;
        }

        /// <summary>
        /// Removes the entry while reading it, so each pending invite produces at most one
        /// analytics event.
        /// </summary>
        public bool TryGetPendingPartyInviteMethod(string playerId, out PartyFormedMethod formedMethod)
        {
            return pendingPartyInvites.Remove(playerId, out formedMethod);
        }

        /// <summary>
        /// An explicit override wins and is converted from its stored threshold to a tier;
        /// otherwise the tier comes from the party's members through
        /// DifficultyHelper.GetMaxPartyTierLevel.
        /// </summary>
        public int GetPartyRankedModeTierLevel(GlobalGameData globalGameData, NetworkSystem.State.IReadonly networkRo,
           LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo)
       {
            if (IsRankedModeDifficultyLevelOverridden)
            {
                return DifficultyHelper.GetTierLevel(globalGameData, RankedModeDifficultyLevelOverride);
            }

            return DifficultyHelper.GetMaxPartyTierLevel(networkRo.LocalEntityHandle, unitCombatDbRo, globalGameData,
               Members);
        }

        // =========================================
        // Private
        private readonly Dictionary<string, PartyFormedMethod> pendingPartyInvites = new();
    }

    public const int PartyMaxSize = 4;

    /// <summary>
    /// Subscriptions only register handlers; they run when Update calls HandleEvents, so every
    /// handler below executes on the system's update path.
    /// </summary>
    public override void Initialize(Components comps)
    {
        comps.party.EventHandlers.Subscribe<EventSlashCommand>(comps.events, HandleEventSlashCommand);
        comps.party.EventHandlers.Subscribe<EventPartyInviteSend>(comps.events, HandleEventPartyInviteSend);
        comps.party.EventHandlers.Subscribe<EventPartyKick>(comps.events, HandleEventPartyKick);
        comps.party.EventHandlers.Subscribe<EventPartyInvite>(comps.events, HandleEventPartyInvite);
        comps.party.EventHandlers.Subscribe<EventPartyRefresh>(comps.events, HandleEventPartyRefresh);
        comps.party.EventHandlers.Subscribe<EventOnStageObjectivesComplete>(comps.events,
            HandleEventOnStageObjectivesComplete);
        comps.party.EventHandlers.Subscribe<EventPartyRunAbandon>(comps.events, HandleEventPartyRunAbandon);
        comps.party.EventHandlers.Subscribe<EventLogOut>(comps.events, HandleEventLogOut);
        comps.party.EventHandlers.Subscribe<EventPartyLeave>(comps.events, HandleEventPartyLeave);
        comps.party.EventHandlers.Subscribe<EventPartyRefreshed>(comps.events, HandleEventPartyRefreshed);
        comps.party.EventHandlers.Subscribe<EventOnStageChunkUnlocked>(comps.events, HandleEventOnStageChunkUnlocked);
        comps.party.EventHandlers.Subscribe<EventPartyMatchmakingMatchFound>(comps.events,
            HandleEventPartyMatchmakingMatchFound);
        comps.party.EventHandlers.Subscribe<EventPartyMatchmakingMatchConfirmed>(comps.events,
            HandleEventPartyMatchmakingMatchConfirmed);
        comps.party.EventHandlers.Subscribe<EventPartyMatchmakingMatchCanceled>(comps.events,
            HandleEventPartyMatchmakingMatchCanceled);
        comps.party.EventHandlers.Subscribe<EventPartyMatchmakingStart>(comps.events,
            HandleEventPartyMatchmakingStart);
        comps.party.EventHandlers.Subscribe<EventPartyMatchmakingEnd>(comps.events, HandleEventPartyMatchmakingEnd);
        comps.party.EventHandlers.Subscribe<EventPartyRankReset>(comps.events, HandleEventPartyRankReset);
        comps.party.EventHandlers.Subscribe<EventPartyRankSet>(comps.events, HandleEventPartyRankSet);
        comps.party.EventHandlers.Subscribe<EventCharacterRename>(comps.events, HandleEventCharacterRename);
        comps.party.EventHandlers.Subscribe<EventOnSinglePlayerRankModified>(comps.events,
            HandleEventOnSinglePlayerRankModified);
        comps.party.EventHandlers.Subscribe<EventOnPartyRankChanged>(comps.events, HandleEventOnPartyRankChanged);
    }

    /// <summary>
    /// Removes every handler registered in Initialize from the event system.
    /// </summary>
    public override void Deinitialize(Components comps)
    {
        comps.party.EventHandlers.UnsubscribeAll(comps.events);
    }

    /// <summary>
    /// Holds the transition until IsInParty is true, which happens once Update's candidate restore
    /// or solo party creation installs a roster through SetParty.
    /// </summary>
    public override void OnEnterState_WorldTransitionIn(Components comps)
    {
        comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
            "PlayerInParty",
            (LoadingWaitList.Components a) => a.appState.GetPartyRo().IsInParty()));

        comps.party.ShouldSendPartyRunStartNotification = true;
    }

    /// <summary>
    /// On reaching the world, asks the server to re-check membership. In the hub the local
    /// functional stat is also pushed as party metadata, then any stored solo rank preference is
    /// reapplied.
    /// </summary>
    public override void OnEnterState_World(Components comps)
    {
        if (!string.IsNullOrEmpty(comps.party.PartyId))
        {
            comps.worldClient.SendMessageToServer(new ClientMessageRefreshPartyMembership(comps.party.PartyId));
        }

        if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            // The stat is read by key from the predicted unit combat database for the local entity
            // and sent unchanged as rankedModeDifficultyLevel.
            int rankedModeDifficultyLevel =
                comps.unitCombatDB.GetFunctionalStat(comps.network.LocalEntityHandle, "YhryT6Wf");
            comps.network.PartyService?.ModifyPartyMetadata(
                new BackendPartyService.PartyRequestData
                {
                    partyId = comps.party.PartyId,
                    playerId = comps.playerAccount.PlayerId,
                    rankedModeDifficultyLevel = rankedModeDifficultyLevel
                });

            SetSoloRankOverrideIfNecessary(comps);
        }
    }

    public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
    {
        // When heading to EndRun the world change is not sent here;
        // OnEnterState_EndRunTransitionOut sends it instead.
        if (comps.gameFsm.gameStateTarget.gameState != GameState.EndRun)
        {
            TrySendPartyChangeWorld(comps);
        }

        // A pending "waiting for server" dialog cannot complete once the world is being left, so
        // it is closed and the flag reset.
        if (comps.party.IsMatchmakingWaitingForServer)
        {
            comps.party.IsMatchmakingWaitingForServer = false;
            comps.events.AddEvent(EventScreenClose.Create(ScreenName.PartyMatchmakingDialog));
        }
    }

    public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
    {
        TrySendPartyChangeWorld(comps);
    }

    public override void OnEnterState_ShutDownTransitionIn(Components comps)
    {
        // Removes the player from the matchmaking pools before shutdown so the backend does not
        // keep offering matches to a client that is going away.
        if (comps.party.IsMatchmakingInProgress)
        {
            MatchmakingLeave(comps);
        }
    }

    /// <summary>
    /// Skipped for a one-member party, since there is nobody else to tell about the world change.
    /// </summary>
    private void TrySendPartyChangeWorld(Components comps)
    {
        if (!comps.party.IsInSoloParty())
        {
            comps.messaging.SendPartyChangeWorld(comps.party.PartyId, comps.party.Members);
        }
    }

    public override void Update(Components comps, GameState gameState)
    {
        // Before login nothing runs, including event dispatch and deferred callbacks, so anything
        // queued waits until a player id exists.
        if (String.IsNullOrEmpty(comps.playerAccount.PlayerId))
        {
            return;
        }

        if (gameState == GameState.WorldTransitionIn)
        {
            // Retrieve party prior to features that require it to be refreshed via events
            if (!String.IsNullOrEmpty(comps.party.CandidatePartyId))
            {
                comps.party.PartyInitializing = true;
                Log.Info(LogGroups.Party, "Player candidate partyId " + comps.party.CandidatePartyId);

                // The reply lambda captures State rather than Components; the deferred callback
                // then receives the Components of the Update that runs it.
                State party = comps.party;
                comps.network.PartyService?.GetParty(
                    new BackendPartyService.PartyRequestData { partyId = comps.party.CandidatePartyId },
                    (result, partyWrapper) =>
                    {
                        party.DeferredCallbacks.AddCallback((a) =>
                        {
                            // A party with no members is treated as not found. In that case
                            // nothing is installed, PartyInitializing drops to false and, since
                            // CandidatePartyId is already cleared, the next WorldTransitionIn
                            // update creates a solo party.
                            if (result.Success && partyWrapper != null && partyWrapper.members.Length > 0)
                            {
                                SetParty(a, partyWrapper.partyId, partyWrapper.members,
                                    partyWrapper.rankedModeDifficultyLevelOverride,
                                    partyWrapper.optionalChallengeRunDataGuid);
                                a.party.CandidateGameSessionId = partyWrapper.activeRunGameSessionId;

                                Log.Info(LogGroups.Party,
                                    $"Player candidate partyId {partyWrapper.partyId} restored with {partyWrapper.members.Length} members and activeRunGameSessionId {partyWrapper.activeRunGameSessionId}");
                            }
                            else
                            {
                                Log.Info(LogGroups.Party,
                                    "Player candidate partyId was not found or couldn't be loaded.");
                            }

                            a.party.PartyInitializing = false;
                        });
                    });

                // Cleared straight after the request so the fetch is sent only once;
                // PartyInitializing keeps the solo branch below from firing while the reply is
                // pending.
                comps.party.CandidatePartyId = String.Empty;
            }
            else
            {
                // Solo creation is attempted only when no fetch or creation is in flight and no
                // party is set yet.
                if (!comps.party.PartyInitializing && !comps.party.IsInParty())
                {
                    // Create a solo party
                    Log.Info(LogGroups.Party, "Player not in a party - creating solo party");
                    CreateSoloParty(comps);
                }
            }
        }
        else if (gameState == GameState.World)
        {
            if (comps.network.FullySynced && !string.IsNullOrEmpty(comps.party.CandidateGameSessionId))
            {
                comps.party.CandidateGameSessionId = string.Empty;
            }

            // Consumed on the first World update after a transition, so the notification goes out
            // once per world entry.
            if (comps.party.ShouldSendPartyRunStartNotification)
            {
                comps.party.ShouldSendPartyRunStartNotification = false;
                Log.Info(LogGroups.Party, "ShouldSendPartyRunStartNotification was true for partyId: " + comps.party.PartyId);

                if (comps.party.ShouldSendPartyJoinRunNotification)
                {
                    comps.party.ShouldSendPartyJoinRunNotification = false;
                    HandlePartyJoinRun(comps);
                }
                else
                {
                    HandlePartyRunStart(comps);
                }
            }

            // A missing HttpRequest yields MaxValue, which skips the check. Otherwise the refresh
            // fires once the reset time is more than ten seconds past, for example a reset at
            // 12:00:00 UTC triggers on the first update after 12:00:10.
            DateTime resetDT = comps.network.HttpRequest?.Default.GetNewDailyChallengeAvailableDateTimeUtc() ??
                               DateTime.MaxValue;
            if (resetDT != DateTime.MaxValue && resetDT.AddSeconds(10) < SystemTime.DateTime.UtcNow)
            {
                comps.network.HttpRequest?.Default.ResetNewDailyChallengeAvailableDateTimeUtc();
                comps.events.AddEvent(EventPartyRefresh.Create());
            }

            // Only pings while matchmaking and after the timer has both started and expired. The
            // timer restarts before the request, so the next ping is another interval later
            // whatever the reply; no reply callback is passed.
            if (comps.party.IsMatchmakingInProgress && comps.party.MatchmakingPingTimer.IsTimerOn() &&
                comps.party.MatchmakingPingTimer.IsTimerExpired())
            {
                comps.party.MatchmakingPingTimer.StartTimer(State.MatchmakingPingTimerIntervalSeconds);

                comps.network.PartyService?.PingMatchmaking(
                    new BackendPartyService.PingMatchmakingRequestData
                    {
                        playerId = comps.playerAccount.PlayerId
                    },
                    null);
            }

            ServerMessageKickPartyMember kickMessage =
                comps.network.NetworkManager?.CheckForServerMessage<ServerMessageKickPartyMember>(
                    FbServerMessageType.FbServerMessageKickPartyMember);

            // If the kick names this player, the party is left with isKick set, which skips the
            // leave broadcast; any other kick just refreshes the roster to drop the removed
            // member.
            if (kickMessage != null)
            {
                if (kickMessage.GetPlayerIdToKick().Equals(comps.playerAccount.PlayerId, StringComparison.OrdinalIgnoreCase))
                {
                    LeaveCurrentParty(comps, false, true);
                }
                else
                {
                    comps.events.AddEvent(EventPartyRefresh.Create());
                }
            }

            if (comps.network.NetworkManager?.CheckForServerMessage<ServerMessagePartyRefresh>(FbServerMessageType
                   .FbServerMessagePartyRefresh) != null)
            {
                comps.events.AddEvent(EventPartyRefresh.Create());
            }

            // A rename refreshes the party for the new display name and raises a world state
            // change; that change reaches HandleEventCharacterRename, which updates the local
            // account name when it is this character.
            ServerMessageRenameCharacter renameMessage =
                comps.network.NetworkManager?.CheckForServerMessage<ServerMessageRenameCharacter>(
                    FbServerMessageType
                       .FbServerMessageRenameCharacter);
            if (renameMessage != null)
            {
                comps.events.AddEvent(EventPartyRefresh.Create());
                comps.events.AddEvent(
                    EventWorldStateChange<WorldStateChangeCharacterRename, EventCharacterRename>.Create(
                        new WorldStateChangeCharacterRename(
                            comps.network.LocalEntityHandleInWorld,
                            renameMessage.GetNewName())));
            }
        }

        // Events are handled before deferred callbacks, so callbacks queued by handlers in this
        // frame, such as chat messages and ReturnToHub, are queued before InvokeAll runs.
        comps.party.EventHandlers.HandleEvents(comps.events, comps);
        comps.party.DeferredCallbacks.InvokeAll(comps);
    }

    /// <summary>
    /// Turns chat slash commands into party actions. Kick passes only a display name, and PartyName
    /// is checked here for hub and leader so the player gets a chat explanation when refused.
    /// </summary>
    private void HandleEventSlashCommand(EventSlashCommand ev, bool wasQueued, Components comps)
    {
        switch (ev.Command)
        {
            case EventSlashCommand.SlashCommand.Invite:
                SendPartyInviteToDisplayName(comps, ev.Argument);
                break;

            case EventSlashCommand.SlashCommand.Kick:
                ValidateKickRequest(ev.Argument, String.Empty, comps);
                break;

            case EventSlashCommand.SlashCommand.Leave:
                LeaveCurrentParty(comps);
                break;

            case EventSlashCommand.SlashCommand.PartyName:
                if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
                {
                    comps.messaging.SendLocalGeneralMessage(
                        MsgLocalizedText.Create(MsgLocKey.PartyNameOnlySetInHub), "",
                        ChatSystemFilterType.AlwaysOn);
                    return;
                }

                if (!comps.party.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId))
                {
                    comps.messaging.SendLocalGeneralMessage(
                        MsgLocalizedText.Create(MsgLocKey.PartyNameOnlySetByLeader), "",
                        ChatSystemFilterType.AlwaysOn);
                    return;
                }

                SetPartyName(ev.Argument, comps);
                break;
        }
    }

    private void WarnRankedModeOverridePartyLeaderOnly(Components comps)
    {
        comps.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(MsgLocKey.TierOnlyAdjustedByLeader), "",
            ChatSystemFilterType.AlwaysOn);
    }

    private void WarnRankedModeOverrideBusy(Components comps)
    {
        comps.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(MsgLocKey.TierCantBeSet), "",
            ChatSystemFilterType.AlwaysOn);
    }

    /// <summary>
    /// Sets RankedModeOverrideProcessing, then sends the override to the backend. The deferred
    /// reply runs doneCallback first, clears the flag, starts a party refresh that installs the
    /// server's values through SetParty, and buffers a rank-change notice for each member entity.
    /// </summary>
    private void ModifyRankedModeDifficultyLevelOverride(int rankedModeDifficultyLevel,
        string optionalChallengeRunDataGuid,
        Components comps,
        Action<Components, bool> doneCallback = null)
    {
        comps.party.RankedModeOverrideProcessing = true;

        BackendPartyService.PartyDifficultyLevelOverrideRequestData requestData =
            new BackendPartyService.PartyDifficultyLevelOverrideRequestData
            {
                partyId = comps.party.PartyId,
                rankedModeDifficultyLevelOverride = rankedModeDifficultyLevel,
                optionalChallengeRunDataGuid = optionalChallengeRunDataGuid
            };

        State party = comps.party;

        comps.network.PartyService?.ModifyRankedModeDifficultyLevelOverride(requestData,
            (result) =>
            {
                party.DeferredCallbacks.AddCallback((a) =>
                {
                    doneCallback?.Invoke(a, result.Success);

                    party.RankedModeOverrideProcessing = false;
                    // Refresh party so we have most updated member data
                    RefreshParty(a);

                    // Iterates the roster as it is now; the refresh started just above is
                    // asynchronous, so its result has not been applied yet.
                    foreach (PartyMember member in party.Members)
                    {
                        EntityHandle memberHandle = a.unitCombatDB.GetEntityHandleByPlayerIdCharacterId(
                            member.playerId,
                            member.characterId);

                        a.worldClient.BufferWorldCommand(new WorldCommandNotifyPartyRankChange(memberHandle));
                    }
                });
            });
    }

    /// <summary>
    /// With a Local server type the messaging system's mock is used in place of the real party
    /// notification.
    /// </summary>
    private void SendPartyNotification(Components comps, MsgLocalizedText partyNotification,
        string additionalAction = "")
    {
        if (comps.clientConfig.GetServerType() == ServerConfig.ServerType.Local)
        {
            comps.messaging.MockSendPartyNotification(comps.party.PartyId, comps.party.Members, partyNotification,
                ServerConfig.ServerType.Local, additionalAction);
            return;
        }

        comps.messaging.SendPartyNotification(comps.party.PartyId, comps.party.Members, partyNotification,
            additionalAction);
    }

    /// <summary>
    /// Validates a requested tier against the party's maximum, skips the request when neither tier
    /// nor challenge guid would change, and otherwise sends the new override. Example: max tier 5,
    /// no override set, request tier 3 sends tier 3's starting threshold; request tier 5 with no
    /// guid matches the current state and returns early.
    /// </summary>
    private void TrySetRankOverride(Components comps, DifficultyTierData newDifficultyTierData,
        ChallengeRunData optionalChallengeRunData)
    {
        int partyMinDifficultyLevel = newDifficultyTierData.TierNumber;
        int maxPartyTierLevel = DifficultyHelper.GetMaxPartyTierLevel(comps.network.LocalEntityHandle,
            comps.unitCombatDB, comps.globalGameData,
            comps.party.Members);

        // Tiers outside 0 to the party maximum are refused with a warning and no request is sent.
        if (partyMinDifficultyLevel < 0 || partyMinDifficultyLevel > maxPartyTierLevel)
        {
            Log.Warning(LogGroups.Gameflow,
                $"Failed to set rank override. [DDI] minTier=0 maxTier={maxPartyTierLevel} newTier={partyMinDifficultyLevel}");

            return;
        }

        // With no override set, the party is effectively at its maximum tier, so that value stands
        // in for the current tier in the comparison.
        int currentPartyDifficultyTierNumber = comps.party.RankedModeDifficultyLevelOverride ==
                                               State.RankedModeOverrideNotSet
            ? maxPartyTierLevel
            : DifficultyHelper.GetTierLevel(comps.globalGameData, comps.party.RankedModeDifficultyLevelOverride);

        // Each side folds tier and guid into one VerifyHash value, and equal hashes are taken as
        // "no change". A null challenge hashes as the empty guid, matching how an empty stored
        // guid is hashed.
        var currentVerifyHash = new VerifyHash(null);
        currentVerifyHash.Advance(currentPartyDifficultyTierNumber);
        currentVerifyHash.Advance(comps.party.OptionalChallengeRunDataGuid);

        var newVerifyHash = new VerifyHash(null);
        newVerifyHash.Advance(partyMinDifficultyLevel);
        newVerifyHash.Advance(optionalChallengeRunData?.Guid ?? String.Empty);
        
        if (currentVerifyHash.hash == newVerifyHash.hash)
        {
            return;
        }

        // Picking the maximum tier clears the override instead of storing it. Example: max tier 5
        // with an override at tier 3; requesting tier 5 sends RankedModeOverrideNotSet.
        int newPartyMinDifficultyLevel =
            partyMinDifficultyLevel == maxPartyTierLevel
                ? State.RankedModeOverrideNotSet
                : newDifficultyTierData.StartingThreshold;

        State cachedParty = comps.party;
        ModifyRankedModeDifficultyLevelOverride(
            newPartyMinDifficultyLevel,
            optionalChallengeRunData?.Guid ?? String.Empty,
            comps,
            (j, success) =>
            {
                // doneCallback already runs inside a deferred callback, and this queues one more,
                // so the preference is written on a later drain of the queue than the one that
                // received the reply.
                cachedParty.DeferredCallbacks.AddCallback((a) =>
                {
                    if (success && cachedParty.IsInSoloParty())
                    {
                        if (a.network.LocalEntityHandle.IsValid &&
                            a.unitCombatDB.GetHasEntity(a.network.LocalEntityHandle))
                        {
                            int
                                maxCharacterTierLevel =
                                a.unitCombatDB.GetFunctionalStat(a.network.LocalEntityHandle,
                                    "gQKLeQ3n");

                            // The stored solo tier is clamped to the character's stat read by key,
                            // for example a requested tier 8 with a stat of 6 stores 6.
                            int soloDifficultyTierNumber = Math.Min(newDifficultyTierData.TierNumber,
                                maxCharacterTierLevel);
                            a.preferencesSystem.SoloRankOverride = soloDifficultyTierNumber;
                            a.preferencesSystem.SoloChallengeRunDataGuid =
                                optionalChallengeRunData?.Guid ?? String.Empty;
                        }
                    }
                });
            });
    }

    /// <summary>
    /// Renames the party on the backend while in the hub. On success every member is notified with
    /// the "partyrefresh" action; on failure only the local player sees a chat message.
    /// </summary>
    private void SetPartyName(string partyName, Components comps)
    {
        if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            return;
        }

        BackendPartyService.PartyNameRequestData requestData = new BackendPartyService.PartyNameRequestData
        {
            partyId = comps.party.PartyId,
            name = partyName
        };

        State party = comps.party;

        comps.network.PartyService?.SetPartyName(requestData,
            (result) =>
            {
                party.DeferredCallbacks.AddCallback((a) =>
                {
                    if (result.Success)
                    {
                        MsgLocalizedText partyNotification =
                            MsgLocalizedText.Create(MsgLocKey.PartyRenamed, MsgLocArg.PartyName, partyName);
                        SendPartyNotification(a, partyNotification, "partyrefresh");
                    }
                    else
                    {
                        a.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(MsgLocKey.PartyRenameFailed), "",
                            ChatSystemFilterType.AlwaysOn);
                    }
                });
            });
    }

    /// <summary>
    /// Sending an invite ends any matchmaking first, then records how the invite was made so
    /// SetParty can report it once the player joins.
    /// </summary>
    private void HandleEventPartyInviteSend(EventPartyInviteSend ev, bool wasQueued, Components comps)
    {
        if (comps.party.IsMatchmakingInProgress)
        {
            comps.events.AddEvent(EventPartyMatchmakingEnd.Create());
        }

        comps.party.AddPendingPartyInvite(ev.PlayerId, ev.FormedMethod);
        SendPartyInviteToPlayerId(comps, ev.PlayerId);
    }

    private void HandleEventPartyKick(EventPartyKick ev, bool wasQueued, Components comps)
    {
        ValidateKickRequest(String.Empty, ev.KickPlayerId, comps);
    }

    /// <summary>
    /// Kicks need the local player to be leader of a group party. A player in no party fails the
    /// leader check and gets the leader-only message.
    /// </summary>
    private void ValidateKickRequest(string displayName, string playerId, Components comps)
    {
        if (!comps.party.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId))
        {
            comps.messaging.SendLocalGeneralMessage(
                MsgLocalizedText.Create(MsgLocKey.RemovingAPlayerOnlyByLeader), "", ChatSystemFilterType.AlwaysOn);
            return;
        }

        if (comps.party.IsInSoloParty())
        {
            comps.messaging.SendLocalGeneralMessage(
                MsgLocalizedText.Create(MsgLocKey.RemovingAPlayerOnlyInParty), "", ChatSystemFilterType.AlwaysOn);
            return;
        }

        HandlePartyKickForDisplayName(displayName, playerId, comps);
    }

    /// <summary>
    /// Screens an incoming invite in a fixed order: logged-in character, World state, solo party,
    /// no other invite in progress, in the hub, sender in a game session. Each refusal replies to
    /// the sender's connection with a reason; otherwise the backend is asked whether the player's
    /// own party may take invites before the dialog opens.
    /// </summary>
    private void HandleEventPartyInvite(EventPartyInvite ev, bool wasQueued, Components comps)
    {
        PartyInviteIncoming partyInvite = ev.GetPartyInvite();
        Log.Info(LogGroups.Party, "Received party invite from partyId " + partyInvite.partyId);

        // Player hasn't completed logging in to any character yet
        if (comps.network.LocalEntityHandleInWorld.IsInvalid)
        {
            Log.Info(LogGroups.Party,
                "Player doesn't have valid LocalEntityHandleInWorld - not added from invite to partyId: " +
                partyInvite.partyId);

            MsgLocalizedText characterNotReadyMessage =
                MsgLocalizedText.Create(MsgLocKey.NotLoggedIntoAWorld, MsgLocArg.PlayerName,
                    comps.playerAccount.PlayerDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                characterNotReadyMessage);
            return;
        }

        // Player is not currently in a world
        if (comps.gameFsm.GetGameStateCur().gameState != GameState.World)
        {
            Log.Info(LogGroups.Party, "Player not in a world - not added from invite to partyId: " +
                                      partyInvite.partyId);

            MsgLocalizedText notInWorldMessage =
                MsgLocalizedText.Create(MsgLocKey.NotLoggedIntoAWorld, MsgLocArg.PlayerName,
                    comps.playerAccount.PlayerDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                notInWorldMessage);
            return;
        }

        // Player is not currently in a solo party
        if (!comps.party.IsInSoloParty())
        {
            Log.Info(LogGroups.Party,
                "Player already in another party - not added from invite to partyId: " + partyInvite.partyId);

            MsgLocalizedText alreadyInPartyMessage =
                MsgLocalizedText.Create(MsgLocKey.AlreadyInAnotherParty, MsgLocArg.PlayerName,
                    comps.playerAccount.CurrentCharacterDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                alreadyInPartyMessage);
            return;
        }

        // Player is not currently processing a invite
        if (comps.party.IsProcessingPartyInvite)
        {
            Log.Info(LogGroups.Party, "Player currently processing an invite - not added from invite to partyId: " +
                                      partyInvite.partyId);

            MsgLocalizedText alreadyProcessingInviteMessage =
                MsgLocalizedText.Create(MsgLocKey.AlreadyBeenInvited, MsgLocArg.PlayerName,
                    comps.playerAccount.CurrentCharacterDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                alreadyProcessingInviteMessage);
            return;
        }

        // Player is not currently in a run
        if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            Log.Info(LogGroups.Party, "Player in a run - not added from invite to partyId: " + partyInvite.partyId);

            MsgLocalizedText inRunMessage =
                MsgLocalizedText.Create(MsgLocKey.IsInARun, MsgLocArg.PlayerName,
                    comps.playerAccount.CurrentCharacterDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId, inRunMessage);
            return;
        }

        // Player is not in their own atheneum
        if (String.IsNullOrEmpty(partyInvite.gameSessionId))
        {
            MsgLocalizedText cantJoinAtheneum =
                MsgLocalizedText.Create(MsgLocKey.CannotJoinYourAtheneum, MsgLocArg.PlayerName,
                    comps.playerAccount.CurrentCharacterDisplayName);

            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId, cantJoinAtheneum);
            return;
        }

        // Checks the receiving player's own party, not the inviter's: an active run or a full
        // roster there refuses the invite.
        CheckIfPartyCanSendOrReceiveInvite(
            comps,
            comps.party.PartyId,
            (canReceiveInvite, comps) =>
            {
                if (!canReceiveInvite)
                {
                    MsgLocalizedText cannotAcceptInvite =
                        MsgLocalizedText.Create(MsgLocKey.CannotAcceptInvite, MsgLocArg.PlayerName,
                            comps.playerAccount.CurrentCharacterDisplayName);

                    comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                        cannotAcceptInvite);
                    return;
                }

                State party = comps.party;
                // Set only once all checks pass and the dialog is about to open; the decline path
                // clears it straight away, the accept path after the ChangeParty reply.
                party.IsProcessingPartyInvite = true;

                SimpleDialogScreenVisual.OpenParams @params = new SimpleDialogScreenVisual.OpenParams
                {
                    titleDialogType = DialogType.Party_PlayerInviteReceived,
                    stringParam = ("playerName", partyInvite.fromDisplayName),
                    button1Callback = () =>
                    {
                        party.DeferredCallbacks.AddCallback((comps) => { AcceptPartyInvite(comps, partyInvite); });
                    },
                    button2Callback = () =>
                    {
                        party.DeferredCallbacks.AddCallback((comps) =>
                        {
                            MsgLocalizedText didntAcceptInviteMessage =
                                MsgLocalizedText.Create(MsgLocKey.DidntAcceptInvite, MsgLocArg.PlayerName,
                                    comps.playerAccount.CurrentCharacterDisplayName);

                            comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                                didntAcceptInviteMessage);

                            comps.party.IsProcessingPartyInvite = false;
                        });
                    },
                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2
                };

                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, @params));
            });
    }

    private void HandleEventPartyRefresh(EventPartyRefresh ev, bool wasQueued, Components comps)
    {
        Log.Info(LogGroups.Party, "Refreshing party membership");

        RefreshParty(comps);
    }

    /// <summary>
    /// Deferred so the roster check sees any membership applied earlier in the same drain; only
    /// group parties log the run end.
    /// </summary>
    private void HandleEventOnStageObjectivesComplete(EventOnStageObjectivesComplete ev, bool wasQueued,
        Components comps)
    {
        DeferredCallbacks<Components> deferredCallbacks = comps.party.DeferredCallbacks;
        Log.Info(LogGroups.Party, "Handling stage objectives complete");

        deferredCallbacks.AddCallback((Components comps) =>
        {
            if (!comps.party.IsInSoloParty())
            {
                Log.Info(LogGroups.Party, "Party run end triggered for partyId: " + comps.party.PartyId);
            }
        });
    }

    private void HandleEventPartyRunAbandon(EventPartyRunAbandon ev, bool wasQueued, Components comps)
    {
        LeaveCurrentParty(comps);
    }

    /// <summary>
    /// The logout flag makes LeaveCurrentParty remove the member on the backend and clear the local
    /// party, rather than returning to the hub or showing a chat message.
    /// </summary>
    private void HandleEventLogOut(EventLogOut ev, bool wasQueued, Components comps)
    {
        LeaveCurrentParty(comps, true);
    }

    private void HandleEventPartyLeave(EventPartyLeave ev, bool wasQueued, Components comps)
    {
        LeaveCurrentParty(comps);
    }

    private void HandleEventPartyRefreshed(EventPartyRefreshed ev, bool wasQueued, Components comps)
    {
        // Drops cached appearances for players no longer in the roster each time SetParty raises
        // EventPartyRefreshed.
        comps.party.PlayerAppearanceCache.PruneEntries(comps.party.Members);
    }

    /// <summary>
    /// Applies only in a daily challenge when the absolute layer counter is exactly 2, and then
    /// marks every current member as having played and submitted a score. The member objects are
    /// changed in place.
    /// </summary>
    private void SetPreviouslySubmittedDailyChallengeScoreIfNecessary(Components comps)
    {
        if (!comps.worldGenerationDB.GetIsDailyChallenge())
        {
            return;
        }

        if (comps.worldGenerationDB.GetAbsoluteLayerCounter() != 2)
        {
            return;
        }

        foreach (PartyMember partyMember in comps.party.Members)
        {
            partyMember.hasPreviouslySubmittedDailyChallengeScore = true;
            partyMember.hasPreviouslyPlayedDailyChallenge = true;
        }
    }

    private void HandleEventOnStageChunkUnlocked(EventOnStageChunkUnlocked ev, bool wasQueued, Components comps)
    {
        SetPreviouslySubmittedDailyChallengeScoreIfNecessary(comps);
    }

    private void HandleEventPartyMatchmakingStart(EventPartyMatchmakingStart ev, bool wasQueued, Components comps)
    {
        MatchmakingJoin(comps, ev.MatchmakingPools, ev.MatchmakingPartySizes);
    }

    private void HandleEventPartyMatchmakingEnd(EventPartyMatchmakingEnd ev, bool wasQueued, Components comps)
    {
        MatchmakingLeave(comps);
    }

    /// <summary>
    /// Clears the ranked override. Checks run busy first, then hub (which fails silently), then
    /// leader. On success the local override and guid are reset as soon as the reply is handled,
    /// before the refresh started by ModifyRankedModeDifficultyLevelOverride returns.
    /// </summary>
    private void HandleEventPartyRankReset(EventPartyRankReset ev, bool wasQueued, Components comps)
    {
        if (comps.party.RankedModeOverrideProcessing)
        {
            WarnRankedModeOverrideBusy(comps);
            return;
        }

        if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            return;
        }

        if (!comps.party.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId))
        {
            WarnRankedModeOverridePartyLeaderOnly(comps);
            return;
        }

        State party = comps.party;


        ModifyRankedModeDifficultyLevelOverride(State.RankedModeOverrideNotSet, String.Empty, comps,
            (b, success) =>
            {
                party.DeferredCallbacks.AddCallback((a) =>
                {
                    if (success)
                    {
                        a.party.RankedModeDifficultyLevelOverride = State.RankedModeOverrideNotSet;
                        a.party.OptionalChallengeRunDataGuid = String.Empty;
                    }
                });
            });
    }

    /// <summary>
    /// Same guards as the reset handler, in the same order; validation and the no-change check
    /// happen inside TrySetRankOverride.
    /// </summary>
    private void HandleEventPartyRankSet(EventPartyRankSet ev, bool wasQueued, Components comps)
    {
        if (comps.party.RankedModeOverrideProcessing)
        {
            WarnRankedModeOverrideBusy(comps);
            return;
        }

        if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            return;
        }

        if (!comps.party.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId))
        {
            WarnRankedModeOverridePartyLeaderOnly(comps);
            return;
        }

        TrySetRankOverride(comps, ev.DifficultyTierData, ev.OptionalChallengeRunData);
    }

    /// <summary>
    /// Offers the found match in a ten-second dialog. Accepting swaps in a waiting dialog and
    /// responds yes; declining, escape and timer expiry all respond no. The match id and pool are
    /// stored first so MatchmakingLeave can name them.
    /// </summary>
    private void HandleEventPartyMatchmakingMatchFound(EventPartyMatchmakingMatchFound ev, bool wasQueued, Components comps)
    {
        State party = comps.party;
        EventSystemState events = comps.events;

        SimpleDialogScreenVisual.OpenParams openParams = new SimpleDialogScreenVisual.OpenParams
        {
            titleDialogType = DialogType.Party_PartyFoundForPool,
            stringParam = ("poolDisplayName",
                comps.localizationRo.Localize(LocalizationHelper.ToRunTypeLocTableEntryKey(ev.Pool), null)),
            timerSeconds = 10,
            showTimer = true,
            button1Callback = () =>
            {
                party.DeferredCallbacks.AddCallback((a) =>
                {
                    events.AddEvent(EventScreenClose.Create(ScreenName.PartyMatchmakingDialog,
                        () =>
                        {
                            events.AddEvent(EventScreenOpen.Create(ScreenName.PartyMatchmakingDialog,
                                new SimpleDialogScreenVisual.OpenParams
                                {
                                    titleDialogType = DialogType.Party_WaitingForOthers,
                                    timerSeconds = 15,
                                    showTimer = false,
                                    showSpinner = true
                                }));
                        }));

                    RespondToMatchmakingMatchFound(a, true, ev.MatchId, ev.Pool, ev.PartyId);
                });
            },
            button2Callback = () =>
            {
                party.DeferredCallbacks.AddCallback((b) =>
                {
                    RespondToMatchmakingMatchFound(b, false, ev.MatchId, ev.Pool, ev.PartyId);
                });
            },
            timerExpiredCallback = () =>
            {
                party.DeferredCallbacks.AddCallback((c) =>
                {
                    RespondToMatchmakingMatchFound(c, false, ev.MatchId, ev.Pool, ev.PartyId);
                });
            },
            escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2
        };

        comps.party.LastMatchId = ev.MatchId;
        comps.party.LastMatchmakingPool = ev.Pool;

        // The offer opens only in the close callback, after any general or matchmaking dialog has
        // gone, so it is not shut by the close of a previous one.
        comps.events.AddEvent(
            EventScreensClose.Create(
                new[] { ScreenName.GeneralDialog, ScreenName.PartyMatchmakingDialog}, () =>
                {
                    events.AddEvent(
                        EventScreenOpen.Create(ScreenName.PartyMatchmakingDialog, openParams));
                }));
    }

    /// <summary>
    /// A confirmed match ends matchmaking, then refreshes the party so placement uses the final
    /// roster. On success the waiting dialog opens and, in a group, only the leader requests run
    /// placement for the confirmed pool; on failure an error dialog is shown.
    /// </summary>
    private void HandleEventPartyMatchmakingMatchConfirmed(EventPartyMatchmakingMatchConfirmed ev, bool wasQueued, Components comps)
    {
        IPlayerAccountSystemState playerAccount = comps.playerAccount;
        State party = comps.party;
        GlobalGameData globalGameData = comps.globalGameData;
        WorldEngine.IReadonly worldEngine = comps.worldClient.GetWorldEngineRo();
        WorldState.IReadonly worldState = comps.worldState;
        AssetLibrary assetLibrary = comps.assetLibrary;
        EventSystemState events = comps.events;

        // End that process since we got a confirmed match
        if (comps.party.IsMatchmakingInProgress)
        {
            comps.events.AddEvent(EventPartyMatchmakingEnd.Create());
        }

        // Get party to have latest correct information about everyone
        RefreshParty(comps, (success) =>
        {
            if (success)
            {
                events.AddEvent(EventScreenClose.Create(ScreenName.PartyMatchmakingDialog,
                    () =>
                    {
                        events.AddEvent(EventScreenOpen.Create(ScreenName.PartyMatchmakingDialog,
                            new SimpleDialogScreenVisual.OpenParams
                            {
                                titleDialogType = DialogType.Party_WaitingForServer,
                                timerSeconds = 10,
                                showTimer = false,
                                showSpinner = true
                            }));

                        party.IsMatchmakingWaitingForServer = true;
                    }));

                // ev.Pool is used rather than LastMatchmakingPool, because the queued
                // EventPartyMatchmakingEnd resets the stored pool to Invalid when it is handled.
                if (!party.IsInSoloParty() && party.IsPartyLeader(playerAccount.PlayerId, playerAccount.CurrentCharacterId))
                {
                    // Only leader needs to attempt placement
                    RequestPlacement(ev.Pool.ToString(), comps.party, globalGameData, events, worldEngine, worldState, assetLibrary);
                }
            }
            else
            {
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                    new SimpleDialogScreenVisual.OpenParams(DialogType.Party_ProblemGettingPartyInfo)));
            }
        });
    }

    /// <summary>
    /// Another player declined: a grouped player leaves silently, with no broadcast, back to a solo
    /// party, then sees the "someone declined" dialog.
    /// </summary>
    private void HandleEventPartyMatchmakingMatchCanceled(EventPartyMatchmakingMatchCanceled ev, bool wasQueued, Components comps)
    {
        EventSystemState events = comps.events;

        // Was the player in a party
        if (!comps.party.IsInSoloParty())
        {
            LeaveCurrentParty(comps, false, false, true);
        }

        comps.events.AddEvent(EventScreenClose.Create(ScreenName.PartyMatchmakingDialog,
            () =>
            {
                // Must be done in the callback or the modal handler will close the new modal due to timing of events
                events.AddEvent(EventScreenOpen.Create(ScreenName.PartyMatchmakingDialog,
                    new SimpleDialogScreenVisual.OpenParams(DialogType.Party_SomeoneDeclinedRunJoin)));
            }));
    }

    private void HandleEventCharacterRename(EventCharacterRename ev, bool wasQueued, Components comps)
    {
        // Only a rename of the local character's entity updates the account's display name;
        // renames of other units are ignored here.
        if (ev.WorldStateChange.unitEntityHandle == comps.network.LocalEntityHandleInWorld)
        {
            comps.playerAccount.SetCurrentCharacterDisplayName(ev.WorldStateChange.newName);
        }
    }

    private void HandleEventOnPartyRankChanged(EventOnPartyRankChanged ev, bool wasQueued, Components comps)
    {
        RefreshParty(comps);
    }

    /// <summary>
    /// Converts the new value to a tier with integer division by 100, clamps it to the character's
    /// stat, stores it as the solo preference with no challenge, and applies it now when solo.
    /// Example: NewValue 740 gives tier 7; with a stat of 5 the stored tier is 5.
    /// </summary>
    private void HandleEventOnSinglePlayerRankModified(EventOnSinglePlayerRankModified ev, bool wasQueued,
        Components comps)
    {
        if (ev.WorldStateChange.UnitEntityHandle == comps.network.LocalEntityHandleInWorld)
        {
            int soloTierLevel = ev.WorldStateChange.NewValue / 100;
            int maxCharTierLevel = comps.unitCombatDB.GetFunctionalStat(comps.network.LocalEntityHandle,
                "gQKLeQ3n");
            soloTierLevel = Math.Min(soloTierLevel, maxCharTierLevel);

            // Persist this for next time party is made
            comps.preferencesSystem.SoloRankOverride = soloTierLevel;

            comps.preferencesSystem.SoloChallengeRunDataGuid = string.Empty;

            if (comps.party.IsInSoloParty())
            {
                DifficultyTierData difficultyTierData =
                    DifficultyHelper.GetDifficultyTierDataAtTierNumber(comps.globalGameData, soloTierLevel);
                TrySetRankOverride(comps, difficultyTierData, null);
            }
        }
    }

    /// <summary>
    /// Requests pool membership with the local rank, computed as the stat divided by 100 with
    /// integer division (1299 gives 12). The reply is not deferred, so the in-progress flag and
    /// ping timer are set as soon as the reply callback runs.
    /// </summary>
    private void MatchmakingJoin(Components comps, State.MatchmakingPool matchmakingPools, State.MatchmakingPartySize matchmakingPartySizes)
    {
        int multiplayerRank = comps.worldState.GetUnitCombatDBRo()
            .GetFunctionalStat(comps.network.LocalEntityHandle, "YhryT6Wf") / 100;

        BackendPartyService.AddToMatchmakingPoolsRequestData requestData =
            new BackendPartyService.AddToMatchmakingPoolsRequestData
            {
                matchmakingCriteria = new BackendPartyService.MatchmakingCriteria
                {
                    playerId = comps.playerAccount.PlayerId,
                    matchmakingPools = matchmakingPools,
                    matchmakingPartySizes = matchmakingPartySizes,
                    multiplayerRank = multiplayerRank
                }
            };

        State party = comps.party;

        comps.network.PartyService?.AddToMatchmakingPools(requestData,
            ((result) =>
            {
                if (result.Success)
                {
                    party.IsMatchmakingInProgress = true;

                    party.MatchmakingPingTimer.StartTimer(State.MatchmakingPingTimerIntervalSeconds);
                }
            }));

        // Clear out in case there was an interrupted one from a previous server instance
        comps.party.IsMatchmakingWaitingForServer = false;
    }

    /// <summary>
    /// The removal request is fire-and-forget, and local flags are cleared at once without waiting.
    /// If no match was ever found, the pool is sent as "Invalid" and the match id as empty.
    /// </summary>
    private void MatchmakingLeave(Components comps)
    {
        State party = comps.party;

        comps.network.PartyService?.DeleteFromMatchmakingPools(
            comps.playerAccount.PlayerId, comps.party.LastMatchmakingPool.ToString(), comps.party.LastMatchId, null);

        party.IsMatchmakingInProgress = false;
        party.MatchmakingPingTimer.StopTimer();

        comps.party.LastMatchId = String.Empty;
        comps.party.LastMatchmakingPool = State.MatchmakingPool.Invalid;
    }

    /// <summary>
    /// Fetches the party with the id current at request time and installs it through SetParty in a
    /// deferred callback. onRefresh receives result.Success even on failure; a success reply with
    /// no party data reports true without installing anything.
    /// </summary>
    private void RefreshParty(Components comps, Action<bool> onRefresh = null)
    {
        State party = comps.party;
        DeferredCallbacks<Components> deferredCallbacks = comps.party.DeferredCallbacks;

        comps.network.PartyService?.GetParty(new BackendPartyService.PartyRequestData { partyId = party.PartyId },
            (result, partyWrapper) =>
            {
                deferredCallbacks.AddCallback((comps) =>
                {
                    if (result.Success && partyWrapper != null)
                    {
                        Log.Info(LogGroups.Party, "Party membership refreshed for partyId: " + party.PartyId);

                        SetParty(comps, partyWrapper.partyId, partyWrapper.members,
                            partyWrapper.rankedModeDifficultyLevelOverride,
                            partyWrapper.optionalChallengeRunDataGuid);
                    }
                    else
                    {
                        // When playing a replay, the replay log doesn't have the data necessary to make this successful,
                        // so we don't need to spam that it did not refresh for party
                        if (!ReplayHelper.Replay.IsPlayingClientSimulation())
                        {
                            Log.Info(LogGroups.Party, "Party membership could not be refreshed for partyId: " + party.PartyId);
                        }
                    }
                    onRefresh?.Invoke(result.Success);
                });
            });
    }

    /// <summary>
    /// Chooses run type and starting stage from the pool name. Daily and Deep have their own
    /// configurations; anything else, including a combined flag string, falls back to the standard
    /// run with both flags false.
    /// </summary>
    private void RequestPlacement(string pool, State party, GlobalGameData globalGameData, EventSystemState events,
        WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
    {
        bool isDeepRun = false;
        bool isDailyChallenge = false;
        Stage initialStage = globalGameData.GetStandardRunConfigurationData().InitialStage;
        if (pool.Equals(State.MatchmakingPool.Daily.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            isDailyChallenge = true;
            initialStage = globalGameData.GetDailyChallengeRunConfigurationData().InitialStage;
        }
        else if (pool.Equals(State.MatchmakingPool.Deep.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            isDeepRun = true;
            initialStage = globalGameData.GetRankedRunConfigurationData().InitialStage;
        }

        LoadWorldSystemHelper.RequestRunPlacement(party.Members, party.PartyId, isDeepRun, isDailyChallenge,
            initialStage, String.Empty, worldEngineRo, worldStateRo, events, assetLibrary);
    }

    /// <summary>
    /// When accepting with a target party id, the player first moves into that party and answers
    /// the match only after the move succeeds; a failed move shows an error and sends no answer.
    /// Declines, or accepts without a party id, answer straight away.
    /// </summary>
    private void RespondToMatchmakingMatchFound(Components comps, bool isPlayerJoining,
        string matchId, State.MatchmakingPool pool, string partyId)
    {
        IPlayerAccountSystemState playerAccount = comps.playerAccount;
        State party = comps.party;
        NetworkSystem.State network = comps.network;
        EventSystemState events = comps.events;


        // If player accepted - join the parties first
        if (isPlayerJoining && !String.IsNullOrEmpty(partyId))
        {
            ChangeParty(party, network, party.PartyId, partyId, playerAccount.PlayerId,
                playerAccount.CurrentCharacterId, playerAccount.CurrentCharacterDisplayName, "",
                (comps, success, partyWrapper) =>
                {
                    if (success && partyWrapper != null)
                    {
                        Log.Info(LogGroups.Party,
                            "Player joined new party for matchmaking match - changed parties - from partyId: " +
                            comps.party.PartyId +
                            " to partyId: " + partyWrapper.partyId);

                        SetParty(comps, partyWrapper.partyId, partyWrapper.members,
                            partyWrapper.rankedModeDifficultyLevelOverride,
                            partyWrapper.optionalChallengeRunDataGuid);

                        SendMatchmakingMatchFoundResponse(comps, matchId, partyId, pool, isPlayerJoining);
                    }
                    else
                    {
                        comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                            new SimpleDialogScreenVisual.OpenParams(DialogType.Party_UnableToJoin)));

                        Log.Warning(LogGroups.Party, "Player failed to join partyId: " + partyId);
                    }

                    Log.Assert(LogGroups.Party, party.IsPartyValid(), "Party is invalid!");
                });
        }
        else
        {
            SendMatchmakingMatchFoundResponse(comps, matchId, partyId, pool, isPlayerJoining);
        }
    }

    /// <summary>
    /// Sends the answer to the match. Its reply is queued on the network system's deferred
    /// callbacks, so it runs when that system drains them. A failed accept closes the dialog, picks
    /// an error by the DATA_NOT_FOUND key, and queues leaving the party and ending matchmaking.
    /// </summary>
    private void SendMatchmakingMatchFoundResponse(Components comps, string matchId, string partyId,
        State.MatchmakingPool pool, bool isPlayerJoining)
    {

        BackendPartyService.MatchmakingResponseRequestData requestData =
            new BackendPartyService.MatchmakingResponseRequestData
            {
                playerId = comps.playerAccount.PlayerId,
                matchId = matchId,
                partyId = partyId,
                matchmakingPool = pool,
                isJoining = isPlayerJoining
            };

        DeferredCallbacks<NetworkSystem.Components> deferredCallbacks = comps.network.DeferredCallbacks;

        comps.network.PartyService?.RespondToMatchmakingMatchFound(requestData,
            (result) =>
            {
                deferredCallbacks.AddCallback((a) =>
                {
                    if (isPlayerJoining && !result.Success)
                    {
                        EventSystemState events = a.events;

                        events.AddEvent(EventScreenClose.Create(ScreenName.PartyMatchmakingDialog,
                                () =>
                                {
                                    if (result.Error.ErrorKey == "DATA_NOT_FOUND")
                                    {
                                        events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                                            new SimpleDialogScreenVisual.OpenParams(
                                                DialogType.Party_UnableToFindParty)));
                                    }
                                    else
                                    {
                                        events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                                            new SimpleDialogScreenVisual.OpenParams(
                                                DialogType.Party_UnableToJoin)));
                                    }
                                }));

                        // Always try moving back to solo - metadata checks guarantee this means server said cancelled
                        // if the player was indeed in a party when they told the server to join
                        events.AddEvent(EventPartyLeave.Create());
                        events.AddEvent(EventPartyMatchmakingEnd.Create());
                    }
                });
            });

        // Only bother sending the match confirmed analytics
        if (!isPlayerJoining)
        {
            comps.events.AddEvent(EventPartyMatchmakingEnd.Create());
            return;
        }

        Analytics.Track(new PartyFormedEvent
        {
            selectedOption = State.PartyFormedMethod.Matchmaking.ToString()
        }, comps.analyticsIdentity);
    }

    /// <summary>
    /// Creates a one-member party on the backend for the current character. During replay a local
    /// dummy party is set instead. Success installs the party and clears PartyInitializing; failure
    /// sends the client to the error state and leaves PartyInitializing set.
    /// </summary>
    private void CreateSoloParty(Components comps)
    {
        if (comps.party.IsInParty())
        {
            return;
        }

        if (ReplayHelper.Replay.IsPlayingClientSimulation())
        {
            // When playing a client sim, queue up a dummy party to avoid extraneous logic and state changes
            PartyMember partyMember = new PartyMember
            {
                characterDisplayName = "replay",
                characterId = "replay",
                playerId = "replay"
            };

            // A single member makes SetParty take its solo branch, so solo rank handling runs for
            // the dummy party too.
            SetParty(comps, "replay", new[] { partyMember });
            return;
        }

        Log.Info(LogGroups.Party, "Creating solo party for playerId: " + comps.playerAccount.PlayerId);
        comps.party.PartyInitializing = true;

        DeferredCallbacks<Components> deferredCallbacks = comps.party.DeferredCallbacks;

        var requestData = new BackendPartyService.PartyRequestData
        {
            playerId = comps.playerAccount.PlayerId, characterId = comps.playerAccount.CurrentCharacterId,
            characterDisplayName = comps.playerAccount.CurrentCharacterDisplayName
        };

        comps.network.PartyService?.CreateParty(requestData,
            (result, partyWrapper) =>
            {
                deferredCallbacks.AddCallback((a) =>
                {
                    if (result.Success && partyWrapper != null)
                    {
                        Log.Info(LogGroups.Party, "Create solo party success - partyId " + partyWrapper.partyId);

                        SetParty(a, partyWrapper.partyId, partyWrapper.members);
                        a.party.PartyInitializing = false;
                    }
                    else
                    {
                        Log.Error(LogGroups.Party, $"Failed to create solo party: {result.Error}");

                        // Can't proceed without a valid party, so need to use meltdown because the server doesn't allow
                        // network requests when character is not in a world yet, and this is beyond the scope of current work
                        ErrorUtil.GoToErrorState(a.events.GetEventDB(), DialogType.Party_UnableToCreate);
                    }

                    Log.Assert(LogGroups.Party, a.party.IsPartyValid(), "Party is invalid!");
                });
            });
    }

    private void HandlePartyJoinRun(Components comps)
    {
        Log.Info(LogGroups.Party, "Party join run triggered");

        // Notify the other members that the current member has joined the run
        comps.messaging.SendPartyJoinAndJoinRun(comps.party.PartyId, comps.party.Members,
            comps.playerAccount.CurrentCharacterDisplayName);
    }

    /// <summary>
    /// In the hub nothing happens; elsewhere it only logs whether the party is solo.
    /// </summary>
    private void HandlePartyRunStart(Components comps)
    {
        if (IsCurrentWorldHub(comps))
        {
            return;
        }

        Log.Info(LogGroups.Party,
            $"Party run start triggered - solo party: {comps.party.IsInSoloParty()}");
    }

    /// <summary>
    /// Invites are only sent from the hub. The backend check on the inviter's own party runs before
    /// sending; a refusal shows a chat message and requests the friends list. The pending invite
    /// recorded by the caller is kept either way.
    /// </summary>
    private void SendPartyInviteToPlayerId(Components comps, string invitePlayerId)
    {
        if (!WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB))
        {
            SendLocalChatMessage(comps.party.DeferredCallbacks,
                comps.localizationRo.Localize(MsgLocKey.InvitesOnlyAllowedInHub.GetKey()));
            return;
        }

        CheckIfPartyCanSendOrReceiveInvite(
            comps,
            comps.party.PartyId,
            (canSendInvite, comps) =>
            {
                if (!canSendInvite)
                {
                    SendLocalChatMessage(comps.party.DeferredCallbacks,
                        comps.localizationRo.Localize(MsgLocKey.InvitesNotAllowed.GetKey()));
                    comps.events.AddEvent(EventRequestFriendsList.Create());

                    return;
                }

                if (!String.IsNullOrEmpty(invitePlayerId))
                {
                    Log.Info(LogGroups.Party, "Sending party invite to playerId: " + invitePlayerId);

                    comps.messaging.SendPartyInvite(comps.party.PartyId, invitePlayerId,
                        comps.playerAccount.CurrentCharacterDisplayName, comps.network.CurrentGameSessionId);

                    SendLocalChatMessage(comps.party.DeferredCallbacks,
                        comps.localizationRo.Localize(MsgLocKey.InviteSent.GetKey()));
                }
                else
                {
                    Log.Info(LogGroups.Party, "Cannot send party invite - invalid playerId");
                }
            });
    }

    private void SendPartyInviteToDisplayName(Components comps, string inviteDisplayName)
    {
        // The name is resolved through the unit combat database, so only players that database
        // knows about can be invited by name.
        string inviteePlayerId = comps.unitCombatDB.GetPlayerIdByDisplayName(inviteDisplayName);
        if (String.IsNullOrEmpty(inviteePlayerId))
        {
            Log.Info(LogGroups.Party,
                "Cannot send party invite - could not find playerId for " + inviteDisplayName);

            SendLocalChatMessage(comps.party.DeferredCallbacks,
                comps.localizationRo.Localize(MsgLocKey.PlayerNotFound.GetKey(),
                    (MsgLocArg.PlayerName.GetArgName(), inviteDisplayName)));

            return;
        }

        comps.party.AddPendingPartyInvite(inviteePlayerId, State.PartyFormedMethod.SlashCommandInvite);
        SendPartyInviteToPlayerId(comps, inviteePlayerId);
    }

    /// <summary>
    /// Finds the member to kick by player id, taking their display name for messages, or by display
    /// name. The kick is sent to the server, then the whole current roster, including the kicked
    /// player, is notified.
    /// </summary>
    private void HandlePartyKickForDisplayName(string kickDisplayName, string kickPlayerId, Components comps)
    {
        PartyMember partyMemberToKick = null;
        foreach (PartyMember partyMember in comps.party.Members)
        {
            if (partyMember.playerId.Equals(kickPlayerId, StringComparison.OrdinalIgnoreCase))
            {
                partyMemberToKick = partyMember;
                kickDisplayName = partyMember.characterDisplayName;
                break;
            }

            if (partyMember.characterDisplayName.Equals(kickDisplayName, StringComparison.OrdinalIgnoreCase))
            {
                partyMemberToKick = partyMember;
                break;
            }
        }

        if (partyMemberToKick == null)
        {
            MsgLocalizedText memberNotInPartyMessage =
                MsgLocalizedText.Create(MsgLocKey.PlayerNotInParty, MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName,
                    kickDisplayName));

            comps.messaging.SendLocalGeneralMessage(memberNotInPartyMessage, "",
                ChatSystemFilterType.AlwaysOn);
            return;
        }

        comps.worldClient.SendMessageToServer(
            new ClientMessageKickPartyMember(comps.party.PartyId, comps.playerAccount.PlayerId,
                partyMemberToKick.playerId,
                partyMemberToKick.characterId));

        MsgLocalizedText partyNotification = MsgLocalizedText.Create(MsgLocKey.KickedPlayerFromParty,
            MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, comps.playerAccount.CurrentCharacterDisplayName),
            MsgLocalizedTextArg.CreateArg(MsgLocArg.OtherPlayerName, kickDisplayName));

        SendPartyNotification(comps, partyNotification);
    }

    /// <summary>
    /// With a solo party or no party, no server change is needed: a logout removes the member on
    /// the backend and clears locally, a run outside the intro stage returns to the hub, and
    /// otherwise a chat message explains the refusal. A group party is left through ChangeParty
    /// with an empty target, and the server returns the player's new party.
    /// </summary>
    private void LeaveCurrentParty(Components comps, bool isLogOut = false, bool isKick = false, bool isSilentLeave = false)
    {
        // Read before the asynchronous change, so the later return-to-hub decision uses where the
        // player was when leaving began.
        bool isInHub = IsCurrentWorldHub(comps);

        // No need to call server if only in solo party - have to handle logged out case because player is disconnected from the server
        if (comps.party.IsInSoloParty() || !comps.party.IsInParty())
        {
            if (!isLogOut)
            {
                // Only actually blocked against leaving properly while in a run
                bool isInIntroStage =
                    WorldGenerationHelper.IsCurrentWorldIntroStage(comps.worldState.GetWorldGenerationDBRo(),
                        comps.assetLibrary.GetOrLoadGlobalGameData());

                if (!isInHub && !isInIntroStage)
                {
                    ReturnToHub(comps);
                }
                else if (!isSilentLeave)
                {
                    SendLocalChatMessage(comps.party.DeferredCallbacks,
                        comps.localizationRo.Localize(MsgLocKey.YouCannotLeaveParty.GetKey()));
                }
            }
            else
            {
                RemovePartyMember(comps, comps.party.PartyId, comps.playerAccount.PlayerId,
                    comps.playerAccount.CurrentCharacterId);

                // Always reset client side as well (since it's disconnected, it can't change the party properly and this covers scenarios where lost connection could lead to bad state)
                comps.party.ClearParty();
            }

            return;
        }

        // Captured so the leave broadcast and chat channel exit use the party being left, even if
        // a refresh replaces comps.party before the reply arrives.
        string currentPartyId = comps.party.PartyId;
        PartyMember[] currentPartyMembers = comps.party.Members;

        State party = comps.party;
        NetworkSystem.State network = comps.network;
        ChangeParty(party, network, currentPartyId, String.Empty, comps.playerAccount.PlayerId,
            comps.playerAccount.CurrentCharacterId, comps.playerAccount.CurrentCharacterDisplayName,
            String.Empty,
            (comps, success, partyWrapper) =>
            {
                if (success && partyWrapper != null)
                {
                    Log.Info(LogGroups.Party,
                        "Player changed parties - from partyId: " + currentPartyId + " to partyId: " +
                        partyWrapper.partyId);

                    // Kicks and silent leaves do not announce the departure to the remaining
                    // members.
                    if (!isKick && !isSilentLeave)
                    {
                        comps.messaging.SendPartyLeave(currentPartyId, currentPartyMembers,
                            comps.playerAccount.CurrentCharacterDisplayName);
                    }

                    comps.messaging.LeaveChatChannel(currentPartyId, MessagingSystem.ChatLogBufferType.Party);

                    SetParty(comps, partyWrapper.partyId, partyWrapper.members);

                    // Make sure we are out of a party run and back in the hub
                    if (!isInHub && !isLogOut)
                    {
                        Log.Info(LogGroups.Party, "Player left the party mid-run - sending back to the hub");
                        ReturnToHub(comps);
                    }
                }
                else
                {
                    Log.Info(LogGroups.Party, "Failed to leave partyId: " + currentPartyId);
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                        new SimpleDialogScreenVisual.OpenParams(
                            DialogType.Party_CannotRemoveFromCurrentParty)));
                }

                Log.Assert(LogGroups.Party, comps.party.IsPartyValid(), "Party is invalid!");
            });
    }

    // Only reason to support this is Local mode server does not watch for party run end notifications in a lobby in order to apply state
    // and we need it to go to hub so we can request a new party run and go back to a world in the correct lane
    private void ReturnToHub(Components comps)
    {
        comps.party.DeferredCallbacks.AddCallback((comps) =>
        {
            if (comps.clientConfig.GetServerType() == ServerConfig.ServerType.Local)
            {
                comps.network.PartyService?.DeletePartyActiveRun(
                    new BackendPartyService.PartyRequestData { partyId = comps.party.PartyId },
                    1,
                    (result) => { });
            }

            comps.events.AddEvent(EventRequestGamePlacement.Create(
                new GameParameters(new GameParameter(GameParameterKey.World, "hub"))));
        });
    }

    /// <summary>
    /// Fire-and-forget removal used on logout; a failure is only logged, and the caller clears
    /// local state regardless.
    /// </summary>
    private void RemovePartyMember(Components comps, string partyId, string playerId, string characterId)
    {
        BackendPartyService.PartyRequestData requestData = new BackendPartyService.PartyRequestData
        {
            partyId = partyId,
            characterId = characterId,
            playerId = playerId
        };

        Log.Info(LogGroups.Party,
            "Removing playerId " + playerId + ", characterId " + characterId + " from partyId " + partyId);
        comps.network.PartyService?.RemovePartyMember(requestData,
            (result, partyWrapper) =>
            {
                if (!result.Success)
                {
                    Log.Warning(LogGroups.Party,
                        "Failed to remove " + playerId + " from partyId " + partyId);
                }
            });
    }

    /// <summary>
    /// Takes State and network rather than Components so it can be called from inside callbacks
    /// that only captured those. The reply is deferred, and onChange gets the Components of the
    /// Update that runs it. An empty newPartyId is used for leaving.
    /// </summary>
    private void ChangeParty(State party, NetworkSystem.State network, string currentPartyId, string newPartyId, string playerId,
        string characterId, string characterDisplayName,
        string gameSessionIdCapacityCheck,
        Action<Components, bool, PartyWrapper> onChange = null)
    {
        DeferredCallbacks<Components> deferredCallbacks = party.DeferredCallbacks;

        var requestData = new BackendPartyService.PartyRequestData
        {
            partyId = currentPartyId,
            newPartyId = newPartyId,
            characterId = characterId,
            characterDisplayName = characterDisplayName,
            playerId = playerId,
            gameSessionIdCapacityCheck = gameSessionIdCapacityCheck
        };

        Log.Info(LogGroups.Party, "Changing party for playerId " + playerId + ", characterId " + characterId +
                                  " - from partyId: " + currentPartyId + " to partyId: " + newPartyId);
        network.PartyService?.ChangeParty(requestData,
            (result, partyWrapper) =>
            {
                deferredCallbacks.AddCallback((comps) => { onChange?.Invoke(comps, result.Success, partyWrapper); });
            });
    }

    private bool IsCurrentWorldHub(Components comps)
    {
        return WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDB);
    }

    /// <summary>
    /// Queues a local chat line so it appears during the next drain of the deferred callbacks; the
    /// text must already be localized.
    /// </summary>
    private void SendLocalChatMessage(DeferredCallbacks<Components> deferredCallbacks, string message)
    {
        deferredCallbacks.AddCallback((comps) =>
        {
            comps.events.GetEventDB().AddEvent(EventReceiveLocalChatMessage.Create(
                new WebSocketMessage.ChatMessageIncoming()
                {
                    mode = WebSocketMessage.ChatMode.Local.ToString(),
                    message = message,
                },
                ChatSystemFilterType.AlwaysOn));
        });
    }

    /// <summary>
    /// Single entry point for installing a roster. It handles the solo-to-group override reset,
    /// analytics or solo rank upkeep, chat channel join, EventPartyRefreshed, a server membership
    /// refresh, and a leader-side clamp of an override that is now too high.
    /// </summary>
    private void SetParty(Components comps, string partyId, PartyMember[] members, int difficultyLevelOverride = State.RankedModeOverrideNotSet,
        string optionalChallengeRunDataGuid = "")
    {
        Log.Assert(LogGroups.Party, members != null && members.Length > 0, "Setting invalid party membership!");
        // Checked against the old roster before it is replaced. A solo player joining a
        // three-member party loses any override, including one the server returned.
        if (comps.party.IsInSoloParty() && members is { Length: > 1 })
        {
            // If transitioning from solo party to group, blow away solo rank override for now
            comps.party.RankedModeDifficultyLevelOverride = State.RankedModeOverrideNotSet;
            comps.party.OptionalChallengeRunDataGuid = String.Empty;
            difficultyLevelOverride = State.RankedModeOverrideNotSet;
        }

        comps.party.PartyId = partyId;
        comps.party.Members = members ?? Array.Empty<PartyMember>();
        comps.party.RankedModeDifficultyLevelOverride = difficultyLevelOverride;
        comps.party.OptionalChallengeRunDataGuid = optionalChallengeRunDataGuid;

        if (comps.party.Members.Length > 1)
        {
            // Track analytics only for group parties
            foreach (PartyMember member in comps.party.Members)
            {
                // If this wasn't an invite we were waiting on a response for, don't track an analytics event
                if (!member.playerId.Equals(comps.playerAccount.PlayerId, StringComparison.OrdinalIgnoreCase) &&
                    comps.party.TryGetPendingPartyInviteMethod(member.playerId,
                        out State.PartyFormedMethod formedMethod) &&
                    formedMethod != State.PartyFormedMethod.None)
                {
                    Analytics.Track(new PartyFormedEvent
                    {
                        selectedOption = String.Empty + formedMethod
                    }, comps.analyticsIdentity);
                }
            }
        }
        else
        {
            int soloRankOverride = comps.preferencesSystem.SoloRankOverride;

            // Server uses this to ensure player is at max rank first day they log in to characters
            // then the channel it sent can be used to have this auto-update - auto update will handle the if down below
            if (soloRankOverride == State.RankedModeOverrideNotSet)
            {
                if (comps.network.LocalEntityHandle.IsValid &&
                    comps.unitCombatDB.GetHasEntity(comps.network.LocalEntityHandle))
                {
                    int soloTierLevel =
                        comps.unitCombatDB.GetFunctionalStat(comps.network.LocalEntityHandle, "gQKLeQ3n") /
                        100;
                    comps.preferencesSystem.SoloRankOverride = soloTierLevel;
                    comps.preferencesSystem.SoloChallengeRunDataGuid = String.Empty;

                    DifficultyTierData difficultyTierData =
                        DifficultyHelper.GetDifficultyTierDataAtTierNumber(comps.globalGameData, soloTierLevel);
                    comps.events.AddEvent(EventPartyRankSet.Create(difficultyTierData, null));
                }
            }
            else
            {
                SetSoloRankOverrideIfNecessary(comps);
            }
        }

        comps.messaging.JoinChatChannel(partyId, MessagingSystem.ChatLogBufferType.Party);

        Log.Info(LogGroups.Party,
            "Membership set for partyId: " + partyId + " - members: " +
            String.Join(", ", comps.party.GetMemberDisplayNames()));

        comps.events.AddEvent(EventPartyRefreshed.Create());

        // Since party membership can change at this level, just proceed to refresh the gamesession that we are in and validate that it's still valid
        comps.worldClient.SendMessageToServer(new ClientMessageRefreshPartyMembership(partyId));

        // If new leader has a lower max functional stat, ensure we adjust as well 
        // Query for their own max rank to bypass the debug levels
        if (comps.party.IsPartyLeader(comps.playerAccount.PlayerId, comps.playerAccount.CurrentCharacterId) &&
            difficultyLevelOverride > State.RankedModeOverrideNotSet)
        {
            int partyMaxTierLevel = DifficultyHelper.GetMaxPartyTierLevel(comps.network.LocalEntityHandle,
                comps.unitCombatDB, comps.globalGameData, comps.party.Members);

            DifficultyTierData difficultyTierData =
                DifficultyHelper.GetDifficultyTierDataAtTierNumber(comps.globalGameData, partyMaxTierLevel);

            // If the max functional stat drops to among the party members, just set it to NotSet
            if (difficultyLevelOverride > difficultyTierData.StartingThreshold)
            {
                TrySetRankOverride(comps, difficultyTierData, null);
            }
        }
    }

    /// <summary>
    /// Re-applies the stored solo preference when it differs from the party. Example: preference
    /// tier 7 with no override gives a current tier of -1, which differs, so an EventPartyRankSet
    /// for tier 7 with the stored challenge is raised; a matching tier and guid raise nothing.
    /// </summary>
    private void SetSoloRankOverrideIfNecessary(Components comps)
    {
        int currentPartyTierLevel = comps.party.RankedModeDifficultyLevelOverride == State.RankedModeOverrideNotSet
                                  ? State.RankedModeOverrideNotSet : DifficultyHelper.GetTierLevel(
            comps.globalGameData, comps.party.RankedModeDifficultyLevelOverride);

        // The player must be solo, a preference must be stored, and either the stored guid or the
        // tier must differ from the party's current values.
        if (comps.party.IsInSoloParty() && comps.preferencesSystem.SoloRankOverride != State.RankedModeOverrideNotSet && (comps.preferencesSystem.SoloChallengeRunDataGuid != comps.party.OptionalChallengeRunDataGuid || currentPartyTierLevel != comps.preferencesSystem.SoloRankOverride))
        {
            DifficultyTierData difficultyTierData =
                DifficultyHelper.GetDifficultyTierDataAtTierNumber(comps.globalGameData,
                    comps.preferencesSystem.SoloRankOverride);

            ChallengeRunData challengeRunData = DifficultyHelper.GetChallengeRunData(
                comps.preferencesSystem.SoloChallengeRunDataGuid, comps.assetLibrary);

            comps.events.AddEvent(EventPartyRankSet.Create(difficultyTierData, challengeRunData));
        }
    }

    /// <summary>
    /// Asks the backend for the party's state and reports through onComplete whether invites may be
    /// sent or received. A failed fetch or empty state refuses only with a Cloud server type;
    /// otherwise an active run or a full roster refuses.
    /// </summary>
    private void CheckIfPartyCanSendOrReceiveInvite(Components comps,
        string partyId,
        Action<bool, Components> onComplete) // canSendOrReceiveInvite, components
    {
        State party = comps.party;

        comps.network.PartyService?.GetParty(new BackendPartyService.PartyRequestData { partyId = partyId },
            (result, partyWrapper) =>
            {
                party.DeferredCallbacks.AddCallback(
                    (a) =>
                    {
                        if (!result.Success || partyWrapper == null || string.IsNullOrEmpty(partyWrapper.state))
                        {
                            // Explicitly only deny in Cloud server type, but for local and offline, normally nothing was
                            // configured, so by default should always be able to do this unhindered.
                            if (a.clientConfig.GetServerType() == ServerConfig.ServerType.Cloud)
                            {
                                Log.Info(LogGroups.Party,
                                    $"Failed to retrieve party during invite or no data was returned: {result.Error}");

                                onComplete.Invoke(false, a);
                            } else
                            {
                                onComplete.Invoke(true, a);
                            }
                        }
                        else
                        {
                            bool canReceiveInvite = true;

                            // Perma block
                            if (PartyHasActiveRun(partyWrapper))
                            {
                                canReceiveInvite = false;
                                Log.Info(LogGroups.Party,
                                    "Player has an active run - no invite allowed - activeRunGameSessionId: " +
                                    partyWrapper.activeRunGameSessionId + ", state: " + partyWrapper.state);
                            }

                            // Full means the member count equals maxSize exactly.
                            if (partyWrapper.maxSize == partyWrapper.members.Length)
                            {
                                canReceiveInvite = false;
                                Log.Info(LogGroups.Party,
                                    $"Player has a full party - no invite allowed - maxSize: {partyWrapper.maxSize}");
                            }

                            onComplete.Invoke(canReceiveInvite, a);
                        }
                    });
            });
    }

    /// <summary>
    /// Accepts an invite by moving to the inviter's party. Before the move it shows the invite text
    /// as local chat, notes whether the target game session differs, and ends matchmaking. The
    /// reply installs the party or reports failure, and in every reply case clears
    /// IsProcessingPartyInvite.
    /// </summary>
    private void AcceptPartyInvite(Components comps, PartyInviteIncoming partyInvite)
    {
        if (!comps.party.IsPartyValid())
        {
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                new SimpleDialogScreenVisual.OpenParams(DialogType.Party_UnableToJoin)));
        }
        else
        {
            comps.party.DeferredCallbacks.AddCallback((comps) =>
            {
                // Visually show them the message since receive chat messages only work on a db
                comps.events.AddEvent(EventReceiveChatMessage.Create(
                    new WebSocketMessage.ChatMessageIncoming
                    {
                        mode = WebSocketMessage.ChatMode.Local.ToString(), channel = partyInvite.channel,
                        message = partyInvite.message, locMessage = partyInvite.locMessage
                    }, ChatSystemFilterType.AlwaysOn));
            });

            bool isChangingGameSession = false;
            string gameSessionIdCapacityCheck = "";
            // A session id that differs from the current one, compared case-insensitively, is sent
            // as a capacity check and later triggers placement into the inviter's session.
            if (!String.IsNullOrEmpty(partyInvite.gameSessionId) &&
                !partyInvite.gameSessionId.Equals(comps.network.CurrentGameSessionId, StringComparison.OrdinalIgnoreCase))
            {
                isChangingGameSession = true;
                gameSessionIdCapacityCheck = partyInvite.gameSessionId;
            }

            if (comps.party.IsMatchmakingInProgress)
            {
                comps.events.AddEvent(EventPartyMatchmakingEnd.Create());
            }

            State party = comps.party;
            NetworkSystem.State network = comps.network;
            ChangeParty(party, network, party.PartyId, partyInvite.partyId, comps.playerAccount.PlayerId,
                comps.playerAccount.CurrentCharacterId, comps.playerAccount.CurrentCharacterDisplayName,
                gameSessionIdCapacityCheck,
                (comps, success, partyWrapper) =>
                {
                    if (success && partyWrapper != null)
                    {
                        Log.Info(LogGroups.Party,
                            "Player added from invite - changed parties - from partyId: " + comps.party.PartyId +
                            " to partyId: " + partyWrapper.partyId);

                        SetParty(comps, partyWrapper.partyId, partyWrapper.members,
                            partyWrapper.rankedModeDifficultyLevelOverride,
                            partyWrapper.optionalChallengeRunDataGuid);

                        // Just bail out of party immediately since we can't proceed safely and don't need to send anything to others
                        if (IsCurrentWorldHub(comps) && PartyHasActiveRun(partyWrapper))
                        {
                            Log.Info(LogGroups.Party,
                                "Player has changed party, but the new party has an active run already and the player is in a hub. This should never happen, so leave party immediately - activeRunGameSessionId: " +
                                partyWrapper.activeRunGameSessionId + ", state: " + partyWrapper.state);

                            LeaveCurrentParty(comps);
                        }
                        else
                        {
                            comps.messaging.SendPartyInviteAccept(comps.party.PartyId, comps.party.Members,
                                comps.playerAccount.CurrentCharacterDisplayName);

                            // Join game session of party member
                            if (isChangingGameSession && !partyWrapper.shouldSkipChangePartyGameSessionPlacement)
                            {
                                comps.events.AddEvent(
                                    EventRequestGamePlacementGameSessionId.Create(partyInvite.gameSessionId, true));
                            }
                        }
                    }
                    else
                    {
                        Log.Info(LogGroups.Party,
                            "Player was not added from invite to partyId: " + partyInvite.partyId);
                        MsgLocalizedText didntJoinPartyMessage = MsgLocalizedText.Create(MsgLocKey.DidntJoinParty,
                            MsgLocArg.PlayerName, comps.playerAccount.CurrentCharacterDisplayName);

                        comps.messaging.SendPartyInviteReject(partyInvite.partyId, partyInvite.fromConnectionId,
                            didntJoinPartyMessage);

                        // After a failed move across game sessions an error is shown and a party
                        // leave is queued; within the same session only the error is shown.
                        if (isChangingGameSession)
                        {
                            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog,
                                new SimpleDialogScreenVisual.OpenParams(
                                    DialogType.Party_CannotChangeGameSession)));

                            comps.events.AddEvent(EventPartyLeave.Create());
                        }
                        else
                        {
                            comps.events.AddEvent(
                                EventScreenOpen.Create(ScreenName.ErrorDialog,
                                    new SimpleDialogScreenVisual.OpenParams(
                                        DialogType.Party_CannotJoinParty)));
                        }
                    }

                    comps.party.IsProcessingPartyInvite = false;

                    Log.Assert(LogGroups.Party, comps.party.IsPartyValid(), "Party is invalid!");
                });
        }
    }

    /// <summary>
    /// A party counts as in a run if it has an active run session id or its state names RunPending
    /// or RunActive, compared case-insensitively. Example: state "runactive" with an empty session
    /// id still counts.
    /// </summary>
    private bool PartyHasActiveRun(PartyWrapper partyWrapper)
    {
        // partyWrapper.activeRunGameSessionId can be empty string when niche issues leave stale RunPending data around
        bool hasActiveGameSessionId = !String.IsNullOrEmpty(partyWrapper.activeRunGameSessionId);
        bool hasActiveState =
            partyWrapper.state.Equals(PartyWrapper.PartyState.RunPending.ToString(), StringComparison.OrdinalIgnoreCase) ||
            partyWrapper.state.Equals(PartyWrapper.PartyState.RunActive.ToString(), StringComparison.OrdinalIgnoreCase);

        return hasActiveGameSessionId || hasActiveState;
    }
}
}
