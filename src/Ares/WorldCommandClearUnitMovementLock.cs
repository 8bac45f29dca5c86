/*
 * A command that removes one movement lock reason from one unit. It can come from a client, is not
 * flagged as a cheat, and reports its own target handle as the only player handle allowed to send
 * it. Resolve passes the handle and reason to the unit combat database's ClearMovementLock. The
 * nested FlatBuffers struct carries the same two fields on the wire: Pack writes a command into a
 * builder, and UnPack rebuilds a command from a received table.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    public class WorldCommandClearUnitMovementLock : WorldCommand {
        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandClearUnitMovementLock;
        }
        public override bool CanBeSentFromClient() {
            return true;
        }
        public override bool IsCheatFromClient() {
            return false;
        }
        /// <summary>
        /// This is the same handle Resolve unlocks, so any per-player sender restriction is tied to
        /// the unlocked unit itself.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() {
            return entityHandle;
        }
        /// <summary>
        /// Starts invalid so a command made by the parameterless constructor has no real target
        /// until UnPackTo overwrites it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private UnitMovementLock lockReason;

        /// <summary>
        /// Needed by UnPack, which creates an empty command and then fills its private fields.
        /// </summary>
        public WorldCommandClearUnitMovementLock() {
        }

        public WorldCommandClearUnitMovementLock(EntityHandle setEntHandle, UnitMovementLock setLockReason) {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
            lockReason = setLockReason;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            // Only the lock for this one reason is passed on; the command touches no other state.
            worldState.GetUnitCombatDB().ClearMovementLock(entityHandle, lockReason);
        }

        public override string ToString() {
            return $"{GetType().Name}-entityHandle:{entityHandle}-lockReason:{lockReason}";
        }

        #region Auto Generated StructLayoutAttribute
    public struct FbWorldCommandClearUnitMovementLock : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandClearUnitMovementLock GetRootAsFbWorldCommandClearUnitMovementLock(ByteBuffer _bb) { return GetRootAsFbWorldCommandClearUnitMovementLock(_bb, new FbWorldCommandClearUnitMovementLock()); }
      /// <summary>
      /// The int at the buffer's current position is an offset relative to that position, so a
      /// stored 12 at position 0 puts the table at 12.
      /// </summary>
      public static FbWorldCommandClearUnitMovementLock GetRootAsFbWorldCommandClearUnitMovementLock(ByteBuffer _bb, FbWorldCommandClearUnitMovementLock obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbWorldCommandClearUnitMovementLock __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


      /// <summary>
      /// Vtable slot 4 is field 0; an absent field returns null rather than a default handle.
      /// </summary>
      public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      /// <summary>
      /// Slot 6 is field 1; an absent byte reads back as 0.
      /// </summary>
      public byte LockReason { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

      public static Offset<FbWorldCommandClearUnitMovementLock> CreateFbWorldCommandClearUnitMovementLock(FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle entityHandle = default,
          byte lockReason = 0) {
        builder.StartTable(2);
        // FlatBuffers structs are stored inline, so the handle is packed between StartTable and
        // EndTable rather than before them.
        AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
        AddLockReason(builder, lockReason);
        return EndFbWorldCommandClearUnitMovementLock(builder);
      }

      public static void StartFbWorldCommandClearUnitMovementLock(FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
      /// <summary>
      /// Because the default is 0, a lock reason of 0 is not written, and the reader's fallback
      /// restores it as 0.
      /// </summary>
      public static void AddLockReason(FlatBufferBuilder builder, byte lockReason) { builder.AddByte(1, lockReason, 0); }
      public static Offset<FbWorldCommandClearUnitMovementLock> EndFbWorldCommandClearUnitMovementLock(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbWorldCommandClearUnitMovementLock>(o);
      }
    public WorldCommandClearUnitMovementLock UnPack() {
      var _o = new WorldCommandClearUnitMovementLock();
      return UnPackTo(_o);
    }
    public WorldCommandClearUnitMovementLock UnPackTo(WorldCommandClearUnitMovementLock _o) {
      // A missing handle becomes a default-constructed EntityHandle, not InvalidEntity.
      _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
      // The byte is cast straight back to the enum, mirroring the byte cast in Pack.
      _o.lockReason = (UnitMovementLock)this.LockReason;
      return _o;
    }
    public static Offset<FbWorldCommandClearUnitMovementLock> Pack(FlatBufferBuilder builder, WorldCommandClearUnitMovementLock _o, IFlatBufferContext context) {
      // A null command yields a default (zero) offset and writes nothing.
      if (_o == null) return new Offset<FbWorldCommandClearUnitMovementLock>();
      return CreateFbWorldCommandClearUnitMovementLock(
        builder,
        context,
        _o.entityHandle,
        (byte)_o.lockReason);
    }
  }
        #endregion
    }
}
