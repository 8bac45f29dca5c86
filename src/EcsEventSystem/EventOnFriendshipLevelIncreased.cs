/*
 * Pooled event wrapping a WorldStateChangeFriendshipLevelIncreased, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnFriendshipLevelIncreased : EventWorldStateChange<WorldStateChangeFriendshipLevelIncreased, EventOnFriendshipLevelIncreased>
    {
    }
}
