/*
 * Announces that a unit's animation finished and holds that unit's entity handle. It overrides
 * CreateCopy and reports 40 from GetGenericPoolMaxExpectedSize.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAnimationComplete : Event<EventAnimationComplete>
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventAnimationComplete Create(EntityHandle unitEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must past valid UnitEntityHandle");
            var result = GetFromPool<EventAnimationComplete>();
            result.UnitEntityHandle = unitEntityHandle;
            return result;
        }

        /// <summary>
        /// Rebuilds through Create, so the copy repeats the validity assert and is taken from
        /// GetFromPool like the original.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(UnitEntityHandle);
        }

        public override string ToString()
        {
            return $"{nameof(EventAnimationComplete)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}";
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 40;
        }
    }
}
