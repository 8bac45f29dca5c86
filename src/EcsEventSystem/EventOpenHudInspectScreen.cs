/*
 * Pooled event opening the HUD inspect screen, recording the gamepad UI layer it was opened from;
 * the property starts at NONE and Create overwrites it.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenHudInspectScreen : Event<EventOpenHudInspectScreen>
	{
		public GamepadUILayerLocation OpenedFromLayerLocation { get; private set; } = GamepadUILayerLocation.NONE;

		public static EventOpenHudInspectScreen Create(GamepadUILayerLocation setOpenedFromLayerLocation)
		{
			EventOpenHudInspectScreen newEvent = Event.GetFromPool<EventOpenHudInspectScreen>();
			newEvent.OpenedFromLayerLocation = setOpenedFromLayerLocation;
			return newEvent;
		}
	}
}
