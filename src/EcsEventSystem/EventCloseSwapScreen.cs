/*
 * Pooled event carrying a player entity handle and whether the swap was canceled; Create asserts
 * the handle is valid and writes both properties, so a reused instance keeps neither old value.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseSwapScreen : Event<EventCloseSwapScreen>
	{
		public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public bool SwapCanceled { get; private set; }

		public static EventCloseSwapScreen Create(EntityHandle setHandle, bool swapCanceled = false)
		{
			Log.Assert(LogGroups.Gameplay, setHandle.IsValid);

			EventCloseSwapScreen newEvent = Event.GetFromPool<EventCloseSwapScreen>();
			newEvent.PlayerEntityHandle = setHandle;
			newEvent.SwapCanceled = swapCanceled;
			return newEvent;
		}
	}
}
