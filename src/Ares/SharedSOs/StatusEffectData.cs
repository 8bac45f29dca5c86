/*
 * Defines a status effect asset and its nested ProcEffect entries as serialized data that combat
 * and UI code read. The outer class covers presentation (text keys, icons with fallbacks, UI
 * placement, stack display), lifetime and stacking rules, a countdown group, and stat entries
 * applied under a chosen adjustment mode. Each ProcEffect ties a proc type to action data, a
 * chance, per-turn and per-encounter limits, conditions on the attached unit, source and context
 * target, and parameters. Other status effects and books appear both as direct references and as
 * GUID string lists; the lists must be resolved through an AssetLibrary, as the Try methods do for
 * params.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Status effect definition asset: the stats it changes while attached, the effects it procs
    /// and how it shows in the UI. Strings are localization keys of the SoStatusEffectDataStringTable
    /// table; getters return the serialized data unchanged.
    /// </summary>
    [LocTable("SoStatusEffectDataStringTable")]
    public sealed class StatusEffectData : BaseData, INameable, IDescribeable, IAssetAddressIcon, IAssetAddressIconLarge
    {
        [SerializeField]
        [Localize(false)]
        private string statusEffectName = string.Empty;

        [Description]
        [Localize(false)]
        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;

        [SerializeField]
        private AssetReferenceSprite assetAddressIconLarge;

        /// <summary>
        /// Icon for the class passive frame; when it is unset, its getter falls back to the regular
        /// icon key.
        /// </summary>
        [SerializeField]
        private AssetReferenceSprite assetAddressIconClassPassive;

        /// <summary>
        /// An addressable reference to an effect asset rather than a sprite; its key is exposed as
        /// AssetAddressStatusEffectFx.
        /// </summary>
        [SerializeField]
        private AssetReference assetAddressStatusEffectFx;

        /// <summary>
        /// Optional: UseCounterBacking treats a null helper as false instead of throwing.
        /// </summary>
        [SerializeField]
        private HelperData helperData;

        /// <summary>
        /// Read through GetVisualizeInUILocation rather than a property.
        /// </summary>
        [SerializeField]
        private VisualizeInUILocation visualizeInUILocation;

        [SerializeField]
        private bool hideNotification;

        /// <summary>
        /// Defaults to stackable, unlike the other flags here, which default to false.
        /// </summary>
        [SerializeField]
        private bool isStackable = true;

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [SerializeField]
        private int maxStacks;

        [SerializeField]
        private bool hideNumeralWhenOneStackCount;

        [SerializeField]
        private bool mergeVisualStacksAcrossInstances;

        /// <summary>
        /// When set, the class passive frame shows the stacks of this other status effect.
        /// </summary>
        [ScriptableObjectToGuid("Class Passive Numeral Reference", typeof(StatusEffectData))]
        [SerializeField]
        private string classPassiveStatusEffectNumeralReferenceGuid = string.Empty;

        [SerializeField]
        private bool isChanneled;

        [SerializeField]
        private bool removeAtEndOfCombat;

        [Tooltip("Kept through stage transitions and respawned on the unit")]
        [SerializeField]
        private bool isRunPersistent;

        [SerializeField]
        private bool deferPhasedRemoval;

        /// <summary>
        /// GUIDs of other status effects that this one overwrites, kept as strings and exposed
        /// read-only.
        /// </summary>
        [ScriptableObjectToGuidList("Overwrites Statuses", typeof(StatusEffectData))]
        [SerializeField]
        private List<string> overwritesStatuses = new List<string>();

        /// <summary>
        /// createNewInstancePerUnit and createNewInstanceOnAdd are independent flags, both off by
        /// default.
        /// </summary>
        [SerializeField]
        private bool createNewInstancePerUnit;

        [SerializeField]
        private bool createNewInstanceOnAdd;

        [SerializeField]
        private bool allowInstantApplicationDuringAbilities;

        /// <summary>
        /// The four countdown fields sit under one inspector header and all default to false or 0.
        /// </summary>
        [Header("Countdown")]
        [SerializeField]
        private bool isEffectCountdown;

        [SerializeField]
        private int effectCountdownCount;

        [SerializeField]
        private bool effectCountdownUsesTargeting;

        [SerializeField]
        private bool effectCountdownIgnoresBalanceScaling;

        /// <summary>
        /// Selects how statEntries are applied; read through GetStatAdjustmentMode.
        /// </summary>
        [Header("Stats")]
        [SerializeField]
        private StatusEffectStatAdjustmentMode statAdjustmentMode;

        [SerializeField]
        private List<StatEntryData> statEntries = new List<StatEntryData>();

        [Header("Procs")]
        [SerializeField]
        private List<ProcEffect> procEffects = new List<ProcEffect>();

        [SerializeField]
        private List<ActionTagData> actionTags = new List<ActionTagData>();

        /// <summary>
        /// Exposed as SourceAppliesStacksPlayerRecordUpdates, a list separate from each proc's own
        /// procEffectPlayerRecordUpdates.
        /// </summary>
        [SerializeField]
        private List<PlayerRecordVariableData> sourceAppliesStacksPlayerRecordUpdates = new List<PlayerRecordVariableData>();

        /// <summary>
        /// Extra helpers beside helperData, returned by GetAdditionalHelperDatas.
        /// </summary>
        [SerializeField]
        private List<HelperData> additionalHelperDatas = new List<HelperData>();

        public string NameKey => statusEffectName;
        public string DescriptionKey => description;
        /// <summary>
        /// Joins the type name, asset name, name key and Guid into one identifying string.
        /// </summary>
        public string DebugName => $"{nameof(StatusEffectData)}-{name} ({NameKey} {Guid})";

        /// <summary>
        /// An unset reference or a non-string runtime key gives an empty string.
        /// </summary>
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        /// <summary>
        /// The large and class passive icons fall back to AssetAddressIcon rather than to an empty
        /// string, so a missing large icon resolves to the regular one and only a missing regular
        /// icon yields empty.
        /// </summary>
        public string AssetAddressIconLarge => assetAddressIconLarge?.RuntimeKey as string ?? AssetAddressIcon;
        public string AssetAddressIconClassPassive => assetAddressIconClassPassive?.RuntimeKey as string ?? AssetAddressIcon;
        public string AssetAddressStatusEffectFx => assetAddressStatusEffectFx?.RuntimeKey as string ?? string.Empty;

        public HelperData HelperData => helperData;
        /// <summary>
        /// False when no helper is assigned; otherwise the helper's own UseCounterBacking flag.
        /// </summary>
        public bool UseCounterBacking => helperData != null && helperData.UseCounterBacking;
        public bool HideNotification => hideNotification;
        public bool MergeVisualStacksAcrossInstances => mergeVisualStacksAcrossInstances;
        public string ClassPassiveStatusEffectNumeralReferenceGuid => classPassiveStatusEffectNumeralReferenceGuid;
        public bool IsRunPersistent => isRunPersistent;
        public bool DeferPhasedRemoval => deferPhasedRemoval;
        /// <summary>
        /// Wrapped read-only, but the returned object is the serialized list itself.
        /// </summary>
        public IReadOnlyList<string> OverwritesStatuses => overwritesStatuses;
        public IReadOnlyList<PlayerRecordVariableData> SourceAppliesStacksPlayerRecordUpdates => sourceAppliesStacksPlayerRecordUpdates;
        public bool IsStackable => isStackable;
        public int MaxStacks => maxStacks;
        public bool HideNumeralWhenOneStackCount => hideNumeralWhenOneStackCount;
        public bool IsChanneled => isChanneled;
        public bool RemoveAtEndOfCombat => removeAtEndOfCombat;
        public bool CreateNewInstancePerUnit => createNewInstancePerUnit;
        public bool CreateNewInstanceOnAdd => createNewInstanceOnAdd;
        public bool AllowInstantApplicationDuringAbilities => allowInstantApplicationDuringAbilities;

        public bool IsEffectCountdown => isEffectCountdown;
        public int EffectCountdownCount => effectCountdownCount;
        public bool EffectCountdownUsesTargeting => effectCountdownUsesTargeting;
        public bool EffectCountdownIgnoresBalanceScaling => effectCountdownIgnoresBalanceScaling;

        public IReadOnlyList<StatEntryData> StatEntries => statEntries;
        public IReadOnlyList<ProcEffect> ProcEffects => procEffects;

        /// <summary>
        /// The getters below return the stored value or list directly; lists come back as
        /// IReadOnlyList views of the serialized fields.
        /// </summary>
        public VisualizeInUILocation GetVisualizeInUILocation()
        {
            return visualizeInUILocation;
        }

        public StatusEffectStatAdjustmentMode GetStatAdjustmentMode()
        {
            return statAdjustmentMode;
        }

        public IReadOnlyList<ActionTagData> GetActionTags()
        {
            return actionTags;
        }

        public IReadOnlyList<HelperData> GetAdditionalHelperDatas()
        {
            return additionalHelperDatas;
        }

        /// <summary>
        /// One thing the status effect does when its proc type fires: the actions it runs and the
        /// conditions on the attached unit, the source and the context target that gate it.
        /// </summary>
        [Serializable]
        public sealed class ProcEffect
        {
            [SerializeField]
            private ProcType procType;

            /// <summary>
            /// A percent chance, limited to 0–100 in the inspector and 100 by default.
            /// </summary>
            [SerializeField]
            [Range(0, 100)]
            private int chanceToProc = 100;

            /// <summary>
            /// 0 means no limit.
            /// </summary>
            [SerializeField]
            private int procLimitPerCombatTurn;

            /// <summary>
            /// Both limits default to 0, which the per-turn field documents as no limit.
            /// </summary>
            [SerializeField]
            private int procLimitPerCombatEncounter;

            [SerializeField]
            private bool skipFirstCombatTurn;

            [SerializeField]
            private bool pauseOnProc;

            [SerializeField]
            [Localize(false)]
            private string procFloatingTextOverride = string.Empty;

            [SerializeField]
            private bool collapseMultiInstanceActions;

            [SerializeField]
            private bool disallowDuringCombatPreview;

            [SerializeField]
            private List<ActionData> actionDataList = new List<ActionData>();

            [SerializeField]
            private List<ActionTagData> actionTags = new List<ActionTagData>();

            [SerializeField]
            private List<PlayerRecordVariableData> procEffectPlayerRecordUpdates = new List<PlayerRecordVariableData>();

            /// <summary>
            /// Each condition comes in two forms: a single direct asset that the unit must have,
            /// read through a Try getter, and a GUID string list of effects it must not have,
            /// exposed read-only for the caller to resolve.
            /// </summary>
            [Header("Conditions")]
            [SerializeField]
            private StatusEffectData attachedHasStatusEffect;

            [ScriptableObjectToGuidList("Attached Does Not Have Status Effect", typeof(StatusEffectData))]
            [SerializeField]
            private List<string> attachedDoesNotHaveStatusEffectDataIds = new List<string>();

            [SerializeField]
            private StatusEffectData sourceHasStatusEffect;

            [ScriptableObjectToGuidList("Source Does Not Have Status Effect", typeof(StatusEffectData))]
            [SerializeField]
            private List<string> sourceDoesNotHaveStatusEffectDataIds = new List<string>();

            [SerializeField]
            private StatusEffectData contextTargetHasStatusEffect;

            [ScriptableObjectToGuidList("Context Target Does Not Have Status Effect", typeof(StatusEffectData))]
            [SerializeField]
            private List<string> contextTargetDoesNotHaveStatusEffectDataIds = new List<string>();

            /// <summary>
            /// All params are optional and default to 0, null or empty lists.
            /// </summary>
            [Header("Params")]
            [SerializeField]
            private int paramInt;

            /// <summary>
            /// A single status effect param held as a direct reference, alongside the GUID list
            /// paramStatusEffectDataIds that TryGetParamStatusEffects resolves.
            /// </summary>
            [SerializeField]
            private StatusEffectData paramStatusEffect;

            [ScriptableObjectToGuidList("Param Status Effects", typeof(StatusEffectData))]
            [SerializeField]
            private List<string> paramStatusEffectDataIds = new List<string>();

            [ScriptableObjectToGuidList("Param Books", typeof(StageBookData))]
            [SerializeField]
            private List<string> paramBookDataIds = new List<string>();

            /// <summary>
            /// Plain strings rather than GUIDs, returned as the live mutable list by
            /// GetParamOnChunkUnlockProcTags.
            /// </summary>
            [SerializeField]
            private List<string> paramOnChunkUnlockProcTags = new List<string>();

            [SerializeField]
            private PlayerRecordVariableData playerRecordVariableData;

            public ProcType ProcType => procType;
            public int ChanceToProc => chanceToProc;
            public int ProcLimitPerCombatTurn => procLimitPerCombatTurn;
            public int ProcLimitPerCombatEncounter => procLimitPerCombatEncounter;
            public bool SkipFirstCombatTurn => skipFirstCombatTurn;
            public bool PauseOnProc => pauseOnProc;
            public string ProcFloatingTextOverride => procFloatingTextOverride;
            public bool CollapseMultiInstanceActions => collapseMultiInstanceActions;
            public bool DisallowDuringCombatPreview => disallowDuringCombatPreview;
            public IReadOnlyList<PlayerRecordVariableData> ProcEffectPlayerRecordUpdates => procEffectPlayerRecordUpdates;
            public IReadOnlyList<string> AttachedDoesNotHaveStatusEffectDataIds => attachedDoesNotHaveStatusEffectDataIds;
            public IReadOnlyList<string> SourceDoesNotHaveStatusEffectDataIds => sourceDoesNotHaveStatusEffectDataIds;
            public IReadOnlyList<string> ContextTargetDoesNotHaveStatusEffectDataIds => contextTargetDoesNotHaveStatusEffectDataIds;
            public int ParamInt => paramInt;
            public PlayerRecordVariableData PlayerRecordVariableData => playerRecordVariableData;

            public IReadOnlyList<ActionData> GetActionDataList()
            {
                return actionDataList;
            }

            public IReadOnlyList<ActionTagData> GetActionTags()
            {
                return actionTags;
            }

            public List<string> GetParamOnChunkUnlockProcTags()
            {
                return paramOnChunkUnlockProcTags;
            }

            /// <summary>
            /// Each Try getter copies its field into the out parameter and returns whether the
            /// field compares unequal to null, so an unassigned condition reads as false.
            /// </summary>
            public bool TryGetAttachedHasStatusEffect(out StatusEffectData statusEffectData)
            {
                statusEffectData = attachedHasStatusEffect;
                return statusEffectData != null;
            }

            public bool TryGetSourceHasStatusEffect(out StatusEffectData statusEffectData)
            {
                statusEffectData = sourceHasStatusEffect;
                return statusEffectData != null;
            }

            public bool TryGetContextTargetHasStatusEffect(out StatusEffectData statusEffectData)
            {
                statusEffectData = contextTargetHasStatusEffect;
                return statusEffectData != null;
            }

            public bool TryGetParamStatusEffect(out StatusEffectData statusEffectData)
            {
                statusEffectData = paramStatusEffect;
                return statusEffectData != null;
            }

            /// <summary>
            /// Adds the param status effects to the list; false when there are none or one of
            /// them could not be found.
            /// </summary>
            public bool TryGetParamStatusEffects(List<StatusEffectData> statusEffectDatas, AssetLibrary assetLibrary)
            {
                // TryGetDataList runs first, so it is called even for an empty id list; the count
                // check then makes an empty list return false even when the lookup succeeded.
                // Whether entries are appended before a failed lookup returns depends on
                // AssetLibrary.
                return assetLibrary.TryGetDataList(paramStatusEffectDataIds, statusEffectDatas) && paramStatusEffectDataIds.Count > 0;
            }

            public bool TryGetParamBooks(List<StageBookData> stageBookDatas, AssetLibrary assetLibrary)
            {
                // Same pattern for stage books: a false result may mean there are no book ids or
                // that a lookup failed, and the two cases can't be told apart.
                return assetLibrary.TryGetDataList(paramBookDataIds, stageBookDatas) && paramBookDataIds.Count > 0;
            }
        }
    }
}
