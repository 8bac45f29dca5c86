/*
 * A data-free event: Create and CreateCopy both just return an instance from GetFromPool, so the
 * type alone carries the meaning.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDisplayMovementRadiusEarly : Event<EventDisplayMovementRadiusEarly>
    {
        public static EventDisplayMovementRadiusEarly Create()
        {
            return GetFromPool<EventDisplayMovementRadiusEarly>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }
    }
}
