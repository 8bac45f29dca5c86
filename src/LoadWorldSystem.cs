/*
 * Drives the client's path from asking for a game server placement to being connected to, and
 * later disconnected from, that world. Request events lead into CreateGameWithPlacement or one of
 * the two JoinGame methods. Each backend response is queued on State.DeferredCallbacks, and those
 * queued callbacks run at the start of a later Update. A successful response becomes an
 * EventPlacementNotification, and its handler may wait for a server full save before it sets the
 * World game state. OnEnterState_WorldTransitionIn then connects, and the transition-out hooks
 * disconnect. SetPendingPlacement's IsPlacementPending flag lets only one placement or join
 * request run at a time.
 */
using System;
using System.Threading.Tasks;
using System.Numerics;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using Unity.Mathematics;
using UnityEngine;

namespace LansaLix {
    /// <summary>
    /// One ECS system whose per-frame work happens in Update, while its state lives in State, so
    /// other systems can read it through State.IReadonly.
    /// </summary>
    public sealed class LoadWorldSystem : EcsSystem<LoadWorldSystem.Components> {
        #region State

        /// <summary>
        /// Mutable placement and loading data shared between this system's handlers and backend
        /// callbacks; other systems see it only through the IReadonly view.
        /// </summary>
        public class State : State.IReadonly {
            public interface IReadonly {
                string GetLoadingState();
                bool IsPlacementPending { get; }
                ResumeRunInfo.IReadonly ResumeRunInfoRo { get; }
                bool IsRefreshingResumeRunInfo { get; }
            }

            /// <summary>
            /// Number of seconds WaitForServerToSaveCharacterSheet waits for the full-save
            /// acknowledgement. If none arrives in 5 seconds, Update gives OnFullSaveFinished
            /// false, and the placement is aborted.
            /// </summary>
            public const int FullSaveWorldTransitionFailSafeTimerSeconds = 5;


            // IMPORTANT: DeferredCallbacks should be the first field to be initialized to avoid any accidental usage prior to its initialization.
            public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();
            public EventHandlers<Components> EventHandlers { get; } = new EventHandlers<Components>(SystemId.PartySystem);
            /// <summary>
            /// Readable status string, overwritten at each step (requesting, connecting,
            /// disconnecting, placement failed) and returned by GetLoadingState.
            /// </summary>
            public string LoadingState { get; set; } = "No world requested";
            /// <summary>
            /// Placement id of the last request still waiting for a notification. Every
            /// SetPendingPlacement(false) clears it, and AbandonPendingPlacement moves it into
            /// IgnorePlacementId.
            /// </summary>
            public string LatestRequestPlacementId { get; set; } = "";
            /// <summary>
            /// Checked against each "Placed" notification's gameSessionId as a case-insensitive
            /// substring; a match aborts instead of entering the world. When empty, the check is
            /// skipped.
            /// </summary>
            public string IgnorePlacementId { get; set; } = "";
            /// <summary>
            /// Hub game session id kept from a hub-active notification that arrived while nothing
            /// was waiting. The return-to-hub branch of CreateGameWithPlacement uses and empties
            /// it, and ConnectToWorld also clears it.
            /// </summary>
            public string ReturnToHubGameSessionId { get; set; } = "";

            /// <summary>
            /// Guard flag owned by SetPendingPlacement; while true, new placement and join requests
            /// are refused.
            /// </summary>
            public bool IsPlacementPending { get; set; }
            /// <summary>
            /// When true, a normal world exit disconnects with DisconnectReason.Clean even without
            /// placement params. ConnectToWorld sets it back to false.
            /// </summary>
            public bool IsLogOutDisconnect { get; set; }
            /// <summary>
            /// Set when a return-to-hub request found the hub still pending. The next hub-active
            /// notification then joins the hub right away instead of only storing its session id.
            /// </summary>
            public bool IsWaitingToReturnToHub { get; set; }
            /// <summary>
            /// Set by JoinGameWithPlayerSessionId. A failed placement notification in the hub then
            /// takes the player-session failure path. Every placement notification and that failure
            /// path clear it again.
            /// </summary>
            public bool IsJoiningUsingPlayerSessionId { get; set;  }
            /// <summary>
            /// Non-null while a full-save wait is running; Update polls for the acknowledgement
            /// only while this is set.
            /// </summary>
            public Action<bool> OnFullSaveFinished { get; set; }

            /// <summary>
            /// Drops the pending request without going through SetPendingPlacement, so a late
            /// notification for it is ignored. Example: LatestRequestPlacementId "p1" becomes
            /// IgnorePlacementId "p1" and LatestRequestPlacementId "". A later "Placed"
            /// notification whose gameSessionId contains "p1" is then aborted.
            /// </summary>
            public void AbandonPendingPlacement() {
                IsPlacementPending = false;

                IgnorePlacementId = LatestRequestPlacementId;
                LatestRequestPlacementId = "";
            }
            
            public string GetLoadingState() {
                return LoadingState;
            }            
            
            /// <summary>
            /// Starts from ResumeRunInfo.CreateDefault(); ResumeRunInfoRo exposes the same object
            /// through its read-only interface.
            /// </summary>
            public ResumeRunInfo ResumeRunInfo { get; set; } = ResumeRunInfo.CreateDefault();
            public ResumeRunInfo.IReadonly ResumeRunInfoRo => ResumeRunInfo;
            
            /// <summary>
            /// WaitForServerToSaveCharacterSheet starts this timer, and Update stops it once the
            /// save wait finishes by acknowledgement or by expiry.
            /// </summary>
            public ExpirationTimer FullSaveWorldTransitionFailSafeTimer { get; set; } = new ExpirationTimer(false);
            /// <summary>
            /// Read by the main menu transition wait predicate; the main menu transition stays held
            /// while this is true.
            /// </summary>
            public bool IsRefreshingResumeRunInfo { get; set; }
        }

        #endregion State

        /// <summary>
        /// References this system needs, taken from the application state in Init. Deinit drops
        /// only the two world database views.
        /// </summary>
        public sealed class Components : EcsComponents {
            public AssetLibrary assetLibrary;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public MessagingSystem.State messaging;
            public SceneSystem.State.IReadonly scenes;
            public ClientConfig.IReadonly clientConfig;
            public PartySystem.State.IReadonly party;
            public GlobalGameData globalGameData;
            public InteractableDB.IReadonly interactableDB;
            public WorldGenerationDB.IReadonly worldGenerationDBRo;
            public OfflineModeSystem.State.IReadonly offlineRo;
            public EventSystemState events;
            public NetworkSystem.State network;
            public WorldClient worldClient;

