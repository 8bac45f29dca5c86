/*
 * Describes one inventory slot: which inventory it belongs to, its location, which item entity
 * sits there, how many are stacked, and whether dropping is forced off. The default values form an
 * empty slot with no item and a count of zero. SetStackCount ties the count to the item handle: at
 * least one when the handle is valid, zero otherwise. CopyTo, GetVerifyHash and IReadonly give
 * copy, hash and read-only access. The nested FbInventoryState stores the three handle-like fields
 * as inline FlatBuffers structs and converts to and from this class.
 */
using System;

namespace LansaLix.Ares
{
    public class InventoryState : IVerifyHash, ICopyTo<InventoryState>, InventoryState.IReadonly
    {
        /// <summary>
        /// The starting values describe an empty slot: invalid inventory, no location, no item and
        /// zero count.
        /// </summary>
        WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle = WorldHandle.Handle<WorldHandle.Inventory>.Invalid;
        InventoryLocation location = InventoryLocation.None;
        EntityHandle itemEntHandle = EntityHandle.InvalidEntity;
        int stackCount;
        bool forceCannotDrop;


        public InventoryState CopyTo(InventoryState copyTo)
        {
            copyTo.inventoryHandle = inventoryHandle;
            copyTo.location = location;
            copyTo.itemEntHandle = itemEntHandle;
            copyTo.stackCount = stackCount;
            copyTo.forceCannotDrop = forceCannotDrop;
            return copyTo;
        }

        /// <summary>
        /// Hashes all five fields in declaration order. Location goes through AdvanceStruct and the
        /// others use Advance overloads; reordering any call changes the result.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(inventoryHandle);
            hash.AdvanceStruct(location);
            hash.Advance(itemEntHandle);
            hash.Advance(stackCount);
            hash.Advance(forceCannotDrop);
            return hash.hash;
        }

        /// <summary>
        /// Asserts that the location type is not NONE. itemEntHandle is assigned before
        /// SetStackCount runs because that method reads it to decide the count; calling it earlier
        /// would clamp against the previous item.
        /// </summary>
        public void Setup(WorldHandle.Handle<WorldHandle.Inventory> setInventoryHandle, InventoryLocation setLocation, EntityHandle setItemEntHandle, int setStackCount, bool setForceCannotDrop)
        {
            Log.Assert(LogGroups.Gameplay, setLocation.Type != InventoryLocation.InventoryType.NONE);

            inventoryHandle = setInventoryHandle;
            location = setLocation;
            itemEntHandle = setItemEntHandle;
            forceCannotDrop = setForceCannotDrop;

            SetStackCount(setStackCount);
        }

        public void SetInventoryLocation(InventoryLocation setLocation)
        {
            location = setLocation;
        }

        /// <summary>
        /// stackCount is left as it was, so the rule tying a zero count to a missing item holds
        /// again only after SetStackCount is called.
        /// </summary>
        public void SetItemHandle(EntityHandle setItemEntHandle)
        {
            itemEntHandle = setItemEntHandle;
        }

        /// <summary>
        /// Asserts a non-negative count that is zero exactly when the item is invalid. The stored
        /// count then follows that rule either way: with a valid item, 0 becomes 1 and 5 stays 5;
        /// with an invalid item, 5 becomes 0.
        /// </summary>
        public void SetStackCount(int setStackCount)
        {
            Log.Assert(LogGroups.Gameplay, setStackCount >= 0, $"{location}, {itemEntHandle}, {setStackCount}");
            Log.Assert(LogGroups.Gameplay, (setStackCount == 0) == itemEntHandle.IsInvalid, $"{location}, {itemEntHandle}, {setStackCount}");

            stackCount = itemEntHandle.IsValid ? Math.Max(1, setStackCount) : 0;
        }

        public WorldHandle.Handle<WorldHandle.Inventory> GetInventoryHandle()
        {
            return inventoryHandle;
        }

        public InventoryLocation GetInventoryLocation()
        {
            return location;
        }

        public EntityHandle GetItemEntityHandle()
        {
            return itemEntHandle;
        }

        public int GetStackCount()
        {
            return stackCount;
        }

        public bool GetForceCannotDrop()
        {
            return forceCannotDrop;
        }

        public interface IReadonly
        {
            public WorldHandle.Handle<WorldHandle.Inventory> GetInventoryHandle();
            public InventoryLocation GetInventoryLocation();
            public EntityHandle GetItemEntityHandle();
            public int GetStackCount();
            public bool GetForceCannotDrop();
        }

