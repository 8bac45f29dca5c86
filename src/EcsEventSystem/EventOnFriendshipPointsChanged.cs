/*
 * Pooled event wrapping a WorldStateChangeFriendshipPointsChanged, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnFriendshipPointsChanged : EventWorldStateChange<WorldStateChangeFriendshipPointsChanged, EventOnFriendshipPointsChanged>
    {
    }
}
