/*
 * Moves an entity on the world board to a fixed-point position and records a teleport state change
 * carrying that position, a rotation and an interpolation flag. The command cannot be sent from a
 * client. Resolve does nothing when the board has no such entity. Only the position is written to
 * the board, while the rotation and the flag travel in the state change alone. The nested
 * FlatBuffers struct serializes the four private fields in slots 0 to 3, and UnPack fills them on
 * an instance made with the parameterless constructor.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandTeleportInteractable : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, so an instance made with the parameterless constructor fails
        /// the board check in Resolve until UnPackTo sets a handle.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private FixVec2 moveToPosition;
        /// <summary>
        /// Carried only in the state change, because Resolve writes no rotation to WorldBoardDB.
        /// </summary>
        private Fix rotation;
        /// <summary>
        /// Defaults to false when the constructor's optional argument is left out.
        /// </summary>
        private bool allowInterpolation;

        //for deserialization use only
        public WorldCommandTeleportInteractable()
        {

        }

        public WorldCommandTeleportInteractable(EntityHandle setEntHandle, FixVec2 setPosition, Fix setRotation, bool setAllowInterpolation = false)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
            moveToPosition = setPosition;
            rotation = setRotation;
            allowInterpolation = setAllowInterpolation;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandTeleportInteractable;
        }
        
        public override bool CanBeSentFromClient()
        {
            // Returns false, marking the command as not sendable from a client.
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB.IReadonly boardReadonly = worldState.GetWorldBoardDB();
            // The board is first viewed through its read-only interface for the membership check.
            // An unknown handle leaves the board unchanged and adds no state change.
            if (boardReadonly.GetHasEntity(entityHandle))
            {
                WorldBoardDB boardDb = worldState.GetWorldBoardDB();
                // Position is written before the change is added, so the board already holds the
                // new position when the change is recorded.
                boardDb.SetEntityPosition(entityHandle, moveToPosition);
                
                WorldStateChangeTeleportInteractable teleportStateChange = new WorldStateChangeTeleportInteractable(entityHandle, moveToPosition, rotation, allowInterpolation);
                worldStateChanges.Add(teleportStateChange);
            }
        }
        
        /// <summary>
        /// Reads and writes a four-slot table: handle, position and rotation structs in slots 0 to
        /// 2, and the bool in slot 3.
        /// </summary>
        public struct FbWorldCommandTeleportInteractable : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandTeleportInteractable GetRootAsFbWorldCommandTeleportInteractable(ByteBuffer _bb) { return GetRootAsFbWorldCommandTeleportInteractable(_bb, new FbWorldCommandTeleportInteractable()); }
            public static FbWorldCommandTeleportInteractable GetRootAsFbWorldCommandTeleportInteractable(ByteBuffer _bb, FbWorldCommandTeleportInteractable obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandTeleportInteractable __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? MoveToPosition { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// The bool is stored as one byte, and any nonzero byte reads as true. An absent field
            /// reads as false.
            /// </summary>
            public bool AllowInterpolation { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<FbWorldCommandTeleportInteractable> CreateFbWorldCommandTeleportInteractable(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default,
                FixedPointy.FixVec2 moveToPosition = default,
                FixedPointy.Fix rotation = default,
                bool allowInterpolation = false)
            {
                // Fields are added in a different order from their slots. Each Add call names its
                // slot index, so readers find each field by slot no matter the order.
                builder.StartTable(4);
                FbWorldCommandTeleportInteractable.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
                FbWorldCommandTeleportInteractable.AddMoveToPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, moveToPosition, context));
                FbWorldCommandTeleportInteractable.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                FbWorldCommandTeleportInteractable.AddAllowInterpolation(builder, allowInterpolation);
                return FbWorldCommandTeleportInteractable.EndFbWorldCommandTeleportInteractable(builder);
            }

            public static void StartFbWorldCommandTeleportInteractable(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddMoveToPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> moveToPositionOffset) { builder.AddStruct(1, moveToPositionOffset.Value, 0); }
            public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(2, rotationOffset.Value, 0); }
            /// <summary>
            /// Uses false as its default, so a false flag is left out of the buffer and reads back
            /// as false.
            /// </summary>
            public static void AddAllowInterpolation(FlatBufferBuilder builder, bool allowInterpolation) { builder.AddBool(3, allowInterpolation, false); }
            public static Offset<FbWorldCommandTeleportInteractable> EndFbWorldCommandTeleportInteractable(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandTeleportInteractable>(o);
            }
            public WorldCommandTeleportInteractable UnPack()
            {
                var _o = new WorldCommandTeleportInteractable();
                return this.UnPackTo(_o);
            }
            public WorldCommandTeleportInteractable UnPackTo(WorldCommandTeleportInteractable _o)
            {
                var __EntityHandle = this.EntityHandle;
                _o.entityHandle = __EntityHandle.HasValue ? __EntityHandle.Value.UnPack() : new EntityHandle();
                var __MoveToPosition = this.MoveToPosition;
                // A missing position or rotation unpacks as a default-constructed FixVec2 or Fix.
                _o.moveToPosition = __MoveToPosition.HasValue ? __MoveToPosition.Value.UnPack() : new FixedPointy.FixVec2();
                var __Rotation = this.Rotation;
                _o.rotation = __Rotation.HasValue ? __Rotation.Value.UnPack() : new FixedPointy.Fix();
                _o.allowInterpolation = this.AllowInterpolation;
                return _o;
            }
            public static Offset<FbWorldCommandTeleportInteractable> Pack(FlatBufferBuilder builder, WorldCommandTeleportInteractable _o, IFlatBufferContext context)
            {
                // A null command yields the default offset, and no table is written.
                if (_o == null) return default(Offset<FbWorldCommandTeleportInteractable>);
                return CreateFbWorldCommandTeleportInteractable(
                    builder,
                    context,
                    _o.entityHandle,
                    _o.moveToPosition,
                    _o.rotation,
                    _o.allowInterpolation);
            }
        }
    }
}
