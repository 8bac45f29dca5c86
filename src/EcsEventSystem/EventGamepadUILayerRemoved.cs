/*
 * Defines two events that carry no data. Each Create only fetches an instance through
 * Event.GetFromPool, so the two differ only in their type.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventGamepadUILayerRemoved : Event<EventGamepadUILayerRemoved>
    {
        public static EventGamepadUILayerRemoved Create()
        {
            return Event.GetFromPool<EventGamepadUILayerRemoved>();
        }
    }
    
    public sealed class EventGamepadUILayerWaitForTransition : Event<EventGamepadUILayerWaitForTransition>
    {
        public static EventGamepadUILayerWaitForTransition Create()
        {
            return Event.GetFromPool<EventGamepadUILayerWaitForTransition>();
        }
    }
}
