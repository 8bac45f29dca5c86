/*
 * Carries a read-only world state view for screen sync; Create stores it without a null check, and
 * ToString returns the type name.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventScreenWorldSync : Event<EventScreenWorldSync>
    {
        public LansaLix.Ares.WorldState.IReadonly WorldState { get; private set; }

        public static EventScreenWorldSync Create(LansaLix.Ares.WorldState.IReadonly worldState)
        {
			EventScreenWorldSync evt = Event.GetFromPool<EventScreenWorldSync>();
			evt.WorldState = worldState;

			return evt;
		}

		public override string ToString()
		{
			return "EventScreenWorldSync";
		}
	}
}
