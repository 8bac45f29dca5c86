/*
 * Adds a client-sendable cheat command that, when resolved, drops the current HP of every
 * enemy-team unit in the stored entity's combat zone to zero and then runs one combat-resolution
 * check. Each enemy is first given the stored entity as its most recent attacker. The nested
 * struct is a FlatBuffers table view with a single entity-handle field, and Pack and UnPack move
 * that handle between the buffer and a command object. The asserting constructor requires a valid
 * handle, while the parameterless one leaves it invalid until UnPackTo fills it.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using FixedPointy;

namespace LansaLix.Ares
{
    public class WorldCommandCheatKillEnemies : WorldCommand
    {
        /// <summary>
        /// The entity whose combat zone is targeted. It stays InvalidEntity when built by the
        /// parameterless constructor until UnPackTo assigns it.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Used by UnPack, which sets entityHandle afterwards instead of going through the
        /// asserting constructor.
        /// </summary>
        public WorldCommandCheatKillEnemies() : base() {}
        public WorldCommandCheatKillEnemies(EntityHandle setEntHandle) : base()
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatKillEnemies;
        }

        /// <summary>
        /// Returning true lets a client issue this command.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        /// <summary>
        /// The command is classed as a cheat coming from a client.
        /// </summary>
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, 
                                     WorldState worldState, 
                                     AssetLibrary assetLibrary, 
                                     WorldStateChanges worldStateChanges)
        {	
            // If the entity is not in a combat zone, the returned handle is invalid and the whole
            // command does nothing, including the resolution check.
            EntityHandle worldUnitCombatZoneEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(entityHandle);
            if (worldUnitCombatZoneEntityHandle.IsValid == true)
            {
                // Copies the zone's enemy units into a new List, so the loop walks a snapshot
                // rather than the collection returned by the read-only DB while it writes through
                // the writable DB.
                System.Collections.Generic.List<EntityHandle> enemyEntities = new System.Collections.Generic.List<EntityHandle>(worldState.GetUnitCombatDBRo().GetUnitsInCombatZone(worldUnitCombatZoneEntityHandle, Team.Enemy));
                for (int i = 0; i < enemyEntities.Count; i++)
                {
                    EntityHandle enemy = enemyEntities[i];
                    // Records entityHandle as the attacker, then writes CurrentHp straight to 0
                    // with SetStat rather than applying damage.
                    worldState.GetUnitCombatDB().SetMostRecentAttackerHandle(enemy, entityHandle);
                    worldState.GetUnitCombatDB().SetStat(enemy, StatDataGuids.CurrentHp, 0);
                }
                
                // Runs once after every enemy is zeroed, not once per enemy. It still runs when
                // the zone has no enemies, with the first flag true and the second false.
                WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
            }
        }

        public override string ToString()
        {
            // Produces, for example, "WorldCommandCheatKillEnemies-EntityHandle:" followed by the
            // handle's own ToString text.
            return $"{nameof(WorldCommandCheatKillEnemies)}-EntityHandle:{entityHandle}";
        }
        
        public struct FbWorldCommandCheatKillEnemies : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatKillEnemies GetRootAsFbWorldCommandCheatKillEnemies(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatKillEnemies(_bb, new FbWorldCommandCheatKillEnemies()); }
            /// <summary>
            /// Reads a 32-bit offset at the buffer's current position and adds that position to it
            /// to find the root table.
            /// </summary>
            public static FbWorldCommandCheatKillEnemies GetRootAsFbWorldCommandCheatKillEnemies(ByteBuffer _bb, FbWorldCommandCheatKillEnemies obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatKillEnemies __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Reads vtable slot 4, the first field. It returns null when the field was not
            /// written, and UnPackTo then falls back to a default handle.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public static void StartFbWorldCommandCheatKillEnemies(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatKillEnemies> EndFbWorldCommandCheatKillEnemies(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatKillEnemies>(o);
            }
            
            public WorldCommandCheatKillEnemies UnPack() {
                var _o = new WorldCommandCheatKillEnemies();
                return UnPackTo(_o);
            }
            
            public WorldCommandCheatKillEnemies UnPackTo(WorldCommandCheatKillEnemies _o) {
                // A missing field yields new EntityHandle(), the default struct, rather than
                // EntityHandle.InvalidEntity.
                _o.entityHandle = EntityHandle.HasValue ? EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<FbWorldCommandCheatKillEnemies> Pack(FlatBufferBuilder builder, WorldCommandCheatKillEnemies _o, IFlatBufferContext context) {
                // A null command packs to the default offset, so nothing is written to the
                // builder.
                if (_o == null) return default(Offset<FbWorldCommandCheatKillEnemies>);
                StartFbWorldCommandCheatKillEnemies(builder);
                // The struct is built inline between StartTable and EndTable, as FlatBuffers
                // requires for struct fields.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandCheatKillEnemies(builder);
            }
        }
    }
}
