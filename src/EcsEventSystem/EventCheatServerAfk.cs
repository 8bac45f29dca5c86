/*
 * Debug event with no payload. Create only fetches an instance from the pool, and ToString prints
 * the type name alone.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatServerAfk : Event<EventCheatServerAfk>
    {
        public static EventCheatServerAfk Create()
        {
            return GetFromPool<EventCheatServerAfk>();
        }

        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
