using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Experience and gold granted when a quest completes; shared by quests that pay the same.
    /// </summary>
    public sealed class QuestXPGoldRewardData : BaseData
    {
        [SerializeField] private int completionXPReward;
        [SerializeField] private long completionGoldReward;
        [SerializeField] private long completionRunGoldReward;
        [SerializeField] private long completionTrinketGoldReward;

        public int CompletionXPReward => completionXPReward;
        public long CompletionGoldReward => completionGoldReward;
        public long CompletionRunGoldReward => completionRunGoldReward;
        public long CompletionTrinketGoldReward => completionTrinketGoldReward;
    }
}
