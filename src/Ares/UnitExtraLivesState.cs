/*
 * Tracks how many extra lives one unit has, keyed by its entity handle, with the same FlatBuffers
 * round trip, copy and hash support as PlayerHpState. Outside code sets values through Init or the
 * two Set methods, since the properties have private setters. The nested struct reads a serialized
 * table, and its UnPackTo writes the backing fields directly. IReadonly hands out a view with
 * getters only.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class UnitExtraLivesState : IVerifyHash, ICopyTo<UnitExtraLivesState>, UnitExtraLivesState.IReadonly
    {
        /// <summary>
        /// Defaults to InvalidEntity until Init or SetUnitHandle runs.
        /// </summary>
        private EntityHandle unitHandle = EntityHandle.InvalidEntity;
        public EntityHandle UnitHandle {
            get {
                return unitHandle;
            }
            private set {
                unitHandle = value;
            }
        }
        
        private int extraLivesValue;
        public int ExtraLivesValue {
            get {
                return extraLivesValue;
            }
            private set {
                extraLivesValue = value;
            }
        }
        
        
        /// <summary>
        /// Leaves the handle invalid and the count at 0; UnPack creates an instance with this
        /// constructor before filling its fields.
        /// </summary>
        public UnitExtraLivesState()
        {
        }
        
        /// <summary>
        /// Sets both values through the public setters and returns this, so a new or reused
        /// instance can be filled in one chained call, for example new
        /// UnitExtraLivesState().Init(handle, 2) gives a count of 2.
        /// </summary>
        public UnitExtraLivesState Init(EntityHandle setUnitHandle, int setExtraLivesValue)
        {
            SetUnitHandle(setUnitHandle);
            SetExtraLivesValue(setExtraLivesValue);
            return this;
        }

        /// <summary>
        /// The private setters are reachable here because the target is the same class; the target
        /// is overwritten and returned, and a null target throws NullReferenceException.
        /// </summary>
        public UnitExtraLivesState CopyTo(UnitExtraLivesState copyTo)
        {
            copyTo.UnitHandle = UnitHandle;
            copyTo.ExtraLivesValue = ExtraLivesValue;
            return copyTo;
        }

        /// <summary>
        /// Hashes the handle before the life count; keep this order fixed so that states with equal
        /// values give equal hashes.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(UnitHandle);
            hash.Advance(ExtraLivesValue);
            return hash.hash;
        }
        
        public void SetUnitHandle(EntityHandle setUnitHandle) {
            UnitHandle = setUnitHandle;
        }
        
        public void SetExtraLivesValue(int setExtraLivesValue) {
            ExtraLivesValue = setExtraLivesValue;
        }
        
        public struct FbUnitExtraLivesState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbUnitExtraLivesState GetRootAsFbUnitExtraLivesState(ByteBuffer _bb) { return GetRootAsFbUnitExtraLivesState(_bb, new FbUnitExtraLivesState()); }
            public static FbUnitExtraLivesState GetRootAsFbUnitExtraLivesState(ByteBuffer _bb, FbUnitExtraLivesState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbUnitExtraLivesState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? UnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent field means 0: AddExtraLivesValue passes 0 as the default, so a count of 0
            /// is normally left out of the buffer and reads back as 0 here.
            /// </summary>
            public Int32 ExtraLivesValue { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public static Offset<FbUnitExtraLivesState> CreateFbUnitExtraLivesState(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle unitHandle = default,
      Int32 extraLivesValue = 0) {
                builder.StartTable(2);
                FbUnitExtraLivesState.AddExtraLivesValue(builder, extraLivesValue);
                // Packs the handle struct inline just before AddStruct, as FlatBuffers requires
                // for struct fields inside a table.
                FbUnitExtraLivesState.AddUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitHandle, context));
                return FbUnitExtraLivesState.EndFbUnitExtraLivesState(builder);
            }

            public static void StartFbUnitExtraLivesState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitHandleOffset) { builder.AddStruct(0, unitHandleOffset.Value, 0); }
            public static void AddExtraLivesValue(FlatBufferBuilder builder, Int32 extraLivesValue) { builder.AddInt(1, extraLivesValue, 0); }
            public static Offset<FbUnitExtraLivesState> EndFbUnitExtraLivesState(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbUnitExtraLivesState>(o);
            }
            public UnitExtraLivesState UnPack() {
                var _o = new UnitExtraLivesState();
                return this.UnPackTo(_o);
            }
            public UnitExtraLivesState UnPackTo(UnitExtraLivesState _o) {
                // Writes the backing fields directly, skipping the setters; a missing handle
                // becomes new EntityHandle() instead of InvalidEntity.
                _o.unitHandle = this.UnitHandle.HasValue ? this.UnitHandle.Value.UnPack() : new EntityHandle();
                _o.extraLivesValue = this.ExtraLivesValue;
                return _o;
            }
            public static Offset<FbUnitExtraLivesState> Pack(FlatBufferBuilder builder, UnitExtraLivesState _o, IFlatBufferContext context) {
                // A null state yields the default offset, whose value is 0, and no table is
                // written.
                if (_o == null) return default(Offset<FbUnitExtraLivesState>);
                return CreateFbUnitExtraLivesState(
                  builder, context,
                  _o.unitHandle,
                  _o.extraLivesValue);
            }
        }
        
        public interface IReadonly : IVerifyHash {
            
            EntityHandle UnitHandle { get; }
            Int32 ExtraLivesValue { get; }
            
        }
    }
    
}
