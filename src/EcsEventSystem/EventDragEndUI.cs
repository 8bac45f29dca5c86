/*
 * Defines an event holding the InventoryItemUI given to Create; the value is stored without any
 * check.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDragEndUI : Event<EventDragEndUI>
    {
        public InventoryItemUI InventoryItemUI { get; private set; }

        public static EventDragEndUI Create(InventoryItemUI setItem)
        {
            EventDragEndUI evt = Event.GetFromPool<EventDragEndUI>();
            evt.InventoryItemUI = setItem;
            return evt;
        }
    }
}
