/*
 * Pooled event wrapping a WorldStateChangeVillainVoteFinished, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnVillainVoteFinished : EventWorldStateChange<WorldStateChangeVillainVoteFinished, EventOnVillainVoteFinished>
    {
    }
}
