
/*
 * Defines an event carrying a GamepadUILayerRegions object, which Create either builds from a
 * ScreenName or accepts ready-made without a null check.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventGamepadUILayerAdded : Event<EventGamepadUILayerAdded>
    {
        public GamepadUILayerRegions GamepadUILayerRegions { get; private set; }
        
        public static EventGamepadUILayerAdded Create(ScreenName screenName)
        {
            EventGamepadUILayerAdded evt = Event.GetFromPool<EventGamepadUILayerAdded>();
            evt.GamepadUILayerRegions = new GamepadUILayerRegions(screenName);
            
            return evt;
        }

        public static EventGamepadUILayerAdded Create(GamepadUILayerRegions regions)
        {
            EventGamepadUILayerAdded evt = Event.GetFromPool<EventGamepadUILayerAdded>();
            evt.GamepadUILayerRegions = regions;
            
            return evt;
        }

        public override string ToString()
        {
            // The null-conditional gives an empty type segment when the regions object is null, so
            // the text ends with "EventGamepadUILayerAdded-" and nothing after the hyphen.
            return $"{nameof(EventGamepadUILayerAdded)}-{GamepadUILayerRegions?.GamepadUILayerType}";
        }
    }
}
