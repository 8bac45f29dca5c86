/*
 * Carries the handle of an ability that has been activated. Create pulls an instance from the
 * event pool, checks that the handle is valid and stores it.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;
    using Ares.WorldHandle;

    /// <summary>
    /// Signals that an ability has been activated.
    /// </summary>
    public sealed class EventAbilityActivate : Event<EventAbilityActivate>
    {
        /// <summary>
        /// Starts as Invalid and is set only through Create, so a filled-in event holds the handle
        /// that Create checked.
        /// </summary>
        public Handle<AbilityInUse>  AbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;

        public static EventAbilityActivate Create(Handle<AbilityInUse> abilityHandle)
        {
            Log.Assert(LogGroups.Gameplay, abilityHandle.IsValid, "Expected abilityHandle to be valid");

            EventAbilityActivate evt = GetFromPool<EventAbilityActivate>();
            evt.AbilityHandle = abilityHandle;
            return evt;
        }

        public override Event CreateCopy()
        {
            // Builds the copy through Create, so the copy also comes from the pool and goes
            // through the same validity check.
            return Create(this.AbilityHandle);
        }

        public override string ToString()
        {
            return $"{TypeName}-{AbilityHandle}";
        }
    }
}
