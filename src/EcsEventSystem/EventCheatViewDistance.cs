/*
 * Debug event with no payload. CreateCopy just calls Create, so a copy is another pooled instance
 * with nothing to transfer.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatViewDistance : Event<EventCheatViewDistance>
    {
        public static EventCheatViewDistance Create()
        {
            return GetFromPool<EventCheatViewDistance>();
        }

        public override Event CreateCopy()
        {
            return Create();
        }

        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
