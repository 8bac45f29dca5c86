/*
 * Configures one NPC dialogue event: the NPC that activates it, the gates that decide when it may
 * run, the ink content it plays, and what it changes or grants afterwards. Gates are player record
 * conditions and prohibitions, plus lists of other NpcDialogueEventData events used as conditions
 * and prohibitions, so events can refer to one another. The seen-record variable, priority and
 * trigger flags are stored alongside them. The class only stores and exposes these values and has
 * no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public sealed class NpcDialogueEventData : BaseData
    {
        [SerializeField]
        private bool removeFromPool;
        /// <summary>
        /// IsValid is the inverse of removeFromPool, so a new asset, with the flag false, starts
        /// valid.
        /// </summary>
        public bool IsValid { get => !removeFromPool; }

        [SerializeField]
        private NpcDialogueData activatingNPC;
        public NpcDialogueData ActivatingNPC => activatingNPC;

        [SerializeField]
        private string devName = string.Empty;
        public string DevName => devName;

        [SerializeField]
        [TextArea(3, 10)]
        private string devDescription = string.Empty;
        public string DevDescription => devDescription;

        [SerializeField, AssertNotNull]
        private PlayerRecordVariableData eventSeenRecordVariable;
        public PlayerRecordVariableData EventSeenPlayerRecord => eventSeenRecordVariable;

        [SerializeField]
        private List<PlayerRecordCondition> recordConditions = new List<PlayerRecordCondition>();
        /// <summary>
        /// These lists are returned live, so a caller that modifies them changes the asset's data.
        /// </summary>
        public List<PlayerRecordCondition> PlayerRecordConditions => recordConditions;

        [SerializeField]
        private List<NpcDialogueEventData> previousDialogConditions = new List<NpcDialogueEventData>();
        /// <summary>
        /// Holds references to other events of this same type, so an event can depend on, or be
        /// blocked by, other events.
        /// </summary>
        public List<NpcDialogueEventData> PreviousDialogConditions => previousDialogConditions;

        [SerializeField]
        private List<PlayerRecordCondition> recordProhibitions = new List<PlayerRecordCondition>();
        public List<PlayerRecordCondition> PlayerRecordProhibitions => recordProhibitions;

        [SerializeField]
        private List<NpcDialogueEventData> previousDialogProhibitions = new List<NpcDialogueEventData>();
        public List<NpcDialogueEventData> PreviousDialogProhibitions => previousDialogProhibitions;

        [SerializeField]
        [Tooltip("0 is lowest priority.")]
        private int priority;
        public int Priority => priority;

        [SerializeField]
        private bool showInteractionIconOverhead;
        public bool ShowInteractionIconOverhead => showInteractionIconOverhead;

        [SerializeField]
        private bool canRepeat;
        public bool CanRepeat => canRepeat;

        [SerializeField]
        private AssetReference inkJSONFile;
        /// <summary>
        /// InkJSONFile points to the compiled ink story and InkKnot names a knot within it; the
        /// knot defaults to the empty string.
        /// </summary>
        public AssetReference InkJSONFile => inkJSONFile;

        [SerializeField]
        private string inkKnot = string.Empty;
        public string InkKnot => inkKnot;

        [SerializeField]
        private List<PlayerRecordVariableData> recordUpdates = new List<PlayerRecordVariableData>();
        public List<PlayerRecordVariableData> PlayerRecordUpdates => recordUpdates;

        [SerializeField]
        private LootTableData completionLootTableDropReward;
        public LootTableData CompletionLootTableDropReward => completionLootTableDropReward;

        [SerializeField]
        private bool autoTrigger;
        public bool AutoTrigger => autoTrigger;

        [SerializeField]
        private bool onlyAutoTriggerInHub;
        public bool OnlyAutoTriggerInHub => onlyAutoTriggerInHub;
    }
}
