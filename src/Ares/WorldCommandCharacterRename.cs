/*
 * Renames a unit. The command carries a unit entity handle and a new display name, and
 * IsValidCommandFromClient checks both when the command comes from a client. Resolve then writes
 * the name into the unit combat DB and records a WorldStateChangeCharacterRename. The nested
 * FbWorldCommandCharacterRename struct converts the command to and from a FlatBuffers table: Pack
 * reads the private fields and UnPack/UnPackTo fill them back in. The parameterless constructor
 * leaves the handle invalid and the name empty until UnPackTo sets them.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares {
    public class WorldCommandCharacterRename : WorldCommand
    {
        /// <summary>
        /// Both fields start as placeholders and only get real values from the two-argument
        /// constructor or from UnPackTo.
        /// </summary>
        private EntityHandle unitEntityHandle   = EntityHandle.InvalidEntity;
        private string      newName             = "";

        public EntityHandle GetUnitEntityHandle() { return unitEntityHandle; }

        public WorldCommandCharacterRename()
        {
        }
        public WorldCommandCharacterRename(EntityHandle setUnitEntityHandle, string setNewName)
        {
            Log.Assert( LogGroups.Gameplay, setUnitEntityHandle.IsValid,        "Expected setUnitEntityHandle to be valid" );
            Log.Assert( LogGroups.Gameplay, !string.IsNullOrEmpty(setNewName),   "Expected setNewName to be populated" );
            unitEntityHandle    = setUnitEntityHandle;
            newName             = setNewName;
        }

        public override FbWorldCommandType   GetFbType()              => FbWorldCommandType.FbWorldCommandCharacterRename;
        public override bool                 CanBeSentFromClient()    => true;

        /// <summary>
        /// Rejects the command with a warning when the unit is not in the unit combat DB, or when
        /// the name is null or empty. Any other name passes, including one made only of spaces.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (!worldStateRo.GetUnitCombatDBRo().GetHasEntity(unitEntityHandle))
            {
                Log.Warning(LogGroups.Gameflow, "Expected valid entity handle for WorldCommandCharacterRename");
                return false;
            }

            if (string.IsNullOrEmpty(newName))
            {
                Log.Warning(LogGroups.Gameflow, "Expected populated name for WorldCommandCharacterRename");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does no checks of its own. The name is written to the unit combat DB first, then the
        /// same handle and name are recorded as a change.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetUnitCombatDB().SetDisplayName(unitEntityHandle, newName);
            worldStateChanges.Add(new WorldStateChangeCharacterRename(unitEntityHandle, newName), false);
        }
        
        public struct FbWorldCommandCharacterRename : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCharacterRename GetRootAsFbWorldCommandCharacterRename(ByteBuffer _bb) { return GetRootAsFbWorldCommandCharacterRename(_bb, new FbWorldCommandCharacterRename()); }
            /// <summary>
            /// The buffer starts with a 4-byte offset to the root table, measured from the current
            /// position. For example, a stored 12 at position 0 puts the table at byte 12.
            /// </summary>
            public static FbWorldCommandCharacterRename GetRootAsFbWorldCommandCharacterRename(ByteBuffer _bb, FbWorldCommandCharacterRename obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCharacterRename __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// __offset returns 0 when a field is missing from the vtable, which gives null here.
            /// Field slot 0 sits at vtable offset 4 and slot 1 (NewName) at 6.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitEntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string NewName { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Gives the raw UTF-8 bytes of NewName without building a string; GetNewNameArray
            /// copies them into a new array instead.
            /// </summary>
            public ArraySegment<byte>? GetNewNameBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetNewNameArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// newNameOffset must be created before this call, because a string cannot be built
            /// while the table is open. The handle struct is packed inside the open table, right
            /// before AddStruct, since structs are stored inline.
            /// </summary>
            public static Offset<FbWorldCommandCharacterRename> CreateFbWorldCommandCharacterRename(FlatBufferBuilder builder, IFlatBufferContext context,
               EntityHandle unitEntityHandle = default(EntityHandle),
               StringOffset newNameOffset = default(StringOffset)) {
                builder.StartTable(2);
                FbWorldCommandCharacterRename.AddNewName(builder, newNameOffset);
                FbWorldCommandCharacterRename.AddUnitEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitEntityHandle, context));
                return FbWorldCommandCharacterRename.EndFbWorldCommandCharacterRename(builder);
            }

            public static void StartFbWorldCommandCharacterRename(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddUnitEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitEntityHandleOffset) { builder.AddStruct(0, unitEntityHandleOffset.Value, 0); }
            public static void AddNewName(FlatBufferBuilder builder, StringOffset newNameOffset) { builder.AddOffset(1, newNameOffset.Value, 0); }
            public static Offset<FbWorldCommandCharacterRename> EndFbWorldCommandCharacterRename(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCharacterRename>(o);
            }
            public WorldCommandCharacterRename UnPack() {
                var _o = new WorldCommandCharacterRename();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandCharacterRename UnPackTo(WorldCommandCharacterRename _o) {
                // A missing handle field becomes default(EntityHandle), not InvalidEntity.
                _o.unitEntityHandle = this.UnitEntityHandle.HasValue ? this.UnitEntityHandle.Value.UnPack() : default(EntityHandle);
                // A missing name unpacks as null, which IsValidCommandFromClient rejects as empty.
                _o.newName = this.NewName;
                return _o;
            }
            public static Offset<FbWorldCommandCharacterRename> Pack(FlatBufferBuilder builder, WorldCommandCharacterRename _o, IFlatBufferContext context) {
                // A null command packs to a default offset and writes nothing to the builder.
                if (_o == null) return new Offset<FbWorldCommandCharacterRename>();
                // A null name keeps the default StringOffset. AddNewName then sees 0, which equals
                // its default, so the field is left out and unpacks as null again.
                var _newName = _o.newName == null ? default(StringOffset) : builder.CreateString(_o.newName);
                return CreateFbWorldCommandCharacterRename(
                    builder, context,
                    _o.unitEntityHandle,
                    _newName);
            }
        }
    }
}
