
/*
 * Pooled event wrapping an InventoryItemUI; Create asserts that the item's InventoryHandle is
 * valid before storing the reference on the pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnInteractInventoryItemStart : Event<EventOnInteractInventoryItemStart>
    {
        public InventoryItemUI InventoryItemUI { get; private set; }

        public static EventOnInteractInventoryItemStart Create(InventoryItemUI setInventoryItem)
        {
            Log.Assert(LogGroups.Gameplay, setInventoryItem.InventoryHandle.IsValid);
            EventOnInteractInventoryItemStart e = GetFromPool<EventOnInteractInventoryItemStart>();
            e.InventoryItemUI = setInventoryItem;
            return e;
        }
    }
}
