/*
 * Recentres a player within its combat by handing the work to the combat engine helper. Clients
 * may send this command, and unlike the cheat recenter command it does not mark itself as a cheat.
 * Resolve passes worldState, the entity and the change list to
 * CombatEngineHelper.RecenterCombatPlayer. The position rule therefore lives in that helper, not
 * in a fixed leniency field as in the cheat variant. The nested struct stores only the entity
 * handle, and UnPack rebuilds the command with the parameterless constructor and UnPackTo.
 */
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandRecenterCombatPosition : WorldCommand
    {
        /// <summary>
        /// Starts invalid so an unpacked command without a stored handle is not mistaken for a real
        /// entity until UnPackTo assigns one.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandRecenterCombatPosition() { }

        public WorldCommandRecenterCombatPosition(EntityHandle setEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, message: "Expected setEntityHandle to be valid");
            entityHandle = setEntityHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandRecenterCombatPosition;
        }
        /// <summary>
        /// Returns true, but IsCheatFromClient is not overridden, so this command keeps the base
        /// behaviour instead of the cheat flag the other recenter command sets.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Unlike the cheat variant, which updates positions directly, this passes
            // worldStateChanges on to the helper together with the state and entity.
            CombatEngineHelper.RecenterCombatPlayer(worldState, entityHandle, worldStateChanges);
        }
        public override string ToString()
        {
            // Uses the same format as the cheat recenter command: type name followed by the
            // handle.
            return $"{GetType().Name} -entityId:{entityHandle}";
        }

        public struct FbWorldCommandRecenterCombatPosition : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition GetRootAsFbWorldCommandRecenterCombatPosition(ByteBuffer _bb) { return GetRootAsFbWorldCommandRecenterCombatPosition(_bb, new WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition()); }
            public static WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition GetRootAsFbWorldCommandRecenterCombatPosition(ByteBuffer _bb, WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A vtable offset of 0 means no handle was written, and the getter returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandRecenterCombatPosition(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition> EndFbWorldCommandRecenterCombatPosition(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition>(o);
            }

            public WorldCommandRecenterCombatPosition UnPack()
            {
                var _o = new WorldCommandRecenterCombatPosition();
                return this.UnPackTo(_o);
            }

            public WorldCommandRecenterCombatPosition UnPackTo(WorldCommandRecenterCombatPosition _o)
            {
                WorldCommandRecenterCombatPosition __obj = _o;
                // A missing handle becomes default(EntityHandle), overwriting the InvalidEntity
                // initializer.
                __obj.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition> Pack(FlatBufferBuilder builder, WorldCommandRecenterCombatPosition _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of throwing.
                if (_o == null) return default(Offset<WorldCommandRecenterCombatPosition.FbWorldCommandRecenterCombatPosition>);
                StartFbWorldCommandRecenterCombatPosition(builder);
                // The handle struct is packed as the argument so it lands directly before
                // AddStruct, which struct fields in an open table require.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandRecenterCombatPosition(builder);
            }
        }
    }
}
