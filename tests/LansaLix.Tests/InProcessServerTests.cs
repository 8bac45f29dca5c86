using System;
using System.Collections.Generic;
using System.Threading;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    // Starts the in-process backend and game server the way NetworkSystem does for an offline solo
    // run, connects a client through UdpClientLocal, and checks that the server sends it an initial
    // world sync and then applies a command frame the client sends.
    [Collection("EngineLoop")]
    public class InProcessServerTests
    {
        private const string PlayerId = "test-player";
        private const string CharacterId = "test-character";
        private const int MaxFrames = 3000;

        private readonly Dictionary<UdpClientLocal, List<FbMessageTypeUnion>> inboxes = new Dictionary<UdpClientLocal, List<FbMessageTypeUnion>>();

        [Fact]
        public void ServerSendsInitialWorldSyncThenAppliesACommandFrame()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer();
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);

            // The server tells the client its unit, then sends the initial world sync.
            ClientConnection connection = TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection;
            var localEntHandle = new EntityHandle(connection.GetEntityId());
            Assert.True(localEntHandle.IsValid);
            InitialWorldSync initialWorldSync = TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync();
            Assert.Equal(PlayerId, initialWorldSync.GetPlayerId());
            Assert.NotNull(initialWorldSync.GetWorldState());

            // One command frame with input, a few frames ahead as the client jumps ahead.
            int syncFrame = initialWorldSync.GetFrame();
            int commandFrameNumber = syncFrame + 10;
            var commandFrames = new List<CommandFrame>();
            for (int frame = syncFrame + 1; frame < commandFrameNumber; ++frame)
            {
                commandFrames.Add(CommandFrame.CreateMissingCommandFrame(frame, false));
            }
            commandFrames.Add(new CommandFrame(commandFrameNumber, new InputState(InputState.Default)));
            var commandFramePackage = new CommandFramePackage(syncFrame, commandFrames);
            udpClient.Send(commandFramePackage.ConvertToMinimized(InputStateAtFrame.Invalid).bytes, true);

            // The server acknowledges the frame and sends it back as this client's frame.
            WorldStateFrame worldStateFramePrev = null;
            CommandFrame appliedCommandFrame = null;
            int mostRecentAck = 0;
            for (int i = 0; i < MaxFrames && (appliedCommandFrame == null || mostRecentAck < commandFrameNumber); ++i)
            {
                var minimized = TakeMessage(udpClient, FbMessageType.FbWorldStateFramePackageMinimized).Value as WorldStateFramePackageMinimized;
                WorldStateFramePackage package = WorldStateFramePackage.ConvertFromMinimized(minimized, worldStateFramePrev);
                mostRecentAck = Math.Max(mostRecentAck, package.GetMostRecentAckClientCommandFrameByServer());
                foreach (WorldStateFrame worldStateFrame in package.GetWorldStateFrames())
                {
                    Assert.True(worldStateFrame.GetFrame() > syncFrame);
                    worldStateFramePrev = worldStateFrame;
                    if (worldStateFrame.GetFrame() == commandFrameNumber)
                    {
                        appliedCommandFrame = worldStateFrame.FindCommandFrameWithOwner(localEntHandle);
                    }
                }
            }

            Assert.NotNull(appliedCommandFrame);
            Assert.NotNull(appliedCommandFrame.GetInputState());
            Assert.True(mostRecentAck >= commandFrameNumber);

            udpClient.Stop(DisconnectReason.Clean);
        }

        [Fact]
        public void ServerKicksAPlayersOldConnectionAndRefusesAPlayerOverTheLimit()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer();
            UdpClientLocal first = Connect(mockNetworkPorts, placement, PlayerId);
            DisconnectReason? firstReason = null;
            first.Disconnected += (_, reason) => firstReason = reason;
            TakeMessage(first, FbMessageType.FbInitialWorldSync);

            // The same player joins again from a new connection: the old one goes, the new one
            // gets the world.
            UdpClientLocal second = Connect(mockNetworkPorts, placement, PlayerId);
            TakeMessage(second, FbMessageType.FbInitialWorldSync);
            Assert.Equal(DisconnectReason.Kick, firstReason);

            // Another player is refused: the run takes one player.
            UdpClientLocal other = Connect(mockNetworkPorts, placement, "other-player");
            DisconnectReason? otherReason = null;
            other.Disconnected += (_, reason) => otherReason = reason;
            RunFramesUntil(() => otherReason != null);
            Assert.Equal(DisconnectReason.NotAccepted, otherReason);
            Assert.True(second.IsConnected());
        }

        // Starts the solo-run backend and, through a run placement, the in-process server.
        private static (MockNetworkPorts, GamePlacementWrapper) StartSoloRunServer()
        {
            EngineLoop.Reset();
            // As in the program: this thread runs the engine's frames under the engine's
            // synchronization context, and the client code on it, marked as the main thread, under
            // the client's own context (ClientApp.Initialize and Update).
            SynchronizationContext.SetSynchronizationContext(null);
            EngineLoop.RunFrame(0f);
            engineContext = SynchronizationContext.Current;
            ThreadUtil.SetMainThread();
            ThreadUtil.SetUnityContext();
            SynchronizationContext.SetSynchronizationContext(ThreadUtil.ArtemisContext);

            // The client's asset library reads the shipped game data.
            AssetLibrary assetLibrary = AppStartupSystem.CreateClientAssetLibrary();
            assetLibrary.Initialize();
            assetLibrary.LoadAll();

            // The solo-run backend of NetworkSystem, on its own ports.
            var mockNetworkPorts = new MockNetworkPorts();
            BackendGameLiftConfig backendConfig = BackendGameLiftConfig.CreateDefaultLocal();
            var mockDataController = new MockDataControllerClientOfflineSoloRun(new MessagingSystem.State(), assetLibrary);
            var characterSheet = new CharacterSheetWrapper { playerId = PlayerId, characterId = CharacterId };
            mockDataController.Initialize(new PlayerSaveFile(
                new PlayerSaveFileHeader(PlayerId, CharacterId, OfflineType.None, 0, DateTimeOffset.MinValue, 0),
                new PlayerDataWrapper(), characterSheet, new OfflineProgressReport()));
            var backend = new BackendDeployServersLocal(mockNetworkPorts, EnvironmentConfig.CreateLocalhost(backendConfig.port), backendConfig,
                ServerConfig.CreateDefaultLocal(), DeployServerLocal.DefaultBuildNumber, new LocalHttpRequest(mockNetworkPorts, backendConfig.port),
                mockDataController.SetPartyId, mockDataController, assetLibrary);
            backend.SetServerPlayerIdOverride(PlayerId);

            // A run placement launches the in-process server.
            var gameServerService = new BackendGameServerService(new LocalHttpRequest(mockNetworkPorts, backendConfig.port));
            GamePlacementWrapper placement = null;
            gameServerService.CreateGameWithPlacement(new BackendGameServerService.GamePlacementRequestData
            {
                playerId = PlayerId,
                characterId = CharacterId,
                reservePlayerSessions = true,
                gameParameters = new[]
                {
                    new GameParameter(GameParameterKey.World, GameParameters.RunWorldParameter),
                    new GameParameter(GameParameterKey.MaxPlayerCount, "1"),
                }
            }, (result, gamePlacement) => placement = gamePlacement ?? new GamePlacementWrapper());
            RunFramesUntil(() => placement != null);
            Assert.True(placement.port >= 0, "no server was placed");
            return (mockNetworkPorts, placement);
        }

        // A client connects and answers the props request.
        private UdpClientLocal Connect(MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement, string playerId)
        {
            var udpClient = new UdpClientLocal(mockNetworkPorts);
            udpClient.Start(placement.ip, placement.port);
            TakeMessage(udpClient, FbMessageType.FbClientPropsRequest);
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientProps(placement.playerSessionId, playerId, "Player", CharacterId, "Character",
                DeployServerLocal.DefaultBuildNumber, Array.Empty<byte>(), false, Array.Empty<byte>(), DateTimeOffset.UtcNow)), true);
            return udpClient;
        }

        private static SynchronizationContext engineContext;

        private static void RunFramesUntil(Func<bool> condition)
        {
            for (int i = 0; i < MaxFrames && !condition(); ++i)
            {
                using (new ThreadUtil.Context(engineContext))
                {
                    EngineLoop.RunFrame(0.01f);
                }
                // ClientApp.Update first runs the continuations of the client's awaits.
                ThreadUtil.InvokeContinuationActions();
                Thread.Sleep(5);
            }
        }

        // Runs frames until a message of the type has arrived; earlier messages of other types wait
        // in the client's inbox.
        private FbMessageTypeUnion TakeMessage(UdpClientLocal udpClient, FbMessageType messageType)
        {
            if (!inboxes.TryGetValue(udpClient, out List<FbMessageTypeUnion> inbox))
            {
                inboxes[udpClient] = inbox = new List<FbMessageTypeUnion>();
            }
            FbMessageTypeUnion found = null;
            RunFramesUntil(() =>
            {
                byte[] bytes;
                while ((bytes = udpClient.Receive()) != null)
                {
                    inbox.Add(UdpMessage.DeserializeFromBinary(bytes).message);
                }
                found = inbox.Find(message => message.Type == messageType);
                return found != null;
            });
            Assert.True(found != null, $"no {messageType} received");
            inbox.Remove(found);
            return found;
        }
    }
}
