/*
 * Orders entities for mouse interaction by a priority score, lowest first.
 * SortEntityMouseInteractionPriority works as a comparison: it scores both handles with
 * GetInteractionPriorityScore, which maps the entity type, and for pickups their pickup priority,
 * to an integer, then breaks ties by raw handle value.
 */
namespace LansaLix.Ares {
	using System;

	public static class SelectionHelper
	{
		/// <summary>
		/// Ties on score fall back to the handle value, so two distinct handles never compare equal
		/// and the order is the same on every call.
		/// </summary>
		public static int SortEntityMouseInteractionPriority(EntityDB.IReadonly entityDbRo, PickupDB.IReadonly pickupDbRo, EntityHandle lhs, EntityHandle rhs)
		{
			var lhsInteractionPriorityScore = GetInteractionPriorityScore(lhs, entityDbRo, pickupDbRo);
			var rhsInteractionPriorityScore = GetInteractionPriorityScore(rhs, entityDbRo, pickupDbRo);

			if (lhsInteractionPriorityScore < rhsInteractionPriorityScore)
			{
				return -1;
			}

			if (rhsInteractionPriorityScore < lhsInteractionPriorityScore)
			{
				return 1;
			}

			if (lhs.Handle < rhs.Handle)
			{
				return -1;
			}

			if (rhs.Handle < lhs.Handle)
			{
				return 1;
			}

			return 0;
		}

		static int GetInteractionPriorityScore(EntityHandle entityHandle, EntityDB.IReadonly entityDbRo, PickupDB.IReadonly pickupDbRo)
		{
			var value = int.MaxValue;

			// Handles missing from the entity database become None, which logs an error and scores
			// int.MaxValue.
			var entityType = entityDbRo.GetHasEntity(entityHandle) ? entityDbRo.GetEntityType(entityHandle, true): EntityType.None;

			// Enum.GetValues(typeof(PickupPriority)).Length is very expensive, which caused BIG issues when deep-hovering stages (it would be called a lot!)
			int pickupPriorityCount = Enum.GetNames(typeof(PickupPriority)).Length;
			switch (entityType)
			{
                // If this is changed, also change the priorities in ClientSelectionSystem.LocalSelectInteractableTarget!
                case EntityType.Pickup:
					// A pickup scores its PickupPriority as a number, or 0 when the pickup has no
					// record or priority, which puts it ahead of the other pickups.
					if (pickupDbRo.GetHasEntity(entityHandle) && pickupDbRo.TryGetPickupPriority(entityHandle, out PickupPriority pickupPriority))
					{
						value = (byte) pickupPriority;
					}
					else
					{
						value = 0;
					}
					break;
				case EntityType.Loot:
				case EntityType.Equipment:
				case EntityType.PlainItem:
				case EntityType.Currency:
				case EntityType.QuestRewardLootPack:
				case EntityType.HealthPod:
				case EntityType.PlayerRecordLootPack:
					// The scores below are offsets from the number of PickupPriority names: with 4
					// names, loot-like items score 4, interactables 5, and units and totems 6, so
					// each comes after any pickup whose priority number is below 4.
					value = pickupPriorityCount;
					break;
				case EntityType.Interactable:
					value = pickupPriorityCount + 1;
					break;
				case EntityType.Unit:
				case EntityType.Totem:
					value = pickupPriorityCount + 2;
					break;
				case EntityType.Decoration:
				case EntityType.CombatZone:
				case EntityType.StageChunk:
				case EntityType.Cosmetic:
					value = int.MaxValue;
					break;
				case EntityType.None:
				default:
					Log.Error(LogGroups.Gameplay, "Unhandled EntityType when getting entity interaction priority: " + Enum.GetName(typeof(EntityType), entityType));
					value = int.MaxValue;
					break;
			}

			return value;
		}
	}
}
