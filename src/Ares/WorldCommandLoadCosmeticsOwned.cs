/*
 * Carries the cosmetic identifiers a player owns and applies them through
 * CosmeticsHelper.SetCosmeticsOwned, using the world state's inventory database.
 * CanBeSentFromClient returns false for this command. The nested FlatBuffers struct reads the
 * player handle and a string vector lazily from a buffer; UnPackTo copies them into the private
 * fields, and Pack writes them back, building every string and the vector before the table.
 */
namespace LansaLix.Ares {

using System;
using System.Collections.Generic;
using FlatBuffers;

public class WorldCommandLoadCosmeticsOwned : WorldCommand
{
	//
	// Object model-only fields
	//
	private EntityHandle unitPlayerEntHandle = EntityHandle.InvalidEntity;
	/// <summary>
	/// Starts as an empty list. The constructor and UnPackTo both replace it rather than appending
	/// to it.
	/// </summary>
	private List<string> cosmeticsOwned = new List<string>(0);

	public WorldCommandLoadCosmeticsOwned()
	{
	}

	/// <summary>
	/// The List constructor copies the array's elements, so later changes to the caller's array do
	/// not reach the command; a null array throws ArgumentNullException.
	/// </summary>
	public WorldCommandLoadCosmeticsOwned(EntityHandle setUnitPlayerEntHandle, string[] setCosmeticsOwned)
	{
		Log.Assert(LogGroups.Gameplay, setUnitPlayerEntHandle.IsValid, "Expected setUnitPlayerEntHandle to be valid");
		this.unitPlayerEntHandle = setUnitPlayerEntHandle;
		this.cosmeticsOwned = new List<string>(setCosmeticsOwned);
	}

	public override FbWorldCommandType GetFbType()
	{
		return FbWorldCommandType.FbWorldCommandLoadCosmeticsOwned;
	}

	public override bool CanBeSentFromClient()
	{
		return false;
	}

	public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	{
		// The inventory database is fetched from the world state at resolve time rather than
		// stored in the command.
		CosmeticsHelper.SetCosmeticsOwned(unitPlayerEntHandle, cosmeticsOwned, worldState.GetInventoryDB(), assetLibrary, worldStateChanges);
	}

	public struct FbWorldCommandLoadCosmeticsOwned : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }
		public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
		public static WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned GetRootAsFbWorldCommandLoadCosmeticsOwned(ByteBuffer _bb) {
			return GetRootAsFbWorldCommandLoadCosmeticsOwned(_bb, new WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned()); }
		public static WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned GetRootAsFbWorldCommandLoadCosmeticsOwned(ByteBuffer _bb, WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
		public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
		public WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

		public EntityHandle.FbEntityHandle? UnitPlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
	/// <summary>
	/// Each element is a 4-byte offset to a string, which __string decodes. If the vector is
	/// absent, every index returns null, and j is not range-checked against CosmeticsOwnedLength.
	/// </summary>
	public string CosmeticsOwned(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
	public int CosmeticsOwnedLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
	public static Offset<WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned> CreateFbWorldCommandLoadCosmeticsOwned(FlatBufferBuilder builder, IFlatBufferContext context,
			EntityHandle unitPlayerEntHandle = default(EntityHandle),
			VectorOffset cosmeticsOwnedOffset = default(VectorOffset)) {
		// The table has two fields. cosmeticsOwnedOffset must be created before this call, while
		// the handle struct is packed inline just before AddStruct, as struct fields require.
		builder.StartTable(2);
		WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned.AddCosmeticsOwned(builder, cosmeticsOwnedOffset);
		WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned.AddUnitPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitPlayerEntHandle, context));
		return WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned.EndFbWorldCommandLoadCosmeticsOwned(builder);
	}

	public static void StartFbWorldCommandLoadCosmeticsOwned(FlatBufferBuilder builder) { builder.StartTable(2); }
	public static void AddUnitPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitPlayerEntHandleOffset) { builder.AddStruct(0, unitPlayerEntHandleOffset.Value, 0); }
	public static void AddCosmeticsOwned(FlatBufferBuilder builder, VectorOffset cosmeticsOwnedOffset) { builder.AddOffset(1, cosmeticsOwnedOffset.Value, 0); }
	/// <summary>
	/// Offsets are added from last to first because the builder grows downward, so index 0 reads
	/// back first.
	/// </summary>
	public static VectorOffset CreateCosmeticsOwnedVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
	public static VectorOffset CreateCosmeticsOwnedVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
	public static void StartCosmeticsOwnedVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
	public static Offset<WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned> EndFbWorldCommandLoadCosmeticsOwned(FlatBufferBuilder builder) {
		int o = builder.EndTable();
		return new Offset<WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned>(o);
	}

	public WorldCommandLoadCosmeticsOwned UnPack() {
		var _o = new WorldCommandLoadCosmeticsOwned();
		return this.UnPackTo(_o);
	}

	public WorldCommandLoadCosmeticsOwned UnPackTo(WorldCommandLoadCosmeticsOwned _o) {
		// An absent handle becomes new EntityHandle(), not InvalidEntity.
		_o.unitPlayerEntHandle = this.UnitPlayerEntHandle.HasValue ? this.UnitPlayerEntHandle.Value.UnPack() : new EntityHandle();
		_o.cosmeticsOwned = new List<string>();
		// Strings are decoded one by one into a new list, so an absent vector gives an empty list.
		for (var _j = 0; _j < this.CosmeticsOwnedLength; ++_j) {_o.cosmeticsOwned.Add(this.CosmeticsOwned(_j));}

		return _o;
	}
	public static Offset<WorldCommandLoadCosmeticsOwned.FbWorldCommandLoadCosmeticsOwned> Pack(FlatBufferBuilder builder, WorldCommandLoadCosmeticsOwned _o, IFlatBufferContext context)
	{
		// A null command produces a default offset. A null list leaves the vector offset at 0, so
		// the field is omitted and reads back with a length of 0.
		if (_o == null) return default(Offset<FbWorldCommandLoadCosmeticsOwned>);
		var _cosmeticsOwned = default(VectorOffset);
		if (_o.cosmeticsOwned != null) {
			var __cosmeticsOwned = new StringOffset[_o.cosmeticsOwned.Count];
			// Each string is written before the vector and the vector before the table, because
			// FlatBuffers needs nested data finished before a table is opened.
			for (var _j = 0; _j < __cosmeticsOwned.Length; ++_j) { __cosmeticsOwned[_j] = builder.CreateString(_o.cosmeticsOwned[_j]); }
			_cosmeticsOwned = CreateCosmeticsOwnedVector(builder, context, __cosmeticsOwned);
		}
		return CreateFbWorldCommandLoadCosmeticsOwned(builder, context,
			_o.unitPlayerEntHandle,
			_cosmeticsOwned);
	}
	}
}


}
