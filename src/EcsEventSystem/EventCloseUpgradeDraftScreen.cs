/*
 * Pooled event carrying one source entity handle; Create stores the handle exactly as passed and
 * writes no other state.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseUpgradeDraftScreen : Event<EventCloseUpgradeDraftScreen>
	{
		public EntityHandle SourceEntityHandle { get; private set; }

		public static EventCloseUpgradeDraftScreen Create(EntityHandle entHandle)
		{
			EventCloseUpgradeDraftScreen newEvent = Event.GetFromPool<EventCloseUpgradeDraftScreen>();
			newEvent.SourceEntityHandle = entHandle;
			return newEvent;
		}
	}
}
