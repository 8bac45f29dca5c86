/*
 * Describes drafting an item with three entity handles: the drafting unit, the draft context and
 * the drafted item. Create asserts each one is valid.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventDraftItem : Event<EventDraftItem>
    {
        public EntityHandle DraftingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// The drafted item is referenced by entity handle, not by a data asset as in the ability
        /// draft events.
        /// </summary>
        public EntityHandle DraftedItemHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventDraftItem Create(
            EntityHandle setDraftingUnitHandle,
            EntityHandle setDraftContextHandle,
            EntityHandle setDraftedItemHandle)
        {
            Log.Assert(LogGroups.Gameplay, setDraftingUnitHandle.IsValid, "Expected setDraftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "Expected setDraftContextHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setDraftedItemHandle.IsValid, "Expected setDraftedItemHandle to be valid");
            // All three asserts run before GetFromPool is called, then each field is written.
            var result = GetFromPool<EventDraftItem>();
            result.DraftingUnitHandle = setDraftingUnitHandle;
            result.DraftContextHandle = setDraftContextHandle;
            result.DraftedItemHandle = setDraftedItemHandle;
            return result;
        }
    }
}
