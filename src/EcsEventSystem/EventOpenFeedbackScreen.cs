/*
 * Open-feedback event with no fields; Create just takes a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventOpenFeedbackScreen : Event<EventOpenFeedbackScreen>
	{
		public static EventOpenFeedbackScreen Create()
		{
			return Event.GetFromPool<EventOpenFeedbackScreen>();
		}
	}
}
