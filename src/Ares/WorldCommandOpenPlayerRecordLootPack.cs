/*
 * Defines a world command that a player's client may send to open a player-record loot pack held
 * in one of that player's inventory slots, plus the FlatBuffers table that carries it. Resolve
 * first finds the item entity in the slot, then reads its pack data id and the matching
 * PlayerRecordLootPackData. It then removes one stack from the slot and hands the data to
 * PlayerRecordLootPackHelper. The nested struct packs the two handles into a two-field table and
 * unpacks them into a fresh command. The handles are the only state, set by the constructor or by
 * UnPackTo.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
	/// <summary>
	/// Scheduled by Player action.
	/// Consumes 1 PlayerRecord LootPack and opens it, generating item(s) into player inventory.
	/// </summary>
	public class WorldCommandOpenPlayerRecordLootPack : WorldCommand
	{
		/// <summary>
		/// Unit that owns the inventory. It is also the only player whose client may send this
		/// command. It stays InvalidEntity after the parameterless constructor until UnPackTo fills
		/// it.
		/// </summary>
		EntityHandle ownerUnitHandle = EntityHandle.InvalidEntity;
		/// <summary>
		/// Slot inside the owner's inventory that holds the loot pack.
		/// </summary>
		Handle<Inventory> inventoryHandle = Handle<Inventory>.Invalid;

        //# Constructors #//
        public WorldCommandOpenPlayerRecordLootPack() 
		{
			
		}

        /// <summary>
        /// Used on the sending side. Log.Assert checks both handles for validity before they are
        /// stored.
        /// </summary>
        public WorldCommandOpenPlayerRecordLootPack(EntityHandle setOwnerUnitHandle, Handle<Inventory> setInventoryHandle)
		{
			Log.Assert( LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setOwnerUnitHandle to be valid" );
			Log.Assert( LogGroups.Gameplay, setInventoryHandle.IsValid, "Expected setInventoryHandle to be valid" );
			ownerUnitHandle = setOwnerUnitHandle;
			inventoryHandle = setInventoryHandle;
		}

		public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandOpenPlayerRecordLootPack;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return ownerUnitHandle;
        }

        /// <summary>
        /// Accepts every command. Resolve does its own checks and returns without changes when the
        /// slot has no item or the pack data is missing.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var inventoryDB = worldState.GetInventoryDB();
			PlayerRecordLootPackDB playerRecordLootPackDB = worldState.GetPlayerRecordLootPackDB();
			var gameData = assetLibrary.GetOrLoadGlobalGameData();
			// An invalid handle means the slot has no item entity for this owner, so nothing is
			// consumed.
			var inventorytItemEntHandle = inventoryDB.GetItemEntityHandle( ownerUnitHandle, inventoryHandle );
			if ( inventorytItemEntHandle.IsInvalid )
			{
				return;
			}

			string lootPackDataId = playerRecordLootPackDB.GetItemDataId( inventorytItemEntHandle );

			// The lookup fails when no PlayerRecordLootPackData is registered under this id.
			// Returning here keeps the item in the slot.
			if ( !assetLibrary.TryGetData<PlayerRecordLootPackData>( lootPackDataId, out var lootPackData ) )
			{
				return;
			}

			// This runs only after both lookups succeed and before the pack is applied. The owner
			// therefore loses a stack only on the path that also opens the pack.
			InventoryDBHelper.RemoveOneStackFromSlot( ownerUnitHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges );

			PlayerRecordLootPackHelper.ApplyPlayerRecordLootPack( ownerUnitHandle, lootPackData, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public struct FbWorldCommandOpenPlayerRecordLootPack : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }

			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandOpenPlayerRecordLootPack GetRootAsFbWorldCommandOpenPlayerRecordLootPack(ByteBuffer _bb) { return GetRootAsFbWorldCommandOpenPlayerRecordLootPack(_bb, new FbWorldCommandOpenPlayerRecordLootPack()); }
			/// <summary>
			/// The buffer starts with a 32-bit offset to the root table, relative to the current
			/// position. Adding Position turns it into an absolute index.
			/// </summary>
			public static FbWorldCommandOpenPlayerRecordLootPack GetRootAsFbWorldCommandOpenPlayerRecordLootPack(ByteBuffer _bb, FbWorldCommandOpenPlayerRecordLootPack obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandOpenPlayerRecordLootPack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? OwnerUnitHandle
			{
				get
				{
					// Vtable offset 4 is field 0. __offset returns 0 when the field was never
					// written, and that maps to null.
					int o = __p.__offset(4);
					if (o == 0)
					{
						return null;
					}
					return new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb);
				}
			}

			public FbHandleInven? InventoryHandle
			{
				get
				{
					int o = __p.__offset(6);
					if (o == 0)
					{
						return null;
					}
					return new FbHandleInven().__assign(o + __p.bb_pos, __p.bb);
				}
			}

			public static void StartFbWorldCommandOpenPlayerRecordLootPack(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddOwnerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerUnitHandleOffset) { builder.AddStruct(0, ownerUnitHandleOffset.Value, 0); }
			public static void AddInventoryHandle(FlatBufferBuilder builder, Offset<FbHandleInven> inventoryHandleOffset) { builder.AddStruct(1, inventoryHandleOffset.Value, 0); }
			public static Offset<FbWorldCommandOpenPlayerRecordLootPack> EndFbWorldCommandOpenPlayerRecordLootPack(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbWorldCommandOpenPlayerRecordLootPack>(o);
			}

			public WorldCommandOpenPlayerRecordLootPack UnPack()
			{
				var _o = new WorldCommandOpenPlayerRecordLootPack();
				return UnPackTo(_o);
			}

			public WorldCommandOpenPlayerRecordLootPack UnPackTo(WorldCommandOpenPlayerRecordLootPack _o)
			{
				// An absent field yields default(EntityHandle), not the InvalidEntity value from
				// the field initializer.
				_o.ownerUnitHandle = OwnerUnitHandle.HasValue ? OwnerUnitHandle.Value.UnPack() : default(EntityHandle);
				_o.inventoryHandle = (Handle<Inventory>)(InventoryHandle.HasValue ? InventoryHandle.Value.UnPack() : null);
				return _o;
			}

			/// <summary>
			/// The struct Pack calls run as arguments between StartTable and EndTable, so each
			/// struct is written inline into the open table. A null command returns the default
			/// offset and writes nothing.
			/// </summary>
			public static Offset<FbWorldCommandOpenPlayerRecordLootPack> Pack(FlatBufferBuilder builder, WorldCommandOpenPlayerRecordLootPack _o, IFlatBufferContext context)
			{
				if (_o == null)
				{
					return default(Offset<FbWorldCommandOpenPlayerRecordLootPack>);
				}
				StartFbWorldCommandOpenPlayerRecordLootPack(builder);
				AddOwnerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.ownerUnitHandle, context));
				AddInventoryHandle(builder, FbHandleInven.Pack(builder, (FbHandleInvenT)_o.inventoryHandle, context));
				return EndFbWorldCommandOpenPlayerRecordLootPack(builder);
			}
		}
	}
}
