/*
 * Signal event with no data, obtained from the pool through its Create method.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventClosePartyInviteScreen : Event<EventClosePartyInviteScreen>
    {
        public static EventClosePartyInviteScreen Create()
        {
            return GetFromPool<EventClosePartyInviteScreen>();
        }
    }
}
