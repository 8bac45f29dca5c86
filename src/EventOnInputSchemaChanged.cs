/*
 * Pooled event carrying the input device type that is now current. The property setter is private,
 * so Create is where it gets filled in after taking an instance from the pool.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public sealed class EventOnInputSchemaChanged : Event<EventOnInputSchemaChanged>
    {
        public InputDeviceType CurrentInputSchema { get; private set; }

        public static EventOnInputSchemaChanged Create(InputDeviceType setInputSchemaType)
        {
            var newEvent = Event.GetFromPool<EventOnInputSchemaChanged>();
            newEvent.CurrentInputSchema = setInputSchemaType;
            return newEvent;
        }
    }
}
