/*
 * Defines an event holding the InventoryItemUI passed to Create; the value is stored without any
 * check.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDragBeginUI : Event<EventDragBeginUI>
    {
        public InventoryItemUI InventoryItem { get; private set; }

        public static EventDragBeginUI Create(InventoryItemUI setItem)
        {
            EventDragBeginUI evt = Event.GetFromPool<EventDragBeginUI>();
            evt.InventoryItem = setItem;
            return evt;
        }
    }
}
