/*
 * Announces that a player turned in a quest, carrying the quest data and two XP amounts: the
 * completion reward and a separate boosted bonus. The constructor asserts a valid handle and that
 * both amounts are zero or more, so a quest that gives no XP still passes. The quest data itself
 * is not checked.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQuestTurnedIn : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; }= EntityHandle.InvalidEntity;
        public LansaLix.Ares.SharedSOs.QuestData QuestData { get; private set; }
        public int XpCompletionReward { get; private set; }
        public int BoostedXpBonus { get; private set; }

        public WorldStateChangeQuestTurnedIn(EntityHandle setPlayerUnitHandle, LansaLix.Ares.SharedSOs.QuestData setQuestData, int setXpCompletionReward, int setBoostedXpBonus)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setXpCompletionReward >=0, "Expected setXpCompletionReward to be valid");
            Log.Assert(LogGroups.Gameplay, setBoostedXpBonus >= 0, "Expected setBoostedXpBonus to be valid");
            
            PlayerUnitHandle = setPlayerUnitHandle;
            QuestData = setQuestData;
            XpCompletionReward = setXpCompletionReward;
            BoostedXpBonus = setBoostedXpBonus;
        }
        public override string ToString()
        {
            // The debug line names the quest through its DebugName.
            return $"{nameof(WorldStateChangeQuestTurnedIn)}-EntityHandle:{PlayerUnitHandle}-QuestData-{QuestData.DebugName}-XpCompletionReward:{XpCompletionReward}-BoostedXpBonus:{BoostedXpBonus}";
        }
    }
}
