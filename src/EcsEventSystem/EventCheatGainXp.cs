/*
 * Debug request to grant an amount of experience to a unit. Create stores the handle and the
 * amount without asserting either, so invalid handles and negative amounts pass through.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    public sealed class EventCheatGainXp : Event<EventCheatGainXp>
    {
        public EntityHandle UnitEntityHandle
        {
            get;
            private set;
        }

        public int Xp
        {
            get;
            private set;
        }

        public static EventCheatGainXp Create(EntityHandle setEntHandle, int setXp)
        {
            EventCheatGainXp ev = GetFromPool<EventCheatGainXp>();
            ev.UnitEntityHandle = setEntHandle;
            ev.Xp               = setXp;
            return ev;
        }
    }
}
