/*
 * Debug event asking for a server error. Create stores whether an exception should be caused,
 * which defaults to false when the argument is omitted.
 */
namespace LansaLix.EcsEventSystem
{
    public class EventCheatServerError : Event<EventCheatServerError>
    {
        public bool CauseException
        {
            get;
            private set;
        }

        public static EventCheatServerError Create(
            bool causeException = false)
        {
            EventCheatServerError evtCheatServerError = GetFromPool<EventCheatServerError>();
            evtCheatServerError.CauseException = causeException;
            return evtCheatServerError;
        }
    }
}
