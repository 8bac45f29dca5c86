/*
 * Pooled event opening the store's buy screen for one StoreItemEntry, with a flag saying whether
 * that item is already owned; Create sets both properties on each call.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenStoreBuyItemScreen : Event<EventOpenStoreBuyItemScreen>
    {
        public StoreItemEntry StoreItemEntry { get; private set; }
        public bool IsOwned { get; private set; }

        public static EventOpenStoreBuyItemScreen Create(StoreItemEntry storeItemEntry, bool isOwned)
        {
            EventOpenStoreBuyItemScreen newEvent = Event.GetFromPool<EventOpenStoreBuyItemScreen>();
            newEvent.StoreItemEntry = storeItemEntry;
            newEvent.IsOwned = isOwned;
            return newEvent;
        }
    }
}
