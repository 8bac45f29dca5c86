/*
 * Maps each entity type to the component types it may carry. From that table it also derives the
 * single component that holds the entity's item data. An unknown entity type raises an assert and
 * falls back to None, whose component list is empty and whose item-data type is null. The
 * item-data map is built on the first request by scanning each type's list in order.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public static class EntityTypeExtensions
	{
		/// <summary>
		/// The order inside each array matters: CreateItemDataComponents takes the first type that
		/// implements IHasItemData.
		/// </summary>
		private static Dictionary<EntityType, IReadOnlyList<Type>> possibleComponents = new Dictionary<EntityType, IReadOnlyList<Type>>
		{
			{
				EntityType.None,
				Array.Empty<Type>()
			},
			{
				EntityType.Unit,
				new Type[8]
				{
					typeof(ScriptableObjectDB),
					typeof(UnitCombatDB),
					typeof(WorldBoardDB),
					typeof(InventoryDB),
					typeof(UnitResourceDB),
					typeof(StatusEffectDB),
					typeof(AbilityDB),
					typeof(AIActionCooldownDB)
				}
			},
			{
				EntityType.Decoration,
				new Type[3]
				{
					typeof(ScriptableObjectDB),
					typeof(WorldBoardDB),
					typeof(DecorationDB)
				}
			},
			{
				EntityType.Interactable,
				new Type[3]
				{
					typeof(ScriptableObjectDB),
					typeof(WorldBoardDB),
					typeof(InteractableDB)
				}
			},
			{
				EntityType.Loot,
				new Type[2]
				{
					typeof(WorldBoardDB),
					typeof(LootDB)
				}
			},
			{
				EntityType.CombatZone,
				new Type[2]
				{
					typeof(WorldBoardDB),
					typeof(CombatZoneDB)
				}
			},
			{
				EntityType.Equipment,
				new Type[1] { typeof(EquipmentDB) }
			},
			{
				EntityType.PlainItem,
				new Type[1] { typeof(PlainItemDB) }
			},
			{
				EntityType.QuestRewardLootPack,
				new Type[1] { typeof(QuestRewardLootPackDB) }
			},
			{
				EntityType.PlayerRecordLootPack,
				new Type[1] { typeof(PlayerRecordLootPackDB) }
			},
			{
				EntityType.WorldGeneration,
				new Type[1] { typeof(WorldGenerationDB) }
			}
		};

		/// <summary>
		/// Stays null until GetItemDataComponentType first runs. After that it holds one entry for
		/// each key of possibleComponents.
		/// </summary>
		private static Dictionary<EntityType, Type> itemDataComponent;

		private static EntityType ValidateType(EntityType entityType)
		{
			bool isKnownType = possibleComponents.ContainsKey(entityType);
			Log.Assert(LogGroups.Engine, isKnownType, entityType.ToString());
			if (!isKnownType)
			{
				return EntityType.None;
			}
			return entityType;
		}

		/// <summary>
		/// Entity types that have no IHasItemData component, such as None with its empty array, get
		/// a null value instead of being left out. Because every key is added, the lookup in
		/// GetItemDataComponentType never misses.
		/// </summary>
		private static Dictionary<EntityType, Type> CreateItemDataComponents()
		{
			Type hasItemDataType = typeof(IWorldStateSystem.IHasItemData);
			Dictionary<EntityType, Type> itemDataComponents = new Dictionary<EntityType, Type>();
			foreach (KeyValuePair<EntityType, IReadOnlyList<Type>> possibleComponent in possibleComponents)
			{
				Type itemDataComponentType = null;
				foreach (Type componentType in possibleComponent.Value)
				{
					if (hasItemDataType.IsAssignableFrom(componentType))
					{
						itemDataComponentType = componentType;
						break;
					}
				}
				itemDataComponents.Add(possibleComponent.Key, itemDataComponentType);
			}
			return itemDataComponents;
		}

		public static IReadOnlyList<Type> GetPossibleComponents(this EntityType entityType)
		{
			EntityType key = ValidateType(entityType);
			// ValidateType only returns keys that exist in the table, so this indexer does not
			// throw.
			return possibleComponents[key];
		}

		public static Type GetItemDataComponentType(this EntityType entityType)
		{
			// The map is built on the first call and reused on later calls.
			itemDataComponent = itemDataComponent ?? CreateItemDataComponents();
			EntityType key = ValidateType(entityType);
			return itemDataComponent[key];
		}
	}
}
