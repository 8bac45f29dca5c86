/*
 * Debug request to level up one unit. Create stores the unit's handle on a pooled instance without
 * a validity assert, unlike the camera and ability events.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    public sealed class EventCheatLevelUp : Event<EventCheatLevelUp>
    {
        public EntityHandle UnitEntityHandle
        {
            get;
            private set;
        }

        public static EventCheatLevelUp Create(EntityHandle setEntHandle)
        {
            EventCheatLevelUp ev = GetFromPool<EventCheatLevelUp>();
            ev.UnitEntityHandle = setEntHandle;
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-UnitEntityHandle:{UnitEntityHandle}";
        }
    }
}
