/*
 * Reports that an ability slot was selected. It pairs an AbilityInUse handle with the index of its
 * location, which Create asserts is non-negative.
 */
using LansaLix.Ares;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAbilitySlotSelected : Event<EventAbilitySlotSelected>
    {
        public Handle<AbilityInUse> AbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        public int AbilityLocationIndex { get; private set; }

        public static EventAbilitySlotSelected Create(Handle<AbilityInUse> abilityHandle, int abilityLocationIndex)
        {
            // Only the index is checked here. The ability handle is stored unchecked, so
            // Handle<AbilityInUse>.Invalid can pass through.
            Log.Assert(LogGroups.Gameplay, abilityLocationIndex >= 0, "Expected abilityLocationIndex to be valid");
            
            var result = GetFromPool<EventAbilitySlotSelected>();
            result.AbilityHandle = abilityHandle;
            result.AbilityLocationIndex = abilityLocationIndex;
            return result;
        }
        
        public override string ToString()
        {
            // The text shows AbilityHandle but not AbilityLocationIndex.
            return $"{nameof(EventAbilitySlotSelected)}-{nameof(AbilityHandle)}:{AbilityHandle}";
        }
    }
}
