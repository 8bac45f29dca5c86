/*
 * Holds one unit's memory: the unit's handle and a duplicate-free, insertion-ordered list of the
 * Guid strings of status effects that unit has seen. MemoriesDB creates a record when a unit
 * registers, sets its handle, and then adds and checks effects through it. CopyTo, GetVerifyHash
 * and the nested FlatBuffers struct cover the same two fields, so copies, hashes and saved data
 * all agree on what a record contains.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class UnitMemoriesState : IVerifyHash, ICopyTo<UnitMemoriesState>, UnitMemoriesState.IReadonly
    {
        /// <summary>
        /// Holds EntityHandle.InvalidEntity until SetUnitHandle runs; MemoriesDB sets it right
        /// after creating the record.
        /// </summary>
        private EntityHandle unitHandle = EntityHandle.InvalidEntity;
        public EntityHandle UnitHandle
        {
            get => unitHandle;
            private set => unitHandle = value;
        }

        /// <summary>
        /// Each Guid appears at most once, because AddAlreadySeenStatusEffect checks Contains
        /// before adding.
        /// </summary>
        private List<string> alreadySeenStatusEffects = new List<string>();
        /// <summary>
        /// Exposes the live list through a read-only interface; later additions show up through it.
        /// </summary>
        public IReadOnlyList<string> AlreadySeenStatusEffects => alreadySeenStatusEffects;

        public UnitMemoriesState()
        {
        }

        /// <summary>
        /// Copies the handle through the private setter and writes the list contents into the
        /// target's existing list instead of replacing it.
        /// </summary>
        public UnitMemoriesState CopyTo(UnitMemoriesState copyTo)
        {
            copyTo.UnitHandle = UnitHandle;
            CoreUtilShared.ShallowCopyTo(alreadySeenStatusEffects, copyTo.alreadySeenStatusEffects);
            return copyTo;
        }

        /// <summary>
        /// Hashes the handle first and then the Guid list in its stored order.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(UnitHandle);
            hash.AdvanceList(alreadySeenStatusEffects);

            return hash.hash;
        }

        public void SetUnitHandle(EntityHandle unitHandle)
        {
            UnitHandle = unitHandle;
        }

        /// <summary>
        /// statusEffectData must be non-null. The Contains check is a linear scan; adding the same
        /// effect twice leaves a single entry.
        /// </summary>
        public void AddAlreadySeenStatusEffect(StatusEffectData statusEffectData)
        {
            if (!alreadySeenStatusEffects.Contains(statusEffectData.Guid))
            {
                alreadySeenStatusEffects.Add(statusEffectData.Guid);
            }
        }

        /// <summary>
        /// Matches on the Guid string using default string equality, which is ordinal.
        /// </summary>
        public bool HasAlreadySeenStatusEffect(StatusEffectData statusEffectData)
        {
            return alreadySeenStatusEffects.Contains(statusEffectData.Guid);
        }
        
        public interface IReadonly : IVerifyHash
        {
            EntityHandle UnitHandle { get; }
        }        

        /// <summary>
        /// FlatBuffers table with two fields: the unit handle struct at slot 0 (vtable offset 4)
        /// and a vector of strings at slot 1 (vtable offset 6).
        /// </summary>
        public struct FbUnitMemoriesState : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbUnitMemoriesState GetRootAsFbUnitMemoriesState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbUnitMemoriesState(_bb, new FbUnitMemoriesState()); }
            public static FbUnitMemoriesState GetRootAsFbUnitMemoriesState(FlatBuffers.ByteBuffer _bb, FbUnitMemoriesState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbUnitMemoriesState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Structs are stored inline in the table, so the handle is read at the field's offset
            /// plus the table position, with no indirection.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Each string element is a 4-byte offset at vector start + j*4; the result is null
            /// when the field is absent.
            /// </summary>
            public string AlreadySeenStatusEffects(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int AlreadySeenStatusEffectsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The vector offset must be built before StartTable. FbEntityHandle.Pack is called
            /// between StartTable and EndTable because a struct is written inline into the table
            /// being built.
            /// </summary>
            public static FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState> CreateFbUnitMemoriesState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle unitHandle = default(EntityHandle), FlatBuffers.VectorOffset alreadySeenStatusEffectsOffset = default(FlatBuffers.VectorOffset)) {
                builder.StartTable(2);
                AddAlreadySeenStatusEffects(builder, alreadySeenStatusEffectsOffset);
                AddUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitHandle, context));
                return EndFbUnitMemoriesState(builder);
            }

            public static void StartFbUnitMemoriesState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// AddStruct places the handle struct in slot 0.
            /// </summary>
            public static void AddUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> unitHandleOffset) { builder.AddStruct(0, unitHandleOffset.Value, 0); }
            public static void AddAlreadySeenStatusEffects(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset alreadySeenStatusEffectsOffset) { builder.AddOffset(1, alreadySeenStatusEffectsOffset.Value, 0); }
            public static FlatBuffers.VectorOffset CreateAlreadySeenStatusEffectsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateAlreadySeenStatusEffectsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartAlreadySeenStatusEffectsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState> EndFbUnitMemoriesState(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState>(o);
            }

            public UnitMemoriesState UnPack()
            {
                var _o = new UnitMemoriesState();
                return this.UnPackTo(_o);
            }
            public UnitMemoriesState UnPackTo(UnitMemoriesState _o) {
                UnitMemoriesState _odata = _o;
                // An absent handle field unpacks to new EntityHandle(), not to the
                // EntityHandle.InvalidEntity that the field initializer uses.
                _odata.unitHandle = UnitHandle.HasValue ? UnitHandle.Value.UnPack() : new EntityHandle();
                // Replaces any existing list, so unpacking into a reused record does not merge old
                // entries.
                _o.alreadySeenStatusEffects = new List<string>();
                for (var _j = 0; _j < this.AlreadySeenStatusEffectsLength; ++_j) {_o.alreadySeenStatusEffects.Add(this.AlreadySeenStatusEffects(_j));}
                return _o;
            }

            /// <summary>
            /// All strings are created before the vector, and the vector before the table, because
            /// FlatBuffers cannot nest object construction. A null list leaves the vector offset at
            /// its default.
            /// </summary>
            public static FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState> Pack(FlatBuffers.FlatBufferBuilder builder, UnitMemoriesState _o, IFlatBufferContext context) {
                if (_o == null) return new FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState>();
                var _alreadySeenStatusEffects = default(FlatBuffers.VectorOffset);
                if (_o.alreadySeenStatusEffects != null) {
                    var __alreadySeenStatusEffects = new FlatBuffers.StringOffset[_o.alreadySeenStatusEffects.Count];
                    for (var _j = 0; _j < __alreadySeenStatusEffects.Length; ++_j) { __alreadySeenStatusEffects[_j] = builder.CreateString(_o.alreadySeenStatusEffects[_j]); }
                    _alreadySeenStatusEffects = CreateAlreadySeenStatusEffectsVector(builder, context, __alreadySeenStatusEffects);
                }
                return CreateFbUnitMemoriesState(builder, context, _o.unitHandle, _alreadySeenStatusEffects);
            }
        }
    }
}
