/*
 * Describes one player record variable as a data asset. It records where the variable sits in
 * storage (set id and position), its data type, lifetime, time horizon range, scope and context,
 * its reset rules, its query parameters and a deprecation flag. Set id, position, type, lifetime,
 * scope and the season reset flag have setters routed through EditorOnlySetter; the other fields
 * are read-only. A set id of 0 reads as not yet assigned a storage slot.
 */
using LansaLix.Ares.SharedSOs;
namespace LansaLix.Ares
{
    using UnityEngine;
    using UnityEngine.Serialization;

    public class PlayerRecordVariableData : BaseData, INameable
    {
        [SerializeField]
        private short setId = default;

        [SerializeField]
        private int setPosition = default;

        [SerializeField]
        private PlayerRecordVariableDataType dataType = PlayerRecordVariableDataType.Bool;

        [SerializeField]
        private PlayerRecordVariableLifetime lifetime = PlayerRecordVariableLifetime.Perpetual;

        [SerializeField]
        private int timeHorizonRange = 0;

        [SerializeField]
        private PlayerRecordVariableScope scope = PlayerRecordVariableScope.Character;

        [SerializeField]
        private PlayerRecordVariableContext context = PlayerRecordVariableContext.General;

        [SerializeField]
        private bool resetOnSeasonTransition = false;

        [SerializeField, Tooltip("Kept after 'Delete Player' done in settings screen. For example, a lifetime superlative.")]
        private bool keptWhenPlayerReset = false;

        [SerializeField]
        private bool questSeasonMismatchClearedByDesigner = false;

        [SerializeField, Header("Queried Record Params")]
        private QueriedPlayerRecordVariableParams queriedRecordParams;

        /// <summary>
        /// FormerlySerializedAs lets assets saved while this field was named obsolete load their
        /// value into deprecated. The manifest's size estimates split variables on this flag.
        /// </summary>
        [SerializeField, FormerlySerializedAs("obsolete"), Tooltip("The player record is no longer relevant to the game, but we want to keep it around.")]
        private bool deprecated = false;

        public short SetId { get => this.setId; set => EditorOnlySetter.Set(ref setId, value); }
        public int SetPosition { get => this.setPosition; set => EditorOnlySetter.Set(ref setPosition, value); }
        public PlayerRecordVariableDataType DataType { get => this.dataType; set => EditorOnlySetter.Set(ref this.dataType, value); }
        public PlayerRecordVariableLifetime Lifetime { get => this.lifetime; set => EditorOnlySetter.Set(ref this.lifetime, value); }
        public int TimeHorizonRange => this.timeHorizonRange;
        public PlayerRecordVariableScope Scope { get => this.scope; set => EditorOnlySetter.Set(ref this.scope, value); }
        public PlayerRecordVariableContext Context => this.context;
        public bool ResetOnSeasonTranstion { get => this.resetOnSeasonTransition; set => EditorOnlySetter.Set(ref resetOnSeasonTransition, value); }
        public bool KeptWhenPlayerReset => this.keptWhenPlayerReset;
        public bool QuestSeasonMismatchClearedByDesigner => this.questSeasonMismatchClearedByDesigner;
        public QueriedPlayerRecordVariableParams QueriedRecordParams => this.queriedRecordParams;
        public bool Deprecated => this.deprecated;

        /// <summary>
        /// Uses the asset's object name directly as the name key.
        /// </summary>
        public string NameKey => this.name;
        /// <summary>
        /// True once a non-zero set id has been stored, which is what a successful reservation
        /// assignment writes; a default id of 0 reads as unlocked.
        /// </summary>
        public bool Locked => this.SetId != 0;
    }

}
