
/*
 * Pooled event carrying a single CharacterPreviewUI.ScreenLoc value, assigned in Create on every
 * call so a reused instance never keeps an old location.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseCharacterPreview : Event<EventCloseCharacterPreview>
    {
        public CharacterPreviewUI.ScreenLoc ScreenLoc { get; private set; }

        public static EventCloseCharacterPreview Create(CharacterPreviewUI.ScreenLoc screenLoc)
        {
            EventCloseCharacterPreview e = GetFromPool<EventCloseCharacterPreview>();
            e.ScreenLoc = screenLoc;
            return e;
        }
    }
}
