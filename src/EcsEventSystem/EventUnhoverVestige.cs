/*
 * Field-less event; Create simply returns a pooled instance of this type.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventUnhoverVestige : Event<EventUnhoverVestige>
    {
        public static EventUnhoverVestige Create()
        {
            return GetFromPool<EventUnhoverVestige>();
        }
    }
}
