/*
 * Carries the premium passes a player owns. Resolve loads them into the season database and then
 * claims any unclaimed season rewards for that player. CanBeSentFromClient returns false for this
 * command. The nested FlatBuffers struct, UnPackTo and Pack move the player handle and the string
 * vector of passes between buffer and object: strings first, then the vector, then the table with
 * the handle struct written inline.
 */
namespace LansaLix.Ares {

using System;
using System.Collections.Generic;
using FlatBuffers;

public class WorldCommandLoadPremiumPassOwned : WorldCommand
{
	//
	// Object model-only fields
	//
	private EntityHandle unitPlayerEntHandle = EntityHandle.InvalidEntity;
	/// <summary>
	/// Starts as an empty list. The constructor and UnPackTo both replace it instead of adding to
	/// it.
	/// </summary>
	private List<string> premiumPassesOwned = new List<string>(0);

	public WorldCommandLoadPremiumPassOwned()
	{
	}

	/// <summary>
	/// The parameter setCosmeticsOwned fills premiumPassesOwned. The List constructor copies the
	/// array, and a null array throws ArgumentNullException.
	/// </summary>
	public WorldCommandLoadPremiumPassOwned(EntityHandle setUnitPlayerEntHandle, string[] setCosmeticsOwned)
	{
		Log.Assert(LogGroups.Gameplay, setUnitPlayerEntHandle.IsValid, "Expected setUnitPlayerEntHandle to be valid");
		this.unitPlayerEntHandle = setUnitPlayerEntHandle;
		this.premiumPassesOwned = new List<string>(setCosmeticsOwned);
	}

	public override FbWorldCommandType GetFbType()
	{
		return FbWorldCommandType.FbWorldCommandLoadPremiumPassOwned;
	}

	public override bool CanBeSentFromClient()
	{
		return false;
	}

	public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	{
		SeasonDB seasonDB = worldState.GetSeasonDB();
		// ToArray hands the helper a new array holding the list's current contents.
		SeasonHelper.LoadPremiumPassesOwned(unitPlayerEntHandle, premiumPassesOwned.ToArray(), seasonDB, worldStateChanges);
		// Runs after the load, so the reward claim sees the season database once this command's
		// passes have been passed to LoadPremiumPassesOwned. It receives the world engine and the
		// whole world state, not only the season database.
		SeasonHelper.ClaimUnclaimedSeasonRewards(unitPlayerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
	}

	public struct FbWorldCommandLoadPremiumPassOwned : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }
		public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
		public static WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned GetRootAsFbWorldCommandLoadPremiumPassOwned(ByteBuffer _bb) {
			return GetRootAsFbWorldCommandLoadPremiumPassOwned(_bb, new WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned()); }
		public static WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned GetRootAsFbWorldCommandLoadPremiumPassOwned(ByteBuffer _bb, WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
		public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
		public WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

		public EntityHandle.FbEntityHandle? UnitPlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
	/// <summary>
	/// Each element is a 4-byte offset to a string. If the vector is absent, every index returns
	/// null, and j is not checked against PremiumPassesOwnedLength.
	/// </summary>
	public string PremiumPassesOwned(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
	public int PremiumPassesOwnedLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
	public static Offset<WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned> CreateFbWorldCommandLoadPremiumPassOwned(FlatBufferBuilder builder, IFlatBufferContext context,
			EntityHandle unitPlayerEntHandle = default(EntityHandle),
			VectorOffset premiumPassesOwnedOffset = default(VectorOffset)) {
		// premiumPassesOwnedOffset must exist before the table is started. The handle struct is
		// packed inline right before AddStruct, which requires a struct to be written immediately
		// before it is added.
		builder.StartTable(2);
		WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned.AddPremiumPassesOwned(builder, premiumPassesOwnedOffset);
		WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned.AddUnitPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitPlayerEntHandle, context));
		return WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned.EndFbWorldCommandLoadPremiumPassOwned(builder);
	}

	public static void StartFbWorldCommandLoadPremiumPassOwned(FlatBufferBuilder builder) { builder.StartTable(2); }
	public static void AddUnitPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitPlayerEntHandleOffset) { builder.AddStruct(0, unitPlayerEntHandleOffset.Value, 0); }
	public static void AddPremiumPassesOwned(FlatBufferBuilder builder, VectorOffset premiumPassesOwnedOffset) { builder.AddOffset(1, premiumPassesOwnedOffset.Value, 0); }
	/// <summary>
	/// Offsets are added in reverse because the builder fills from the end, which keeps index 0
	/// first on read.
	/// </summary>
	public static VectorOffset CreatePremiumPassesOwnedVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
	public static VectorOffset CreatePremiumPassesOwnedVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
	public static void StartPremiumPassesOwnedVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
	public static Offset<WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned> EndFbWorldCommandLoadPremiumPassOwned(FlatBufferBuilder builder) {
		int o = builder.EndTable();
		return new Offset<WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned>(o);
	}

	public WorldCommandLoadPremiumPassOwned UnPack() {
		var _o = new WorldCommandLoadPremiumPassOwned();
		return this.UnPackTo(_o);
	}

	public WorldCommandLoadPremiumPassOwned UnPackTo(WorldCommandLoadPremiumPassOwned _o) {
		// An absent handle becomes new EntityHandle(), not the InvalidEntity that the field
		// initializer uses.
		_o.unitPlayerEntHandle = this.UnitPlayerEntHandle.HasValue ? this.UnitPlayerEntHandle.Value.UnPack() : new EntityHandle();
		_o.premiumPassesOwned = new List<string>();
		// Always builds a new list, so unpacking into a reused object drops the passes it held
		// before.
		for (var _j = 0; _j < this.PremiumPassesOwnedLength; ++_j) {_o.premiumPassesOwned.Add(this.PremiumPassesOwned(_j));}

		return _o;
	}
	public static Offset<WorldCommandLoadPremiumPassOwned.FbWorldCommandLoadPremiumPassOwned> Pack(FlatBufferBuilder builder, WorldCommandLoadPremiumPassOwned _o, IFlatBufferContext context)
	{
		// A null command yields a default offset. A null list leaves the vector offset at 0, which
		// matches AddOffset's default, so the field is omitted and reads back with a length of 0.
		if (_o == null) return default(Offset<FbWorldCommandLoadPremiumPassOwned>);
		var _premiumPassesOwned = default(VectorOffset);
		if (_o.premiumPassesOwned != null) {
			var __premiumPassesOwned = new StringOffset[_o.premiumPassesOwned.Count];
			// All strings are created before the vector and the vector before the table, since
			// FlatBuffers forbids building nested objects inside an open table.
			for (var _j = 0; _j < __premiumPassesOwned.Length; ++_j) { __premiumPassesOwned[_j] = builder.CreateString(_o.premiumPassesOwned[_j]); }
			_premiumPassesOwned = CreatePremiumPassesOwnedVector(builder, context, __premiumPassesOwned);
		}
		return CreateFbWorldCommandLoadPremiumPassOwned(builder, context,
			_o.unitPlayerEntHandle,
			_premiumPassesOwned);
	}
	}
}


}
