/*
 * Pooled event that opens the card screen for an owner entity and one of three subjects: an item
 * (its data plus its entity handle), an ability-in-use handle, or trinket data. Each Create
 * overload writes all five properties and sets the two unused subject slots to Invalid or null. A
 * reused pooled instance therefore never carries a subject from its previous use.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenCardScreen : Event<EventOpenCardScreen>
	{
		public EntityHandle OwnerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public IItemable ItemData { get; private set; }
		public Handle<AbilityInUse> AbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
		public TrinketData TrinketData { get; private set; }
		public EntityHandle ItemHandle { get; private set; } = EntityHandle.InvalidEntity;

		/// <summary>
		/// Item overload: neither argument is checked, so ItemData may arrive null or ItemHandle
		/// invalid.
		/// </summary>
		public static EventOpenCardScreen Create(EntityHandle ownerEntHandle, IItemable setItemData, EntityHandle setItemHandle)
		{
			EventOpenCardScreen newEvent = Event.GetFromPool<EventOpenCardScreen>();
			newEvent.OwnerEntityHandle = ownerEntHandle;
			newEvent.AbilityHandle = Handle<AbilityInUse>.Invalid;
			newEvent.ItemHandle = setItemHandle;
			newEvent.ItemData = setItemData;
			newEvent.TrinketData = null;
			return newEvent;
		}

		/// <summary>
		/// Only this overload asserts that its handle is valid before filling the instance.
		/// </summary>
		public static EventOpenCardScreen Create(EntityHandle ownerEntHandle, Handle<AbilityInUse> abilityHandle)
		{
			Log.Assert(LogGroups.Gameplay, abilityHandle.IsValid);

			EventOpenCardScreen newEvent = Event.GetFromPool<EventOpenCardScreen>();
			newEvent.OwnerEntityHandle = ownerEntHandle;
			newEvent.AbilityHandle = abilityHandle;
			newEvent.ItemHandle = EntityHandle.InvalidEntity;
			newEvent.ItemData = null;
			newEvent.TrinketData = null;
			return newEvent;
		}

		public static EventOpenCardScreen Create(EntityHandle ownerEntHandle, TrinketData setTrinketData)
		{
			EventOpenCardScreen newEvent = Event.GetFromPool<EventOpenCardScreen>();
			newEvent.OwnerEntityHandle = ownerEntHandle;
			newEvent.AbilityHandle = Handle<AbilityInUse>.Invalid;
			newEvent.ItemHandle = EntityHandle.InvalidEntity;
			newEvent.ItemData = null;
			newEvent.TrinketData = setTrinketData;
			return newEvent;
		}
	}
}
