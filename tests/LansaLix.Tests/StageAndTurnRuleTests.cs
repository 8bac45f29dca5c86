using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The rules of stages and turns on a fresh WorldState: the turn clock of a combat zone, when
    /// combat counts as finished, the stage seed, the run's villain and the single-player check.
    /// </summary>
    // The villain vote takes a pooled list: the engine's pools are static.
    [Collection("EngineLoop")]
    public class StageAndTurnRuleTests
    {
        /// <summary>
        /// An asset library with no assets: the engine reads GlobalGameData through it and gets
        /// the defaults.
        /// </summary>
        sealed class EmptyAssetLibrary : AssetLibrary
        {
            public EmptyAssetLibrary() : base(true) { }

            protected override AssetLibraryManifest CreateManifest()
            {
                return new AssetLibraryManifest();
            }

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry)
            {
                return new YamlTextResult(null, 0);
            }
        }

        static EntityHandle AddCombatZone(WorldState worldState)
        {
            EntityHandle combatZoneHandle = worldState.GetEntityDB().AddEntity(EntityType.CombatZone);
            worldState.GetCombatZoneDB().RegisterEntity(combatZoneHandle);
            return combatZoneHandle;
        }

        static TurnPhaseStateMachine GetTurnClock(WorldState worldState, EntityHandle combatZoneHandle)
        {
            Assert.True(worldState.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo));
            return ((CombatState)combatStateRo).turnPhaseStateMachine;
        }

        [Fact]
        public void TurnPhasesRunInOrderAndWrapToTheNextTurnUntilTheCombatIsFinished()
        {
            WorldState worldState = new WorldState();
            EntityHandle combatZoneHandle = AddCombatZone(worldState);
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();
            TurnPhaseStateMachine turnClock = GetTurnClock(worldState, combatZoneHandle);

            // A zone in INITIAL hasn't started: it is no active combat.
            Assert.Equal(TurnPhase.INITIAL, combatZoneDb.GetTurnPhase(combatZoneHandle));
            Assert.False(combatZoneDb.GetFirstActiveCombatZone().IsValid);

            TurnPhase[] phases =
            {
                TurnPhase.StartEnemyTurn, TurnPhase.EnemyTurn, TurnPhase.EndEnemyTurn, TurnPhase.StartPlayerTurn,
                TurnPhase.PlayerTurn, TurnPhase.EndPlayerTurn, TurnPhase.BoardEffects,
            };
            foreach (TurnPhase expected in phases)
            {
                turnClock.AdvanceTurnPhase(out TurnPhase newTurnPhase, out int turnIndex);
                Assert.Equal(expected, newTurnPhase);
                Assert.Equal(0, turnIndex);
                Assert.Equal(combatZoneHandle, combatZoneDb.GetFirstActiveCombatZone());
            }

            // After BoardEffects the next turn starts with the enemy, never at FINAL.
            turnClock.AdvanceTurnPhase(out TurnPhase wrappedPhase, out int nextTurn);
            Assert.Equal(TurnPhase.StartEnemyTurn, wrappedPhase);
            Assert.Equal(1, nextTurn);

            // A finished combat stays finished and is no longer active.
            CombatZoneDBHelper.SetCombatFinished(combatZoneHandle, combatZoneDb);
            turnClock.AdvanceTurnPhase(out TurnPhase finalPhase, out _);
            Assert.Equal(TurnPhase.FINAL, finalPhase);
            Assert.True(CombatZoneDBHelper.IsCombatFinished(combatZoneHandle, combatZoneDb));
            Assert.False(CombatZoneDBHelper.IsCombatActive(combatZoneHandle, combatZoneDb));
            Assert.False(combatZoneDb.GetFirstActiveCombatZone().IsValid);
        }

        [Fact]
        public void CombatIsUnfinishedUntilEveryZoneIsFinished()
        {
            WorldState worldState = new WorldState();
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();
            Assert.False(CombatZoneDBHelper.IsAnyUnfinishedCombat(combatZoneDb));

            // A zone that hasn't started counts as unfinished.
            EntityHandle first = AddCombatZone(worldState);
            EntityHandle second = AddCombatZone(worldState);
            Assert.True(CombatZoneDBHelper.IsAnyUnfinishedCombat(combatZoneDb));

            // Finishing with an invalid handle finishes nothing.
            CombatZoneDBHelper.SetCombatFinished(EntityHandle.InvalidEntity, combatZoneDb);
            Assert.False(CombatZoneDBHelper.IsCombatFinished(first, combatZoneDb));
            Assert.False(CombatZoneDBHelper.IsCombatFinished(EntityHandle.InvalidEntity, combatZoneDb));

            CombatZoneDBHelper.SetCombatFinished(second, combatZoneDb);
            Assert.True(CombatZoneDBHelper.IsAnyUnfinishedCombat(combatZoneDb));
            CombatZoneDBHelper.SetCombatFinished(first, combatZoneDb);
            Assert.False(CombatZoneDBHelper.IsAnyUnfinishedCombat(combatZoneDb));

            // A player with no unit combat entry is in no zone and so in no combat.
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            Assert.False(CombatZoneDBHelper.GetCombatZoneHandle(player, worldState.GetUnitCombatDBRo()).IsValid);
            Assert.False(CombatZoneDBHelper.IsInCombat(player, worldState.GetUnitCombatDBRo(), combatZoneDb));
        }

        [Fact]
        public void ARequestedStageSeedIsKeptUnlessADailyChallengeSetsIt()
        {
            WorldState worldState = new WorldState();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            StageGenerationParameters genParams = new StageGenerationParameters { stageGuid = "stage-guid", seed = 1234 };

            Assert.Equal(1234, StageGenerator.DetermineRNGSeed(worldGenerationDb, genParams));

            // A challenge that is set but not flagged as the run's daily challenge changes nothing.
            worldGenerationDb.SetCurrentDailyChallenge(new ActiveDailyChallenge(77, 1, 0, 0, new List<string>(), "villain-guid",
                new List<string>(), new List<string>(), new List<string>()));
            Assert.Equal(1234, StageGenerator.DetermineRNGSeed(worldGenerationDb, genParams));

            // The daily challenge's seed wins over the requested one, so every player gets the same layout.
            worldGenerationDb.SetIsDailyChallenge(true);
            Assert.Equal(77, StageGenerator.DetermineRNGSeed(worldGenerationDb, genParams));
        }

        [Fact]
        public void TheRunsVillainIsSetOnlyOnce()
        {
            EmptyAssetLibrary assetLibrary = new EmptyAssetLibrary();
            assetLibrary.Initialize();
            WorldEngine worldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            worldEngine.BindAssetLibrary(assetLibrary);
            WorldState worldState = new WorldState();
            WorldStateChanges changes = new WorldStateChanges();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();

            worldGenerationDb.AddPendingVillain("villain-a");
            worldGenerationDb.AddPendingVillain("villain-b");
            WorldGenerationHelper.SetVillainForRun("villain-a", worldEngine, worldState, assetLibrary, changes);
            Assert.Equal("villain-a", worldGenerationDb.GetVillainGuid());
            Assert.False(worldGenerationDb.TryFindPendingVillain("villain-b", out _));
            Assert.Contains(changes.WorldStateChangesListRo, change => change is WorldStateChangeVillainVoteFinished);

            // A later vote keeps the villain, reports nothing and leaves new pending villains alone.
            worldGenerationDb.AddPendingVillain("villain-c");
            int changeCount = changes.WorldStateChangesListRo.Count;
            WorldGenerationHelper.SetVillainForRun("villain-c", worldEngine, worldState, assetLibrary, changes);
            Assert.Equal("villain-a", worldGenerationDb.GetVillainGuid());
            Assert.True(worldGenerationDb.TryFindPendingVillain("villain-c", out _));
            Assert.Equal(changeCount, changes.WorldStateChangesListRo.Count);
        }

        [Fact]
        public void TheHubIsNeverASinglePlayerRun()
        {
            WorldState worldState = new WorldState();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            worldGenerationDb.SetMaxPlayerCount(1);

            worldGenerationDb.SetStageGuid("stage-guid");
            Assert.True(worldGenerationDb.IsSinglePlayerRun());

            worldGenerationDb.SetStageGuid("r3xJS9yy");
            Assert.True(worldGenerationDb.IsCurrentWorldHub());
            Assert.False(worldGenerationDb.IsSinglePlayerRun());

            worldGenerationDb.SetStageGuid("stage-guid");
            worldGenerationDb.SetMaxPlayerCount(2);
            Assert.False(worldGenerationDb.IsSinglePlayerRun());
        }
    }
}
