/*
 * Event without payload marking that waiting after a stage change is done; ToString returns the
 * fixed type name.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnStageChangedDoneWaiting : Event<EventOnStageChangedDoneWaiting>
    {
        public static EventOnStageChangedDoneWaiting Create()
        {
            return Event.GetFromPool<EventOnStageChangedDoneWaiting>();
        }

        public override string ToString()
        {
            return "EventOnStageChangedDoneWaiting";
        }
    }
}
