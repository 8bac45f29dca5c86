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
    // The in-process server of an offline solo run answers what a client asks of it before it
    // leaves the world (the full save, which lands in the offline save) and a desync it reports.
    [Collection("EngineLoop")]
    public class InProcessServerSaveTests
    {
        private const string PlayerId = "test-player";
        private const string CharacterId = "test-character";
        private const int MaxFrames = 3000;

        private static SynchronizationContext engineContext;
        private readonly List<FbMessageTypeUnion> inbox = new List<FbMessageTypeUnion>();
        private MockDataControllerClientOfflineSoloRun mockDataController;
        private UdpClientLocal udpClient;

        [Fact]
        public void ServerSavesTheCharacterToTheOfflineSaveThenAcknowledgesTheFullSave()
        {
            ConnectToSoloRunServer();
            TakeMessage(FbMessageType.FbInitialWorldSync);
            Assert.True(string.IsNullOrEmpty(mockDataController.PlayerSaveFile.CharacterSheet.inventoryJson));

            udpClient.Send(FlatBufferMessage.GetBytes(new ClientMessageRequestFullSave(PlayerId)), true);

            var acknowledge = TakeServerMessage<ServerMessageAcknowledgeFullSave>(FbServerMessageType.FbServerMessageAcknowledgeFullSave);
            Assert.True(acknowledge.GetSuccess());
            // The save came from the server's world state, through the backend, into the offline save.
            CharacterSheetWrapper savedCharacterSheet = mockDataController.PlayerSaveFile.CharacterSheet;
            Assert.False(string.IsNullOrEmpty(savedCharacterSheet.inventoryJson));
            Assert.False(string.IsNullOrEmpty(savedCharacterSheet.statsJson));
        }

        [Fact]
        public void ServerRepliesToADesyncWithItsReportForThatFrame()
        {
            ConnectToSoloRunServer();
            InitialWorldSync initialWorldSync = TakeMessage(FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync();

            // The client's world state has an entity the server's has not.
            WorldState worldStateDesync = initialWorldSync.GetWorldState().CopyTo(new WorldState(), WorldState.CopyOptions.None);
            worldStateDesync.GetEntityDB().AddEntity(EntityType.None);
            int frame = initialWorldSync.GetFrame();
            int desyncVerifyHash = worldStateDesync.GetVerifyHash(new VerifyHash(null));
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientMessageDesync(frame, initialWorldSync.GetWorldState().GetVerifyHash(new VerifyHash(null)),
                desyncVerifyHash, worldStateDesync)), true);

            var reply = TakeServerMessage<ServerMessageDesyncReply>(FbServerMessageType.FbServerMessageDesyncReply);
            Assert.Equal(frame, reply.GetDesyncFrame());
            Assert.Contains("Difference at", reply.GetDesyncReport());
        }

        // The solo-run backend of NetworkSystem launches the in-process server for a run
        // placement, and the client answers the server's props request.
        private void ConnectToSoloRunServer()
        {
            EngineLoop.Reset();
            SynchronizationContext.SetSynchronizationContext(null);
            EngineLoop.RunFrame(0f);
            engineContext = SynchronizationContext.Current;
            ThreadUtil.SetMainThread();
            ThreadUtil.SetUnityContext();
            SynchronizationContext.SetSynchronizationContext(ThreadUtil.ArtemisContext);

            GameData.WriteBundle();
            AssetLibrary assetLibrary = AppStartupSystem.CreateClientAssetLibrary();
            assetLibrary.Initialize();
            assetLibrary.LoadAll();

            var mockNetworkPorts = new MockNetworkPorts();
            BackendGameLiftConfig backendConfig = BackendGameLiftConfig.CreateDefaultLocal();
            mockDataController = new MockDataControllerClientOfflineSoloRun(new MessagingSystem.State(), assetLibrary);
            mockDataController.Initialize(new PlayerSaveFile(new PlayerSaveFileHeader(PlayerId, CharacterId, OfflineType.None, 0, DateTimeOffset.MinValue, 0),
                new PlayerDataWrapper(), new CharacterSheetWrapper { playerId = PlayerId, characterId = CharacterId }, new OfflineProgressReport()));
            var backend = new BackendDeployServersLocal(mockNetworkPorts, EnvironmentConfig.CreateLocalhost(backendConfig.port), backendConfig,
                ServerConfig.CreateDefaultLocal(), DeployServerLocal.DefaultBuildNumber, new LocalHttpRequest(mockNetworkPorts, backendConfig.port),
                mockDataController.SetPartyId, mockDataController, assetLibrary);
            backend.SetServerPlayerIdOverride(PlayerId);

            GamePlacementWrapper placement = null;
            new BackendGameServerService(new LocalHttpRequest(mockNetworkPorts, backendConfig.port)).CreateGameWithPlacement(new BackendGameServerService.GamePlacementRequestData
            {
                playerId = PlayerId,
                characterId = CharacterId,
                reservePlayerSessions = true,
                gameParameters = new[] { new GameParameter(GameParameterKey.World, GameParameters.RunWorldParameter), new GameParameter(GameParameterKey.MaxPlayerCount, "1") }
            }, (result, gamePlacement) => placement = gamePlacement ?? new GamePlacementWrapper());
            RunFramesUntil(() => placement != null);
            Assert.True(placement.port >= 0, "no server was placed");

            udpClient = new UdpClientLocal(mockNetworkPorts);
            udpClient.Start(placement.ip, placement.port);
            TakeMessage(FbMessageType.FbClientPropsRequest);
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientProps(placement.playerSessionId, PlayerId, "Player", CharacterId, "Character",
                DeployServerLocal.DefaultBuildNumber, Array.Empty<byte>(), false, Array.Empty<byte>(), DateTimeOffset.UtcNow)), true);
        }

        private static void RunFramesUntil(Func<bool> condition)
        {
            for (int i = 0; i < MaxFrames && !condition(); ++i)
            {
                using (new ThreadUtil.Context(engineContext))
                {
                    EngineLoop.RunFrame(0.01f);
                }
                ThreadUtil.InvokeContinuationActions();
                Thread.Sleep(5);
            }
        }

        // Runs frames until a matching message has arrived; the others wait in the inbox.
        private FbMessageTypeUnion TakeMessage(FbMessageType messageType, Predicate<FbMessageTypeUnion> match = null)
        {
            FbMessageTypeUnion found = null;
            RunFramesUntil(() =>
            {
                byte[] bytes;
                while ((bytes = udpClient.Receive()) != null)
                {
                    inbox.Add(UdpMessage.DeserializeFromBinary(bytes).message);
                }
                found = inbox.Find(message => message.Type == messageType && (match == null || match(message)));
                return found != null;
            });
            Assert.True(found != null, $"no {messageType} received");
            inbox.Remove(found);
            return found;
        }

        private T TakeServerMessage<T>(FbServerMessageType serverMessageType) where T : class, IServerMessage
        {
            return TakeMessage(FbMessageType.FbServerMessage, message => message.AsFbServerMessage().GetServerMessageType() == serverMessageType)
                .AsFbServerMessage().GetMessage<T>();
        }
    }
}
