
/*
 * Pooled event that carries another Event as OnCompleteEvent; Create stores the passed reference,
 * replacing whatever a reused instance held there.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseHudInspectScreen : Event<EventCloseHudInspectScreen>
    {
        public Event OnCompleteEvent { get; private set; }

        public static EventCloseHudInspectScreen Create(Event setOnCompleteEvent)
        {
            EventCloseHudInspectScreen e = GetFromPool<EventCloseHudInspectScreen>();
            e.OnCompleteEvent = setOnCompleteEvent;
            return e;
        }
    }
}
