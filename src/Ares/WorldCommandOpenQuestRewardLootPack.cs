/*
 * Defines a client-sendable world command that opens a quest-reward loot pack in a player's
 * inventory slot and rolls loot for that player, plus its FlatBuffers table. Resolve reads the
 * slot's item entity, its data id and its stored loot level, then finds the
 * QuestRewardLootPackData. It removes one stack from the slot and wraps the pack's single
 * loot-list/filter pair in a pooled list. GenerateLootForLootLists builds filter parameters for
 * each pair through ConstructFilterParams and picks at most one item per pair with the world RNG.
 * GenerateLoot adds the picked item to the player's inventory only if it passes the class and
 * player-record filters.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	/// <summary>
	/// Scheduled by Player action.
	/// Consumes 1 Quest Reward LootPack and opens it, generating item(s) into player inventory.
	/// </summary>
	public class WorldCommandOpenQuestRewardLootPack : WorldCommand
	{
		/// <summary>
		/// Player entity that owns the inventory and receives the loot. It is also the only player
		/// whose client may send this command.
		/// </summary>
		EntityHandle entityHandle = EntityHandle.InvalidEntity;
		Handle<Inventory> inventoryHandle = Handle<Inventory>.Invalid;

        //# Constructors #//
        public WorldCommandOpenQuestRewardLootPack() 
		{
			
		}

        public WorldCommandOpenQuestRewardLootPack(EntityHandle setEntHandle, Handle<Inventory> setInventoryHandle)
		{
			Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid" );
			Log.Assert( LogGroups.Gameplay, setInventoryHandle.IsValid, "Expected setInventoryHandle to be valid" );
			entityHandle = setEntHandle;
			inventoryHandle = setInventoryHandle;
		}

		public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandOpenQuestRewardLootPack;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityHandle;
        }

        /// <summary>
        /// Accepts every command. Resolve returns early without changes when the slot is empty or
        /// the data id has no QuestRewardLootPackData.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var inventoryDB = worldState.GetInventoryDB();
			QuestRewardLootPackDB questRewardLootPackDB = worldState.GetQuestRewardLootPackDB();
			var inventorytItemEntHandle = inventoryDB.GetItemEntityHandle( entityHandle, inventoryHandle );
			if ( inventorytItemEntHandle.IsInvalid )
			{
				return;
			}

			string lootPackDataId = questRewardLootPackDB.GetItemDataId( inventorytItemEntHandle );
			// Loot level stored on the pack item. It becomes both the challenge rating used for
			// the pick and the level of the created item.
			int lootLevel = questRewardLootPackDB.GetItemLootLevel( inventorytItemEntHandle );

			if ( !assetLibrary.TryGetData<QuestRewardLootPackData>( lootPackDataId, out var lootPackData ) )
			{
				return;
			}

			// This runs only after both lookups succeed. A failed pick or a filter rejection later
			// on still leaves the stack removed.
			InventoryDBHelper.RemoveOneStackFromSlot( entityHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges );

			// The pooled list wrapper is disposed when Resolve returns, after loot generation has
			// finished reading the list.
			using var lootListPoolObj = GenericPools.GetList<LootListFilterPair>(out List<LootListFilterPair> lootLists );
			// Only one pair is added, so each opening generates at most one item.
			lootLists.Add(lootPackData.GetLootListFilterPair());
			GenerateLootForLootLists(lootLists, entityHandle, lootLevel, worldEngine, worldState, worldStateChanges, assetLibrary);
		}

		/// <summary>
		/// Each pair gets its own filter parameters and then a single pick. A pair whose pick fails
		/// adds nothing, and the loop moves on.
		/// </summary>
		static void GenerateLootForLootLists(List<LootListFilterPair> lootLists, EntityHandle lootForUnitEntHandle, int lootLevel, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			var lootDB = worldState.GetLootDB();
			// For every pair, the rarity roll in ConstructFilterParams and then the pick in
			// TryPickLootData draw from this same world RNG, in that order.
			RNG rng = worldState.GetRNG();

			foreach (var lootListPair in lootLists)
			{
				var lootListFilterParams = ConstructFilterParams(lootForUnitEntHandle, worldEngine, worldState, assetLibrary, lootLevel, lootListPair.LootFilter, rng);

				if (LootHelper.TryPickLootData(lootListPair.LootList, lootListFilterParams, out IItemable lootItemData, rng))
				{
					GenerateLoot(lootForUnitEntHandle, lootItemData, lootLevel, worldEngine, worldState, worldStateChanges, assetLibrary);
				}
			}
		}

		static LootListFilterParams ConstructFilterParams(EntityHandle lootForUnitEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, int lootLevel, LootFilterType lootFilter, RNG rng)
		{
			var characterClassDBRo = worldState.GetCharacterClassDBRo();
			var worldGenDBRo = worldState.GetWorldGenerationDBRo();
			var statusEffectDBRo = worldState.GetStatusEffectDBRo();
			var gameData = assetLibrary.GetOrLoadGlobalGameData();

			var charClassType = CharacterClassDBHelper.GetCharacterClassType(lootForUnitEntHandle, characterClassDBRo, assetLibrary);
			var lootFilterData = WorldGenerationHelper.GetLootFilterDataForCurrentStage(worldGenDBRo, assetLibrary);

			// Luck is fixed at 0 for these rolls.
			int luck = 0;
			var rarity = RarityType.None;
			var flattenDraftAndItemSpawnRarityStatusEffectDataId = gameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId;
			// When the unit carries the status effect named by
			// FlattenDraftAndItemSpawnRarityStatusEffectDataId, no rarity is rolled and the filter
			// keeps RarityType.None.
			var unitHasFlattenEffect = statusEffectDBRo.TryFindStatusEffectInstanceHandle(lootForUnitEntHandle, flattenDraftAndItemSpawnRarityStatusEffectDataId, out _);
			if (!unitHasFlattenEffect)
			{
				// With LootFilterType.None no rarity is rolled and the RNG is not drawn here. For
				// example, filter None gives rarity None and an empty slot list.
				if (lootFilter != LootFilterType.None)
				{
					rarity = LootFilterHelper.PickRarityForFiltering(lootFilter, lootFilterData, luck, rng, true);
				}
			}

			// The default is a fresh empty list. A filtered pack instead uses the current stage's
			// SlotFilter list itself, not a copy.
			var slots = new List<EquipmentType>();
			if(lootFilter != LootFilterType.None ) {
				slots = lootFilterData.SlotFilter;
			}

			// The engine is passed as its read-only view, and challengeRating takes the pack's
			// loot level.
			var lootListFilterParams = new LootListFilterParams
			{
				playerEntityHandle = lootForUnitEntHandle,
				characterClass = charClassType,
				rarity = rarity,
				slots = slots,
				challengeRating = lootLevel,
				worldEngineRo = worldEngineRo,
				worldStateRo = worldState,
				assetLibrary = assetLibrary,
			};
			return lootListFilterParams;
		}

		static void GenerateLoot(EntityHandle lootForUnitEntHandle, IItemable item, int lootLevel, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			var characterClassDBRo = worldState.GetCharacterClassDBRo();

			// An item that fails the class check against this player's character class is dropped
			// without creating anything.
			bool doesFail = LootFilterHelper.DoesLootFailClassFilterCheckOnClass( lootForUnitEntHandle, item, characterClassDBRo, assetLibrary );
			if ( doesFail )
			{
				return;
			}
			
			// The second filter is checked against the same player. Either failure returns before
			// any item is created.
			bool failsPlayerRecordFilter = LootFilterHelper.DoesLootFailPlayerRecordFilter( lootForUnitEntHandle, item, worldEngine, worldState, assetLibrary );
			if ( failsPlayerRecordFilter )
			{
				return;
			}			
			
			int count = 1;
			// Exactly one item of the picked Guid is created, at the pack's loot level.
			InventoryDBHelper.CreateItemAndAddToInventory( lootForUnitEntHandle, EntityHandle.InvalidEntity, item.Guid, count, lootLevel, worldEngine, worldState, assetLibrary, worldStateChanges );
		}

		public struct FbWorldCommandOpenQuestRewardLootPack : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }

			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandOpenQuestRewardLootPack GetRootAsFbWorldCommandOpenQuestRewardLootPack(ByteBuffer _bb) { return GetRootAsFbWorldCommandOpenQuestRewardLootPack(_bb, new FbWorldCommandOpenQuestRewardLootPack()); }
			public static FbWorldCommandOpenQuestRewardLootPack GetRootAsFbWorldCommandOpenQuestRewardLootPack(ByteBuffer _bb, FbWorldCommandOpenQuestRewardLootPack obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandOpenQuestRewardLootPack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle
			{
				get
				{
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

			public static void StartFbWorldCommandOpenQuestRewardLootPack(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddInventoryHandle(FlatBufferBuilder builder, Offset<FbHandleInven> inventoryHandleOffset) { builder.AddStruct(1, inventoryHandleOffset.Value, 0); }
			public static Offset<FbWorldCommandOpenQuestRewardLootPack> EndFbWorldCommandOpenQuestRewardLootPack(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbWorldCommandOpenQuestRewardLootPack>(o);
			}

			public WorldCommandOpenQuestRewardLootPack UnPack()
			{
				var _o = new WorldCommandOpenQuestRewardLootPack();
				return UnPackTo(_o);
			}

			public WorldCommandOpenQuestRewardLootPack UnPackTo(WorldCommandOpenQuestRewardLootPack _o)
			{
				// A missing field gives default(EntityHandle) rather than InvalidEntity.
				_o.entityHandle = EntityHandle.HasValue ? EntityHandle.Value.UnPack() : default(EntityHandle);
				_o.inventoryHandle = (Handle<Inventory>)(InventoryHandle.HasValue ? InventoryHandle.Value.UnPack() : null);
				return _o;
			}

			public static Offset<FbWorldCommandOpenQuestRewardLootPack> Pack(FlatBufferBuilder builder, WorldCommandOpenQuestRewardLootPack _o, IFlatBufferContext context)
			{
				if (_o == null)
				{
					return default(Offset<FbWorldCommandOpenQuestRewardLootPack>);
				}
				StartFbWorldCommandOpenQuestRewardLootPack(builder);
				// The name is fully qualified because, inside this struct, EntityHandle refers to
				// the accessor property. The struct is packed inline within the open table.
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
				AddInventoryHandle(builder, FbHandleInven.Pack(builder, (FbHandleInvenT)_o.inventoryHandle, context));
				return EndFbWorldCommandOpenQuestRewardLootPack(builder);
			}
		}
	}
}
