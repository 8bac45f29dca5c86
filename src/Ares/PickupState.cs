using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class PickupState : IVerifyHash, ICopyTo<PickupState>, PickupState.IReadonly
    {
        private string pickupDataGuid = string.Empty;
        private EntityHandle pickupHandle = EntityHandle.InvalidEntity;
        private EntityHandle creatorUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle combatZoneHandle = EntityHandle.InvalidEntity;
        private int turnCountUntilRemoved;
        private int turnCountSinceSpawned;
        private bool isRemoved;
        private PickupPriority pickupPriority = PickupPriority.Low;

        public string PickupDataGuid { get => pickupDataGuid; private set => pickupDataGuid = value; }
        public EntityHandle PickupHandle { get => pickupHandle; private set => pickupHandle = value; }
        public EntityHandle CreatorUnitHandle { get => creatorUnitHandle; private set => creatorUnitHandle = value; }
        public EntityHandle CombatZoneHandle { get => combatZoneHandle; private set => combatZoneHandle = value; }
        public int TurnCountUntilRemoved { get => turnCountUntilRemoved; private set => turnCountUntilRemoved = value; }
        public int TurnCountSinceSpawned { get => turnCountSinceSpawned; private set => turnCountSinceSpawned = value; }
        public bool IsRemoved { get => isRemoved; private set => isRemoved = value; }
        public PickupPriority PickupPriority { get => pickupPriority; private set => pickupPriority = value; }


        public PickupState CopyTo(PickupState copyTo)
        {
            copyTo.PickupDataGuid = PickupDataGuid;
            copyTo.PickupHandle = PickupHandle;
            copyTo.CreatorUnitHandle = CreatorUnitHandle;
            copyTo.CombatZoneHandle = CombatZoneHandle;
            copyTo.TurnCountUntilRemoved = TurnCountUntilRemoved;
            copyTo.TurnCountSinceSpawned = TurnCountSinceSpawned;
            copyTo.IsRemoved = IsRemoved;
            copyTo.pickupPriority = pickupPriority;

            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(PickupDataGuid);
            hash.Advance(PickupHandle);
            hash.Advance(CreatorUnitHandle);
            hash.Advance(CombatZoneHandle);
            hash.Advance(TurnCountUntilRemoved);
            hash.Advance(TurnCountSinceSpawned);
            hash.Advance(IsRemoved ? 1 : 0);
            hash.Advance((int)pickupPriority);
            return hash.hash;
        }

        public void SetPickupDataGuid(string setPickupDataGuid) => PickupDataGuid = setPickupDataGuid;
        public void SetPickupHandle(EntityHandle setPickupHandle) => PickupHandle = setPickupHandle;
        public void SetCreatorUnitHandle(EntityHandle setCreatorUnitHandle) => CreatorUnitHandle = setCreatorUnitHandle;
        public void SetCombatZoneHandle(EntityHandle setCombatZoneHandle) => CombatZoneHandle = setCombatZoneHandle;
        public void SetTurnCountUntilRemoved(int setTurnCountUntilRemoved) => TurnCountUntilRemoved = setTurnCountUntilRemoved;
        public void SetTurnCountSinceSpawned(int setTurnCountSinceSpawned) => TurnCountSinceSpawned = setTurnCountSinceSpawned;
        public void SetIsRemoved(bool setIsRemoved) => IsRemoved = setIsRemoved;
        public void SetPickupPriority(PickupPriority setPickupPriority) => PickupPriority = setPickupPriority;


        public interface IReadonly : IVerifyHash
        {
            string PickupDataGuid { get; }
            EntityHandle PickupHandle { get; }
            EntityHandle CreatorUnitHandle { get; }
            EntityHandle CombatZoneHandle { get; }
            int TurnCountUntilRemoved { get; }
            int TurnCountSinceSpawned { get; }
            bool IsRemoved { get; }
            PickupPriority PickupPriority { get; }
        }

        public struct FbPickupState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPickupState GetRootAsFbPickupState(ByteBuffer _bb) { return GetRootAsFbPickupState(_bb, new FbPickupState()); }
            public static FbPickupState GetRootAsFbPickupState(ByteBuffer _bb, FbPickupState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPickupState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string PickupDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPickupDataGuidBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetPickupDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetPickupDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            public EntityHandle.FbEntityHandle? PickupHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? CreatorUnitHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? CombatZoneHandle { get { int o = __p.__offset(10); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int TurnCountUntilRemoved { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int TurnCountSinceSpawned { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public byte PickupPriority { get { int o = __p.__offset(16); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public bool IsRemoved { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<FbPickupState> CreateFbPickupState(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset pickupDataGuidOffset = default,
                EntityHandle pickupHandle = default,
                EntityHandle creatorUnitHandle = default,
                EntityHandle combatZoneHandle = default,
                int turnCountUntilRemoved = 0,
                int turnCountSinceSpawned = 0,
                byte pickupPriority = 0,
                bool isRemoved = false) {
                builder.StartTable(8);
                AddTurnCountSinceSpawned(builder, turnCountSinceSpawned);
                AddTurnCountUntilRemoved(builder, turnCountUntilRemoved);
                AddCombatZoneHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, combatZoneHandle, context));
                AddCreatorUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, creatorUnitHandle, context));
                AddPickupHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, pickupHandle, context));
                AddPickupDataGuid(builder, pickupDataGuidOffset);
                AddIsRemoved(builder, isRemoved);
                AddPickupPriority(builder, pickupPriority);
                return EndFbPickupState(builder);
            }

            public static void StartFbPickupState(FlatBufferBuilder builder) { builder.StartTable(8); }
            public static void AddPickupDataGuid(FlatBufferBuilder builder, StringOffset pickupDataGuidOffset) { builder.AddOffset(0, pickupDataGuidOffset.Value, 0); }
            public static void AddPickupHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> pickupHandleOffset) { builder.AddStruct(1, pickupHandleOffset.Value, 0); }
            public static void AddCreatorUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> creatorUnitHandleOffset) { builder.AddStruct(2, creatorUnitHandleOffset.Value, 0); }
            public static void AddCombatZoneHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> combatZoneHandleOffset) { builder.AddStruct(3, combatZoneHandleOffset.Value, 0); }
            public static void AddTurnCountUntilRemoved(FlatBufferBuilder builder, int turnCountUntilRemoved) { builder.AddInt(4, turnCountUntilRemoved, 0); }
            public static void AddTurnCountSinceSpawned(FlatBufferBuilder builder, int turnCountSinceSpawned) { builder.AddInt(5, turnCountSinceSpawned, 0); }
            public static void AddPickupPriority(FlatBufferBuilder builder, byte pickupPriority) { builder.AddByte(6, pickupPriority, 0); }
            public static void AddIsRemoved(FlatBufferBuilder builder, bool isRemoved) { builder.AddBool(7, isRemoved, false); }
            public static Offset<FbPickupState> EndFbPickupState(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPickupState>(o);
            }

            public PickupState UnPack() {
                var _o = new PickupState();
                return this.UnPackTo(_o);
            }
            public PickupState UnPackTo(PickupState _o) {
                _o.pickupDataGuid = this.PickupDataGuid;
                _o.pickupHandle = this.PickupHandle.HasValue ? this.PickupHandle.Value.UnPack() : default(EntityHandle);
                _o.creatorUnitHandle = this.CreatorUnitHandle.HasValue ? this.CreatorUnitHandle.Value.UnPack() : default(EntityHandle);
                _o.combatZoneHandle = this.CombatZoneHandle.HasValue ? this.CombatZoneHandle.Value.UnPack() : default(EntityHandle);
                _o.turnCountUntilRemoved = this.TurnCountUntilRemoved;
                _o.turnCountSinceSpawned = this.TurnCountSinceSpawned;
                _o.pickupPriority = (LansaLix.Ares.PickupPriority)this.PickupPriority;
                _o.isRemoved = this.IsRemoved;
                return _o;
            }
            public static Offset<FbPickupState> Pack(FlatBufferBuilder builder, PickupState _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbPickupState>);
                var _pickupDataGuid = _o.pickupDataGuid == null ? default(StringOffset) : builder.CreateString(_o.pickupDataGuid);
                return CreateFbPickupState(builder, context, 
                    _pickupDataGuid,
                    _o.pickupHandle,
                    _o.creatorUnitHandle,
                    _o.combatZoneHandle,
                    _o.turnCountUntilRemoved,
                    _o.turnCountSinceSpawned,
                    (byte)_o.pickupPriority,
                    _o.isRemoved);
            }
        }
    }
}
