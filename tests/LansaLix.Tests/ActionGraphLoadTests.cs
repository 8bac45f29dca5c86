/*
 * Builds an asset library in memory, loads a strike action and its four-node graph through it,
 * then runs that action in a world and checks the damage it deals. The manifest holds two kinds of
 * entries. Single-document assets each have their own text. Five graph entries share the text of
 * StrikeGraph and differ only by their fileID and the offset of their document. The constructor
 * fills the manifest and the text table, and LoadYamlTextOrBinary later serves texts from that
 * table. The test calls Initialize, reads the strike, checks the loaded graph, binds the same
 * library to a WorldEngine, pushes the strike from one unit at the other and resolves the stack.
 */
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.ConstantNodes;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.ActionNodes;
using LansaLix.Ares.SharedSOs.SetupNodes;
using LansaLix.SharedDataLoader;
using XNode;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// An action graph written as its asset file (the graph and its nodes as documents of one file, each node an
    /// entry of the manifest under the file's guid) loads through the asset library with its nodes and connections,
    /// and the simulation resolves it: entry, then a flat damage of the constant's amount to the action's target.
    /// </summary>
    // Not beside other simulation tests: the engine's pools and prediction flag are static.
    [Collection("EngineLoop")]
    public class ActionGraphLoadTests
    {
        /// <summary>
        /// These are the stat keys that AddUnit sets and the final assertions read. Hp is the stat
        /// the damage lowers.
        /// </summary>
        const string Hp = "nJj1wHLS";
        const string HealthBase = "VOj3zfre";

        /// <summary>
        /// This number is the anchor of the graph's own document in StrikeGraph, and every node's
        /// graph field points to it. It is also the fileID of each single-document asset, whose
        /// text Add starts with the same anchor.
        /// </summary>
        const long MainFileID = 11400000;
        /// <summary>
        /// The guids link the assets: GlobalGameData's fields and the strike's actionGraph refer to
        /// other assets by them. StrikeGraphGuid is shared by the graph and its four nodes.
        /// </summary>
        const string GlobalGameDataGuid = "0000000000000000000000000000000a";
        const string PlayerRecordUpdatesGuid = "0000000000000000000000000000000b";
        const string StatTagsGuid = "0000000000000000000000000000000e";
        const string StatusDamageBonusesGuid = "0000000000000000000000000000000f";
        const string StrikeGuid = "0000000000000000000000000000000c";
        const string StrikeGraphGuid = "0000000000000000000000000000000d";

        /// <summary>
        /// The nodes list gives the order 101 to 104, which the test asserts. Each port names its
        /// connections by the other node's fileID and field name. Both ends of every link are
        /// written: Entry's exit lists Damage's enter, and Damage's enter lists Entry's exit.
        /// _direction 1 marks an output and 0 an input, in NodePort.IO order. Targeting's two
        /// outputs feed Damage's inputs of the same names. Amount's value 7 is the damage expected.
        /// </summary>
        const string StrikeGraph =
            "--- !u!114 &11400000\n" +
            "MonoBehaviour:\n" +
            "  m_Name: StrikeGraph\n" +
            "  nodes:\n" +
            "  - {fileID: 101}\n" +
            "  - {fileID: 102}\n" +
            "  - {fileID: 103}\n" +
            "  - {fileID: 104}\n" +
            "--- !u!114 &101\n" +
            "MonoBehaviour:\n" +
            "  m_Name: Entry\n" +
            "  graph: {fileID: 11400000}\n" +
            "  ports:\n" +
            "    keys:\n" +
            "    - exit\n" +
            "    values:\n" +
            "    - _fieldName: exit\n" +
            "      _node: {fileID: 101}\n" +
            "      connections:\n" +
            "      - fieldName: enter\n" +
            "        node: {fileID: 104}\n" +
            "      _direction: 1\n" +
            "      _connectionType: 1\n" +
            "--- !u!114 &102\n" +
            "MonoBehaviour:\n" +
            "  m_Name: Targeting\n" +
            "  graph: {fileID: 11400000}\n" +
            "  ports:\n" +
            "    keys:\n" +
            "    - targetEntityHandle\n" +
            "    - ownerEntityHandle\n" +
            "    values:\n" +
            "    - _fieldName: targetEntityHandle\n" +
            "      _node: {fileID: 102}\n" +
            "      connections:\n" +
            "      - fieldName: targetEntityHandle\n" +
            "        node: {fileID: 104}\n" +
            "      _direction: 1\n" +
            "    - _fieldName: ownerEntityHandle\n" +
            "      _node: {fileID: 102}\n" +
            "      connections:\n" +
            "      - fieldName: ownerEntityHandle\n" +
            "        node: {fileID: 104}\n" +
            "      _direction: 1\n" +
            "--- !u!114 &103\n" +
            "MonoBehaviour:\n" +
            "  m_Name: Amount\n" +
            "  graph: {fileID: 11400000}\n" +
            "  value: 7\n" +
            "  ports:\n" +
            "    keys:\n" +
            "    - output\n" +
            "    values:\n" +
            "    - _fieldName: output\n" +
            "      _node: {fileID: 103}\n" +
            "      connections:\n" +
            "      - fieldName: amount\n" +
            "        node: {fileID: 104}\n" +
            "      _direction: 1\n" +
            "      _typeConstraint: 2\n" +
            "--- !u!114 &104\n" +
            "MonoBehaviour:\n" +
            "  m_Name: Damage\n" +
            "  graph: {fileID: 11400000}\n" +
            "  ports:\n" +
            "    keys:\n" +
            "    - enter\n" +
            "    - amount\n" +
            "    - targetEntityHandle\n" +
            "    - ownerEntityHandle\n" +
            "    values:\n" +
            "    - _fieldName: enter\n" +
            "      _node: {fileID: 104}\n" +
            "      connections:\n" +
            "      - fieldName: exit\n" +
            "        node: {fileID: 101}\n" +
            "      _direction: 0\n" +
            "      _connectionType: 1\n" +
            "    - _fieldName: amount\n" +
            "      _node: {fileID: 104}\n" +
            "      connections:\n" +
            "      - fieldName: output\n" +
            "        node: {fileID: 103}\n" +
            "      _direction: 0\n" +
            "      _connectionType: 1\n" +
            "    - _fieldName: targetEntityHandle\n" +
            "      _node: {fileID: 104}\n" +
            "      connections:\n" +
            "      - fieldName: targetEntityHandle\n" +
            "        node: {fileID: 102}\n" +
            "      _direction: 0\n" +
            "      _connectionType: 1\n" +
            "    - _fieldName: ownerEntityHandle\n" +
            "      _node: {fileID: 104}\n" +
            "      connections:\n" +
            "      - fieldName: ownerEntityHandle\n" +
            "        node: {fileID: 102}\n" +
            "      _direction: 0\n" +
            "      _connectionType: 1\n";

        /// <summary>
        /// The strike (an ActionData with its graph), and the global data that damage reads.
        /// </summary>
        sealed class GraphAssetLibrary : AssetLibrary
        {
            /// <summary>
            /// Only the constructor fills these. Every entry goes into the manifest and into
            /// yamlTexts together, so each listed entry has a text to load.
            /// </summary>
            readonly AssetLibraryManifest manifest = new AssetLibraryManifest();
            readonly Dictionary<AssetLibraryManifest.Entry, string> yamlTexts = new Dictionary<AssetLibraryManifest.Entry, string>();

            public GraphAssetLibrary() : base(true)
            {
                // The three references point, by MainFileID and guid, at the empty data assets
                // added just below. healthOrbData is given as an empty mapping.
                Add("GlobalTuning/GlobalGameData", "LansaLix.Ares.SharedSOs.GlobalGameData", GlobalGameDataGuid,
                    "  filteredPlayerRecordUpdates: {fileID: " + MainFileID + ", guid: " + PlayerRecordUpdatesGuid + ", type: 2}\n" +
                    "  healthOrbData: {}\n" +
                    "  statTagData: {fileID: " + MainFileID + ", guid: " + StatTagsGuid + ", type: 2}\n" +
                    "  globalStatusDamageBonusesData: {fileID: " + MainFileID + ", guid: " + StatusDamageBonusesGuid + ", type: 2}\n");
                Add("PlayerRecordUpdates", "LansaLix.Ares.SharedSOs.GlobalPlayerRecordUpdateListData", PlayerRecordUpdatesGuid, "");
                Add("StatTags", "LansaLix.Ares.SharedSOs.StatTagData", StatTagsGuid, "");
                Add("StatusDamageBonuses", "LansaLix.Ares.SharedSOs.StatusDamageBonusesData", StatusDamageBonusesGuid, "");
                // actionGraph points at the graph's main document, MainFileID under
                // StrikeGraphGuid, which AddGraphObject registers as an ActionGraph.
                Add("Strike", "LansaLix.Ares.SharedSOs.ActionData", StrikeGuid,
                    "  actionGraph: {fileID: " + MainFileID + ", guid: " + StrikeGraphGuid + ", type: 2}\n");
                // Each fileID matches a document anchor in StrikeGraph, and its type sets the
                // class of that object: 101 is the entry, 102 the targeting node, 103 the constant
                // and 104 the damage node.
                AddGraphObject(MainFileID, typeof(ActionGraph));
                AddGraphObject(101, typeof(ActionNodeEntry));
                AddGraphObject(102, typeof(ActionNodeTargeting));
                AddGraphObject(103, typeof(IntegerConstantNode));
                AddGraphObject(104, typeof(DamageFlatAmountActionNode));
                // This runs after every entry is in the manifest, so the call sees all nine.
                AssetLibraryServerDesktop.SetManifestClassTypes(manifest, "Assembly-CSharp");
            }

            void Add(string name, string className, string guid, string yaml)
            {
                // The guid serves as both the asset id's guid and the dataId. The text is one
                // document anchored at MainFileID, holding m_Name, an id equal to the guid, and
                // then the extra lines. Passing an empty string leaves only that header.
                var entry = new AssetLibraryManifest.Entry { assetID = new AssetID(MainFileID, guid), name = name, className = className, dataId = guid };
                manifest.entries.Add(entry);
                yamlTexts[entry] = "--- !u!114 &" + MainFileID + "\nMonoBehaviour:\n  m_Name: " + name + "\n  id: " + guid + "\n" + yaml;
            }

            void AddGraphObject(long fileID, System.Type type)
            {
                var entry = new AssetLibraryManifest.Entry
                {
                    assetID = new AssetID(fileID, StrikeGraphGuid), name = "StrikeGraph", className = type.FullName,
                    yamlTextIndex = StrikeGraph.IndexOf("--- !u!114 &" + fileID + "\n"),
                };
                manifest.entries.Add(entry);
                yamlTexts[entry] = StrikeGraph;
            }

            protected override AssetLibraryManifest CreateManifest() => manifest;

            /// <summary>
            /// The text is found by the entry object itself. An entry that Add or AddGraphObject
            /// did not store throws KeyNotFoundException.
            /// </summary>
            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry) => new YamlTextResult(yamlTexts[entry], 1);
        }

        [Fact]
        public void AGraphLoadsWithItsConnectionsAndItsDamageNodeHitsTheTarget()
        {
            var assetLibrary = new GraphAssetLibrary();
            assetLibrary.Initialize();
            // The strike is looked up by its guid, which Add also set as its dataId.
            Assert.True(assetLibrary.TryGetData(StrikeGuid, out ActionData strike));

            // The graph arrives through the strike's actionGraph reference, not by a separate
            // lookup.
            ActionGraph graph = strike.GetActionGraph();
            Assert.NotNull(graph);
            // The order of the loaded types must follow the graph document's nodes list, 101 to
            // 104.
            Assert.Equal(new[] { typeof(ActionNodeEntry), typeof(ActionNodeTargeting), typeof(IntegerConstantNode), typeof(DamageFlatAmountActionNode) },
                graph.nodes.Select(node => node.GetType()));
            Assert.All(graph.nodes, node => Assert.Same(graph, node.graph));
            NodePort exit = graph.nodes[0].GetPort("exit");
            // GetConnection(0) resolves the stored fileID and field name into the enter port of
            // node 104.
            Assert.Same(graph.nodes[3], exit.GetConnection(0).node);
            Assert.Equal("enter", exit.GetConnection(0).fieldName);
            // The other end holds the connection back.
            Assert.Same(exit, graph.nodes[3].GetPort("enter").GetConnection(0));
            // The amount input reads from node 103, the constant whose value is 7.
            Assert.Same(graph.nodes[2], graph.nodes[3].GetPort("amount").Connection.node);

            var worldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            worldEngine.BindAssetLibrary(assetLibrary);
            var worldState = new WorldState();
            var changes = new WorldStateChanges();
            // Both units start with HealthBase and Hp at 30. Any later difference comes from the
            // strike alone.
            EntityHandle player = AddUnit(worldState, Team.Friendly);
            EntityHandle enemy = AddUnit(worldState, Team.Enemy);

            // The player goes first and the enemy second. The assertions below show that the
            // damage landed on the enemy and not on the player.
            worldState.GetActionStackDB().PushActionFromPassiveAction(player, enemy, FixVec2.Zero, strike, null, null);
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.PassiveAction, worldState, changes);

            // The expected Hp is 30 - 7 = 23: the constant's 7 taken from the starting 30.
            Assert.Equal(30 - 7, worldState.GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp));
            // Assert.Single fails if the strike produced no damage change or more than one, for
            // example one hit on each unit.
            WorldStateChangeDamageUnit hit = Assert.Single(changes.WorldStateChangesListRo.OfType<WorldStateChangeDamageUnit>());
            Assert.Equal(7, hit.DamageAmount);
            // The owner's unchanged 30 shows that the damage node used the target handle and not
            // the owner handle, though it received both.
            Assert.Equal(30, worldState.GetUnitCombatDBRo().GetFunctionalStat(player, Hp));
        }

        static EntityHandle AddUnit(WorldState worldState, Team team)
        {
            // The unit is registered with the combat database before its team and stats are set on
            // it.
            EntityHandle unit = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            unitCombatDb.RegisterEntity(unit);
            unitCombatDb.SetTeam(unit, team);
            unitCombatDb.SetStat(unit, HealthBase, 30);
            unitCombatDb.SetStat(unit, Hp, 30);
            return unit;
        }
    }
}
