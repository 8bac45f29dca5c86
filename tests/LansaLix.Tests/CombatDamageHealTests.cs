using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Damage and healing written to units through DamageHelper, the helper the combat world
    /// commands call: the shield absorbs first, HP stops at 0 and the unit is dead, the dead take
    /// no more hits or heals, a friendly unit out of combat keeps 1 HP, heals stop at max HP, and
    /// the heal stats round as their comments state. Beside them, the threat an enemy's cone
    /// ability leaves, built by CombatEngineHelper.TryGetOccupiedSpaceForThreat as the AI's
    /// movement scoring tests a unit's spot against it, faces where the enemy aims.
    /// </summary>
    // Not beside other simulation tests: the engine's pools and prediction flag are static.
    [Collection("EngineLoop")]
    public class CombatDamageHealTests
    {
        const string Hp = "nJj1wHLS";
        const string EnergyShield = "A3xbQ1as";
        const string HealthBase = "VOj3zfre";
        const string HpBeforeHit = "qgVhjeco";

        const long MainFileID = 11400000;
        const string GlobalGameDataGuid = "00000000000000000000000000000001";
        const string PlayerRecordUpdatesGuid = "00000000000000000000000000000002";
        const string StrikeGuid = "00000000000000000000000000000003";
        const string EnemyUnitGuid = "00000000000000000000000000000004";
        const string ConeGuid = "00000000000000000000000000000005";

        /// <summary>
        /// The global data damage and healing read: the health orb tuning and the player record
        /// update lists, both empty. Beside them, an enemy unit and its cone ability: 60 degrees
        /// wide, reaching 5.
        /// </summary>
        sealed class CombatAssetLibrary : AssetLibrary
        {
            readonly AssetLibraryManifest manifest = new AssetLibraryManifest();
            readonly Dictionary<AssetLibraryManifest.Entry, string> yamlTexts = new Dictionary<AssetLibraryManifest.Entry, string>();

            public CombatAssetLibrary() : base(true)
            {
                Add("GlobalTuning/GlobalGameData", "LansaLix.Ares.SharedSOs.GlobalGameData", GlobalGameDataGuid,
                    "  filteredPlayerRecordUpdates: {fileID: " + MainFileID + ", guid: " + PlayerRecordUpdatesGuid + ", type: 2}\n" +
                    "  healthOrbData: {}\n");
                Add("PlayerRecordUpdates", "LansaLix.Ares.SharedSOs.GlobalPlayerRecordUpdateListData", PlayerRecordUpdatesGuid, "");
                Add("Strike", "LansaLix.Ares.SharedSOs.ActionData", StrikeGuid, "");
                Add("Enemy", "LansaLix.Ares.SharedSOs.UnitData", EnemyUnitGuid, "");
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

        readonly AssetLibrary assetLibrary;
        readonly WorldEngine worldEngine;
        readonly WorldState worldState = new WorldState();
        readonly WorldStateChanges changes = new WorldStateChanges();

        public CombatDamageHealTests()
        {
            assetLibrary = new CombatAssetLibrary();
            assetLibrary.Initialize();
            worldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            worldEngine.BindAssetLibrary(assetLibrary);
        }

        EntityHandle AddUnit(Team team, int hp, int maxHp, int shield)
        {
            EntityHandle unit = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            unitCombatDb.RegisterEntity(unit);
            unitCombatDb.SetTeam(unit, team);
            unitCombatDb.SetStat(unit, HealthBase, maxHp);
            unitCombatDb.SetStat(unit, Hp, hp);
            unitCombatDb.SetStat(unit, EnergyShield, shield);
            return unit;
        }

        void Damage(EntityHandle attacker, EntityHandle target, int amount)
        {
            Assert.True(assetLibrary.TryGetData(StrikeGuid, out ActionData strike, true));
            DamageHelper.Params parameters = new DamageHelper.Params
            {
                actionData = strike,
                ownerEntityHandle = attacker,
                targetEntityHandle = target,
                allowOnHittingProc = true,
                worldEngine = worldEngine,
                worldState = worldState,
                worldStateRo = worldState,
                unitCombatDbRo = worldState.GetUnitCombatDBRo(),
                assetLibrary = assetLibrary,
                worldStateChanges = changes,
            };
            DamageHelper.ApplyDamage(amount, false, false, parameters, worldEngine,
                new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, false), changes);
        }

        int Heal(EntityHandle healer, EntityHandle target, int amount)
        {
            DamageHelper.ApplyHeal(amount, healer, target, null, null, null, null, null,
                new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, false), GameplayChangeContext.DamageResolution,
                worldEngine, worldState, assetLibrary, changes, out int overHeal);
            return overHeal;
        }

        int Stat(EntityHandle unit, string stat)
        {
            return worldState.GetUnitCombatDBRo().GetFunctionalStat(unit, stat);
        }

        [Fact]
        public void ShieldAbsorbsFirstAndAnEnemyAtZeroHpIsDeadAndTakesNoMoreHits()
        {
            EntityHandle attacker = AddUnit(Team.Friendly, 50, 50, 0);
            EntityHandle enemy = AddUnit(Team.Enemy, 30, 30, 10);

            // 25 damage against 10 shield: 10 absorbed, 15 to HP.
            Damage(attacker, enemy, 25);
            Assert.Equal(0, Stat(enemy, EnergyShield));
            Assert.Equal(15, Stat(enemy, Hp));
            WorldStateChangeDamageUnit hit = Assert.Single(changes.WorldStateChangesListRo.OfType<WorldStateChangeDamageUnit>());
            Assert.Equal(25, hit.DamageAmount);

            // More damage than HP leaves 0, never less, and the unit is dead.
            Damage(attacker, enemy, 40);
            Assert.Equal(0, Stat(enemy, Hp));
            Assert.True(worldState.GetUnitCombatDBRo().GetIsDead(enemy));
            Assert.True(worldState.GetUnitCombatDBRo().TryGetActionThatCausedDeath(enemy, assetLibrary, out ActionData cause, out _, out _));
            Assert.Equal(StrikeGuid, cause.Guid);

            // A dead unit is skipped entirely: no hit is recorded.
            int hits = changes.WorldStateChangesListRo.OfType<WorldStateChangeDamageUnit>().Count();
            Damage(attacker, enemy, 5);
            Assert.Equal(hits, changes.WorldStateChangesListRo.OfType<WorldStateChangeDamageUnit>().Count());
            Assert.Equal(0, Stat(enemy, Hp));
            // The HP before the last hit taken is still the killing hit's 15.
            Assert.Equal(15, Stat(enemy, HpBeforeHit));
        }

        [Fact]
        public void FriendlyUnitOutOfCombatIsNeverBroughtBelowOneHp()
        {
            EntityHandle attacker = AddUnit(Team.Enemy, 50, 50, 0);
            EntityHandle player = AddUnit(Team.Friendly, 20, 20, 0);

            Damage(attacker, player, 100);

            Assert.Equal(1, Stat(player, Hp));
            Assert.False(worldState.GetUnitCombatDBRo().GetIsDead(player));
        }

        [Fact]
        public void HealStopsAtMaxHpAndSkipsTheDead()
        {
            EntityHandle healer = AddUnit(Team.Friendly, 50, 50, 0);
            EntityHandle ally = AddUnit(Team.Friendly, 80, 100, 0);

            // hp 80, max 100, heal 30: 20 effective, 10 overheal.
            int overHeal = Heal(healer, ally, 30);
            Assert.Equal(100, Stat(ally, Hp));
            Assert.Equal(10, overHeal);
            WorldStateChangeHealUnit heal = Assert.Single(changes.WorldStateChangesListRo.OfType<WorldStateChangeHealUnit>());
            Assert.Equal(20, heal.HealAmount);

            // A dead unit is not healed and no heal is recorded.
            EntityHandle dead = AddUnit(Team.Friendly, 0, 100, 0);
            Heal(healer, dead, 30);
            Assert.Equal(0, Stat(dead, Hp));
            Assert.Single(changes.WorldStateChangesListRo.OfType<WorldStateChangeHealUnit>());
        }

        [Fact]
        public void HealStatsRoundUpForTheCasterAndDownForTheTargetToAtLeastOne()
        {
            EntityHandle healer = AddUnit(Team.Friendly, 50, 50, 0);
            EntityHandle ally = AddUnit(Team.Friendly, 10, 100, 0);
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();

            // 100 with +20 healing gives 120, then -25% taken gives 90.
            unitCombatDb.SetStat(healer, StatDataGuids.HealIncreasePercent, 20);
            unitCombatDb.SetStat(ally, StatDataGuids.HealDecreasePercent, 25);
            Assert.Equal(90, DamageHelper.GetHeal(100, healer, ally, worldState));

            // 7 with +10 gives 7.7, rounded up to 8; -25% gives 6, rounded down.
            unitCombatDb.SetStat(healer, StatDataGuids.HealIncreasePercent, 10);
            Assert.Equal(6, DamageHelper.GetHeal(7, healer, ally, worldState));

            // A positive heal cut to nothing still heals 1.
            unitCombatDb.SetStat(ally, StatDataGuids.HealDecreasePercent, 100);
            Assert.Equal(1, DamageHelper.GetHeal(7, healer, ally, worldState));
        }

        [Fact]
        public void ConeThreatFacesItsTargetNotTheWorldOrigin()
        {
            EntityHandle enemy = worldState.GetEntityDB().AddEntity(EntityType.Unit);
            worldState.GetScriptableObjectDB().RegisterEntity(enemy);
            worldState.GetScriptableObjectDB().SetGuid(enemy, EnemyUnitGuid);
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
