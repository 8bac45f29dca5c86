/*
 * Describes one NPC dialogue event: the NPC who starts it, the player record conditions and
 * earlier events that it requires or that forbid it, its priority, the ink file and knot to play,
 * and the record updates and optional loot table tied to completing it. A seen-record variable,
 * noted as stored per profile, is required. The canRepeat, autoTrigger and onlyAutoTriggerInHub
 * values are plain flags, and the class itself holds no selection logic. The list properties
 * return the serialized lists themselves, not read-only views.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    // Derived from data-ares/dataDefinition.xlsm NpcDialogueData
    public sealed class NpcDialogueEventData : BaseData
    {
        [SerializeField] bool removeFromPool;
        [SerializeField] string devName = string.Empty;
        [SerializeField, TextArea(3, 10)] string devDescription = string.Empty;   // used for guidance of how long the text should be. Not displayed to player.
        [SerializeField] NpcDialogueData activatingNPC;
        [SerializeField, AssertNotNull] PlayerRecordVariableData eventSeenRecordVariable; // stored per profile

        [SerializeField] List<PlayerRecordCondition> recordConditions = new List<PlayerRecordCondition>();
        /// <summary>
        /// The previous-dialog conditions and prohibitions refer to other event assets, not to
        /// record variables.
        /// </summary>
        [SerializeField] List<NpcDialogueEventData> previousDialogConditions = new List<NpcDialogueEventData>();

        [SerializeField] List<PlayerRecordCondition> recordProhibitions = new List<PlayerRecordCondition>();
        [SerializeField] List<NpcDialogueEventData> previousDialogProhibitions = new List<NpcDialogueEventData>();

        [SerializeField, Tooltip("0 is lowest priority.")] int priority;
        [SerializeField] bool showInteractionIconOverhead = false;
        [SerializeField] bool canRepeat;

        [SerializeField] AssetReference inkJSONFile;
        [SerializeField] string inkKnot = string.Empty;

        [SerializeField] List<PlayerRecordVariableData> recordUpdates = new List<PlayerRecordVariableData>();
        /// <summary>
        /// Left null unless a loot table is assigned in the asset.
        /// </summary>
        [SerializeField] LootTableData completionLootTableDropReward = null;

        [SerializeField] bool autoTrigger;
        [SerializeField] bool onlyAutoTriggerInHub;

        /// <summary>
        /// IsValid is just the inverse of removeFromPool, so ticking removeFromPool makes the event
        /// report itself as invalid.
        /// </summary>
        public bool IsValid => !removeFromPool;
        public NpcDialogueData ActivatingNPC => activatingNPC;
        public PlayerRecordVariableData EventSeenPlayerRecord => eventSeenRecordVariable;
        public List<PlayerRecordCondition> PlayerRecordConditions => recordConditions;
        public List<NpcDialogueEventData> PreviousDialogConditions => previousDialogConditions;
        public List<PlayerRecordCondition> PlayerRecordProhibitions => recordProhibitions;
        public List<NpcDialogueEventData> PreviousDialogProhibitions => previousDialogProhibitions;
        public int Priority => priority;
        public string DevName => devName;
        public string DevDescription => devDescription;
        public bool ShowInteractionIconOverhead => showInteractionIconOverhead;
        public bool CanRepeat => canRepeat;
        public AssetReference InkJSONFile => inkJSONFile;
        public string InkKnot => inkKnot;
        public List<PlayerRecordVariableData> PlayerRecordUpdates => recordUpdates;
        public LootTableData CompletionLootTableDropReward => completionLootTableDropReward;
        public bool AutoTrigger => autoTrigger;
        public bool OnlyAutoTriggerInHub => onlyAutoTriggerInHub;
    }
}
