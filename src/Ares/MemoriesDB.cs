/*
 * Stores one UnitMemoriesState per registered unit, recording which status effects that unit has
 * already seen. The list is the state that gets copied, hashed and serialized. A cache keyed by
 * unit handle serves lookups and is handed InitCache so it can refill itself from the list. Every
 * lookup goes through TryFindUnitMemoriesState, which consults only the cache, so RegisterEntity
 * and UnregisterEntity update the list and the cache together. CopyTo and UnPackTo replace the
 * list contents and then clear the cache, so that later lookups are rebuilt from the new list.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class MemoriesDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, MemoriesDB.IReadonly
    {
        /// <summary>
        /// Not copied with world state; it is derived from unitMemoriesStates by InitCache and must
        /// not survive a list replacement.
        /// </summary>
        [WsNotCopied]
        private EntityHandleCache<UnitMemoriesState> unitMemoriesStatesCache;

        /// <summary>
        /// Holds one entry per registered unit, in registration order; this order is what
        /// GetVerifyHash and Pack walk.
        /// </summary>
        private List<UnitMemoriesState> unitMemoriesStates = new List<UnitMemoriesState>();

        /// <summary>
        /// The cache receives InitCache as the routine that fills it from the current list.
        /// </summary>
        public MemoriesDB()
        {
            unitMemoriesStatesCache = new EntityHandleCache<UnitMemoriesState>(InitCache);
        }

        /// <summary>
        /// The target's cache is cleared so it cannot keep entries from the target's old list after
        /// CoreUtilShared.CopyTo writes the new contents.
        /// </summary>
        public MemoriesDB CopyTo(MemoriesDB copyTo)
        {
            copyTo.unitMemoriesStatesCache.Clear();
            CoreUtilShared.CopyTo(unitMemoriesStates, copyTo.unitMemoriesStates);
            return copyTo;
        }

        /// <summary>
        /// Only the list feeds the hash; the cache is derived data and is left out.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(unitMemoriesStates);
            return hash.hash;
        }

        /// <summary>
        /// Adds each list entry under its own UnitHandle, so a cache filled this way matches the
        /// list entry for entry.
        /// </summary>
        private void InitCache()
        {
            foreach(var unitMemoriesState in unitMemoriesStates)
            {
                unitMemoriesStatesCache.Add(unitMemoriesState.UnitHandle, unitMemoriesState);
            }
        }

        /// <summary>
        /// Asserts that the unit is not already present, then creates its record and adds it to the
        /// list and the cache together so the two stay in step.
        /// </summary>
        public void RegisterEntity(EntityHandle unitHandle)
        {
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(unitHandle));

            UnitMemoriesState memory = new UnitMemoriesState();
            memory.SetUnitHandle(unitHandle);
            
            unitMemoriesStates.Add(memory);
            unitMemoriesStatesCache.Add(memory.UnitHandle, memory);
        }

        /// <summary>
        /// Uses allowAssert false, so unregistering an unknown unit is silently ignored. When the
        /// unit is found, its record is removed from both the list and the cache.
        /// </summary>
        public void UnregisterEntity(EntityHandle unitHandle)
        {
            UnitMemoriesState unitMemoriesState;
            if (TryFindUnitMemoriesState(unitHandle, false, out unitMemoriesState))
            {
                unitMemoriesStates.Remove(unitMemoriesState);
                unitMemoriesStatesCache.Remove(unitMemoriesState.UnitHandle);
            }
        }

        /// <summary>
        /// Plain presence test; a missing unit returns false without raising an assert.
        /// </summary>
        public bool GetHasEntity(EntityHandle unitHandle)
        {
            UnitMemoriesState unitMemoriesState;
            return TryFindUnitMemoriesState(unitHandle, false, out unitMemoriesState);
        }

        /// <summary>
        /// Asserts when the unit is unknown and then returns false, just as it does for a known
        /// unit that has not seen the effect.
        /// </summary>
        public bool GetHasAlreadySeenStatusEffect(EntityHandle unitHandle, StatusEffectData statusEffectData)
        {
            bool hasAlreadySeenStatusEffect = false;

            UnitMemoriesState unitMemoriesState;
            if (TryFindUnitMemoriesState(unitHandle, true, out unitMemoriesState))
            {
                hasAlreadySeenStatusEffect = unitMemoriesState.HasAlreadySeenStatusEffect(statusEffectData);
            }

            return hasAlreadySeenStatusEffect;
        }

        /// <summary>
        /// An unknown unit raises an assert, and no record is created for it.
        /// </summary>
        public void AddAlreadySeenStatusEffect(EntityHandle unitHandle, StatusEffectData statusEffectData)
        {
            UnitMemoriesState unitMemoriesState;
            if (TryFindUnitMemoriesState(unitHandle, true, out unitMemoriesState))
            {
                unitMemoriesState.AddAlreadySeenStatusEffect(statusEffectData);
            }
        }

        /// <summary>
        /// Only the cache is consulted, and a null result means the unit is not registered.
        /// allowAssert decides whether that absence is reported; the out value is null whenever the
        /// method returns false.
        /// </summary>
        private bool TryFindUnitMemoriesState(EntityHandle unitHandle, bool allowAssert, out UnitMemoriesState unitMemoriesState)
        {
            bool found = false;
            unitMemoriesState = null;

            UnitMemoriesState cachedUnitMemoriesState = unitMemoriesStatesCache.Get(unitHandle);
            if (cachedUnitMemoriesState != null)
            {
                unitMemoriesState = cachedUnitMemoriesState;
                found = true;
            }
            else if (allowAssert)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Could not find {unitHandle} in {nameof(MemoriesDB)}");
            }

            return found;
        }
        
        /// <summary>
        /// Read-only view limited to presence checks, seen-effect queries and hashing.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            bool GetHasEntity(EntityHandle unitHandle);

            bool GetHasAlreadySeenStatusEffect(EntityHandle unitHandle, StatusEffectData statusEffectData);
        }        

        /// <summary>
        /// FlatBuffers table with a single field at slot 0: a vector of UnitMemoriesState tables.
        /// </summary>
        public struct FbMemoriesDB : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbMemoriesDB GetRootAsFbMemoriesDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbMemoriesDB(_bb, new FbMemoriesDB()); }
            public static FbMemoriesDB GetRootAsFbMemoriesDB(FlatBuffers.ByteBuffer _bb, FbMemoriesDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbMemoriesDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field slot 0. Vector elements are 4-byte offsets, so element j
            /// sits at vector start + j*4 and is followed indirectly to its table. The result is
            /// null when the field is absent.
            /// </summary>
            public UnitMemoriesState.FbUnitMemoriesState? UnitMemoriesStates(int j) { int o = __p.__offset(4); return o != 0 ? (UnitMemoriesState.FbUnitMemoriesState?)(new UnitMemoriesState.FbUnitMemoriesState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// Reports 0 when the field is absent, so unpacking an empty table yields an empty
            /// list.
            /// </summary>
            public int UnitMemoriesStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static FlatBuffers.Offset<MemoriesDB.FbMemoriesDB> CreateFbMemoriesDB(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.VectorOffset unitMemoriesStatesOffset = default(FlatBuffers.VectorOffset)) {
                builder.StartTable(1);
                AddUnitMemoriesStates(builder, unitMemoriesStatesOffset);
                return EndFbMemoriesDB(builder);
            }

            public static void StartFbMemoriesDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddUnitMemoriesStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset unitMemoriesStatesOffset) { builder.AddOffset(0, unitMemoriesStatesOffset.Value, 0); }
            /// <summary>
            /// Offsets are added from last to first because FlatBuffers builds back to front, which
            /// leaves element 0 first in the finished vector.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateUnitMemoriesStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole offset array in a single Add, without the per-element loop.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateUnitMemoriesStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUnitMemoriesStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<MemoriesDB.FbMemoriesDB> EndFbMemoriesDB(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<MemoriesDB.FbMemoriesDB>(o);
            }

            public MemoriesDB UnPack()
            {
                var _o = new MemoriesDB();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// Builds a new list and clears the cache, so it rebuilds against the new list.
            /// </summary>
            public MemoriesDB UnPackTo(MemoriesDB _o) {
                _o.unitMemoriesStatesCache.Clear();
                _o.unitMemoriesStates = new List<UnitMemoriesState>();
                // Entries are unpacked in vector order, so the list keeps the order it had when
                // packed.
                for (var _j = 0; _j < this.UnitMemoriesStatesLength; ++_j) {_o.unitMemoriesStates.Add(UnitMemoriesStates(_j).HasValue ? UnitMemoriesStates(_j).Value.UnPack() : null);}
                return _o;
            }

            /// <summary>
            /// Each unit table is packed before the vector and the outer table are started, since
            /// FlatBuffers cannot build a table while another is open. A null list leaves the
            /// vector offset at its default, and the field then reads back with length 0.
            /// </summary>
            public static FlatBuffers.Offset<MemoriesDB.FbMemoriesDB> Pack(FlatBuffers.FlatBufferBuilder builder, MemoriesDB _o, IFlatBufferContext context) {
                if (_o == null) return new FlatBuffers.Offset<MemoriesDB.FbMemoriesDB>();
                var _unitMemoriesStates = default(FlatBuffers.VectorOffset);
                if (_o.unitMemoriesStates != null) {
                    var __unitMemoriesStates = new FlatBuffers.Offset<UnitMemoriesState.FbUnitMemoriesState>[_o.unitMemoriesStates.Count];
                    for (var _j = 0; _j < __unitMemoriesStates.Length; ++_j) { __unitMemoriesStates[_j] = UnitMemoriesState.FbUnitMemoriesState.Pack(builder, _o.unitMemoriesStates[_j], context); }
                    _unitMemoriesStates = CreateUnitMemoriesStatesVector(builder, context, __unitMemoriesStates);
                }
                return CreateFbMemoriesDB(builder, context, _unitMemoriesStates);
            }
        }
    }
}
