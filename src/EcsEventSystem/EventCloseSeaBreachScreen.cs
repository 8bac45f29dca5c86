/*
 * Pooled event carrying the handle of one unit; Create asserts that the handle is valid before
 * filling a pooled instance.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseSeaBreachScreen : Event<EventCloseSeaBreachScreen>
	{
		/// <summary>
		/// Starts as InvalidEntity, so a freshly built instance holds no usable unit.
		/// </summary>
		public EntityHandle UnitHandle { get; private set; } = EntityHandle.InvalidEntity;

		public static EventCloseSeaBreachScreen Create(EntityHandle setUnitHandle)
		{
			Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");

			EventCloseSeaBreachScreen newEvent = Event.GetFromPool<EventCloseSeaBreachScreen>();
			newEvent.UnitHandle = setUnitHandle;
			return newEvent;
		}
	}
}
