/*
 * Signals that a unit's move animation has finished and carries only that unit's handle.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventMoveAnimationComplete : Event<EventMoveAnimationComplete>
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventMoveAnimationComplete Create(EntityHandle unitEntityHandle)
        {
            // The handle must be valid; an invalid one trips this assert under the Gameplay group.
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must past valid UnitEntityHandle");

            EventMoveAnimationComplete ev = Event.GetFromPool<EventMoveAnimationComplete>();
            ev.UnitEntityHandle = unitEntityHandle;
            return ev;
        }

        public override string ToString()
        {
            // Renders as "EventMoveAnimationComplete-UnitEntityHandle:<handle>".
            return string.Format("{0}-UnitEntityHandle:{1}", nameof(EventMoveAnimationComplete), UnitEntityHandle);
        }
    }
}
