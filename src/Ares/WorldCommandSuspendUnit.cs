/*
 * Sets or clears the suspended flag of one unit in the UnitCombatDB. The checked constructor
 * stores a valid handle and the flag. The parameterless one lets the nested FlatBuffers struct's
 * UnPack build the command and then fill both fields. Resolve writes the flag straight into
 * UnitCombatDB and adds nothing to worldStateChanges. CanBeSentFromClient is false, and the nested
 * struct reads and writes a two-field table holding the handle and the bool.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    /** Suspend/unsuspends an entity */
    public class WorldCommandSuspendUnit : WorldCommand
    {
        /// <summary>
        /// Left at its default of false, Resolve passes false to SetIsUnitSuspended.
        /// </summary>
        private           bool       suspend      = false;
        /// <summary>
        /// Stays InvalidEntity until the checked constructor or UnPackTo sets it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandSuspendUnit()
        {
        }
        
        public WorldCommandSuspendUnit(EntityHandle setEntHandle, bool setSuspend)
        {
            // Only the handle is checked; either flag value is accepted.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            this.entityHandle = setEntHandle;
            this.suspend = setSuspend;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSuspendUnit;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            // The same call both suspends and unsuspends, with the flag alone deciding which. No
            // change entry is queued here.
            unitCombatDB.SetIsUnitSuspended(entityHandle, suspend);
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Member Design", "CA1051:VisibleFieldsShouldBeCapitalized")]
        public struct FbWorldCommandSuspendUnit: IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandSuspendUnit.FbWorldCommandSuspendUnit GetRootAsFbWorldCommandSuspendUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandSuspendUnit(_bb, new WorldCommandSuspendUnit.FbWorldCommandSuspendUnit()); }
            /// <summary>
            /// Reads the 32-bit root offset at the buffer's current position and adds that
            /// position. For example, Position 4 with a stored 12 puts the table at byte 16.
            /// </summary>
            public static WorldCommandSuspendUnit.FbWorldCommandSuspendUnit GetRootAsFbWorldCommandSuspendUnit(ByteBuffer _bb, WorldCommandSuspendUnit.FbWorldCommandSuspendUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb);  }
            public WorldCommandSuspendUnit.FbWorldCommandSuspendUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb);  return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Field 1, at slot 6, is stored as a byte. Any non-zero byte reads true, and an absent
            /// field reads false.
            /// </summary>
            public bool Suspend { get { int o = __p.__offset(6); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

            public static Offset<WorldCommandSuspendUnit.FbWorldCommandSuspendUnit> CreateFbWorldCommandSuspendUnit(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default,
                bool suspend = false) {
                builder.StartTable(2);
                // The handle is packed inside the open table right before AddStruct, as
                // FlatBuffers requires for inline structs.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AddSuspend(builder, suspend);
                return EndFbWorldCommandSuspendUnit(builder);
            }

            public static void StartFbWorldCommandSuspendUnit(FlatBufferBuilder builder) {  builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            /// <summary>
            /// With a default of false, AddBool writes nothing for false, and the reader's
            /// absent-field case returns false, so both sides agree.
            /// </summary>
            public static void AddSuspend(FlatBufferBuilder builder, bool suspend) { builder.AddBool(1, suspend, false); }
            public static Offset<WorldCommandSuspendUnit.FbWorldCommandSuspendUnit> EndFbWorldCommandSuspendUnit(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandSuspendUnit.FbWorldCommandSuspendUnit>(o);
            }
            public WorldCommandSuspendUnit UnPack() {
                var _o = new WorldCommandSuspendUnit();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// A missing handle becomes new EntityHandle(), and a missing flag becomes false.
            /// </summary>
            public WorldCommandSuspendUnit UnPackTo(WorldCommandSuspendUnit _o) { var __this = _o; __this.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();  _o.suspend = this.Suspend;  return _o; }
            public static Offset<WorldCommandSuspendUnit.FbWorldCommandSuspendUnit> Pack(FlatBufferBuilder builder, WorldCommandSuspendUnit _o, IFlatBufferContext context)
            {
                // A null command gives the zero offset, and nothing is written.
                if (_o == null) return default(Offset<WorldCommandSuspendUnit.FbWorldCommandSuspendUnit>);
                return CreateFbWorldCommandSuspendUnit(builder, context, _o.entityHandle, _o.suspend);
            }
        }
    }
}
