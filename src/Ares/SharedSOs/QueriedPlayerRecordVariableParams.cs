/*
 * Collects every filter a player record query can carry, one serialized field per kind of data
 * (quest, objective index, season, slice, stage, encounter, villains, class, status effect and
 * more), next to the query type. Each property reads its field directly, but writes go through
 * EditorOnlySetter.Set with the field passed by ref, so every assignment takes the same path.
 * Fields a query does not use simply stay at their defaults.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A serializable data class for containing filter information for a queried player record variable.
    ///
    /// e.g. Bounty Completed requires a Party Character filter (Quest) and Value filter (QuestGuid)
    /// </summary>
    [Serializable]
    public class QueriedPlayerRecordVariableParams
    {
        [SerializeField] private QueriedPlayerRecordQueryType queryType = default;

        [SerializeField] private StatData statData;

        [SerializeField] private QuestData questData;
        public QuestData QuestData { get => questData; set => EditorOnlySetter.Set(ref questData, value); }

        /// <summary>
        /// Defaults to -1, which no zero-based list index can equal, so an unedited value never
        /// points at the first objective.
        /// </summary>
        [SerializeField] private int questObjectiveIndex = -1;
        public int QuestObjectiveIndex { get => questObjectiveIndex; set=> EditorOnlySetter.Set(ref questObjectiveIndex, value); }

        [SerializeField] private SeasonData seasonData = default;
        public SeasonData SeasonData { get => seasonData; set => EditorOnlySetter.Set(ref seasonData, value); }

        [SerializeField] private SeasonSliceData seasonSliceData = default;
        public SeasonSliceData SeasonSliceData { get => seasonSliceData; set => EditorOnlySetter.Set(ref seasonSliceData, value); }

        [SerializeField] private bool seasonSliceWasEverActiveThisSeason = default;
        public bool SeasonSliceWasEverActiveThisSeason { get => seasonSliceWasEverActiveThisSeason; set => EditorOnlySetter.Set(ref seasonSliceWasEverActiveThisSeason, value); }

        [SerializeField] private Stage stageData = default;
        public Stage StageData { get => stageData; set => EditorOnlySetter.Set(ref stageData, value); }

        [SerializeField] private CompositePlayerRecordData compositeData = default;
        public CompositePlayerRecordData CompositeData { get => compositeData; set => EditorOnlySetter.Set(ref compositeData, value); }

        [SerializeField] private CombatEncounter encounterData = default;
        public CombatEncounter EncounterData { get => encounterData; set => EditorOnlySetter.Set(ref encounterData, value); }

        [SerializeField] private QuestSetData questSetData = default;
        public QuestSetData QuestSetData { get => questSetData; set => EditorOnlySetter.Set(ref questSetData, value); }

        [SerializeField] private QuestSetContainerData questSetContainerData = default;
        public QuestSetContainerData QuestSetContainerData { get => questSetContainerData; set => EditorOnlySetter.Set(ref questSetContainerData, value); }

        /// <summary>
        /// Unlike the other references this starts as an empty list rather than null. The getter
        /// returns the live list, so adding to it bypasses EditorOnlySetter; only replacing the
        /// whole list goes through the setter.
        /// </summary>
        [SerializeField] private List<VillainData> villainDatas = new List<VillainData>();
        public List<VillainData> VillainDatas { get => villainDatas; set => EditorOnlySetter.Set(ref villainDatas, value); }

        [SerializeField] private CharacterClassData classData = default;
        public CharacterClassData ClassData { get => classData; set => EditorOnlySetter.Set(ref classData, value); }

        [SerializeField] private StatusEffectData statusEffectData = default;
        public StatusEffectData StatusEffectData { get => statusEffectData; set => EditorOnlySetter.Set(ref statusEffectData, value); }

        /// <summary>
        /// QueryType and StatData are declared apart from their fields but follow the same getter
        /// and EditorOnlySetter pattern as the properties above.
        /// </summary>
        public QueriedPlayerRecordQueryType QueryType { get => queryType; set => EditorOnlySetter.Set(ref queryType, value); }
        public StatData StatData { get => statData; set => EditorOnlySetter.Set(ref statData, value); }
    }
}