            public LoadWorldSystem.State loadWorldState;
            public GameFsmSystem.State gameFsm;
            public SaveGameSystem.State saveGame;
            public PreferencesSystem.State.IReadonly preferencesRo;
            public AnalyticsIdentity.IReadonly analyticsIdentityRo;

            /// <summary>
            /// The interactable and world generation views are fetched from WorldClient's world
            /// state at this point, so they stay tied to that world state object.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState) {
                assetLibrary = appState.AssetLibrary;
                playerAccount = appState.PlayerAccount;
                messaging = appState.Messaging;
                scenes = appState.Scenes;
                clientConfig = appState.GetClientConfigRo();
                party = appState.GetPartyRo();
                globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
                interactableDB = appState.WorldClient.GetWorldStateRo().GetInteractableDBRo();
                worldGenerationDBRo = appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo();
                offlineRo = appState.OfflineMode;
                events = appState.EventSystemState;
                network = appState.Network;
                worldClient = appState.WorldClient;
                loadWorldState = appState.LoadWorld;
                gameFsm = appState.GameFsm;
                saveGame = appState.SaveGame;
                preferencesRo = appState.GetPreferencesRo();
                analyticsIdentityRo = appState.AnalyticsIdentity;
            }

            public override void Deinit() {
                interactableDB = null;
                worldGenerationDBRo = null;
            }
        }

        #region Initialize

        /// <summary>
        /// Every subscription here is served when Update calls HandleEvents, which happens after
        /// that frame's deferred callbacks. Deinitialize removes them all.
        /// </summary>
        public override void Initialize(Components comps) {
            comps.loadWorldState.EventHandlers.Subscribe<EventPlacementNotification>(comps.events, HandleEventPlacementNotification);
            comps.loadWorldState.EventHandlers.Subscribe<EventRequestGamePlacement>(comps.events, HandleEventRequestGamePlacement);
            comps.loadWorldState.EventHandlers.Subscribe<EventRequestGamePlacementGameSessionId>(comps.events, HandleEventRequestGamePlacementGameSessionId);
            comps.loadWorldState.EventHandlers.Subscribe<EventRequestGamePlacementPlayerSessionId>(comps.events, HandleEventRequestGamePlacementPlayerSessionId);
            comps.loadWorldState.EventHandlers.Subscribe<EventOnRunCreationFailed>(comps.events, HandleEventOnRunCreationFailed);
            comps.loadWorldState.EventHandlers.Subscribe<EventPartyRunDestroy>(comps.events, HandleEventPartyRunDestroy);
            comps.loadWorldState.EventHandlers.Subscribe<EventPartyHubActiveNotification>(comps.events, HandleEventPartyHubActiveNotification);
        }

        #endregion Initialize

        public override void Deinitialize(Components comps) {
            comps.loadWorldState.EventHandlers.UnsubscribeAll(comps.events);
        }

        #region OnEnterState

