using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    // Starts the in-process backend and game server the way NetworkSystem does for an offline solo
    // run, creates the player's character as the main menu asks for it, connects a client through
    // UdpClientLocal, and checks that the server sends it an initial world sync and then applies a
    // command frame the client sends; that it answers the full save and a desync report; and that
    // the shipped data gives the run and the hub what they need.
    [Collection("EngineLoop")]
    public class InProcessServerTests
    {
        private const string PlayerId = "test-player";
        private const int MaxFrames = 3000;

        private readonly Dictionary<UdpClientLocal, List<FbMessageTypeUnion>> inboxes = new Dictionary<UdpClientLocal, List<FbMessageTypeUnion>>();
        private AssetLibrary assetLibrary;
        private MockDataControllerClientOfflineSoloRun mockDataController;
        private string characterId;

        [Fact]
        public void ServerSendsInitialWorldSyncThenAppliesACommandFrame()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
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
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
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

        [Fact]
        public void NewCharacterEntersTheRunWithTheDefaultClassAndItsStarterAbilities()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            var localEntHandle = new EntityHandle(TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection.GetEntityId());
            InitialWorldSync initialWorldSync = TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync();

            // The character loads once the backend has answered the server.
            WorldState.IReadonly worldState = FollowServer(udpClient, CreateWorldClient(initialWorldSync), world => IsCharacterLoaded(world, localEntHandle));
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            Assert.Equal(globalGameData.GetWorldGenFirstRunStage().Guid, worldState.GetWorldGenerationDBRo().GetStageGuid());
            CharacterClassData defaultClass = globalGameData.GetDefaultCharacterClassData();
            Assert.True(worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false));
            Assert.Equal(defaultClass.Guid, classId);
            Assert.NotEmpty(defaultClass.StarterAbilities);
            foreach (AbilityData starterAbility in defaultClass.StarterAbilities)
            {
                Assert.True(worldState.GetAbilityDBRo().FindAbilityInUseByDataId(localEntHandle, starterAbility.Guid, false).IsValid);
            }
        }

        [Fact]
        public void FirstStagesExitTakesTheRunToTheNextStage()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            var localEntHandle = new EntityHandle(TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection.GetEntityId());
            WorldClient worldClient = CreateWorldClient(TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync());
            WorldState.IReadonly worldState = FollowServer(udpClient, worldClient, world => IsCharacterLoaded(world, localEntHandle));

            // The player uses the stage's exit, as the interact input sends it.
            EntityHandle exit = FindInteractable(worldState, data => data.StageToTransitionTo != null, out InteractableData exitData);
            Assert.True(exit.IsValid, "the first stage has no exit");
            Assert.True(exitData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine));
            Assert.True(stateMachine.TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle));
            Assert.True(stateMachine.TryGetInteractionStateTransition(InteractionStateTransitionTrigger.PlayerInput, stateHandle, out InteractionStateTransition transition));
            SendCommand(udpClient, worldClient, new WorldCommandEntityInteractionStateChange(localEntHandle, exit, transition.GetTransitionHandle(), transition.MustBeScheduled()), localEntHandle);

            string nextStageGuid = exitData.StageToTransitionTo.Guid;
            WorldState.IReadonly worldStateAfter = FollowServer(udpClient, worldClient, world => world.GetWorldGenerationDBRo().GetStageGuid() == nextStageGuid);
            Assert.Equal(nextStageGuid, worldStateAfter.GetWorldGenerationDBRo().GetStageGuid());
        }

        [Fact]
        public void HubHasClassSelectCustomizationAndTheRunStart()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.HubWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            WorldState worldState = TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync().GetWorldState();

            Assert.Equal(StageGuids.Hub, worldState.GetWorldGenerationDBRo().GetStageGuid());
            Assert.True(FindInteractable(worldState, data => HasPlayerInputEvent(data, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.ClassSelect)), out _).IsValid);
            Assert.True(FindInteractable(worldState, data => HasPlayerInputEvent(data, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.CharacterCustomization)), out _).IsValid);
            Assert.True(FindInteractable(worldState, data => HasPlayerInputEvent(data, SequencingEventCommand.ForInstigatorClient_PartyStartVote, nameof(PartyVoteType.JoinGame)), out _).IsValid);
        }

        [Fact]
        public void ClassChangeInTheHubGivesTheOtherClassAndItsStarterAbilities()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.HubWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            var localEntHandle = new EntityHandle(TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection.GetEntityId());
            WorldClient worldClient = CreateWorldClient(TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync());
            FollowServer(udpClient, worldClient, world => IsCharacterLoaded(world, localEntHandle));

            // The class select screen asks for the class the player picked.
            CharacterClassData defaultClass = assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData();
            CharacterClassData otherClass = assetLibrary.GetDataList<CharacterClassData>().First(characterClass => characterClass != defaultClass);
            SendCommand(udpClient, worldClient, new WorldCommandSetPlayerClass(localEntHandle, otherClass.Guid), localEntHandle);

            WorldState.IReadonly worldState = FollowServer(udpClient, worldClient,
                world => world.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false) && classId == otherClass.Guid);
            Assert.True(worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string changedClassId, false));
            Assert.Equal(otherClass.Guid, changedClassId);
            foreach (AbilityData starterAbility in otherClass.StarterAbilities)
            {
                Assert.True(worldState.GetAbilityDBRo().FindAbilityInUseByDataId(localEntHandle, starterAbility.Guid, false).IsValid);
            }
            foreach (AbilityData starterAbility in defaultClass.StarterAbilities)
            {
                Assert.False(worldState.GetAbilityDBRo().FindAbilityInUseByDataId(localEntHandle, starterAbility.Guid, false).IsValid);
            }
        }

        // What a client asks of the server before it leaves the world: the full save, which lands
        // in the offline save.
        [Fact]
        public void ServerSavesTheCharacterToTheOfflineSaveThenAcknowledgesTheFullSave()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            TakeMessage(udpClient, FbMessageType.FbInitialWorldSync);
            // What the offline save holds of the character now is dropped: the save refills it.
            mockDataController.PlayerSaveFile.CharacterSheet.inventoryJson = null;
            mockDataController.PlayerSaveFile.CharacterSheet.statsJson = null;

            udpClient.Send(FlatBufferMessage.GetBytes(new ClientMessageRequestFullSave(PlayerId)), true);

            var acknowledge = TakeServerMessage<ServerMessageAcknowledgeFullSave>(udpClient, FbServerMessageType.FbServerMessageAcknowledgeFullSave);
            Assert.True(acknowledge.GetSuccess());
            // The save came from the server's world state, through the backend, into the offline save.
            CharacterSheetWrapper savedCharacterSheet = mockDataController.PlayerSaveFile.CharacterSheet;
            Assert.False(string.IsNullOrEmpty(savedCharacterSheet.inventoryJson));
            Assert.False(string.IsNullOrEmpty(savedCharacterSheet.statsJson));
        }

        [Fact]
        public void ServerRepliesToADesyncWithItsReportForThatFrame()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(GameParameters.RunWorldParameter);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            InitialWorldSync initialWorldSync = TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync();

            // The client's world state has an entity the server's has not.
            WorldState worldStateDesync = initialWorldSync.GetWorldState().CopyTo(new WorldState(), WorldState.CopyOptions.None);
            worldStateDesync.GetEntityDB().AddEntity(EntityType.None);
            int frame = initialWorldSync.GetFrame();
            int desyncVerifyHash = worldStateDesync.GetVerifyHash(new VerifyHash(null));
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientMessageDesync(frame, initialWorldSync.GetWorldState().GetVerifyHash(new VerifyHash(null)),
                desyncVerifyHash, worldStateDesync)), true);

            var reply = TakeServerMessage<ServerMessageDesyncReply>(udpClient, FbServerMessageType.FbServerMessageDesyncReply);
            Assert.Equal(frame, reply.GetDesyncFrame());
            Assert.Contains("Difference at", reply.GetDesyncReport());
        }

        private static bool IsCharacterLoaded(WorldState.IReadonly worldState, EntityHandle localEntHandle)
        {
            return worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false) && !string.IsNullOrEmpty(classId);
        }

        // The client's copy of the server's world, from the initial world sync.
        private WorldClient CreateWorldClient(InitialWorldSync initialWorldSync)
        {
            var worldClient = new WorldClient();
            worldClient.Setup(ServerConfig.ServerType.Local, OfflineType.OfflineSoloRun, new AnalyticsIdentity(), assetLibrary);
            worldClient.SetInitialWorldSync(initialWorldSync);
            return worldClient;
        }

        // Follows the server's frames as the client's WorldClient does, until the condition holds
        // for the server's world.
        private WorldState.IReadonly FollowServer(UdpClientLocal udpClient, WorldClient worldClient, Func<WorldState.IReadonly, bool> condition)
        {
            for (int i = 0; i < MaxFrames && !condition(worldClient.GetWorldStateRo()); ++i)
            {
                var minimized = TakeMessage(udpClient, FbMessageType.FbWorldStateFramePackageMinimized).Value as WorldStateFramePackageMinimized;
                worldClient.ProcessWorldStateFramePackage(WorldStateFramePackage.ConvertFromMinimized(minimized, worldClient.GetMostRecentWorldStateFrameAckByClient()));
            }
            return worldClient.GetWorldStateRo();
        }

        // Sends one command frame a few frames ahead of the server, as the client's input does.
        private static void SendCommand(UdpClientLocal udpClient, WorldClient worldClient, WorldCommand worldCommand, EntityHandle localEntHandle)
        {
            int frame = worldClient.GetMostRecentServerWorldStateFrameAckByClient();
            var commandFrame = new CommandFrame(frame + 10, new InputState(InputState.Default));
            commandFrame.AddClientWorldCommand(worldCommand, localEntHandle);
            udpClient.Send(new CommandFramePackage(frame, new List<CommandFrame> { commandFrame }).ConvertToMinimized(InputStateAtFrame.Invalid).bytes, true);
        }

        private EntityHandle FindInteractable(WorldState.IReadonly worldState, Func<InteractableData, bool> match, out InteractableData interactableData)
        {
            foreach (EntityHandle interactable in worldState.GetInteractableDBRo().GetInteractables())
            {
                if (assetLibrary.TryGetData(worldState.GetInteractableDBRo().GetInteractableDataGuid(interactable), out interactableData, false) && match(interactableData))
                {
                    return interactable;
                }
            }
            interactableData = null;
            return EntityHandle.InvalidEntity;
        }

        // What the interact input does from the interactable's first state.
        private static bool HasPlayerInputEvent(InteractableData interactableData, SequencingEventCommand command, string param)
        {
            return interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine, false)
                && stateMachine.TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle)
                && stateMachine.TryGetInteractionStateTransition(InteractionStateTransitionTrigger.PlayerInput, stateHandle, out InteractionStateTransition transition, false)
                && transition.GetSequencingEvents().Any(sequencingEvent => sequencingEvent.GetCommand() == command && sequencingEvent.GetParamString1() == param);
        }

        // Starts the solo-run backend, creates the player's character of the default class as the
        // main menu does, and through a placement for the world starts the in-process server.
        private (MockNetworkPorts, GamePlacementWrapper) StartSoloRunServer(string world)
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
            assetLibrary = AppStartupSystem.CreateClientAssetLibrary();
            assetLibrary.Initialize();
            assetLibrary.LoadAll();

            // The solo-run backend of NetworkSystem, on its own ports.
            var mockNetworkPorts = new MockNetworkPorts();
            BackendGameLiftConfig backendConfig = BackendGameLiftConfig.CreateDefaultLocal();
            mockDataController = new MockDataControllerClientOfflineSoloRun(new MessagingSystem.State(), assetLibrary);
            var backend = new BackendDeployServersLocal(mockNetworkPorts, EnvironmentConfig.CreateLocalhost(backendConfig.port), backendConfig,
                ServerConfig.CreateDefaultLocal(), DeployServerLocal.DefaultBuildNumber, new LocalHttpRequest(mockNetworkPorts, backendConfig.port),
                mockDataController.SetPartyId, mockDataController, assetLibrary);
            backend.SetServerPlayerIdOverride(PlayerId);

            var playerService = new BackendPlayerService(new LocalHttpRequest(mockNetworkPorts, backendConfig.port));
            CharacterSheetWrapper createdCharacter = null;
            playerService.CreateCharacterSheet(new BackendPlayerService.PlayerRequestData { playerId = PlayerId, characterClassId = assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid },
                "Player", (result, characterSheet) => createdCharacter = characterSheet ?? new CharacterSheetWrapper());
            RunFramesUntil(() => createdCharacter != null);
            characterId = createdCharacter.characterId;
            Assert.False(string.IsNullOrEmpty(characterId), "no character was created");

            // A run placement launches the in-process server.
            var gameServerService = new BackendGameServerService(new LocalHttpRequest(mockNetworkPorts, backendConfig.port));
            GamePlacementWrapper placement = null;
            gameServerService.CreateGameWithPlacement(new BackendGameServerService.GamePlacementRequestData
            {
                playerId = PlayerId,
                characterId = characterId,
                reservePlayerSessions = true,
                gameParameters = new[]
                {
                    new GameParameter(GameParameterKey.World, world),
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
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientProps(placement.playerSessionId, playerId, "Player", characterId, "Character",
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
        private FbMessageTypeUnion TakeMessage(UdpClientLocal udpClient, FbMessageType messageType, Predicate<FbMessageTypeUnion> match = null)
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
                found = inbox.Find(message => message.Type == messageType && (match == null || match(message)));
                return found != null;
            });
            Assert.True(found != null, $"no {messageType} received");
            inbox.Remove(found);
            return found;
        }

        private T TakeServerMessage<T>(UdpClientLocal udpClient, FbServerMessageType serverMessageType) where T : class, IServerMessage
        {
            return TakeMessage(udpClient, FbMessageType.FbServerMessage, message => message.AsFbServerMessage().GetServerMessageType() == serverMessageType)
                .AsFbServerMessage().GetMessage<T>();
        }
    }
}
