/*
 * Pooled event naming the player to kick from a party. Create asserts a non-empty id and then
 * stores it.
 */
using LansaLix;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyKick : Event<EventPartyKick>
    {
        public string KickPlayerId { get; private set; } = string.Empty;
        public static EventPartyKick Create(string kickPlayerId)
        {
            // This assertion fails on both null and empty ids.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(kickPlayerId), "Expected kickPlayerId to be valid");
            var inst = GetFromPool<EventPartyKick>();
            inst.KickPlayerId = kickPlayerId;
            return inst;
        }
    }
}
