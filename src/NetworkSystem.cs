/*
 * Runs the client side of the network connection as an ECS system. Initialize wires HTTP requests,
 * UDP clients and backend services into the shared State, based on the configured server type and
 * offline mode. Each frame, Update drains subscribed events and deferred callbacks, pumps the
 * network manager, and drives the auth token, analytics, warning-flush and RTT work. In world
 * states it also applies server messages. Backend responses queue work on State.DeferredCallbacks,
 * which Update runs with that frame's Components. Game-state hooks add loading waits on State
 * flags, and LeaveWorld resets the world sync flags when the client leaves a world.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using FixedPointy;
using LansaLix.AnalyticsTracking;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Localization;

namespace LansaLix
{
    /// <summary>
    /// The primary purpose of this system is to manage server connections and manage world state.
    /// </summary>
    public sealed class NetworkSystem : EcsSystem<NetworkSystem.Components>
    {
        /// <summary>
        /// Must run before Update, which dereferences the EventHandlers, DeferredCallbacks and
        /// service properties set up here. Each Subscribe registers a handler against comps.events.
        /// Update dispatches them each frame through HandleEvents, and Deinitialize removes them
        /// with UnsubscribeAll.
        /// </summary>
        public override void Initialize(NetworkSystem.Components comps)
        {
            Log.Info(LogGroups.Networking, "NetworkSystem.Initialize");

            comps.network.EventHandlers.Subscribe<EventPlacementNotification>(
                comps.events,
                HandleEventPlacementNotification,
                true,
                false
            );

            comps.network.EventHandlers.Subscribe<EventLogOut>(
                comps.events,
                HandleEventLogOut,
                true,
                false
            );
            
            comps.network.EventHandlers.Subscribe<EventRefreshPremiumCurrency>(
                comps.events,
                HandleEventRefreshPremiumCurrency,
                true,
                false
                );
            
            comps.network.EventHandlers.Subscribe<EventGrantSeasonReward>(
                comps.events,
                HandleEventGrantSeasonReward,
                true,
                false
                );
            
            comps.network.EventHandlers.Subscribe<EventGrantRefund>(
                comps.events,
                HandleEventGrantRefund,
                true,
                false
                );

            // The mockBackend correction below is applied to this local ClientConfig object. Later
            // code, such as the auth callback and the service helpers, still reads
            // comps.clientConfig for the server type and mock flag.
            ClientConfig clientConfig = comps.clientConfig.Copy();

            // Cloud plus mockBackend is treated as a debug-only pairing. It asserts and then
            // forces mockBackend off, so offlinePlayHttpRequest below resolves to the always-live
            // request for a cloud build.
            if (clientConfig.serverType == ServerConfig.ServerType.Cloud && clientConfig.mockBackend)
            {
                Log.Assert(LogGroups.Networking, false,
                    "This combo settings (server type and mock backend) SHOULD NOT be used when packaging a cloud build. "
                    + "This combo settings are only for debugging. Setting mockBackend = false.");
                clientConfig.mockBackend = false;
            }

            // Offline mode is expected to run with the Local server type and a mock backend. The
            // assert only logs, and setup continues either way.
            Log.Assert(LogGroups.Engine, !comps.offline.IsOfflineMode()
                                         || (clientConfig.serverType == ServerConfig.ServerType.Local && clientConfig.mockBackend),
                "OfflineMode can require InProcessLocal ServerType and mockBackend");

            // Created for every server type, but only the Local HTTP backend, the LocalHttpRequest
            // and the Local UDP client below read it. They share it so HTTP and UDP traffic reach
            // the same in-process servers.
            comps.network.MockNetworkPorts = new MockNetworkPorts();

            // Replay and offline runs get a NullHttpRequest here. For non-Local, non-Desktop
            // server types it also becomes the default request, and the errors and feedback
            // services always use it.
            if (clientConfig.serverType == ServerConfig.ServerType.ClientSimulationReplay || comps.offline.IsOfflineMode())
            {
                comps.network.AlwaysLiveHttpRequest = new NullHttpRequest();
            }
            else
            {
                // LIVE HTTP request that ignores any MOCK backend flags. 
                // Use for the few external services, website, and metrics endpoints.
                comps.network.AlwaysLiveHttpRequest = new UnityHttpRequest(comps.environmentConfig.Copy(), comps.buildNumber);
            }

            // defaultHttpRequest starts as the always-live request and is replaced only for the
            // Local and Desktop server types. Example: with serverType Cloud, default and
            // AlwaysLive are the same object. PopulateAuthenticationToken compares the two to
            // avoid sending a second auth request.
            IHttpRequest defaultHttpRequest = comps.network.AlwaysLiveHttpRequest;
            // Both fields are cleared first, so outside the Local branch the null checks in Update
            // skip the per-frame player id sync for the offline mock controller.
            comps.network.BackendDeployServersLocal = null;
            comps.network.MockDataControllerClientOffline = null;
            
            // DEFAULT setup
            // create a mock http request or live http request, depending on mock setting
            if (clientConfig.serverType == ServerConfig.ServerType.Local)
            {
                // Offline mode gets the offline mock controller, which also takes the events
                // state; otherwise a plain client mock controller is used. The cast below yields
                // null for the plain one, so only offline Local setups receive player id updates
                // in Update.
                MockDataController mockDataController = comps.offline.IsOfflineMode()
                    ? new MockDataControllerClientOffline(comps.offline, comps.events, comps.assetLibrary, comps.messaging)
                    : new MockDataControllerClient(comps.assetLibrary, comps.messaging);

                comps.network.MockDataControllerClientOffline = mockDataController as MockDataControllerClientOffline;
                
                // The in-process backend servers listen on MockNetworkPorts. The LocalHttpRequest
                // built below sends to the same ports at clientConfig.backendGameLiftPort, so the
                // two must agree on the port.
                comps.network.BackendDeployServersLocal = new BackendDeployServersLocal(
                    comps.network.MockNetworkPorts,
                    comps.environmentConfig.Copy(),
                    comps.backendGameLiftConfig.Copy(),
                    comps.serverConfig.Copy(),
                    comps.offline.IsOfflineMode(),
                    comps.buildNumber,
                    mockDataController, 
                    comps.assetLibrary);

                defaultHttpRequest = new LocalHttpRequest(comps.network.MockNetworkPorts, clientConfig.backendGameLiftPort);
            }
            else if (clientConfig.serverType == ServerConfig.ServerType.Desktop)
            {
                EnvironmentConfig environmentConfig;
                // Desktop either targets a remote machine by the configured IP and port, or the
                // local host on the same port. In both cases the request is a real HTTP request.
                if (clientConfig.isRemoteDesktop)
                {
                    environmentConfig = EnvironmentConfig.CreateDesktopRemote(clientConfig.backendGameLiftIpAddress, clientConfig.backendGameLiftPort);
                }
                else
                {
                    environmentConfig = EnvironmentConfig.CreateLocalhost(clientConfig.backendGameLiftPort);
                }
                defaultHttpRequest = new UnityHttpRequest(environmentConfig, comps.buildNumber);
            }
            
            // using an offline playthrough with a live backend, use the clientConfig 
            IHttpRequest offlinePlayHttpRequest = clientConfig.mockBackend ? defaultHttpRequest : comps.network.AlwaysLiveHttpRequest;
            
            // The solo-run pieces are built only when not in offline mode; in offline mode they
            // stay null. TryToInitializeMockDataControllerClientOfflineSoloRun and SendClientProps
            // treat null as unavailable.
            comps.network.MockDataControllerClientOfflineSoloRun = null;
            comps.network.BackendDeployServersLocalOfflineSoloRun = null;
            BackendPartyService.OnSetPartyId onSetPartyId = null;
            IUdpClient offlineUdpClient = null;
            IHttpRequest switchingHttpRequest;
            // switchingHttpRequest is the alternate request the switchers hold. Offline mode
            // reuses defaultHttpRequest, so both sides of each switcher reach the same backend.
            // Otherwise it targets a second in-process backend on its own set of mock ports.
            if (comps.offline.IsOfflineMode())
            {
                switchingHttpRequest = defaultHttpRequest;
            }
            else
            {
                // Start up mock client connection and network sockets
                BackendGameLiftConfig backendGameLiftConfig = BackendGameLiftConfig.CreateDefaultLocal();
                // The solo-run backend uses default local configs rather than the configured ones.
                // The LocalHttpRequest built for it below therefore takes its port from this
                // backendGameLiftConfig, not from clientConfig.
                ServerConfig serverConfig = ServerConfig.CreateDefaultLocal();
                MockNetworkPorts offlineMockNetworkPorts = new MockNetworkPorts();
                // A UDP client over the separate solo-run ports becomes the alternate side of the
                // UDP switcher. This keeps solo-run traffic apart from MockNetworkPorts.
                offlineUdpClient = new UdpClientReplay(new UdpClientLocal(offlineMockNetworkPorts));

                comps.network.MockDataControllerClientOfflineSoloRun = new MockDataControllerClientOfflineSoloRun(comps.messaging, comps.assetLibrary);
                // The party service receives this same delegate, so a party id set through it also
                // reaches the solo-run mock controller. Outside this branch the delegate stays
                // null.
                onSetPartyId = comps.network.MockDataControllerClientOfflineSoloRun.SetPartyId;
                
                // The solo-run backend's own HTTP calls go through offlinePlayHttpRequest: the
                // mock default request when mockBackend is set, and the always-live one otherwise.
                comps.network.BackendDeployServersLocalOfflineSoloRun = new BackendDeployServersLocal(
                    offlineMockNetworkPorts,
                    comps.environmentConfig.Copy(),
                    backendGameLiftConfig,
                    serverConfig,
                    comps.buildNumber,
                    offlinePlayHttpRequest,
                    onSetPartyId,
                    comps.network.MockDataControllerClientOfflineSoloRun,
                    comps.assetLibrary);

                switchingHttpRequest = new LocalHttpRequest(offlineMockNetworkPorts, backendGameLiftConfig.port);
            }
            
            // This switcher pairs the default request, not offlinePlayHttpRequest, with the
            // alternate one, and only GameServerService uses it. Example: Local with mockBackend
            // false sends game server calls to the LocalHttpRequest, while player, store and auth
            // calls through HttpRequest.Default go to the always-live request.
            HttpRequestSwitcher httpRequestSwitcher = new HttpRequestSwitcher(defaultHttpRequest, switchingHttpRequest);
            
            // HttpRequest.Default is offlinePlayHttpRequest. The auth token, login queue, party,
            // challenge and premium currency calls all use it.
            comps.network.HttpRequest = new HttpRequestSwitcher(offlinePlayHttpRequest, switchingHttpRequest);
            

            IUdpClient initialUdpClient;
            // Local servers are reached over the in-process ports, and every other server type
            // uses the ENet client. Both are wrapped in UdpClientReplay.
            if (clientConfig.serverType == ServerConfig.ServerType.Local)
            {
                initialUdpClient = new UdpClientReplay(new UdpClientLocal(comps.network.MockNetworkPorts));
            }
            else
            {
                initialUdpClient = new UdpClientReplay(new UdpClientEnet());
            }

            // In offline mode no separate solo-run UDP client exists, so both sides of the
            // switcher are the same client.
            if (offlineUdpClient == null)
            {
                offlineUdpClient = initialUdpClient;
            }

            var udpClientSwitcher = new UdpClientSwitcher(initialUdpClient, offlineUdpClient);
            
            // NetworkClientManager receives the mockBackend-corrected local clientConfig, unlike
            // the code that later reads comps.clientConfig.
            comps.network.NetworkManager = new NetworkClientManager(udpClientSwitcher, comps.assetLibrary, clientConfig);
            
            // Every session starts in Default mode. In this system, only an
            // applied-offline-progress server message moves CurrentNetworkMode to the
            // NextNetworkMode that SendClientProps recorded.
            comps.network.CurrentNetworkMode = NetworkMode.Default;
            comps.network.NextNetworkMode = null;

            comps.network.GameServerService = new BackendServiceSwitcher<BackendGameServerService>(
                httpRequestSwitcher,
                httpRequest => new BackendGameServerService(httpRequest));
            
            // The login queue, party and challenge services are bound once to HttpRequest.Default.
            // The BackendServiceSwitcher services build one instance per request through their
            // factory and are asked for one with GetCur at call time.
            comps.network.LoginQueueService = new BackendLoginQueueService(comps.network.HttpRequest.Default);
            comps.network.PartyService = new BackendPartyService(comps.network.HttpRequest.Default, onSetPartyId);
            
            comps.network.PlayerService = new BackendServiceSwitcher<BackendPlayerService>(
                comps.network.HttpRequest,
                httpRequest => new BackendPlayerService(httpRequest));
            
            comps.network.PlayerActivityService = new BackendServiceSwitcher<BackendPlayerActivityService>(
                comps.network.HttpRequest,
                httpRequest => new BackendPlayerActivityService(httpRequest));
            
            comps.network.StoreService = new BackendServiceSwitcher<BackendStoreService>(
                comps.network.HttpRequest,
                httpRequest => new BackendStoreService(httpRequest));
            
            comps.network.ChallengeService = new BackendChallengeService(comps.network.HttpRequest.Default);
            // Errors and feedback always use the always-live request, so in replay and offline
            // mode they get the NullHttpRequest.
            comps.network.ErrorsService = new BackendErrorsService(comps.network.AlwaysLiveHttpRequest);
            
            comps.network.FeedbackService = new BackendFeedbackService(comps.network.AlwaysLiveHttpRequest);
            
            // Starting the analytics timer here lets Update flush analytics every 10 seconds. The
            // auth refresh timer starts only when the first boot token request is made.
            comps.network.ResetAnalyticsFlushTimer();
            
            // Deinitialize removes both of these handlers, so the two subscriptions and their
            // removals must stay matched.
            Application.logMessageReceived += comps.errorTracking.HandleLogMessageReceived;
            BaseSignal.onException += comps.errorTracking.HandleExceptionTracking;
            
            // Warnings collected by Log are handed to a collector that sends them through
            // ErrorsService. Update flushes them every 60 seconds once this timer is running.
            Log.SetWarningCollector(new BackendWarningCollector(comps.network.ErrorsService));
            comps.network.ResetCollectedWarningsFlushTimer();
        }

        /// <summary>
        /// Undoes the event and log subscriptions made in Initialize. Services, timers and the
        /// network manager stay in State; the disconnect happens in
        /// OnEnterState_ShutDownTransitionIn.
        /// </summary>
        public override void Deinitialize(NetworkSystem.Components comps)
        {
            comps.network.EventHandlers.UnsubscribeAll(comps.events);
            
            Application.logMessageReceived -= comps.errorTracking.HandleLogMessageReceived;
            BaseSignal.onException -= comps.errorTracking.HandleExceptionTracking;
        }

        /// <summary>
        /// Holds the Init transition open until the auth request has either succeeded or failed. A
        /// failed request sets only AuthTokenRetrievalFailed, so checking both flags keeps a
        /// failure from stalling the transition. A request that is never sent, as with an empty
        /// PlayerId, does hold it open.
        /// </summary>
        public override void OnEnterState_InitTransitionOut(NetworkSystem.Components comps, bool transitionInFailed)
        {
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
                "AuthTokenRetrievalComplete",
                (LoadingWaitList.Components a) =>
                {
                    NetworkSystem.State.IReadonly networkRo = a.appState.GetNetworkRo();
                    return networkRo.AuthTokenRetrievalComplete || networkRo.AuthTokenRetrievalFailed;
                }));
        }

        /// <summary>
        /// Blocks the world transition until several things are true: the local player's entity
        /// exists in the world, the initial sync and a frame package are processed, prediction has
        /// updated and RTT is established. It then schedules the once-per-run latency sample.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(NetworkSystem.Components comps)
        {
            
            ReplayHelper.Replay.RecPlayEnteringWorld();
            
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
                "ConnectedToWorld",
                (LoadingWaitList.Components walk) =>
                {
                    NetworkSystem.State.IReadonly networkRo = walk.appState.GetNetworkRo();
                    if (networkRo.AuthTokenRetrievalComplete && networkRo.LocalEntityHandle.IsValid
                                                            && networkRo.LocalEntityHandleInWorld.IsValid
                                                            && networkRo.InitialWorldSyncComplete
                                                            && networkRo.FullySynced
                                                            && networkRo.HasEstablishedRtt)
                    {
                        return true;
                    }
                    return false;
                }));
            // Example: entering the world at Time.time 120 schedules the latency analytics sample
            // for after 420 seconds. UpdateRtt sends it once and sets the field to -1, and
            // LeaveWorld cancels it.
            comps.network.TimeInRunToSampleRttSecs = UnityTime.Time.time + NetworkSystem.State.DeltaTimeInRunToSampleRttSecs;
            
            // The game session id comes from the placement params when the current state has them.
            // Otherwise an empty string is passed on for the region lookup.
            string gameSessionId = (comps.gameFsm.GetGameStateCur().gameStateParams as GameStateParamsPlacement)?.gameSessionId ?? "";
            comps.network.SetMostRecentPlacedRegionCode(gameSessionId);
        }

        /// <summary>
        /// Heading to EndRun keeps the world sync flags and chat channel, so end-of-run screens
        /// still see the world. OnEnterState_EndRunTransitionOut calls LeaveWorld instead.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(NetworkSystem.Components comps, bool transitionInFailed)
        {
            // Exception: If on the way to the end run state we don't want to leave world
            if (comps.gameFsm.gameStateTarget.gameState != GameState.EndRun)
            {
                LeaveWorld(comps);
            }
        }

        public override void OnEnterState_EndRunTransitionOut(NetworkSystem.Components comps, bool transitionInFailed)
        {
            LeaveWorld(comps);
        }

        /// <summary>
        /// Shutdown keeps the transition open until the analytics flush task finishes. The
        /// disconnect, chat leave and login queue leave are fired without being waited on.
        /// </summary>
        public override void OnEnterState_ShutDownTransitionIn(NetworkSystem.Components comps)
        {
            Log.Info(LogGroups.Networking, "NetworkSystem OnEnterState_ShutDownTransitionIn - starting network disconnect");

            Task task = Analytics.Flush();
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForTaskDone(task));
            
            // Disconnect is only called if a network manager was created.
            comps.network.NetworkManager?.Disconnect(DisconnectReason.ClientDisconnected);

            Log.Info(LogGroups.Networking, "NetworkSystem Deinitialize - finished network disconnect");

            LeaveChatChannel(comps);

            // The login queue is left only when shutting down from the LoginQueue state, and the
            // reply goes to an empty handler.
            bool isInLoginQueue = comps.gameFsm.GetGameState() == GameState.LoginQueue;
            if (isInLoginQueue)
            {
                comps.network.LoginQueueService?.LeaveLoginQueue(new BackendLoginQueueService.LoginQueueRequestData()
                {
                    playerId = comps.playerAccount.PlayerId,
                    characterId = comps.playerAccount.CurrentCharacterId
                }, result =>
                {
                });
            }
        }

        /// <summary>
        /// Order matters here. Subscribed events and deferred backend callbacks run first, then the
        /// network manager update, so the messages UpdateInWorldState reads come after this frame's
        /// pump. The timer, RTT and premium currency checks run every frame in every game state.
        /// </summary>
        public override void Update(NetworkSystem.Components comps, GameState gameState)
        {
            comps.network.EventHandlers.HandleEvents(comps.events, comps, false);
            // Callbacks that HTTP responses queued since the last frame run here with this frame's
            // Components, before anything below reads the flags they set.
            comps.network.DeferredCallbacks.InvokeAll(comps);

            comps.network.NetworkManager?.Update();

            // PredictedWorldStateSynced mirrors whether the world client has updated. FullySynced
            // additionally needs a processed frame package.
            comps.network.PredictedWorldStateSynced = comps.worldClient.GetHasUpdated();

            // ShouldRetrieveAuthToken is true only while no request is in progress, complete or
            // failed. The platform must have finished initializing, or have failed to, because the
            // request includes its platform name and session ticket.
            if (comps.network.ShouldRetrieveAuthToken)
            {
                if (comps.platform.IsInitialized || comps.platform.InitializationFailed)
                {
                    // The hourly refresh is timed from the boot attempt. If PlayerId is still
                    // empty, PopulateAuthenticationToken returns without setting a flag, so this
                    // branch repeats the next frame and restarts the timer.
                    comps.network.ResetAuthenticationTokenRefreshTimer();
                    PopulateAuthenticationToken(comps, isBoot: true);
                }
            }

            // World messages are processed through world entry, the world itself and the end of
            // run. LeaveWorld resets the sync flags when leaving these states.
            if (gameState == GameState.WorldTransitionIn || gameState == GameState.World ||
                gameState == GameState.EndRunTransitionIn || gameState == GameState.EndRun)
            {
                UpdateInWorldState(comps);
            }

            // LocalEntityHandle comes from the local client connection message.
            // LocalEntityHandleInWorld is set only once the entity database contains that entity,
            // and the run-connected event is raised on the frame that happens.
            if (comps.network.LocalEntityHandle.IsValid)
            {
                if (comps.network.LocalEntityHandleInWorld.IsInvalid)
                {
                    if (comps.entityDbRo.GetHasEntity(comps.network.LocalEntityHandle))
                    {
                        // Setting this completes one of the ConnectedToWorld conditions. It also
                        // lets the season reward and refund handlers match events for the local
                        // unit.
                        comps.network.LocalEntityHandleInWorld = comps.network.LocalEntityHandle;

                        LansaLix.Ares.WorldState.IReadonly worldStateRo =
                            comps.worldClient.GetWorldStateRo();
                        LoadWorldSystemHelper.SendOnRunConnectedEvent(true,
                            comps.network.LocalEntityHandle, worldStateRo, comps.events);
                    }
                }
            }

            // Runs every frame, so the world client always holds the latest estimated RTT.
            UpdateRtt(comps);

            // Flushes analytics every 10 seconds. Unlike the shutdown flush, the returned task is
            // not waited on here.
            if (comps.network.HasAnalyticsFlushTimerExpired())
            {
                comps.network.ResetAnalyticsFlushTimer();
                Analytics.Flush();
            }

            // The hourly refresh sends a non-boot request. It cannot fire before the boot request,
            // because the timer is off until then.
            if (comps.network.HasAuthenticationTokenRefreshTimerExpired())
            {
                comps.network.ResetAuthenticationTokenRefreshTimer();
                PopulateAuthenticationToken(comps);
            }
            
            if (comps.network.HasCollectedWarningsFlushTimerExpired())
            {
                comps.network.ResetCollectedWarningsFlushTimer();
                Log.FlushCollectedWarnings();
            }

            // Retried every frame until QueryLatestPremiumCurrencyValue passes its guards and sets
            // HasAttemptedToQueryPremiumCurrency, whether or not the request later succeeds.
            if (!comps.network.HasAttemptedToQueryPremiumCurrency)
            {
                QueryLatestPremiumCurrencyValue(comps.network, comps.playerAccount.PlayerId, false);
            }
            
            // Both offline mock backends are given the current player id every frame, so they
            // follow account changes without a dedicated event.
            if (comps.network.MockDataControllerClientOffline != null)
            {
                comps.network.MockDataControllerClientOffline.SetPlayerId(comps.playerAccount.PlayerId);
            }

            if (comps.network.BackendDeployServersLocalOfflineSoloRun != null)
            {
                comps.network.BackendDeployServersLocalOfflineSoloRun.SetServerPlayerIdOverride(comps.playerAccount.PlayerId);
            }
        }

        /// <summary>
        /// Cleanup world state
        /// </summary>
        private void LeaveWorld(NetworkSystem.Components comps)
        {
            // World connection state
            comps.network.InitialWorldSyncComplete = false;
            // Clearing these flags makes the ConnectedToWorld wait and UpdateInWorldState start
            // over on the next world entry; frame packages are not read until a new initial sync
            // arrives. NextNetworkMode is cleared so the next SendClientProps finds it empty.
            comps.network.ProcessedWorldStateFramePackage = false;
            comps.network.PredictedWorldStateSynced = false;
            comps.network.TimeInRunToSampleRttSecs = -1;
            comps.network.NextNetworkMode = null;

            LeaveChatChannel(comps);
        }

        /// <summary>
        /// Leaves the server chat channel joined at initial world sync; an empty instance id means
        /// no channel was joined. CurrentServerInstanceId is not cleared, so a later call leaves
        /// the same channel again.
        /// </summary>
        private void LeaveChatChannel(NetworkSystem.Components comps)
        {
            if (!string.IsNullOrEmpty(comps.network.CurrentServerInstanceId))
            {
                comps.messaging.LeaveChatChannel(comps.network.CurrentServerInstanceId, MessagingSystem.ChatLogBufferType.Server);
            }
        }

        /// <summary>
        /// Polls the network manager once per message kind per frame, except client connections and
        /// frame packages, which are drained in loops. Every poll is skipped when NetworkManager is
        /// null. The initial sync is handled before the frame packages, so packages arriving in the
        /// same frame are applied after InitialWorldSyncComplete is set.
        /// </summary>
        private void UpdateInWorldState(NetworkSystem.Components comps)
        {
            using ProfilingUtils.Sample sample = new ProfilingUtils.Sample("NetworkSystem.UpdateInWorldState", "");
            // Check if we are connected to the server and receive updates to the state of the world
            
            // Check for ClientPropsRequest
            ClientPropsRequest clientPropsRequest = comps.network.NetworkManager?.CheckForClientPropsRequest();
            if (clientPropsRequest != null)
            {
                // SendClientProps is async and its task is discarded. This frame continues while a
                // save download may still be pending, and ClientProps is sent once the await
                // completes.
                _ = SendClientProps(clientPropsRequest, comps);
            }

            ServerMessageAppliedOfflineProgress serverMessageAppliedOfflineProgress = 
                comps.network.NetworkManager?.CheckForServerMessage<ServerMessageAppliedOfflineProgress>(FbServerMessageType.FbServerMessageAppliedOfflineProgress);
            // The applied-offline-progress message only counts when it is for this player's
            // session, compared case-insensitively. It commits the mode that SendClientProps
            // recorded.
            if (serverMessageAppliedOfflineProgress != null && comps.network.CurrentPlayerSessionId.Equals(serverMessageAppliedOfflineProgress.GetPlayerSessionId(), StringComparison.InvariantCultureIgnoreCase))
            {
                // A confirmation that arrives with no pending mode is reported by the assert and
                // otherwise ignored.
                Log.Assert(LogGroups.Engine, comps.network.NextNetworkMode != null, "NextNetworkMode");
                if (comps.network.NextNetworkMode != null)
                {
                    comps.network.CurrentNetworkMode = comps.network.NextNetworkMode.Value;
                    comps.network.NextNetworkMode = null;
                }
            }
            
            // Check for ClientConnection messages
            ClientConnection? clientConnection = comps.network.NetworkManager?.CheckForClientConnection();
            // Drains every pending connection message. Only messages for the local client set
            // LocalEntityHandle, so a later local message overwrites an earlier one.
            while (clientConnection != null)
            {
                ClientConnection clientConnectionValue = clientConnection.Value;
                if (clientConnectionValue.GetIsLocalClient())
                {
                    comps.network.LocalEntityHandle = new EntityHandle(clientConnectionValue.GetEntityId());
                    comps.worldClient.SetLocalEntityHandle(comps.network.LocalEntityHandle);
                    Log.Info(LogGroups.Networking,
                        $"Local client connected. ID: {comps.network.LocalEntityHandle}");
                }

                clientConnection = comps.network.NetworkManager?.CheckForClientConnection();
            }

            // Check for InitialWorldState message
            InitialWorldSync initialWorldSync = comps.network.NetworkManager?.CheckForInitialWorldSync();
            if (initialWorldSync != null)
            {
                using ProfilingUtils.Sample initialWorldSyncSample = new ProfilingUtils.Sample("NetworkSystem.UpdateInWorldState.initialWorldSync", "");
                // A mismatched build sends the client to the out-of-date error state, but
                // processing of the sync continues. VersionsMatch decides when two versions count
                // as equal.
                string serverVersion = initialWorldSync.GetServerVersion();
                
                // Did we load the wrong app because we did not load the intended version timely 
                if (!VersionsMatch(comps.buildNumber, serverVersion))
                {
                    Log.Warning(LogGroups.Networking, "Version mismatch - client: " + comps.buildNumber + ", server: " + serverVersion);
                    ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.Network_ClientOutOfDate, false, true, false);
                }
                
                Log.Info(LogGroups.Networking,
                    $"Join Server (9/12): Client received initial world sync from server instance: {initialWorldSync.GetServerInstanceId()}. Frame {initialWorldSync.GetFrame()}.");

                // The instance id and region feed the connection display, and the chat channel is
                // joined under the instance id. LeaveChatChannel later uses the same id.
                comps.network.CurrentServerInstanceId = initialWorldSync.GetServerInstanceId();
                comps.network.CurrentServerRegion = initialWorldSync.GetServerInstanceRegion();
                comps.messaging.JoinChatChannel(comps.network.CurrentServerInstanceId, MessagingSystem.ChatLogBufferType.Server);
                
                comps.network.ClientIp = initialWorldSync.GetClientIp();
                comps.network.InitialWorldSyncComplete = true;

                // CONVERT to our world client
                comps.worldClient.SetInitialWorldSync(initialWorldSync);
                comps.saveGame.hasSavedFirstSaveGame = false;

                LansaLix.Ares.WorldState worldState =
                    initialWorldSync.GetWorldState();
                // A missing world state skips all spawning and the initial-sync event.
                // InitialWorldSyncComplete is already set, so frame packages are still processed.
                Log.Assert(LogGroups.Networking, worldState != null, $"null WorldState inside InitialWorldSync package. [DDI] Frame {initialWorldSync.GetFrame()}.");

                // Process Initial world state to create client game objects
                // This can be considered the main "OnRunStart" flow
                if (worldState != null)
                {
                    // Read-only views of each world database are taken once and used to classify
                    // every entity in the loop below.
                    ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
                    WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
                    WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                    UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
                    InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
                    CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
                    UnitResourceDB.IReadonly unitResourceDbRo = worldState.GetUnitResourceDBRo();
                    TotemDB.IReadonly totemDbRo = worldState.GetTotemDBRo();
                    InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
                    PickupDB.IReadonly pickupDbRo = worldState.GetPickupDBRo();
                    LootDB.IReadonly lootDbRo = worldState.GetLootDBRo();
                    DecorationDB.IReadonly decorationDbRo = worldState.GetDecorationDBRo();
                    DraftContextDB.IReadonly draftContextDbRo = worldState.GetDraftContextDBRo();
                    ItemDraftDB.IReadonly itemDraftDbRo = worldState.GetItemDraftDBRo();
                    
                    GlobalGameData globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();

                    // Nav mesh assets are reloaded before the entity loop, which adds decoration
                    // obstacles to the same navigation object.
                    InitialWorldSyncNavMeshAssets(comps.navigation, scriptableObjectDbRo, worldBoardDbRo, worldGenerationDbRo);

                    // Each entity is classified by which database holds it, in a fixed order: unit
                    // combat, then combat zone, totem, interactable, pickup, loot, decoration,
                    // stage chunk and draft context. An entity in several databases gets only the
                    // first matching branch. An entity in none is logged as an error.
                    foreach (EntityHandle entityHandle in worldBoardDbRo.GetEntityInWorlds())
                    {
                        FixVec2 pos = worldBoardDbRo.GetEntityPosition(entityHandle);
                        FixVec2 initialPosition = worldBoardDbRo.GetEntityInitialPosition(entityHandle);
                        Fix rot = worldBoardDbRo.GetEntityRotation(entityHandle);
                        FixVec3 scale = worldBoardDbRo.GetEntityScale(entityHandle);

                        if (!unitCombatDbRo.GetHasEntity(entityHandle))
                        {
                            if (combatZoneDbRo.GetHasEntity(entityHandle))
                            {
                                // A combat zone without a CombatState defaults to INITIAL. It is
                                // still spawned, but no turn phase or lock events are queued for
                                // it.
                                CombatState combatState = worldState.GetCombatZoneDB().GetCombatState(entityHandle);
                                TurnPhase turnPhase = TurnPhase.INITIAL;
                                if (combatState != null)
                                {
                                    turnPhase = combatState.turnPhaseStateMachine.GetCurrentTurnPhase();
                                }

                                // don't spawn on initial world sync if combat zone is already done
                                if (turnPhase == TurnPhase.FINAL)
                                {
                                    // continue moves on to the next entity, so a finished zone
                                    // gets no added, turn phase or lock events.
                                    continue;
                                }

                                Fix triggerRadius = combatZoneDbRo.GetTriggerRadius(entityHandle);
                                Fix fenceRadius = combatZoneDbRo.GetFenceRadius(entityHandle);
                                CombatZoneRingType ringType = combatZoneDbRo.GetCombatZoneRingType(entityHandle);
                                comps.events.AddEvent(EventWorldStateChange<WorldStateChangeCombatZoneAdded, EventOnCombatZoneAdded>.Create(new WorldStateChangeCombatZoneAdded(entityHandle, pos, triggerRadius, fenceRadius, ringType)));

                                if (combatState != null)
                                {
                                    comps.events.AddEvent(EventWorldStateChange<WorldStateChangeAdvanceTurnPhase, EventOnTurnPhaseWorldSync>.Create(new WorldStateChangeAdvanceTurnPhase(entityHandle, turnPhase, true)));

                                    // Enemy-side, end-of-player-turn and board-effect phases lock
                                    // targeting, action finalize and movement. Player turn phases
                                    // unlock them. Any other phase, such as INITIAL, queues
                                    // neither set.
                                    switch (turnPhase)
                                    {
                                        case TurnPhase.StartEnemyTurn:
                                        case TurnPhase.EnemyTurn:
                                        case TurnPhase.EndEnemyTurn:
                                        case TurnPhase.EndPlayerTurn:
                                        case TurnPhase.BoardEffects:
                                        {
                                            comps.events.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                                            comps.events.AddEvent(EventOnActionFinalizeLocked.Create());
                                            comps.events.AddEvent(EventOnMovementLocked.Create());
                                            break;
                                        }

                                        case TurnPhase.StartPlayerTurn:
                                        case TurnPhase.PlayerTurn:
                                        {
                                            comps.events.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                                            comps.events.AddEvent(EventOnActionFinalizeUnlocked.Create());
                                            comps.events.AddEvent(EventOnMovementUnlocked.Create());
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (totemDbRo.GetHasEntity(entityHandle))
                            {
                                // Totems, like pickups below, are skipped when their parent zone
                                // is FINAL. An invalid parent handle skips that check and is still
                                // passed in the added event.
                                totemDbRo.TryGetCombatZoneHandle(entityHandle, out var parentCombatHandle);
                                
                                if(parentCombatHandle.IsValid)
                                {
                                    CombatState combatState = worldState.GetCombatZoneDB().GetCombatState(parentCombatHandle);
                                    // don't spawn on initial world sync if combat zone is already done
                                    if (combatState != null && combatState.turnPhaseStateMachine.GetCurrentTurnPhase() == TurnPhase.FINAL)
                                    {
                                        continue;
                                    }
                                }
                                
                                // A missing guid and a guid with no matching TotemData are logged
                                // separately, and neither case spawns the totem.
                                if (totemDbRo.TryGetTotemDataGuid(entityHandle, out string totemDataGuid) && !string.IsNullOrEmpty(totemDataGuid))
                                {
                                    if (comps.assetLibrary.TryGetData(totemDataGuid, out TotemData totemData, false))
                                    {
                                        comps.events.AddEvent(EventWorldStateChange<WorldStateChangeTotemAdded, EventOnTotemAdded>.Create(new WorldStateChangeTotemAdded(totemData, entityHandle, parentCombatHandle, pos, rot)));
                                    }
                                    else
                                    {
                                        Log.Error(LogGroups.Networking,
                                            $"Unable to find TotemData for totem: {entityHandle} with guid: {totemDataGuid} - when syncing initial world state");
                                    }
                                }
                                else
                                {
                                    Log.Error(LogGroups.Networking,
                                        $"Unable to find dataId for totem: {entityHandle} - when syncing initial world state");
                                }
                            }
                            else if (interactableDbRo.GetHasEntity(entityHandle))
                            {
                                string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(entityHandle);
                                // Interactables read their guid directly rather than through a Try
                                // call. A null or empty guid is logged as missing data.
                                if (interactableDataGuid != null && !string.IsNullOrEmpty(interactableDataGuid))
                                {
                                    if (comps.assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData, false))
                                    {
                                        comps.events.AddEvent(EventWorldStateChange<WorldStateChangeInteractableAdded, EventOnInteractableAdded>.Create(new WorldStateChangeInteractableAdded(interactableData, entityHandle, pos, rot)));
                                    }
                                    else
                                    {
                                        Log.Error(LogGroups.Networking, $"Unable to find InteractableData for interactable: {entityHandle} with guid: {interactableDataGuid} - when syncing initial world state");
                                    }
                                }
                                else
                                {
                                    Log.Error(LogGroups.Networking,
                                        $"Unable to find dataId for interactable: {entityHandle} - when syncing initial world state");
                                }
                            }
                            else if (pickupDbRo.GetHasEntity(entityHandle))
                            {
                                pickupDbRo.TryGetCombatZoneHandle(entityHandle, out var parentCombatHandle);
                                
                                if(parentCombatHandle.IsValid)
                                {
                                    CombatState combatState = worldState.GetCombatZoneDB().GetCombatState(parentCombatHandle);
                                    // don't spawn on initial world sync if combat zone is already done
                                    if (combatState != null && combatState.turnPhaseStateMachine.GetCurrentTurnPhase() == TurnPhase.FINAL)
                                    {
                                        continue;
                                    }
                                }
                                
                                if (pickupDbRo.TryGetPickupDataGuid(entityHandle, out string pickupDataGuid) && !string.IsNullOrEmpty(pickupDataGuid))
                                {
                                    if (comps.assetLibrary.TryGetData(pickupDataGuid, out PickupData pickupData, false))
                                    {
                                        comps.events.AddEvent(EventWorldStateChange<WorldStateChangePickupAdded, EventOnPickupAdded>.Create(new WorldStateChangePickupAdded(pickupData, entityHandle, parentCombatHandle, pos, rot)));
                                    }
                                    else
                                    {
                                        Log.Error(LogGroups.Networking, $"Unable to find PickupData for pickup: {entityHandle} with guid: {pickupDataGuid} - when syncing initial world state");
                                    }
                                }
                                else
                                {
                                    Log.Error(LogGroups.Networking,
                                        $"Unable to find dataId for pickup: {entityHandle} - when syncing initial world state");
                                }
                            }
                            else if (lootDbRo.GetHasEntity(entityHandle))
                            {
                                // Loot gets its current position as both position arguments of the
                                // added change.
                                comps.events.AddEvent(EventWorldStateChange<WorldStateChangeLootAdded, EventOnLootAdded>.Create(new WorldStateChangeLootAdded(entityHandle, pos, pos)));
                            }
                            else if (decorationDbRo.GetHasEntity(entityHandle))
                            {
                                // A decoration becomes a navigation obstacle only when its guid
                                // resolves to DecorationData. The added event is queued either
                                // way.
                                if (scriptableObjectDbRo.TryGetGuid(entityHandle, out string guid, false) && comps.assetLibrary.TryGetData(guid, out DecorationData data, true))
                                {
                                    comps.navigation.TryAddEntityObstacle(entityHandle, pos, rot, scale, data.GetCollisionData());
                                }
                                
                                comps.events.AddEvent(EventWorldStateChange<WorldStateChangeDecorationAdded, EventOnDecorationAdded>.Create(new WorldStateChangeDecorationAdded(entityHandle, pos, rot, scale)));
                            }
                            else if (worldGenerationDbRo.GetHasEntity(entityHandle))
                            {
                                comps.events.AddEvent(EventWorldStateChange<WorldStateChangeStageChunkAdded, EventOnStageChunkAdded>.Create(new WorldStateChangeStageChunkAdded(entityHandle, pos)));
                            }
                            else if (draftContextDbRo.GetHasEntity(entityHandle))
                            {
                                EntityHandle context = entityHandle;
                                EntityHandle owner = comps.network.LocalEntityHandle; // cassette would never have a draft reward, so it should be the local player
                                // Draft context entities raise a reward-available event only when
                                // they are quests and the local player has an active draft for
                                // them. Other contexts are passed over without a log.
                                bool hasIsQuest = draftContextDbRo.TryGetIsQuest(context, out bool isQuest, out string questData, false);
                                
                                if (hasIsQuest && isQuest && 
                                    itemDraftDbRo.DoesActiveItemDraftExist(owner, context))
                                {
                                    if (comps.assetLibrary.TryGetData(questData, out QuestData quest, true) && quest.TryGetItemDraftReward(out ItemDraftData itemDraftData))
                                    {
                                        comps.events.AddEvent(EventWorldStateChange<WorldStateChangeItemDraftQuestRewardAvailable, EventOnItemDraftQuestRewardAvailable>.Create(new WorldStateChangeItemDraftQuestRewardAvailable(owner, context, quest, itemDraftData)));
                                    }
                                }
                            }
                            else
                            {
                                // Unclassified entities are reported with their entity type and
                                // the databases that hold them.
                                EntityType entityType = worldState.GetEntityDBRo().GetEntityType(entityHandle);
                                string eventDbsString = WorldEngineHelper.GetEntityDbsString(worldState, entityHandle);
                                Log.Error(LogGroups.Gameplay, $"Failed to determine entity type to trigger OnEntityAdded event after syncing latest world state - EntityHandle: ({entityHandle} - EntityType: ({entityType})), Worlds: {eventDbsString}");
                            }
                        }
                        else
                        {
                            // GetCombatState may give null here. The condition below treats null
                            // like a non-FINAL phase, so units without a combat state are added.
                            var combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);
                            var combatState = worldState.GetCombatZoneDB().GetCombatState(combatZoneHandle);
                            // skip units of a finished combat zone; dead units are only added while pre-spawned
                            if ((combatState?.turnPhaseStateMachine.GetCurrentTurnPhase() != TurnPhase.FINAL) && (!unitCombatDbRo.GetIsDead(entityHandle) || unitCombatDbRo.IsPreSpawned(entityHandle)))
                            {
                            Fix targetingRadius = unitCombatDbRo.GetTargetingRadius(entityHandle);
                            Fix movementRadius = unitCombatDbRo.GetMovementRadius(entityHandle);
                            HpEnergyShield hpEnergyShieldStats =
                                UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle,
                                    unitCombatDbRo);
                            CharacterClassType characterClassType =
                                CharacterClassDBHelper.GetCharacterClassType(
                                    entityHandle,
                                    comps.characterClassDbRo, comps.assetLibrary,
                                    false);
                            Team team = unitCombatDbRo.GetTeam(entityHandle);
                            string currentAiState =
                                unitCombatDbRo.GetCurrentAIState(entityHandle);
                            FixColor3 characterBodyTint =
                                CharacterAppearanceHelper.GetCharacterBodyTint(
                                    entityHandle, inventoryDbRo, globalGameData);
                            HairTints characterHairTints =
                                CharacterAppearanceHelper.GetCharacterHairTints(
                                    entityHandle, inventoryDbRo, globalGameData);
                            IReadOnlyList<CharacterFaceDecalPlacement>
                                characterFaceDecals =
                                    CharacterAppearanceHelper.GetCharacterFaceDecals(
                                        entityHandle,
                                        inventoryDbRo, globalGameData);
                            // Appearance and combat stats are gathered before the guid check, so
                            // they are read even for units that are then skipped with an error.
                            if (!scriptableObjectDbRo.TryGetGuid(entityHandle,
                                    out var guid,
                                    false) || string.IsNullOrEmpty(guid))
                            {
                                Log.Error(LogGroups.Networking,
                                    $"Unable to find dataId for unit: {entityHandle} - when syncing initial world state");
                            }
                            else if (comps.assetLibrary.TryGetData(guid, out UnitData unitData,false))
                            {
                                // Units are added with isResumingRun true and their current dead
                                // flag, so a pre-spawned dead unit arrives already dead.
                                comps.events.AddEvent(
                                    EventWorldStateChange<WorldStateChangeUnitAdded, EventOnUnitAdded>
                                        .Create(new WorldStateChangeUnitAdded(
                                            unitData, entityHandle,
                                            combatZoneHandle, characterClassType,
                                            team, pos, initialPosition, rot,
                                            targetingRadius, movementRadius,
                                            currentAiState, hpEnergyShieldStats,
                                            characterBodyTint, characterHairTints,
                                            characterFaceDecals,
                                            isInitialWave: false,
                                            isPreSpawning: false,
                                            isDead: unitCombatDbRo.GetIsDead(
                                                entityHandle),
                                            isResumingRun: true)));
                            }
                            else
                            {
                                Log.Error(LogGroups.Networking,
                                    $"Unable to find UnitData for unit: {entityHandle} with guid: {guid} - when syncing initial world state");
                            }

                            // Units in a combat zone also enter combat with the zone's current
                            // phase, or INITIAL when the zone has no combat state.
                            if (combatZoneHandle.IsValid)
                            {
                                CombatState.IReadonly combatStateRo =
                                    combatZoneDbRo.TryGetCombatStateRo(
                                            combatZoneHandle, out CombatState.IReadonly combatStateRoOut)
                                        ? combatStateRoOut
                                        : null;
                                TurnPhase turnPhase =
                                    combatStateRo?.GetTurnPhaseStateMachineRo()
                                        .GetCurrentTurnPhase() ?? TurnPhase.INITIAL;
                                comps.events.AddEvent(
                                    EventWorldStateChange<
                                            WorldStateChangeUnitEnterCombat,
                                            EventOnUnitEnterCombatWorldSync>
                                        .Create(new WorldStateChangeUnitEnterCombat(
                                            entityHandle, combatZoneHandle, turnPhase,
                                            team)));
                            }
                            }
                        }
                    }

                    // Queued after all the entity events from this sync.
                    comps.events.AddEvent(EventNetworkInitialWorldSync.Create());

                    // Extra content is checked only when the synced world is the hub.
                    if (WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo))
                    {
                        CheckForExtraContent(comps);
                    }
                }
            }

            // Once initial sync is done, every frame package queued this frame is converted and
            // applied. Each may report replayed history; the results are ORed and the prediction
            // is recomputed once after the loop. Example: three packages where only the second
            // returns true cause exactly one recompute.
            bool replayedHistory = false;
            while (comps.network.InitialWorldSyncComplete)
            {
                WorldStateFramePackageMinimized worldStateFramePackage =
                    comps.network.NetworkManager?.CheckForWorldStateFramePackage();
                if (worldStateFramePackage == null)
                {
                    break;
                }

                // Minimized packages are expanded against the latest frame the client
                // acknowledged, so they are applied in the order they are received.
                WorldStateFramePackage worldStateFramePackageShort =
                    WorldStateFramePackage.ConvertFromMinimized(worldStateFramePackage,
                        comps.worldClient.GetMostRecentWorldStateFrameAckByClient());
                worldStateFramePackageShort.VerifyMinimization();
                bool performRecompute = comps.worldClient.ProcessWorldStateFramePackage(worldStateFramePackageShort);
                replayedHistory |= performRecompute;

                // The first package processed after a sync sets ProcessedWorldStateFramePackage
                // and raises a one-time event. LeaveWorld clears the flag for the next world.
                if (!comps.network.ProcessedWorldStateFramePackage)
                {
                    Log.Info(LogGroups.Networking, "Setting ProcessedWorldStateFramePackage to true. We have processed our first WorldStateFramePackage.");
                    comps.network.ProcessedWorldStateFramePackage = true;
                    comps.events.AddEvent(EventNetworkInitialWorldStateProcessed.Create());
                }
            }

            if (replayedHistory)
            {
                comps.worldClient.RecomputePredictedWorldState();
            }

            ServerMessageError serverMessageError =
                comps.network.NetworkManager?.CheckForServerMessage<ServerMessageError>(
                    FbServerMessageType.FbServerMessageError);
            if (serverMessageError != null)
            {
                // The suspension state is requested with an empty result handler.
                comps.network.PlayerService?.Default.GetPlayerSuspensionState(new BackendPlayerService.PlayerRequestData()
                {
                    playerId = comps.playerAccount.PlayerId
                }, (result, playerSuspension) =>
                {
                });

                // Some disconnect reasons also reset player activity through the current
                // PlayerActivityService; the result is only logged.
                if (LansaLix.Ares.Networking.DisconnectReasonHelper.ShouldResetPlayerActivity(serverMessageError.GetReason()))
                {
                    comps.network.PlayerActivityService?.GetCur(comps.network).ResetPlayerActivity(new BackendPlayerService.PlayerRequestData()
                        {
                            playerId = comps.playerAccount.PlayerId
                        }, null,
                        result =>
                        {
                            Log.Info(LogGroups.Networking,
                                $"Client resetting player activity as a result of a server error message result: {result.Success}, reason: {serverMessageError.GetReason()}");
                        });
                }
                
                // The three save-game reasons hand the failure to the save system before the error
                // state is entered.
                if (serverMessageError.GetReason() == DisconnectReason.SaveGameError
                    || serverMessageError.GetReason() == DisconnectReason.SaveGameHashMismatch
                    || serverMessageError.GetReason() == DisconnectReason.SaveGameOldVersion)
                {
                    comps.saveGame.HandleSaveGameFailure();
                }
            
                // Open screens are closed and UI hover is cleared before the error state is
                // entered.
                comps.events.AddEvent(EventCloseFeedbackScreen.Create());
                comps.events.AddEvent(EventCloseSettingsScreen.Create());
                comps.events.AddEvent(EventClosePauseScreen.Create());
                comps.events.AddEvent(EventClosePlayerInteractScreen.Create());
                comps.events.AddEvent(EventCloseCodeRedeemScreen.Create());
                comps.events.AddEvent(EventUnhoverUI.Create());
            
                // The server's dialog type is used unless the reason is ClientFellBehind.
                DialogType dialogType = serverMessageError.GetDialogType();

                (string, string)? errorParams = default;
                
                // For ClientFellBehind, the text is first localized from the server's dialog type.
                // The dialog is then switched to Network_ClientFellBehind, and that text is passed
                // as the "text" parameter.
                if (serverMessageError.GetReason() == DisconnectReason.ClientFellBehind)
                {
                    
                    LocalizedString errorLocalization = new LocalizedString();
                    LocalizationHelper.SetLocalization(errorLocalization, dialogType);
                    string errorReasonString = errorLocalization.GetLocalizedString();

                    LocalizationHelper.SetRegionRttLocalization(errorLocalization, isOffline:false, comps.network.MostRecentPlacedRegionCode, comps.network.UdpClientEstimatedRttMs);
            
                    dialogType = DialogType.Network_ClientFellBehind;

                    errorParams = ("text", errorReasonString ?? "");
                }

                // Whether the client logs out or exits comes from DisconnectReasonHelper for the
                // given reason. The fourth flag is true only for Afk.
                ErrorUtil.GoToErrorState(comps.events.GetEventDB(), dialogType, 
                    DisconnectReasonHelper.ShouldClientLogOut(serverMessageError.GetReason()),
                    DisconnectReasonHelper.ShouldClientExit(serverMessageError.GetReason()),
                    serverMessageError.GetReason() == DisconnectReason.Afk, 
                    null,
                    default, 
                    errorParams);
            }

            ServerMessageHealthReply serverMessageHealthReply =
                comps.network.NetworkManager
                    ?.CheckForServerMessage<ServerMessageHealthReply>(
                        FbServerMessageType.FbServerMessageHealthReply);
            if (serverMessageHealthReply != null)
            {
                // An empty health report falls back to a message with the frames-behind count.
                string message = !string.IsNullOrEmpty(serverMessageHealthReply.healthReport)
                    ? serverMessageHealthReply.healthReport
                    : $"ServerHealth: Num frames behind: {serverMessageHealthReply.numFramesBehind}";
                Log.Info(LogGroups.Engine, message);
            }
        }

        /// <summary>
        /// Called once per initial sync. It unloads every nav mesh asset, then loads one for each
        /// unlocked active stage chunk that has a guid. Positions are 2D, so a chunk at (X, Y) is
        /// placed at (X, 0, Y). Locked chunks and chunks without a guid get no mesh.
        /// </summary>
        private void InitialWorldSyncNavMeshAssets(WorldStateNavigation navigation,
            ScriptableObjectDB.IReadonly scriptableObjectDbRo,
            WorldBoardDB.IReadonly worldBoardDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            navigation.UnloadNavMeshAssetAll();

            foreach (EntityHandle stageChunk in worldGenerationDbRo.GetActiveStageChunks())
            {
                bool isUnlocked = worldGenerationDbRo.GetChunkIsUnlocked(stageChunk);
                if (isUnlocked)
                {
                    FixVec2 position = worldBoardDbRo.GetEntityPosition(stageChunk);

                    if (scriptableObjectDbRo.TryGetGuid(stageChunk, out string guid))
                    {
                        navigation.LoadNavMeshAsset(guid, stageChunk, new FixVec3(position.X, Fix.Zero, position.Y), isUnlocked);
                    }
                }
            }
        }

        /// <summary>
        /// Requests an auth token and applies the result through DeferredCallbacks, so the flags
        /// change inside a later Update rather than in the HTTP callback. It is called for the boot
        /// request in Update, the hourly refresh and log-out with isLogOut set.
        /// </summary>
        private void PopulateAuthenticationToken(NetworkSystem.Components comps,
            bool isLogOut = false, bool isBoot = false)
        {
            // With no PlayerId nothing is sent and no flag changes.
            if (string.IsNullOrEmpty(comps.playerAccount.PlayerId))
            {
                return;
            }
            
            // Client simulation replay marks auth complete without a request, which satisfies the
            // Init and world loading waits.
            if(comps.clientConfig.GetServerType() == ServerConfig.ServerType.ClientSimulationReplay)
            {
                comps.network.AuthTokenRetrievalComplete = true;
                return;
            }
            
            string playerId = comps.playerAccount.PlayerId;

            // Captured so the response callback can queue work without holding comps; the queued
            // callback receives the Components of the Update that runs it.
            DeferredCallbacks<NetworkSystem.Components>  deferredCallbacks = comps.network.DeferredCallbacks;

            // Complete is cleared for every request, including hourly refreshes, so it reads false
            // while a refresh is in flight. Failed is not cleared here.
            comps.network.AuthTokenRetrievalInProgress = true;
            comps.network.AuthTokenRetrievalComplete = false;

            EnvironmentConfig environmentConfig = comps.environmentConfig.Copy();
            
            // Auth requests are tried up to 3 times. A timeout takes the failure path, but it is
            // not logged.
            int maxAttempts = 3;
            
            // IsBoot is true only until a success sets AnalyticsBootRequestSent, so a boot request
            // that failed is marked as boot again on the next boot call.
            var authenticationRequestData = new HttpRequestBase.AuthenticationRequestData()
            {
                ApiKey = environmentConfig.GetApiKey(),
                SteamAppId = "YOUR_STEAM_APP_ID",
                PlayerId = playerId,
                Platform = comps.platform.GetPlatformName(),
                SessionTicket = comps.platform.GetSessionTicket(),
                IsLogOut = isLogOut,
                IsBoot = isBoot && !comps.network.AnalyticsBootRequestSent
            };

            // The token used by later backend calls comes from this request on
            // HttpRequest.Default.
            comps.network.HttpRequest?.Default.GetAuthenticationData(authenticationRequestData, maxAttempts, result =>
            {
                deferredCallbacks.AddCallback(callbackComps =>
                {
                    if (result.Success)
                    {
                        Log.Info(LogGroups.Networking,
                            "Got authentication token (using API key: " +
                            (!string.IsNullOrEmpty(environmentConfig.GetApiKey())
                                ? "[hidden]"
                                : "none") + ")");

                        // On success the data returned with the token is applied: blocked player
                        // ids, latency regions and analytics configuration, all read back from the
                        // same request object.
                        callbackComps.network.AuthTokenRetrievalComplete = true;
                        callbackComps.network.AnalyticsBootRequestSent = true;

                        if (callbackComps.network.HttpRequest.Default.GetBlockedList() != null)
                        {
                            callbackComps.messaging.SetBlockedPlayerIds(
                                callbackComps.network.HttpRequest.Default.GetBlockedList());
                        }

                        // RefreshLatencyRegions is async and not awaited here. The pings run while
                        // frames continue, and LatencyRegions fills in over time.
                        callbackComps.network.RefreshLatencyRegions(
                            callbackComps.network.HttpRequest.Default.GetLatencyRegions(),
                            callbackComps.network, callbackComps.platform);

                        AnalyticsHelper.Configure(callbackComps.network.HttpRequest?.Default.GetAnalyticsConfigurationData(),
                            callbackComps.clientConfig.GetServerType() == ServerConfig.ServerType.Cloud,
                            environmentConfig,
                            callbackComps.clientConfig.IsMockBackend(),
                            callbackComps.clientConfig.IsAutoplay(),
                            callbackComps.offline.IsOfflineMode());
                    }
                    else
                    {
                        // ignore tracking failures if reason is because of timeout
                        if (result.Error.ErrorKey != "REQUEST_TIMEOUT")
                        {
                            // ignore tracking failures if reason is because of no internet
                            if (result.Error.ErrorKey != "INTERNET_CONNECTION")
                            {
                                Log.Info(LogGroups.Networking,
                                    "Failed to retrieve authentication token");
                            }
                        }

                        // Failed stays set after this, which stops the boot retry in Update.
                        // During Init, the error dialog is stored for the init flow; in any later
                        // state the client goes straight to the error state.
                        callbackComps.network.AuthTokenRetrievalFailed = true;
                        if (callbackComps.gameFsm.GetGameStateCur().gameState == GameState.Init
                            || callbackComps.gameFsm.GetGameStateCur().gameState ==
                            GameState.InitTransitionOut)
                        {
                            callbackComps.network.AuthTokenRetrievalFailedReason =
                                result.Error.ErrorDialog;
                        }
                        else
                        {
                            ErrorUtil.GoToErrorState(callbackComps.events.GetEventDB(),
                                result.Error.ErrorDialog, false, false, false);
                        }
                    }

                    // Cleared on both paths; ShouldRetrieveAuthToken can become true again only
                    // while neither Complete nor Failed is set.
                    callbackComps.network.AuthTokenRetrievalInProgress = false;
                });
            });

            // When the default request is a separate mock or desktop backend, the live backend
            // gets the same auth request, and a failure there is only logged. This is skipped in
            // offline mode and when both are the same object.
            if (comps.network.HttpRequest?.Default != comps.network.AlwaysLiveHttpRequest && !comps.offline.IsOfflineMode())
            {
                comps.network.AlwaysLiveHttpRequest?.GetAuthenticationData(authenticationRequestData, maxAttempts,
                    result =>
                    {
                        if (!result.Success)
                        {
                            Log.Warning(LogGroups.Networking,
                                "AlwaysLiveHttpRequest failed to retrieve authentication token");
                        }
                    });
            }
        }

        /// <summary>
        /// Any "unknown" in either string counts as a match; otherwise the builds must be equal
        /// ignoring case. Example: "build-7" and "BUILD-7" match, "build-7" and "build-8" do not,
        /// and a server string containing "unknown" matches any client.
        /// </summary>
        private bool VersionsMatch(string clientVersion, string serverVersion)
        {
            if (serverVersion.Contains("unknown") || clientVersion.Contains("unknown"))
            {
                return true;
            }
            return clientVersion.Equals(serverVersion, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pushes the estimated RTT to the world client each frame, sends the once-per-run latency
        /// analytics event when its time passes, and drives RTT establishment.
        /// </summary>
        private void UpdateRtt(NetworkSystem.Components comps)
        {
            comps.worldClient.SetUdpClientEstimatedRtt(comps.network.UdpClientEstimatedRttMs);

            // TimeInRunToSampleRttSecs is -1 when no sample is scheduled, so the greater-than-zero
            // check keeps this off outside a run.
            if (comps.network.TimeInRunToSampleRttSecs > 0 && UnityTime.Time.time > comps.network.TimeInRunToSampleRttSecs)
            {
                Analytics.Track(new AnalyticsEvent.ClientLatencyEvent
                {
                    amount = comps.network.UdpClientEstimatedRttMs,
                    challengeRating = (int)comps.worldClient.GetEstimatedRTT(),
                    selectedOption = comps.network.ClientIp
                }, comps.analyticsIdentity, AnalyticsEvent.ProducerType.Client);
                comps.network.TimeInRunToSampleRttSecs = -1f;
            }

            // While establishing, up to four pings go out per frame, each only if connected. Once
            // at least NumPingsToEstablishRtt (40) have been sent, RTT counts as established.
            // Example: ten connected frames send 40 pings, and the eleventh frame marks RTT
            // established; disconnected frames send nothing and delay it.
            if (comps.network.IsEstablishingRtt)
            {
                if (comps.network.NumEstablishingRttPingsSent >= NetworkSystem.State.NumPingsToEstablishRtt)
                {
                    comps.network.IsEstablishingRtt = false;
                    comps.network.HasEstablishedRtt = true;
                    Log.Info(LogGroups.Engine, $"RTT established as {comps.network.UdpClientEstimatedRttMs}");
                }
                else
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (comps.network.NetworkManager != null && comps.network.NetworkManager.IsConnected())
                        {
                            comps.network.NetworkManager.SendMessage(new ClientRttPing());
                            comps.network.NumEstablishingRttPingsSent++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A placement notification with a non-empty token replaces the token on
        /// HttpRequest.Default. An empty token keeps the current one.
        /// </summary>
        private void HandleEventPlacementNotification(EventPlacementNotification placementNotification, bool wasQueued, NetworkSystem.Components comps)
        {
            if (!string.IsNullOrEmpty(placementNotification.GetPlacementNotification().token))
            {
                comps.network.HttpRequest?.Default.SetAuthenticationToken(placementNotification.GetPlacementNotification().token);
            }
        }

        /// <summary>
        /// Log-out requests a token with isLogOut set, and the response goes through the same
        /// deferred handling as other token requests.
        /// </summary>
        private void HandleEventLogOut(EventLogOut logOut, bool wasQueued, NetworkSystem.Components comps)
        {
            PopulateAuthenticationToken(comps, true);
        }

        private void HandleEventRefreshPremiumCurrency(EventRefreshPremiumCurrency ev, bool wasQueued, NetworkSystem.Components comps)
        {
            QueryLatestPremiumCurrencyValue(comps.network, comps.playerAccount.PlayerId, ev.SuppressUiNotification);
        }
        
        /// <summary>
        /// Only premium currency season rewards for the local player's in-world unit trigger a
        /// balance query. The query follows the event's suppress flag.
        /// </summary>
        private void HandleEventGrantSeasonReward(EventGrantSeasonReward ev, bool wasQueued, NetworkSystem.Components comps)
        {
            if (ev.WorldStateChange.PlayerUnitHandle != comps.network.LocalEntityHandleInWorld)
                return;

            if (SeasonHelper.IsPremiumCurrencyReward(ev.WorldStateChange.SeasonRewardDataGuid, comps.assetLibrary))
            {
                QueryLatestPremiumCurrencyValue(comps.network, comps.playerAccount.PlayerId, ev.WorldStateChange.SuppressUiNotification);
            }
        }
        
        /// <summary>
        /// Refunds for the local in-world unit always refresh the balance with the UI notification
        /// suppressed.
        /// </summary>
        private void HandleEventGrantRefund(EventGrantRefund ev, bool wasQueued, NetworkSystem.Components comps)
        {
            if (ev.WorldStateChange.PlayerUnitHandle != comps.network.LocalEntityHandleInWorld)
                return;

            QueryLatestPremiumCurrencyValue(comps.network, comps.playerAccount.PlayerId, true);
        }
        
        /// <summary>
        /// Fetches the player's premium currency and publishes it. It returns without a request
        /// when the player id, player service, HttpRequest or auth token is missing. Passing those
        /// guards sets HasAttemptedToQueryPremiumCurrency, which stops the per-frame retry in
        /// Update.
        /// </summary>
        private void QueryLatestPremiumCurrencyValue(NetworkSystem.State network, string playerId, bool suppressUiNotification = false)
        {
            if (string.IsNullOrEmpty(playerId))
                return;
            
            BackendServiceSwitcher<BackendPlayerService> playerService = network.PlayerService;

            if (playerService == null)
                return;
            
            // No query is sent before a token exists, so the first query in Update waits until
            // authentication has succeeded.
            if (network.HttpRequest == null || !network.HttpRequest.Default.HasAuthenticationToken())
                return;
            
            network.HasAttemptedToQueryPremiumCurrency = true;
            // Captured before the request: the first successful query only sets the balance and
            // never raises a gain notification.
            bool isInitialSet = !network.HasSuccessfullyQueriedPremiumCurrency;
            
            playerService.GetCur(network).GetPlayerData(new BackendPlayerService.PlayerRequestData() { playerId = playerId },
                5, (result, playerDataWrapper, reason) =>
                {
                    if (result.Success && playerDataWrapper != null)
                    {
                        // The balance fields are written in the response callback itself. The
                        // events are queued through DeferredCallbacks for a later Update.
                        int prevPremiumCurrency = network.PremiumCurrency;
                        network.PremiumCurrency = playerDataWrapper.premiumCurrency;
                        network.HasSuccessfullyQueriedPremiumCurrency = true;

                        network.DeferredCallbacks.AddCallback((comps) =>
                        {
                            // Reads network.PremiumCurrency when the deferred callback runs, not
                            // the value seen in this response.
                            comps.events.AddEvent(EventOnPremiumCurrencyRefreshed.Create(network.PremiumCurrency));
                        });
                
                        // A gain is announced only for an increase after the first success, and
                        // only when not suppressed. Example: going from 100 to 150 raises
                        // EventObtainPremiumCurrency(50); a drop to 80 raises only the refresh
                        // event.
                        if (!isInitialSet && network.PremiumCurrency > prevPremiumCurrency && !suppressUiNotification)
                        {
                            int newPremiumCurrency = network.PremiumCurrency - prevPremiumCurrency;
                        
                            network.DeferredCallbacks.AddCallback((comps) =>
                            {
                                comps.events.AddEvent(EventObtainPremiumCurrency.Create(newPremiumCurrency));
                            });
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.Networking, $"Failure getting player premium currency: {result.Error}");
                    }
                });
        }

        /// <summary>
        /// Asks the store service for content granted outside the game; if GetDefaultOrNull yields
        /// no service, nothing is sent. A special reward or supporter packs raise events for the
        /// local in-world unit, and either one sends a single cosmetics refresh to the server.
        /// </summary>
        private void CheckForExtraContent(NetworkSystem.Components comps)
        {
            NetworkSystem.State network = comps.network;
            network.StoreService?.GetDefaultOrNull(network)?.CheckForExtraContent(new BackendStoreService.CheckForExtraContentRequestData()
            {
                playerId = comps.playerAccount.PlayerId
            }, (result, extraContentWrapper) =>
            {
                network.DeferredCallbacks.AddCallback((comps) =>
                {
                    if (result.Success && extraContentWrapper != null)
                    {
                        bool needsCurrentCosmeticsRefresh = false;
                        if (!string.IsNullOrEmpty(extraContentWrapper.specialRewardItemId))
                        {
                            needsCurrentCosmeticsRefresh = true;
                            comps.events.AddEvent(EventWorldStateChange<WorldStateChangeSpecialRewardGranted, EventSpecialRewardGranted>.Create(
                                new WorldStateChangeSpecialRewardGranted(comps.network.LocalEntityHandleInWorld,
                                    extraContentWrapper.specialRewardItemId, false)));
                        }

                        if (extraContentWrapper.supporterPackIdsToNotify != null && extraContentWrapper.supporterPackIdsToNotify.Length > 0)
                        {
                            needsCurrentCosmeticsRefresh = true;
                            comps.events.AddEvent(EventWorldStateChange<WorldStateChangeSupporterPackGranted, EventNotifyObtainedSupporterPack>.Create(
                                new WorldStateChangeSupporterPackGranted(comps.network.LocalEntityHandleInWorld,
                                    extraContentWrapper.supporterPackIdsToNotify)));
                        }

                        if (needsCurrentCosmeticsRefresh)
                        {
                            comps.worldClient.SendMessageToServer(new ClientMessageRefreshCosmeticsOwned(comps.playerAccount.PlayerId));
                        }
                    }
                });
            });
        }
        
        /// <summary>
        /// Runs a cosmetic purchase through the current store service. onComplete is called
        /// directly in the response callback, before the queued UI work runs. That work asks the
        /// server to refresh owned cosmetics on success and opens an error dialog on failure.
        /// Without a StoreService, onComplete is never called.
        /// </summary>
        public static void BuyCosmeticItem(string playerId, string cosmeticDataId, NetworkSystem.State network, Action<RequestResult> onComplete)
        {
            network.StoreService?.GetCur(network).ExecuteCosmeticTransaction(
                new BackendStoreService.ExecuteCosmeticTransactionRequestData
                {
                    playerId = playerId,
                    itemId = cosmeticDataId
                }, result =>
                {
                    network.DeferredCallbacks.AddCallback((comps) =>
                    {
                        if (result.Success)
                            {
                            comps.worldClient.SendMessageToServer(
                                new ClientMessageRefreshCosmeticsOwned(playerId));
                            }
                        else
                        {
                            // DATA_NOT_FOUND maps to the item-not-available dialog, any other
                            // non-empty key to the error's own dialog, and an empty key to
                            // UnknownError.
                            DialogType dialogType = result.Error.ErrorKey == "DATA_NOT_FOUND"
                                ? DialogType.Network_ItemNotAvailablePurchase
                                : !string.IsNullOrEmpty(
                                    result.Error.ErrorKey)
                                    ? result.Error.ErrorDialog
                                    : DialogType.UnknownError;
                            comps.events.AddEvent(
                                EventScreenOpen.Create(ScreenName.ErrorDialog,
                                    new SimpleDialogScreenVisual.OpenParams(dialogType)));
                        }
                    });
                    
                    onComplete?.Invoke(result);
                });
            }

        /// <summary>
        /// Loads the player's save into the solo-run mock controller once. It does nothing if the
        /// controller is absent or already initialized. If the download fails or returns no
        /// character sheet, it returns without initializing, and a later call can try again.
        /// </summary>
        public static async Task TryToInitializeMockDataControllerClientOfflineSoloRun(string playerId, NetworkSystem.State network)
        {
            if (network.MockDataControllerClientOfflineSoloRun == null)
            {
                return;
            }
            
            if (network.MockDataControllerClientOfflineSoloRun.IsInitialized())
            {
                return;
            }
            
            (bool success, string statusMessage, PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheetWrapper) = 
                await NetworkSystemHelper.DownloadPlayerSave(playerId, null, network, 3f).RecPlayAwait(5_000);
                
            if (!success || characterSheetWrapper == null)
            {
                return;
            }
                
            // The header takes only the player id and character id from the download. The other
            // fields are OfflineType.None, zeros and DateTimeOffset.MinValue.
            PlayerSaveFile playerSaveFile = new PlayerSaveFile(
                new PlayerSaveFileHeader(playerId, characterSheetWrapper.characterId, OfflineType.None, 0, DateTimeOffset.MinValue, 0),
                playerDataWrapper, characterSheetWrapper,
                new OfflineProgressReport());
            
            network.MockDataControllerClientOfflineSoloRun.Initialize(playerSaveFile);
        }

        /// <summary>
        /// Answers the server's ClientProps request. It checks that a needed save game is
        /// available, chooses the network mode this run wants and which player save bytes to send,
        /// records the mode in NextNetworkMode, and then sends ClientProps.
        /// </summary>
        private static async Task SendClientProps(
            ClientPropsRequest clientPropsRequest, NetworkSystem.Components comps)
        {
            // The components are read into locals up front; code after the await keeps using these
            // same references.
            var clientConfig = comps.clientConfig;
            var buildNumber = comps.buildNumber;
            var playerAccount = comps.playerAccount;
            var offlineModeSystem = comps.offline;
            var network = comps.network;
            var events = comps.events;
            var saveGame = comps.saveGame;
            var gameFsm = comps.gameFsm;
            
            // A SaveGameId of 0 means no save game is involved. Example: id 0 makes
            // isSaveGameSamePlayerId false, so hasSaveGameLocally is true and saveGameBytes stays
            // null.
            bool hasSaveGameId = clientPropsRequest.SaveGameId != 0;
            bool isSaveGameSamePlayerId =
                hasSaveGameId && playerAccount.PlayerId.Equals(
                    clientPropsRequest.SaveGamePlayerId,
                    StringComparison.OrdinalIgnoreCase);
            bool forceSaveGame = false;
            byte[] saveGameBytes = null;
            // The checks short-circuit in order: a save for no or another player, a client
            // simulation replay, a forced save game file, then the local save file. saveGameBytes
            // stays null when one of the first two holds, and forceSaveGame can only be set by the
            // forced path.
            bool hasSaveGameLocally = !isSaveGameSamePlayerId || ReplayHelper.Replay.IsPlayingClientSimulation() ||
                                      SaveGameSystemHelper.TryGetForcedSaveGame(
                                          clientConfig.GetForceSaveGamePath(),
                                          out saveGameBytes, out forceSaveGame) ||
                                      SaveGameSystemHelper.TryGetSaveGameFile(
                                          clientPropsRequest.SaveGameId, saveGame,
                                          out saveGameBytes);

            LansaLix.Ares.Networking.NetworkMode networkModeDesired = LansaLix.Ares.Networking.NetworkMode.Default;
            // An offline solo run is read from the placement params of the current game state;
            // anything else wants Default mode.
            bool isOfflineRun = gameFsm.GetGameStateCur().gameStateParams.Cast<GameStateParamsPlacement>()?.isOfflineSoloRun ?? false;
            if (isOfflineRun)
            {
                networkModeDesired = LansaLix.Ares.Networking.NetworkMode.OfflineSoloRun;
            }
            // Without a player session id or a needed save game, the join fails into an error
            // state, and the save-game dialog takes precedence. NextNetworkMode is not set in that
            // case.
            if (string.IsNullOrEmpty(network.CurrentPlayerSessionId) || !hasSaveGameLocally)
            {
                Log.Assert(LogGroups.Networking,
                    !string.IsNullOrEmpty(network.CurrentPlayerSessionId),
                    "No CurrentPlayerSessionId found");
                Log.Assert(LogGroups.Networking, hasSaveGameLocally,
                    $"Save game not found on disk [DDI] saveGameId {clientPropsRequest.SaveGameId}");
                ErrorUtil.GoToErrorState(events.GetEventDB(),
                    (!hasSaveGameLocally)
                        ? DialogType.Network_SaveGameFileNotFound
                        : DialogType.Network_CannotConnect, false, false, false);
                return;
            }

            byte[] playerSaveFileBytesToSave = null;
            string playerSaveLoadingType = "???";
            // Player save bytes come from one of three sources. The stored offline bytes are used
            // when the client was offline, a fresh download when switching from Default into a
            // solo run, and the solo-run mock controller when switching back. When the mode does
            // not change, none are sent.
            if (offlineModeSystem.WasOffline())
            {
                // After being offline the client is expected to be in Default mode; the stored
                // bytes are sent either way.
                Log.Assert(LogGroups.Engine, network.CurrentNetworkMode == LansaLix.Ares.Networking.NetworkMode.Default, "Expected CurrentNetworkMode when WasOffline");
                playerSaveFileBytesToSave = offlineModeSystem.PlayerSaveWasOfflineBytes;
                playerSaveLoadingType = "plr file";
            }
            else if (network.CurrentNetworkMode != networkModeDesired)
            {
                if (network.CurrentNetworkMode == LansaLix.Ares.Networking.NetworkMode.Default)
                {
                    // Switching into a solo run needs the solo-run mock controller to be ready;
                    // otherwise the join fails with a communication error.
                    if (network.MockDataControllerClientOfflineSoloRun == null || !network.MockDataControllerClientOfflineSoloRun.IsInitialized())
                    {
                        Log.Warning(LogGroups.Networking,
                            $"SendClientProps: MockDataControllerClientOfflineSoloRun wasn't initialized");
                        ErrorUtil.GoToErrorState(events.GetEventDB(),
                            DialogType.Network_CommunicationError, false,
                            false, false);
                        return;
                    }

                    (bool success, string statusMessage, PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheetWrapper) =
                        await NetworkSystemHelper.DownloadPlayerSave(
                            playerAccount.PlayerId,
                            null, network, 3f).RecPlayAwait(5000);
                    if (!success || characterSheetWrapper == null)
                    {
                        Log.Warning(LogGroups.Networking,
                            $"SendClientProps: Failed to download player save");
                        ErrorUtil.GoToErrorState(events.GetEventDB(),
                            DialogType.Network_CommunicationError, false,
                            false, false);
                        return;
                    }
                    
                    // The downloaded data is written as a player save file with the same kind of
                    // default header that TryToInitializeMockDataControllerClientOfflineSoloRun
                    // builds.
                    playerSaveFileBytesToSave = OfflineModeSystemHelper.WritePlayerSaveToBytes(new PlayerSaveFile(
                        new PlayerSaveFileHeader(playerAccount.PlayerId, characterSheetWrapper.characterId, default(OfflineType), 0, DateTimeOffset.MinValue, 0),
                        playerDataWrapper, characterSheetWrapper,
                        new OfflineProgressReport()));
                    playerSaveLoadingType = "downloaded";
                }
                else if (network.CurrentNetworkMode == LansaLix.Ares.Networking.NetworkMode.OfflineSoloRun)
                {
                    if (network.MockDataControllerClientOfflineSoloRun != null && network.MockDataControllerClientOfflineSoloRun.IsInitialized())
                    {
                        playerSaveFileBytesToSave = network.MockDataControllerClientOfflineSoloRun.GetPlayerSaveBytes();
                        playerSaveLoadingType = "MockDataControllerClientOfflineSoloRun";
                    }
                    else
                    {
                        // After this log, and after the unknown-mode log below, ClientProps is
                        // still sent without player save bytes.
                        Log.Error(LogGroups.Engine, $"MockDataControllerClientOfflineSoloRun isn't initialized: {network.MockDataControllerClientOfflineSoloRun == null}");
                    }
                }
                else
                {
                    Log.Error(LogGroups.Engine, $"Unknown NetworkMode {network.CurrentNetworkMode}");
                }
            }

            // NextNetworkMode is expected to be empty here; LeaveWorld or an
            // applied-offline-progress message clears it. The value set now becomes
            // CurrentNetworkMode only when that message arrives for this session.
            Log.Assert(LogGroups.Networking, network.NextNetworkMode == null, "network.NextNetworkMode != null");
            network.NextNetworkMode = networkModeDesired;
            Log.Info(LogGroups.Networking, $"NextNetworkMode {network.NextNetworkMode}");

            if (playerSaveFileBytesToSave != null)
            {
                Log.Info(LogGroups.Networking, $"Sending playerSaveBytes ({playerSaveLoadingType})");
            }
            
            DateTimeOffset utcNow = SystemTime.DateTimeOffset.UtcNow;
            
            Log.Info(LogGroups.Networking,
                $"Join Server (8/12): Client sending server ClientProps");
            ClientProps clientProps = new ClientProps(network.CurrentPlayerSessionId,
                playerAccount.PlayerId, playerAccount.PlayerDisplayName,
                playerAccount.CurrentCharacterId,
                playerAccount.CurrentCharacterDisplayName, buildNumber,
                saveGameBytes, forceSaveGame, playerSaveFileBytesToSave, utcNow);
            // Nothing is sent if the network manager is null by the time this line runs.
            network.NetworkManager?.SendMessage(clientProps);
        }

        /// <summary>
        /// Holds the references this system reads, gathered from ClientApplicationState by Init.
        /// Fields typed as IReadonly give read access only; network, events, gameFsm and the other
        /// full types are written through.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public ClientConfig.IReadonly clientConfig;
            public EnvironmentConfig.IReadonly environmentConfig;
            public BackendGameLiftConfig.IReadonly backendGameLiftConfig;
            public ServerConfig.IReadonly serverConfig;
            public string buildNumber;
            public AssetLibrary assetLibrary;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public EntityDB.IReadonly entityDbRo;
            public CharacterClassDB.IReadonly characterClassDbRo;
            public SceneSystem.State.IReadonly scenes;
            public IPlatformSystemStateReadonly platform;
            public OfflineModeSystem.State.IReadonly offline;
            public AnalyticsIdentity.IReadonly analyticsIdentity;
            public NetworkSystem.State network;
            public WorldClient worldClient;
            public EventSystemState events;
            public GameFsmSystem.State gameFsm;
            public ErrorTrackingState errorTracking;
            public MessagingSystem.State messaging;
            public EventOrchestrationSystem.State eventOrchestrationState;
            public SaveGameSystem.State saveGame;
            public WorldStateNavigation navigation;

            /// <summary>
            /// worldStateRo is read once to take the entity and character class views, and
            /// navigation comes from the same world client.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                LansaLix.Ares.WorldState.IReadonly worldStateRo = appState.WorldClient.GetWorldStateRo();
                clientConfig = appState.GetClientConfigRo();
                environmentConfig = appState.GetEnvironmentConfigRo();
                backendGameLiftConfig = appState.GetBackendGameLiftConfigRo();
                serverConfig = appState.GetServerConfigRo();
                buildNumber = appState.BuildNumber;
                assetLibrary = appState.AssetLibrary;
                playerAccount = appState.GetPlayerAccountRo();
                entityDbRo = worldStateRo.GetEntityDBRo();
                characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                scenes = appState.GetScenesRo();
                platform = appState.GetPlatformRo();
                offline = appState.GetOfflineModeRo();
                analyticsIdentity = appState.GetAnalyticsIdentityRo();
                network = appState.Network;
                worldClient = appState.WorldClient;
                events = appState.EventSystemState;
                gameFsm = appState.GameFsm;
                errorTracking = appState.ErrorTracking;
                messaging = appState.Messaging;
                eventOrchestrationState = appState.EventOrchestration;
                navigation = appState.WorldClient.GetNavigation();
                saveGame = appState.SaveGame;
            }

            /// <summary>
            /// Only the two world database views are released; the other references stay set.
            /// </summary>
            public override void Deinit()
            {
                entityDbRo = null;
                characterClassDbRo = null;
            }
        }

        #region State
        /// <summary>
        /// Shared network state: connection and sync flags, backend service handles, auth and
        /// premium currency status, RTT data, timers and the deferred callback queue. Loading waits
        /// read it through IReadonly via GetNetworkRo.
        /// </summary>
        public sealed class State : NetworkSystem.State.IReadonly, LansaLix.Ares.Networking.IHasNetworkMode
        {
            /// <summary>
            /// Timer periods in seconds: analytics every 10, collected warnings every 60 and the
            /// auth token refresh every 3600.
            /// </summary>
            private const int AnanlyticsFlushTimerIntervalSeconds = 10; // seconds
            private const int CollectedWarningsFlushTimerIntervalSeconds = 60; // seconds
            private const int AuthenticationTokenRefreshTimerIntervalSeconds = 60 * 60; // seconds
            public bool InitialWorldSyncComplete { get; set; }
            public bool ProcessedWorldStateFramePackage { get; set; }
            public bool PredictedWorldStateSynced { get; set; }

            public bool FullySynced
            {
                // True only once a frame package has been processed after the initial sync and the
                // world client has updated.
                get { return ProcessedWorldStateFramePackage && PredictedWorldStateSynced; }
            }
            public LansaLix.Ares.Networking.NetworkClientManager NetworkManager { get; set; }
            public HttpRequestSwitcher HttpRequest { get; set; }
            /// <summary>
            /// CurrentNetworkMode is the mode the server has confirmed. NextNetworkMode is the mode
            /// requested in the last ClientProps, or null when none is pending.
            /// </summary>
            public LansaLix.Ares.Networking.NetworkMode CurrentNetworkMode { get; set; }
            public LansaLix.Ares.Networking.NetworkMode? NextNetworkMode { get; set; }
            public IHttpRequest AlwaysLiveHttpRequest { get; set; }
            public BackendServiceSwitcher<BackendGameServerService> GameServerService { get; set; }
            public BackendLoginQueueService LoginQueueService { get; set; }
            public BackendPartyService PartyService { get; set; }
            public BackendErrorsService ErrorsService { get; set; }
            public BackendFeedbackService FeedbackService { get; set; }
            public BackendServiceSwitcher<BackendPlayerService> PlayerService { get; set; }
            public BackendServiceSwitcher<BackendPlayerActivityService> PlayerActivityService { get; set; }
            public BackendServiceSwitcher<BackendStoreService> StoreService { get; set; }
            public BackendChallengeService ChallengeService { get; set; }
            public BackendLoadTestService LoadTestService { get; set; }
            public IBackendDeployServersLocal BackendDeployServersLocal { get; set; }
            public MockDataControllerClientOffline MockDataControllerClientOffline { get; set; }
            public MockDataControllerClientOfflineSoloRun MockDataControllerClientOfflineSoloRun { get; set; }
            public BackendDeployServersLocal BackendDeployServersLocalOfflineSoloRun { get; set; }
            public MockNetworkPorts MockNetworkPorts { get; set; }

            public bool AuthTokenRetrievalInProgress { get; set; }
            public bool AuthTokenRetrievalComplete { get; set; }
            public bool AuthTokenRetrievalFailed { get; set; }
            public DialogType AuthTokenRetrievalFailedReason { get; set; }
            /// <summary>
            /// True only when no request is running and none has completed or failed. This system
            /// never resets AuthTokenRetrievalFailed and clears Complete only while a request is in
            /// progress, so after the first result this stays false; later refreshes come from the
            /// timer.
            /// </summary>
            public bool ShouldRetrieveAuthToken
            {
                get
                {
                    return (!AuthTokenRetrievalInProgress && !AuthTokenRetrievalComplete && !AuthTokenRetrievalFailed);
                }
            }
            public bool AnalyticsBootRequestSent { get; set; }

            /// <summary>
            /// Returns an empty string when no HTTP request switcher exists.
            /// </summary>
            public string GetAuthTokenHeaderValue()
            {
                return HttpRequest?.Default.GetAuthenticationHeaderValue() ?? "";
            }

            /// <summary>
            /// Example shape: the UDP client's display text, or "Not available" without a manager,
            /// followed by the server instance id and region in parentheses.
            /// </summary>
            public string GetNetworkConnectionDisplay()
            {
                var udpClientConnectionDisplay = NetworkManager?.GetConnectionDisplay() ?? "Not available";
                return udpClientConnectionDisplay + " (instanceId: " + CurrentServerInstanceId + ", region: " + CurrentServerRegion + ")";
            }

            public bool IsDemoModeEnabled { get; set; }

            public int PremiumCurrency { get; set; }
            public bool HasSuccessfullyQueriedPremiumCurrency { get; set; }
            public bool HasAttemptedToQueryPremiumCurrency { get; set; }

            public bool HasEstablishedRtt { get; set; }
            public bool IsEstablishingRtt { get; set; }
            public int NumEstablishingRttPingsSent { get; set; }
            /// <summary>
            /// The latency analytics event is sampled once, 300 seconds into a world run.
            /// </summary>
            public static readonly float DeltaTimeInRunToSampleRttSecs = 300f; //sample once a run after a moment
            /// <summary>
            /// LatencyRttUnknown (9999) is the rtt stored for a latency region whose ping did not
            /// succeed.
            /// </summary>
            public const long LatencyRttUnknown = 9999;
            public const int NumPingsToEstablishRtt = 40;

            /// <summary>
            /// Returns -1 when no network manager exists yet.
            /// </summary>
            public int UdpClientEstimatedRttMs
            {
                get
                {
                    if (NetworkManager == null)
                    {
                        return -1;
                    }

                    return NetworkManager.GetUdpClientEstimatedRttMs();
                }
            }

            /// <summary>
            /// Restarts RTT establishment. UpdateRtt then sends pings until the 40-ping threshold
            /// is reached, and the ConnectedToWorld wait holds until then.
            /// </summary>
            public void StartEstablishingRtt()
            {
                HasEstablishedRtt = false;
                IsEstablishingRtt = true;
                NumEstablishingRttPingsSent = 0;
            }

            public EventHandlers<NetworkSystem.Components> EventHandlers { get; } = new(SystemId.NetworkSystem);
            /// <summary>
            /// The timers start off. The Has*Expired checks require IsTimerOn, so a timer that was
            /// never started never fires.
            /// </summary>
            public ExpirationTimer AnalyticsFlushTimer { get; set; } = new ExpirationTimer(false, -1);
            public ExpirationTimer CollectedWarningsFlushTimer { get; set; } = new ExpirationTimer(false, -1);
            public ExpirationTimer AuthenticationTokenRefreshTimer { get; set; } = new ExpirationTimer(false, -1);

            public void ResetAnalyticsFlushTimer()
            {
                AnalyticsFlushTimer.StartTimer(AnanlyticsFlushTimerIntervalSeconds);
            }

            public void ResetCollectedWarningsFlushTimer()
            {
                CollectedWarningsFlushTimer.StartTimer(CollectedWarningsFlushTimerIntervalSeconds);
            }
            
            public void ResetAuthenticationTokenRefreshTimer()
            {
                AuthenticationTokenRefreshTimer.StartTimer(AuthenticationTokenRefreshTimerIntervalSeconds);
            }
            
            public bool HasAnalyticsFlushTimerExpired()
            {
                return AnalyticsFlushTimer.IsTimerOn() && AnalyticsFlushTimer.IsTimerExpired();
            }
            
            public bool HasCollectedWarningsFlushTimerExpired()
            {
                return CollectedWarningsFlushTimer.IsTimerOn() && CollectedWarningsFlushTimer.IsTimerExpired();
            }
            
            public bool HasAuthenticationTokenRefreshTimerExpired()
            {
                return AuthenticationTokenRefreshTimer.IsTimerOn() && AuthenticationTokenRefreshTimer.IsTimerExpired();
            }
            
            public EntityHandle LocalEntityHandle { get; set; } = EntityHandle.InvalidEntity;
            public EntityHandle LocalEntityHandleInWorld { get; set; } = EntityHandle.InvalidEntity;
            public string CurrentServerInstanceId { get; set; } = string.Empty;
            public string CurrentServerRegion { get; set; } = string.Empty;
            public string CurrentPlayerSessionId { get; set; } = string.Empty;
            public string CurrentGameSessionId { get; set; } = string.Empty;

            public DeferredCallbacks<NetworkSystem.Components> DeferredCallbacks { get; } = new();

            /// <summary>
            /// -1 means no latency sample is scheduled.
            /// </summary>
            public float TimeInRunToSampleRttSecs { get; set; } = -1f;
            /// <summary>
            /// Replaces LatencyRegions with a freshly pinged copy of setLatencyRegions; an empty
            /// input leaves the old list untouched. Otherwise the list is cleared at once and the
            /// regions are pinged one at a time, so readers can see a partial list during a
            /// refresh.
            /// </summary>
            public async Task RefreshLatencyRegions(IReadOnlyList<HttpRequestBase.LatencyRegion> setLatencyRegions, 
                NetworkSystem.State network, IPlatformSystemStateReadonly platformRo)
            {
                if (setLatencyRegions.Count == 0)
                    return;

                latencyRegions.Clear();

                int pingFailureCount = 0;
                foreach (HttpRequestBase.LatencyRegion newLatencyRegion in setLatencyRegions)
                {
                    long rtt = LatencyRttUnknown;
                    try
                    {
                        using Ping ping = new ();
                        // The 1_000 argument is the ping timeout in milliseconds for
                        // SendPingAsync. RecPlayAwait wraps the resulting task.
                        PingReply pingReply = await ping.SendPingAsync(newLatencyRegion.endpoint, 1_000).RecPlayAwait(5_000);
                        if (pingReply.Status == IPStatus.Success)
                        {
                            rtt = pingReply.RoundtripTime;
                        }
                        else
                        {
                            pingFailureCount++;
                            Log.Warning(LogGroups.Networking,
                                $"Latency region ping unsuccessful [DDI] {newLatencyRegion.key}, {pingReply.Status}");
                        }

                        Log.Info(LogGroups.Networking,
                            $"Latency region ping reply - status: {pingReply.Status}, key: {newLatencyRegion.key}, endpoint: {newLatencyRegion.endpoint}, RTT: {rtt}");
                    }
                    catch (Exception e)
                    {
                        pingFailureCount++;
                        Log.Warning(LogGroups.Networking, "Latency region ping problem: [DDI] " + CoreUtil.GetFormattedError(e));
                    }
                    finally
                    {
                        // Added in finally, so every region gets an entry even when the ping
                        // throws. Failed or thrown pings keep LatencyRttUnknown.
                        latencyRegions.Add(new HttpRequestBase.LatencyRegion()
                        {
                            key = newLatencyRegion.key,
                            endpoint = newLatencyRegion.endpoint,
                            rtt = rtt
                        });
                    }

                    // pingFailureCount can reach the region count only on the last region, and
                    // only when every ping failed; then the platform's country code is used.
                    // Example: three regions with three failures set CountryCode; two failures do
                    // not.
                    if (pingFailureCount >= setLatencyRegions.Count)
                    {
                        network.CountryCode = platformRo.GetPlatformCountryCode();
                        Log.Warning(LogGroups.Networking,
                            "Latency region ping complete failure - setting country code from the platform:[DDI] " +
                            network.CountryCode);
                    }
                }
            }

            /// <summary>
            /// Called on world entry with the placement's game session id, or an empty string when
            /// there is none.
            /// </summary>
            public void SetMostRecentPlacedRegionCode(string gameSessionId)
            {
                MostRecentPlacedRegionCode = LoadWorldSystemHelper.GetRegionCodeFromGameSessionId(gameSessionId);
            }

            /// <summary>
            /// Backing list for LatencyRegions. Callers get this live list, so changes made by
            /// RefreshLatencyRegions show through it.
            /// </summary>
            private readonly List<HttpRequestBase.LatencyRegion> latencyRegions = new ();
            public IReadOnlyList<HttpRequestBase.LatencyRegion> LatencyRegions
            {
                get { return latencyRegions; }
            }

            /// <summary>
            /// Returns null when no network manager exists, and so does GetBytesReceived.
            /// </summary>
            public LansaLix.Ares.Networking.NetworkByteCounter.IReadonly GetBytesSent()
            {
                return NetworkManager?.GetBytesSent();
            }

            public LansaLix.Ares.Networking.NetworkByteCounter.IReadonly GetBytesReceived()
            {
                return NetworkManager?.GetBytesReceived();
            }

            public string ClientIp { get; set; } = string.Empty;

            public string MostRecentPlacedRegionCode { get; private set; } = "";
            
            public string CountryCode { get; set; } = string.Empty;

            /// <summary>
            /// Read-only view used by the loading waits and other readers; it leaves out services,
            /// timers and setters.
            /// </summary>
            public interface IReadonly : LansaLix.Ares.Networking.IHasNetworkMode
            {
                EntityHandle LocalEntityHandle { get; }
                EntityHandle LocalEntityHandleInWorld { get; }
                bool InitialWorldSyncComplete { get; }

                bool FullySynced { get; }

                string CurrentPlayerSessionId { get; }
                string CurrentServerInstanceId { get; }

                bool AuthTokenRetrievalInProgress { get; }
                bool AuthTokenRetrievalComplete { get; }
                bool AuthTokenRetrievalFailed { get; }
                string GetAuthTokenHeaderValue();
                string GetNetworkConnectionDisplay();

                bool HasEstablishedRtt { get; }
                int UdpClientEstimatedRttMs { get; }
                bool IsDemoModeEnabled { get; }

                IReadOnlyList<HttpRequestBase.LatencyRegion> LatencyRegions { get; }

                LansaLix.Ares.Networking.NetworkByteCounter.IReadonly GetBytesSent();
                LansaLix.Ares.Networking.NetworkByteCounter.IReadonly GetBytesReceived();
                string ClientIp { get; }

                int PremiumCurrency { get; }
                public bool HasSuccessfullyQueriedPremiumCurrency { get; }
                string MostRecentPlacedRegionCode { get; }
            }
        }
        #endregion State
    }
}
