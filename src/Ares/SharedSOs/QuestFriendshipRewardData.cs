using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Friendship points with one NPC granted when a quest completes.
    /// </summary>
    public sealed class QuestFriendshipRewardData : BaseData
    {
        [SerializeField] private NpcData npcData;
        [SerializeField] private int friendshipPoints;

        public NpcData NpcData => npcData;
        public int FriendshipPoints => friendshipPoints;
    }
}
