/*
 * Tracks per-entity superlative counters as a list of SuperlativeState entries keyed by guid
 * string, and converts that list to and from a FlatBuffers table. Increment, Get and Clear all
 * work from a linear scan of the list, so the first increment of a guid creates its entry and
 * later increments add to it. CopyTo and GetVerifyHash handle the owner handle first and the list
 * second. The nested FbSuperlativeContext packs each SuperlativeState into a vector before it
 * opens the table, and it unpacks by building a fresh list from that vector.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class SuperlativeContext : IVerifyHash, ICopyTo<SuperlativeContext>, SuperlativeContext.IReadonly
    {
        /// <summary>
        /// Defaults to the invalid handle when the parameterless constructor is used; UnPackTo
        /// overwrites it either way.
        /// </summary>
        private EntityHandle ownerEntityHandle = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// Kept in insertion order, and lookups return the first entry whose guid matches, so
        /// entries added only through IncrementSuperlativeCounter stay unique per guid.
        /// </summary>
        private List<SuperlativeState> superlativeStates = new ();

        public SuperlativeContext() { }

        public SuperlativeContext(EntityHandle setOwnerEntHandle)
        {
            ownerEntityHandle = setOwnerEntHandle;
        }

        /// <summary>
        /// Scans the list in order and compares guid strings by value; the result is the stored
        /// instance itself, so changes made to it show up in this context, and it is null whenever
        /// false is returned.
        /// </summary>
        public bool TryFindSuperlativeState(string superlativeGuid, out SuperlativeState result)
        {
            foreach (SuperlativeState superlativeState in superlativeStates)
            {
                if (superlativeState.GetSuperlativeGuid() == superlativeGuid)
                {
                    result = superlativeState;
                    return true;
                }
            }
            result = null;
            return false;
        }

        public void ClearSuperlativeState(string superlativeGuid)
        {
            // Removes every entry with that guid, including duplicates that can arrive through
            // UnPackTo; does nothing when none match.
            superlativeStates.RemoveAll((i) => {return i.GetSuperlativeGuid() == superlativeGuid;});
        }

        public void IncrementSuperlativeCounter(string superlativeGuid, int amount)
        {
            // Example: incrementing a new guid by 3 adds an entry with counter 3, and a later
            // increment by 2 updates that entry in place to 5. The amount is not range checked and
            // may be negative.
            if (TryFindSuperlativeState(superlativeGuid, out SuperlativeState superlativeState))
            {
                superlativeState.IncrementCounter(amount);
            }
            else
            {
                superlativeStates.Add(new SuperlativeState(superlativeGuid, amount));
            }
        }

        public int GetSuperlativeCounter(string superlativeGuid)
        {
            if (TryFindSuperlativeState(superlativeGuid, out SuperlativeState superlativeState))
            {
                return superlativeState.GetCounter();
            }
            // An absent guid reads as 0, the same as an entry whose counter is at 0.
            return 0;
        }

        /// <summary>
        /// Appends guids in list order and does not clear results first, so a caller that passes a
        /// non-empty list gets this context's guids after its existing items.
        /// </summary>
        public void GetSuperlativesWithProgress(List<string> results)
        {
            foreach (SuperlativeState superlativeState in superlativeStates)
            {
                results.Add(superlativeState.GetSuperlativeGuid());
            }
        }

        public SuperlativeContext CopyTo(SuperlativeContext dest)
        {
            dest.ownerEntityHandle = ownerEntityHandle;
            superlativeStates.CopyTo(dest.superlativeStates);
            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The owner is hashed before the list, so swapping these steps changes the hash for
            // the same data.
            hash.Advance(ownerEntityHandle);
            hash.AdvanceList(superlativeStates);
            return hash.hash;
        }

        // Interface for objects to get readonly state
        public interface IReadonly {
            EntityHandle GetOwnerEntityHandle();
        }

        public EntityHandle GetOwnerEntityHandle()
        {
            return ownerEntityHandle;
        }

		// Flatbuffer Serializable version of the owning type
		// Make sure all fields are present in both structures, and intialized in UnPackTo
		// New collection fields should only read / write using .Length, .CopyTo and other methods existing in FbPO library
        public struct FbSuperlativeContext : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
        
            /// <summary>
            /// Referencing the library's version constant makes the build fail if the linked
            /// FlatBuffers runtime does not provide it.
            /// </summary>
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbSuperlativeContext GetRootAsFbSuperlativeContext(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbSuperlativeContext(_bb, new FbSuperlativeContext()); }
            /// <summary>
            /// The int at the buffer's Position is the offset from there to the root table.
            /// </summary>
            public static FbSuperlativeContext GetRootAsFbSuperlativeContext(FlatBuffers.ByteBuffer _bb, FbSuperlativeContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbSuperlativeContext __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            public EntityHandle.FbEntityHandle? OwnerEntityHandle {
                get { 
                    // Vtable offset 4 is field 0, and __offset returns 0 when that field was not
                    // written, which gives null. The handle is a struct stored inline, so its
                    // address is o plus bb_pos with no indirection.
                    int o = __p.__offset(4); 
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; 
                }
            }
            
            public SuperlativeState.FbSuperlativeState? SuperlativeStates(int j)
            {
                int o = __p.__offset(6);
                // Vtable offset 6 is field 1, a vector of 4-byte offsets. Element j sits at the
                // vector start plus j*4 (j=2 reads the int at +8), and __indirect follows it to
                // the element's table. j is not checked against SuperlativeStatesLength.
                return o != 0 ? (SuperlativeState.FbSuperlativeState?)(new SuperlativeState.FbSuperlativeState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            
            public int SuperlativeStatesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            
            
            public static FlatBuffers.Offset<FbSuperlativeContext> CreateFbSuperlativeContext(
                FlatBuffers.FlatBufferBuilder builder,
				IFlatBufferContext context,
                EntityHandle ownerEntityHandle = default,
                FlatBuffers.VectorOffset superlativeStatesOffset = default)
            {
                // Two fields. The states vector must be built before this call, while the owner
                // struct is packed here because FlatBuffers writes structs inline inside the table
                // being built.
                builder.StartTable(2);
                AddSuperlativeStates(builder, superlativeStatesOffset);
                AddOwnerEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntityHandle, context));
                return EndFbSuperlativeContext(builder);
            }
            
            public static void StartFbSuperlativeContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// Slot 0 corresponds to vtable offset 4, which OwnerEntityHandle reads.
            /// </summary>
            public static void AddOwnerEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerEntityHandleOffset) { builder.AddStruct(0, ownerEntityHandleOffset.Value, 0); }
            /// <summary>
            /// Slot 1. An offset of 0 equals the default and is left out, and it reads back as
            /// length 0.
            /// </summary>
            public static void AddSuperlativeStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset superlativeStatesOffset) { builder.AddOffset(1, superlativeStatesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so offsets are added in reverse to keep element 0
            /// first when read.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateSuperlativeStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SuperlativeState.FbSuperlativeState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateSuperlativeStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<SuperlativeState.FbSuperlativeState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// After this the caller adds numElems offsets in reverse order and calls EndVector.
            /// </summary>
            public static void StartSuperlativeStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FbSuperlativeContext> EndFbSuperlativeContext(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbSuperlativeContext>(o);
            }
            
            public SuperlativeContext UnPack()
            {
                var _o = new SuperlativeContext();
                return UnPackTo(_o);
            }

            public SuperlativeContext UnPackTo(SuperlativeContext _o)
            {
				// A missing owner field becomes new EntityHandle() rather than the InvalidEntity
				// the field starts with.
				_o.ownerEntityHandle = this.OwnerEntityHandle.HasValue ? this.OwnerEntityHandle.Value.UnPack() : new EntityHandle();
				// Replaces any existing list, so unpacking onto a reused context discards its old
				// entries; elements that are missing from the vector become null entries.
				_o.superlativeStates = new List<SuperlativeState>();
				for (var _j = 0; _j < this.SuperlativeStatesLength; ++_j) {_o.superlativeStates.Add(this.SuperlativeStates(_j).HasValue ? this.SuperlativeStates(_j).Value.UnPack() : null);}
				return _o;
            }

            public static FlatBuffers.Offset<FbSuperlativeContext> Pack(FlatBuffers.FlatBufferBuilder builder, SuperlativeContext _o, IFlatBufferContext context)
            {
                // A null context packs as offset 0.
                if (_o == null) return default(FlatBuffers.Offset<FbSuperlativeContext>);
                var _superlativeStates = default(FlatBuffers.VectorOffset);
				// Each state is packed before the vector, and the vector before the table, because
				// FlatBuffers does not allow these builds to nest. A null list leaves the field
				// absent, and it unpacks as an empty list.
				if (_o.superlativeStates != null) {
					var __superlativeStates = new FlatBuffers.Offset<SuperlativeState.FbSuperlativeState>[_o.superlativeStates.Count];
					for (var _j = 0; _j < __superlativeStates.Length; ++_j) { __superlativeStates[_j] = SuperlativeState.FbSuperlativeState.Pack(builder, _o.superlativeStates[_j], context); }
					_superlativeStates = CreateSuperlativeStatesVector(builder, context, __superlativeStates);
				}
				return CreateFbSuperlativeContext(builder, context,
					_o.ownerEntityHandle,
					_superlativeStates
				);
            }
        }    
    }
}
