/*
 * Signals an ability deactivation with two flags: whether the simulation forced it and whether it
 * followed the ability being played.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventAbilityDeactivate : Event<EventAbilityDeactivate>
    {
        public bool SimForcedDeactivation { get; private set; }
        public bool DeactivatedBecauseAbilityWasPlayed { get; private set; }

        /// <summary>
        /// The second flag defaults to false, so a call passing only simForcedDeactivation gives an
        /// event not marked as played.
        /// </summary>
        public static EventAbilityDeactivate Create(bool simForcedDeactivation,
            bool deactivatedBecauseAbilityWasPlayed = false)
        {
            var result = GetFromPool<EventAbilityDeactivate>();
            result.SimForcedDeactivation = simForcedDeactivation;
            result.DeactivatedBecauseAbilityWasPlayed = deactivatedBecauseAbilityWasPlayed;
            return result;
        }

        /// <summary>
        /// Rebuilds through Create, so the copy comes from GetFromPool with both flags carried
        /// over.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(SimForcedDeactivation, DeactivatedBecauseAbilityWasPlayed);
        }
        
        public override string ToString()
        {
            // Prints only "EventAbilityDeactivate", without either flag's value.
            return $"{nameof(EventAbilityDeactivate)}";
        }
    }
}
