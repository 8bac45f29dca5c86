/*
 * Defines a world command that a client can send to share one loot entity owned by a unit, along
 * with the table type that serializes it. The owner and loot handles come either from the checked
 * constructor or from UnPackTo. IsValidCommandFromClient and Resolve both run the same
 * CheckValidity. Resolve checks again against the mutable state and calls
 * InventoryDBHelper.ShareLoot only if that check passes. If it fails, nothing changes. Pack writes
 * both handles as inline structs in a two-field table, and the nested struct's properties read
 * them back by vtable slot.
 */
namespace LansaLix.Ares {

using FlatBuffers;
using LansaLix.Logging;

public class WorldCommandShareLoot : WorldCommand
{
	/// <summary>
	/// Starts as InvalidEntity so a command from the parameterless constructor, which UnPack uses,
	/// has no usable owner until UnPackTo assigns one.
	/// </summary>
	private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
	private EntityHandle lootEntHandleToShare = EntityHandle.InvalidEntity;

	public WorldCommandShareLoot()
	{
	}

	/// <summary>
	/// This constructor is for building a command directly. Deserialization goes through the
	/// parameterless constructor and UnPackTo instead, so these assertions do not run on that path.
	/// </summary>
	public WorldCommandShareLoot(EntityHandle setUnitEntHandle, EntityHandle setLootEntHandle)
	{
		Log.Assert(LogGroups.Gameplay, setUnitEntHandle.IsValid, "Expected setUnitEntHandle to be valid");
		Log.Assert(LogGroups.Gameplay, setLootEntHandle.IsValid, "Expected setLootEntHandle to be valid");
		ownerEntHandle = setUnitEntHandle;
		lootEntHandleToShare = setLootEntHandle;
	}

	public override FbWorldCommandType GetFbType()
	{
		return FbWorldCommandType.FbWorldCommandShareLoot;
	}

	public override bool CanBeSentFromClient()
	{
		return true;
	}

	/// <summary>
	/// The owner handle is what the command reports as the only player allowed to send it.
	/// </summary>
	public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
	{
		return ownerEntHandle;
	}

	public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		return CheckValidity(worldStateRo, assetLibrary);
	}

