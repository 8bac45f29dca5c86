/*
 * Marks that a unit's ability animation has reached its cancellable window. Create takes a pooled
 * instance and records the unit's entity handle after checking that it is valid.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;

    /// <summary>
    /// Signals that an ability animation is in the cancellable window.
    /// </summary>
    public sealed class EventAbilityAnimationOnCancelable : Event<EventAbilityAnimationOnCancelable>
    {
        /// <summary>
        /// Defaults to InvalidEntity and is assigned only in Create.
        /// </summary>
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventAbilityAnimationOnCancelable Create(EntityHandle unitEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must past valid UnitEntityHandle");
            EventAbilityAnimationOnCancelable ev = GetFromPool<EventAbilityAnimationOnCancelable>();
            ev.UnitEntityHandle = unitEntityHandle;
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-UnitEntityHandle:{UnitEntityHandle}";
        }
    }
}
