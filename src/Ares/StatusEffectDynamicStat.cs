/*
 * Pairs an integer stat value with a GUID string and moves that pair between three forms: a live
 * object, copied field by field with CopyTo; a running verification hash; and a FlatBuffers table.
 * Pack writes the string first and then the table through CreateFbStatusEffectDynamicStat. UnPack
 * and UnPackTo read a table back into a new or an existing object. The nested IReadOnly interface
 * exposes both values and the hash without setters.
 */
using System;
using UnityEngine;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class StatusEffectDynamicStat : ICopyTo<StatusEffectDynamicStat>, StatusEffectDynamicStat.IReadOnly, IVerifyHash
    {
        private int statValue;
        public int StatValue
        {
            get { return statValue; }
        }

        public string StatDataGuid
        {
            get { return statDataGuid; }
        }

        /// <summary>
        /// Starts empty, but UnPackTo replaces it with null when the serialized table lacks the
        /// string field.
        /// </summary>
        private string statDataGuid = string.Empty;

        public StatusEffectDynamicStat() { }
        
        public StatusEffectDynamicStat(int setStatValue,string setStatDataGuid)
        {
            statValue = setStatValue;
            statDataGuid = setStatDataGuid;
        }
        
        /// <summary>
        /// Feeds the value and then the GUID into the shared hash, so reordering these calls
        /// changes every hash produced.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance( statValue );
            hash.Advance( statDataGuid );

            return hash.hash;
        }

        /// <summary>
        /// Overwrites both fields of copyTo and returns it for chaining; the string reference is
        /// shared, which is harmless because strings are immutable.
        /// </summary>
        public StatusEffectDynamicStat CopyTo(StatusEffectDynamicStat copyTo)
        {
            copyTo.statValue = statValue;
            copyTo.statDataGuid = statDataGuid;
            
            return copyTo;
        }
    
		public struct FbStatusEffectDynamicStat : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbStatusEffectDynamicStat GetRootAsFbStatusEffectDynamicStat(ByteBuffer _bb) { return GetRootAsFbStatusEffectDynamicStat(_bb, new FbStatusEffectDynamicStat()); }
			/// <summary>
			/// The four bytes at the buffer's position hold the root table's offset relative to
			/// that position, so the table starts at that offset plus Position.
			/// </summary>
			public static FbStatusEffectDynamicStat GetRootAsFbStatusEffectDynamicStat(ByteBuffer _bb, FbStatusEffectDynamicStat obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbStatusEffectDynamicStat __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Vtable slot 4 is field 0 and slot 6 is field 1. An offset of 0 means the field was
			/// never written, giving null here and 0 for StatValue.
			/// </summary>
			public string StatDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetStatDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
			public byte[] GetStatDataGuidArray() { return __p.__vector_as_array<byte>(4); }
			public int StatValue { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public static Offset<LansaLix.Ares.StatusEffectDynamicStat.FbStatusEffectDynamicStat> CreateFbStatusEffectDynamicStat(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset statDataGuidOffset = default(StringOffset), int statValue = 0) {
				builder.StartTable(2);
				AddStatValue(builder, statValue);
				AddStatDataGuid(builder, statDataGuidOffset);
				return EndFbStatusEffectDynamicStat(builder);
			}

			public static void StartFbStatusEffectDynamicStat(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddStatDataGuid(FlatBufferBuilder builder, StringOffset statDataGuidOffset) { builder.AddOffset(0, statDataGuidOffset.Value, 0); }
			/// <summary>
			/// A value equal to the default 0 may be left out by the builder; the reader's fallback
			/// of 0 restores it.
			/// </summary>
			public static void AddStatValue(FlatBufferBuilder builder, int statValue) { builder.AddInt(1, statValue, 0); }
			public static Offset<StatusEffectDynamicStat.FbStatusEffectDynamicStat> EndFbStatusEffectDynamicStat(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<StatusEffectDynamicStat.FbStatusEffectDynamicStat>(o);
			}
			public LansaLix.Ares.StatusEffectDynamicStat UnPack() {
				var _o = new LansaLix.Ares.StatusEffectDynamicStat();
				return this.UnPackTo(_o);
			}
			public LansaLix.Ares.StatusEffectDynamicStat UnPackTo(LansaLix.Ares.StatusEffectDynamicStat _o) {
				_o.statDataGuid = this.StatDataGuid;
				_o.statValue = this.StatValue;
				return _o;
			}
			public static Offset<LansaLix.Ares.StatusEffectDynamicStat.FbStatusEffectDynamicStat> Pack(FlatBufferBuilder builder, LansaLix.Ares.StatusEffectDynamicStat _o, IFlatBufferContext context) {
				// A null object yields a default, zero offset instead of a table.
				if (_o == null) return default(Offset<LansaLix.Ares.StatusEffectDynamicStat.FbStatusEffectDynamicStat>);
				// The string must exist before StartTable, because FlatBuffers forbids building
				// other objects while a table is open. A null GUID leaves the field out, so it
				// reads back as null.
				var _statDataGuid = _o.statDataGuid == null ? default(StringOffset) : builder.CreateString(_o.statDataGuid);
				return CreateFbStatusEffectDynamicStat(
				  builder,
				  context,
				  _statDataGuid,
				  _o.statValue);
			}
		}
				public interface IReadOnly : IVerifyHash
		{
			int StatValue
			{
				get;
			}

			string StatDataGuid
			{
				get;
			}

		}
	}
}
