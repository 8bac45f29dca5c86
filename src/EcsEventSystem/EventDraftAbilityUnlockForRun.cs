/*
 * Describes unlocking an ability for the run through a draft. It carries the drafting unit's
 * handle, an interactable handle, the new AbilityData and a slot index. Create asserts both
 * handles are valid and the slot is non-negative.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftAbilityUnlockForRun : Event<EventDraftAbilityUnlockForRun>
    {
        public EntityHandle DraftingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        public AbilityData NewAbilityData { get; private set; }
        
        public int Slot { get; private set; }

        public static EventDraftAbilityUnlockForRun Create(
            EntityHandle setDraftingUnitHandle,
            EntityHandle setInteractableHandle,
            AbilityData setAbilityData,
            int setSlot)
        {
            Log.Assert(LogGroups.Gameplay, setDraftingUnitHandle.IsValid, "Expected setDraftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            // Zero is an accepted slot; only negative values fail this check.
            Log.Assert(LogGroups.Gameplay, setSlot >= 0, "Expected setSlot to be valid");
            var result = GetFromPool<EventDraftAbilityUnlockForRun>();
            result.DraftingUnitHandle = setDraftingUnitHandle;
            result.InteractableHandle = setInteractableHandle;
            // AbilityData has no assert, so whatever the caller passes is stored as given.
            result.NewAbilityData = setAbilityData;
            result.Slot = setSlot;
            return result;
        }
    }
}
