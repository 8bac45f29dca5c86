/*
 * Defines a world command that a client can send to swap two inventory slots belonging to one
 * owner entity, along with its three-field serialized table. CheckValidity confirms the owner
 * exists and resolves each inventory handle to an InventoryLocation for that owner. It then defers
 * to InventoryDBHelper.CanSwapInventorySlots, passing the locations out. IsValidCommandFromClient
 * discards those locations. Resolve runs the check again on the writable state and passes the
 * freshly resolved locations to SwapInventorySlots, so the swap uses locations from resolve time.
 * Failed checks are reported through Log.MaliciousBytesError.
 */
namespace LansaLix.Ares {

using FlatBuffers;
using LansaLix.Logging;

public class WorldCommandSwapInventorySlots : WorldCommand
{
	private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
	/// <summary>
	/// Source and target start as Invalid and stay that way on a parameterless construction until
	/// UnPackTo assigns them.
	/// </summary>
	private LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory> inventoryHandleSource = LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory>.Invalid;
	private LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory> inventoryHandleTarget = LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory>.Invalid;

	public WorldCommandSwapInventorySlots()
	{
	}

	public WorldCommandSwapInventorySlots(EntityHandle setUnitEntHandle, WorldHandle.Handle<WorldHandle.Inventory> setInventoryHandleSource, WorldHandle.Handle<WorldHandle.Inventory> setInventoryHandleTarget)
	{
		Log.Assert(LogGroups.Gameplay, setUnitEntHandle.IsValid);
		Log.Assert(LogGroups.Gameplay, setInventoryHandleSource.IsValid);
		Log.Assert(LogGroups.Gameplay, setInventoryHandleTarget.IsValid);
		ownerEntHandle = setUnitEntHandle;
		inventoryHandleSource = setInventoryHandleSource;
		inventoryHandleTarget = setInventoryHandleTarget;
	}

	public override FbWorldCommandType GetFbType()
	{
		return FbWorldCommandType.FbWorldCommandSwapInventorySlots;
	}

	public override bool CanBeSentFromClient()
	{
		return true;
	}

	/// <summary>
	/// The owner handle is the only player this command reports as allowed to send it.
	/// </summary>
	public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
	{
		return ownerEntHandle;
	}

	public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
	{
		return CheckValidity(worldStateRo, assetLibrary, out var _, out var _);
	}

	/// <summary>
	/// Both outs are set to None first so that every early return leaves them defined. The checks
	/// run in order: the owner exists, the source resolves, the target resolves, then the helper's
	/// rules. For example, if the owner exists and the source resolves but the target does not, the
	/// method returns false with locationSource set and locationTarget holding the invalid lookup
	/// result.
	/// </summary>
	private bool CheckValidity(WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary, out InventoryLocation locationSource, out InventoryLocation locationTarget)
	{
		EntityDB.IReadonly entityDBRo = worldStateRo.GetEntityDBRo();
		InventoryDB.IReadonly inventoryDBRo = worldStateRo.GetInventoryDBRo();
		locationSource = (locationTarget = InventoryLocation.None);
		if (!entityDBRo.GetHasEntity(ownerEntHandle))
		{
			Log.MaliciousBytesError(LogType.Error, $"{"EntityDB"} does not have ownerEntHandle [DDI] {ownerEntHandle}");
			return false;
		}
		// The location is looked up by owner and handle together, so a handle is resolved only
		// within that owner's inventory.
		locationSource = inventoryDBRo.GetInventoryLocation(ownerEntHandle, inventoryHandleSource);
		if (!locationSource.IsIndexValid())
		{
			Log.MaliciousBytesError(LogType.Error, $"Invalid location for inventory handle [DDI] {inventoryHandleSource} for owner {ownerEntHandle}");
			return false;
		}
		locationTarget = inventoryDBRo.GetInventoryLocation(ownerEntHandle, inventoryHandleTarget);
		if (!locationTarget.IsIndexValid())
		{
			Log.MaliciousBytesError(LogType.Error, $"Invalid location for inventory handle [DDI] {inventoryHandleTarget} for owner {ownerEntHandle}");
			return false;
		}
		// Both handles and both resolved locations go to the helper, which makes the final swap
		// decision.
		return InventoryDBHelper.CanSwapInventorySlots(ownerEntHandle, locationSource, inventoryHandleSource, locationTarget, inventoryHandleTarget, worldStateRo, assetLibrary);
	}

	/// <summary>
	/// Locations are recomputed here instead of reusing the ones from client validation. The swap
	/// happens only if this fresh check passes.
	/// </summary>
	public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	{
		if (CheckValidity(worldState, assetLibrary, out var locationSource, out var locationTarget))
		{
			InventoryDBHelper.SwapInventorySlots(ownerEntHandle, locationSource, inventoryHandleSource, locationTarget, inventoryHandleTarget, worldEngine, worldState, assetLibrary, worldStateChanges);
		}
	}

	/// <summary>
	/// A view over a ByteBuffer with three inline struct fields at vtable slots 4, 6 and 8, which
	/// hold fields 0, 1 and 2.
	/// </summary>
	public struct FbWorldCommandSwapInventorySlots : IFlatbufferObject
	{
		private Table __p;

		public ByteBuffer ByteBuffer => __p.bb;

