namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Parameterless pooled signal that targeting changed.
    /// </summary>
    public sealed class EventTargetingUpdated : Event<EventTargetingUpdated>
    {
        public static EventTargetingUpdated Create()
        {
            var eventObject = GetFromPool<EventTargetingUpdated>();

            return eventObject;
        }
    }
}
