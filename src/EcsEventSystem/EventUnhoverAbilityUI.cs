/*
 * Data-free event whose Loggable returns false; Create returns a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventUnhoverAbilityUI : Event<EventUnhoverAbilityUI>
    {
        public override bool Loggable => false;

        public static EventUnhoverAbilityUI Create()
        {
            return GetFromPool<EventUnhoverAbilityUI>();
        }
    }
}
