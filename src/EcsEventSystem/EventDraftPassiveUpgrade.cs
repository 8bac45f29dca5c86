/*
 * Describes a passive upgrade chosen in a draft: the source entity's handle, an interactable
 * handle and the new StatusEffectData. Create asserts both handles but not the status effect data.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftPassiveUpgrade : Event<EventDraftPassiveUpgrade>
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public StatusEffectData NewStatusEffectData { get; private set; }

        /// <summary>
        /// setEntityHandle is stored as SourceEntityHandle. Because both handle parameters share a
        /// type, swapping them still compiles and passes both asserts.
        /// </summary>
        public static EventDraftPassiveUpgrade Create(EntityHandle setEntityHandle, EntityHandle setInteractableHandle, StatusEffectData setStatusEffectData)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "Expected setEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            var result = GetFromPool<EventDraftPassiveUpgrade>();
            result.SourceEntityHandle = setEntityHandle;
            result.InteractableHandle = setInteractableHandle;
            result.NewStatusEffectData = setStatusEffectData;
            return result;
        }
    }
}
