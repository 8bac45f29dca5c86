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
using LansaLix.Ares.WorldHandle;
using LansaLix.AnalyticsTracking;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    // Starts the in-process backend and game server the way NetworkSystem does for an offline solo
    // run, creates the player's character as the main menu asks for it, connects a client through
    // UdpClientLocal, and checks that the server sends it an initial world sync and then applies a
    // command frame the client sends; that it answers the full save and a desync report; and that
    // the shipped data gives the run, its combat and the hub what they need.
    [Collection("EngineLoop")]
    public class InProcessServerTests
    {
        private const string PlayerId = "test-player";
        private const int MaxFrames = 3000;
        private const string Hp = "nJj1wHLS";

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
            // The character loads once the backend has answered the server.
            (_, _, EntityHandle localEntHandle, WorldState.IReadonly worldState) = JoinWithLoadedCharacter(GameParameters.RunWorldParameter);
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            Assert.Equal(globalGameData.GetWorldGenFirstRunStage().Guid, worldState.GetWorldGenerationDBRo().GetStageGuid());
            AssertHasClass(worldState, localEntHandle, globalGameData.GetDefaultCharacterClassData());
        }

        [Fact]
        public void FirstStagesExitTakesTheRunToTheNextStage()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle localEntHandle, WorldState.IReadonly worldState) = JoinWithLoadedCharacter(GameParameters.RunWorldParameter);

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
        public void PlayerMovesAcrossTheStageWithTheMoveInput()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle localEntHandle, WorldState.IReadonly worldState) = JoinWithLoadedCharacter(GameParameters.RunWorldParameter);
            FixVec2 start = worldState.GetWorldBoardDBRo().GetEntityPosition(localEntHandle);

            // Once the stage's chunks are loaded the client lifts the stage change's movement lock,
            // then the move input is held forward.
            int frame = worldClient.GetMostRecentServerWorldStateFrameAckByClient();
            var commandFrames = new List<CommandFrame>();
            for (int i = 1; i <= 30; ++i)
            {
                commandFrames.Add(new CommandFrame(frame + 10 + i, new InputState(new FixVec2(Fix.Zero, Fix.One), Fix.One, false, false, false, FixVec2.Zero, false,
                    EntityHandle.InvalidEntity, FixVec2.Zero, true, Handle<AbilityInUse>.Invalid, false, false, 0)));
            }
            commandFrames[0].AddClientWorldCommand(new WorldCommandClearUnitMovementLock(localEntHandle, UnitMovementLock.StageChanging), localEntHandle);
            udpClient.Send(new CommandFramePackage(frame, commandFrames).ConvertToMinimized(InputStateAtFrame.Invalid).bytes, true);

            FixVec2 moved = FollowServer(udpClient, worldClient, world => world.GetWorldBoardDBRo().GetEntityPosition(localEntHandle).Y > start.Y + Fix.One)
                .GetWorldBoardDBRo().GetEntityPosition(localEntHandle);
            Assert.True(moved.Y > start.Y + Fix.One, $"the player did not move from {start}");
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
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle localEntHandle, _) = JoinWithLoadedCharacter(GameParameters.HubWorldParameter);

            // The class select screen asks for the class the player picked.
            CharacterClassData defaultClass = assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData();
            CharacterClassData otherClass = assetLibrary.GetDataList<CharacterClassData>().First(characterClass => characterClass != defaultClass);
            SendCommand(udpClient, worldClient, new WorldCommandSetPlayerClass(localEntHandle, otherClass.Guid), localEntHandle);

            WorldState.IReadonly worldState = FollowServer(udpClient, worldClient,
                world => world.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false) && classId == otherClass.Guid);
            AssertHasClass(worldState, localEntHandle, otherClass);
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

        // A run's combat with the shipped data: the first stage's encounter waits with its enemies
        // pre-spawned, the combat-start vote starts the battle in the player's turn with the enemies
        // spawned into it, and once the player ends the turn each enemy bites for its ability
        // graph's damage before the player's next turn, in which the player's mend heals for its
        // graph's amount.
        [Fact]
        public void CombatStartVoteStartsThePlayersTurnAndTheEnemiesBiteInTheirs()
        {
            List<EntityHandle> waiting = null;
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat((before, combatZone) =>
                waiting = before.GetUnitCombatDBRo().GetUnitsInCombatZone(combatZone, Team.Enemy, includingPreSpawned: true).Where(before.GetUnitCombatDBRo().IsPreSpawned).ToList());
            WorldState.IReadonly world = worldClient.GetWorldStateRo();

            // The stage's encounter: its enemies waited in its zone, pre-spawned, and now fight.
            Assert.True(assetLibrary.TryGetData(world.GetCombatZoneDBRo().GetEncounterGuid(zone), out CombatEncounter encounter));
            CombatEncounterEnemyData enemyData = encounter.enemies.Single().potentialEnemies.Single();
            Assert.True(assetLibrary.TryGetData(enemyData.enemyUnitDataId, out UnitData enemyUnitData));
            Assert.Equal(enemyData.enemyCount, waiting.Count);
            List<EntityHandle> enemies = world.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).ToList();
            Assert.Equal(waiting, enemies);
            Assert.Equal(zone, world.GetUnitCombatDBRo().GetCombatZoneEntityHandle(player));
            Assert.Equal(0, Turn(world, zone));
            int fullHp = world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp);
            int playerHp = fullHp;

            // The player ends the turn; each enemy bites in the enemy turn, for the constant its bite's graph deals.
            SendCommand(udpClient, worldClient, new WorldCommandEndTurnAction(player), player);
            world = FollowServer(udpClient, worldClient,
                state => Phase(state, zone) == TurnPhase.PlayerTurn && Turn(state, zone) == 1);
            Assert.Equal(TurnPhase.PlayerTurn, Phase(world, zone));
            Assert.True(enemyUnitData.EditorAndTestDefaultAIStates.Single().EvaluationBlocks.Single().GetActions().Single().TryGetAbility(out AIAbilityData biteAbility));
            playerHp -= enemies.Count * Amount(Graph(biteAbility.GetAbility()));
            Assert.Equal(playerHp, world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));

            // In the new turn the player mends, healing for the constant its graph heals, up to the HP the player began with.
            AbilityData mend = assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().StarterAbilities
                .Single(ability => Graph(ability)?.nodes.Any(node => node is HealFlatAmountActionNode) == true);
            SendCommand(udpClient, worldClient, new WorldCommandPlayAbility(player, world.GetAbilityDBRo().FindAbilityInUseByDataId(player, mend.Guid, false),
                world.GetWorldBoardDBRo().GetEntityPosition(player), Fix.Zero), player);
            world = FollowServer(udpClient, worldClient, state => state.GetUnitCombatDBRo().GetFunctionalStat(player, Hp) != playerHp);
            Assert.Equal(Math.Min(fullHp, playerHp + Amount(Graph(mend))), world.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));
        }

        // The player's Strike takes its graph's damage off an enemy; struck down turn by turn, the
        // enemies die, and the victory drops the encounter's loot around the zone and spawns its
        // vestige draft there.
        [Fact]
        public void StrikesKillTheEnemiesAndTheVictoryDropsTheEncountersLoot()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat();
            WorldState.IReadonly world = worldClient.GetWorldStateRo();
            Assert.True(assetLibrary.TryGetData(world.GetCombatZoneDBRo().GetLootToSpawnOnVictory(zone), out LootTableData victoryLoot));
            string draftGuid = Assert.Single(world.GetCombatZoneDBRo().GetInteractablesToSpawnOnVictory(zone));
            EntityHandle enemy = world.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).First();
            int enemyHp = world.GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp);

            world = Strike(udpClient, worldClient, player, enemy);
            Assert.Equal(enemyHp - Amount(Graph(StrikeAbility())), world.GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp));

            world = WinCombat(udpClient, worldClient, player, zone);
            Assert.Equal(TurnPhase.FINAL, Phase(world, zone));
            Assert.Empty(world.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy));
            FixVec2 zonePosition = world.GetWorldBoardDBRo().GetEntityPosition(zone);
            Ares.Range lootRadius = assetLibrary.GetOrLoadGlobalGameData().GetLootSpawningRadiusMinMax();
            var droppedLoot = new List<string>();
            foreach (EntityHandle loot in world.GetLootDBRo().GetLootContexts())
            {
                droppedLoot.Add(world.GetLootDBRo().GetItemDataId(loot));
                Fix distance = (world.GetWorldBoardDBRo().GetEntityPosition(loot) - zonePosition).GetMagnitude();
                Assert.InRange(distance, lootRadius.minRange.ToFix(), lootRadius.maxRange.ToFix());
            }
            Assert.Equal(victoryLoot.GetExplicitLootItems().Select(LootGuid).OrderBy(guid => guid), droppedLoot.OrderBy(guid => guid));
            Assert.True(FindInteractable(world, data => data.Guid == draftGuid, out _).IsValid);
        }

        // After the victory the player picks each loot up, as touching it sends: the equipment
        // goes onto the player's paperdoll, equipped, and the currency into the player's purse.
        [Fact]
        public void PickedUpLootEquipsItsItemAndFillsThePurse()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat();
            WorldState.IReadonly world = WinCombat(udpClient, worldClient, player, zone);
            List<EntityHandle> loot = world.GetLootDBRo().GetLootContexts().ToList();
            List<string> lootGuids = loot.Select(lootHandle => world.GetLootDBRo().GetItemDataId(lootHandle)).ToList();
            Assert.True(assetLibrary.TryGetData(lootGuids.Single(guid => assetLibrary.TryGetData(guid, out EquipmentData _, false)), out EquipmentData equipment));
            Assert.True(assetLibrary.TryGetData(lootGuids.Single(guid => assetLibrary.TryGetData(guid, out CurrencyData _, false)), out CurrencyData currency));
            long purse = world.GetInventoryDBRo().GetCurrencyAmount(player, currency.CurrencyType);

            foreach (EntityHandle lootHandle in loot)
            {
                SendCommand(udpClient, worldClient, new WorldCommandPickUpAndDropLoot(player, lootHandle, Handle<Inventory>.Invalid), player);
                world = FollowServer(udpClient, worldClient, state => !state.GetLootDBRo().GetHasEntity(lootHandle));
            }
            Assert.Empty(world.GetLootDBRo().GetLootContexts());
            Assert.Single(world.GetInventoryDBRo().GetInventoryStates(player, InventoryLocationType.Paperdoll), inventoryHandle =>
                InventoryDBHelper.TryGetItemData(world.GetInventoryDBRo().GetItemEntityHandle(player, inventoryHandle, false), world, assetLibrary, out IItemable itemData, false) && itemData.Guid == equipment.Guid);
            Assert.Equal(purse + currency.BaseAmountBeforeMultipliers, world.GetInventoryDBRo().GetCurrencyAmount(player, currency.CurrencyType));
        }

        // After the victory the player takes the vestige draft, as the interact input sends it: it
        // offers the vestige of its choice's loot list, and the drafted vestige is equipped.
        [Fact]
        public void VictorysVestigeDraftOffersItsVestigeAndEquipsTheDraftedOne()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat();
            WorldState.IReadonly world = WinCombat(udpClient, worldClient, player, zone);
            string draftGuid = Assert.Single(world.GetCombatZoneDBRo().GetInteractablesToSpawnOnVictory(zone));
            EntityHandle draft = FindInteractable(world, data => data.Guid == draftGuid, out InteractableData draftData);
            Assert.True(InteractableHelper.TryGetInteractionStateTransition(draft, player, InteractionStateTransitionTrigger.PlayerInput, world.GetInteractableDBRo(), assetLibrary,
                out _, out _, out InteractionStateTransition transition));
            SendCommand(udpClient, worldClient, new WorldCommandEntityInteractionStateChange(player, draft, transition.GetTransitionHandle(), transition.MustBeScheduled()), player);
            world = FollowServer(udpClient, worldClient, state => state.GetItemDraftDBRo().GetContextHandlesForActiveDrafts(player).Any());

            EntityHandle context = Assert.Single(world.GetItemDraftDBRo().GetContextHandlesForActiveDrafts(player));
            var offered = new List<EntityHandle>();
            var offeredGuids = new List<string>();
            Assert.True(world.GetItemDraftDBRo().TryGetDraftableItemsForActiveDraft(player, context, offered, offeredGuids));
            LootTicketData vestigeTicket = Assert.Single(Assert.Single(draftData.ItemDraftData.Choices).LootList.LootTickets);
            Assert.Equal(LootGuid(vestigeTicket.GetLootData()), Assert.Single(offeredGuids));

            // The player picks it on the draft screen.
            SendCommand(udpClient, worldClient, new WorldCommandItemDraftEnd(player, context, offered.Single()), player);
            world = FollowServer(udpClient, worldClient, state => state.GetInventoryDBRo().GetInventoryStates(player, InventoryLocationType.Paperdoll)
                .Any(inventoryHandle => state.GetInventoryDBRo().GetItemEntityHandle(player, inventoryHandle, false) == offered.Single()));
            Assert.Single(world.GetInventoryDBRo().GetInventoryStates(player, InventoryLocationType.Paperdoll),
                inventoryHandle => world.GetInventoryDBRo().GetItemEntityHandle(player, inventoryHandle, false) == offered.Single());
        }

        // The player abandons the run from the pause screen in the middle of the combat: the run
        // ends in defeat and its stage is lost.
        [Fact]
        public void AbandoningTheRunInCombatEndsItInDefeat()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat();
            Assert.NotEqual(RunEndType.Defeat, worldClient.GetWorldStateRo().GetRunTrackingDBRo().GetRunEndType());

            SendCommand(udpClient, worldClient, new WorldCommandAbandonRunParty(player), player);
            WorldState.IReadonly world = FollowServer(udpClient, worldClient, state => state.GetRunTrackingDBRo().GetRunEndType() == RunEndType.Defeat);
            Assert.Equal(RunEndType.Defeat, world.GetRunTrackingDBRo().GetRunEndType());
            Assert.True(world.GetStageRecordDBRo().GetStageLost());
        }

        // The player only ends turns, and the enemies bite until the player dies: the combat is
        // over and the run is lost.
        [Fact]
        public void TheRunIsLostWhenTheEnemiesKillThePlayer()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone) = StartCombat();
            WorldState.IReadonly world = worldClient.GetWorldStateRo();
            for (int i = 0; i < 50 && Phase(world, zone) == TurnPhase.PlayerTurn; ++i)
            {
                int turn = Turn(world, zone);
                SendCommand(udpClient, worldClient, new WorldCommandEndTurnAction(player), player);
                world = FollowServer(udpClient, worldClient, state => Phase(state, zone) == TurnPhase.FINAL || (Phase(state, zone) == TurnPhase.PlayerTurn && Turn(state, zone) > turn));
            }
            Assert.Equal(TurnPhase.FINAL, Phase(world, zone));
            Assert.True(world.GetUnitCombatDBRo().IsPermanentlyDead(player));
            Assert.Equal(RunEndType.Defeat, world.GetRunTrackingDBRo().GetRunEndType());
            Assert.True(world.GetStageRecordDBRo().GetStageLost());
        }

        private AbilityData StrikeAbility()
        {
            return assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().StarterAbilities
                .Single(ability => Graph(ability)?.nodes.Any(node => node is DamageFlatAmountActionNode) == true);
        }

        // The player strikes at the enemy's position, as the ability's targeting sends it.
        private WorldState.IReadonly Strike(UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle enemy)
        {
            WorldState.IReadonly world = worldClient.GetWorldStateRo();
            int enemyHp = world.GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp);
            SendCommand(udpClient, worldClient, new WorldCommandPlayAbility(player, world.GetAbilityDBRo().FindAbilityInUseByDataId(player, StrikeAbility().Guid, false),
                world.GetWorldBoardDBRo().GetEntityPosition(enemy), Fix.Zero), player);
            return FollowServer(udpClient, worldClient, state => !state.GetUnitCombatDBRo().GetHasEntity(enemy) || state.GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp) != enemyHp);
        }

        // The player strikes the enemies down, ending the turn whenever Strike's cost can't be
        // paid, until the combat is over.
        private WorldState.IReadonly WinCombat(UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, EntityHandle zone)
        {
            WorldState.IReadonly world = worldClient.GetWorldStateRo();
            ResourceCost cost = StrikeAbility().GetResourceCosts().Single();
            for (int i = 0; i < 20 && Phase(world, zone) == TurnPhase.PlayerTurn; ++i)
            {
                if (world.GetUnitResourceDBRo().GetResourceCount(player, cost.ResourceType) < cost.Amount)
                {
                    int turn = Turn(world, zone);
                    SendCommand(udpClient, worldClient, new WorldCommandEndTurnAction(player), player);
                    world = FollowServer(udpClient, worldClient, state => Phase(state, zone) == TurnPhase.PlayerTurn && Turn(state, zone) > turn);
                    continue;
                }
                world = Strike(udpClient, worldClient, player, world.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).First());
                world = FollowServer(udpClient, worldClient, state => Phase(state, zone) != TurnPhase.PlayerTurn || state.GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).Any());
            }
            return world;
        }

        internal static string LootGuid(LootData lootData)
        {
            Assert.True(lootData.TryGetLoot(out IItemable item, out _));
            return item.Guid;
        }

        internal static ActionGraph Graph(AbilityData ability)
        {
            return ability.GetActionDataWrappers().FirstOrDefault().GetAction()?.GetActionGraph();
        }

        internal static int Amount(ActionGraph graph)
        {
            return graph.nodes.OfType<IntegerConstantNode>().Single().GetInteger("output", null);
        }

        internal static TurnPhase Phase(WorldState.IReadonly world, EntityHandle zone)
        {
            return world.GetCombatZoneDBRo().TryGetCombatStateRo(zone, out CombatState.IReadonly combatState) ? combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() : TurnPhase.INITIAL;
        }

        internal static int Turn(WorldState.IReadonly world, EntityHandle zone)
        {
            return world.GetCombatZoneDBRo().TryGetCombatStateRo(zone, out CombatState.IReadonly combatState) ? combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn() : -1;
        }

        [Fact]
        public void CustomizationInTheHubSetsTheHairstyleAndSkinTone()
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle localEntHandle, _) = JoinWithLoadedCharacter(GameParameters.HubWorldParameter);

            // The customization screen sends the look the player picked: a hairstyle the data offers and a skin tone.
            EquipmentData hairstyle = assetLibrary.GetDataList<EquipmentData>().Last(equipment => equipment.EquipmentType == EquipmentType.Hair);
            var skinTone = new FixColor3(Fix.Half, Fix.Quarter, Fix.One);
            SendCommand(udpClient, worldClient, new WorldCommandSetPlayerCustomization(localEntHandle, skinTone, hairstyle.Guid), localEntHandle);

            WorldState.IReadonly worldState = FollowServer(udpClient, worldClient, world => HasInnateEquipment(world, localEntHandle, hairstyle.Guid));
            Assert.True(HasInnateEquipment(worldState, localEntHandle, hairstyle.Guid));
            Assert.Equal(skinTone, CharacterAppearanceHelper.GetCharacterBodyTint(localEntHandle, worldState.GetInventoryDBRo(), assetLibrary.GetOrLoadGlobalGameData()));
        }

        private static bool HasInnateEquipment(WorldState.IReadonly worldState, EntityHandle localEntHandle, string equipmentGuid)
        {
            return worldState.GetInventoryDBRo().GetInventoryStates(localEntHandle, InventoryLocationType.Innate).Any(inventory =>
                worldState.GetEquipmentDBRo().GetEquipmentDataId(worldState.GetInventoryDBRo().GetItemEntityHandle(localEntHandle, inventory)) == equipmentGuid);
        }

        // The player's class, with each of its starter abilities in use.
        private static void AssertHasClass(WorldState.IReadonly worldState, EntityHandle localEntHandle, CharacterClassData characterClass)
        {
            Assert.True(worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false));
            Assert.Equal(characterClass.Guid, classId);
            Assert.NotEmpty(characterClass.StarterAbilities);
            foreach (AbilityData starterAbility in characterClass.StarterAbilities)
            {
                Assert.True(worldState.GetAbilityDBRo().FindAbilityInUseByDataId(localEntHandle, starterAbility.Guid, false).IsValid);
            }
        }

        // Connects the player to a world on the in-process server and follows it until the
        // character has loaded (once the backend has answered the server).
        private (UdpClientLocal, WorldClient, EntityHandle, WorldState.IReadonly) JoinWithLoadedCharacter(string world, bool hubRunStage = false)
        {
            (MockNetworkPorts mockNetworkPorts, GamePlacementWrapper placement) = StartSoloRunServer(world, hubRunStage);
            UdpClientLocal udpClient = Connect(mockNetworkPorts, placement, PlayerId);
            var player = new EntityHandle(TakeMessage(udpClient, FbMessageType.FbClientConnectionObject).AsFbClientConnectionObject().connection.GetEntityId());
            WorldClient worldClient = CreateWorldClient(TakeMessage(udpClient, FbMessageType.FbInitialWorldSync).AsFbInitialWorldSync());
            return (udpClient, worldClient, player, FollowServer(udpClient, worldClient, state => IsCharacterLoaded(state, player)));
        }

        private static bool IsCharacterLoaded(WorldState.IReadonly worldState, EntityHandle localEntHandle)
        {
            return worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(localEntHandle, out string classId, false) && !string.IsNullOrEmpty(classId);
        }

        // Connects the player to a run on the in-process server, on the stage a run started from the
        // hub begins with (the intro stage's victory ends its run), and takes the stage's
        // combat-start vote, as the interact input sends it; returns once the player's turn began.
        private (UdpClientLocal, WorldClient, EntityHandle, EntityHandle) StartCombat(Action<WorldState.IReadonly, EntityHandle> beforeVote = null)
        {
            (UdpClientLocal udpClient, WorldClient worldClient, EntityHandle player, WorldState.IReadonly world) = JoinWithLoadedCharacter(GameParameters.RunWorldParameter, true);
            EntityHandle zone = Assert.Single(world.GetCombatZoneDBRo().GetCombatZones());
            EntityHandle vote = world.GetInteractableDBRo().GetInteractables().Single(interactable => world.GetInteractableDBRo().GetEntityLinkedTo(interactable) == zone);
            Assert.Equal(assetLibrary.GetOrLoadGlobalGameData().GetCombatStartVote().Guid, world.GetInteractableDBRo().GetInteractableDataGuid(vote));
            beforeVote?.Invoke(world, zone);
            Assert.True(InteractableHelper.TryGetInteractionStateTransition(vote, player, InteractionStateTransitionTrigger.PlayerInput, world.GetInteractableDBRo(), assetLibrary,
                out _, out _, out InteractionStateTransition transition));
            SendCommand(udpClient, worldClient, new WorldCommandEntityInteractionStateChange(player, vote, transition.GetTransitionHandle(), transition.MustBeScheduled()), player);
            Assert.Equal(TurnPhase.PlayerTurn, Phase(FollowServer(udpClient, worldClient, state => Phase(state, zone) == TurnPhase.PlayerTurn), zone));
            return (udpClient, worldClient, player, zone);
        }

        // The client's copy of the server's world, from the initial world sync, with the navigation
        // meshes of the unlocked chunks as the client's network system loads them.
        private WorldClient CreateWorldClient(InitialWorldSync initialWorldSync)
        {
            // The player's analytics identity, as PlayerAccountSystem sets it at sign-in.
            var analyticsIdentity = new AnalyticsIdentity();
            analyticsIdentity.SetCommonProperties(new AnalyticsEvent.CommonProperties { producerType = AnalyticsEvent.ProducerType.Client, buildNumber = DeployServerLocal.DefaultBuildNumber, producerId = PlayerId });
            var worldClient = new WorldClient();
            worldClient.Setup(ServerConfig.ServerType.Local, OfflineType.OfflineSoloRun, analyticsIdentity, assetLibrary);
            worldClient.SetInitialWorldSync(initialWorldSync);
            WorldState.IReadonly world = worldClient.GetWorldStateRo();
            worldClient.GetNavigation().UnloadNavMeshAssetAll();
            foreach (EntityHandle stageChunk in world.GetWorldGenerationDBRo().GetActiveStageChunks().Where(world.GetWorldGenerationDBRo().GetChunkIsUnlocked))
            {
                Assert.True(world.GetScriptableObjectDBRo().TryGetGuid(stageChunk, out string chunkGuid));
                FixVec2 position = world.GetWorldBoardDBRo().GetEntityPosition(stageChunk);
                Assert.True(worldClient.GetNavigation().LoadNavMeshAsset(chunkGuid, stageChunk, new FixVec3(position.X, Fix.Zero, position.Y), true));
            }
            return worldClient;
        }

        // Follows the server's frames as the client's WorldClient does, until the condition holds
        // for the server's world and the frames that have arrived are all taken.
        private WorldState.IReadonly FollowServer(UdpClientLocal udpClient, WorldClient worldClient, Func<WorldState.IReadonly, bool> condition)
        {
            for (int i = 0; i < MaxFrames && (!condition(worldClient.GetWorldStateRo()) || HasMessage(udpClient, FbMessageType.FbWorldStateFramePackageMinimized)); ++i)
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
        private (MockNetworkPorts, GamePlacementWrapper) StartSoloRunServer(string world, bool hubRunStage = false)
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
                    new GameParameter(GameParameterKey.WorldStageOverride, hubRunStage ? assetLibrary.GetOrLoadGlobalGameData().GetStandardRunConfigurationData().InitialStage.Guid : string.Empty),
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
            List<FbMessageTypeUnion> inbox = null;
            FbMessageTypeUnion found = null;
            RunFramesUntil(() =>
            {
                inbox = Receive(udpClient);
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

        private bool HasMessage(UdpClientLocal udpClient, FbMessageType messageType)
        {
            return Receive(udpClient).Exists(message => message.Type == messageType);
        }

        // What has arrived joins the client's inbox.
        private List<FbMessageTypeUnion> Receive(UdpClientLocal udpClient)
        {
            if (!inboxes.TryGetValue(udpClient, out List<FbMessageTypeUnion> inbox))
            {
                inboxes[udpClient] = inbox = new List<FbMessageTypeUnion>();
            }
            byte[] bytes;
            while ((bytes = udpClient.Receive()) != null)
            {
                inbox.Add(UdpMessage.DeserializeFromBinary(bytes).message);
            }
            return inbox;
        }
    }
}
