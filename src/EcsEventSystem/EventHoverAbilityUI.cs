/*
 * Defines an event carrying an AbilityInUse handle, which is read through GetAbilityHandle rather
 * than through a property. Create asserts that the handle is valid before storing it.
 */
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventHoverAbilityUI : Event<EventHoverAbilityUI>
    {
        private Handle<AbilityInUse> _abilityHandle;

        public Handle<AbilityInUse> GetAbilityHandle()
        {
            return _abilityHandle;
        }

        /// <summary>
        /// Overrides the base Loggable member so that it reports false for every instance of this
        /// event.
        /// </summary>
        public override bool Loggable => false;

        public static EventHoverAbilityUI Create(Handle<AbilityInUse> abilityHandle)
        {
            Log.Assert(LogGroups.Gameplay, abilityHandle.IsValid, "Expected abilityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventHoverAbilityUI.cs", 17);
            EventHoverAbilityUI ability = Event.GetFromPool<EventHoverAbilityUI>();
            ability._abilityHandle = abilityHandle;
            return ability;
        }
    }
}