	/// <summary>
	/// There are two checks in order: the sharing rules in InventoryDBHelper.CanShareLoot, then
	/// whether the loot's item data id resolves to an ILootable asset. Only the second failure is
	/// logged here.
	/// </summary>
	private bool CheckValidity(WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		LootDB.IReadonly lootDBRo = worldStateRo.GetLootDBRo();
		if (!InventoryDBHelper.CanShareLoot(ownerEntHandle, lootEntHandleToShare, lootDBRo))
		{
			return false;
		}
		string itemDataId = lootDBRo.GetItemDataId(lootEntHandleToShare, false);
		if (!assetLibrary.TryGetData<SharedSOs.ILootable>(itemDataId, out var _, false))
		{
			Log.Warning(LogGroups.Gameplay, $"WorldCommandShareLoot: loot not found for LootEntHandleToShare [DDI] {lootEntHandleToShare}");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Validity is evaluated again on the writable state rather than relying on the earlier
	/// read-only check. A failed check returns silently with no world changes.
	/// </summary>
	public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	{
		if (CheckValidity(worldState, assetLibrary))
		{
			InventoryDBHelper.ShareLoot(ownerEntHandle, lootEntHandleToShare, worldEngine, worldState, assetLibrary, worldStateChanges);
		}
	}

	public override string ToString()
	{
		return string.Format("{0}-OwnerEntHandle:{1}-lootEntHandleToShare:{2}", "WorldCommandShareLoot", ownerEntHandle, lootEntHandleToShare);
	}

	/// <summary>
	/// A view over a ByteBuffer: __p records where the table starts, and each property finds its
	/// field through the table's vtable.
	/// </summary>
	public struct FbWorldCommandShareLoot : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer => __p.bb;

		public static void ValidateVersion()
		{
			FlatBufferConstants.FLATBUFFERS_1_12_0();
		}

		public static FbWorldCommandShareLoot GetRootAsFbWorldCommandShareLoot(ByteBuffer _bb)
		{
			return GetRootAsFbWorldCommandShareLoot(_bb, default(FbWorldCommandShareLoot));
		}

		public static FbWorldCommandShareLoot GetRootAsFbWorldCommandShareLoot(ByteBuffer _bb, FbWorldCommandShareLoot obj)
		{
			// The buffer's first int is an offset relative to Position. For example, Position 8
			// with a stored value of 12 puts the table at 20.
			return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
		}

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Table(_i, _bb);
		}

		public FbWorldCommandShareLoot __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public EntityHandle.FbEntityHandle? OwnerEntHandle
		{
			get
			{
				// Vtable slot 4 is field 0 and slot 6 is field 1. An offset of 0 means the field
				// was never written, so the getter returns null. Otherwise the struct is read
				// inline at the table start plus that offset.
				int offset = __p.__offset(4);
				if (offset == 0)
				{
					return null;
				}
				EntityHandle.FbEntityHandle value = default(EntityHandle.FbEntityHandle);
				return value.__assign(offset + __p.bb_pos, __p.bb);
			}
		}

		public EntityHandle.FbEntityHandle? LootEntHandleToShare
		{
			get
			{
				int offset = __p.__offset(6);
				if (offset == 0)
				{
					return null;
				}
				EntityHandle.FbEntityHandle value = default(EntityHandle.FbEntityHandle);
				return value.__assign(offset + __p.bb_pos, __p.bb);
			}
		}

		public static void StartFbWorldCommandShareLoot(FlatBufferBuilder builder)
		{
			// Opens a table with two field slots. Both Add calls must come between this call and
			// EndFbWorldCommandShareLoot.
			builder.StartTable(2);
		}

		public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset)
		{
			builder.AddStruct(0, ownerEntHandleOffset.Value, 0);
		}

		public static void AddLootEntHandleToShare(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> lootEntHandleToShareOffset)
		{
			builder.AddStruct(1, lootEntHandleToShareOffset.Value, 0);
		}

		public static Offset<FbWorldCommandShareLoot> EndFbWorldCommandShareLoot(FlatBufferBuilder builder)
		{
			return new Offset<FbWorldCommandShareLoot>(builder.EndTable());
		}

		public WorldCommandShareLoot UnPack()
		{
			WorldCommandShareLoot worldCommandShareLoot = new WorldCommandShareLoot();
			return UnPackTo(worldCommandShareLoot);
		}

		public WorldCommandShareLoot UnPackTo(WorldCommandShareLoot _o)
		{
			// An absent field becomes default(EntityHandle). A present field is unpacked from its
			// inline struct.
			_o.ownerEntHandle = ((!OwnerEntHandle.HasValue) ? default(EntityHandle) : OwnerEntHandle.Value.UnPack());
			_o.lootEntHandleToShare = ((!LootEntHandleToShare.HasValue) ? default(EntityHandle) : LootEntHandleToShare.Value.UnPack());
			return _o;
		}

		/// <summary>
		/// A null command yields the default offset. Each handle struct is packed immediately
		/// before its Add call, because an inline struct must be the last thing written when it is
		/// added to the open table.
		/// </summary>
		public static Offset<FbWorldCommandShareLoot> Pack(FlatBufferBuilder builder, WorldCommandShareLoot _o, IFlatBufferContext context)
		{
			if (_o == null)
			{
				return default(Offset<FbWorldCommandShareLoot>);
			}
			StartFbWorldCommandShareLoot(builder);
			AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.ownerEntHandle, context));
			AddLootEntHandleToShare(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.lootEntHandleToShare, context));
			return EndFbWorldCommandShareLoot(builder);
		}
	}
}
}
