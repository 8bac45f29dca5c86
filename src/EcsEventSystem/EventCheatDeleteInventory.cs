namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Used for debug purposes. Delete gear earned from inventory.
    /// </summary>
    public sealed class EventCheatDeleteInventory : Event<EventCheatDeleteInventory>
    {
        /// <summary>
        /// Carries no data; the request itself is the whole message.
        /// </summary>
        public static EventCheatDeleteInventory Create()
        {
            return GetFromPool<EventCheatDeleteInventory>();
        }

        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
