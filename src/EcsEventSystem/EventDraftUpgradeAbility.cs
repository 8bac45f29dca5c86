/*
 * Describes an ability upgrade chosen in a draft: the source entity, an interactable, the
 * AbilityInUse being replaced, and the upgrade's Guid. Create asserts all three handles and keeps
 * only the Guid string from the AbilityUpgradeData.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftUpgradeAbility : Event<EventDraftUpgradeAbility>
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public Handle<AbilityInUse> ReplaceAbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        /// <summary>
        /// A public field that starts empty and receives the upgrade's Guid in Create, so listeners
        /// get the identifier rather than the AbilityUpgradeData object.
        /// </summary>
        public string AbilityUpgradeGuid = string.Empty;
        
        public static EventDraftUpgradeAbility Create(
            EntityHandle setEntityHandle, 
            EntityHandle setInteractableHandle, 
            AbilityUpgradeData setAbilityUpgradeData, 
            Handle<AbilityInUse> setAbilityInUseHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "Expected setEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setAbilityInUseHandle.IsValid, "Expected setAbilityInUseHandle to be valid");
            var result = GetFromPool<EventDraftUpgradeAbility>();
            result.SourceEntityHandle = setEntityHandle;
            result.InteractableHandle = setInteractableHandle;
            result.ReplaceAbilityHandle = setAbilityInUseHandle;
            // The upgrade data is read only here; its Guid is the one part of it that outlives
            // Create.
            result.AbilityUpgradeGuid = setAbilityUpgradeData.Guid;
            return result;
        }
    }
}
