/*
 * Data-free event whose Create returns an instance taken from the pool.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseCosmeticsScreen : Event<EventCloseCosmeticsScreen>
    {
        public static EventCloseCosmeticsScreen Create()
        {
            return GetFromPool<EventCloseCosmeticsScreen>();
        }
    }
}