        public struct FbInventoryState : FlatBuffers.IFlatbufferObject
        {
            FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static InventoryState.FbInventoryState GetRootAsFbInventoryState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbInventoryState(_bb, new InventoryState.FbInventoryState()); }
            /// <summary>
            /// Reads the 4-byte root offset at Position and adds Position to find the table.
            /// </summary>
            public static InventoryState.FbInventoryState GetRootAsFbInventoryState(FlatBuffers.ByteBuffer _bb, InventoryState.FbInventoryState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public InventoryState.FbInventoryState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slots 4 through 12 map to field indices 0 through 4. The three struct fields are
            /// read in place from the buffer and come back null when their slot is absent.
            /// </summary>
            public FbHandleInven? InventoryHandle { get { int o = __p.__offset(4); return o != 0 ? (FbHandleInven?)(new FbHandleInven()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public InventoryLocation.FbInventoryLocation? Location { get { int o = __p.__offset(6); return o != 0 ? (InventoryLocation.FbInventoryLocation?)(new InventoryLocation.FbInventoryLocation()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? ItemEntHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent slot reads as 0 or false, which are the values the builder skips writing,
            /// so a default count or flag round-trips without taking space.
            /// </summary>
            public int StackCount { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool ForceCannotDrop { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            public static FlatBuffers.Offset<InventoryState.FbInventoryState> CreateFbInventoryState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FbHandleInvenT inventoryHandle = null, InventoryLocation location = default, EntityHandle itemEntHandle = default, int stackCount = 0, bool forceCannotDrop = false)
            {
                // Each struct is packed inside the argument of its Add call because FlatBuffers
                // requires a struct to be written immediately before its slot is recorded; moving
                // the Pack calls out ahead would break that. The 4-byte count comes first and the
                // 1-byte flag last to keep padding small.
                builder.StartTable(5);
                AddStackCount(builder, stackCount);
                AddItemEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, itemEntHandle, context));
                AddLocation(builder, InventoryLocation.FbInventoryLocation.Pack(builder, location, context));
                AddInventoryHandle(builder, FbHandleInven.Pack(builder, inventoryHandle, context));
                AddForceCannotDrop(builder, forceCannotDrop);
                return EndFbInventoryState(builder);
            }

            public static void StartFbInventoryState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(5); }
            public static void AddInventoryHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FbHandleInven> inventoryHandleOffset) { builder.AddStruct(0, inventoryHandleOffset.Value, 0); }
            public static void AddLocation(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<InventoryLocation.FbInventoryLocation> locationOffset) { builder.AddStruct(1, locationOffset.Value, 0); }
            public static void AddItemEntHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> itemEntHandleOffset) { builder.AddStruct(2, itemEntHandleOffset.Value, 0); }
            public static void AddStackCount(FlatBuffers.FlatBufferBuilder builder, int stackCount) { builder.AddInt(3, stackCount, 0); }
            public static void AddForceCannotDrop(FlatBuffers.FlatBufferBuilder builder, bool forceCannotDrop) { builder.AddBool(4, forceCannotDrop, false); }

            public static FlatBuffers.Offset<InventoryState.FbInventoryState> EndFbInventoryState(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<InventoryState.FbInventoryState>(o);
            }
            public InventoryState UnPack()
            {
                var _o = new InventoryState();
                return this.UnPackTo(_o);
            }
            public InventoryState UnPackTo(InventoryState _o)
            {
                // Absent struct fields fall back to defaults, and the inventory handle is
                // converted by a cast from the unpacked value.
                _o.inventoryHandle = (WorldHandle.Handle<WorldHandle.Inventory>)(InventoryHandle.HasValue ? InventoryHandle.Value.UnPack() : null);
                _o.location = Location.HasValue ? Location.Value.UnPack() : default(InventoryLocation);
                _o.itemEntHandle = ItemEntHandle.HasValue ? ItemEntHandle.Value.UnPack() : default(EntityHandle);
                _o.stackCount = StackCount;
                _o.forceCannotDrop = ForceCannotDrop;
                return _o;
            }
            /// <summary>
            /// A null state produces the default offset instead of a table; otherwise every field
            /// is passed straight to CreateFbInventoryState.
            /// </summary>
            public static FlatBuffers.Offset<InventoryState.FbInventoryState> Pack(FlatBuffers.FlatBufferBuilder builder, InventoryState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<InventoryState.FbInventoryState>);
                return CreateFbInventoryState(builder, context,
                  (FbHandleInvenT)_o.inventoryHandle,
                  _o.location,
                  _o.itemEntHandle,
                  _o.stackCount,
                  _o.forceCannotDrop);
            }
        };
    }
}
