/*
 * Carries a request to attach a set of cosmetics to one player entity for a given character class,
 * and converts it to and from a FlatBuffers table. A client may send it. IsValidCommandFromClient
 * rejects lists longer than the number of slot types and cosmetics whose guid is not in the asset
 * library. Resolve only logs warnings for missing required slots and repeated slots, then hands
 * the unchanged list to CosmeticsHelper.SetCosmeticsAttached. The nested struct reads fields
 * lazily from a buffer, UnPackTo fills this class's private fields from it, and Pack writes them
 * back.
 */
namespace LansaLix.Ares {

using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.Ares.SharedSOs;

public class WorldCommandAttachCosmetics : WorldCommand
{
	//
	// Object model-only fields
	//
	private CharacterClassType characterClassType;
	private EntityHandle unitPlayerEntHandle = EntityHandle.InvalidEntity;
	/// <summary>
	/// The command owns these CosmeticState instances: the constructor fills the list with CopyTo
	/// results, and UnPackTo replaces it with a fresh list.
	/// </summary>
	private List<CosmeticState> cosmeticStates = new List<CosmeticState>();

	public WorldCommandAttachCosmetics()
	{
	}

	/// <summary>
	/// Asserts that the handle is valid and that each cosmetic maps to a slot other than None for
	/// the given class; each state is stored as CopyTo into a new CosmeticState, not as the
	/// caller's instance.
	/// </summary>
	public WorldCommandAttachCosmetics(EntityHandle setUnitPlayerEntHandle, CharacterClassType setCharacterClassType, IEnumerable<CosmeticState> setCosmeticStates)
	{
		Log.Assert(LogGroups.Gameplay, setUnitPlayerEntHandle.IsValid, "Expected setUnitPlayerEntHandle to be valid");

		this.unitPlayerEntHandle = setUnitPlayerEntHandle;
		this.characterClassType = setCharacterClassType;
		foreach (CosmeticState cosmeticState in setCosmeticStates)
		{
			Log.Assert(LogGroups.Gameplay, cosmeticState.GetAttachedSlot(setCharacterClassType) != CosmeticSlotType.None);
			this.cosmeticStates.Add(cosmeticState.CopyTo(new CosmeticState()));
		}
	}

	public override FbWorldCommandType GetFbType()
	{
		return FbWorldCommandType.FbWorldCommandAttachCosmetics;
	}

	public override bool CanBeSentFromClient()
	{
		return true;
	}

	public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
	{
		return unitPlayerEntHandle;
	}

	public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		// Each cosmetic takes one slot type, so a longer list cannot fit in distinct slots. For
		// example, if ValuesCache held 5 values, a list of 6 would be rejected before any guid
		// lookup.
		if (cosmeticStates.Count > CosmeticSlotTypeHelper.ValuesCache.Count)
		{
			Log.MaliciousBytesError(LogType.Error,
				$"WorldCommandAttachCosmetics: num attached cosmetics is larger than the number of slots {CosmeticSlotTypeHelper.ValuesCache.Count}: [DDI] {cosmeticStates.Count}");
			return false;
		}

		// Every guid must exist in the asset library, and the first missing one fails the whole
		// command. Duplicate slots and missing required slots are not rejected here; Resolve only
		// warns about them.
		foreach (CosmeticState cosmeticState in cosmeticStates)
		{
			CosmeticData cosmeticData;
			if (!assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out cosmeticData))
			{
				Log.MaliciousBytesError(LogType.Error, "WorldCommandAttachCosmetics: cosmetic not found [DDI] " + cosmeticState.GetCosmeticGuid());
				return false;
			}
		}

