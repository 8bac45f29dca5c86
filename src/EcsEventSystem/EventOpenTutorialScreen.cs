/*
 * Pooled event opening the tutorial screen for one TutorialState, which Create stores exactly as
 * passed.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
	public class EventOpenTutorialScreen : Event<EventOpenTutorialScreen>
	{
		public TutorialState TutorialState { get; private set; }

		public static EventOpenTutorialScreen Create(TutorialState tutorialState)
		{
			EventOpenTutorialScreen newEvent = Event.GetFromPool<EventOpenTutorialScreen>();
			newEvent.TutorialState = tutorialState;
			return newEvent;
		}
	}
}
