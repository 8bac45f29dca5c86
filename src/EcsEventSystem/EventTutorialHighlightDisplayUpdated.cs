/*
 * Pooled event pairing an entity handle with a flag saying whether it should now be highlighted.
 * Create sets both fields on each call, so a reused instance never keeps an earlier entity or
 * flag. Neither the handle nor the flag is validated.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Used for UI components to track changes in currently highlighted entities
    /// </summary>
    public class EventTutorialHighlightDisplayUpdated : Event<EventTutorialHighlightDisplayUpdated>
    {
        /// <summary>
        /// Defaults to InvalidEntity until Create assigns it.
        /// </summary>
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool ShouldBeHighlighted { get; private set; }

        public static EventTutorialHighlightDisplayUpdated Create(EntityHandle entityHandle, bool shouldBeHighlighted)
        {
            var eventObject = GetFromPool<EventTutorialHighlightDisplayUpdated>();
            eventObject.EntityHandle = entityHandle;
            eventObject.ShouldBeHighlighted = shouldBeHighlighted;
            return eventObject;
        }
    }
}
