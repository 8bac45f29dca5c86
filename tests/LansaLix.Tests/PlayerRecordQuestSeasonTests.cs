/*
 * Tests season, player record and quest tracking rules by calling the helpers directly.
 * CreateWorld builds a library that serves the Assets table as YAML text, binds it to an offline
 * solo WorldEngine, and pairs them with an empty WorldState. Each test adds a unit entity,
 * registers it with the database under test, calls a helper, and checks that database and the
 * WorldStateChanges list. GlobalGameData links the current season and the patch data and sets a
 * tracked quest limit of 1, which the tracking test depends on.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The rules of player records, quests and seasons, through the helpers the world commands call, on a
    /// fresh WorldState and a small asset library of YAML assets written here.
    /// </summary>
    [Collection("EngineLoop")]
    public class PlayerRecordQuestSeasonTests
    {
        /// <summary>
        /// The same value appears in each Ref, in each manifest entry's AssetID and in each YAML
        /// header, so a reference and the asset it names carry the same fileID.
        /// </summary>
        private const long MainFileID = 11400000;
        /// <summary>
        /// Each guid below is used as its asset's AssetID guid, its dataId and its YAML id field,
        /// and as the target of any Ref to that asset.
        /// </summary>
        private const string GlobalGameDataGuid = "10000000000000000000000000000001";
        private const string SeasonGuid = "10000000000000000000000000000002";
        private const string OtherSeasonGuid = "10000000000000000000000000000003";
        private const string RewardListGuid = "10000000000000000000000000000004";
        private const string PatchGuid = "10000000000000000000000000000005";
        private const string PerpetualRecordGuid = "10000000000000000000000000000006";
        private const string QuestOnlyRecordGuid = "10000000000000000000000000000007";
        private const string SideQuestGuid = "10000000000000000000000000000008";
        private const string OtherSideQuestGuid = "10000000000000000000000000000009";
        private const string TaskQuestGuid = "1000000000000000000000000000000a";
        private const string RunQuestGuid = "1000000000000000000000000000000b";
        private const string OtherRunQuestGuid = "1000000000000000000000000000000c";
        private const string UntrackableQuestGuid = "1000000000000000000000000000000d";
        private const string ByteRecordGuid = "1000000000000000000000000000000e";
        /// <summary>
        /// Written into the Patch asset's YAML and expected as the version that patching stamps on
        /// a player.
        /// </summary>
        private const int CurrentPatchVersion = 3;

        /// <summary>
        /// Each tuple holds the asset name, the full class name, the guid and the indented YAML
        /// fields. YamlAssetLibrary turns each tuple into one manifest entry.
        /// </summary>
        private static readonly (string name, string className, string guid, string yaml)[] Assets =
        {
            ("GlobalTuning/GlobalGameData", "LansaLix.Ares.SharedSOs.GlobalGameData", GlobalGameDataGuid, Yaml(
                "currentSeasonData: " + Ref(SeasonGuid),
                "playerRecordPatchData: " + Ref(PatchGuid),
                "maxTrackedQuests: 1")),
            // Repeatable quests: never finished, so they can be tracked.
            Quest("SideQuest", SideQuestGuid, QuestType.Side),
            Quest("OtherSideQuest", OtherSideQuestGuid, QuestType.Side),
            Quest("TaskQuest", TaskQuestGuid, QuestType.Task),
            Quest("RunQuest", RunQuestGuid, QuestType.RunOnly),
            Quest("OtherRunQuest", OtherRunQuestGuid, QuestType.RunOnly),
            Quest("UntrackableQuest", UntrackableQuestGuid, QuestType.Side, "untrackable: 1"),
            // Rewards at levels 1 and 3: the season's max level is 3.
            ("Season", "LansaLix.Ares.SharedSOs.SeasonData", SeasonGuid, Yaml(
                "seasonRewardListData: " + Ref(RewardListGuid))),
            ("OtherSeason", "LansaLix.Ares.SharedSOs.SeasonData", OtherSeasonGuid, Yaml(
                "seasonRewardListData: " + Ref(RewardListGuid))),
            ("RewardList", "LansaLix.Ares.SharedSOs.SeasonRewardListData", RewardListGuid, Yaml(
                "seasonRewardsForLevel:",
                "  - level: 1",
                "  - level: 3")),
            ("Patch", "LansaLix.Ares.SharedSOs.PlayerRecordPatchData", PatchGuid, Yaml(
                "currentPatchVersion: " + CurrentPatchVersion,
                "entries: []")),
            ("PerpetualRecord", "LansaLix.Ares.PlayerRecordVariableData", PerpetualRecordGuid, Yaml(
                "setId: 1",
                "dataType: " + (int)PlayerRecordVariableDataType.Integer,
                "lifetime: " + (int)PlayerRecordVariableLifetime.Perpetual)),
            ("QuestOnlyRecord", "LansaLix.Ares.PlayerRecordVariableData", QuestOnlyRecordGuid, Yaml(
                "setId: 1",
                "setPosition: 1",
                "dataType: " + (int)PlayerRecordVariableDataType.Integer,
                "lifetime: " + (int)PlayerRecordVariableLifetime.QuestObjectiveOnly)),
            ("ByteRecord", "LansaLix.Ares.PlayerRecordVariableData", ByteRecordGuid, Yaml(
                "setId: 2",
                "dataType: " + (int)PlayerRecordVariableDataType.Byte,
                "lifetime: " + (int)PlayerRecordVariableLifetime.Perpetual)),
        };

        /// <summary>
        /// Every quest gets its type as the enum's integer and repeatable: 1, followed by any extra
        /// fields. With no extras, Yaml() returns an empty string. For example, UntrackableQuest
        /// gets three lines: questType, repeatable and untrackable.
        /// </summary>
        private static (string, string, string, string) Quest(string name, string guid, QuestType questType, params string[] fields) =>
            (name, "LansaLix.Ares.SharedSOs.QuestData", guid, Yaml("questType: " + (int)questType, "repeatable: 1") + Yaml(fields));

        /// <summary>
        /// Builds an inline reference map, for example "{fileID: 11400000, guid:
        /// 10000000000000000000000000000002, type: 2}" for the season.
        /// </summary>
        private static string Ref(string guid) => "{fileID: " + MainFileID + ", guid: " + guid + ", type: 2}";

        /// <summary>
        /// Indents each field by two spaces and ends it with a newline, so the fields sit under
        /// "MonoBehaviour:" in the header built in the constructor. Yaml("a: 1", "b: 2") gives "
        /// a: 1\n  b: 2\n". A field such as "  - level: 1" ends up four spaces deep, as a list item
        /// under seasonRewardsForLevel.
        /// </summary>
        private static string Yaml(params string[] fields) => string.Concat(Array.ConvertAll(fields, field => "  " + field + "\n"));

        /// <summary>Reads the assets above as YAML text.</summary>
        private sealed class YamlAssetLibrary : AssetLibrary
        {
            /// <summary>
            /// Filled in the constructor and returned unchanged from CreateManifest.
            /// </summary>
            private readonly AssetLibraryManifest manifest = new AssetLibraryManifest();
            /// <summary>
            /// Keyed by the same Entry objects that are added to the manifest. The indexer in
            /// LoadYamlTextOrBinary throws KeyNotFoundException for any entry that is not a key
            /// here.
            /// </summary>
            private readonly Dictionary<AssetLibraryManifest.Entry, string> yamlTexts = new Dictionary<AssetLibraryManifest.Entry, string>();

            /// <summary>
            /// The manifest and texts are complete once construction ends, which is before
            /// CreateWorld calls Initialize.
            /// </summary>
            public YamlAssetLibrary() : base(false)
            {
                foreach ((string name, string className, string guid, string yaml) in Assets)
                {
                    var entry = new AssetLibraryManifest.Entry { assetID = new AssetID(MainFileID, guid), name = name, className = className, dataId = guid };
                    manifest.entries.Add(entry);
                    // Each text is a single YAML document: a header carrying m_Name and id,
                    // followed by the asset's own fields.
                    yamlTexts[entry] = "--- !u!114 &" + MainFileID + "\nMonoBehaviour:\n  m_Name: " + name + "\n  id: " + guid + "\n" + yaml;
                }
                // Runs once, after every entry has been added to the manifest.
                AssetLibraryServerDesktop.SetManifestClassTypes(manifest, "Assembly-CSharp");
            }

            protected override AssetLibraryManifest CreateManifest() => manifest;

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry) => new YamlTextResult(yamlTexts[entry], 1);
        }

        /// <summary>
        /// Every call returns a new library, engine and state, so no test shares world data with
        /// another. The season tests discard the engine.
        /// </summary>
        private static (WorldEngine, WorldState, AssetLibrary) CreateWorld()
        {
            var assetLibrary = new YamlAssetLibrary();
            assetLibrary.Initialize();
            var worldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            worldEngine.BindAssetLibrary(assetLibrary);
            return (worldEngine, new WorldState(), assetLibrary);
        }

        [Fact]
        public void SeasonLevelStopsRisingOnceItReachesTheSeasonsMaxLevel()
        {
            (WorldEngine _, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            // The player has to be registered with SeasonDB before its progress is loaded into it.
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            worldState.GetSeasonDB().RegisterEntity(player);

            // Loaded progress without a season guid is skipped; the rest is kept.
            SeasonHelper.LoadSeasonsProgressData(player, SeasonGuid, new[]
            {
                new LansaLix.Ares.Networking.SeasonProgress { progressForSeasonDataGuid = "", progressLevelForSeason = 9 },
                new LansaLix.Ares.Networking.SeasonProgress { progressForSeasonDataGuid = SeasonGuid, progressLevelForSeason = 2 },
            }, 0, worldState);
            // The entry with the empty guid, at level 9, is dropped. The entry for the current
            // season supplies the selected level of 2.
            Assert.Equal(2, worldState.GetSeasonDBRo().GetSelectedSeasonRewardsProgressLevel(player));
            // Because the empty-guid entry was never stored, looking up by "" returns 0 and not 9.
            Assert.Equal(0, worldState.GetSeasonDBRo().GetSeasonRewardsProgressLevel(player, ""));

            // Below the last listed level (3) the level rises; at it, it stays.
            Assert.True(SeasonHelper.TryIncrementSelectedSeasonRewardsProgressLevel(player, 1, worldState, assetLibrary));
            // 2 + 1 = 3, which is the highest level in the reward list.
            Assert.Equal(3, worldState.GetSeasonDBRo().GetSelectedSeasonRewardsProgressLevel(player));
            // At level 3, a further increment of 1 is refused and returns false.
            Assert.False(SeasonHelper.TryIncrementSelectedSeasonRewardsProgressLevel(player, 1, worldState, assetLibrary));
            Assert.Equal(3, worldState.GetSeasonDBRo().GetSelectedSeasonRewardsProgressLevel(player));
        }

        [Fact]
        public void OnlyAKnownSeasonCanBeSelectedAndAnUnknownSelectionFallsBackToTheCurrentSeason()
        {
            (WorldEngine _, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            // Unlike the season-level test, this test does not register the player yet.
            SeasonDB seasonDb = worldState.GetSeasonDB();
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);

            // A known season, but a player the season records don't hold: refused.
            Assert.False(SeasonHelper.TrySetPlayerSelectedRewardsSeason(player, OtherSeasonGuid, seasonDb, assetLibrary));

            // Once registered, the player can take a selection.
            seasonDb.RegisterEntity(player);
            // With nothing selected, the player's season is the current one.
            Assert.Equal(SeasonGuid, SeasonHelper.GetSeasonDataSelectedByPlayer(player, seasonDb, assetLibrary).Guid);

            // OtherSeason is in the Assets table, so it names a known season.
            Assert.True(SeasonHelper.TrySetPlayerSelectedRewardsSeason(player, OtherSeasonGuid, seasonDb, assetLibrary));
            Assert.Equal(OtherSeasonGuid, seasonDb.GetSelectedRewardsSeasonGuid(player));
            Assert.Equal(OtherSeasonGuid, SeasonHelper.GetSeasonDataSelectedByPlayer(player, seasonDb, assetLibrary).Guid);

            // A guid that names no season is refused and the selection stays.
            Assert.False(SeasonHelper.TrySetPlayerSelectedRewardsSeason(player, "no-such-season", seasonDb, assetLibrary));
            // A refused set leaves the earlier selection in place.
            Assert.Equal(OtherSeasonGuid, seasonDb.GetSelectedRewardsSeasonGuid(player));
        }

        [Fact]
        public void OnlyPerpetualRecordsCanBeReset()
        {
            (WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            // Collects every change that the helpers report, so the test can check what was and
            // was not sent.
            var changes = new WorldStateChanges();
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            PlayerRecordDBV2 playerRecordDb = worldState.GetPlayerRecordDB();
            playerRecordDb.RegisterEntity(player);
            // Both records come from the Assets table and differ only in lifetime: Perpetual here,
            // QuestObjectiveOnly below.
            Assert.True(assetLibrary.TryGetData(PerpetualRecordGuid, out PlayerRecordVariableData perpetual));
            Assert.True(assetLibrary.TryGetData(QuestOnlyRecordGuid, out PlayerRecordVariableData questOnly));

            // A record that keeps no stored value is refused: no change is reported for it.
            PlayerRecordHelper.ResetPlayerRecord(player, questOnly, worldEngine, worldState, assetLibrary, changes);
            Assert.Empty(changes.WorldStateChangesListRo);

            // The stored value of 5 gives the reset something to undo.
            playerRecordDb.SetPlayerRecordValue(player, perpetual, 5);
            PlayerRecordHelper.ResetPlayerRecord(player, perpetual, worldEngine, worldState, assetLibrary, changes);
            // Resetting takes 5 back to 0 and reports a WorldStateChangePlayerRecordUpdated.
            Assert.Equal(0, playerRecordDb.GetPlayerRecordValue(player, perpetual).GetInt());
            Assert.Contains(changes.WorldStateChangesListRo, change => change is WorldStateChangePlayerRecordUpdated);
        }

        [Fact]
        public void PatchingStampsTheCurrentVersionAndAppliesPatchesOnlyToPlayersWithRecords()
        {
            (WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            var changes = new WorldStateChanges();
            PlayerRecordDBV2 playerRecordDb = worldState.GetPlayerRecordDB();
            Assert.True(assetLibrary.TryGetData(PerpetualRecordGuid, out PlayerRecordVariableData perpetual));

            // A new save: no records, so no patch runs, but the version is stamped.
            EntityHandle newPlayer = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            playerRecordDb.RegisterEntity(newPlayer);
            // The 0 is the player's patch version before patching. No records have been set for
            // this player yet.
            PlayerRecordHelper.PatchPlayerRecord(newPlayer, 0, worldEngine, worldState, assetLibrary, changes);
            // The stamped version is CurrentPatchVersion, which is 3.
            Assert.Equal(CurrentPatchVersion, playerRecordDb.GetPatchVersion(newPlayer));
            Assert.DoesNotContain(changes.WorldStateChangesListRo, change => change is WorldStateChangePlayerRecordPatchApplied);

            // An old save with records is patched and stamped.
            EntityHandle oldPlayer = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            playerRecordDb.RegisterEntity(oldPlayer);
            playerRecordDb.SetPlayerRecordValue(oldPlayer, perpetual, 1);
            // This player holds a record value of 1 and starts at version 1, below 3, so a
            // WorldStateChangePlayerRecordPatchApplied is expected.
            PlayerRecordHelper.PatchPlayerRecord(oldPlayer, 1, worldEngine, worldState, assetLibrary, changes);
            Assert.Equal(CurrentPatchVersion, playerRecordDb.GetPatchVersion(oldPlayer));
            Assert.Contains(changes.WorldStateChangesListRo, change => change is WorldStateChangePlayerRecordPatchApplied);

            // A save already at the current version is left alone.
            int changeCount = changes.WorldStateChangesListRo.Count;
            // Passing version 3, equal to the current version, adds no change, so the count taken
            // just before stays the same.
            PlayerRecordHelper.PatchPlayerRecord(oldPlayer, CurrentPatchVersion, worldEngine, worldState, assetLibrary, changes);
            Assert.Equal(changeCount, changes.WorldStateChangesListRo.Count);
        }
    
        [Fact]
        public void TrackingIsLimitedExceptForRunQuestsAndRefusesUntrackableQuests()
        {
            (WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            var changes = new WorldStateChanges();
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            QuestDB questDb = worldState.GetQuestDB();
            questDb.RegisterEntity(player);

            // Calls the helper, then requires the newest change to be a
            // WorldStateChangeQuestTrackingChanged for the same quest whose flag matches QuestDB.
            // It returns that flag, so a refusal reads as false.
            bool Track(string questGuid, bool track)
            {
                QuestHelper.ChangeQuestTracking(player, questGuid, track, worldEngine, worldState, assetLibrary, changes);
                // A change is sent even when the limit refuses, so the client can undo what it showed.
                var change = Assert.IsType<WorldStateChangeQuestTrackingChanged>(changes.WorldStateChangesListRo[changes.WorldStateChangesListRo.Count - 1]);
                Assert.Equal(questGuid, change.QuestDataGuid);
                Assert.Equal(questDb.GetIsQuestTracked(player, questGuid), change.IsTracked);
                return change.IsTracked;
            }

            // The quests that aren't run quests share one limit (here 1).
            Assert.True(Track(SideQuestGuid, true));
            // The first side quest fills the single place that maxTrackedQuests 1 allows.
            Assert.False(Track(OtherSideQuestGuid, true));
            // A task quest counts against the same place, so it is refused as well.
            Assert.False(Track(TaskQuestGuid, true));
            // Run quests are tracked whatever the limit.
            Assert.True(Track(RunQuestGuid, true));
            // Two run quests are tracked while the shared place is full.
            Assert.True(Track(OtherRunQuestGuid, true));

            // An untrackable quest is turned away before the limit is looked at: not tracked, no change.
            int changeCount = changes.WorldStateChangesListRo.Count;
            // Uses the helper directly instead of Track, because no change is expected here.
            QuestHelper.ChangeQuestTracking(player, UntrackableQuestGuid, true, worldEngine, worldState, assetLibrary, changes);
            Assert.False(questDb.GetIsQuestTracked(player, UntrackableQuestGuid));
            Assert.Equal(changeCount, changes.WorldStateChangesListRo.Count);

            // Untracking frees the side quests' place.
            Assert.False(Track(SideQuestGuid, false));
            // Untracking the first side quest frees the single place, so the other side quest now
            // fits.
            Assert.True(Track(OtherSideQuestGuid, true));
        }

        [Fact]
        public void AByteRecordDecrementedBelowZeroStopsAtZero()
        {
            (WorldEngine _, WorldState worldState, AssetLibrary assetLibrary) = CreateWorld();
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            PlayerRecordDBV2 playerRecordDb = worldState.GetPlayerRecordDB();
            playerRecordDb.RegisterEntity(player);
            Assert.True(assetLibrary.TryGetData(ByteRecordGuid, out PlayerRecordVariableData byteRecord));

            // Stored as a byte, because the record's data type is Byte.
            playerRecordDb.SetPlayerRecordValue(player, byteRecord, (byte)3);
            // 3 - 5 would be -2, which is below the byte range.
            playerRecordDb.IncrementPlayerRecordValue(player, byteRecord, -5);
            // The stored value is clamped to 0 rather than going negative.
            Assert.Equal(0, playerRecordDb.GetPlayerRecordValue(player, byteRecord).GetByte());
        }
    }
}
