namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Parameterless pooled signal to begin gamepad ping selection over heads.
    /// </summary>
    public sealed class EventStartGamepadPingOverheadSelection : Event<EventStartGamepadPingOverheadSelection>
    {
        public static EventStartGamepadPingOverheadSelection Create()
        {
            var eventObject = GetFromPool<EventStartGamepadPingOverheadSelection>();
            return eventObject;
        }

        public override string ToString()
        {
            // Fixed name, because the event carries no data to show.
            return "EventStartGamepadPingOverheadSelection";
        }
    }
}
