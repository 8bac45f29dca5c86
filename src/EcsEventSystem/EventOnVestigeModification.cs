/*
 * Pooled events for the start, end and continuation of a vestige modification, each wrapping its
 * matching world state change. None adds members, so EventWorldStateChange creates, copies and
 * prints all three.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnVestigeModificationStarted : EventWorldStateChange<WorldStateChangeVestigeModificationStarted, EventOnVestigeModificationStarted>
    {
    }

    public sealed class EventOnVestigeModificationEnded : EventWorldStateChange<WorldStateChangeVestigeModificationEnded, EventOnVestigeModificationEnded>
    {
    }

    public sealed class EventOnVestigeModificationContinued : EventWorldStateChange<WorldStateChangeVestigeModificationContinued, EventOnVestigeModificationContinued>
    {
    }
}
