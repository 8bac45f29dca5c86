/*
 * Carries nothing; Create simply returns what GetFromPool gives for this type.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseFeedbackScreen : Event<EventCloseFeedbackScreen>
    {
        public static EventCloseFeedbackScreen Create()
        {
            return GetFromPool<EventCloseFeedbackScreen>();
        }
    }
}
