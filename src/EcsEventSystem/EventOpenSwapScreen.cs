/*
 * Pooled event opening the swap screen for a player entity, with either ability data or equipment
 * data plus that item's entity handle. Each overload asserts the player handle is valid and writes
 * all four properties, clearing the slots it does not use to null or InvalidEntity, so a reused
 * instance keeps nothing stale.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenSwapScreen : Event<EventOpenSwapScreen>
	{
		public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public AbilityData AbilityData { get; private set; }
		public EquipmentData EquipmentData { get; private set; }
		public EntityHandle ItemEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

		public static EventOpenSwapScreen Create(EntityHandle setPlayerEntityHandle, AbilityData setAbilityData)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerEntityHandle.IsValid);

			EventOpenSwapScreen newEvent = Event.GetFromPool<EventOpenSwapScreen>();
			newEvent.PlayerEntityHandle = setPlayerEntityHandle;
			newEvent.AbilityData = setAbilityData;
			newEvent.EquipmentData = null;
			newEvent.ItemEntityHandle = EntityHandle.InvalidEntity;
			return newEvent;
		}

		/// <summary>
		/// Only this overload sets ItemEntityHandle; the ability overload leaves it invalid.
		/// </summary>
		public static EventOpenSwapScreen Create(EntityHandle setPlayerEntityHandle, EquipmentData setEquipmentData, EntityHandle setItemEntityHandle)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerEntityHandle.IsValid);

			EventOpenSwapScreen newEvent = Event.GetFromPool<EventOpenSwapScreen>();
			newEvent.PlayerEntityHandle = setPlayerEntityHandle;
			newEvent.AbilityData = null;
			newEvent.EquipmentData = setEquipmentData;
			newEvent.ItemEntityHandle = setItemEntityHandle;
			return newEvent;
		}
	}
}
