using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The threat an enemy's ability leaves on the board, built by
    /// CombatEngineHelper.TryGetOccupiedSpaceForThreat, as the AI's movement scoring tests a
    /// unit's spot against it.
    /// </summary>
    // Not beside other simulation tests: the engine's pools and prediction flag are static.
    [Collection("EngineLoop")]
    public class AIThreatSpaceTests
    {
        const long MainFileID = 11400000;
        const string UnitGuid = "00000000000000000000000000000001";
        const string ConeGuid = "00000000000000000000000000000002";

        /// <summary>
        /// An enemy unit and its cone ability: 60 degrees wide, reaching 5.
        /// </summary>
        sealed class ThreatAssetLibrary : AssetLibrary
        {
            readonly AssetLibraryManifest manifest = new AssetLibraryManifest();
            readonly Dictionary<AssetLibraryManifest.Entry, string> yamlTexts = new Dictionary<AssetLibraryManifest.Entry, string>();

            public ThreatAssetLibrary() : base(true)
            {
                Add("Enemy", "LansaLix.Ares.SharedSOs.UnitData", UnitGuid, "");
                Add("Cone", "LansaLix.Ares.SharedSOs.AbilityData", ConeGuid,
                    "  targetInfo:\n" +
                    "    range:\n" +
                    "      minRange: {fixedRaw: 0}\n" +
                    "      maxRange: {fixedRaw: " + 5 * 65536 + "}\n" +
                    "    rangeMode: " + (int)RangeMode.Cone + "\n" +
                    "    width: {fixedRaw: " + 60 * 65536 + "}\n");
                AssetLibraryServerDesktop.SetManifestClassTypes(manifest, "Assembly-CSharp");
            }

            void Add(string name, string className, string guid, string yaml)
            {
                var entry = new AssetLibraryManifest.Entry { assetID = new AssetID(MainFileID, guid), name = name, className = className, dataId = guid };
                manifest.entries.Add(entry);
                yamlTexts[entry] = "--- !u!114 &" + MainFileID + "\nMonoBehaviour:\n  m_Name: " + name + "\n  id: " + guid + "\n" + yaml;
            }

            protected override AssetLibraryManifest CreateManifest() => manifest;

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry) => new YamlTextResult(yamlTexts[entry], 1);
        }

        [Fact]
        public void ConeThreatFacesItsTargetNotTheWorldOrigin()
        {
            AssetLibrary assetLibrary = new ThreatAssetLibrary();
            assetLibrary.Initialize();
            WorldState worldState = new WorldState();
            EntityHandle enemy = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            worldState.GetScriptableObjectDB().RegisterEntity(enemy);
            worldState.GetScriptableObjectDB().SetGuid(enemy, UnitGuid);
            Assert.True(assetLibrary.TryGetData(ConeGuid, out AbilityData cone, true));

            // The enemy at (10, 0) aims its cone at (20, 0), away from the world origin.
            Assert.True(CombatEngineHelper.TryGetOccupiedSpaceForThreat(enemy, cone, new FixVec2(10, 0), new FixVec2(20, 0),
                out UnitOccupiedSpace threat, worldState, assetLibrary));

            // A unit of radius 1 at (13, 0) stands inside the cone; one at (7, 0) stands behind it.
            EntityHandle player = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            var inFront = new UnitOccupiedSpace(player, new FixVec2(13, 0), Fix.One, null);
            var behind = new UnitOccupiedSpace(player, new FixVec2(7, 0), Fix.One, null);
            Assert.True(inFront.UnitSpaceIntersectsOtherUnitSpace(threat, out _));
            Assert.True(threat.UnitSpaceIntersectsOtherUnitSpace(inFront, out _));
            Assert.False(behind.UnitSpaceIntersectsOtherUnitSpace(threat, out _));
            Assert.False(threat.UnitSpaceIntersectsOtherUnitSpace(behind, out _));
        }
    }
}
