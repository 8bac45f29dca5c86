/*
 * Carries one unit's entity handle as an event. Create asserts the handle is valid and writes it
 * onto the instance returned by GetFromPool.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAbilityAnimationOnImpact : Event<EventAbilityAnimationOnImpact>
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventAbilityAnimationOnImpact Create(EntityHandle unitEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must past valid UnitEntityHandle");
            // The handle is assigned on every Create, so whatever the pooled object held before is
            // overwritten.
            var result = GetFromPool<EventAbilityAnimationOnImpact>();
            result.UnitEntityHandle = unitEntityHandle;
            return result;
        }

        public override string ToString()
        {
            return $"{nameof(EventAbilityAnimationOnImpact)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}";
        }
    }
}
