/*
 * A payload-free pooled signal that overrides both CreateCopy and the generic pool size.
 */
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnActionFinalizeLocked : Event<EventOnActionFinalizeLocked>
    {
        public static EventOnActionFinalizeLocked Create()
        {
            return Event.GetFromPool<EventOnActionFinalizeLocked>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }

        /// <summary>
        /// This overrides the base value for this type; EventOnActionFinalizeUnlocked returns 60
        /// instead.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() => 40;
    }
}
