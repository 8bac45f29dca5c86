/*
 * Builds a world command that sets the stat keyed "ggntvzpF" on one entity to 1 and the stat keyed
 * "RPXu6D7I" to 0 when resolved, and records both edits in the change list. An instance comes
 * either from the handle constructor or from the nested FlatBuffers table's UnPack, which fills a
 * parameterless instance. Pack writes the single handle back into a one-field table. The command
 * reports itself as sendable from a client and as a client cheat.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatResetPlayerLevel : WorldCommand
    {
        /// <summary>
        /// Holds InvalidEntity until the handle constructor or UnPackTo assigns a value.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatResetPlayerLevel()
        {
        }

        public WorldCommandCheatResetPlayerLevel(EntityHandle setEntHandle)
        {
            // Only this constructor checks the handle; the parameterless path used by UnPack takes
            // whatever the buffer holds.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatResetPlayerLevel;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            // Both stats are set to absolute values, so the outcome does not depend on what they
            // held before, and each call carries the Cheat context.
            StatHelper.ModifyStatAbsolute(entityHandle, "ggntvzpF", 1, GameplayChangeContext.Cheat, worldEngine, worldState, assetLibrary, worldStateChanges);
            StatHelper.ModifyStatAbsolute(entityHandle, "RPXu6D7I", 0, GameplayChangeContext.Cheat, worldEngine, worldState, assetLibrary, worldStateChanges);
            // One WorldStateChangeModifyStat per stat is appended after the direct edits, using
            // the same keys and values and in the same order as the ModifyStatAbsolute calls.
            worldStateChanges.Add(new WorldStateChangeModifyStat(entityHandle, "ggntvzpF", 1, 1, GameplayChangeContext.Cheat));
            worldStateChanges.Add(new WorldStateChangeModifyStat(entityHandle, "RPXu6D7I", 0, 1, GameplayChangeContext.Cheat));
        }

        public struct FbWorldCommandCheatResetPlayerLevel : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatResetPlayerLevel GetRootAsFbWorldCommandCheatResetPlayerLevel(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatResetPlayerLevel(_bb, new FbWorldCommandCheatResetPlayerLevel()); }
            /// <summary>
            /// The four bytes at the buffer's Position give the root table's offset relative to
            /// that position; for example, Position 0 holding 12 puts the table at byte 12.
            /// </summary>
            public static FbWorldCommandCheatResetPlayerLevel GetRootAsFbWorldCommandCheatResetPlayerLevel(ByteBuffer _bb, FbWorldCommandCheatResetPlayerLevel obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatResetPlayerLevel __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field slot 0, and __offset returns 0 when the field was never
            /// written, so an absent handle reads as null.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
 
            public static void StartFbWorldCommandCheatResetPlayerLevel(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatResetPlayerLevel> EndFbWorldCommandCheatResetPlayerLevel(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatResetPlayerLevel>(o);
            }
            public WorldCommandCheatResetPlayerLevel UnPack()
            {
                WorldCommandCheatResetPlayerLevel __o = new WorldCommandCheatResetPlayerLevel();
                return UnPackTo(__o);
            }
            public WorldCommandCheatResetPlayerLevel UnPackTo(WorldCommandCheatResetPlayerLevel _o)
            {
                // A missing handle becomes a default-constructed EntityHandle rather than the
                // InvalidEntity the field starts with.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            
            public static Offset<FbWorldCommandCheatResetPlayerLevel> Pack(FlatBufferBuilder builder, WorldCommandCheatResetPlayerLevel _o, IFlatBufferContext context)
            {
                // A null command gives the default offset, and no table is started.
                if (_o == null) return default(Offset<FbWorldCommandCheatResetPlayerLevel>);
                StartFbWorldCommandCheatResetPlayerLevel(builder);
                // The handle struct is written inline between StartTable and EndTable, as
                // FlatBuffers requires for struct fields, and lands in slot 0.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandCheatResetPlayerLevel(builder);
            }
        }
    }
}
