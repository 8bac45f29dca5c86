namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Payload-free signal that window options changed.
    /// </summary>
    public sealed class EventOnWindowOptionsChanged : Event<EventOnWindowOptionsChanged>
    {
        public static EventOnWindowOptionsChanged Create()
        {
            return Event.GetFromPool<EventOnWindowOptionsChanged>();
        }
    }
}
