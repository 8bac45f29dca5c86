/*
 * Holds one serialized player record patch entry. It stores a patch version, developer notes,
 * conditions that must hold, conditions that block patching, records to update and to reset, and
 * quest cheat progress to apply. It also holds flags for legacy vestige data and for discarding
 * quest progress, with an optional quest set container. Every member is a read-only view over a
 * serialized field; the type only exposes data and applies nothing itself.
 */
using LansaLix.Ares.SharedSOs;
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class PlayerRecordPatchEntry
    {
        [SerializeField]
        private int patchVersion = 0;

        public int PatchVersion => this.patchVersion;

        [SerializeField, Description]
        private string developerNotes = string.Empty;

        public string DeveloperNotes => this.developerNotes;

        [SerializeField]
        private List<PlayerRecordCondition> conditionsForPatching = new();
        
        /// <summary>
        /// The condition and record lists are exposed as IReadOnlyList views of the serialized
        /// lists rather than as List.
        /// </summary>
        public IReadOnlyList<PlayerRecordCondition> ConditionsForPatching => this.conditionsForPatching;
        
        [SerializeField]
        private List<PlayerRecordCondition> conditionsThatPreventPatching = new();
        
        public IReadOnlyList<PlayerRecordCondition> ConditionsThatPreventPatching => this.conditionsThatPreventPatching;

        [SerializeField]
        private List<PlayerRecordVariableData> playerRecordsToUpdate = new();
        
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToUpdate => this.playerRecordsToUpdate;

        [SerializeField]
        private List<PlayerRecordVariableData> playerRecordsToReset = new();
        
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToReset => this.playerRecordsToReset;

        [SerializeField]
        private List<QuestCheatProgressData> questCheatProgressDataToApply = new();
        
        public IReadOnlyList<QuestCheatProgressData> QuestCheatProgressDataToApply => this.questCheatProgressDataToApply;

        [SerializeField]
        private bool patchLegacyVestigeData;
        
        public bool PatchLegacyVestigeData => patchLegacyVestigeData;

        [SerializeField]
        private bool discardQuestProgress;

        /// <summary>
        /// Serialized separately from discardQuestProgress; nothing here ties the two, so a
        /// container may be set while the flag is false.
        /// </summary>
        [SerializeField]
        private QuestSetContainerData questSetContainerToDiscard;

        public bool DiscardQuestProgress => discardQuestProgress;

        public QuestSetContainerData QuestSetContainerToDiscard => questSetContainerToDiscard;
    }
}
