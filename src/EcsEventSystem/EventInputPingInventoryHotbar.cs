/*
 * Carries a ping on an inventory hotbar item: the source entity, the item entity and the
 * WasInstigator flag from the caller.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputPingInventoryHotbar : Event<EventInputPingInventoryHotbar>
    {
        public bool WasInstigator { get; private set; }

        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public EntityHandle ItemHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventInputPingInventoryHotbar Create(
            EntityHandle sourceEntityHandle,
            EntityHandle itemHandle,
            bool setWasInstigator)
        {
            // Both the source and the item must be valid entity handles; the asserts carry no
            // message.
            Log.Assert(LogGroups.Gameplay, sourceEntityHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, itemHandle.IsValid);

            EventInputPingInventoryHotbar ev = Event.GetFromPool<EventInputPingInventoryHotbar>();
            ev.SourceEntityHandle = sourceEntityHandle;
            ev.ItemHandle = itemHandle;
            ev.WasInstigator = setWasInstigator;
            return ev;
        }

        /// <summary>
        /// The copy is made through Create, so it is a new pooled instance checked by the same
        /// asserts.
        /// </summary>
        public override Event CreateCopy()
        {
            return Create(SourceEntityHandle, ItemHandle, WasInstigator);
        }
    }
}
