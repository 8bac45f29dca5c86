/*
 * Runs one game server process. It owns the UDP transport, the server websocket and a WorldServer
 * simulation, and Update is the per-frame pump that ties them together. Each Update drains every
 * pending network event, advances the single client currently joining through a multi-frame
 * coroutine, and applies admin actions and queued special messages. It then steps the world by the
 * measured frame delta and flushes each client's queued world-state packages. Authentication is
 * requested in the constructor and refreshed on an hourly timer; its success callback connects the
 * websocket and flags analytics for setup on the next Update. A countdown list, filled from a
 * backend termination date, an admin new-build action or world cycling, drives localized warnings
 * and finally removes every player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Stopwatch = System.Diagnostics.Stopwatch;
using LansaLix.ReplaySystem;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LansaLix.ArtemisServer
{
    /// <summary>
    /// Hands itself to the WorldServer it creates as that constructor's last argument, so the world
    /// can call back into it through IServerCalledByWorldServer, for example RemoveClient or the
    /// async broadcast and party methods.
    /// </summary>
    public class Server : IServerCalledByWorldServer
    {
        /// <summary>
        /// Bundles every dependency and setting the constructor reads. The constructor copies what
        /// it keeps into fields and does not hold on to the struct itself.
        /// </summary>
        public struct InitParams
        {
            public IDeployServer deployServer;
            public IHttpRequest httpRequestGeneral;
            public IHttpRequest httpRequestGameLiftBackend;
            public IHttpRequest httpRequestPlayer;
            public BackendPartyService.OnSetPartyId onSetPartyId;
            public IUdpServer udpServer;
            public IServerWebSocket webSocket;
            public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
            
            /// <summary>
            /// Only config.serverType is read, and only to pass it on to the WorldServer
            /// constructor.
            /// </summary>
            public ServerConfig config;
            
            public string versionNumber;
            public string serverInstanceId;
            public string serverInstanceRegion;
            public string worldType;
            public string apiKey;
            /// <summary>
            /// Decides whether authentication, the websocket login, save-hash checking and the
            /// backend session increment take place; OfflineSoloRun skips authentication entirely.
            /// </summary>
            public OfflineType offlineType;
            /// <summary>
            /// Must be non-empty exactly when offlineType is OfflineSoloRun, as GetServerPlayerId
            /// asserts; when empty, the id is derived from serverInstanceId instead.
            /// </summary>
            public string serverPlayerIdOverride;
            
            public AnalyticsIdentity.IReadonly analyticsIdentity;
        }

        /// <summary>
        /// Set by the first Stop call, so later calls return at once and the websocket and
        /// transport are torn down only once.
        /// </summary>
        private bool isStopping;
        private IHttpRequest httpRequest;
        private IServerWebSocket webSocket;
        private WorldServer worldServer;
        private IUdpServer networkServer;
        private LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
        private readonly OfflineType offlineType;
        private readonly string serverPlayerIdOverride;
        /// <summary>
        /// Measures the gap between successive Update calls; its elapsed seconds become the delta
        /// passed to the world each frame.
        /// </summary>
        private LansaLix.ReplaySystem.SystemTime.Stopwatch stopwatch = new LansaLix.ReplaySystem.SystemTime.Stopwatch();
        private string versionNumber = "";
        private string serverInstanceId;
        private string apiKey;
        /// <summary>
        /// Written directly by SetGameData's TryParse, so an unparseable value leaves 0 here even
        /// though that call fails. SetPartyActiveRun passes it on to the world.
        /// </summary>
        private int maxPlayerCount;
        /// <summary>
        /// Latches on the first Update that sees the Cycling state, so the cycling countdown is set
        /// up at most once.
        /// </summary>
        private bool serverCyclingConfigured;
        /// <summary>
        /// Set from the authentication callback and cleared by Update, which moves analytics setup
        /// onto the update loop after each successful authentication.
        /// </summary>
        private bool shouldConfigureAnalytics;
        private readonly bool isHub;

        /// <summary>
        /// One hour, in seconds, between auth token refreshes.
        /// </summary>
        private readonly int authTokenRefreshDelaySeconds = 3600;
        private SimpleSecsExpirationTimer authTokenRefreshTimeer = new(false, ReplayEntryType.HasAuthTokenRefreshTimerIsExpired, ReplayEntryType.HasAuthTokenRefreshTimerStopTime);

        /// <summary>
        /// Minutes before termination at which players are warned, in descending order; the
        /// trailing 0 is the termination moment itself.
        /// </summary>
        private readonly int[] countdownTerminationThresholdPresets = new int[]{ 60, 45, 30, 15, 10, 5, 4, 3, 2, 1, 0 };
        /// <summary>
        /// Pending warnings, earliest first. Only the head is ever checked, and removing the last
        /// entry removes all players from the world.
        /// </summary>
        private List<CountdownTerminationInterval> countdownTerminationIntervals = new ();

        private NetworkByteCounterTrace networkByteCounter = new NetworkByteCounterTrace(1000);

        /// <summary>
        /// The order matters here. Ids and offline mode are stored before GetServerPlayerId reads
        /// them, and the websocket connects only inside the authentication success callback, never
        /// directly. The asset library is initialized before it is bound to the world.
        /// </summary>
        public Server(InitParams initParams)
        {
            versionNumber = initParams.versionNumber;

            serverInstanceId = initParams.serverInstanceId;
            apiKey = initParams.apiKey;
            serverPlayerIdOverride = initParams.serverPlayerIdOverride;
            offlineType = initParams.offlineType;

            // Computed once and captured by the callback below, so every authentication retry and
            // the eventual websocket connect use this same id.
            var serverPlayerId = GetServerPlayerId();

            Log.Info(LogGroups.Engine, "Server version number: " + versionNumber);
            
            isHub = initParams.deployServer.IsHub();

            httpRequest = initParams.httpRequestGeneral;

            webSocket = initParams.webSocket;
            
            // In OfflineSoloRun this returns at once without calling back, so the websocket is not
            // connected from here in that mode.
            TryGetAuthenticationData(serverPlayerId, () =>
            {
                Log.Info(LogGroups.Networking, "Connecting to websocket with serverId: " + serverPlayerId);

                webSocket.Connect(serverPlayerId, httpRequest.GetAuthenticationHeaderValue());
            });
            
            // Starts the hourly refresh right away, whether or not the first authentication has
            // completed yet.
            StartAuthTokenRefreshTimer();

            networkServer = initParams.udpServer;

            worldServer = new WorldServer(httpRequest, initParams.httpRequestGameLiftBackend, 
                initParams.httpRequestPlayer ,initParams.onSetPartyId, initParams.deployServer, versionNumber, serverInstanceId, 
                initParams.serverInstanceRegion, initParams.worldType, initParams.config.serverType, offlineType, initParams.analyticsIdentity, this);

            assetLibrary = initParams.assetLibrary;
            
            assetLibrary.Initialize();
            
            worldServer.BindAssetLibrary(assetLibrary);
            
            if (!Stopwatch.IsHighResolution)
            {
                Log.Info(LogGroups.Networking, "WARNING Stopwatch is not using a high resolution performance counter!");
            }
        }

        public int GetPort()
        {
            return networkServer.GetPort();
        }

        /// <summary>
        /// Passes the allowed port range to the transport's Create and returns whether creation
        /// succeeded; GetPort reads the resulting port back afterwards.
        /// </summary>
        public bool SetPort(int portMin, int portMax)
        {
            return networkServer.Create(portMin, portMax);
        }

        /// <summary>
        /// Called once per server frame. The sequence is: drain network events, advance the
        /// connecting client, apply admin actions, special messages, cycling and countdown, step
        /// the world, send world state, then websocket reconnect and token refresh, analytics, pool
        /// release and byte accounting.
        /// </summary>
        public void Update()
        {
            using (new ProfilingUtils.Sample("Update"))
            {
                worldServer.ServerTimingTrace.BeginUpdate();

                ReplayHelper.Replay.RecPlayServerUpdate();

                ReplayHelper.Replay.SkipIdleFrames();

                // Only the first poll of this Update may block for this long; every later poll in
                // the same Update uses 0.
                int waitTime = worldServer.FigureEnetWaitTime();

                while (true)
                {
                    worldServer.ServerTimingTrace.BeginEnetService();

                    // Returns false once no event is pending, which is the only way out of the
                    // drain loop.
                    var poll = networkServer.Poll(waitTime, out var serverEvent);
                    
                    worldServer.ServerTimingTrace.EndEnetService();

                    if (!poll)
                        break;

                    switch (serverEvent.NetworkEvent)
                    {
                        case NetworkEvent.Connect:
                            Log.Info(LogGroups.Networking, string.Format("Join Server (7/12): Server received client connection (clientId: {0})", serverEvent.ClientId));

                            // A new connection is only asked for its properties at this point.
                            // Joining the world happens later, one client at a time, through
                            // HandleConnectingClient.
                            SendClientPropsRequest(serverEvent.ClientId);

                            Log.Info(LogGroups.Networking, $"Client connected - ID: {serverEvent.ClientId}, Frame: {worldServer.GetCurrentSimFrameCounter()}");
                            break;

                        case NetworkEvent.Disconnect:
                            ClientInfo clientInfo = worldServer.GetClientInfoFromClientId(serverEvent.ClientId);
                            if (clientInfo != null)
                            {
                                // Overwrites the record's transport id with uint.MaxValue before
                                // removal, so the record no longer carries the id of the closed
                                // connection.
                                clientInfo.clientId = uint.MaxValue;

                                // Only a Clean reason counts as an intended disconnect; the reason
                                // itself is also passed through to RemoveUnit.
                                bool clientIntendsClean = serverEvent.DisconnectReason == DisconnectReason.Clean;
                                worldServer.RemoveUnit(clientInfo, true, clientIntendsClean, serverEvent.DisconnectReason);

                                Log.Info(LogGroups.Networking, "Client disconnected - ID: " + serverEvent.ClientId);
                            }
                            break;

                        case NetworkEvent.Timeout:
                            ClientInfo timeoutClientInfo = worldServer.GetClientInfoFromClientId(serverEvent.ClientId);
                            if (timeoutClientInfo != null)
                            {
                                timeoutClientInfo.clientId = uint.MaxValue;

                                // in the case of timeout (most likely a client opened and closed the game without any input) - just simply remove the thing
                                worldServer.RemoveUnit(timeoutClientInfo, false, false, DisconnectReason.Unknown);

                                Log.Info(LogGroups.Networking, "Client timeout - ID: " + serverEvent.ClientId);
                            }
                            break;

                        case NetworkEvent.DataReceived:
                            worldServer.DataReceived(serverEvent.Data, serverEvent.ClientId);
                            break;
                    }

                    // After the first event, polling continues without waiting, so every queued
                    // event is handled this frame without adding delay.
                    waitTime = 0;
                }

                // Runs after the network drain, so data received this frame has already reached
                // the world when the connecting client's coroutine takes its next step.
                HandleConnectingClient();
                HandleAdminActions();
                HandleSpecialMessages();
                HandleServerCycling();
                if (countdownTerminationIntervals.Count > 0)
                    HandleCountdownTerminationNotification();

                // The first Update passes 0 because the stopwatch has not been started yet. After
                // that, the delta is the time since the previous Update; for example, a 16 ms gap
                // gives 0.016.
                float fixedTimeDeltaSeconds = stopwatch.IsRunning ? stopwatch.ElapsedTotalSecondsFloat : 0f;
                stopwatch.Restart();
                worldServer.Update(fixedTimeDeltaSeconds);

                // Flushes every queued world-state package after the world step of this frame.
                SendWorldStatePackages();
                
                // Reconnects with a freshly derived id and the current auth header whenever the
                // socket reports that it needs to.
                if(webSocket.ShouldReconnect())
                {
                    Log.Info(LogGroups.Networking, "WebSocket is reconnecting");
                    
                    webSocket.Connect(GetServerPlayerId(), httpRequest.GetAuthenticationHeaderValue());
                }

                // The timer is restarted before the request, so a slow or retrying authentication
                // does not fire a second refresh on the next frame. On success, the header is
                // swapped on the open socket instead of reconnecting.
                if (HasAuthTokenRefreshTimerExpired())
                {
                    Log.Info(LogGroups.Networking, "Auth token refresh timer has expired");
                    
                    StartAuthTokenRefreshTimer();

                    var serverPlayerId = GetServerPlayerId();
                
                    TryGetAuthenticationData(serverPlayerId, () =>
                    {
                        Log.Info(LogGroups.Networking, "Updating websocket auth token");

                        webSocket.UpdateAuthorizationHeader(httpRequest.GetAuthenticationHeaderValue());
                    });
                }

                // Cleared before the call, so configuration runs once per successful
                // authentication even though the flag is set from a callback.
                if (shouldConfigureAnalytics)
                {
                    shouldConfigureAnalytics = false;
                    
                    worldServer.ConfigureAnalytics();
                }

                worldServer.ReleaseExpiredWorldStateChangesFromPool();

                // Adds the running byte totals of transport, HTTP and websocket to the trace every
                // frame.
                networkByteCounter.AddBytes(0, networkServer.GetNumBytesSent(), networkServer.GetNumBytesReceived(), 
                    httpRequest.GetNumBytesSent(), httpRequest.GetNumBytesReceived(), 
                    webSocket.GetNumBytesSent(), webSocket.GetNumBytesReceived());
            }
        }

        /// <summary>
        /// Idempotent. Null-conditional calls allow stopping even if the websocket or transport was
        /// never supplied.
        /// </summary>
        public void Stop()
        {
            if (isStopping)
                return;
            isStopping = true;

            webSocket?.Disconnect(true);
            networkServer?.Stop();
        }

        public bool IsStopping()
        {
            return isStopping;
        }

        /// <summary>
        /// An Exception shutdown first sends every connected client a ServerShutdown error dialog,
        /// then the world carries out the shutdown itself.
        /// </summary>
        public void RequestShutdown(IDeployServer.ShutdownType shutdownType)
        {
            if (shutdownType == IDeployServer.ShutdownType.Exception)
                NotifyOfShutdownError(DialogType.ServerShutdown);

            worldServer.RequestShutdown(shutdownType);
        }

        /// <summary>
        /// Returns false, without initializing the world, when the parameter array is null, the
        /// World parameter is missing, or MaxPlayerCount is missing or not an integer.
        /// </summary>
        public bool SetGameData(GameParameter[] gameParameters, string gameSessionData)
        {
            if (gameParameters == null)
            {
                Log.Warning(LogGroups.Networking, $"SetGameParameters gameParameters is null!");
                return false;
            }

            var worldParameter = gameParameters.GetParameter(GameParameterKey.World);
            if (worldParameter == null)
            {
                Log.Warning(LogGroups.Networking, $"SetGameParameters 'GameParameterKey.World' parameter is not available!");
                return false;
            }
            
            var maxPlayerCountParameter = gameParameters.GetParameter(GameParameterKey.MaxPlayerCount);
            // TryParse writes into the field directly, so a non-numeric value leaves
            // maxPlayerCount at 0 and a missing parameter leaves it unchanged.
            if (maxPlayerCountParameter == null || !int.TryParse(maxPlayerCountParameter.value, out maxPlayerCount))
            {
                Log.Warning(LogGroups.Networking, $"SetGameParameters 'GameParameterKey.MaxPlayerCount' parameter is invalid or not available!");
                return false;
            }
            
            // The world is initialized before the connection cap is applied. The cap re-reads the
            // count already validated above; for example, "4" allows four connections.
            SetServerWorld(worldParameter.value, gameParameters, gameSessionData);

            networkServer.SetMaxConnections(Convert.ToInt32(maxPlayerCountParameter.value));

            return true;
        }

        /// <summary>
        /// Healthy means an auth token is held. A world still in the Initializing state also counts
        /// as healthy, so a server that has not yet authenticated during startup is not reported as
        /// failing.
        /// </summary>
        public bool IsHealthy()
        {
            var healthy = httpRequest.HasAuthenticationToken() 
                   || worldServer.GetWorldServerState() == WorldServer.WorldServerState.Initializing;

            if (!healthy)
                Log.Info(LogGroups.Networking, "Server reporting unhealthy authentication token!");

            return healthy;
        }

        /// <summary>
        /// Does nothing when no websocket was supplied.
        /// </summary>
        public async Task BroadcastToClients(MsgLocalizedText message)
        {
            if (webSocket != null)
                await webSocket.BroadcastToClients(message).RecPlayAwait(5000);
        }

        /// <summary>
        /// Marks the party run active with the count from SetGameData, waits for the party's player
        /// characters, then reports them over the websocket as an array.
        /// </summary>
        public async Task SetPartyActiveRun()
        {
            worldServer.SetPartyActiveRun(maxPlayerCount);

            var playerCharacters = await worldServer.GetPlayerCharactersFromParty().RecPlayAwait(5000);
            await webSocket.SendPartyRunReady(playerCharacters.ToArray()).RecPlayAwait(5000);
        }
        
        /// <summary>
        /// With no override, the id is "gameserver-" plus the instance id and the server must not
        /// be OfflineSoloRun. With an override, the override is returned and the server must be
        /// OfflineSoloRun; each mismatch is asserted.
        /// </summary>
        private string GetServerPlayerId()
        {
            if (string.IsNullOrEmpty(serverPlayerIdOverride))
            {
                Log.Assert(LogGroups.Networking, offlineType != OfflineType.OfflineSoloRun, $"Expected server to not be {nameof(OfflineType.OfflineSoloRun)}. Maybe {nameof(serverPlayerIdOverride)} wasn't set before server was launched.");

                return "gameserver-" + serverInstanceId;
            }
            else
            {
                Log.Assert(LogGroups.Networking, offlineType == OfflineType.OfflineSoloRun, $"Expected server to be {nameof(OfflineType.OfflineSoloRun)}");
                
                return serverPlayerIdOverride;
            }
        }

        /// <summary>
        /// Switches replay idle mode off before the world is built from the game parameters and
        /// session data.
        /// </summary>
        private void SetServerWorld(string world, GameParameter[] gameParameters, string gameSessionData)
        {
            ReplayHelper.Replay.SetIdleMode(false);
            
            worldServer.InitWorld(gameParameters, gameSessionData);
        }
        
        /// <summary>
        /// First message to a fresh connection; it asks the client for its properties, which the
        /// connecting coroutine later consumes.
        /// </summary>
        private void SendClientPropsRequest(uint clientId)
        {
            using (new ProfilingUtils.Sample("SendClientPropsRequest"))
            {
                Log.Info(LogGroups.Networking, "Sending client props request...");

                // For local save games, we need to know if this client will be reconnecting to this instance of WorldServer, only applies
                // to the server's first client connection
                int saveGameId = 0;
                string saveGamePlayerId = "";
                // Only while a save-game world has not yet generated successfully does the request
                // carry the save id and save player id; every other case sends 0 and an empty
                // string.
                if (worldServer.IsFromASaveGame() && !worldServer.HasInitialSaveGameWorldGenerationSucceeded())
                {
                    saveGameId = worldServer.GetSaveGameId();
                    saveGamePlayerId = worldServer.GetSaveGamePlayerId();
                }

                var message = new ClientPropsRequest(saveGameId, saveGamePlayerId);

                byte[] bytes = FlatBufferMessage.GetBytes(message);

                networkServer.SendMessageToClient(bytes, clientId, true);
            }
        }

        /// <summary>
        /// Sent to each joining client once offline progress handling is finished, whether or not
        /// the player had a save file or anything changed.
        /// </summary>
        private void SendAppliedOfflineProgressMessage(ClientInfo clientInfo)
        {
            var message = new ServerMessage(new ServerMessageAppliedOfflineProgress(clientInfo.playerSessionId));

            byte[] bytes = FlatBufferMessage.GetBytes(message);

            networkServer.SendMessageToClient(bytes, clientInfo.clientId, true);
        }
        
        /// <summary>
        /// Builds the initial snapshot for the player, passing the client's IP from the transport;
        /// sending is left to SendInitialWorldSync.
        /// </summary>
        private void SetInitialWorldSync(string playerId, uint clientId)
        {
            using (new ProfilingUtils.Sample("SetInitialWorldSync"))
            {
                string ipAddress = networkServer.GetClientIp(clientId);

                // This sets the initial world sync but DOES NOT send it to the client.
                worldServer.SetInitialWorldSync(playerId, ipAddress);
            }
        }

        /// <summary>
        /// Sends the snapshot built by SetInitialWorldSync, bracketed by world-sync timing marks.
        /// </summary>
        private void SendInitialWorldSync(string playerId, uint clientId)
        {
            using (new ProfilingUtils.Sample("SendInitialWorldSync"))
            {
                Log.Info(LogGroups.Networking, "Sending initial world sync...");
                
                worldServer.ServerTimingTrace.BeginWorldSync();
                
                InitialWorldSync initialWorldSync = worldServer.GetInitialWorldSync(playerId);
                
                // The snapshot must belong to the requested player; the ids are compared without
                // regard to case.
                Log.Assert(LogGroups.Networking, initialWorldSync.GetPlayerId().Equals(playerId, StringComparison.OrdinalIgnoreCase), "");
                
                byte[] bytes = FlatBufferMessage.GetBytes(initialWorldSync);

                networkServer.SendMessageToClient(bytes, clientId, true);
                
                worldServer.ServerTimingTrace.EndWorldSync();
            }
        }

        /// <summary>
        /// Empties every connected client's queue each frame. Each package is reduced relative to
        /// the latest frame that client has acknowledged, plus the extra byte count from
        /// GetNumExtraBytesToSendCheat, and then sent to that client.
        /// </summary>
        private void SendWorldStatePackages()
        {
            int bytes = 0;
            int numFrames = 0;

            foreach (ClientInfo clientInfo in worldServer.GetConnectedClients())
            {
                while (clientInfo.worldStateFramePackagesToSend.Count > 0)
                {
                    var worldStatePackage = clientInfo.worldStateFramePackagesToSend.Dequeue();

                    var minimized = worldStatePackage.ConvertToMinimized(clientInfo.mostRecentWorldStateFrameAckByClient, worldServer.GetNumExtraBytesToSendCheat());

                    networkServer.SendMessageToClient(minimized.bytes, clientInfo.clientId, true);

                    bytes += minimized.bytes.Length;
                    numFrames += worldStatePackage.GetWorldStateFrames().Count;
                }
            }
        }
        
        /// <summary>
        /// Looks the client up only among records flagged Connecting and returns quietly if none is
        /// found. It must run after AddUnit, because the message carries the client's entity
        /// handle, which is asserted valid.
        /// </summary>
        private void NotifyOfNewClient(uint newClientId)
        {
            using (new ProfilingUtils.Sample("NotifyOfNewClient"))
            {
                var newClientInfo = worldServer.GetClientInfoFromClientId(newClientId, ClientInfo.StateFlag.Connecting);
                
                Log.Assert(LogGroups.Networking, newClientInfo != null);
                if (newClientInfo == null) return;

                Log.Info(LogGroups.Networking, $"Notifying of new client with ID: {newClientId}");
                
                // We don't want to send this until we have the entHandle for the client
                Log.Assert(LogGroups.Networking, newClientInfo.entHandle.IsValid);
                var bytes = FlatBufferMessage.GetBytes(new ClientConnectionObject(new ClientConnection(true, newClientInfo.entHandle.Handle)));
                networkServer.SendMessageToClient(bytes, newClientId, true);
            }
        }

        /// <summary>
        /// Goes to all connections at once, so a client still launching can show the error dialog.
        /// </summary>
        private void NotifyOfShutdownError(DialogType dialogError)
        {
            var message = new ServerMessage(new ServerMessageError(dialogError, offlineType.ToNetworkMode(), DisconnectReason.Unknown));
            
            byte[] bytes = FlatBufferMessage.GetBytes(message);
            
            // Immediately send to clients so that the DialogError can be sent during game launch.
            networkServer.SendMessageToAll(bytes, true);
        }

        /// <summary>
        /// Requests an auth token for the given id; does nothing in OfflineSoloRun, where onSuccess
        /// is never invoked.
        /// </summary>
        private void TryGetAuthenticationData(string serverPlayerId, Action onSuccess)
        {
            if (offlineType == OfflineType.OfflineSoloRun)
            {
                return;
            }
            
            var authenticationRequestData = new HttpRequestBase.AuthenticationRequestData() { ApiKey = apiKey, PlayerId = serverPlayerId };
            // The max-attempt count bounds this single request; the callback below retries again
            // if the request ends in failure.
            httpRequest.GetAuthenticationData(authenticationRequestData, HttpRequestBase.ServerGetAuthenticationDataMaxAttempts,
                (result) =>
                {
                    if (result.Success)
                    {
                        Log.Info(LogGroups.Networking, "Auth token retrieval success");

                        onSuccess?.Invoke();
                        
                        shouldConfigureAnalytics = true;

                        // DateTime.MinValue means no termination date was supplied. Any other
                        // value starts the countdown, which is skipped if a countdown is already
                        // pending.
                        if (httpRequest.GameVersionTerminationDateUtc() != DateTime.MinValue)
                            ConfigureCountdownTerminationIntervals(httpRequest.GameVersionTerminationDateUtc());
                    }
                    else
                    {
                        Log.Info(LogGroups.Networking, "Auth token retrieval failure");
                        
                        // Failure retries with the same id and callback, so attempts continue
                        // until one succeeds.
                        TryGetAuthenticationData(serverPlayerId, onSuccess);
                    }
                });
        }
        
        /// <summary>
        /// Drains all queued admin actions each frame. Types not matched below are dequeued and
        /// ignored.
        /// </summary>
        private void HandleAdminActions()
        {
            using (new ProfilingUtils.Sample("HandleAdminActions"))
            {
                IAdminAction adminAction = webSocket.CheckForAdminActions();
                while (adminAction != null)
                {
                    if (adminAction is BanAdminAction banAdminAction)
                    {
                        worldServer.AdminRemovePlayer(banAdminAction.PlayerId);
                    }
                    else if (adminAction is PlayerAbandonPartyAdminAction playerAbandonPartyAdminAction)
                    {
                        worldServer.AdminPlayerAbandonParty(playerAbandonPartyAdminAction.PartyId, playerAbandonPartyAdminAction.PlayerId);
                    }
                    else if (adminAction is NewBuildAdminAction newBuildAdminAction)
                    {
                        // Only an announcement naming this server's own version starts the
                        // countdown; builds for other versions are ignored.
                        if (newBuildAdminAction.BuildNumber == versionNumber)
                            ConfigureCountdownTerminationIntervals(newBuildAdminAction.TerminationDateTime);
                    }
                    else if (adminAction is GameOfflineAdminAction)
                    {
                        worldServer.AdminOfflineRemoveAllPlayers();
                    }
                    
                    adminAction = webSocket.CheckForAdminActions();
                }
            }
        }

        /// <summary>
        /// Fills the warning list from a UTC termination time, unless warnings are already pending.
        /// Once the list has been fully consumed it is empty again, so a later call could configure
        /// a new countdown.
        /// </summary>
        private void ConfigureCountdownTerminationIntervals(DateTime terminationDateTimeUtc)
        {
            if (countdownTerminationIntervals.Count > 0)
            {
                Log.Info(LogGroups.Gameflow, $"Server is skipping termination interval configuration because it has already been configured: {string.Join(",", countdownTerminationIntervals)}");
                return;
            }
            
            // Marks the time as UTC, so the offset built from it converts to the correct Unix
            // seconds.
            var terminationDateTime = DateTime.SpecifyKind(terminationDateTimeUtc, DateTimeKind.Utc);
            
            var terminationAtDateTimeOffset = new DateTimeOffset(terminationDateTime);

            // Negative when the time has already passed; then every threshold is skipped and
            // nothing is scheduled.
            var minutesUntilTermination = (terminationDateTimeUtc - LansaLix.ReplaySystem.SystemTime.DateTime.UtcNow).TotalMinutes;

            // Add termination intervals for thresholds that are less than the amount of minutes until termination
            // e.g. If server will be terminated in 30 minutes, add 30 min and all lower thresholds
            foreach (var threshold in countdownTerminationThresholdPresets)
            {
                if (minutesUntilTermination < threshold)
                    continue;
                
                // Each interval fires threshold minutes before termination. Example: with 12
                // minutes left, 60, 45, 30 and 15 are skipped and 10, 5, 4, 3, 2, 1 and 0 are
                // scheduled, earliest first because the presets descend.
                countdownTerminationIntervals.Add(new CountdownTerminationInterval(terminationAtDateTimeOffset.AddMinutes(-1 * threshold).ToUnixTimeSeconds(), threshold));
            }

            Log.Info(LogGroups.Gameflow, $"Server terminating at {terminationDateTimeUtc} configured to use countdown intervals: {string.Join(",", countdownTerminationIntervals)}");
        }

        /// <summary>
        /// Only the client the world reports as currently connecting advances. Its coroutine is
        /// created on first sight, with the paused flag reset, and then stepped once per Update.
        /// </summary>
        private void HandleConnectingClient()
        {
            using (new ProfilingUtils.Sample("HandleConnectingClient"))
            {
                ClientInfo currentConnectingClient = worldServer.GetCurrentConnectingClient();

                if (currentConnectingClient == null)
                    return;

                if (currentConnectingClient.connectingCoroutine == null)
                {
                    currentConnectingClient.connectingPaused = false;
                    currentConnectingClient.connectingCoroutine = new ManualCoroutine();
                    currentConnectingClient.connectingCoroutine.Start(ConnectClientOverMultipleFrames(currentConnectingClient));
                }
                
                currentConnectingClient.connectingCoroutine.Update();
            }
        }

        /// <summary>
        /// Joins one client over many Updates. It loads player data, character sheet and party,
        /// applies offline progress and any run save, increments the session count when online,
        /// adds the unit, and sends the world sync. Any failure ends the coroutine early, either
        /// after reporting a save error or with the player's record already gone.
        /// </summary>
        private IEnumerator ConnectClientOverMultipleFrames(ClientInfo clientInfo)
        {
            // The first step only returns, so real work starts on the next Update after the
            // coroutine is created.
            yield return null;
            
            Log.Info(LogGroups.Networking, $"Handling client props received for client: {clientInfo.clientId}, playerId: {clientInfo.playerId}");
            
            PlayerDataWrapper playerDataWrapper = null;
            {
                bool hasResult = false;
                // Callback pattern used throughout: the callback sets a local flag, and the
                // coroutine yields once per frame until the flag flips, so the result may arrive
                // on any later frame.
                worldServer.RequestPlayerData(clientInfo, (playerDataWrapperResult) =>
                {
                    hasResult = true;
                    playerDataWrapper = playerDataWrapperResult;
                });
                while (!hasResult)
                    yield return null;
            }

            // A null result ends the attempt; the assert checks that the player's record is
            // already gone by this point.
            if (playerDataWrapper == null)
            {
                Log.Assert(LogGroups.Networking, worldServer.GetClientInfoFromPlayerId(clientInfo.playerId) == null);
                yield break;
            }
            
            yield return null;

            CharacterSheetWrapper characterSheetWrapper = null;
            {
                bool hasResult = false;
                
                worldServer.RequestCharacterSheet(clientInfo, (characterSheetWrapperResult) =>
                {
                    hasResult = true;
                    characterSheetWrapper = characterSheetWrapperResult;
                });
                while (!hasResult)
                    yield return null;
            }

            if (characterSheetWrapper == null)
            {
                Log.Assert(LogGroups.Networking, worldServer.GetClientInfoFromPlayerId(clientInfo.playerId) == null);
                yield break;
            }

            yield return null;

            PartyWrapper partyWrapper = null;
            {
                bool hasResult = false;
                // The party is looked up by the id on the character sheet. A null party is not
                // rejected; it later counts as a party of one.
                worldServer.RequestPartyData(characterSheetWrapper.partyId, (partyWrapperResult) =>
                {
                    hasResult = true;
                    partyWrapper = partyWrapperResult;
                });
                while (!hasResult)
                    yield return null;
            }

            yield return null;

            bool shouldSendRenameCharacterMessage = false;

            // Offline progress is applied only when the client sent player save bytes. Bytes that
            // cannot be deserialized end the join with LoadPlayerSaveFailed.
            if (clientInfo.playerSaveFileBytes.Length > 0)
            {
                var playerSaveFile = PlayerSaveFile.Deserialize(clientInfo.playerSaveFileBytes);
                if (playerSaveFile == null)
                {
                    worldServer.SetSaveGameError(clientInfo, "Failed to load player save [DDI] " + clientInfo.playerId, DisconnectReason.LoadPlayerSaveFailed);

                    yield break;
                }
                
                playerSaveFile.DeserializeDetails();
                
                yield return null;
            
                // Returns whether offline progress altered the save; only then is the backend
                // asked to store the result.
                bool playerSaveChanged = worldServer.ApplyOfflineProgress(playerSaveFile, playerDataWrapper, characterSheetWrapper, clientInfo.clientTimeAdjustmentSecs);
                yield return null;
                
                if (playerSaveChanged)
                {
                    RequestResult? requestResult = null;
                    ApplyOfflineProgressWrapper applyOfflineProgressWrapper = null;
                    worldServer.BackendRequestApplyOfflineProgress(clientInfo, playerDataWrapper, characterSheetWrapper, (result, applyOfflineWrapper) =>
                    {
                        requestResult = result;
                        applyOfflineProgressWrapper = applyOfflineWrapper;
                    });
                    while (requestResult == null)
                        yield return null;

                    if (!requestResult.Value.Success)
                    {
                        Log.Assert(LogGroups.Networking, worldServer.GetClientInfoFromPlayerId(clientInfo.playerId) == null);
                        yield break;
                    }

                    // A returned identity replaces the sheet's identity. The client is told the
                    // new name only after it has received its world sync.
                    if (applyOfflineProgressWrapper != null && !string.IsNullOrEmpty(applyOfflineProgressWrapper.characterIdentityJson))
                    {
                        characterSheetWrapper.characterIdentityJson = applyOfflineProgressWrapper.characterIdentityJson;
                        characterSheetWrapper.CharacterIdentity = JsonSerializerShared.Deserialize<CharacterIdentityWrapper>(characterSheetWrapper.characterIdentityJson);
                        shouldSendRenameCharacterMessage = true;
                    }
                }
            }

            SendAppliedOfflineProgressMessage(clientInfo);

            // A run save is checked only on non-hub servers and only when the client sent bytes
            // for one. Otherwise the save-game branch below runs.
            if (!isHub && clientInfo.saveGameFileBytes.Length > 0)
            {
                SaveGameFile saveGameFile;
                try
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(clientInfo.saveGameFileBytes)))
                    {
                        saveGameFile = SaveGameFile.Deserialize(reader);
                        // The raw save bytes are no longer needed once deserialized; releasing them early reduces memory use.
                        clientInfo.saveGameFileBytes = Array.Empty<byte>();
                    }
                } catch (Exception e)
                {
                    worldServer.SetSaveGameError(clientInfo, "Failed to load run save game [DDI] " + clientInfo.playerId + ". " + e.Message, DisconnectReason.SaveGameError);
                    yield break;
                }
                yield return null;

                // verify save game is the correct ID
                int expectedSaveGameId = worldServer.GetSaveGameId();
                // The file must match the id the world expects; for example, a file for save 7 on
                // a world expecting 8 fails with SaveGameError.
                if (saveGameFile.Header.SaveGameId != expectedSaveGameId)
                {
                    worldServer.SetSaveGameError(clientInfo, $"Run save game ID mismatch [DDI] {clientInfo.playerId}, expected {expectedSaveGameId}, received {saveGameFile.Header.SaveGameId}", DisconnectReason.SaveGameError);
                    yield break;
                }

                // verify the save game version
                const int VersionCurrent = 10;
                // Only version 10 is accepted. Any other version, older or newer, fails as
                // SaveGameOldVersion.
                if (saveGameFile.Header.Version != VersionCurrent)
                {
                    worldServer.SetSaveGameError(clientInfo, $"Run save game version mismatch [DDI] {clientInfo.playerId}, save game version {saveGameFile.Header.Version}, current version {VersionCurrent}", DisconnectReason.SaveGameOldVersion);
                    yield break;
                }

                // Evaluates as (forceSaveGame and cheats enabled) or any offline mode; when true,
                // the stored salted hash is not compared.
                bool bypassSaveGameHash = clientInfo.forceSaveGame && CoreUtilShared.AreCheatsEnabled() || offlineType != OfflineType.None;
                {
                    const int secret = 12345;
                    const int calculatedHash = 0;

                    int verifyHash = bypassSaveGameHash ? calculatedHash : saveGameFile.WorldState.GetVerifyHash(
                        new VerifyHash(null, secret));

                    if (playerDataWrapper.saveGameSaltedHash != verifyHash && !bypassSaveGameHash)
                    {
                    
                        worldServer.SetSaveGameError(clientInfo, $"Run save game hash mismatch [DDI] {clientInfo.playerId}, {expectedSaveGameId}, expected {playerDataWrapper.saveGameSaltedHash}, calculated {verifyHash}", DisconnectReason.SaveGameHashMismatch);
                        yield break;
                    }
                }
                yield return null;

                // verify expected codepaths regarding sub-version handling
                if (saveGameFile.Header.SubVersion != 0)
                {
                    // Any non-zero sub-version is rejected here as SaveGameOldVersion.
                    worldServer.SetSaveGameError(clientInfo, $"Run save game sub-version handling code not written [DDI] {clientInfo.playerId}, save game sub-version {saveGameFile.Header.SubVersion}, current sub-version 0", DisconnectReason.SaveGameOldVersion);
                    yield break;
                }

                // put world state into effect
                DateTime lastTimestampUtc = DateTime.SpecifyKind(DateTime.Parse(saveGameFile.Header.TimeStamp), DateTimeKind.Utc);
                // The header timestamp is parsed and labeled UTC without conversion. The world
                // state, that time, the saving player's id and the party then take effect
                // together.
                worldServer.SetSaveGameWorldState(clientInfo, saveGameFile.WorldState, lastTimestampUtc, saveGameFile.Header.PlayerId, partyWrapper);
                yield return null;
                
                // Waits for the restored simulation to run before clearing daily challenge state.
                while (!worldServer.HasSaveGameSimulationStarted())
                    yield return null;
                
                worldServer.ClearDailyChallengePendingScoreIfNecessary();
            }
            else
            {
                // Without a run file but in a save-game world, the client is held paused until the
                // save simulation runs, then given a unit only if it has none yet.
                if (worldServer.IsFromASaveGame())
                {
                    while (!worldServer.HasSaveGameSimulationStarted())
                    {
                        clientInfo.connectingPaused = true;
                        yield return null;
                    }

                    clientInfo.connectingPaused = false;

                    if (clientInfo.entHandle.IsInvalid)
                    {
                        worldServer.SetupPlayerInSaveGame(clientInfo);
                    }
                }
                else
                {
                    // Outside save-game worlds, any stored save for this player is cleared.
                    worldServer.ClearSaveGame(clientInfo.playerId);
                }
            }

            // In offline modes, there is no need to communicate with the backend or do an analytics session increment.
            if (offlineType == OfflineType.None)
            {
                // Online only: as with the other backend calls, a failed increment ends the join,
                // and the player's record is asserted to be gone.
                RequestResult? requestResult = null;
                worldServer.BackendRequestIncrementSessionCount(clientInfo, (result) =>
                {
                    requestResult = result;
                });
                while (requestResult == null)
                    yield return null;

                if (!requestResult.Value.Success)
                {
                    Log.Assert(LogGroups.Networking, worldServer.GetClientInfoFromPlayerId(clientInfo.playerId) == null);
                    yield break;
                }
            }

            // A data-list lookup may load entries from the library. If the entry count grew, the
            // coroutine yields a frame, so loading and the steps that follow are not done in one
            // Update.
            int prevAssetLibraryEntryCount = assetLibrary.GetNumEntriesLoaded();
            var superlativeData = assetLibrary.GetDataList<SuperlativeData>();
            if (assetLibrary.GetNumEntriesLoaded() > prevAssetLibraryEntryCount)
            {
                yield return null;
            }

            prevAssetLibraryEntryCount = assetLibrary.GetNumEntriesLoaded();
            var chatData = assetLibrary.GetDataList<NpcDialogueEventData>();
            if (assetLibrary.GetNumEntriesLoaded() > prevAssetLibraryEntryCount)
            {
                yield return null;
            }

            // Times the synchronous span from global data through adding the unit.
            var stopWatch = Stopwatch.StartNew();

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // This sets the initial world sync but DOES NOT send it to the client.
            SetInitialWorldSync(clientInfo.playerId, clientInfo.clientId);
            // Size and position come from the party sorted by player id; a missing party gives
            // size 1 and index 0.
            GetPartySizeAndPlayerPartyMemberIndex(partyWrapper, clientInfo.playerId, out int partySize, out int partyMemberIndex);

            bool isNewUnit;
            // The unit must exist before NotifyOfNewClient, which asserts that the client has a
            // valid entity handle.
            worldServer.AddUnit(clientInfo, partySize, partyMemberIndex, globalGameData, out isNewUnit);
            NotifyOfNewClient(clientInfo.clientId);

            // A new unit gets a fresh character load, which is not expected in a save game. An
            // existing unit means the client is resuming, which is flagged on the world sync.
            if (isNewUnit)
            {
                Log.Assert(LogGroups.Networking, worldServer.GetSaveGameId() == 0, "Shouldn't be adding the player when loading a save game");

                // Send the character load message right after world sync - this is all included in the first set of messages sent to the client
                worldServer.LoadCharacter(clientInfo.clientId, characterSheetWrapper, playerDataWrapper);
            }
            else
            {
                worldServer.SetInitialWorldSyncIsResuming(true);
            }

            // Marked Connected before the snapshot is sent on the next step.
            clientInfo.state = ClientInfo.State.Connected;

            var millisecondsElapsed = stopWatch.ElapsedMilliseconds;
            Log.Info(LogGroups.Networking, string.Format("Time to add player {0} {1} ms", clientInfo.playerId, millisecondsElapsed));

            yield return null;

            // The snapshot built before AddUnit goes out one frame later, followed by any rename
            // caused by offline progress.
            SendInitialWorldSync(clientInfo.playerId, clientInfo.clientId);

            if (shouldSendRenameCharacterMessage)
                worldServer.RenameCharacterOnClient(clientInfo.playerId, characterSheetWrapper.CharacterIdentity.displayName);
        }

        /// <summary>
        /// Defaults to size 1 and index 0. Members are sorted by player id ignoring case, and the
        /// index is the player's position in that order. Example: members "b", "A", "c" and player
        /// "C" give "A", "b", "c", so size 3 and index 2. A player missing from the party keeps
        /// index 0.
        /// </summary>
        private static void GetPartySizeAndPlayerPartyMemberIndex(PartyWrapper partyWrapper, string playerId, out int partySize, out int partyMemberIndex)
        {
            using (new ProfilingUtils.Sample("GetPartySizeAndPlayerPartyMemberIndex"))
            {
                // default is a party of size 1, and playerPartyMemberIndex of 0
                partySize = 1;
                partyMemberIndex = 0;
                
                Log.Info(LogGroups.Networking, $"Getting party size and party member index from the party wrapper for player: {playerId}");
                
                PartyMember[] partyMemberArray = partyWrapper?.members;

                if (partyMemberArray != null)
                {
                    if (partyMemberArray.Length > 0)
                    {
                        // The pooled list is returned when the using block ends, so it must not be
                        // kept beyond it.
                        using (GenericPools.GetList(out var partyMemberList, partyMemberArray))
                        {
                            // sorted by assigned playerId order
                            partyMemberList.Sort((partyMemberA, partyMemberB) => string.Compare(partyMemberA.playerId, partyMemberB.playerId, StringComparison.InvariantCultureIgnoreCase));

                            partySize = partyMemberList.Count;

                            // if the player is in the party, the party member index is the index in the array of party members, otherwise log it and leave it at the default of 0
                            bool matchingPlayer = false;

                            for (int i = 0; i < partySize; i++)
                            {
                                if (string.Equals(partyMemberList[i].playerId, playerId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    partyMemberIndex = i;
                                    matchingPlayer = true;
                                    break;
                                }
                            }

                            if (matchingPlayer)
                            {
                                Log.Info(LogGroups.Networking, $"Party member index for playerId: {playerId} is index: {partyMemberIndex} out of count: {partySize}");
                            }
                            else
                            {
                                Log.Info(LogGroups.Networking, $"Was not able to find a party member matching the given playerId: {playerId} with party size: {partySize}");
                            }
                        }
                    }
                    else
                    {
                        Log.Info(LogGroups.Networking, "Was not able to get party size from the party wrapper, or the party was size zero");
                    }
                }
                else
                {
                    Log.Info(LogGroups.Networking, "Was not able to get party size from the party wrapper, or the party was size zero");
                }
            }
        }

        /// <summary>
        /// Drops the client at the transport with the given reason.
        /// </summary>
        public void RemoveClient(uint clientId, DisconnectReason reason)
        {
            using (new ProfilingUtils.Sample("HandleClientRemovals"))
            {
                networkServer.RemoveClient(clientId, reason);
            }
        }

        /// <summary>
        /// Sends every message the world has queued for a specific client, in queue order, until
        /// the queue is empty.
        /// </summary>
        private void HandleSpecialMessages()
        {
            using (new ProfilingUtils.Sample("HandleSpecialMessages"))
            {
                while (worldServer.HasNextSpecialMessage())
                {
                    var specialMessage = worldServer.ConsumeNextSpecialMessage();

                    var bytes = FlatBufferMessage.GetBytes(specialMessage.message);

                    networkServer.SendMessageToClient(bytes, specialMessage.clientId, true);
                }
            }
        }

        /// <summary>
        /// On the first Update in the Cycling state, starts a countdown to the world's shutdown
        /// time if it has one.
        /// </summary>
        private void HandleServerCycling()
        {
            using (new ProfilingUtils.Sample("HandleServerCycling"))
            {
                if (!serverCyclingConfigured && worldServer.GetWorldServerState() == WorldServer.WorldServerState.Cycling)
                {
                    serverCyclingConfigured = true;
                    
                    if (worldServer.TryGetShutdownDateTimeUtc(out var cyclingTerminationDateTimeUtc))
                        ConfigureCountdownTerminationIntervals(cyclingTerminationDateTimeUtc);
                }
            }
        }

        /// <summary>
        /// Restarts the one-hour countdown and logs the expected expiry in local time.
        /// </summary>
        private void StartAuthTokenRefreshTimer()
        {
            authTokenRefreshTimeer.Restart(authTokenRefreshDelaySeconds);
            Log.Info(LogGroups.Networking , $"Auth token refresh set for: {DateTimeOffset.Now.AddSeconds(authTokenRefreshDelaySeconds).DateTime}");
        }

        private bool HasAuthTokenRefreshTimerExpired()
        {
            return authTokenRefreshTimeer.IsExpired();
        }

        /// <summary>
        /// Checks only the head interval, so at most one warning goes out per Update even if
        /// several are overdue.
        /// </summary>
        private void HandleCountdownTerminationNotification()
        {
            using (new ProfilingUtils.Sample("HandleCountdownTerminationNotification"))
            {
                if (countdownTerminationIntervals.Count == 0)
                    return;
                
                // N.B. we do *not* use a TimeSpan comparison because we need the tolerance after a threshold is crossed to "not care" for comparison purposes
                if (countdownTerminationIntervals[0].unixTimeSeconds < LansaLix.ReplaySystem.SystemTime.DateTimeOffset.Now.ToUnixTimeSeconds())
                {
                    // Once the head's time has passed, a cycling world gets shutdown wording and
                    // any other state gets patch wording.
                    var termimationTimeMessage = worldServer.GetWorldServerState() == WorldServer.WorldServerState.Cycling
                        ? GetCountdownCyclingNotificationMessage(countdownTerminationIntervals[0].intervalMinutes)
                        : GetCountdownTerminationNotificationMessage(countdownTerminationIntervals[0].intervalMinutes);
                    
                    BroadcastToClients(termimationTimeMessage);

                    // After the 0-minute warning is removed the list is empty, which removes all
                    // players.
                    countdownTerminationIntervals.RemoveAt(0);

                    if (countdownTerminationIntervals.Count == 0)
                    {
                        worldServer.ShutdownRemoveAllPlayers();
                    }
                }
            }
        }

        /// <summary>
        /// Zero or fewer minutes gives the shortly text; a positive value is inserted as the minute
        /// count.
        /// </summary>
        private MsgLocalizedText GetCountdownCyclingNotificationMessage(int intervalMinutes)
        {
            return intervalMinutes <= 0
                ? MsgLocalizedText.Create(MsgLocKey.ServerShutdown_Shortly)
                : MsgLocalizedText.Create(MsgLocKey.ServerShutdown_Minutes, MsgLocArg.Mins, intervalMinutes);
        }
        
        /// <summary>
        /// Same rule as the cycling message, using the patch release keys.
        /// </summary>
        private MsgLocalizedText GetCountdownTerminationNotificationMessage(int intervalMinutes)
        {
            return intervalMinutes <= 0
                ? MsgLocalizedText.Create(MsgLocKey.PatchRelease_Shortly) 
                : MsgLocalizedText.Create(MsgLocKey.PatchRelease_Minutes, MsgLocArg.Mins, intervalMinutes);
        }

        /// <summary>
        /// Reports transport byte totals only; HTTP and websocket traffic is not included.
        /// </summary>
        public NetworkStats GetNetworkStats()
        {
            return new NetworkStats(networkServer.GetNumBytesSent(), networkServer.GetNumBytesReceived());
        }
    }
}
