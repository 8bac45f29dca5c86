/*
 * Records that a passive draft was passed and the player healed. It holds the player unit's handle
 * and the interactable's handle, both asserted valid by Create.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftPassivePassedAndPlayerHealed : Event<EventDraftPassivePassedAndPlayerHealed>
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventDraftPassivePassedAndPlayerHealed Create(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            // Both fields are written on every Create, so the object from GetFromPool carries no
            // handle from an earlier event.
            var result = GetFromPool<EventDraftPassivePassedAndPlayerHealed>();
            result.PlayerUnitHandle = setPlayerUnitHandle;
            result.InteractableHandle = setInteractableHandle;
            return result;
        }
    }
}
