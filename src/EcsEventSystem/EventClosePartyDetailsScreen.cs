/*
 * Field-less event; Create returns a pooled instance without further setup.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventClosePartyDetailsScreen : Event<EventClosePartyDetailsScreen>
    {
        public static EventClosePartyDetailsScreen Create()
        {
            return GetFromPool<EventClosePartyDetailsScreen>();
        }
    }
}