        /// <summary>
        /// Starts a resume-run refresh whose result callback queues the main menu screen events
        /// through DeferredCallbacks, so they are added during a later Update. The wait predicate
        /// keeps the game state transition from finishing while IsRefreshingResumeRunInfo is still
        /// true.
        /// </summary>
        public override void OnEnterState_MainMenuTransitionIn(Components comps) {
            var deferredCallbacks = comps.loadWorldState.DeferredCallbacks;
            LoadWorldSystemHelper.RefreshResumeRunInfo(comps.loadWorldState, comps.network, comps.playerAccount, comps.saveGame, comps.offlineRo, comps.clientConfig, 0, false, false, (resumeRunInfo) => {
                deferredCallbacks.AddCallback((a) => {
                    a.events.AddEvent(EventScreenOpen.Create(ScreenName.MainMenu));
                    a.events.AddEvent(EventAdjustWorldScreenUIVisibility.Create(false, WorldScreen.VisualToggleType.Chat));
                });
            });

            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
                "RefreshResumeRunInfo",
                (LoadingWaitList.Components b) => !b.appState.GetLoadWorldRo().IsRefreshingResumeRunInfo));
        }
        

        /// <summary>
        /// Entered after a "Placed" notification set the World state. It needs a WebSocket and
        /// GameStateParamsPlacement, and goes to an error state if either is missing.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(Components comps) {
            if (!comps.messaging.IsWebSocketAvailable()) {
                ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.LoadWorld_WebsocketUnavailable);
                return;
            }

            if (comps.gameFsm.gameStateCur.gameStateParams is not GameStateParamsPlacement gameStateParams) {
                ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.LoadWorld_InvalidParameters);
                return;
            }

            // The placement is consumed here, so the pending flag is cleared before connecting
            // with the notification's address and session ids.
            SetPendingPlacement(comps, false);
            ConnectToWorld(comps, gameStateParams.ipAddress, gameStateParams.port, gameStateParams.playerSessionId, gameStateParams.gameSessionId, gameStateParams.isOfflineSoloRun);
        }

        /// <summary>
        /// Sends the run-connected event with false only when transition-in succeeded. When the
        /// target is EndRun, the connection is kept open and OnEnterState_EndRunTransitionOut
        /// disconnects later.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed) {
            if (!transitionInFailed) {
                LoadWorldSystemHelper.SendOnRunConnectedEvent(false, comps.network.LocalEntityHandle, comps.worldClient.GetWorldStateRo(), comps.events);
            }
            
            if (comps.gameFsm.GetGameStateTarget().gameState != GameState.EndRun) {
                TryDisconnectFromWorld(comps, transitionInFailed);
            }
        }

        #endregion OnEnterState

        /// <summary>
        /// Leaving EndRun always disconnects, using the same reason rules as a world exit.
        /// </summary>
        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed) {
            TryDisconnectFromWorld(comps, transitionInFailed);
        }

        /// <summary>
        /// Example: a normal exit whose target has GameStateParamsNone and IsLogOutDisconnect false
        /// gives ClientDisconnected; the same exit with IsLogOutDisconnect true gives Clean.
        /// </summary>
        private void TryDisconnectFromWorld(Components comps, bool transitionInFailed) {
            // Clean only when leaving normally toward another placement or logging out. A failed
            // transition-in, or a target without placement params, counts as a client disconnect.
            var disconnectReason = !transitionInFailed && (comps.gameFsm.GetGameStateTarget().gameStateParams as GameStateParamsPlacement != null || comps.loadWorldState.IsLogOutDisconnect) ? DisconnectReason.Clean : DisconnectReason.ClientDisconnected;
            DisconnectFromWorld(comps, disconnectReason);
        }

        #region Update

        /// <summary>
        /// Order matters here. Deferred backend callbacks run first, then the full-save poll, then
        /// queued events. A response that arrived since the last frame can therefore change state
        /// before this frame's events are handled.
        /// </summary>
        public override void Update(Components comps, GameState gameState) {
            comps.loadWorldState.DeferredCallbacks.InvokeAll(comps);

            // The full-save poll runs only while a callback waits. It ends when an acknowledgement
            // arrives or the running timer has expired. A missing message gives false through
            // GetSuccess() ?? false.
            if (comps.loadWorldState.OnFullSaveFinished != null) {
                var message = comps.network.NetworkManager?.CheckForServerMessage<ServerMessageAcknowledgeFullSave>(FbServerMessageType.FbServerMessageAcknowledgeFullSave);
                if (message != null || (comps.loadWorldState.FullSaveWorldTransitionFailSafeTimer.IsTimerOn() && comps.loadWorldState.FullSaveWorldTransitionFailSafeTimer.IsTimerExpired())) {
                    comps.loadWorldState.OnFullSaveFinished?.Invoke(message?.GetSuccess() ?? false);
                    // The callback is cleared and the timer stopped, so the same wait cannot
                    // finish again on the next frame.
                    comps.loadWorldState.OnFullSaveFinished = null;
                    comps.loadWorldState.FullSaveWorldTransitionFailSafeTimer.StopTimer();
                }
            }
            comps.loadWorldState.EventHandlers.HandleEvents(comps.events, comps);
        }

        #endregion Update
        
        /// <summary>
        /// Notifications come from the WebSocket or from local GenerateLocalPlacementNotification
        /// calls. Status "Placed" tries to enter the world; any other status is handled as a
        /// failure. Either way, IsJoiningUsingPlayerSessionId is reset at the end.
        /// </summary>
        private void HandleEventPlacementNotification(EventPlacementNotification ev, bool wasQueued, Components comps) {
            WebSocketMessage.PlacementNotificationIncoming placementNotification = ev.GetPlacementNotification();
            
            if (placementNotification.status == "Placed") {
                // Possible that we've already joined the appropriate placement notification
                if (!string.IsNullOrEmpty(comps.loadWorldState.IgnorePlacementId) && placementNotification.gameSessionId.Contains(comps.loadWorldState.IgnorePlacementId, StringComparison.OrdinalIgnoreCase)) {
                    AbortChannelingAndGamePlacement(comps);
                    Log.Info(LogGroups.Networking, "Placement succeeded but client is currently ignoring this placement: " + comps.loadWorldState.IgnorePlacementId);
                    return;
                }
                
                // Possible that placement was interrupted
                if (IsPlacementNotificationTransitionAllowed(comps.gameFsm)) {
                    // Adding a callback because HandleWorldState has already queued events - we need to wait to set the next game state
                    WaitForServerToSaveCharacterSheet(comps, (success) => {
                        if (success) {
                            Log.Info(LogGroups.Networking, $"GameLift placement properties - ip: {placementNotification.ipAddress}, port: {placementNotification.port} playerSessionId: {placementNotification.playerSessionId}, gameSessionId: {placementNotification.gameSessionId}", LogOptions.Summary);

                            // These params are read back by OnEnterState_WorldTransitionIn, which
                            // passes them into ConnectToWorld.
                            GameStateParamsPlacement gameStateParams = new GameStateParamsPlacement(placementNotification.ipAddress, placementNotification.port, placementNotification.playerSessionId, placementNotification.gameSessionId, placementNotification.isOfflineSoloRun);
                            comps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.World, gameStateParams)));
                            Log.Info(LogGroups.Networking, "[LoadWorldSystem] Sending EventSetGameState for Placement Notification");
                        } else {
                            // A failed or timed-out save does not enter the world; the run is
                            // marked failed and the pending flag cleared.
                            AbortChannelingAndGamePlacement(comps);
                        }
                    });
                } else {
                    AbortChannelingAndGamePlacement(comps);
                    Log.Info(LogGroups.Networking, string.Format("Placement succeeded but client is not in a valid state - transition requested: {0}, current state: {1}", comps.gameFsm.IsTransitionRequested(), comps.gameFsm.gameStateCur));
                }
            } else { // error state
                // While in any login queue state no dialog or error state is raised; only the
                // pending flag below is cleared.
                if (comps.gameFsm.gameStateCur.gameState != GameState.LoginQueue &&
                    comps.gameFsm.gameStateCur.gameState != GameState.LoginQueueTransitionIn &&
                    comps.gameFsm.gameStateCur.gameState != GameState.LoginQueueTransitionOut) {
                    comps.loadWorldState.LoadingState = $"Placement failed [{placementNotification.ipAddress}:{placementNotification.port}]!";
                    
                    comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));

                    // In the hub, a player-session join gets its own failure handling. Otherwise
                    // the world server is told the run creation failed, but only if the local
                    // entity is valid. Outside the hub the main menu shows a dialog, and other
                    // states go to an error state.
                    if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldGenerationDBRo)) {
                        if (comps.loadWorldState.IsJoiningUsingPlayerSessionId) {
                            HandleJoinGameWithPlayerSessionIdFailure(comps);
                        }
                        else if (comps.network.LocalEntityHandleInWorld.IsValid) {
                            comps.worldClient.BufferWorldCommand(new WorldCommandRunCreationFailed(comps.network.LocalEntityHandleInWorld, comps.party.PartyId, false, false, string.Empty));
                        }
                    } else if (comps.gameFsm.GetGameState() == GameState.MainMenu) {
                        comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.LoadWorld_AtheneumJoinFail)));
                    } else {
                        ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.LoadWorld_AtheneumJoinFail);
                    }
                }

                // Every failed notification releases the pending flag, including the login queue
                // case.
                SetPendingPlacement(comps, false);
            }

            comps.loadWorldState.IsJoiningUsingPlayerSessionId = false;

            // Records a load-test debug event only when the load-test service exists; the status
            // and address are included.
            comps.network.LoadTestService?.LogDebugEvent(new DebugEvent {
                sourceId = "Client",
                playerId = comps.playerAccount.PlayerId,
                timestamp = SystemTime.DateTime.UtcNow,
                state = "PlacementNotification",
                data = $"{placementNotification.status} - {placementNotification.ipAddress}:{placementNotification.port}",
            });
        }

        /// <summary>
        /// Shared abort path: releases any GamePlacementAborted wait and reports run creation
        /// failure to the world server when the local entity is valid. It also clears the pending
        /// flag and with it LatestRequestPlacementId.
        /// </summary>
        private void AbortChannelingAndGamePlacement(Components comps) {
            comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
            
            if (comps.network.LocalEntityHandleInWorld.IsValid) {
                comps.worldClient.BufferWorldCommand(new WorldCommandRunCreationFailed(comps.network.LocalEntityHandleInWorld, comps.party.PartyId, true, false, string.Empty));
            }

            SetPendingPlacement(comps, false);
        }
        
        /// <summary>
        /// Forwards the event; the returned task is not awaited, so the request continues past this
        /// handler.
        /// </summary>
        private void HandleEventRequestGamePlacement(EventRequestGamePlacement ev, bool wasQueued, Components comps) {
            CreateGameWithPlacement(comps, ev);
        }

        /// <summary>
        /// Joins an existing session by game session id; IsPartyMove only changes the failure
        /// dialog and whether the party is left.
        /// </summary>
        private void HandleEventRequestGamePlacementGameSessionId(EventRequestGamePlacementGameSessionId ev, bool wasQueued, Components comps) {
            JoinGameWithGameSessionId(comps, ev.GameSessionId, ev.IsPartyMove);
        }

        /// <summary>
        /// Joins using a player session id, with the character id taken from the event instead of
        /// the current character.
        /// </summary>
        private void HandleEventRequestGamePlacementPlayerSessionId(EventRequestGamePlacementPlayerSessionId ev, bool wasQueued, Components comps) {
            JoinGameWithPlayerSessionId(comps, ev.PlayerSessionId, ev.CharacterId);
        }

        /// <summary>
        /// Shows one dialog. Missing party members take precedence. Otherwise FailureReasonKey is
        /// looked up in the error map. Example: an unknown key falls back to
        /// LoadWorld_UnableToJoinServer.
        /// </summary>
        private void HandleEventOnRunCreationFailed(EventOnRunCreationFailed ev, bool wasQueued, Components comps) {
            if (ev.WorldStateChange.PartyMembersMissing) {
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.LoadWorld_MissingPartyMembers)));
            } else {
                DialogType errorDialogType = HttpRequestBase.ErrorResponseKeyToDialogTypeEnum.ContainsKey(ev.WorldStateChange.FailureReasonKey)
                    ? HttpRequestBase.ErrorResponseKeyToDialogTypeEnum[ev.WorldStateChange.FailureReasonKey]
                    : DialogType.LoadWorld_UnableToJoinServer;
                
                comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(errorDialogType)));
            }

            // Party membership is refreshed only when the server flagged the party id invalid and
            // the client still holds a non-empty party id.
            if (ev.WorldStateChange.PartyIdIsInvalid && !string.IsNullOrEmpty(comps.party.PartyId)) {
                comps.worldClient.SendMessageToServer(new ClientMessageRefreshPartyMembership(comps.party.PartyId));
            }
        }

        /// <summary>
        /// A destroyed party run ends any pending placement so new requests are accepted again.
        /// </summary>
        private void HandleEventPartyRunDestroy(EventPartyRunDestroy ev, bool wasQueued, Components comps) {
            SetPendingPlacement(comps, false);
        }

        /// <summary>
        /// The hub session id is either joined right away, when a return-to-hub request is waiting,
        /// or stored for the return-to-hub branch of CreateGameWithPlacement.
        /// </summary>
        private void HandleEventPartyHubActiveNotification(EventPartyHubActiveNotification ev, bool wasQueued, Components comps) {
            if(comps.loadWorldState.IsWaitingToReturnToHub) {
                // we were waiting on the hub, received the notification so join hub now
                comps.loadWorldState.IsWaitingToReturnToHub = false;
                // The pending flag from the return-to-hub request is cleared first; otherwise
                // JoinGameWithGameSessionId's guard would refuse the join.
                SetPendingPlacement(comps, false);
                
                JoinGameWithGameSessionId(comps, ev.PartyHubActive.gameSessionId, false);
            } else {
                // hub is back online, save the game session id in case we want to join it when we are ready
                comps.loadWorldState.ReturnToHubGameSessionId = ev.PartyHubActive.gameSessionId;
            }
        }

        /// <summary>
        /// Builds the placement request and sends it to the game server service; the response is
        /// handled on a later Update through DeferredCallbacks. Only requests that reserve player
        /// sessions take the pending guard; other requests never set it but still clear it on
        /// failure.
        /// </summary>
        private async Task CreateGameWithPlacement(Components comps, EventRequestGamePlacement ev) {
            if (ev.ReservePlayerSessions) {
                if (!SetPendingPlacement(comps, true)) {
                    return;
                }
            }

            // Make copies of events data
            GameParameter[] gameParametersCopy = ev.GameParameters.ToArrayCopy();
            // The deferred callback reads only these copies and never ev, because it runs on a
            // later frame.
            EventRequestGamePlacement evCopy = (EventRequestGamePlacement)ev.CreateCopy();

            // Party id falls back to CandidatePartyId when the player has no current party id.
            BackendGameServerService.GamePlacementRequestData placementRequest = new BackendGameServerService.GamePlacementRequestData {
                playerId = comps.playerAccount.PlayerId,
                playerDisplayName = comps.playerAccount.PlayerDisplayName,
                characterId = comps.playerAccount.CurrentCharacterId,
                characterDisplayName = comps.playerAccount.CurrentCharacterDisplayName,
                partyId = !string.IsNullOrEmpty(comps.party.PartyId) ? comps.party.PartyId : comps.party.CandidatePartyId,
                gameParameters = gameParametersCopy,
                partyInformationJson = ev.PartyInformationJson,
                reservePlayerSessions = ev.ReservePlayerSessions,
                preferredRegionOverride = comps.preferencesRo.PreferredRegionOverrideCode,
                countryCode = comps.network.CountryCode,
                isFirstRun = ev.IsFirstRun,
                isPartyReturnToHub = ev.IsPartyReturnToHub,
                isAbandonRun = ev.IsAbandonRun,
            };

            if (ev.IsResumeMpSaveGame) {
                // When the character doesn't own the party it needs to give the server a party id explicitly
                placementRequest.partyId = gameParametersCopy.GetParameter(GameParameterKey.PartyId).value;
            }

            // Latency regions are copied field by field into a new array; with no regions the
            // field is left unset.
            if (comps.network.LatencyRegions.Count > 0) {
                placementRequest.latencyRegions = new HttpRequestBase.LatencyRegion[comps.network.LatencyRegions.Count];
                for (int i = 0; i < comps.network.LatencyRegions.Count; i++) {
                    HttpRequestBase.LatencyRegion latencyRegion = comps.network.LatencyRegions[i];
                    placementRequest.latencyRegions[i] = new HttpRequestBase.LatencyRegion {
                        key = latencyRegion.key,
                        endpoint = latencyRegion.endpoint,
                        rtt = latencyRegion.rtt,
                    };
                }
            }

            // Party member ids are attached only when the array is non-empty.
            if (ev.PartyMemberPlayerIds != null && ev.PartyMemberPlayerIds.Length > 0) {
                placementRequest.partyMemberPlayerIds = ev.PartyMemberPlayerIds;
            }

            // Null when there are no game parameters or no World parameter; the failure branch
            // then skips the hub and run dialog choices.
            string worldToLoad = placementRequest.gameParameters?.GetParameter(GameParameterKey.World)?.value;

            comps.loadWorldState.LoadingState = $"Requesting placement for '{worldToLoad}'";
            
            NetworkMode networkMode = ev.IsOfflineSoloRun ? NetworkMode.OfflineSoloRun : NetworkMode.Default;

            // The callbacks capture these locals instead of comps and use the Components passed in
            // when DeferredCallbacks runs them.
            var deferredCallbacks = comps.loadWorldState.DeferredCallbacks;
            NetworkSystem.State network = comps.network;
              
            // Offline solo runs first await initialization of the mock data controller client. If
            // it is still missing or uninitialized, a queued callback aborts with a communication
            // error and clears the pending flag, and no placement request is sent.
            if (networkMode == NetworkMode.OfflineSoloRun) {
                await NetworkSystem.TryToInitializeMockDataControllerClientOfflineSoloRun(comps.playerAccount.PlayerId, network).RecPlayAwait(5000);
                if (network.MockDataControllerClientOfflineSoloRun == null || !network.MockDataControllerClientOfflineSoloRun.IsInitialized()) {
                    deferredCallbacks.AddCallback((d) => {
                        Log.Warning(LogGroups.Networking, "SendClientProps: Failed to initialize MockDataControllerClientOfflineSoloRun");
                        d.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                        ErrorUtil.GoToErrorState(d.events.GetEventDB(), DialogType.Network_CommunicationError);
                        SetPendingPlacement(d, false);
                    });
                    return;
                }
            }
            // The request goes to the service for the chosen network mode. Its result handler is
            // queued onto DeferredCallbacks, so it runs at the start of a later Update.
            network.GameServerService?.Get(networkMode).CreateGameWithPlacement(placementRequest, (result, gamePlacement) => {
                deferredCallbacks.AddCallback((e) => {
                    // On success the first matching branch wins. A suspended player returns to the
                    // main menu; a game session id leads to notifications or a join; then come the
                    // login queue, a missing WebSocket, and finally a placement still in progress.
                    if (result.Success) {
                        if (gamePlacement != null) {
                            // After a reservation has been created, the player can get suspended from another device creating a race condition.
                            // The server should check for suspension before joining the game to avoid the socket bouncing, but it is better to
                            // check for suspension on the client in case there is a different existing race condition.
                            if (PlayerAccountSystemHelper.IsSuspended(e.network)) {
                                e.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                            } 
                            else if (!string.IsNullOrEmpty(gamePlacement.gameSessionId)) {
                                // With reservations, every player-to-session pair gets a "Placed"
                                // notification; the local player's is raised here as an event, and
                                // the others go through messaging.
                                if (evCopy.ReservePlayerSessions) {
                                    // #MultiplayerOutOfTownBackend
                                    foreach (var playerIdToPlayerSessionKeyValue in gamePlacement.desktopPlayerSessions) {
                                        string playerIdToNotify = playerIdToPlayerSessionKeyValue.Key;
                                        
                                        WebSocketMessage.MockPlacementNotificationIncoming placementNotification = new WebSocketMessage.MockPlacementNotificationIncoming {
                                            ipAddress = e.clientConfig.HasBackendGameLiftIpAddress() ? e.clientConfig.GetBackendGameLiftIpAddress() : string.Empty,
                                            port = gamePlacement.port,
                                            gameSessionId = gamePlacement.gameSessionId,
                                            playerSessionId = playerIdToPlayerSessionKeyValue.Value,
                                            status = "Placed",
                                            isOfflineSoloRun = evCopy.IsOfflineSoloRun
                                        };
                                        
                                        // Player ids are matched case-insensitively to find the
                                        // local player's entry.
                                        if (e.playerAccount.PlayerId.Equals(playerIdToNotify, StringComparison.OrdinalIgnoreCase)) {
                                            GenerateLocalPlacementNotification(e, placementNotification);
                                        } else {
                                            // #MultiplayerOutOfTownBackend
                                            e.messaging.MockSendPlacementNotifications(playerIdToNotify, placementNotification, e.clientConfig.GetServerType());
                                        }
                                    }
                                } else {
                                    // Handled by server if non-local, but explicitly update state for local dev
                                    if (e.clientConfig.GetServerType() == ServerConfig.ServerType.Local || evCopy.IsOfflineSoloRun) {
                                        // Marks the party's active run for local servers or
                                        // offline solo runs, with a one-player limit; the response
                                        // is ignored by the empty callback.
                                        e.network.PartyService?.SetPartyActiveRun(
                                            new BackendPartyService.PartyRequestData {
                                                partyId = e.party.PartyId,
                                                gameSessionId = gamePlacement.gameSessionId,
                                                maxPlayerCount = 1  // Explicitly, 1 player can run the server
                                            },
                                            1,
                                            (n2) => {});

                                        // Update clientside UI
                                        e.messaging.MockSendPartyRunCreate(e.party.PartyId, e.party.Members, e.clientConfig.GetServerType());

                                        // No backend sends the placement notification here: a placement that already holds
                                        // the player's session (the hub) is notified locally, and a pending one (a run) is
                                        // joined by its game session id.
                                        if (!string.IsNullOrEmpty(gamePlacement.playerSessionId)) {
                                            GenerateLocalPlacementNotification(e, gamePlacement);
                                        } else {
                                            JoinGameWithGameSessionId(e, gamePlacement.gameSessionId, false);
                                        }
                                    }
                                }
                            }
                            else if (gamePlacement.useLoginQueue) { // OnRequestGamePlacement kicked off request for all players, so just transition
                                // The login queue takes over placement, so the pending flag is
                                // cleared before switching state with the copied parameters.
                                SetPendingPlacement(e, false);
                                
                                e.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.LoginQueue, new GameStateParamsLoginQueue(gameParametersCopy, evCopy.PartyMemberPlayerIds, evCopy.IsFirstRun))));

                                e.network.LoadTestService?.LogDebugEvent(new DebugEvent {
                                    traceId = result.TraceId,
                                    sourceId = "Client",
                                    playerId = e.playerAccount.PlayerId,
                                    timestamp = SystemTime.DateTime.UtcNow,
                                    state = "LoginQueueRequired",
                                });
                            }
                            else if (gamePlacement.isMissingWebSocketConnection) {
                                Log.Info(LogGroups.Networking, "Placement request response indicates client needs to reconnect websocket");
                                // Clears the pending flag and hands messaging a copy of the
                                // request to send after the forced WebSocket reconnect, so the
                                // retry is not refused by the guard.
                                SetPendingPlacement(e, false);
                                
                                // lets try reconnecting the socket and then retry
                                e.messaging.ForceWebSocketReconnect = true;
                                e.messaging.EventToSendAfterForceWebSocketReconnect = evCopy.CreateCopy();
                            } else {
                                // Here the placement is still in progress; the pending flag stays
                                // set until a notification arrives, and the placement id is kept
                                // for AbandonPendingPlacement.
                                if (!string.IsNullOrEmpty(gamePlacement.placementId)) {
                                    e.loadWorldState.LatestRequestPlacementId = gamePlacement.placementId;
                                }

                                // Return-to-hub from EndRun while the hub is still being created:
                                // join now with a stored hub session id, or set
                                // IsWaitingToReturnToHub so the hub-active handler joins it.
                                if (gamePlacement.partyHubPending && evCopy.IsPartyReturnToHub && e.gameFsm.GetGameState() == GameState.EndRun) {
                                    // abandon run behavior, join hub after it is created
                                    if (!string.IsNullOrEmpty(e.loadWorldState.ReturnToHubGameSessionId)) {
                                        // already have the session id we can join now
                                        SetPendingPlacement(e, false);
                                        JoinGameWithGameSessionId(e, e.loadWorldState.ReturnToHubGameSessionId, false);
                                        e.loadWorldState.ReturnToHubGameSessionId = string.Empty;
                                    } else {
                                        e.loadWorldState.IsWaitingToReturnToHub = true;
                                    }
                                }
                            }
                        }

                        // Any successful response without reservations releases the
                        // GameSessionReserved wait label, whichever branch ran above.
                        if (!evCopy.ReservePlayerSessions) { // Player is not in a party that will require reserving game sessions and launching a window, so just connect here
                            e.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GameSessionReserved));
                        }

                        if (evCopy.IsResumeMpSaveGame) {
                            // Needs to refresh party so it knows of its membership
                            e.events.AddEvent(EventPartyRefresh.Create());
                        }
                    } else {
                        // Every failure releases the GamePlacementAborted label and clears the
                        // pending flag at the end. Example: worldToLoad "Hub" with an empty error
                        // key picks LoadWorld_AtheneumJoinFail; with a key it uses
                        // result.Error.ErrorDialog.
                        Log.Info(LogGroups.Networking, "Placement request failed");
                        e.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                        
                        if (result.Error.ErrorKey == "VERSION_MISMATCH") {
                            ErrorUtil.GoToErrorState(e.events.GetEventDB(), DialogType.Network_ClientOutOfDate, false, true);
                        } else {
                            if (worldToLoad != null) {
                                if (worldToLoad.Equals("hub", StringComparison.OrdinalIgnoreCase)) {
                                    DialogType hubDialogType = string.IsNullOrEmpty(result.Error.ErrorKey) ? DialogType.LoadWorld_AtheneumJoinFail : result.Error.ErrorDialog;
                                    // In World or EndRun a hub failure goes to an error state;
                                    // elsewhere only a dialog is opened.
                                    if (e.gameFsm.GetGameStateCur().gameState == GameState.World || e.gameFsm.GetGameStateCur().gameState == GameState.EndRun) {
                                        // Client is currently in a run, likely run ending with party but one of candidate party members failed placement request, so don't move to hub until everything is good.
                                        ErrorUtil.GoToErrorState(e.events.GetEventDB(), hubDialogType, false, false);
                                    } else {
                                        e.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(hubDialogType)));
                                    }
                                } else if (worldToLoad.Equals("run", StringComparison.OrdinalIgnoreCase)) {
                                    // A failed multiplayer resume goes to an error state and
                                    // deletes the save game; a new run only reports run creation
                                    // failure when the local entity is valid.
                                    if (evCopy.IsResumeMpSaveGame) { // Give up on resuming 
                                        ErrorUtil.GoToErrorState(e.events.GetEventDB(), DialogType.LoadWorld_ResumeRunMultiplayerFail, false, false);
                                        e.saveGame.DeleteSaveGame();
                                    } else if (e.network.LocalEntityHandleInWorld.IsValid) {
                                        e.worldClient.BufferWorldCommand(new WorldCommandRunCreationFailed(e.network.LocalEntityHandleInWorld, e.party.PartyId, true, false, result.Error.ErrorKey));
                                    }
                                }
                            }
                        }
                        
                        SetPendingPlacement(e, false);
                    }
                });
            });
        }

        /// <summary>
        /// Takes the pending guard and sets IsJoiningUsingPlayerSessionId. On success the pending
        /// flag stays set until a placement notification or state entry clears it. On failure the
        /// player-session failure path runs and the flag is cleared.
        /// </summary>
        private void JoinGameWithPlayerSessionId(Components comps, string playerSessionId, string characterId) {
            if (!SetPendingPlacement(comps, true)) {
                return;
            }

            comps.loadWorldState.IsJoiningUsingPlayerSessionId = true;

            var deferredCallbacks = comps.loadWorldState.DeferredCallbacks;
            BackendGameServerService.GamePlacementRequestData placementRequest = new BackendGameServerService.GamePlacementRequestData {
                playerSessionId = playerSessionId,
                playerId = comps.playerAccount.PlayerId,
                playerDisplayName = comps.playerAccount.PlayerDisplayName,
                characterId = characterId,
                characterDisplayName = comps.playerAccount.CurrentCharacterDisplayName,
            };

            comps.network.GameServerService?.Default.JoinGame(placementRequest, (result, gamePlacement) => {
                deferredCallbacks.AddCallback((a) => {
                    if (result.Success) {
                        if (gamePlacement != null) {
                            // Technically this cannot currently be hit since the only way to get a playerSessionId by a player of the game is host to invite.
                            // No matter how it happened, it is beneficial to add the race condition to this spot to avoid the socket bouncing.
                            if (!string.IsNullOrEmpty(gamePlacement.gameSessionId)) {
                                // Suspension is checked before raising the local notification, so
                                // a suspended player returns to the main menu instead of entering
                                // the world.
                                if (PlayerAccountSystemHelper.IsSuspended(a.network)) {
                                    a.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                                } else {
                                    GenerateLocalPlacementNotification(a, gamePlacement);
                                }
                            }
                            
                            if (!string.IsNullOrEmpty(gamePlacement.placementId)) {
                                a.loadWorldState.LatestRequestPlacementId = gamePlacement.placementId;
                            }
                        }
                    } else {
                        a.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                        
                        HandleJoinGameWithPlayerSessionIdFailure(a);
                        SetPendingPlacement(a, false);
                    }
                });
            });
        }

        /// <summary>
        /// Asks the world server for a full save before a world change and stores onFinished for
        /// Update to call. Main menu, login queue, login queue transition-in and error states skip
        /// the save and call onFinished(true) at once.
        /// </summary>
        private void WaitForServerToSaveCharacterSheet(Components comps, Action<bool> onFinished) {
            if (comps.gameFsm.GetGameState() == GameState.MainMenu
                || comps.gameFsm.GetGameState() == GameState.LoginQueue
                || comps.gameFsm.GetGameState() == GameState.LoginQueueTransitionIn
                || comps.gameFsm.GetGameState() == GameState.Error) { // if we're in error state, this is just state cleanup, no need to save
                onFinished(true);
                return;
            }

            // Timer start, save request and callback storage all happen in this one call, so
            // Update finds the callback and a running timer on its next pass.
            comps.loadWorldState.FullSaveWorldTransitionFailSafeTimer.StartTimer(LoadWorldSystem.State.FullSaveWorldTransitionFailSafeTimerSeconds);
            comps.worldClient.SendMessageToServer(new ClientMessageRequestFullSave(comps.playerAccount.PlayerId));
            comps.loadWorldState.OnFullSaveFinished = onFinished;
        }

        /// <summary>
        /// Same flow as the player-session join but keyed by game session id. A failure opens a
        /// version, party-join or generic dialog, and a party move also leaves the party.
        /// </summary>
        private void JoinGameWithGameSessionId(Components comps, string gameSessionId, bool isPartyMove) {
            if (!SetPendingPlacement(comps, true)) {
                return;
            }

            var deferredCallbacks = comps.loadWorldState.DeferredCallbacks;
            BackendGameServerService.GamePlacementRequestData placementRequest = new BackendGameServerService.GamePlacementRequestData {
                gameSessionId = gameSessionId,
                playerId = comps.playerAccount.PlayerId,
                playerDisplayName = comps.playerAccount.PlayerDisplayName,
                characterId = comps.playerAccount.CurrentCharacterId,
                characterDisplayName = comps.playerAccount.CurrentCharacterDisplayName,
            };

            comps.network.GameServerService?.Default.JoinGame(placementRequest, (result, gamePlacement) => {
                deferredCallbacks.AddCallback((a) => {
                    if (result.Success) {
                        if (gamePlacement != null) {
                            if (!string.IsNullOrEmpty(gamePlacement.gameSessionId)) {
                                // Handle race condition where player gets suspended when joining the game with the gameSessionId
                                if (PlayerAccountSystemHelper.IsSuspended(a.network)) {
                                    a.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                                } else {
                                    GenerateLocalPlacementNotification(a, gamePlacement);
                                }
                            }

                            if (!string.IsNullOrEmpty(gamePlacement.placementId)) {
                                a.loadWorldState.LatestRequestPlacementId = gamePlacement.placementId;
                            }
                        }
                    } else {
                        a.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                        
                        if (result.Error.ErrorKey == "VERSION_MISMATCH") {
                            ErrorUtil.GoToErrorState(a.events.GetEventDB(), DialogType.Network_ClientOutOfDate, false, true);
                        } else if (isPartyMove) {
                            a.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.LoadWorld_AtheneumPartyJoinFail)));
                            
                            // force us to be out of the party so we don't get a bunch of other errors
                            a.events.AddEvent(EventPartyLeave.Create());
                        } else {
                            a.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.LoadWorld_UnableToJoinServer)));
                        }

                        SetPendingPlacement(a, false);
                    }
                });
            });
        }

        /// <summary>
        /// Clears the player-session flag and asks the player activity service to clear the
        /// player's activity, using the client's maximum attempt count and logging only the result.
        /// It then shows the unable-to-join-existing-session dialog.
        /// </summary>
        private void HandleJoinGameWithPlayerSessionIdFailure(Components comps) {
            comps.loadWorldState.IsJoiningUsingPlayerSessionId = false;

            comps.network.PlayerActivityService?.GetCur(comps.network)
                .ClearPlayerActivity(new BackendPlayerService.PlayerRequestData {  playerId = comps.playerAccount.PlayerId }, null, HttpRequestBase.ClientClearPlayerActivityMaxAttempts, (result) => {
                    Log.Info(LogGroups.Networking, $"Client clearing player activity result: {result.Success}");
                });
            
            comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ErrorDialog, new SimpleDialogScreenVisual.OpenParams(DialogType.LoadWorld_UnableToJoinExistingSession)));
        }

        /// Returns false if there was already a pending placement. The caller should exit.
        private bool SetPendingPlacement(Components comps, bool isPending) {
            // Example: IsPlacementPending true and isPending true returns false with nothing
            // changed; isPending false always returns true and also empties
            // LatestRequestPlacementId.
            if (isPending && comps.loadWorldState.IsPlacementPending) {
                Log.Warning(LogGroups.Networking, "Placement requested when another placement is already pending");
                return false;
            }

            if (!isPending) {
                comps.loadWorldState.LatestRequestPlacementId = "";
            }
            comps.loadWorldState.IsPlacementPending = isPending;

            Log.Info(LogGroups.Networking, $"IsPlacementPending: {comps.loadWorldState.IsPlacementPending}");
            return true;
        }

        /// <summary>
        /// Must run in WorldTransitionIn. Sets up the world client, records the session ids, drops
        /// any old connection cleanly, then connects. LoadingState reads "Placement success" right
        /// after the connect call, and the ConnectToWorld wait label is released.
        /// </summary>
        private void ConnectToWorld(Components comps, string ip, int port, string playerSessionId, string gameSessionId, bool isOfflineSoloRun) {
            Log.Assert(LogGroups.Networking, comps.gameFsm.GetGameState() == GameState.WorldTransitionIn);
            comps.loadWorldState.LoadingState = $"Connecting to [{ip}:{port}]";

            // Disconnect and clear state started before request placement, in case requests became invalid
            comps.network.LocalEntityHandle = EntityHandle.InvalidEntity;
            comps.network.LocalEntityHandleInWorld = EntityHandle.InvalidEntity;

            // Example: isOfflineSoloRun false while offline mode is on gives
            // OfflineType.OfflineMode; isOfflineSoloRun true wins over offline mode.
            OfflineType offlineType = isOfflineSoloRun ? OfflineType.OfflineSoloRun : comps.offlineRo.IsOfflineMode() ? OfflineType.OfflineMode : OfflineType.None;
            NetworkMode networkMode = isOfflineSoloRun ? NetworkMode.OfflineSoloRun : NetworkMode.Default;

            comps.worldClient.Setup(comps.clientConfig.GetServerType(), offlineType, comps.analyticsIdentityRo, comps.assetLibrary);

            comps.network.CurrentPlayerSessionId = playerSessionId;
            comps.network.CurrentGameSessionId = gameSessionId;
            // Any earlier connection is closed before the new one; the hub-return state is cleared
            // in between so it cannot carry into the new world.
            comps.network.NetworkManager?.Disconnect(DisconnectReason.Clean);
            comps.loadWorldState.IsLogOutDisconnect = false;
            comps.loadWorldState.ReturnToHubGameSessionId = string.Empty;
            comps.loadWorldState.IsWaitingToReturnToHub = false;
            comps.network.NetworkManager?.Connect(ip, port, networkMode);
            
            comps.network.StartEstablishingRtt();

            comps.loadWorldState.LoadingState = "Placement success";
            comps.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.ConnectToWorld));
        }

        /// <summary>
        /// Must run in WorldTransitionOut or EndRunTransitionOut. Clears the local entity handles
        /// and player session id before disconnecting with the given reason; CurrentGameSessionId
        /// is left as it was.
        /// </summary>
        private void DisconnectFromWorld(Components comps, DisconnectReason reason) {
            Log.Assert(LogGroups.Networking, comps.gameFsm.GetGameState() == GameState.WorldTransitionOut || comps.gameFsm.GetGameState() == GameState.EndRunTransitionOut);
            comps.loadWorldState.LoadingState = "Disconnecting";

            comps.network.LocalEntityHandle = EntityHandle.InvalidEntity;
            comps.network.LocalEntityHandleInWorld = EntityHandle.InvalidEntity;

            comps.network.CurrentPlayerSessionId = string.Empty;
            comps.network.NetworkManager?.Disconnect(reason);

            comps.loadWorldState.LoadingState = "Disconnected";
        }

        /// <summary>
        /// Turns a backend placement into a local "Placed" event, which
        /// HandleEventPlacementNotification processes like a WebSocket one. The IP comes from
        /// client config or is empty, and isOfflineSoloRun is always false.
        /// </summary>
        private void GenerateLocalPlacementNotification(Components comps, GamePlacementWrapper gamePlacement) {
            comps.events.AddEvent(EventPlacementNotification.Create(new WebSocketMessage.PlacementNotificationIncoming {
                ipAddress = comps.clientConfig.HasBackendGameLiftIpAddress() ? comps.clientConfig.GetBackendGameLiftIpAddress() : string.Empty,
                port = gamePlacement.port,
                gameSessionId = gamePlacement.gameSessionId,
                playerSessionId = gamePlacement.playerSessionId,
                status = "Placed",
                isOfflineSoloRun = false,
            }));
        }

        /// <summary>
        /// Copies every field of the mock notification, keeping its status and offline flag, into a
        /// local placement event.
        /// </summary>
        private void GenerateLocalPlacementNotification(Components comps, WebSocketMessage.MockPlacementNotificationIncoming placementNotification) {
            comps.events.AddEvent(EventPlacementNotification.Create(new WebSocketMessage.PlacementNotificationIncoming {
                ipAddress = placementNotification.ipAddress,
                port = placementNotification.port,
                gameSessionId = placementNotification.gameSessionId,
                playerSessionId = placementNotification.playerSessionId,
                status = placementNotification.status,
                isOfflineSoloRun = placementNotification.isOfflineSoloRun
            }));
        }

        /// <summary>
        /// A notification may change the game state only when no transition is already requested
        /// and the current state is MainMenu, World, LoginQueue, EndRun or Error.
        /// </summary>
        private bool IsPlacementNotificationTransitionAllowed(GameFsmSystem.State gameFsm) {
            if (gameFsm.IsTransitionRequested()) {
                // Temporary to address issue when loading into run from MainMenu and immediately pressing Abandon Run.
                return false;
            }

            return gameFsm.GetGameState() == GameState.MainMenu
                   || gameFsm.GetGameState() == GameState.World
                   || gameFsm.GetGameState() == GameState.LoginQueue
                   || gameFsm.GetGameState() == GameState.EndRun
                   || gameFsm.GetGameState() == GameState.Error;
        }

        /// <summary>
        /// Raises a fixed "Placed" notification with an empty address, port 0 and "replay" as both
        /// session ids; it then runs through the normal notification handler.
        /// </summary>
        public static void GenerateReplayPlacementNotification(EventSystemState events) {
            // For use in GatherFromStateTypeEnum.ReplayNoServer
            WebSocketMessage.PlacementNotificationIncoming placementNotification = new WebSocketMessage.PlacementNotificationIncoming {
                ipAddress = string.Empty,
                port = 0,
                gameSessionId = "replay",
                playerSessionId = "replay",
                status = "Placed"
            };
            events.AddEvent(EventPlacementNotification.Create(placementNotification));
        }
    }
}
