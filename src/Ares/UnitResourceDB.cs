/*
 * Tracks per-entity resource counts as a flat list of UnitResourceState records, one per
 * registered entity, found by linear search on the entity handle. Entities must be registered
 * before counts can be set or paid. Lookups for unknown entities assert and then fall back to
 * doing nothing, returning 0 or returning false. CopyTo, GetVerifyHash and the nested
 * FbUnitResourceDB struct let the whole list be duplicated, checksummed and serialized through
 * FlatBuffers, with UnPackTo rebuilding the list from a buffer.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class UnitResourceDB : IWorldStateSystem, UnitResourceDB.IReadonly
    {
		const int StartingActionPoints = 3;
	
		/// <summary>
		/// RegisterEntity appends one entry per handle. Pack and UnPackTo keep the list's order,
		/// and GetUnitResources walks it backwards.
		/// </summary>
		List<UnitResourceState> unitResourceStates = new List<UnitResourceState>();

		public UnitResourceDB CopyTo(UnitResourceDB copyTo)
		{
			CoreUtilShared.CopyTo(unitResourceStates, copyTo.unitResourceStates);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			hash.AdvanceList(unitResourceStates);
			return hash.hash;
		}

		/// <summary>
		/// Asserts the entity is not yet present, then appends a state created with the handle and
		/// 0.
		/// </summary>
		public void RegisterEntity(EntityHandle entHandle)
		{
			Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));

			unitResourceStates.Add(new UnitResourceState(entHandle, 0));
		}
		/// <summary>
		/// Removes the first state whose handle matches and returns at once. Returning right after
		/// Remove keeps the foreach from advancing over a modified List, which would throw. An
		/// unknown handle is a silent no-op.
		/// </summary>
		public void UnregisterEntity(EntityHandle entHandle)
		{
			foreach (var unitResourceState in unitResourceStates)
			{
				if (unitResourceState.GetEntityHandle() == entHandle)
				{
					unitResourceStates.Remove(unitResourceState);
					return;
				}
			}
		}
		 
		/// <summary>
		/// Probes with allowAssert false so asking about an absent entity is not reported as an
		/// error.
		/// </summary>
		public bool GetHasEntity(EntityHandle entHandle)
		{
			return GetUnitResourceForEnt(entHandle, false) != null;
		}

		/// <summary>
		/// For an unregistered entity the lookup asserts and the value is dropped; no state is
		/// created.
		/// </summary>
		public void SetResourceCount(EntityHandle entHandle, ResourceType resourceType, int amount)
		{
			var unitResource = GetUnitResourceForEnt(entHandle);
			if (unitResource != null)
			{
				unitResource.SetResourceCount(resourceType, amount);
			}
		}

		/// <summary>
		/// Returns 0 both for an unregistered entity and for a resource the state reports as 0.
		/// </summary>
		public int GetResourceCount(EntityHandle entHandle, ResourceType resourceType)
		{
			var unitResource = GetUnitResourceForEnt(entHandle);
			return unitResource?.GetResourceCount(resourceType) ?? 0;
		}

		public int GetResourceCountAdjustedForReservations(EntityHandle entHandle, ResourceType resourceType)
		{
			var unitResource = GetUnitResourceForEnt(entHandle);
			return unitResource?.GetResourceCountAdjustedForReservations(resourceType) ?? 0;
		}

		/// <summary>
		/// Compares against the count left after the state's reservations; an unregistered entity
		/// can pay nothing.
		/// </summary>
		public bool CanPayResourceCost(EntityHandle entHandle, ResourceType resourceType, int amount)
		{
			var unitResource = GetUnitResourceForEnt(entHandle);
			return unitResource != null && unitResource.GetResourceCountAdjustedForReservations(resourceType) >= amount;
		}

		/// <summary>
		/// Deducts from the raw count only when it covers the amount. With 5 held and a cost of 3,
		/// the count becomes 2 and true is returned. With 2 held, the count is left unchanged and
		/// false is returned.
		/// </summary>
		public bool PayResourceCost(EntityHandle entHandle, ResourceType resourceType, int amount)
		{
			var unitResource = GetUnitResourceForEnt(entHandle);

			if (unitResource != null)
			{
				var currentAmount = unitResource.GetResourceCount(resourceType);
				if (currentAmount >= amount)
				{
					unitResource.SetResourceCount(resourceType, currentAmount - amount);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Linear scan returning the first matching state, so each call costs time proportional to
		/// the number of registered entities. On a miss it asserts unless allowAssert is false and
		/// returns null, which every caller here checks.
		/// </summary>
		UnitResourceState GetUnitResourceForEnt(EntityHandle forEntHandle, bool allowAssert = true)
		{
			foreach (var unitResourceState in unitResourceStates)
			{
				if (unitResourceState.GetEntityHandle() == forEntHandle)
				{
					return unitResourceState;
				}
			}

			if (allowAssert) {
				Log.Assert(LogGroups.Gameplay, false, string.Format("Failed to find resource state for unit: {0}", forEntHandle));
			}

			return null;
		}

		/// <summary>
		/// Lazily yields handles from last to first in list order; since RegisterEntity appends,
		/// the most recently registered entity comes first.
		/// </summary>
		public IEnumerable<EntityHandle> GetUnitResources()
		{
			foreach (var resource in CoreUtilShared.IterateInReverseOrder<UnitResourceState, UnitResourceState>(unitResourceStates))
			{
				yield return resource.GetEntityHandle();
			}
		}

		/// <summary>
		/// Read-only subset for callers that must not change counts; it has no register, set or pay
		/// methods.
		/// </summary>
		public interface IReadonly : IVerifyHash
		{
			bool GetHasEntity(EntityHandle entHandle);
			int GetResourceCount(EntityHandle entHandle, ResourceType resourceType);
			int GetResourceCountAdjustedForReservations(EntityHandle entHandle, ResourceType resourceType);
			bool CanPayResourceCost(EntityHandle entHandle, ResourceType resourceType, int points);
			IEnumerable<EntityHandle> GetUnitResources();
		}

		/// <summary>
		/// Accessor over a serialized database whose single field is a vector of offsets to
		/// UnitResourceState tables.
		/// </summary>
		public struct FbUnitResourceDB : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer
			{
				get
				{
					return __p.bb;
				}
			}

			public static void ValidateVersion()
			{
				FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static FbUnitResourceDB GetRootAsFbUnitResourceDB(FlatBuffers.ByteBuffer _bb)
			{
				return GetRootAsFbUnitResourceDB(_bb, new FbUnitResourceDB());
			}

			public static FbUnitResourceDB GetRootAsFbUnitResourceDB(FlatBuffers.ByteBuffer _bb, FbUnitResourceDB obj)
			{
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, FlatBuffers.ByteBuffer _bb)
			{
				__p = new FlatBuffers.Table(_i, _bb);
			}

			public FbUnitResourceDB __assign(int _i, FlatBuffers.ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			/// <summary>
			/// Element j is a 4-byte relative offset at the vector start plus j * 4. So j = 2 reads
			/// the offset at byte 8, and __indirect follows it to that state's table. j should be
			/// below UnitResourceStatesLength. Returns null when the vector field is absent.
			/// </summary>
			public LansaLix.Ares.UnitResourceState.FbUnitResourceState? UnitResourceStates(int j)
			{
				int o = __p.__offset(4);
				return o != 0 ? (LansaLix.Ares.UnitResourceState.FbUnitResourceState?)(new LansaLix.Ares.UnitResourceState.FbUnitResourceState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}

			/// <summary>
			/// Reads 0 when the field is absent, which is how a database packed with a null list is
			/// read back.
			/// </summary>
			public int UnitResourceStatesLength
			{
				get
				{
					int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0;
				}
			}

			public static FlatBuffers.Offset<LansaLix.Ares.UnitResourceDB.FbUnitResourceDB> CreateFbUnitResourceDB(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				FlatBuffers.VectorOffset unitResourceStatesOffset = default(FlatBuffers.VectorOffset))
			{
				builder.StartTable(1);
				UnitResourceDB.FbUnitResourceDB.AddUnitResourceStates(builder, unitResourceStatesOffset);
				return UnitResourceDB.FbUnitResourceDB.EndFbUnitResourceDB(builder);
			}

			public static void StartFbUnitResourceDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddUnitResourceStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset unitResourceStatesOffset) { builder.AddOffset(0, unitResourceStatesOffset.Value, 0); }
			/// <summary>
			/// Offsets are pushed from last to first because the builder writes back to front,
			/// leaving data[0] as the vector's first element. StartVector's arguments are the
			/// 4-byte element size, the element count and the 4-byte alignment.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateUnitResourceStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.UnitResourceState.FbUnitResourceState>[] data)
			{
				builder.StartVector(4, data.Length, 4);
				for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value);
				return builder.EndVector();
			}

			/// <summary>
			/// Copies the whole offset array with one Add call instead of the per-element loop.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateUnitResourceStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<LansaLix.Ares.UnitResourceState.FbUnitResourceState>[] data)
			{
				builder.StartVector(4, data.Length, 4);
				builder.Add(data);
				return builder.EndVector();
			}

			public static void StartUnitResourceStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static FlatBuffers.Offset<LansaLix.Ares.UnitResourceDB.FbUnitResourceDB> EndFbUnitResourceDB(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<LansaLix.Ares.UnitResourceDB.FbUnitResourceDB>(o);
			}

			public LansaLix.Ares.UnitResourceDB UnPack()
			{
				var _o = new LansaLix.Ares.UnitResourceDB();
				return this.UnPackTo(_o);
			}

			/// <summary>
			/// Replaces _o's list with a new one filled in buffer order, dropping any earlier
			/// contents; an absent vector leaves it empty.
			/// </summary>
			public LansaLix.Ares.UnitResourceDB UnPackTo(LansaLix.Ares.UnitResourceDB _o)
			{
				_o.unitResourceStates = new System.Collections.Generic.List<LansaLix.Ares.UnitResourceState>();
				for (var _j = 0; _j < this.UnitResourceStatesLength; ++_j) {
					_o.unitResourceStates.Add(this.UnitResourceStates(_j).HasValue ? this.UnitResourceStates(_j).Value.UnPack() : null);
				}
				return _o;
			}

			/// <summary>
			/// Each state's table is packed first, then the offset vector, and only then the
			/// database table, because FlatBuffers cannot start a table while another object is
			/// being built. A null list leaves the vector offset at its default, so the field is
			/// omitted and reads back as an empty list.
			/// </summary>
			public static FlatBuffers.Offset<LansaLix.Ares.UnitResourceDB.FbUnitResourceDB> Pack(FlatBuffers.FlatBufferBuilder builder, UnitResourceDB _o, IFlatBufferContext context) {
				if (_o == null) return default(FlatBuffers.Offset<UnitResourceDB.FbUnitResourceDB>);
				var _unitResourceStates = default(FlatBuffers.VectorOffset);
				if (_o.unitResourceStates != null) {
					var __unitResourceStates = new FlatBuffers.Offset<LansaLix.Ares.UnitResourceState.FbUnitResourceState>[_o.unitResourceStates.Count];
					for (var _j = 0; _j < __unitResourceStates.Length; ++_j) { __unitResourceStates[_j] = LansaLix.Ares.UnitResourceState.FbUnitResourceState.Pack(builder, _o.unitResourceStates[_j], context); }
					_unitResourceStates = CreateUnitResourceStatesVector(builder, context, __unitResourceStates);
				}
				return CreateFbUnitResourceDB(
					builder, context,
					_unitResourceStates);
			}
		}
	}
}
