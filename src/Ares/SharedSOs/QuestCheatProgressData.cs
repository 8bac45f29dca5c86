using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A cheat that moves a player's quest progress to a given point: quest sets to unlock and
    /// resolve, quests to resolve and player records to set or unset, after applying the other
    /// cheat progress datas it lists.
    /// </summary>
    public sealed class QuestCheatProgressData : BaseData
    {
        [SerializeField] private List<QuestCheatProgressData> otherQuestCheatProgressDatasToApply = new List<QuestCheatProgressData>();
        [SerializeField] private List<QuestSetData> questSetsToUnlock = new List<QuestSetData>();
        [SerializeField] private List<QuestSetData> questSetsToResolve = new List<QuestSetData>();
        [SerializeField] private List<QuestData> questsToResolve = new List<QuestData>();
        [SerializeField] private List<PlayerRecordVariableData> playerRecordsToUpdate = new List<PlayerRecordVariableData>();
        [SerializeField] private List<PlayerRecordVariableData> playerRecordsToUnset = new List<PlayerRecordVariableData>();
        [Tooltip("Resolved quests grant no rewards")]
        [SerializeField] private bool disableQuestRewards;

        public IReadOnlyList<QuestCheatProgressData> OtherQuestCheatProgressDatasToApply => otherQuestCheatProgressDatasToApply;
        public IReadOnlyList<QuestSetData> QuestSetsToUnlock => questSetsToUnlock;
        public IReadOnlyList<QuestSetData> QuestSetsToResolve => questSetsToResolve;
        public IReadOnlyList<QuestData> QuestsToResolve => questsToResolve;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdate => playerRecordsToUpdate;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUnset => playerRecordsToUnset;
        public bool DisableQuestRewards => disableQuestRewards;
    }
}
