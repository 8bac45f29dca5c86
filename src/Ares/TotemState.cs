/*
 * Holds the state of one totem: its data guid, its own entity handle, the unit that created it,
 * its combat zone, a removed flag and a list of aura states keyed by aura data guid strings.
 * Aura-level calls find the matching TotemAuraState through TryFindAuraState and then pass the
 * per-target work to it. Because of this, a status effect can only be recorded for an aura that
 * was first added through AddAura. CopyTo and GetVerifyHash cover every field. The nested
 * FbTotemState struct serializes the whole tree into a six-field FlatBuffers table, packing each
 * aura state and its targets as child tables.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class TotemState : IVerifyHash, ICopyTo<TotemState>, TotemState.IReadOnly
    {
        public string TotemDataGuid { get => totemDataGuid; private set => totemDataGuid = value; }
        public EntityHandle TotemHandle { get => totemHandle; private set => totemHandle = value; }
        public EntityHandle CreatorUnitHandle { get => creatorUnitHandle; private set => creatorUnitHandle = value; }
        public EntityHandle CombatZoneHandle { get => combatZoneHandle; private set => combatZoneHandle = value; }
        public bool IsRemoved { get => isRemoved; private set => isRemoved = value; }
        
        private string totemDataGuid = String.Empty;
        private EntityHandle totemHandle = EntityHandle.InvalidEntity;
        private EntityHandle creatorUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle combatZoneHandle = EntityHandle.InvalidEntity;
        private bool isRemoved = false;
        /// <summary>
        /// The aura list has no property. Read-only callers reach aura contents only through
        /// HasAura, HasAuraStatusEffectInstance and GetAuraTargetStates. List order is the order
        /// used for hashing and serialization.
        /// </summary>
        private List<TotemAuraState> auraStates = new List<TotemAuraState>();
        public TotemState()
        {

        }

        /// <summary>
        /// The guid and handles are assigned directly. The aura list is copied via
        /// CoreUtilShared.CopyTo into copyTo's existing list instance, which is not reassigned.
        /// </summary>
        public TotemState CopyTo(TotemState copyTo)
        {
            copyTo.TotemDataGuid = this.TotemDataGuid;
            copyTo.TotemHandle = this.TotemHandle;
            copyTo.CreatorUnitHandle = this.CreatorUnitHandle;
            copyTo.CombatZoneHandle = this.CombatZoneHandle;
            CoreUtilShared.CopyTo<TotemAuraState>(this.auraStates, copyTo.auraStates);
            copyTo.IsRemoved = this.IsRemoved;
            
            return copyTo;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            // Fields enter the hash in a fixed order, with the bool as 1 or 0. Two states holding
            // the same auras in a different list order hash differently.
            hash.Advance(TotemDataGuid);
            hash.Advance(TotemHandle);
            hash.Advance(CreatorUnitHandle);
            hash.Advance(CombatZoneHandle);
            hash.AdvanceList(auraStates);
            hash.Advance(IsRemoved ? 1 : 0);
            
            return hash.hash;
        }

        public void SetTotemDataGuid(string setTotemDataGuid)
        {
            this.TotemDataGuid = setTotemDataGuid;
        }

        public void SetTotemHandle(EntityHandle setTotemHandle)
        {
            this.TotemHandle = setTotemHandle;
        }

        public void SetCreatorUnitHandle(EntityHandle setCreatorUnitHandle)
        {
            this.CreatorUnitHandle = setCreatorUnitHandle;
        }

        public void SetCombatZoneHandle(EntityHandle setCombatZoneHandle)
        {
            this.CombatZoneHandle = setCombatZoneHandle;
        }

        /// <summary>
        /// Returns false without any change when an aura with this id already exists, so AddAura
        /// never creates a duplicate id. A new aura starts with no targets and is appended at the
        /// end.
        /// </summary>
        public bool AddAura(string auraDataId)
        {
            bool result = false;
            
            if (TryFindAuraState(auraDataId, out TotemAuraState value, out int valueIndex) == false)
            {
                var newAuraState = new TotemAuraState();
                newAuraState.SetTotemAuraDataGuid(auraDataId);
                
                auraStates.Add(newAuraState);
                result = true;
            }
            
            return result;
        }

        /// <summary>
        /// Removing an aura also drops every target entry it holds. Returns false when the id is
        /// not found.
        /// </summary>
        public bool RemoveAura(string auraDataId)
        {
            bool result = false;

            if (TryFindAuraState(auraDataId, out TotemAuraState value, out int valueIndex) == true)
            {
                auraStates.RemoveAt(valueIndex);
                result = true;
            }

            return result;
        }

        public bool HasAura(string auraDataId)
        {
            return TryFindAuraState(auraDataId, out TotemAuraState _, out int _);
        }

        /// <summary>
        /// Returns false both when the aura is unknown and when the target already has an entry, so
        /// the result alone does not tell the two apart. Example: AddAura("a") then
        /// TryAddAuraStatusEffectInstance("a", u, h) returns true. Repeating it with another handle
        /// returns false, and h stays stored.
        /// </summary>
        public bool TryAddAuraStatusEffectInstance(string auraDataId, EntityHandle targetUnitHandle, WorldHandle.Handle<WorldHandle.StatusEffect> setAuraStatusEffectInstanceHandle)
        {
            if (TryFindAuraState(auraDataId, out TotemAuraState value, out int valueIndex) == false)
            {
                return false;
            }

            return value.TryAddStatusEffectInstance(targetUnitHandle, setAuraStatusEffectInstanceHandle);
        }

        /// <summary>
        /// Returns false when the aura is unknown or when the target has no entry under that aura.
        /// </summary>
        public bool TryClearAuraStatusEffectInstance(string auraDataId, EntityHandle targetUnitHandle)
        {
            if (TryFindAuraState(auraDataId, out TotemAuraState value, out int valueIndex) == false)
            {
                return false;
            }

            return value.TryClearStatusEffectInstance(targetUnitHandle);
        }

        public bool HasAuraStatusEffectInstance(string auraDataId, EntityHandle targetUnitHandle)
        {
            if (TryFindAuraState(auraDataId, out TotemAuraState value, out int valueIndex) == false)
            {
                return false;
            }

            // The handle itself is thrown away; only whether the target has an entry matters.
            return value.TryGetStatusEffectInstance(targetUnitHandle, out _);
        }

        public bool TryGetAuraStatusEffectInstance(string auraDataId, EntityHandle targetUnitHandle, out WorldHandle.Handle<WorldHandle.StatusEffect> value)
        {
            // value is assigned up front so that the early return for an unknown aura also leaves
            // it Invalid, matching the miss case inside TotemAuraState.
            value = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
            
            if (TryFindAuraState(auraDataId, out TotemAuraState auraValue, out int valueIndex) == false)
            {
                return false;
            }

            return auraValue.TryGetStatusEffectInstance(targetUnitHandle, out value);
        }
        
        /// <summary>
        /// This is a lazy iterator: nothing is searched until enumeration starts. Adding or
        /// removing auras or targets during enumeration makes the List enumerator throw
        /// InvalidOperationException. Unlike TryFindAuraState, it visits every aura with a matching
        /// id, not only the first. An unknown id yields an empty sequence.
        /// </summary>
        public IEnumerable<TotemAuraTargetState.IReadOnly> GetAuraTargetStates(string auraDataId)
        {
            foreach (var auraState in auraStates)
            {
                if (auraState.TotemAuraDataGuid != auraDataId)
                {
                    continue;
                }

                foreach (var targetState in auraState.TargetStates)
                {
                    yield return targetState;
                }
            }
        }

        public void SetIsRemoved(bool setIsRemoved)
        {
            IsRemoved = setIsRemoved;
        }
        
        /// <summary>
        /// Linear search using string ==, which is ordinal. On a miss, value is null and valueIndex
        /// is -1. The add, remove and status-effect methods use only the first match.
        /// </summary>
        private bool TryFindAuraState(string auraDataId, out TotemAuraState value, out int valueIndex)
        {
            valueIndex = this.auraStates.FindIndex(auraState => auraState.TotemAuraDataGuid == auraDataId);
            bool result = valueIndex != -1;

            value = result ? this.auraStates[valueIndex] : null;

            return result;
        }
        
        /// <summary>
        /// Exposes the identity handles, the removed flag and the aura queries, with no setters and
        /// no add or remove methods.
        /// </summary>
        public interface IReadOnly : IVerifyHash
        {
            public string TotemDataGuid { get; }
            public EntityHandle TotemHandle { get; }
            public EntityHandle CreatorUnitHandle { get; }
            public EntityHandle CombatZoneHandle { get; }
            bool HasAura(string auraDataId);
            bool HasAuraStatusEffectInstance(string auraDataId, EntityHandle targetUnitHandle);
            IEnumerable<TotemAuraTargetState.IReadOnly> GetAuraTargetStates(string auraDataId);
            bool IsRemoved { get; }
        }

		#region Serialization Implementation

		/// <summary>
		/// Table slots: 0 is the guid string, 1 to 3 are the three entity handles stored inline as
		/// structs, 4 is a vector of aura-state tables and 5 is the removed flag. Vtable offsets 4
		/// through 14 map to these slots in order.
		/// </summary>
		public struct FbTotemState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbTotemState GetRootAsFbTotemState(ByteBuffer _bb) { return GetRootAsFbTotemState(_bb, new FbTotemState()); }
            public static FbTotemState GetRootAsFbTotemState(ByteBuffer _bb, FbTotemState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbTotemState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string TotemDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetTotemDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetTotemDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            /// <summary>
            /// Struct fields sit inline in the table, so this accessor assigns at o + bb_pos
            /// directly instead of following an indirect offset as AuraStates does.
            /// </summary>
            public EntityHandle.FbEntityHandle? TotemHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? CreatorUnitHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? CombatZoneHandle { get { int o = __p.__offset(10); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public TotemAuraState.FbTotemAuraState? AuraStates(int j) { int o = __p.__offset(12); return o != 0 ? (TotemAuraState.FbTotemAuraState?)(new TotemAuraState.FbTotemAuraState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int AuraStatesLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// An absent field reads as false, which matches the default that AddIsRemoved does not
            /// write. Any nonzero byte reads as true.
            /// </summary>
            public bool IsRemoved { get { int o = __p.__offset(14); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public static Offset<TotemState.FbTotemState> CreateFbTotemState(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset totemDataGuidOffset = default,
                EntityHandle totemHandle = default(EntityHandle),
                EntityHandle creatorUnitHandle = default(EntityHandle),
                EntityHandle combatZoneHandle = default(EntityHandle),
                VectorOffset auraStatesOffset = default,
                bool isRemoved = false)
            {
                // Each EntityHandle struct is packed just before its Add call, because FlatBuffers
                // writes a struct inline right before it is added to the open table. The string
                // and vector offsets, by contrast, must already exist before StartTable.
                builder.StartTable(6);
                TotemState.FbTotemState.AddAuraStates(builder, auraStatesOffset);
                TotemState.FbTotemState.AddCombatZoneHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, combatZoneHandle, context));
                TotemState.FbTotemState.AddCreatorUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, creatorUnitHandle, context));
                TotemState.FbTotemState.AddTotemHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, totemHandle, context));
                TotemState.FbTotemState.AddTotemDataGuid(builder, totemDataGuidOffset);
                TotemState.FbTotemState.AddIsRemoved(builder, isRemoved);
                return TotemState.FbTotemState.EndFbTotemState(builder);
            }

            public static void StartFbTotemState(FlatBufferBuilder builder) { builder.StartTable(6); }
            public static void AddTotemDataGuid(FlatBufferBuilder builder, StringOffset totemDataGuidOffset) { builder.AddOffset(0, totemDataGuidOffset.Value, 0); }
            public static void AddTotemHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> totemHandleOffset) { builder.AddStruct(1, totemHandleOffset.Value, 0); }
            public static void AddCreatorUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> creatorUnitHandleOffset) { builder.AddStruct(2, creatorUnitHandleOffset.Value, 0); }
            public static void AddCombatZoneHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> combatZoneHandleOffset) { builder.AddStruct(3, combatZoneHandleOffset.Value, 0); }
            public static void AddAuraStates(FlatBufferBuilder builder, VectorOffset auraStatesOffset) { builder.AddOffset(4, auraStatesOffset.Value, 0); }
            public static VectorOffset CreateAuraStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemAuraState.FbTotemAuraState>[] data) 
            { 
                builder.StartVector(4, data.Length, 4); 
                // The builder writes back to front, so adding from the last offset leaves aura 0
                // first in the vector.
                for (int i = data.Length - 1; i >= 0; i--) 
                { 
                    builder.AddOffset(data[i].Value); 
                } 
                    
                return builder.EndVector(); 
            }
            
            /// <summary>
            /// Copies the whole offset array in one call instead of adding offsets one at a time.
            /// </summary>
            public static VectorOffset CreateAuraStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TotemAuraState.FbTotemAuraState>[] data) 
            { 
                builder.StartVector(4, data.Length, 4); 
                builder.Add(data); 
                return builder.EndVector(); 
            }

            public static void StartAuraStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            /// <summary>
            /// With a default of false, a false flag is not written, and the reader falls back to
            /// false for it.
            /// </summary>
            public static void AddIsRemoved(FlatBufferBuilder builder, bool isRemoved) { builder.AddBool(5, isRemoved, false); }
            public static Offset<TotemState.FbTotemState> EndFbTotemState(FlatBufferBuilder builder) 
            {
                int FbTotemStateOffset = builder.EndTable();
                return new Offset<TotemState.FbTotemState>(FbTotemStateOffset);
            }
            

            public TotemState UnPack()
            {
                var _o = new TotemState();
                return this.UnPackTo(_o);
			}
            
			public TotemState UnPackTo(TotemState _o)
			{
				// An absent guid becomes null, not String.Empty.
				_o.totemDataGuid = this.TotemDataGuid;
				// A missing handle becomes default(EntityHandle), rather than the
				// EntityHandle.InvalidEntity used by the field initializers.
				_o.totemHandle = this.TotemHandle.HasValue ? this.TotemHandle.Value.UnPack() : default(EntityHandle);
				_o.creatorUnitHandle = this.CreatorUnitHandle.HasValue ? this.CreatorUnitHandle.Value.UnPack() : default(EntityHandle);
				_o.combatZoneHandle = this.CombatZoneHandle.HasValue ? this.CombatZoneHandle.Value.UnPack() : default(EntityHandle);
				// A new list replaces the old one. Each aura state unpacks recursively and
				// rebuilds its own target list.
				_o.auraStates = new List<TotemAuraState>();
				for (var _j = 0; _j < this.AuraStatesLength; ++_j) {_o.auraStates.Add(this.AuraStates(_j).HasValue ? this.AuraStates(_j).Value.UnPack() : null);}
				_o.isRemoved = this.IsRemoved;
				return _o;
			}
			
			public static Offset<TotemState.FbTotemState> Pack(FlatBufferBuilder builder, TotemState _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<TotemState.FbTotemState>);
				// The guid string and all child aura tables are built here, before
				// CreateFbTotemState opens the parent table.
				var _totemDataGuid = _o.totemDataGuid == null ? default(StringOffset) : builder.CreateString(_o.totemDataGuid);
				var _auraStates = default(VectorOffset);
				if (_o.auraStates != null)
				{
					var __auraStates = new Offset<TotemAuraState.FbTotemAuraState>[_o.auraStates.Count];
					// Each aura packs its own target states first, so the deepest tables are
					// written earliest.
					for (var _j = 0; _j < __auraStates.Length; ++_j) { __auraStates[_j] = TotemAuraState.FbTotemAuraState.Pack(builder, _o.auraStates[_j], context); }
					_auraStates = TotemState.FbTotemState.CreateAuraStatesVector(builder, context, __auraStates);
				}
				return TotemState.FbTotemState.CreateFbTotemState(builder, context,
					_totemDataGuid,
					_o.totemHandle,
					_o.creatorUnitHandle,
					_o.combatZoneHandle,
					_auraStates,
					_o.isRemoved
				);
			}
        }

		#endregion
		
    }
}
