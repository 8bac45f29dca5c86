/*
 * Defines an event holding the TrinketData passed to Create; the value is stored without a check,
 * so it can be null.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventHoverTrinket : Event<EventHoverTrinket>
    {
        public TrinketData TrinketData { get; private set; }

        public static EventHoverTrinket Create(TrinketData setTrinketData)
        {
            EventHoverTrinket evt = Event.GetFromPool<EventHoverTrinket>();
            evt.TrinketData = setTrinketData;
            return evt;
        }
    }
}
