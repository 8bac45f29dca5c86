/*
 * Tracks, for one aura identified by a data guid string, which target units carry a status-effect
 * instance from it, as an ordered list of target states. TryAddStatusEffectInstance keeps that
 * list to one entry per target unit. The add, clear and lookup methods all go through
 * TryFindStatusEffectInstance, a linear search by target unit handle. CopyTo and GetVerifyHash
 * expose the same state for copying and hashing. The nested FbTotemAuraState struct reads and
 * writes it as a two-field FlatBuffers table, and its Pack and UnPackTo move data between the
 * class and the buffer.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class TotemAuraState : IVerifyHash, ICopyTo<TotemAuraState>, TotemAuraState.IReadOnly
    {
        public string TotemAuraDataGuid { get => totemAuraDataGuid; private set => totemAuraDataGuid = value; }
        public IReadOnlyList<TotemAuraTargetState.IReadOnly> TargetStates => targetStates;
        
        private string totemAuraDataGuid = String.Empty;
        /// <summary>
        /// Entry order matters: GetVerifyHash hashes the entries in this order and Pack writes them
        /// in this order. RemoveAt in TryClearStatusEffectInstance keeps the remaining entries in
        /// their relative order.
        /// </summary>
        private List<TotemAuraTargetState> targetStates = new List<TotemAuraTargetState>();
        
        public TotemAuraState()
        {

        }

        public TotemAuraState CopyTo(TotemAuraState copyTo)
        {
            copyTo.TotemAuraDataGuid = this.TotemAuraDataGuid;
            // The list goes through CoreUtilShared.CopyTo with copyTo's existing list as the
            // destination, so that field on copyTo is not reassigned here.
            CoreUtilShared.CopyTo<TotemAuraTargetState>(this.targetStates, copyTo.targetStates);
            
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The guid goes in first, then each target state in list order, so reordering these
            // steps or the list itself changes the returned hash.
            hash.Advance(TotemAuraDataGuid);
            hash.AdvanceList(TargetStates);
            return hash.hash;
        }

        public void SetTotemAuraDataGuid(string setTotemAuraDataGuid)
        {
            this.TotemAuraDataGuid = setTotemAuraDataGuid;
        }

        /// <summary>
        /// This refuses a second entry for the same target: if one exists, it returns false and
        /// leaves the stored status-effect handle unchanged rather than replacing it. New entries
        /// are appended at the end of the list.
        /// </summary>
        public bool TryAddStatusEffectInstance(EntityHandle targetUnitHandle, WorldHandle.Handle<WorldHandle.StatusEffect> setStatusEffectInstanceHandle)
        {
            bool result = false;
            
            if (TryFindStatusEffectInstance(targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value, out int valueIndex) == false)
            {
                var newTargetState = new TotemAuraTargetState();
                newTargetState.SetTargetUnitHandle(targetUnitHandle);
                newTargetState.SetStatusEffectInstanceHandle(setStatusEffectInstanceHandle); 
                
                targetStates.Add(newTargetState);
                result = true;
            } 
            
            return result;
        }

        /// <summary>
        /// This removes the first entry whose target handle matches and returns true. It returns
        /// false and changes nothing when the target has no entry.
        /// </summary>
        public bool TryClearStatusEffectInstance(EntityHandle targetUnitHandle)
        {
            bool result = false;

            if (TryFindStatusEffectInstance(targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value, out int valueIndex)== true)
            {
                targetStates.RemoveAt(valueIndex);
                result = true;
            }

            return result;
        }

        public bool HasStatusEffectInstance(EntityHandle targetUnitHandle)
        {
            return TryFindStatusEffectInstance(targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value, out int valueIndex);
        }

        /// <summary>
        /// On a miss, value is Invalid, so callers should test the return value before using the
        /// handle.
        /// </summary>
        public bool TryGetStatusEffectInstance(EntityHandle targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value)
        {
            return TryFindStatusEffectInstance(targetUnitHandle, out value, out int _);
        }

        private bool TryFindStatusEffectInstance(EntityHandle targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value, out int valueIndex)
        {
            bool result = false;

            // FindIndex returns the index of the first entry whose handle is equal by
            // EntityHandle's == operator, or -1 when none matches.
            valueIndex = this.targetStates.FindIndex(targetState => targetState.TargetUnitHandle == targetUnitHandle);
            result = valueIndex != -1;

            // Both branches assign value, so a miss gives Invalid instead of an unassigned or
            // default handle.
            value = result ? this.targetStates[valueIndex].StatusEffectInstanceHandle : WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;

            return result;
        }
        
        /// <summary>
        /// Gives callers the guid, the target list and the two lookups, without the add, clear or
        /// set methods.
        /// </summary>
        public interface IReadOnly : IVerifyHash
        {
            public string TotemAuraDataGuid { get; }
            public IReadOnlyList<TotemAuraTargetState.IReadOnly> TargetStates { get; }
            public bool HasStatusEffectInstance(EntityHandle targetUnitHandle);
            public bool TryGetStatusEffectInstance(EntityHandle targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value);
        }

		#region Serialization Implementation

		/// <summary>
		/// Accessor that reads straight from the ByteBuffer: slot 0 holds the guid string and slot
		/// 1 holds a vector of offsets to FbTotemAuraTargetState tables.
		/// </summary>
		public struct FbTotemAuraState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbTotemAuraState GetRootAsFbTotemAuraState(ByteBuffer _bb) { return GetRootAsFbTotemAuraState(_bb, new FbTotemAuraState()); }
            /// <summary>
            /// The root table's position is the int stored at the buffer's current position, added
            /// to that position.
            /// </summary>
            public static FbTotemAuraState GetRootAsFbTotemAuraState(ByteBuffer _bb, FbTotemAuraState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbTotemAuraState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is slot 0 and 6 is slot 1. __offset returns 0 for an absent field,
            /// which gives null here and a length of 0 in TargetStatesLength.
            /// </summary>
            public string TotemAuraDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetTotemAuraDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetTotemAuraDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            /// <summary>
            /// Element j's offset sits at the vector start plus j*4, and __indirect follows it to
            /// the child table.
            /// </summary>
            public TotemAuraTargetState.FbTotemAuraTargetState? TargetStates(int j) { int o = __p.__offset(6); return o != 0 ? (TotemAuraTargetState.FbTotemAuraTargetState?)(new TotemAuraTargetState.FbTotemAuraTargetState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int TargetStatesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The string and vector offsets must be built before this call, because FlatBuffers
            /// cannot create other objects between StartTable and EndTable. The order of the Add
            /// calls does not change which slot each field lands in.
            /// </summary>
            public static Offset<TotemAuraState.FbTotemAuraState> CreateFbTotemAuraState(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset totemAuraDataGuidOffset = default,
                VectorOffset targetStatesOffset = default)
            {
                builder.StartTable(2);
                TotemAuraState.FbTotemAuraState.AddTargetStates(builder, targetStatesOffset);
                TotemAuraState.FbTotemAuraState.AddTotemAuraDataGuid(builder, totemAuraDataGuidOffset);
                return TotemAuraState.FbTotemAuraState.EndFbTotemAuraState(builder);
            }

            public static void StartFbTotemAuraState(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// With a default of 0, a zero offset is not written, so the field reads back as
            /// absent.
            /// </summary>
            public static void AddTotemAuraDataGuid(FlatBufferBuilder builder, StringOffset totemAuraDataGuidOffset) { builder.AddOffset(0, totemAuraDataGuidOffset.Value, 0); }
            public static void AddTargetStates(FlatBufferBuilder builder, VectorOffset targetStatesOffset) { builder.AddOffset(1, targetStatesOffset.Value, 0); }
            public static VectorOffset CreateTargetStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemAuraTargetState.FbTotemAuraTargetState>[] data) 
            { 
                builder.StartVector(4, data.Length, 4); 
                // The builder writes back to front, so adding from the last element leaves element
                // 0 first in the finished vector.
                for (int i = data.Length - 1; i >= 0; i--) 
                { 
                    builder.AddOffset(data[i].Value); 
                } 
                    
                return builder.EndVector(); 
            }
            
            /// <summary>
            /// Produces the same vector as CreateTargetStatesVector, but copies the whole offset
            /// array in one call.
            /// </summary>
            public static VectorOffset CreateTargetStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemAuraTargetState.FbTotemAuraTargetState>[] data) 
            { 
                builder.StartVector(4, data.Length, 4); 
                builder.Add(data); 
                return builder.EndVector(); 
            }

            public static void StartTargetStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<TotemAuraState.FbTotemAuraState> EndFbTotemAuraState(FlatBufferBuilder builder) 
            {
                int FbTotemAuraStateOffset = builder.EndTable();
                return new Offset<TotemAuraState.FbTotemAuraState>(FbTotemAuraStateOffset);
            }
            

            public TotemAuraState UnPack()
            {
                var _o = new TotemAuraState();
                return this.UnPackTo(_o);
			}
            
			public TotemAuraState UnPackTo(TotemAuraState _o)
			{
				// An absent guid becomes null here, not the String.Empty a new instance starts
				// with.
				_o.totemAuraDataGuid = this.TotemAuraDataGuid;
				// The list instance is replaced rather than cleared, and each child table is
				// unpacked into a new TotemAuraTargetState.
				_o.targetStates = new List<TotemAuraTargetState>();
				for (var _j = 0; _j < this.TargetStatesLength; ++_j) {_o.targetStates.Add(this.TargetStates(_j).HasValue ? this.TargetStates(_j).Value.UnPack() : null);}
				return _o;
			}
			
			public static Offset<TotemAuraState.FbTotemAuraState> Pack(FlatBufferBuilder builder, TotemAuraState _o, IFlatBufferContext context)
			{
				// A null object yields the default zero offset.
				if (_o == null) return default(Offset<TotemAuraState.FbTotemAuraState>);
				var _totemAuraDataGuid = _o.totemAuraDataGuid == null ? default(StringOffset) : builder.CreateString(_o.totemAuraDataGuid);
				var _targetStates = default(VectorOffset);
				if (_o.targetStates != null)
				{
					var __targetStates = new Offset<TotemAuraTargetState.FbTotemAuraTargetState>[_o.targetStates.Count];
					// Each child table is packed before CreateFbTotemAuraState opens the parent
					// table, as FlatBuffers requires.
					for (var _j = 0; _j < __targetStates.Length; ++_j) { __targetStates[_j] = TotemAuraTargetState.FbTotemAuraTargetState.Pack(builder, _o.targetStates[_j], context); }
					_targetStates = TotemAuraState.FbTotemAuraState.CreateTargetStatesVector(builder, context, __targetStates);
				}
				return TotemAuraState.FbTotemAuraState.CreateFbTotemAuraState(builder, context,
					_totemAuraDataGuid,
					_targetStates
				);
			}
        }

		#endregion
		
    }
}
