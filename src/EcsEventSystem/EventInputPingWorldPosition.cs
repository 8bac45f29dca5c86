/*
 * Carries a ping at a fixed-point world position from a source entity, along with the caller's
 * WasInstigator flag.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputPingWorldPosition : Event<EventInputPingWorldPosition>
    {
        public FixVec2 WorldPosition { get; private set; } = FixVec2.Zero;

        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public bool WasInstigator { get; private set; }

        public static EventInputPingWorldPosition Create(
            EntityHandle sourceEntityHandle,
            FixVec2 worldPosition,
            bool setWasInstigator)
        {
            // Only the source handle is checked; any position, including FixVec2.Zero, is accepted
            // as given.
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid);
            EventInputPingWorldPosition ev = Event.GetFromPool<EventInputPingWorldPosition>();
            ev.WorldPosition = worldPosition;
            ev.SourceEntityHandle = sourceEntityHandle;
            ev.WasInstigator = setWasInstigator;
            return ev;
        }

        /// <summary>
        /// The copy is rebuilt through Create, so the source handle is asserted again.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(SourceEntityHandle, WorldPosition, WasInstigator);
        }
    }
}
