/*
 * Groups an ability with the active quests for its ascension and its upgrades.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class  QuestAbilityInfo
    {
        public AbilityData          abilityData;
        public ActiveQuestInfo      ascensionQuestInfo;
        public ActiveQuestInfo      upgradesQuestInfo;
    }
}
