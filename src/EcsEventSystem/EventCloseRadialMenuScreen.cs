/*
 * Pooled event asking for the radial menu screen to close; it carries one flag,
 * IsOpeningPauseScreen, which Create sets to false unless an argument says otherwise.
 */
namespace LansaLix.EcsEventSystem
{
	public sealed class EventCloseRadialMenuScreen : Event<EventCloseRadialMenuScreen>
	{
	    public bool IsOpeningPauseScreen { get; private set; }

		public static EventCloseRadialMenuScreen Create(bool setIsOpeningPauseScreen = false)
		{
			EventCloseRadialMenuScreen newEvent = Event.GetFromPool<EventCloseRadialMenuScreen>();
			newEvent.IsOpeningPauseScreen = setIsOpeningPauseScreen;
			return newEvent;
		}
	}
}
