/*
 * Keeps a list of status-effect entries as mutable state, where each entry has an id, a stack
 * count and two flags. It can feed that state into a verification hash, copy it, and convert it to
 * and from FlatBuffers tables. Each state class exposes only getters through its IReadonly
 * interface, and only the constructor, CopyTo and UnPackTo write its fields. The nested Fb structs
 * read fields lazily from a ByteBuffer, and Pack and UnPack convert between those tables and the
 * managed objects. Packing a list works bottom-up: every entry table is finished first, then the
 * offset vector is built, then the list table, because a FlatBuffers builder cannot nest table
 * construction.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	/// <summary>
	/// One status-effect entry, compared across instances through GetVerifyHash and serialized
	/// through the nested FbStatusEffectEntryState.
	/// </summary>
	public class StatusEffectEntryState : IVerifyHash, ICopyTo<StatusEffectEntryState>, StatusEffectEntryState.IReadonly
	{

		public interface IReadonly
		{
			string StatusId { get; }
			int StackCount { get; }
			bool IsPrimaryAttribute { get; }
			bool IsFixedAttribute { get; }

		}//end public interface IReadonly

		/// <summary>
		/// Starts as an empty string for the parameterless constructor, but UnPackTo sets it to
		/// null when the buffer has no id. Pack then writes a null id as an absent field.
		/// </summary>
		private string statusId = string.Empty;
		private int stackCount;
		private bool isPrimaryAttribute;
		private bool isFixedAttribute;

		public StatusEffectEntryState()
		{
		}//end public StatusEffectEntryState()

		/// <summary>
		/// Stores the values as given, with no validation, so a null id or a negative stack count
		/// is kept unchanged.
		/// </summary>
		public StatusEffectEntryState(string setStatusId, int setStackCount, bool setPrimaryAttribute, bool setFixedAttribute)
		{
			statusId = setStatusId;
			stackCount = setStackCount;
			isPrimaryAttribute = setPrimaryAttribute;
			isFixedAttribute = setFixedAttribute;

		}//end public StatusEffectEntryState()

		/// <summary>
		/// Overwrites all four fields of the target and returns that same target so the call can be
		/// chained. A null target throws NullReferenceException.
		/// </summary>
		public StatusEffectEntryState CopyTo(StatusEffectEntryState copyTo)
		{
			copyTo.statusId = statusId;
			copyTo.stackCount = stackCount;
			copyTo.isPrimaryAttribute = isPrimaryAttribute;
			copyTo.isFixedAttribute = isFixedAttribute;

			return copyTo;
		}//end public StatusEffectEntryState CopyTo( StatusEffectEntryState copyTo )

		/// <summary>
		/// Advances the shared hash with the id, the count and then the two flags as 1 or 0, in
		/// that fixed order. Reordering these calls changes the result for identical data. The
		/// return value is the hash state after these steps, so it also depends on whatever the
		/// hash held before.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(statusId);
			hash.Advance(stackCount);
			hash.Advance(isPrimaryAttribute ? 1 : 0);
			hash.Advance(isFixedAttribute ? 1 : 0);

			return hash.hash;
		}//end public int GetVerifyHash( VerifyHash hash )

		public string StatusId { get { return statusId; } }
		public int StackCount { get { return stackCount; } }
		public bool IsPrimaryAttribute { get { return isPrimaryAttribute; } }
		public bool IsFixedAttribute { get { return isFixedAttribute; } }

		public struct FbStatusEffectEntryState : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbStatusEffectEntryState GetRootAsFbStatusEffectEntryState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbStatusEffectEntryState(_bb, new FbStatusEffectEntryState()); }
			/// <summary>
			/// The table position is the int stored at the buffer's current Position plus that
			/// Position. For example, Position 0 holding 12 puts the table at byte 12.
			/// </summary>
			public static FbStatusEffectEntryState GetRootAsFbStatusEffectEntryState(FlatBuffers.ByteBuffer _bb, FbStatusEffectEntryState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public FbStatusEffectEntryState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// The vtable slots 4, 6, 8 and 10 correspond to field indices 0 to 3, since each slot
			/// is 4 + 2 × index. An offset of 0 means the field is absent, so the getter returns
			/// null, 0 or false.
			/// </summary>
			public string StatusId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetStatusIdBytes() { return __p.__vector_as_arraysegment(4); }
			public byte[] GetStatusIdArray() { return __p.__vector_as_array<byte>(4); }
			public int StackCount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public bool IsPrimaryAttribute { get { int o = __p.__offset(8); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
			public bool IsFixedAttribute { get { int o = __p.__offset(10); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

			/// <summary>
			/// statusIdOffset must already have been created with the builder, because strings
			/// cannot be written once StartTable is open. Fields are added from the 4-byte values
			/// down to the 1-byte bools.
			/// </summary>
			public static FlatBuffers.Offset<FbStatusEffectEntryState> CreateFbStatusEffectEntryState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset statusIdOffset = default(FlatBuffers.StringOffset), int stackCount = 0, bool isPrimaryAttribute = false, bool isFixedAttribute = false)
			{
				builder.StartTable(4);
				FbStatusEffectEntryState.AddStackCount(builder, stackCount);
				FbStatusEffectEntryState.AddStatusId(builder, statusIdOffset);
				FbStatusEffectEntryState.AddIsFixedAttribute(builder, isFixedAttribute);
				FbStatusEffectEntryState.AddIsPrimaryAttribute(builder, isPrimaryAttribute);
				return FbStatusEffectEntryState.EndFbStatusEffectEntryState(builder);
			}

			public static void StartFbStatusEffectEntryState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(4); }
			public static void AddStatusId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset statusIdOffset) { builder.AddOffset(0, statusIdOffset.Value, 0); }
			/// <summary>
			/// A value equal to the default 0 is normally not written, so a stack count of 0 takes
			/// the absent-field path when read and still comes back as 0.
			/// </summary>
			public static void AddStackCount(FlatBuffers.FlatBufferBuilder builder, int stackCount) { builder.AddInt(1, stackCount, 0); }
			public static void AddIsPrimaryAttribute(FlatBuffers.FlatBufferBuilder builder, bool isPrimaryAttribute) { builder.AddBool(2, isPrimaryAttribute, false); }
			public static void AddIsFixedAttribute(FlatBuffers.FlatBufferBuilder builder, bool isFixedAttribute) { builder.AddBool(3, isFixedAttribute, false); }
			public static FlatBuffers.Offset<FbStatusEffectEntryState> EndFbStatusEffectEntryState(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<FbStatusEffectEntryState>(o);
			}
			public StatusEffectEntryState UnPack()
			{
				return UnPackTo(new StatusEffectEntryState());
			}
			/// <summary>
			/// Overwrites every field of the target from the table, so an absent id becomes null
			/// rather than an empty string.
			/// </summary>
			public StatusEffectEntryState UnPackTo(StatusEffectEntryState _o)
			{
				_o.statusId = StatusId;
				_o.stackCount = StackCount;
				_o.isPrimaryAttribute = IsPrimaryAttribute;
				_o.isFixedAttribute = IsFixedAttribute;
				return _o;
			}
			/// <summary>
			/// A null object yields a default offset without touching the builder. Otherwise the id
			/// string is created before the table is started, as CreateFbStatusEffectEntryState
			/// requires.
			/// </summary>
			public static FlatBuffers.Offset<FbStatusEffectEntryState> Pack(FlatBuffers.FlatBufferBuilder builder, StatusEffectEntryState _o, IFlatBufferContext context)
			{
				if (_o == null)
					return default(FlatBuffers.Offset<FbStatusEffectEntryState>);
				var statusIdOffset = _o.statusId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.statusId);
				return CreateFbStatusEffectEntryState(
					builder,
					context,
					statusIdOffset,
					_o.stackCount,
					_o.isPrimaryAttribute,
					_o.isFixedAttribute);
			}
		};
	}//end public class StatusEffectEntryState

	/// <summary>
	/// An ordered collection of status-effect entries, hashed as a whole and serialized as a vector
	/// of entry tables.
	/// </summary>
	public class StatusEffectEntryListState : IVerifyHash, StatusEffectEntryListState.IReadonly
	{
		public interface IReadonly
		{
			int GetNumStatusEffectEntries();
			IEnumerable<StatusEffectEntryState> GetStatusEffectEntriesEnumerable();
		}

		/// <summary>
		/// One shared empty instance, handed out typed as IReadonly.
		/// </summary>
		public static IReadonly None { get; } = new StatusEffectEntryListState();
		private List<StatusEffectEntryState> statusEffectEntries = new List<StatusEffectEntryState>();

		public StatusEffectEntryListState()
		{
		}//end public StatusEffectEntryListState()

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.AdvanceList(statusEffectEntries);

			return hash.hash;
		}//end public int GetVerifyHash( VerifyHash hash )

		public StatusEffectEntryListState CopyTo(StatusEffectEntryListState copyTo)
		{
			CoreUtilShared.CopyTo(statusEffectEntries, copyTo.statusEffectEntries);

			return copyTo;
		}//end public StatusEffectEntryListState CopyTo(StatusEffectEntryListState copyTo)

		/// <summary>
		/// Always appends a new entry, so adding an id that is already present creates a second,
		/// separate entry instead of merging the stacks.
		/// </summary>
		public void Add(string statusEffectId, int stacks, bool isPrimaryAttribute, bool isFixedAttribute )
		{
			statusEffectEntries.Add(new StatusEffectEntryState(statusEffectId, stacks, isPrimaryAttribute, isFixedAttribute));

		}//end public void Add( string statusEffectId, int stacks )

		public int GetNumStatusEffectEntries()
		{
			return statusEffectEntries.Count;
		}//end public int GetNumStatusEffectEntries()

		/// <summary>
		/// Yields the live entry objects themselves. Adding to or removing from the list while this
		/// enumeration is in progress makes List&lt;T&gt;'s enumerator throw
		/// InvalidOperationException.
		/// </summary>
		public IEnumerable<StatusEffectEntryState> GetStatusEffectEntriesEnumerable()
		{
			foreach (StatusEffectEntryState entry in statusEffectEntries)
			{
				yield return entry;
			}
		}//end public IEnumerable<StatusEffectEntryState> GetStatusEffectEntriesEnumerable()


		public struct FbStatusEffectEntryListState : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbStatusEffectEntryListState GetRootAsFbStatusEffectEntryListState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbStatusEffectEntryListState(_bb, new FbStatusEffectEntryListState()); }
			public static FbStatusEffectEntryListState GetRootAsFbStatusEffectEntryListState(FlatBuffers.ByteBuffer _bb, FbStatusEffectEntryListState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public FbStatusEffectEntryListState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Entry j sits at the vector start plus j × 4 bytes, and __indirect follows the
			/// relative offset stored there to the entry table. For example, j = 2 reads the slot 8
			/// bytes in. No bounds check is made here, so callers keep j below
			/// StatusEffectEntriesLength.
			/// </summary>
			public LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState? StatusEffectEntries(int j) { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState?)(new LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int StatusEffectEntriesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

			public static FlatBuffers.Offset<FbStatusEffectEntryListState> CreateFbStatusEffectEntryListState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.VectorOffset statusEffectEntriesOffset = default(FlatBuffers.VectorOffset))
			{
				builder.StartTable(1);
				FbStatusEffectEntryListState.AddStatusEffectEntries(builder, statusEffectEntriesOffset);
				return FbStatusEffectEntryListState.EndFbStatusEffectEntryListState(builder);
			}

			public static void StartFbStatusEffectEntryListState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddStatusEffectEntries(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset statusEffectEntriesOffset) { builder.AddOffset(0, statusEffectEntriesOffset.Value, 0); }
			/// <summary>
			/// The offsets are added from last to first because the builder writes back to front.
			/// Written that way, they read in the original order.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateStatusEffectEntriesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static FlatBuffers.VectorOffset CreateStatusEffectEntriesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			/// <summary>
			/// For building by hand: after this call, the caller adds exactly numElems offsets in
			/// reverse order and then calls EndVector on the builder.
			/// </summary>
			public static void StartStatusEffectEntriesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static FlatBuffers.Offset<FbStatusEffectEntryListState> EndFbStatusEffectEntryListState(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<FbStatusEffectEntryListState>(o);
			}
			public StatusEffectEntryListState UnPack()
			{
				return UnPackTo(new StatusEffectEntryListState());
			}
			/// <summary>
			/// Replaces the target's list with a new one rather than clearing it, so a list passed
			/// earlier to CopyTo or obtained from the enumerator is left untouched.
			/// </summary>
			public StatusEffectEntryListState UnPackTo(StatusEffectEntryListState _o)
			{
				_o.statusEffectEntries = new List<StatusEffectEntryState>();
				for (var _j = 0; _j < StatusEffectEntriesLength; ++_j) {_o.statusEffectEntries.Add(StatusEffectEntries(_j).HasValue ? StatusEffectEntries(_j).Value.UnPack() : null);}
				return _o;
			}
			/// <summary>
			/// Every entry is packed into its own table first, then the vector of their offsets is
			/// built, and only then is the list table started. For example, 3 entries produce 3
			/// entry tables followed by a 3-element vector. A null list leaves the field absent,
			/// and it then unpacks as an empty list.
			/// </summary>
			public static FlatBuffers.Offset<FbStatusEffectEntryListState> Pack(FlatBuffers.FlatBufferBuilder builder, StatusEffectEntryListState _o, IFlatBufferContext context)
			{
				if (_o == null)
					return default(FlatBuffers.Offset<FbStatusEffectEntryListState>);
				var _statusEffectEntries = default(FlatBuffers.VectorOffset);
				if (_o.statusEffectEntries != null)
				{
					var __statusEffectEntries = new FlatBuffers.Offset<LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState>[_o.statusEffectEntries.Count];
					for (var _j = 0; _j < __statusEffectEntries.Length; ++_j) { __statusEffectEntries[_j] = LansaLix.Ares.StatusEffectEntryState.FbStatusEffectEntryState.Pack(builder, _o.statusEffectEntries[_j], context); }
					_statusEffectEntries = CreateStatusEffectEntriesVector(builder, context, __statusEffectEntries);
				}
				return CreateFbStatusEffectEntryListState(
					builder,
					context,
					_statusEffectEntries);
			}
		};
	}//end public class StatusEffectEntryListState

}//end namespace LansaLix.Ares
