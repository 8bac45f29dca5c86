/*
 * Describes drafting an ascended ability. It holds the drafting unit, an interactable, the
 * ascended AbilityData and the handle of the AbilityInUse it replaces. Create asserts the two
 * entity handles and the replacement handle are valid but does not check the ability data.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftAscendAbility : Event<EventDraftAscendAbility>
    {
        public EntityHandle DraftingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// This is a public field, unlike the private-set properties beside it, so any code holding
        /// the event can overwrite the ability data after Create.
        /// </summary>
        public AbilityData AscendedAbilityData;
        
        /// <summary>
        /// It defaults to Handle&lt;AbilityInUse&gt;.Invalid; Create overwrites it with the passed
        /// handle after asserting that handle is valid.
        /// </summary>
        public Handle<AbilityInUse> ReplaceAbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;

        public static EventDraftAscendAbility Create(
            EntityHandle setDraftingUnitHandle, 
            EntityHandle setInteractableHandle, 
            AbilityData setAscendedAbilityData,
            Handle<AbilityInUse> setReplaceAbilityInUseHandle)
        {
            Log.Assert(LogGroups.Gameplay, setDraftingUnitHandle.IsValid, "Expected setDraftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setReplaceAbilityInUseHandle.IsValid, "Expected setReplaceAbilityInUseHandle to be valid");
            var result = GetFromPool<EventDraftAscendAbility>();
            result.DraftingUnitHandle = setDraftingUnitHandle;
            result.InteractableHandle = setInteractableHandle;
            result.AscendedAbilityData = setAscendedAbilityData;
            result.ReplaceAbilityInUseHandle = setReplaceAbilityInUseHandle;
            return result;
        }
    }
}