		public static void ValidateVersion()
		{
			FlatBufferConstants.FLATBUFFERS_1_12_0();
		}

		public static FbWorldCommandSwapInventorySlots GetRootAsFbWorldCommandSwapInventorySlots(ByteBuffer _bb)
		{
			return GetRootAsFbWorldCommandSwapInventorySlots(_bb, default(FbWorldCommandSwapInventorySlots));
		}

		public static FbWorldCommandSwapInventorySlots GetRootAsFbWorldCommandSwapInventorySlots(ByteBuffer _bb, FbWorldCommandSwapInventorySlots obj)
		{
			// The buffer's first int is an offset relative to Position, so adding Position gives
			// the absolute start of the root table.
			return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
		}

		public void __init(int _i, ByteBuffer _bb)
		{
			__p = new Table(_i, _bb);
		}

		public FbWorldCommandSwapInventorySlots __assign(int _i, ByteBuffer _bb)
		{
			__init(_i, _bb);
			return this;
		}

		public EntityHandle.FbEntityHandle? OwnerEntHandle
		{
			get
			{
				int offset = __p.__offset(4);
				if (offset == 0)
				{
					return null;
				}
				EntityHandle.FbEntityHandle value = default(EntityHandle.FbEntityHandle);
				return value.__assign(offset + __p.bb_pos, __p.bb);
			}
		}

		/// <summary>
		/// An offset of 0 means the source handle was never written, so the getter returns null.
		/// Otherwise the struct sits at the table start plus the offset.
		/// </summary>
		public FbHandleInven? InventoryHandleSource
		{
			get
			{
				int offset = __p.__offset(6);
				if (offset == 0)
				{
					return null;
				}
				FbHandleInven value = default(FbHandleInven);
				return value.__assign(offset + __p.bb_pos, __p.bb);
			}
		}

		public FbHandleInven? InventoryHandleTarget
		{
			get
			{
				int offset = __p.__offset(8);
				if (offset == 0)
				{
					return null;
				}
				FbHandleInven value = default(FbHandleInven);
				return value.__assign(offset + __p.bb_pos, __p.bb);
			}
		}

		public static void StartFbWorldCommandSwapInventorySlots(FlatBufferBuilder builder)
		{
			// Opens a table with three field slots. The owner, source and target must be added
			// before EndFbWorldCommandSwapInventorySlots.
			builder.StartTable(3);
		}

		public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset)
		{
			builder.AddStruct(0, ownerEntHandleOffset.Value, 0);
		}

		public static void AddInventoryHandleSource(FlatBufferBuilder builder, Offset<FbHandleInven> inventoryHandleSourceOffset)
		{
			builder.AddStruct(1, inventoryHandleSourceOffset.Value, 0);
		}

		public static void AddInventoryHandleTarget(FlatBufferBuilder builder, Offset<FbHandleInven> inventoryHandleTargetOffset)
		{
			// Field index 2 matches vtable slot 8, which InventoryHandleTarget reads.
			builder.AddStruct(2, inventoryHandleTargetOffset.Value, 0);
		}

		public static Offset<FbWorldCommandSwapInventorySlots> EndFbWorldCommandSwapInventorySlots(FlatBufferBuilder builder)
		{
			return new Offset<FbWorldCommandSwapInventorySlots>(builder.EndTable());
		}

		public WorldCommandSwapInventorySlots UnPack()
		{
			WorldCommandSwapInventorySlots worldCommandSwapInventorySlots = new WorldCommandSwapInventorySlots();
			return UnPackTo(worldCommandSwapInventorySlots);
		}

		public WorldCommandSwapInventorySlots UnPackTo(WorldCommandSwapInventorySlots _o)
		{
			_o.ownerEntHandle = ((!OwnerEntHandle.HasValue) ? default(EntityHandle) : OwnerEntHandle.Value.UnPack());
			// The inventory handles are unpacked through a null-conditional call and an explicit
			// cast to the handle type, rather than the HasValue branch used for the owner.
			_o.inventoryHandleSource = (WorldHandle.Handle<WorldHandle.Inventory>)InventoryHandleSource?.UnPack();
			_o.inventoryHandleTarget = (WorldHandle.Handle<WorldHandle.Inventory>)InventoryHandleTarget?.UnPack();
			return _o;
		}

		public static Offset<FbWorldCommandSwapInventorySlots> Pack(FlatBufferBuilder builder, WorldCommandSwapInventorySlots _o, IFlatBufferContext context)
		{
			// A null command yields the default offset and writes no table.
			if (_o == null)
			{
				return default(Offset<FbWorldCommandSwapInventorySlots>);
			}
			StartFbWorldCommandSwapInventorySlots(builder);
			AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.ownerEntHandle, context));
			// Each handle is cast to FbHandleInvenT for packing. Its struct is written immediately
			// before its Add call because inline structs must directly precede their slot.
			AddInventoryHandleSource(builder, FbHandleInven.Pack(builder, (FbHandleInvenT)_o.inventoryHandleSource, context));
			AddInventoryHandleTarget(builder, FbHandleInven.Pack(builder, (FbHandleInvenT)_o.inventoryHandleTarget, context));
			return EndFbWorldCommandSwapInventorySlots(builder);
		}
	}
}
}
