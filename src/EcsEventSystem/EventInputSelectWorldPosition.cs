/*
 * Carries one fixed-point world position chosen through input, which listeners read back through
 * GetWorldPosition.
 */
using FixedPointy;


namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputSelectWorldPosition : Event<EventInputSelectWorldPosition>
    {
        private FixVec2 worldPosition;

        public FixVec2 GetWorldPosition()
        {
            return this.worldPosition;
        }

        /// <summary>
        /// The position is not checked, so any FixVec2, zero included, is stored exactly as passed.
        /// </summary>
        public static EventInputSelectWorldPosition Create(FixVec2 worldPosition)
        {
            EventInputSelectWorldPosition ev = Event.GetFromPool<EventInputSelectWorldPosition>();
            ev.worldPosition = worldPosition;
            return ev;
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}", nameof(EventInputSelectWorldPosition), worldPosition);
        }

    }
}
