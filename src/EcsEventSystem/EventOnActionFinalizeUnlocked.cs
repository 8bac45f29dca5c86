/*
 * A payload-free pooled signal that carries the public constant UnsetAp and overrides the generic
 * pool size.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnActionFinalizeUnlocked : Event<EventOnActionFinalizeUnlocked>
    {
        public const int UnsetAp = -1;

        public static EventOnActionFinalizeUnlocked Create()
        {
            return Event.GetFromPool<EventOnActionFinalizeUnlocked>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }

        /// <summary>
        /// This overrides the base value for this type; EventOnActionFinalizeLocked returns 40.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() => 60;
    }
}
