
/*
 * Defines an event holding a GamepadUILayerLocation. Both the property and Create's parameter
 * default to NONE, so calling Create() with no argument stores NONE.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventGamepadRequestDefaultLayerAdded : Event<EventGamepadRequestDefaultLayerAdded>
    {
        public GamepadUILayerLocation InitialLayerLocation { get; private set; } = GamepadUILayerLocation.NONE;
        
        
        public static EventGamepadRequestDefaultLayerAdded Create(GamepadUILayerLocation setInitialLayerLocation = GamepadUILayerLocation.NONE)
        {
            EventGamepadRequestDefaultLayerAdded evt = Event.GetFromPool<EventGamepadRequestDefaultLayerAdded>();
            evt.InitialLayerLocation = setInitialLayerLocation;
            return evt;
        }
    }
}
