/*
 * Accepts clients, runs their command frames through a fixed-rate simulation and sends each client
 * the resulting frames. DataReceived decodes and dispatches messages; command frames wait per
 * client in receivedCommandFrames until Update reaches their number, while non-scheduled client
 * commands and the server's own commands, backend replies included, wait for the next frame.
 * Update steps SimulateFrame, and QueueWorldStateFramePackages fills each client's send queue;
 * special messages wait in their own queue for the caller to drain. A client is admitted by
 * HandleClientProps, gets no packages until GetInitialWorldSync, and leaves through KickClient and
 * RemoveUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.ArtemisServer
{
    // The authoritative side of WorldClient: it owns the world state, takes the clients' command
    // frames, resolves them through the WorldEngine once per fixed frame and queues one world state
    // frame package per client and update, which Server sends.
    public sealed class WorldServer : IMaliciousBytesHandler
    {
        /// <summary>
        /// InitWorld moves the state to Running, and a termination request moves it to Cycling.
        /// Update moves it to ShuttingDown once any shutdown is requested and no client that is not
        /// dirty disconnected remains.
        /// </summary>
        public enum WorldServerState
        {
            Initializing,   // no game session yet, the world is not created
            Running,
            Cycling,        // still running, but the players are told the server will shut down
            ShuttingDown
        }

        /// <summary>
        /// A message for one client that travels outside the frame packages. QueueSpecialMessage
        /// adds it, and the owner drains the queue through HasNextSpecialMessage and
        /// ConsumeNextSpecialMessage.
        /// </summary>
        public struct SpecialMessage
        {
            public uint clientId;
            public IFlatBufferMessageData message;
        }

        /// <summary>
        /// The stage InitWorld starts on when the World parameter names the hub world and no stage
        /// override is given.
        /// </summary>
        private const string HubStageGuid = "r3xJS9yy";
        // frames kept so that a client's acknowledged frame can serve as the delta baseline
        private const int MaxWorldStateFrameHistory = 256;
        // a stalled update does not simulate more than this many frames at once
        private const int MaxSimFramesPerUpdate = 20;
        /// <summary>
        /// A client is kicked once it has bad-data errors in more than this many distinct sim
        /// frames; several errors within one frame count once.
        /// </summary>
        private const int MaxMaliciousByteErrors = 10;
        /// <summary>
        /// The countdown a termination request sets before the time reported by
        /// TryGetShutdownDateTimeUtc.
        /// </summary>
        private const int CyclingMinutes = 15;

        /// <summary>
        /// Every SimulateFrame call opens and closes a sim frame on this trace.
        /// </summary>
        public ServerTimingTrace ServerTimingTrace { get; } = new ServerTimingTrace(1000);

        private readonly IHttpRequest httpRequest;
        private readonly IHttpRequest httpRequestGameLiftBackend;
        private readonly IHttpRequest httpRequestPlayer;
        private readonly BackendPlayerService playerService;
        private readonly BackendPartyService partyService;
        private readonly BackendStoreService storeService;
        private readonly BackendChallengeService challengeService;
        private readonly BackendPlayerActivityService playerActivityService;
        private readonly IDeployServer deployServer;
        private readonly string versionNumber;
        private readonly string serverInstanceId;
        private readonly string serverInstanceRegion;
        private readonly string worldType;
        private readonly ServerConfig.ServerType serverType;
        private readonly OfflineType offlineType;
        private readonly AnalyticsIdentity.IReadonly analyticsIdentity;
        private readonly IServerCalledByWorldServer server;

        private AssetLibrary assetLibrary;
        private readonly WorldEngine worldEngine;
        private readonly WorldStateNavigation navigation;
        private WorldState worldState = new WorldState();
        private WorldServerState worldServerState = WorldServerState.Initializing;

        /// <summary>
        /// Every client the server knows, dirty disconnected ones included, whose slot and unit are
        /// kept for a reconnect. Clients stay in the order their props arrived, and the list is
        /// removed from only in RemoveUnit.
        /// </summary>
        private readonly List<ClientInfo> clients = new List<ClientInfo>();
        /// <summary>
        /// Per client, the command frames not yet simulated, keyed and sorted by frame number.
        /// HandleClientProps and AddUnit replace the map with an empty one, and RemoveUnit deletes
        /// it.
        /// </summary>
        private readonly Dictionary<ClientInfo, SortedDictionary<int, CommandFrame>> receivedCommandFrames = new Dictionary<ClientInfo, SortedDictionary<int, CommandFrame>>();
        /// <summary>
        /// Commands the server issues itself, such as spawns, renames, party updates and backend
        /// results. The next SimulateFrame puts them all into one server command frame and clears
        /// the list.
        /// </summary>
        private readonly List<WorldCommand> queuedServerWorldCommands = new List<WorldCommand>();
        // the clients' commands that are not tied to their frame run in the next server frame
        private readonly List<(ClientInfo clientInfo, WorldCommand worldCommand)> queuedClientNonScheduledWorldCommands = new List<(ClientInfo, WorldCommand)>();
        /// <summary>
        /// Oldest first. SimulateFrame appends to the end and drops the front past the cap, and
        /// FindWorldStateFrame searches from the newest end.
        /// </summary>
        private readonly List<WorldStateFrame> worldStateFrameHistory = new List<WorldStateFrame>();
        private readonly Queue<SpecialMessage> specialMessages = new Queue<SpecialMessage>();
        // connected clients get frame packages only once their initial world sync is taken
        private readonly HashSet<ClientInfo> clientsAwaitingInitialWorldSync = new HashSet<ClientInfo>();
        // what was last saved of each player's character, so that a save sends only what changed
        private readonly PlayerSaveEntries playerSaveEntries = new PlayerSaveEntries();

        /// <summary>
        /// The number of the last simulated frame. InitWorld resets it to 0 and SimulateFrame
        /// increments it before simulating, so the first frame is 1.
        /// </summary>
        private int currentSimFrame;
        /// <summary>
        /// Seconds accumulated toward the next fixed frame. Update adds dt and subtracts one step
        /// for each frame it simulates.
        /// </summary>
        private float timeSinceLastSimFrame;
        /// <summary>
        /// Increased once per package batch and stamped on every package of that batch; as a ushort
        /// it wraps to 0 after 65535.
        /// </summary>
        private ushort serverLatencyTrackingId;
        /// <summary>
        /// Set by the extra-bytes cheat for the whole server and read only through
        /// GetNumExtraBytesToSendCheat.
        /// </summary>
        private int numExtraBytesToSendCheat;
        /// <summary>
        /// The client charged by HandleMaliciousBytesError. It starts invalid and
        /// ClearMaliciousBytesHandlerClientToBlame resets it, and while it is invalid no client is
        /// found and nothing is counted.
        /// </summary>
        private uint maliciousBytesClientIdToBlame = ClientInfo.InvalidClientId;

        /// <summary>
        /// At most one pending sync, for the player in initialWorldSyncPlayerId.
        /// GetInitialWorldSync hands it out and clears it, and RemoveUnit drops it if that player
        /// leaves first.
        /// </summary>
        private InitialWorldSync initialWorldSync;
        private string initialWorldSyncPlayerId = "";
        private string initialWorldSyncClientIp = "";

        private GameParameter[] gameParameters = new GameParameter[0];
        private string partyId = "";
        /// <summary>
        /// The slot limit HandleClientProps compares with clients.Count. InitWorld reads it from
        /// the MaxPlayerCount parameter with 1 as the default.
        /// </summary>
        private int maxPlayerCount = 1;

        /// <summary>
        /// IsFromASaveGame compares this with SaveGameFile.InvalidSaveGameId. InitWorld reads it
        /// from the SaveGameId parameter, defaulting to 0.
        /// </summary>
        private int saveGameId;
        private string saveGamePlayerId = "";
        /// <summary>
        /// Set by SetSaveGameWorldState once the save's state is loaded. Update then sets
        /// saveGameSimulationStarted on its next call, so the two together tell loading apart from
        /// running.
        /// </summary>
        private bool initialSaveGameWorldGenerationSucceeded;
        private bool saveGameSimulationStarted;

        /// <summary>
        /// Stays None until RequestShutdown. Any other value makes Update shut the server down once
        /// GetConnectedClientCount reaches 0.
        /// </summary>
        private IDeployServer.ShutdownType shutdownType = IDeployServer.ShutdownType.None;
        /// <summary>
        /// DateTime.MinValue means no countdown; only a termination request sets a time here.
        /// </summary>
        private DateTime shutdownDateTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Builds the backend services over the given HTTP requesters, then the engine and its
        /// navigation, and registers itself as the handler for Log.MaliciousBytesError.
        /// BindAssetLibrary must run before InitWorld, which reads global game data from the
        /// library.
        /// </summary>
        public WorldServer(IHttpRequest setHttpRequest, IHttpRequest setHttpRequestGameLiftBackend, IHttpRequest setHttpRequestPlayer,
            BackendPartyService.OnSetPartyId onSetPartyId, IDeployServer setDeployServer, string setVersionNumber, string setServerInstanceId,
            string setServerInstanceRegion, string setWorldType, ServerConfig.ServerType setServerType, OfflineType setOfflineType,
            AnalyticsIdentity.IReadonly setAnalyticsIdentity, IServerCalledByWorldServer setServer)
        {
            httpRequest = setHttpRequest;
            httpRequestGameLiftBackend = setHttpRequestGameLiftBackend;
            httpRequestPlayer = setHttpRequestPlayer;
            playerService = new BackendPlayerService(httpRequestPlayer);
            partyService = new BackendPartyService(httpRequest, onSetPartyId);
            storeService = new BackendStoreService(httpRequestPlayer);
            challengeService = new BackendChallengeService(httpRequest);
            playerActivityService = new BackendPlayerActivityService(httpRequestGameLiftBackend);
            deployServer = setDeployServer;
            versionNumber = setVersionNumber;
            serverInstanceId = setServerInstanceId;
            // Null region and world type become empty strings, so later string comparisons and
            // logs never see null.
            serverInstanceRegion = setServerInstanceRegion ?? "";
            worldType = setWorldType ?? "";
            serverType = setServerType;
            offlineType = setOfflineType;
            analyticsIdentity = setAnalyticsIdentity;
            server = setServer;

            worldEngine = new WorldEngine(offlineType, analyticsIdentity);
            worldEngine.CommandFrameFixedUpdateRate = SimUpdateRate.UpdateRateFixed;
            navigation = WorldStateNavigation.CreateServerInstance();
            worldEngine.BindNavigation(navigation);

            Log.SetMaliciousBytesHandler(this);
        }

        /// <summary>
        /// The engine gets the same library, so validation here and resolution in the engine look
        /// up the same data.
        /// </summary>
        public void BindAssetLibrary(AssetLibrary bindAssetLibrary)
        {
            assetLibrary = bindAssetLibrary;
            worldEngine.BindAssetLibrary(bindAssetLibrary);
        }

        public WorldServerState GetWorldServerState()
        {
            return worldServerState;
        }

        public int GetCurrentSimFrameCounter()
        {
            return currentSimFrame;
        }

        public int GetNumExtraBytesToSendCheat()
        {
            return numExtraBytesToSendCheat;
        }

        // How long the server may wait on the network before the next sim frame is due (ms).
        public int FigureEnetWaitTime()
        {
            // Before InitWorld there is no frame to wait for, so the network is polled without
            // blocking.
            if (worldServerState == WorldServerState.Initializing)
            {
                return 0;
            }
            float timeToNextFrame = CommonLimits.SimUpdateRateFixed - timeSinceLastSimFrame;
            // Example: with a step of 0.05 s and 0.03 s accumulated, 0.02 s remain and the wait is
            // 20 ms. Once a frame is overdue, the negative value clamps to 0.
            return Math.Max(0, (int)(timeToNextFrame * 1000f));
        }

        //
        // World
        //

        public void InitWorld(GameParameter[] setGameParameters, string gameSessionData)
        {
            // Reads the session's parameters and picks the seed and stage. Unless a save game will
            // supply the world, it then generates the starting stage into a fresh WorldState. It
            // always ends with the frame counter at 0, an empty history and the Running state.
            using (new ProfilingUtils.Sample("WorldServer.InitWorld"))
            {
                gameParameters = setGameParameters;
                GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

                maxPlayerCount = gameParameters.GetParameter(GameParameterKey.MaxPlayerCount).GetValueAsInt(1);
                partyId = gameParameters.GetParameter(GameParameterKey.PartyId)?.GetValueAsString("") ?? "";
                saveGameId = gameParameters.GetParameter(GameParameterKey.SaveGameId)?.GetValueAsInt(0) ?? 0;
                saveGamePlayerId = gameParameters.GetParameter(GameParameterKey.SaveGamePlayerId)?.GetValueAsString("") ?? "";
                bool isRanked = gameParameters.GetParameter(GameParameterKey.IsRanked)?.GetValueAsBool(false) ?? false;
                bool isDailyChallenge = gameParameters.GetParameter(GameParameterKey.IsDailyChallenge)?.GetValueAsBool(false) ?? false;
                int challengeRating = gameParameters.GetParameter(GameParameterKey.ChallengeRating)?.GetValueAsInt(1) ?? 1;
                int tier = gameParameters.GetParameter(GameParameterKey.TierOverride)?.GetValueAsInt(0) ?? 0;
                string mutatorGuid = gameParameters.GetParameter(GameParameterKey.MutatorOverride)?.GetValueAsString("") ?? "";
                int seed = gameParameters.GetParameter(GameParameterKey.WorldSeedOverride)?.GetValueAsInt(0) ?? 0;
                // A seed of 0 is the default when no override is given, and it means pick one at
                // random. Next(1, int.MaxValue) never returns 0, so the chosen seed is never 0
                // again.
                if (seed == 0)
                {
                    seed = new System.Random().Next(1, int.MaxValue);
                }

                // The World parameter's raw value wins; without it the server's configured world
                // type is used.
                string world = gameParameters.GetParameter(GameParameterKey.World)?.value ?? worldType;
                string stageGuid = gameParameters.GetParameter(GameParameterKey.WorldStageOverride)?.GetValueAsString("") ?? "";
                // Without a stage override, the hub world (matched case-insensitively) starts on
                // HubStageGuid, and every other world starts on the first stage of the
                // world-generation run.
                if (string.IsNullOrEmpty(stageGuid))
                {
                    stageGuid = world.Equals(GameParameters.HubWorldParameter, StringComparison.OrdinalIgnoreCase)
                        ? HubStageGuid
                        : globalGameData.GetWorldGenFirstRunStage().Guid;
                }

                Log.Info(LogGroups.Networking, $"WorldServer.InitWorld (world: {world}, stage: {stageGuid}, maxPlayerCount: {maxPlayerCount}, partyId: {partyId}, saveGameId: {saveGameId}, seed: {seed})");

                // A new state, so the generation below does not build on a previously loaded
                // world.
                worldState = new WorldState();
                var worldStateChanges = new WorldStateChanges();
                WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
                worldGenerationDb.SetIsRanked(isRanked);
                worldGenerationDb.SetIsDailyChallenge(isDailyChallenge);

                // Party information is optional. Empty session data, an empty partyInformationJson
                // or a null result leaves world generation without it.
                var sessionDataWrapper = string.IsNullOrEmpty(gameSessionData) ? null : JsonSerializerShared.Deserialize<GameSessionDataWrapper>(gameSessionData);
                if (sessionDataWrapper != null && !string.IsNullOrEmpty(sessionDataWrapper.partyInformationJson))
                {
                    var partyInformation = JsonSerializerShared.Deserialize<WorldGenPartyInformation>(sessionDataWrapper.partyInformationJson);
                    if (partyInformation != null)
                    {
                        worldGenerationDb.SetPartyInformation(partyInformation);
                    }
                }

                // A save game brings its own world state when its first player connects.
                if (!IsFromASaveGame())
                {
                    // Resolved directly through the engine rather than in a command frame, because
                    // no frame exists yet at this point.
                    worldEngine.ResolveWorldCommand(new WorldCommandMaxPlayerCount(maxPlayerCount), worldState, worldStateChanges);
                    WorldGenerationHelper.ChangeStage(false, stageGuid, mutatorGuid, maxPlayerCount, challengeRating, seed, tier, false,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Frame numbering restarts here; the history is cleared so that no frame from
                // before can be found by an ack.
                currentSimFrame = 0;
                timeSinceLastSimFrame = 0f;
                worldStateFrameHistory.Clear();
                worldServerState = WorldServerState.Running;
            }
        }

        /// <summary>
        /// Does nothing before InitWorld. Afterwards it runs as many fixed frames as the
        /// accumulated time allows, up to MaxSimFramesPerUpdate, queues one package batch for all
        /// of them, and then checks for a pending shutdown.
        /// </summary>
        public void Update(float dt)
        {
            if (worldServerState == WorldServerState.Initializing)
            {
                return;
            }

            // The first Update after SetSaveGameWorldState marks the loaded save game's simulation
            // as started.
            if (IsFromASaveGame() && initialSaveGameWorldGenerationSucceeded && !saveGameSimulationStarted)
            {
                saveGameSimulationStarted = true;
            }

            using (new ProfilingUtils.Sample("WorldServer.Update"))
            {
                timeSinceLastSimFrame += dt;

                var framesThisUpdate = new List<WorldStateFrame>();
                int numSimFrames = 0;
                // Example with a 0.05 s step: 0.01 s carried plus dt 0.12 s makes 0.13 s. Two
                // frames run, and 0.03 s carries over to the next update.
                while (timeSinceLastSimFrame >= CommonLimits.SimUpdateRateFixed && numSimFrames < MaxSimFramesPerUpdate)
                {
                    timeSinceLastSimFrame -= CommonLimits.SimUpdateRateFixed;
                    framesThisUpdate.Add(SimulateFrame());
                    numSimFrames++;
                }

                // Reaching the cap resets the accumulator even when less than one step is left.
                // Time beyond the capped frames is dropped, not simulated later, so a long stall
                // puts the simulation behind real time instead of catching up in a burst.
                if (numSimFrames >= MaxSimFramesPerUpdate)
                {
                    Log.Warning(LogGroups.Networking, $"WorldServer fell behind, dropping {timeSinceLastSimFrame} seconds of simulation");
                    timeSinceLastSimFrame = 0f;
                }

                if (framesThisUpdate.Count > 0)
                {
                    // One call for all frames of this update, so each client gets at most one
                    // package per update.
                    QueueWorldStateFramePackages(framesThisUpdate);
                }
            }

            // GetConnectedClientCount also counts connecting clients, so a shutdown waits for them
            // as well. The state becomes ShuttingDown here, so deployServer.Shutdown runs only
            // once.
            if (shutdownType != IDeployServer.ShutdownType.None && worldServerState != WorldServerState.ShuttingDown && GetConnectedClientCount() == 0)
            {
                Log.Info(LogGroups.Networking, $"WorldServer shutting down ({shutdownType})");
                worldServerState = WorldServerState.ShuttingDown;
                deployServer.Shutdown();
            }
        }

        // One fixed frame: the server's own commands first, then each connected client's command
        // frame for this frame (a missing one when it did not arrive in time); the clients replay
        // the frames in the same order.
        private WorldStateFrame SimulateFrame()
        {
            ServerTimingTrace.BeginSimFrame();

            // The counter is incremented first, so every command frame and the WorldStateFrame
            // built below carry the new number.
            currentSimFrame++;
            var worldStateChanges = new WorldStateChanges();
            var commandFrames = new List<CommandFrame>();

            // Non-scheduled client commands are checked again against the current state, with any
            // bad data blamed on their sender. Those that pass join the server's commands for this
            // frame; commands of clients removed since they were queued are dropped.
            foreach (var (clientInfo, worldCommand) in queuedClientNonScheduledWorldCommands)
            {
                using (new SetMaliciousBytesHandlerClientToBlameInThisScope(this, clientInfo.clientId))
                {
                    if (clients.Contains(clientInfo) && WorldEngine.IsValidCommandFromClientPass2(worldCommand, worldEngine, worldState, assetLibrary))
                    {
                        queuedServerWorldCommands.Add(worldCommand);
                    }
                }
            }
            queuedClientNonScheduledWorldCommands.Clear();

            // A server command frame is built only when there are commands, so a quiet frame holds
            // only the clients' frames.
            if (queuedServerWorldCommands.Count > 0)
            {
                var serverCommandFrame = new CommandFrame(currentSimFrame, null);
                foreach (WorldCommand worldCommand in queuedServerWorldCommands)
                {
                    serverCommandFrame.AddServerWorldCommand(worldCommand);
                }
                queuedServerWorldCommands.Clear();

                worldEngine.ProcessCommandFrame(serverCommandFrame, worldState, EntityHandle.InvalidEntity, worldStateChanges, false, false, false, this);
                commandFrames.Add(serverCommandFrame);
            }

            // a copy: a client that sends bad commands may be removed while its frame resolves
            foreach (ClientInfo clientInfo in clients.ToArray())
            {
                // Clients that are dirty disconnected, still connecting, or without a unit add no
                // frame at all, not even a missing one.
                if (clientInfo.state != ClientInfo.State.Connected || clientInfo.entHandle.IsInvalid)
                {
                    continue;
                }

                // If nothing arrived for this frame number, TakeReceivedCommandFrame returns a
                // missing command frame, and that frame is resolved and recorded like a received
                // one.
                CommandFrame commandFrame = TakeReceivedCommandFrame(clientInfo, currentSimFrame);
                // The owner comes from the server's record of the client, not from the received
                // data, and RestrictNumberOfCommands runs before anything is resolved.
                commandFrame.SetCommandOwnerEntityHandle(clientInfo.entHandle);
                commandFrame.RestrictNumberOfCommands();

                using (new SetMaliciousBytesHandlerClientToBlameInThisScope(this, clientInfo.clientId))
                {
                    worldEngine.ProcessCommandFrame(commandFrame, worldState, clientInfo.entHandle, worldStateChanges, false, false, true, this);
                }
                commandFrames.Add(commandFrame);
            }

            // Taken after the server frame and every client frame have resolved, and stored in the
            // WorldStateFrame that goes to the clients.
            int verifyHash = worldState.GetVerifyHash(new VerifyHash(null, null));
            var worldStateFrame = new WorldStateFrame(currentSimFrame, commandFrames, verifyHash, null);

            worldStateFrameHistory.Add(worldStateFrame);
            // Only the newest MaxWorldStateFrameHistory frames stay; an ack older than those finds
            // nothing in FindWorldStateFrame.
            if (worldStateFrameHistory.Count > MaxWorldStateFrameHistory)
            {
                worldStateFrameHistory.RemoveAt(0);
            }

            ServerTimingTrace.EndSimFrame();
            return worldStateFrame;
        }

        /// <summary>
        /// Returns the client's frame numbered exactly frame, discards earlier ones still queued
        /// and leaves later ones in place. Example: with 8, 10 and 12 queued and 10 asked for, 8 is
        /// dropped, 10 is returned and 12 stays. Asked for 9 instead, 8 is dropped, and a missing
        /// frame is returned because 10 is later.
        /// </summary>
        private CommandFrame TakeReceivedCommandFrame(ClientInfo clientInfo, int frame)
        {
            if (receivedCommandFrames.TryGetValue(clientInfo, out var frames))
            {
                // frames for past frames came too late and are dropped
                while (frames.Count > 0)
                {
                    int firstFrame = GetFirstKey(frames);
                    if (firstFrame > frame)
                    {
                        break;
                    }
                    CommandFrame commandFrame = frames[firstFrame];
                    frames.Remove(firstFrame);
                    if (firstFrame == frame)
                    {
                        return commandFrame;
                    }
                }
            }
            return CommandFrame.CreateMissingCommandFrame(frame, true);
        }

        /// <summary>
        /// SortedDictionary enumerates keys in ascending order, so the first key is the smallest.
        /// The caller checks Count first and never relies on the -1 returned for an empty map.
        /// </summary>
        private static int GetFirstKey(SortedDictionary<int, CommandFrame> frames)
        {
            foreach (var keyValue in frames)
            {
                return keyValue.Key;
            }
            return -1;
        }

        // Each connected client gets one package per update holding every frame since its
        // initial world sync, delta coded against the last frame it acknowledged.
        private void QueueWorldStateFramePackages(List<WorldStateFrame> framesThisUpdate)
        {
            // One id per batch, shared by the packages of every client in this update.
            serverLatencyTrackingId++;
            foreach (ClientInfo clientInfo in clients)
            {
                // Skipped clients get no frames now. GetInitialWorldSync later moves their sent
                // marker to the sync frame, so only the frames after it follow.
                if (clientInfo.state != ClientInfo.State.Connected || clientInfo.entHandle.IsInvalid || clientsAwaitingInitialWorldSync.Contains(clientInfo))
                {
                    continue;
                }

                // The package reports how many of the client's frames the server is holding ahead
                // of simulation.
                int bufferSize = 0;
                if (receivedCommandFrames.TryGetValue(clientInfo, out var frames))
                {
                    bufferSize = frames.Count;
                }
                clientInfo.currentCommandFrameBufferSize = bufferSize;

                var package = new WorldStateFramePackage(clientInfo.entHandle, clientInfo.mostRecentReceivedCommandFrame, bufferSize);
                package.SetLatencyTrackingInfo(serverLatencyTrackingId, clientInfo.mostRecentClientLatencyTrackingId);
                foreach (WorldStateFrame worldStateFrame in framesThisUpdate)
                {
                    // The sent marker makes each frame go to a client at most once, including when
                    // AddUnit queues a package for a single frame in the middle of an update.
                    if (worldStateFrame.GetFrame() > clientInfo.mostRecentServerWorldStateFrameSentToClient)
                    {
                        package.AddWorldStateFrame(worldStateFrame);
                        clientInfo.mostRecentServerWorldStateFrameSentToClient = worldStateFrame.GetFrame();
                    }
                }

                // A package is queued only when it holds at least one frame.
                if (package.GetWorldStateFrames().Count > 0)
                {
                    clientInfo.worldStateFramePackagesToSend.Enqueue(package);
                }
            }
        }

        public void ReleaseExpiredWorldStateChangesFromPool()
        {
            worldEngine.WorldStateChangeFactory.ReleaseExpiredFromPool();
        }

        //
        // Clients
        //

        public IEnumerable<ClientInfo> GetConnectedClients()
        {
            // Yields lazily and only Connected clients, so clients must not change while the
            // result is being enumerated.
            foreach (ClientInfo clientInfo in clients)
            {
                if (clientInfo.state == ClientInfo.State.Connected)
                {
                    yield return clientInfo;
                }
            }
        }

        private int GetConnectedClientCount()
        {
            // Counts every client that is not dirty disconnected, connecting ones included; Update
            // uses it to hold a shutdown until all of them have gone.
            int count = 0;
            foreach (ClientInfo clientInfo in clients)
            {
                if (clientInfo.state != ClientInfo.State.DirtyDisconnected)
                {
                    count++;
                }
            }
            return count;
        }

        public ClientInfo GetClientInfoFromClientId(uint clientId, ClientInfo.StateFlag stateFlags = ClientInfo.StateFlag.Connecting | ClientInfo.StateFlag.Connected)
        {
            // The invalid id never matches. Dirty disconnected clients carry that id, so they
            // cannot be found by id at all.
            if (clientId == ClientInfo.InvalidClientId)
            {
                return null;
            }
            foreach (ClientInfo clientInfo in clients)
            {
                // Relies on StateFlag bit n standing for State n: a client matches when its id
                // matches and its state's bit is set in stateFlags. With the default Connecting |
                // Connected, a DirtyDisconnected client is not found.
                if (clientInfo.clientId == clientId && (stateFlags & (ClientInfo.StateFlag)(1 << (int)clientInfo.state)) != 0)
                {
                    return clientInfo;
                }
            }
            return null;
        }

        public ClientInfo GetClientInfoFromPlayerId(string playerId)
        {
            // Matched case-insensitively and regardless of state, so dirty disconnected clients
            // are found too; HandleClientProps uses this to recognise a reconnect.
            foreach (ClientInfo clientInfo in clients)
            {
                if (clientInfo.playerId.Equals(playerId, StringComparison.OrdinalIgnoreCase))
                {
                    return clientInfo;
                }
            }
            return null;
        }

        // Clients are connected one at a time, in the order their props arrived.
        public ClientInfo GetCurrentConnectingClient()
        {
            // The first connecting client in list order, or null when none is connecting.
            foreach (ClientInfo clientInfo in clients)
            {
                if (clientInfo.IsConnecting())
                {
                    return clientInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes one datagram and dispatches it by message type. A datagram that fails to decode
        /// is charged to its sender as bad data and otherwise ignored.
        /// </summary>
        public void DataReceived(byte[] data, uint clientId)
        {
            FlatBufferMessage flatMessage;
            try
            {
                flatMessage = UdpMessage.DeserializeFromBinary(data);
            }
            catch (Exception e)
            {
                using (new SetMaliciousBytesHandlerClientToBlameInThisScope(this, clientId))
                {
                    Log.MaliciousBytesError(LogType.Error, $"Failed to read a message from client {clientId} [DDI] {e.Message}");
                }
                return;
            }

            switch (flatMessage.message.Type)
            {
                case FbMessageType.FbClientProps:
                    HandleClientProps(flatMessage.message.AsFbClientProps(), clientId);
                    break;
                case FbMessageType.FbCommandFramePackageMinimized:
                    // This message is taken as its already unpacked object rather than through an
                    // accessor, and a wrong type reaches the handler as null.
                    HandleCommandFramePackage(flatMessage.message.Value as CommandFramePackageMinimized, clientId);
                    break;
                case FbMessageType.FbClientMessageDesync:
                    HandleDesync(flatMessage.message.AsFbClientMessageDesync(), clientId);
                    break;
                case FbMessageType.FbClientMessageCheat:
                    HandleCheat(flatMessage.message.AsFbClientMessageCheat(), clientId);
                    break;
                case FbMessageType.FbClientMessageKickPartyMember:
                    HandleKickPartyMember(flatMessage.message.AsFbClientMessageKickPartyMember(), clientId);
                    break;
                case FbMessageType.FbClientMessageRefreshPartyMembership:
                    HandleRefreshPartyMembership(flatMessage.message.AsFbClientMessageRefreshPartyMembership(), clientId);
                    break;
                case FbMessageType.FbClientMessageRefreshCosmeticsOwned:
                    HandleRefreshCosmeticsOwned(flatMessage.message.AsFbClientMessageRefreshCosmeticsOwned(), clientId);
                    break;
                case FbMessageType.FbClientMessageSetLatestSaveGame:
                    HandleSetLatestSaveGame(flatMessage.message.AsFbClientMessageSetLatestSaveGame(), clientId);
                    break;
                case FbMessageType.FbClientMessageRequestFullSave:
                    HandleRequestFullSave(flatMessage.message.AsFbClientMessageRequestFullSave(), clientId);
                    break;
                case FbMessageType.FbClientRttPing:
                    // the transport measures the round trip; nothing to answer
                    break;
                default:
                    Log.Info(LogGroups.Networking, $"WorldServer ignores message {flatMessage.message.Type} from client {clientId}");
                    break;
            }
        }

        /// <summary>
        /// Refuses a client while the server is initializing or shutting down, on a version
        /// mismatch, or when the player or session id is missing. Otherwise it takes over a dirty
        /// disconnected record of the same player, replaces a live one, or adds a new client if a
        /// slot is free. In each of those cases the client is left waiting for its initial world
        /// sync.
        /// </summary>
        private void HandleClientProps(ClientProps clientProps, uint clientId)
        {
            if (clientProps == null)
            {
                return;
            }

            Log.Info(LogGroups.Networking, $"WorldServer received client props (clientId: {clientId}, playerId: {clientProps.GetPlayerId()}, playerSessionId: {clientProps.GetPlayerSessionId()})");

            if (worldServerState == WorldServerState.Initializing || worldServerState == WorldServerState.ShuttingDown)
            {
                server.RemoveClient(clientId, DisconnectReason.NotAccepted);
                return;
            }

            // Only cloud servers check the version; other server types accept any client version.
            if (!string.Equals(clientProps.GetClientVersion(), versionNumber, StringComparison.OrdinalIgnoreCase) && serverType == ServerConfig.ServerType.Cloud)
            {
                Log.Warning(LogGroups.Networking, $"Client version {clientProps.GetClientVersion()} does not match server version {versionNumber}");
                server.RemoveClient(clientId, DisconnectReason.VersionMismatch);
                return;
            }

            if (string.IsNullOrEmpty(clientProps.GetPlayerId()) || string.IsNullOrEmpty(clientProps.GetPlayerSessionId()))
            {
                server.RemoveClient(clientId, DisconnectReason.NotAccepted);
                return;
            }

            // Positive when the client's clock is behind the server's. Example: server time 1000 s
            // and client time 990 s give an adjustment of 10.
            long clientTimeAdjustmentSecs = LansaLix.ReplaySystem.SystemTime.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - clientProps.GetClientTimeUtcSecs();

            ClientInfo clientInfo = GetClientInfoFromPlayerId(clientProps.GetPlayerId());
            if (clientInfo != null)
            {
                if (clientInfo.state != ClientInfo.State.DirtyDisconnected)
                {
                    // the same player joined again from a new connection; the old one goes
                    KickClient(clientInfo, DisconnectReason.Kick);
                    clientInfo = null;
                }
                else
                {
                    // The reconnecting client takes over the old record, unit and slot, with its
                    // new connection id and the save bytes it just sent.
                    clientInfo.ResetForReconnect(clientId, clientTimeAdjustmentSecs);
                    clientInfo.saveGameFileBytes = clientProps.GetSaveGameFileBytes();
                    clientInfo.playerSaveFileBytes = clientProps.GetPlayerSaveFileBytes();
                    clientInfo.forceSaveGame = clientProps.IsForceSaveGame();
                }
            }

            if (clientInfo == null)
            {
                // a dirty disconnected player keeps its slot
                if (clients.Count >= maxPlayerCount)
                {
                    Log.Warning(LogGroups.Networking, $"WorldServer is full ({maxPlayerCount}), refusing player {clientProps.GetPlayerId()}");
                    server.RemoveClient(clientId, DisconnectReason.NotAccepted);
                    return;
                }

                clientInfo = new ClientInfo(clientId, clientProps.GetPlayerSessionId(), clientProps.GetPlayerId(), clientProps.GetCharacterId(),
                    clientProps.GetCharacterDisplayName(), clientProps.GetPlayerDisplayName(), clientProps.GetSaveGameFileBytes(), clientProps.IsForceSaveGame(),
                    clientProps.GetPlayerSaveFileBytes(), clientTimeAdjustmentSecs);
                clients.Add(clientInfo);
            }

            // The input base and the received-frame mark start over, so the first package expands
            // against no earlier input, and any frame number above 0 is accepted.
            clientInfo.mostRecentReceivedInputState = InputStateAtFrame.Invalid;
            clientInfo.mostRecentReceivedCommandFrame = 0;
            receivedCommandFrames[clientInfo] = new SortedDictionary<int, CommandFrame>();
            // No packages go to this client until GetInitialWorldSync removes this mark.
            clientsAwaitingInitialWorldSync.Add(clientInfo);

            // A session the deploy server refuses is removed at once, record included, since
            // KickClient allows no reconnect.
            if (!deployServer.AcceptPlayer(clientInfo.playerSessionId))
            {
                Log.Warning(LogGroups.Networking, $"Player session {clientInfo.playerSessionId} was not accepted");
                KickClient(clientInfo, DisconnectReason.NotAccepted);
            }
        }

        /// <summary>
        /// Only connected clients with a unit are handled. Their frames are stored by number for
        /// SimulateFrame, their non-scheduled commands are moved to the next server frame, and
        /// their ack and latency data are updated.
        /// </summary>
        private void HandleCommandFramePackage(CommandFramePackageMinimized minimized, uint clientId)
        {
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId, ClientInfo.StateFlag.Connected);
            if (minimized == null || clientInfo == null || clientInfo.entHandle.IsInvalid)
            {
                return;
            }

            CommandFramePackage package;
            using (new SetMaliciousBytesHandlerClientToBlameInThisScope(this, clientId))
            {
                // Minimized frames are expanded against the last input state received from this
                // client. If the conversion fails, the whole package is dropped and the failure is
                // blamed on the client.
                if (!CommandFramePackage.TryToConvertFromMinimized(minimized, clientInfo.mostRecentReceivedInputState ?? InputStateAtFrame.Invalid, out package))
                {
                    return;
                }
            }
            package.SetPlayerEntHandle(clientInfo.entHandle);

            clientInfo.lastInputTime = UnityEngine.Time.realtimeSinceStartup;
            clientInfo.timeLastReceivedCommandFrameSecs = UnityEngine.Time.realtimeSinceStartup;
            clientInfo.mostRecentClientLatencyTrackingId = package.GetClientLatencyTrackingId();

            int ack = package.GetMostRecentServerWorldStateFrameAckByClient();
            // The ack only moves forward, so a late package carrying an older ack changes nothing.
            // The matching frame comes from the history and is null once it has fallen out of it.
            if (ack > clientInfo.mostRecentServerWorldStateFrameAckByClient)
            {
                clientInfo.mostRecentServerWorldStateFrameAckByClient = ack;
                clientInfo.mostRecentWorldStateFrameAckByClient = FindWorldStateFrame(ack);
            }

            var frames = receivedCommandFrames[clientInfo];
            foreach (CommandFrame commandFrame in package.GetCommandFrames())
            {
                int frame = commandFrame.GetFrame();
                // Each frame number is taken once, in increasing order. A resent or reordered
                // frame at or below the newest received number is skipped along with its commands.
                if (frame <= clientInfo.mostRecentReceivedCommandFrame)
                {
                    continue;
                }

                clientInfo.mostRecentReceivedCommandFrame = frame;
                // The newest valid input state becomes the base for expanding the next package.
                if (commandFrame.IsInputStateValid() && commandFrame.GetInputState() != null)
                {
                    clientInfo.mostRecentReceivedInputState = new InputStateAtFrame(frame, commandFrame.GetInputState());
                }

                using (GenericPools.GetList(out List<WorldCommand> nonScheduledWorldCommands))
                {
                    using (new SetMaliciousBytesHandlerClientToBlameInThisScope(this, clientId))
                    {
                        // Non-scheduled commands are taken out of the frame here, so they run
                        // once, in the next server frame, whether or not the frame itself arrives
                        // in time.
                        commandFrame.RemoveNonScheduledWorldCommands(clientInfo.entHandle, nonScheduledWorldCommands);
                    }
                    foreach (WorldCommand worldCommand in nonScheduledWorldCommands)
                    {
                        queuedClientNonScheduledWorldCommands.Add((clientInfo, worldCommand));
                    }
                }

                // frames the server already simulated came too late
                if (frame > currentSimFrame)
                {
                    // Example: with currentSimFrame at 40, frame 41 is stored and frame 40 is not,
                    // but frame 40's non-scheduled commands were already queued above.
                    frames[frame] = commandFrame;
                }
            }
        }

        private WorldStateFrame FindWorldStateFrame(int frame)
        {
            // Searches from the newest frame and returns null when frame is not in the history.
            for (int i = worldStateFrameHistory.Count - 1; i >= 0; --i)
            {
                if (worldStateFrameHistory[i].GetFrame() == frame)
                {
                    return worldStateFrameHistory[i];
                }
            }
            return null;
        }

        private void HandleDesync(ClientMessageDesync desync, uint clientId)
        {
            // Records the client's desync frame, logs it, and replies with a report comparing the
            // server's state with the state the client sent.
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (desync == null || clientInfo == null)
            {
                return;
            }
            clientInfo.desyncCommandFrame = desync.GetFrameDesync();
            Log.Error(LogGroups.Networking, $"Client {clientInfo.playerId} desynced at frame {desync.GetFrameDesync()}, expected hash {desync.GetExpectedVerifyHash()} [DDI]");

            // The report traces where the client's world state first differs from the server's.
            string title = $"Desync of {clientInfo.playerId} at frame {desync.GetFrameDesync()}, server world state at frame {currentSimFrame}";
            // The comparison uses the server's state as it is now, which may be several frames
            // past the desync frame; the title records both numbers.
            bool isEqual = VerifyDebug.TestWorldStatesEqual(worldState, desync.GetWorldStateDesync(), false, true, out string desyncReport, title);
            QueueSpecialMessage(clientId, new ServerMessage(new ServerMessageDesyncReply(desync.GetFrameDesync(), isEqual ? title + ": no difference" : desyncReport)));
        }

        private void HandleCheat(ClientMessageCheat cheat, uint clientId)
        {
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (cheat == null || clientInfo == null)
            {
                return;
            }
            // With cheats disabled, a cheat message counts as bad data from its sender.
            if (!CoreUtilShared.AreCheatsEnabled())
            {
                Log.MaliciousBytesError(LogType.Error, $"Cheat message sent but cheats aren't enabled [DDI] {clientInfo.playerId}");
                return;
            }

            switch (cheat.GetClientMessageCheatType())
            {
                case FbClientMessageCheatType.FbClientMessageCheatSendExtraBytes:
                    // This value applies to the whole server, not only to the client that sent the
                    // cheat.
                    numExtraBytesToSendCheat = cheat.GetCheat<ClientMessageCheatSendExtraBytes>().numExtraBytes;
                    break;
                case FbClientMessageCheatType.FbClientMessageCheatServerHealthRequest:
                    clientInfo.reportServerHealth = true;
                    // The reply holds how many frames the simulation is ahead of the newest
                    // command frame received from this client.
                    QueueSpecialMessage(clientId, new ServerMessage(new ServerMessageHealthReply(currentSimFrame - clientInfo.mostRecentReceivedCommandFrame)));
                    break;
                case FbClientMessageCheatType.FbClientMessageCheatError:
                    if (cheat.GetCheat<ClientMessageCheatError>().causeException)
                    {
                        // The exception leaves DataReceived and goes up to its caller.
                        throw new Exception("ClientMessageCheatError");
                    }
                    Log.Error(LogGroups.Networking, $"ClientMessageCheatError from {clientInfo.playerId}");
                    break;
                default:
                    Log.Info(LogGroups.Networking, $"WorldServer ignores cheat {cheat.GetClientMessageCheatType()}");
                    break;
            }
        }

        private void HandleKickPartyMember(ClientMessageKickPartyMember kick, uint clientId)
        {
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            // Only the party leader named in the message may send it, and the check compares the
            // sender's player id with that name.
            if (kick == null || clientInfo == null || !clientInfo.playerId.Equals(kick.GetPartyLeaderPlayerId(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string playerIdToKick = kick.GetPlayerIdToKick();
            partyService.KickPartyMember(new BackendPartyService.KickPartyMemberRequestData
            {
                partyId = kick.GetPartyId(),
                partyLeaderPlayerId = kick.GetPartyLeaderPlayerId(),
                playerId = playerIdToKick
            }, (result, party) =>
            {
                // The backend performs the kick. Only after it succeeds is the kicked player told,
                // and only if that player is on this server with a live connection.
                if (!result.Success)
                {
                    return;
                }
                ClientInfo kickedClientInfo = GetClientInfoFromPlayerId(playerIdToKick);
                if (kickedClientInfo != null && kickedClientInfo.clientId != ClientInfo.InvalidClientId)
                {
                    QueueSpecialMessage(kickedClientInfo.clientId, new ServerMessage(new ServerMessageKickPartyMember(playerIdToKick)));
                }
            });
        }

        private void HandleRefreshPartyMembership(ClientMessageRefreshPartyMembership refresh, uint clientId)
        {
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (refresh == null || clientInfo == null)
            {
                return;
            }
            RequestPartyData(refresh.GetPartyId(), party =>
            {
                if (party != null && clientInfo.entHandle.IsValid)
                {
                    // The comparison is ordered, so the same players in a different order also
                    // count as a change and trigger refreshes.
                    bool membersChanged = !worldState.GetUnitCombatDB().GetPartyMembers(clientInfo.entHandle).SequenceEqual(party.members.Select(member => member.playerId));
                    QueueSetPlayerParty(clientInfo.entHandle, party);
                    // when the membership changed, the party's other players on this server read the party again
                    foreach (PartyMember member in party.members)
                    {
                        ClientInfo memberClientInfo = GetClientInfoFromPlayerId(member.playerId);
                        if (membersChanged && memberClientInfo != null && memberClientInfo != clientInfo)
                        {
                            QueueSpecialMessage(memberClientInfo.clientId, new ServerMessage(new ServerMessagePartyRefresh()));
                        }
                    }
                }
            });
        }

        // The cosmetics owned are read again from the character sheet, after a purchase or a reward; the
        // pending season reward the message names is granted by the backend first, then acknowledged (or failed).
        private void HandleRefreshCosmeticsOwned(ClientMessageRefreshCosmeticsOwned refresh, uint clientId)
        {
            // Ignored unless the message names the sender's own player id.
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (refresh == null || clientInfo == null || !clientInfo.playerId.Equals(refresh.GetPlayerId(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The pending reward is matched by its data guid. With no match, or when no grant
            // request can be built, the cosmetics are simply read again.
            var pendingReward = worldState.GetSeasonDBRo().GetPendingSeasonRewards(clientInfo.entHandle).FirstOrDefault(reward => reward.GetSeasonRewardDataGuid() == refresh.GetSeasonRewardDataId());
            if (pendingReward != null && SeasonHelper.TryConstructGrantSeasonItemRequestForPendingReward(clientInfo.playerId, pendingReward, assetLibrary, out BackendStoreService.GrantItemsRequest grantRequest))
            {
                string seasonRewardDataGuid = pendingReward.GetSeasonRewardDataGuid();
                storeService.GrantRewards(grantRequest, result =>
                {
                    // The callback can run after the client has left, so the world command is
                    // queued only while the client is still listed and has a unit. The cosmetics
                    // refresh runs either way and checks again itself.
                    if (clientInfo.entHandle.IsValid && clients.Contains(clientInfo))
                    {
                        QueueServerWorldCommand(result.Success
                            ? new WorldCommandAcknowledgeSeasonReward(clientInfo.entHandle, grantRequest.grantId, seasonRewardDataGuid)
                            : new WorldCommandPendingSeasonRewardGrantFailed(clientInfo.entHandle, grantRequest.grantId));
                    }
                    RefreshCosmeticsOwned(clientInfo);
                });
                return;
            }
            RefreshCosmeticsOwned(clientInfo);
        }

        private void RefreshCosmeticsOwned(ClientInfo clientInfo)
        {
            playerService.GetCharacterSheet(new BackendPlayerService.PlayerRequestData
            {
                playerId = clientInfo.playerId,
                characterId = clientInfo.characterId
            }, (result, characterSheetWrapper, reason) =>
            {
                // A result is applied only while the client is still listed with a unit, and a
                // null cosmetic list loads as an empty one.
                if (result.Success && characterSheetWrapper != null && clientInfo.entHandle.IsValid && clients.Contains(clientInfo))
                {
                    QueueServerWorldCommand(new WorldCommandLoadCosmeticsOwned(clientInfo.entHandle, characterSheetWrapper.cosmeticItemIds ?? Array.Empty<string>()));
                }
            });
        }

        private void HandleSetLatestSaveGame(ClientMessageSetLatestSaveGame setLatestSaveGame, uint clientId)
        {
            // Stores the id and hash of the client's newest save game with the backend, then
            // replies with the id and either an empty string or the error key.
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (setLatestSaveGame == null || clientInfo == null)
            {
                return;
            }
            int latestSaveGameId = setLatestSaveGame.GetSaveGameId();
            playerService.SetPlayerSaveGame(new BackendPlayerService.PlayerSaveGameRequestData
            {
                playerId = clientInfo.playerId,
                saveGameId = latestSaveGameId,
                saveGameSaltedHash = setLatestSaveGame.GetSaveGameHash()
            }, result =>
            {
                // Set after any reply, failed or successful.
                clientInfo.hasSavedFirstSaveGame = true;
                QueueSpecialMessage(clientInfo.clientId, new ServerMessage(new ServerMessageSetLatestSaveGameReply(latestSaveGameId, result.Success ? "" : result.Error.ErrorKey)));
            });
        }

        // A client leaving the world asks for its character to be saved first: the save is made
        // from this world state (all of it the first time), then the client is told the result.
        private async void HandleRequestFullSave(ClientMessageRequestFullSave requestFullSave, uint clientId)
        {
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId, ClientInfo.StateFlag.Connected);
            if (requestFullSave == null || clientInfo == null || clientInfo.entHandle.IsInvalid || !clientInfo.playerId.Equals(requestFullSave.GetPlayerId(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The reply is queued once the save completes, using whatever connection id the record
            // holds by then; QueueSpecialMessage drops it if that id is invalid.
            bool success = await SaveCharacter(clientInfo);
            QueueSpecialMessage(clientInfo.clientId, new ServerMessage(new ServerMessageAcknowledgeFullSave(success)));
        }

        // The character's parts that changed since its last save (all of them the first time) go to the backend.
        private async Task<bool> SaveCharacter(ClientInfo clientInfo)
        {
            // The entry is keyed by player id and kept until RemoveUnit removes it, so a dirty
            // disconnect and reconnect keeps the saved hashes. Clearing every hash of a new entry
            // makes all components count as changed.
            if (!playerSaveEntries.GetEntries().ContainsKey(clientInfo.playerId))
            {
                PlayerSaveHashes playerSaveHashes = PlayerSaveHashes.CreateEmpty(clientInfo.entHandle);
                playerSaveHashes.ClearSaveHashes(SaveComponentHelper.saveComponentsAll);
                playerSaveEntries.AddEntry(clientInfo.playerId, clientInfo.characterId, playerSaveHashes);
            }

            bool success = await CreatePlayerSaveDataHelper.SaveCharacterSheet(playerSaveEntries.GetEntries()[clientInfo.playerId], playerService, worldState, assetLibrary);
            Log.Info(LogGroups.Save, $"WorldServer saved the character of {clientInfo.playerId} (success: {success})");
            return success;
        }

        //
        // Units
        //

        // Adds the client's player unit through a server command frame simulated right away, so
        // every client replays the spawn; a reconnecting player keeps the unit it had.
        public void AddUnit(ClientInfo clientInfo, int partySize, int partyMemberIndex, GlobalGameData globalGameData, out bool isNewUnit)
        {
            // A unit already held by this player id, after a dirty disconnect or from a loaded
            // save, is resumed with a suspend command set to false instead of spawning another.
            EntityHandle existingUnit = worldState.GetUnitCombatDBRo().GetEntityHandleByPlayerId(clientInfo.playerId);
            if (existingUnit.IsValid)
            {
                isNewUnit = false;
                clientInfo.entHandle = existingUnit;
                QueueServerWorldCommand(new WorldCommandSuspendUnit(existingUnit, false));
            }
            else
            {
                isNewUnit = true;
                FixVec2 spawnPosition = worldState.GetWorldGenerationDBRo().GetSpawnPosition();
                // Each party member gets its own offset from the world's spawn position when the
                // party spawn data has one for this party size and index.
                if (globalGameData.PartySpawnPositionsData.TryGetPartyUnitSpawnPositionOffset(partySize, partyMemberIndex, out FixVec2 partySpawnPositionOffset))
                {
                    spawnPosition += partySpawnPositionOffset;
                }

                // The spawn command does not return the new unit's handle, so the unit is found
                // after the frame as the first active Unit entity that was not there before.
                var unitsBefore = new HashSet<EntityHandle>(worldState.GetEntityDBRo().GetActiveEntities());
                QueueServerWorldCommand(new WorldCommandSpawnUnit(spawnPosition, spawnPosition, Fix.Zero, Team.Friendly, false,
                    globalGameData.GetPlayerUnitData().Guid, false, false));
                // Simulating here advances currentSimFrame outside Update and queues that frame
                // for every connected client immediately.
                QueueWorldStateFramePackages(new List<WorldStateFrame> { SimulateFrame() });

                foreach (EntityHandle entHandle in worldState.GetEntityDBRo().GetActiveEntities())
                {
                    if (!unitsBefore.Contains(entHandle) && worldState.GetEntityDBRo().GetEntityType(entHandle) == EntityType.Unit)
                    {
                        clientInfo.entHandle = entHandle;
                        break;
                    }
                }
            }

            // Frames this client queued before its unit existed are discarded.
            receivedCommandFrames[clientInfo] = new SortedDictionary<int, CommandFrame>();
            SavePlayerActivity(clientInfo);
            // partyMemberIndex is zero-based; the log shows it one-based.
            Log.Info(LogGroups.Networking, $"WorldServer added unit {clientInfo.entHandle} for player {clientInfo.playerId} (new: {isNewUnit}, party {partyMemberIndex + 1}/{partySize})");
        }

        public void LoadCharacter(uint clientId, CharacterSheetWrapper characterSheetWrapper, PlayerDataWrapper playerDataWrapper)
        {
            // Queues the loading of the player's data and character sheet into the unit for the
            // next frame. It is ignored when the client is unknown or has no unit yet.
            ClientInfo clientInfo = GetClientInfoFromClientId(clientId);
            if (clientInfo == null || clientInfo.entHandle.IsInvalid)
            {
                return;
            }
            QueueServerWorldCommand(WorldCommandLoadCharacter.Create(clientInfo.entHandle, playerDataWrapper, characterSheetWrapper, SaveComponentHelper.saveComponentsNone));
        }

        // allowReconnect keeps the unit and the player's slot after a dirty disconnect.
        public void RemoveUnit(ClientInfo clientInfo, bool allowReconnect, bool clientIntendsClean, DisconnectReason reason)
        {
            Log.Info(LogGroups.Networking, $"WorldServer removing player {clientInfo.playerId} (allowReconnect: {allowReconnect}, clean: {clientIntendsClean}, reason: {reason})");
            // The save is started without waiting for it, and removal continues at once.
            if (clientInfo.entHandle.IsValid && worldState.GetEntityDBRo().GetHasEntity(clientInfo.entHandle))
            {
                // What the player did since the last save is kept when the player leaves.
                _ = SaveCharacter(clientInfo);
            }

            // a removed client's connecting coroutine is not stepped again; it may be the caller
            clientInfo.worldStateFramePackagesToSend.Clear();
            receivedCommandFrames.Remove(clientInfo);
            clientsAwaitingInitialWorldSync.Remove(clientInfo);

            // A dirty disconnect needs all four conditions. It keeps the record in clients with
            // the invalid id, suspends the unit, and stops here, so the save entry, slot and
            // backend session are kept.
            if (allowReconnect && !clientIntendsClean && clientInfo.state == ClientInfo.State.Connected && clientInfo.entHandle.IsValid)
            {
                clientInfo.state = ClientInfo.State.DirtyDisconnected;
                clientInfo.clientId = ClientInfo.InvalidClientId;
                QueueServerWorldCommand(new WorldCommandSuspendUnit(clientInfo.entHandle, true));
                return;
            }

            if (clientInfo.entHandle.IsValid && worldState.GetEntityDBRo().GetHasEntity(clientInfo.entHandle))
            {
                QueueServerWorldCommand(new WorldCommandRemoveUnit(clientInfo.entHandle, true));
            }
            clients.Remove(clientInfo);
            // Dropping the save entry means a later return of this player starts again with a full
            // save.
            playerSaveEntries.RemoveEntry(clientInfo.playerId);
            // A run's world ends once its last player has left it (the next run is a world of its own), and the
            // player's session with it; the hub stays.
            if (clients.Count == 0 && !worldState.GetWorldGenerationDBRo().IsCurrentWorldHub())
            {
                RequestShutdown(IDeployServer.ShutdownType.Normal);
            }
            else
            {
                deployServer.RemovePlayer(clientInfo.playerSessionId);
            }
            playerActivityService.ClearPlayerActivity(new BackendPlayerService.PlayerRequestData { playerId = clientInfo.playerId }, serverInstanceId,
                HttpRequestBase.ServerClearPlayerActivityMaxAttempts);

            // A pending initial sync prepared for this player is dropped along with the player.
            if (initialWorldSync != null && initialWorldSyncPlayerId.Equals(clientInfo.playerId, StringComparison.OrdinalIgnoreCase))
            {
                initialWorldSync = null;
            }
        }

        // The backend tells where the player is (friends, party joins) from this activity.
        private void SavePlayerActivity(ClientInfo clientInfo)
        {
            playerActivityService.SavePlayerActivity(new BackendPlayerService.PlayerRequestData { playerId = clientInfo.playerId }, new Activity
            {
                playerId = clientInfo.playerId,
                playerDisplayName = clientInfo.playerDisplayName,
                serverInstanceId = serverInstanceId,
                characterId = clientInfo.characterId,
                characterDisplayName = clientInfo.characterDisplayName,
                partyId = partyId,
                playerSessionId = clientInfo.playerSessionId
            }, HttpRequestBase.ServerSavePlayerActivityMaxAttempts);
        }

        private void KickClient(ClientInfo clientInfo, DisconnectReason reason)
        {
            // Only a client that still has a connection is disconnected; a dirty disconnected
            // record skips straight to the full removal.
            if (clientInfo.clientId != ClientInfo.InvalidClientId)
            {
                server.RemoveClient(clientInfo.clientId, reason);
            }
            RemoveUnit(clientInfo, false, true, reason);
        }

        public void RenameCharacterOnClient(string playerId, string displayName)
        {
            // The name changes in the world state through a server command, and the client is also
            // told directly.
            ClientInfo clientInfo = GetClientInfoFromPlayerId(playerId);
            if (clientInfo == null || clientInfo.entHandle.IsInvalid)
            {
                return;
            }
            QueueServerWorldCommand(new WorldCommandCharacterRename(clientInfo.entHandle, displayName));
            QueueSpecialMessage(clientInfo.clientId, new ServerMessage(new ServerMessageRenameCharacter(displayName)));
        }

        private void QueueServerWorldCommand(WorldCommand worldCommand)
        {
            queuedServerWorldCommands.Add(worldCommand);
        }

        private void QueueSetPlayerParty(EntityHandle playerUnit, PartyWrapper party)
        {
            // The leader is the last member flagged isLeader, or the empty string when no member
            // is flagged.
            var members = new List<string>();
            string leaderId = "";
            foreach (PartyMember member in party.members)
            {
                members.Add(member.playerId);
                if (member.isLeader)
                {
                    leaderId = member.playerId;
                }
            }
            QueueServerWorldCommand(new WorldCommandSetPlayerParty(playerUnit, party.partyId, leaderId, members));
        }

        //
        // Initial world sync
        //

        public void SetInitialWorldSync(string playerId, string ipAddress)
        {
            // A second call before GetInitialWorldSync replaces the pending sync, including its
            // player.
            initialWorldSyncPlayerId = playerId;
            initialWorldSyncClientIp = ipAddress ?? "";
            initialWorldSync = new InitialWorldSync();
        }

        public void SetInitialWorldSyncIsResuming(bool isResuming)
        {
            initialWorldSync?.SetIsResuming(isResuming);
        }

        // The world state is taken at the frame the sync is sent, so that the unit added since it
        // was set is in it; from there the client gets every following frame.
        public InitialWorldSync GetInitialWorldSync(string playerId)
        {
            // The assert fires for a missing sync or one prepared for another player. Only the
            // missing case is repaired, by preparing a sync with no client IP.
            Log.Assert(LogGroups.Networking, initialWorldSync != null && initialWorldSyncPlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase));
            if (initialWorldSync == null)
            {
                SetInitialWorldSync(playerId, "");
            }
            initialWorldSync.Set(currentSimFrame, worldState, playerId, versionNumber, serverInstanceId, serverInstanceRegion, initialWorldSyncClientIp);

            ClientInfo clientInfo = GetClientInfoFromPlayerId(playerId);
            if (clientInfo != null)
            {
                // The client's sent and acked markers jump to the sync frame and its queued
                // packages are dropped, so its next package starts with the following frame.
                clientInfo.initialServerWorldStateFrameSentToClient = currentSimFrame;
                clientInfo.mostRecentServerWorldStateFrameSentToClient = currentSimFrame;
                clientInfo.mostRecentServerWorldStateFrameAckByClient = currentSimFrame;
                clientInfo.mostRecentWorldStateFrameAckByClient = null;
                clientInfo.worldStateFramePackagesToSend.Clear();
                clientsAwaitingInitialWorldSync.Remove(clientInfo);
            }

            InitialWorldSync result = initialWorldSync;
            // Handed out once; another sync needs another SetInitialWorldSync.
            initialWorldSync = null;
            return result;
        }

        //
        // Backend
        //

        public void RequestPlayerData(ClientInfo clientInfo, Action<PlayerDataWrapper> onComplete)
        {
            // On failure the client is kicked and onComplete still runs, with null, so callers
            // must handle a null result.
            playerService.GetPlayerData(new BackendPlayerService.PlayerRequestData
            {
                isServerHubRequest = IsHubWorld(),
                playerId = clientInfo.playerId,
                playerDisplayName = clientInfo.playerDisplayName,
                characterId = clientInfo.characterId,
                partyId = partyId
            }, 3, (result, playerDataWrapper, reason) =>
            {
                if (!result.Success || playerDataWrapper == null)
                {
                    Log.Error(LogGroups.Networking, $"Failed to load player data [DDI] {clientInfo.playerId}");
                    KickClient(clientInfo, reason);
                    playerDataWrapper = null;
                }
                onComplete(playerDataWrapper);
            });
        }

        public void RequestCharacterSheet(ClientInfo clientInfo, Action<CharacterSheetWrapper> onComplete)
        {
            // Works like RequestPlayerData: on failure the client is kicked and onComplete
            // receives null.
            playerService.GetCharacterSheet(new BackendPlayerService.PlayerRequestData
            {
                isServerHubRequest = IsHubWorld(),
                playerId = clientInfo.playerId,
                characterId = clientInfo.characterId
            }, (result, characterSheetWrapper, reason) =>
            {
                if (!result.Success || characterSheetWrapper == null)
                {
                    Log.Error(LogGroups.Networking, $"Failed to load character sheet [DDI] {clientInfo.playerId}");
                    KickClient(clientInfo, reason);
                    characterSheetWrapper = null;
                }
                onComplete(characterSheetWrapper);
            });
        }

        public void RequestPartyData(string requestPartyId, Action<PartyWrapper> onComplete)
        {
            // onComplete always runs exactly once. It gets null at once for an empty party id;
            // otherwise it gets the party, or null if the request fails.
            if (string.IsNullOrEmpty(requestPartyId))
            {
                onComplete(null);
                return;
            }
            partyService.GetParty(new BackendPartyService.PartyRequestData { partyId = requestPartyId }, (result, party) =>
            {
                onComplete(result.Success ? party : null);
            });
        }

        public bool ApplyOfflineProgress(PlayerSaveFile playerSaveFile, PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheetWrapper, long clientTimeAdjustmentSecs)
        {
            return PlayerSaveApplyOfflineProgressHelper.ApplyOfflineProgress(playerSaveFile, playerDataWrapper, characterSheetWrapper, clientTimeAdjustmentSecs,
                httpRequestPlayer.GetAntiCheatParams(), playerService, assetLibrary);
        }

        public void BackendRequestApplyOfflineProgress(ClientInfo clientInfo, PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheetWrapper,
            Action<RequestResult, ApplyOfflineProgressWrapper> onComplete)
        {
            playerService.ApplyOfflineProgress(new BackendPlayerService.PlayerCharacterSaveRequestData
            {
                playerId = clientInfo.playerId,
                characterId = clientInfo.characterId,
                playerData = playerDataWrapper,
                characterData = characterSheetWrapper
            }, 3, (result, applyOfflineProgressWrapper) =>
            {
                // On failure the client is kicked, and onComplete still receives the failed
                // result.
                if (!result.Success)
                {
                    Log.Error(LogGroups.Networking, $"Failed to apply offline progress [DDI] {clientInfo.playerId}");
                    KickClient(clientInfo, DisconnectReason.BackendFailure);
                }
                onComplete(result, applyOfflineProgressWrapper);
            });
        }

        public void BackendRequestIncrementSessionCount(ClientInfo clientInfo, Action<RequestResult> onComplete)
        {
            playerService.IncrementSessionCount(clientInfo.playerId, (result, sessionCountWrapper) =>
            {
                // On success the session count is sent to the client, and on failure the client is
                // kicked. onComplete runs in both cases.
                if (result.Success)
                {
                    QueueSpecialMessage(clientInfo.clientId, new ServerMessage(new ServerMessageOnlineSessionCount(clientInfo.playerId, sessionCountWrapper.sessionCount)));
                }
                else
                {
                    KickClient(clientInfo, DisconnectReason.BackendFailure);
                }
                onComplete(result);
            });
        }

        public void SetPartyActiveRun(int setMaxPlayerCount)
        {
            // Records this game session as the party's active run, with the given player count.
            partyService.SetPartyActiveRun(new BackendPartyService.PartyRequestData
            {
                partyId = partyId,
                gameSessionId = deployServer.GetGameSessionId(),
                maxPlayerCount = setMaxPlayerCount
            }, HttpRequestBase.ServerSetPartyActiveRunMaxAttempts);
        }

        public async Task<List<WebSocketMessage.PlayerCharacter>> GetPlayerCharactersFromParty()
        {
            var playerCharacters = new List<WebSocketMessage.PlayerCharacter>();
            var partyTcs = new TaskCompletionSource<PartyWrapper>();
            // The callback result completes the task being awaited. An empty party id or a failed
            // request gives a null party, and the list then comes back empty.
            RequestPartyData(partyId, party => partyTcs.SetResult(party));
            PartyWrapper partyWrapper = await partyTcs.Task.RecPlayAwait(5_000);
            if (partyWrapper != null)
            {
                foreach (PartyMember member in partyWrapper.members)
                {
                    playerCharacters.Add(new WebSocketMessage.PlayerCharacter { playerId = member.playerId, characterId = member.characterId });
                }
            }
            return playerCharacters;
        }

        public void ConfigureAnalytics()
        {
            Log.Info(LogGroups.Analytics, $"WorldServer analytics configured for {analyticsIdentity.CommonProperties.producerId} ({analyticsIdentity.CommonProperties.buildNumber})");
        }

        private bool IsHubWorld()
        {
            return worldState.GetWorldGenerationDBRo().IsCurrentWorldHub();
        }

        //
        // Save games
        //

        public bool IsFromASaveGame()
        {
            // True for any id other than SaveGameFile.InvalidSaveGameId.
            return saveGameId != SaveGameFile.InvalidSaveGameId;
        }

        public int GetSaveGameId()
        {
            return saveGameId;
        }

        public string GetSaveGamePlayerId()
        {
            return saveGamePlayerId;
        }

        public bool HasInitialSaveGameWorldGenerationSucceeded()
        {
            return initialSaveGameWorldGenerationSucceeded;
        }

        public bool HasSaveGameSimulationStarted()
        {
            return saveGameSimulationStarted;
        }

        // The first player of a run save game brings the world state; the simulation starts with
        // the next update.
        public void SetSaveGameWorldState(ClientInfo clientInfo, WorldState.IReadonly saveGameWorldState, DateTime lastTimestampUtc, string savePlayerId, PartyWrapper partyWrapper)
        {
            Log.Info(LogGroups.Networking, $"WorldServer loading run save game {saveGameId} of {savePlayerId}, saved {lastTimestampUtc}");
            // The saved state is copied into the existing WorldState. The history is cleared
            // because its frames describe the world before the load.
            saveGameWorldState.CopyTo(worldState, WorldState.CopyOptions.None);
            saveGamePlayerId = savePlayerId;
            initialSaveGameWorldGenerationSucceeded = true;
            // Cleared here so that the next Update sets it and marks the loaded simulation as
            // started.
            saveGameSimulationStarted = false;
            worldStateFrameHistory.Clear();

            // the party may have changed since the save; AddUnit then takes the saved unit over
            EntityHandle playerUnit = worldState.GetUnitCombatDBRo().GetEntityHandleByPlayerId(clientInfo.playerId);
            if (partyWrapper != null && playerUnit.IsValid)
            {
                QueueSetPlayerParty(playerUnit, partyWrapper);
            }
        }

        public void SetupPlayerInSaveGame(ClientInfo clientInfo)
        {
            // Matches by both player id and character id. A player with no unit in the save is
            // kicked with SaveGameError.
            clientInfo.entHandle = worldState.GetUnitCombatDBRo().GetEntityHandleByPlayerIdCharacterId(clientInfo.playerId, clientInfo.characterId);
            if (clientInfo.entHandle.IsInvalid)
            {
                SetSaveGameError(clientInfo, $"Player {clientInfo.playerId} has no unit in run save game {saveGameId} [DDI]", DisconnectReason.SaveGameError);
            }
        }

        public void ClearSaveGame(string playerId)
        {
            // The hub has no run save game to clear; elsewhere a failed clear is only logged.
            if (IsHubWorld())
            {
                return;
            }
            playerService.ClearPlayerSaveGame(new BackendPlayerService.PlayerSaveGameRequestData { playerId = playerId }, result =>
            {
                if (!result.Success)
                {
                    Log.Warning(LogGroups.Networking, $"Failed to clear the run save game of {playerId}");
                }
            });
        }

        public void SetSaveGameError(ClientInfo clientInfo, string errorMsg, DisconnectReason reason)
        {
            // The client is removed with no reconnect, through KickClient.
            Log.Error(LogGroups.Save, errorMsg);
            KickClient(clientInfo, reason);
        }

        // A resumed daily challenge run drops the score it left pending when it was saved.
        public void ClearDailyChallengePendingScoreIfNecessary()
        {
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            // Nothing is cleared outside a daily challenge or when no current challenge is
            // recorded.
            if (!worldGenerationDbRo.GetIsDailyChallenge() || !worldGenerationDbRo.TryGetCurrentDailyChallenge(out ActiveDailyChallenge.IReadonly dailyChallenge))
            {
                return;
            }
            challengeService.DeleteDailyChallengeScore(new BackendChallengeService.DeleteDailyChallengeScoreRequestData
            {
                partySize = dailyChallenge.GetPartySize(),
                startDateUtc = dailyChallenge.GetStartDateUtc(),
                challengeRunId = gameParameters.GetParameter(GameParameterKey.RunId)?.GetValueAsString("") ?? "",
                isPending = true
            }, result =>
            {
                if (!result.Success)
                {
                    Log.Warning(LogGroups.Networking, "Failed to clear the pending daily challenge score");
                }
            });
        }

        //
        // Admin, shutdown and cycling
        //

        public void AdminRemovePlayer(string playerId)
        {
            ClientInfo clientInfo = GetClientInfoFromPlayerId(playerId);
            if (clientInfo != null)
            {
                KickClient(clientInfo, DisconnectReason.Kick);
            }
        }

        public void AdminPlayerAbandonParty(string abandonPartyId, string playerId)
        {
            // Ignored unless the party named is this server's party, compared case-insensitively.
            if (!string.Equals(abandonPartyId, partyId, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            ClientInfo clientInfo = GetClientInfoFromPlayerId(playerId);
            if (clientInfo != null)
            {
                KickClient(clientInfo, DisconnectReason.PartyKick);
            }
        }

        public void AdminOfflineRemoveAllPlayers()
        {
            RemoveAllPlayers(DisconnectReason.GoingOffline);
        }

        public void ShutdownRemoveAllPlayers()
        {
            RemoveAllPlayers(DisconnectReason.Shutdown);
        }

        private void RemoveAllPlayers(DisconnectReason reason)
        {
            // Iterates over a copy, because KickClient removes each client from clients.
            foreach (ClientInfo clientInfo in new List<ClientInfo>(clients))
            {
                KickClient(clientInfo, reason);
            }
        }

        // A normal or inactivity shutdown waits for the players to leave; a termination cycles
        // the server with a countdown; an exception ends it at once.
        public void RequestShutdown(IDeployServer.ShutdownType requestedShutdownType)
        {
            Log.Info(LogGroups.Networking, $"WorldServer shutdown requested ({requestedShutdownType})");
            // Any type other than None makes Update shut down once no clients remain. A
            // termination also sets the countdown and the Cycling state, and an exception kicks
            // everyone at once.
            shutdownType = requestedShutdownType;
            switch (requestedShutdownType)
            {
                case IDeployServer.ShutdownType.Termination:
                    shutdownDateTimeUtc = LansaLix.ReplaySystem.SystemTime.DateTime.UtcNow.AddMinutes(CyclingMinutes);
                    worldServerState = WorldServerState.Cycling;
                    break;
                case IDeployServer.ShutdownType.Exception:
                    RemoveAllPlayers(DisconnectReason.Shutdown);
                    break;
            }
        }

        public bool TryGetShutdownDateTimeUtc(out DateTime dateTimeUtc)
        {
            // Only a termination sets a time, so the result is false otherwise.
            dateTimeUtc = shutdownDateTimeUtc;
            return shutdownDateTimeUtc != DateTime.MinValue;
        }

        //
        // Special messages
        //

        private void QueueSpecialMessage(uint clientId, IFlatBufferMessageData message)
        {
            // Messages for the invalid id, such as those meant for a dirty disconnected client,
            // are dropped instead of queued.
            if (clientId == ClientInfo.InvalidClientId)
            {
                return;
            }
            specialMessages.Enqueue(new SpecialMessage { clientId = clientId, message = message });
        }

        public bool HasNextSpecialMessage()
        {
            return specialMessages.Count > 0;
        }

        public SpecialMessage ConsumeNextSpecialMessage()
        {
            // Queue.Dequeue throws on an empty queue, so HasNextSpecialMessage must be checked
            // first.
            return specialMessages.Dequeue();
        }

        //
        // IMaliciousBytesHandler
        //

        public bool HandleMaliciousBytesError(string errorMsg)
        {
            // Charges the blamed client at most one error per sim frame and kicks it once the
            // count exceeds MaxMaliciousByteErrors. Example: errors in frames 5, 5 and 6 count 2,
            // and the kick comes with the error in the eleventh distinct frame. Returns false when
            // no client is blamed and true otherwise.
            ClientInfo clientInfo = GetClientInfoFromClientId(maliciousBytesClientIdToBlame);
            if (clientInfo == null)
            {
                return false;
            }

            if (clientInfo.lastMaliciousByteErrorSimFrame != currentSimFrame)
            {
                clientInfo.numMaliciousByteErrors++;
                clientInfo.lastMaliciousByteErrorSimFrame = currentSimFrame;
            }

            if (clientInfo.numMaliciousByteErrors > MaxMaliciousByteErrors)
            {
                Log.Warning(LogGroups.Networking, $"Client {clientInfo.playerId} sent bad data too often, removing it");
                KickClient(clientInfo, DisconnectReason.SentBadData);
            }
            return true;
        }

        public void SetMaliciousBytesHandlerClientToBlame(uint setClientId)
        {
            maliciousBytesClientIdToBlame = setClientId;
        }

        public void SetMaliciousBytesHandlerClientToBlame(EntityHandle setClientEntHandle)
        {
            // Maps a unit handle to its client's id; a handle no client holds clears the blame.
            maliciousBytesClientIdToBlame = ClientInfo.InvalidClientId;
            foreach (ClientInfo clientInfo in clients)
            {
                if (clientInfo.entHandle == setClientEntHandle)
                {
                    maliciousBytesClientIdToBlame = clientInfo.clientId;
                    break;
                }
            }
        }

        public void ClearMaliciousBytesHandlerClientToBlame()
        {
            maliciousBytesClientIdToBlame = ClientInfo.InvalidClientId;
        }
    }
}