		return true;
	}

	public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	{
		InventoryDB inventoryDB = worldState.GetInventoryDB();
		// Both checks only log warnings. They change neither cosmeticStates nor the outcome, so
		// the list reaches SetCosmeticsAttached exactly as it was received.
		CheckForRequiredCosmetics();
		CheckForDuplicateSlots();

		CosmeticsHelper.SetCosmeticsAttached(unitPlayerEntHandle, characterClassType, cosmeticStates, inventoryDB, assetLibrary, worldStateChanges);
	}

	private void CheckForRequiredCosmetics()
	{
		using UsingGenericPoolObject<List<CosmeticSlotType>> usingSlotTypesRequiringDefaultList = GenericPools.GetList(out List<CosmeticSlotType> slotTypesRequiringDefaultList, CosmeticSlotTypeHelper.GetRequiresDefaultAttachedSlots());

		foreach (CosmeticState cosmeticState in cosmeticStates)
		{
			// Remove drops only the first match and ignores slots that are not in the list.
			// Example: with required slots A and B and two cosmetics both on A, the first removes
			// A, the second removes nothing, and B stays, giving one warning.
			slotTypesRequiringDefaultList.Remove(cosmeticState.GetAttachedSlot(characterClassType));
		}

		foreach (CosmeticSlotType slotType in slotTypesRequiringDefaultList)
		{
			Log.Warning(LogGroups.Gameplay, $"WorldCommandAttachCosmetics for {unitPlayerEntHandle}: No cosmetic was specified for slot {slotType}.  " +
				"This type of slot must have a cosmetic, so it will be set to the default.");
		}
	}

	private void CheckForDuplicateSlots()
	{
		using UsingGenericPoolObject<List<CosmeticSlotType>> usingSlotsUsedList = GenericPools.GetList(out List<CosmeticSlotType> slotsUsedList);
		foreach (CosmeticState cosmeticState in cosmeticStates)
		{
			CosmeticSlotType slotType = cosmeticState.GetAttachedSlot(characterClassType);
			// A slot is warned about once per repeat, because every occurrence is added to the
			// list. Three cosmetics on slot A log two warnings, for the second and third.
			if (slotsUsedList.Contains(slotType))
			{
				Log.Warning(LogGroups.Gameplay, $"WorldCommandAttachCosmetics for {unitPlayerEntHandle}: More than one cosmetic is set to attach to slot {slotType}.  The last one in the list will be used.");
			}
			slotsUsedList.Add(slotType);
		}
	}

	public struct FbWorldCommandAttachCosmetics : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer { get { return __p.bb; } }
		public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
		public static WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics GetRootAsFbWorldCommandAttachCosmetics(ByteBuffer _bb) {
			return GetRootAsFbWorldCommandAttachCosmetics(_bb, new WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics()); }
		/// <summary>
		/// Reads the 32-bit root offset stored at the buffer's current position and adds that
		/// position to locate the table.
		/// </summary>
		public static WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics GetRootAsFbWorldCommandAttachCosmetics(ByteBuffer _bb, WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
		public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
		public WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

		/// <summary>
		/// Vtable slots 4, 6 and 8 belong to fields 0, 1 and 2. __offset returns 0 for an absent
		/// field, so the handle reads as null and the class type reads as 0.
		/// </summary>
		public EntityHandle.FbEntityHandle? UnitPlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
	public byte CharacterClassType { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
	/// <summary>
	/// The vector holds 4-byte relative offsets, so element j sits at j*4 and __indirect follows it
	/// to the child table. j is not checked here, so callers must keep it below
	/// CosmeticStatesLength.
	/// </summary>
	public CosmeticState.FbCosmeticState? CosmeticStates(int j) { int o = __p.__offset(8); return o != 0 ? (CosmeticState.FbCosmeticState?)(new CosmeticState.FbCosmeticState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
	public int CosmeticStatesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
	public static Offset<WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics> CreateFbWorldCommandAttachCosmetics(FlatBufferBuilder builder, IFlatBufferContext context,
			EntityHandle unitPlayerEntHandle = default(EntityHandle),
			byte characterClassType = 0,
			VectorOffset cosmeticStatesOffset = default(VectorOffset)) {
		// cosmeticStatesOffset must already be built before StartTable. The entity handle is a
		// struct, and AddStruct needs it written inline immediately before, which is why it is
		// packed here inside the open table.
		builder.StartTable(3);
		WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics.AddCosmeticStates(builder, cosmeticStatesOffset);
		WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics.AddUnitPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitPlayerEntHandle, context));
		WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics.AddCharacterClassType(builder, characterClassType);
		return WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics.EndFbWorldCommandAttachCosmetics(builder);
	}

	public static void StartFbWorldCommandAttachCosmetics(FlatBufferBuilder builder) { builder.StartTable(3); }
	public static void AddUnitPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitPlayerEntHandleOffset) { builder.AddStruct(0, unitPlayerEntHandleOffset.Value, 0); }
	public static void AddCharacterClassType(FlatBufferBuilder builder, byte characterClassType) { builder.AddByte(1, characterClassType, 0); }
	public static void AddCosmeticStates(FlatBufferBuilder builder, VectorOffset cosmeticStatesOffset) { builder.AddOffset(2, cosmeticStatesOffset.Value, 0); }
	/// <summary>
	/// The builder writes back to front, so the offsets are added in reverse order and read back in
	/// their original order.
	/// </summary>
	public static VectorOffset CreateCosmeticStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticState.FbCosmeticState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
	public static VectorOffset CreateCosmeticStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticState.FbCosmeticState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
	public static void StartCosmeticStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
	public static Offset<WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics> EndFbWorldCommandAttachCosmetics(FlatBufferBuilder builder) {
		int o = builder.EndTable();
		return new Offset<WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics>(o);
	}

	public WorldCommandAttachCosmetics UnPack() {
		var _o = new WorldCommandAttachCosmetics();
		return this.UnPackTo(_o);
	}

	public WorldCommandAttachCosmetics UnPackTo(WorldCommandAttachCosmetics _o) {
		// An absent handle becomes new EntityHandle(), the struct default, not the InvalidEntity
		// used by the field initializer.
		_o.unitPlayerEntHandle = this.UnitPlayerEntHandle.HasValue ? this.UnitPlayerEntHandle.Value.UnPack() : new EntityHandle();
		_o.characterClassType = (CharacterClassType)this.CharacterClassType;
		_o.cosmeticStates = new List<CosmeticState>();
		// The target's list is always replaced, so unpacking into a reused object discards its
		// previous cosmetics.
		for (var _j = 0; _j < this.CosmeticStatesLength; ++_j) {_o.cosmeticStates.Add(this.CosmeticStates(_j).HasValue ? this.CosmeticStates(_j).Value.UnPack() : default(CosmeticState));}

		return _o;
	}
	public static Offset<WorldCommandAttachCosmetics.FbWorldCommandAttachCosmetics> Pack(FlatBufferBuilder builder, WorldCommandAttachCosmetics _o, IFlatBufferContext context)
	{
		// A null command yields a default offset. A null list leaves the vector offset at 0, which
		// equals AddOffset's default, so the field is omitted and readers see a length of 0.
		if (_o == null) return default(Offset<FbWorldCommandAttachCosmetics>);
		var _cosmeticStates = default(VectorOffset);
		if (_o.cosmeticStates != null) {
			var __cosmeticStates = new Offset<CosmeticState.FbCosmeticState>[_o.cosmeticStates.Count];
			// Every child table is packed before the table is started, because FlatBuffers does
			// not allow nested objects to be built while a table is open.
			for (var _j = 0; _j < __cosmeticStates.Length; ++_j) { __cosmeticStates[_j] = CosmeticState.FbCosmeticState.Pack(builder, _o.cosmeticStates[_j], context); }
			_cosmeticStates = CreateCosmeticStatesVector(builder, context, __cosmeticStates);
		}
		return CreateFbWorldCommandAttachCosmetics(builder, context,
			_o.unitPlayerEntHandle,
			(byte)_o.characterClassType,
			_cosmeticStates);
	}
	}
}


}
