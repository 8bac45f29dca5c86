/*
 * Debug event carrying a latency in milliseconds. Create stores the value as given with no range
 * check, so zero and negative values reach the consumer unchanged.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatNetworkLatency : Event<EventCheatNetworkLatency>
    {
        public int LatencyMs
        {
            get;
            private set;
        }

        public static EventCheatNetworkLatency Create(
            int latencyMs)
        {
            EventCheatNetworkLatency ev = GetFromPool<EventCheatNetworkLatency>();

            ev.LatencyMs = latencyMs;

            return ev;
        }


        public override string ToString()
        {
            return $"{TypeName}-{LatencyMs}";
        }
    }
}
