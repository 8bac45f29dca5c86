/*
 * Adds a client cheat command that moves each boss in the stored entity's combat zone to one HP
 * above the threshold of its next AI phase. For each enemy-team unit in that zone that is flagged
 * as a boss, it reads the unit's HP and energy-shield values, then looks up the unit data and the
 * next phase. When both lookups succeed, it sets CurrentHp through StatHelper under the cheat
 * change context. Non-boss enemies, and bosses with no next phase, are left untouched. The nested
 * FlatBuffers struct has the same single entity-handle field layout as the other single-handle
 * cheats.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public class WorldCommandCheatTriggerNextBossPhase : WorldCommand
    {
        /// <summary>
        /// Only this entity's combat zone is used to find the bosses. The entity itself is never
        /// modified.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatTriggerNextBossPhase() : base() {}
        public WorldCommandCheatTriggerNextBossPhase(EntityHandle setEntHandle) : base()
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatTriggerNextBossPhase;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, 
                                     WorldState worldState, 
                                     AssetLibrary assetLibrary, 
                                     WorldStateChanges worldStateChanges)
        {	
            // An invalid zone handle makes the whole command a no-op.
            EntityHandle worldUnitCombatZoneEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(entityHandle);
            if (worldUnitCombatZoneEntityHandle.IsValid == true)
            {
                // Snapshots the zone's enemy units into a new List before the loop, which may
                // change stats through StatHelper.
                System.Collections.Generic.List<EntityHandle> enemyEntities = new System.Collections.Generic.List<EntityHandle>(worldState.GetUnitCombatDBRo().GetUnitsInCombatZone(worldUnitCombatZoneEntityHandle, Team.Enemy));
                for (int i = 0; i < enemyEntities.Count; i++)
                {
                    EntityHandle enemy = enemyEntities[i];
                    // Only the read-only DB is used here. The HP change goes through StatHelper
                    // instead.
                    var db = worldState.GetUnitCombatDBRo();
                    if (db.GetIsBoss(enemy))
                    {
                        // Fills hpEnergyShield, whose maxHp feeds the percentage form of the
                        // threshold below.
                        db.TryGetHpEnergyShield(enemy, out HpEnergyShield hpEnergyShield, db, true);
                        
                        // The phase lookup runs only if unit data is found, through short-circuit
                        // evaluation. If either lookup fails, the boss is skipped.
                        if (CombatEngineHelper.TryGetUnitData(enemy, worldState.GetScriptableObjectDBRo(), assetLibrary, out UnitData unitData, true) &&
                            unitData.TryGetNextPhase(enemy, worldState, out AIPhase nextAIPhase))
                        {
                            // HpThreshold is an absolute HP value when UseLiteralHpThreshold is
                            // set, and otherwise a percentage of maxHp. The multiplication comes
                            // before the integer division: maxHp 2000 at 50 gives 1000, and maxHp
                            // 333 at 50 gives 16650/100 = 166, truncated. With a literal threshold
                            // of 750, the value is 750.
                            int nextPhaseThreshold = nextAIPhase.UseLiteralHpThreshold ? nextAIPhase.HpThreshold : hpEnergyShield.maxHp * nextAIPhase.HpThreshold / 100;
                            // Sets HP to threshold + 1, so the boss sits one point above it (1001,
                            // 167 or 751 in the examples above). It uses ModifyStatAbsolute with
                            // the Cheat context rather than a raw SetStat.
                            StatHelper.ModifyStatAbsolute(enemy, StatDataGuids.CurrentHp, nextPhaseThreshold + 1, GameplayChangeContext.Cheat, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandCheatTriggerNextBossPhase)}-EntityHandle:{entityHandle}";
        }
        
        public struct FbWorldCommandCheatTriggerNextBossPhase : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatTriggerNextBossPhase GetRootAsFbWorldCommandCheatTriggerNextBossPhase(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatTriggerNextBossPhase(_bb, new FbWorldCommandCheatTriggerNextBossPhase()); }
            public static FbWorldCommandCheatTriggerNextBossPhase GetRootAsFbWorldCommandCheatTriggerNextBossPhase(ByteBuffer _bb, FbWorldCommandCheatTriggerNextBossPhase obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatTriggerNextBossPhase __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is the only field. When it is absent, UnPackTo uses a default
            /// EntityHandle.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public static void StartFbWorldCommandCheatTriggerNextBossPhase(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatTriggerNextBossPhase> EndFbWorldCommandCheatTriggerNextBossPhase(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatTriggerNextBossPhase>(o);
            }
            public WorldCommandCheatTriggerNextBossPhase UnPack() {
                var _o = new WorldCommandCheatTriggerNextBossPhase();
                return UnPackTo(_o);
            }
            public WorldCommandCheatTriggerNextBossPhase UnPackTo(WorldCommandCheatTriggerNextBossPhase _o) {
                _o.entityHandle = EntityHandle.HasValue ? EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static Offset<FbWorldCommandCheatTriggerNextBossPhase> Pack(FlatBufferBuilder builder, WorldCommandCheatTriggerNextBossPhase _o, IFlatBufferContext context) {
                // A null command produces the default offset and writes nothing.
                if (_o == null) return default(Offset<FbWorldCommandCheatTriggerNextBossPhase>);
                StartFbWorldCommandCheatTriggerNextBossPhase(builder);
                // The handle struct is written inline inside the open table, as FlatBuffers
                // requires.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandCheatTriggerNextBossPhase(builder);
            }
        }
    }
}
