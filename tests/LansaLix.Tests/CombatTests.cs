using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.ConstantNodes;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.ActionNodes;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A run's combat on the in-process server with the shipped data, as a client plays it: the
    /// first stage's encounter waits with its enemies, the combat-start vote starts the battle in
    /// the player's turn, and once the player ends the turn each enemy bites for its ability
    /// graph's damage before the player's next turn, in which the player's mend heals for its
    /// graph's amount.
    /// </summary>
    [Collection("EngineLoop")]
    public class CombatTests
    {
        private const string PlayerId = "test-player";
        private const int MaxFrames = 3000;
        private const string Hp = "nJj1wHLS";

        private readonly List<FbMessageTypeUnion> inbox = new List<FbMessageTypeUnion>();
        private static SynchronizationContext engineContext;
        private AssetLibrary assetLibrary;
        private string characterId;

        [Fact]
        public void CombatStartVoteStartsThePlayersTurnAndTheEnemiesBiteInTheirs()
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer();
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement);
            var player = new EntityHandle(TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection.GetEntityId());
            var worldClient = new WorldClient();
            worldClient.Setup(ServerConfig.ServerType.Local, OfflineType.OfflineSoloRun, new AnalyticsIdentity(), assetLibrary);
            worldClient.SetInitialWorldSync(TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync());
            WorldState.IReadonly world = FollowServer(udpClient, worldClient,
                state => state.GetCharacterClassDBRo().TryGetCharacterClassDataId(player, out string classId, false) && !string.IsNullOrEmpty(classId));

            // The stage's encounter: its zone, the vote beside it, and its enemies waiting in it.
            EntityHandle zone = Assert.Single(world.GetCombatZoneDBRo().GetCombatZones());
            Assert.True(assetLibrary.TryGetData(world.GetCombatZoneDBRo().GetEncounterGuid(zone), out CombatEncounter encounter));
            CombatEncounterEnemyData enemyData = encounter.enemies.Single().potentialEnemies.Single();
            Assert.True(assetLibrary.TryGetData(enemyData.enemyUnitDataId, out UnitData enemyUnitData));
            List<EntityHandle> enemies = world.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy, includingPreSpawned: true).ToList();
            Assert.Equal(enemyData.enemyCount, enemies.Count);
            EntityHandle vote = world.GetInteractableDBRo().GetInteractables().Single(interactable => world.GetInteractableDBRo().GetEntityLinkedTo(interactable) == zone);
            Assert.Equal(assetLibrary.GetOrLoadGlobalGameData().GetCombatStartVote().Guid, world.GetInteractableDBRo().GetInteractableDataGuid(vote));
            int playerHp = world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp);

            // The player takes the vote, as the interact input sends it.
            Assert.True(InteractableHelper.TryGetInteractionStateTransition(vote, player, InteractionStateTransitionTrigger.PlayerInput, world.GetInteractableDBRo(), assetLibrary,
                out _, out _, out InteractionStateTransition transition));
            SendCommand(udpClient, worldClient, new WorldCommandEntityInteractionStateChange(player, vote, transition.GetTransitionHandle(), transition.MustBeScheduled()), player);
            world = FollowServer(udpClient, worldClient, state => Phase(state, zone) == TurnPhase.PlayerTurn);
            Assert.Equal(TurnPhase.PlayerTurn, Phase(world, zone));
            Assert.Equal(zone, world.GetUnitCombatDBRo().GetCombatZoneEntityHandle(player));
            Assert.Equal(0, Turn(world, zone));
            Assert.Equal(playerHp, world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));

            // The player ends the turn; each enemy bites in the enemy turn, for the constant its bite's graph deals.
            SendCommand(udpClient, worldClient, new WorldCommandEndTurnAction(player), player);
            world = FollowServer(udpClient, worldClient,
                state => Phase(state, zone) == TurnPhase.PlayerTurn && Turn(state, zone) == 1);
            Assert.Equal(TurnPhase.PlayerTurn, Phase(world, zone));
            Assert.True(enemyUnitData.EditorAndTestDefaultAIStates.Single().EvaluationBlocks.Single().GetActions().Single().TryGetAbility(out AIAbilityData biteAbility));
            playerHp -= enemies.Count * Amount(Graph(biteAbility.GetAbility()));
            Assert.Equal(playerHp, world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));

            // In the new turn the player mends, healing for the constant its graph heals.
            AbilityData mend = assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().StarterAbilities
                .Single(ability => Graph(ability)?.nodes.Any(node => node is HealFlatAmountActionNode) == true);
            SendCommand(udpClient, worldClient, new WorldCommandPlayAbility(player, world.GetAbilityDBRo().FindAbilityInUseByDataId(player, mend.Guid, false),
                world.GetWorldBoardDBRo().GetEntityPosition(player), Fix.Zero), player);
            world = FollowServer(udpClient, worldClient, state => state.GetUnitCombatDBRo().GetFunctionalStat(player, Hp) != playerHp);
            Assert.Equal(playerHp + Amount(Graph(mend)), world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));
        }

        private static ActionGraph Graph(AbilityData ability)
        {
            return ability.GetActionDataWrappers().FirstOrDefault().GetAction()?.GetActionGraph();
        }

        private static int Amount(ActionGraph graph)
        {
            return graph.nodes.OfType<IntegerConstantNode>().Single().GetInteger("output", null);
        }

        private static TurnPhase Phase(WorldState.IReadonly world, EntityHandle zone)
        {
            return world.GetCombatZoneDBRo().TryGetCombatStateRo(zone, out CombatState.IReadonly combatState) ? combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() : TurnPhase.INITIAL;
        }

        private static int Turn(WorldState.IReadonly world, EntityHandle zone)
        {
            return world.GetCombatZoneDBRo().TryGetCombatStateRo(zone, out CombatState.IReadonly combatState) ? combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn() : -1;
        }

        // Follows the server's frames as the client's WorldClient does, until the condition holds.
        private WorldState.IReadonly FollowServer(UdpClientLocal udpClient, WorldClient worldClient, Func<WorldState.IReadonly, bool> condition)
        {
            for (int i = 0; i < MaxFrames && !condition(worldClient.GetWorldStateRo()); ++i)
            {
                var minimized = TakeMessage(udpClient, FbMessageType.FbWorldStateFramePackageMinimized).Value as WorldStateFramePackageMinimized;
                worldClient.ProcessWorldStateFramePackage(WorldStateFramePackage.ConvertFromMinimized(minimized, worldClient.GetMostRecentWorldStateFrameAckByClient()));
            }
            return worldClient.GetWorldStateRo();
        }

        // One command frame a few frames ahead of the server, as the client's input sends it.
        private static void SendCommand(UdpClientLocal udpClient, WorldClient worldClient, WorldCommand worldCommand, EntityHandle player)
        {
            int frame = worldClient.GetMostRecentServerWorldStateFrameAckByClient();
            var commandFrame = new CommandFrame(frame + 10, new InputState(InputState.Default));
            commandFrame.AddClientWorldCommand(worldCommand, player);
            udpClient.Send(new CommandFramePackage(frame, new List<CommandFrame> { commandFrame }).ConvertToMinimized(InputStateAtFrame.Invalid).bytes, true);
        }

        // The solo-run backend of NetworkSystem with a new character of the default class, and
        // through a run placement the in-process server.
        private (MockNetworkPorts, GamePlacementWrapper) StartSoloRunServer()
        {
            EngineLoop.Reset();
            SynchronizationContext.SetSynchronizationContext(null);
            EngineLoop.RunFrame(0f);
            engineContext = SynchronizationContext.Current;
            ThreadUtil.SetMainThread();
            ThreadUtil.SetUnityContext();
            SynchronizationContext.SetSynchronizationContext(ThreadUtil.ArtemisContext);

            assetLibrary = AppStartupSystem.CreateClientAssetLibrary();
            assetLibrary.Initialize();
            assetLibrary.LoadAll();

            var mockNetworkPorts = new MockNetworkPorts();
            BackendGameLiftConfig backendConfig = BackendGameLiftConfig.CreateDefaultLocal();
            var mockDataController = new MockDataControllerClientOfflineSoloRun(new MessagingSystem.State(), assetLibrary);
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

            var gameServerService = new BackendGameServerService(new LocalHttpRequest(mockNetworkPorts, backendConfig.port));
            GamePlacementWrapper placement = null;
            gameServerService.CreateGameWithPlacement(new BackendGameServerService.GamePlacementRequestData
            {
                playerId = PlayerId,
                characterId = characterId,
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

        // The client connects and answers the props request.
        private UdpClientLocal Connect(MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement)
        {
            var udpClient = new UdpClientLocal(mockNetworkPorts);
            udpClient.Start(placement.ip, placement.port);
            TakeMessage(udpClient, FbMessageType.FbClientPropsRequest);
            udpClient.Send(FlatBufferMessage.GetBytes(new ClientProps(placement.playerSessionId, PlayerId, "Player", characterId, "Character",
                DeployServerLocal.DefaultBuildNumber, Array.Empty<byte>(), false, Array.Empty<byte>(), DateTimeOffset.UtcNow)), true);
            return udpClient;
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

        // Runs frames until a message of the type has arrived; earlier ones of other types wait.
        private FbMessageTypeUnion TakeMessage(UdpClientLocal udpClient, FbMessageType messageType)
        {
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
