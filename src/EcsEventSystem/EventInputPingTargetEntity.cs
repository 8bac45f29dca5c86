/*
 * Carries a ping at a target entity: the source entity, the target entity and the WasInstigator
 * flag supplied by the caller.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputPingTargetEntity : Event<EventInputPingTargetEntity>
    {
        public bool WasInstigator { get; private set; }

        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventInputPingTargetEntity Create(
            EntityHandle sourceEntityHandle,
            EntityHandle targetEntityHandle,
            bool setWasInstigator)
        {
            // Both handles are asserted valid; the asserts have no message text.
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, targetEntityHandle.IsValid);

            EventInputPingTargetEntity ev = Event.GetFromPool<EventInputPingTargetEntity>();
            ev.SourceEntityHandle = sourceEntityHandle;
            ev.TargetEntityHandle = targetEntityHandle;
            ev.WasInstigator = setWasInstigator;
            return ev;
        }

        /// <summary>
        /// The copy is rebuilt through Create from the three stored values, as a separate pooled
        /// instance.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(SourceEntityHandle, TargetEntityHandle, WasInstigator);
        }
    }
}
