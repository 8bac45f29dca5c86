/*
 * Holds the serialized parameters for one action: an ActionGraph to run, action tags, and a fixed
 * set of typed parameter slots. The slots cover integers, percents, a range, a string, a bool,
 * resource, proc and pause types, and references to status effect, stat, unit, interactable,
 * totem, pickup, ability, player record, loot table and quest set data. Each getter returns its
 * field unchanged, with three exceptions. The status effect id prefers a live reference over a
 * stored string, and the two FX addresses are derived from component references. Nothing here
 * checks which slots a graph actually uses.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class ActionData : BaseData
    {
        public string DebugName => $"ActionData-{base.name} ({Guid})";

        public ActionGraph GetActionGraph()
        {
            return actionGraph;
        }

        public IReadOnlyList<ActionTagData> GetActionTags()
        {
            return actionTags;
        }

        public int GetParamInt()
        {
            return paramInt;
        }

        public int GetParamInt2()
        {
            return paramInt2;
        }

        public int GetParamPercent1()
        {
            return paramPercent1;
        }

        public int GetParamPercent2()
        {
            return paramPercent2;
        }

        public Range GetParamRange()
        {
            return paramRange;
        }

        public string GetParamString()
        {
            return paramString;
        }

        public bool GetParamBool()
        {
            return paramBool;
        }

        public string GetParamStatusEffectId()
        {
            // If a StatusEffectData is assigned, its Guid is returned; otherwise the read-only
            // stored string is used. That string defaults to empty, so callers get an empty string
            // when neither is set.
            return this.paramStatusEffectData != null ? paramStatusEffectData.Guid : this.paramStatusEffectId;
        }

        public ResourceType GetParamResourceType()
        {
            return paramResourceType;
        }

        public StatData GetParamStatData()
        {
            return paramStatData;
        }

        public UnitData GetParamUnitData()
        {
            return paramUnitData;
        }

        public InteractableData GetParamInteractableData()
        {
            return paramInteractableData;
        }

        public TotemData GetParamTotemData()
        {
            return paramTotemData;
        }

        public PickupData GetParamPickupData()
        {
            return paramPickupData;
        }

        public AbilityData GetParamAbilityData()
        {
            return paramAbilityData;
        }

        public PlayerRecordVariableData GetParamPlayerRecordVariableData()
        {
            return paramPlayerRecordVariableData;
        }

        public ProcType GetParamProcType()
        {
            return paramProcType;
        }

        public LootTableData GetParamLootTableData()
        {
            return paramLootTableData;
        }

        /// <summary>
        /// Both FX addresses are the referenced asset's GUID, or an empty string when no reference
        /// is assigned.
        /// </summary>
        public string AssetAddressGenericFx
            => vfx?.AssetGUID ?? string.Empty;

        public string AssetAddressDamageFx
            => damageFx?.AssetGUID ?? string.Empty;

        public QuestSetData GetParamQuestSetData()
        {
            return paramQuestSetData;
        }

        public StatusEffectProcPauseType GetStatusEffectProcPauseType()
        {
            return statusEffectProcPauseType;
        }

        [SerializeField] private ActionGraph actionGraph;
        [SerializeField] private List<ActionTagData> actionTags = new();
        /// <summary>
        /// Space only adds inspector spacing. The slots below are plain values the action graph may
        /// read.
        /// </summary>
        [Space] [SerializeField] private int paramInt;
        [SerializeField] private int paramInt2;
        /// <summary>
        /// Both percent slots default to 100 rather than 0 on a new asset, while the plain integer
        /// slots default to 0.
        /// </summary>
        [SerializeField] private int paramPercent1 = 100;
        [SerializeField] private int paramPercent2 = 100;
        [SerializeField] private Range paramRange = new Range(0, 3);
        [Localize(false)] [SerializeField] private string paramString = string.Empty;
        [SerializeField] private bool paramBool;
        [SerializeField, ReadOnly] private string paramStatusEffectId = string.Empty;
        [SerializeField] private ResourceType paramResourceType = ResourceType.NONE;

        /// <summary>
        /// When assigned, this reference takes precedence over paramStatusEffectId in
        /// GetParamStatusEffectId.
        /// </summary>
        [SerializeField] private StatusEffectData paramStatusEffectData;

        [SerializeField] private StatData paramStatData;
        [SerializeField] private UnitData paramUnitData;
        [SerializeField] private InteractableData paramInteractableData;
        [SerializeField] private TotemData paramTotemData;
        [SerializeField] private PickupData paramPickupData;
        [SerializeField] private AbilityData paramAbilityData;
        [SerializeField] private PlayerRecordVariableData paramPlayerRecordVariableData;
        /// <summary>
        /// ProcType.None is the default, so an asset that never sets this slot reports no proc
        /// type.
        /// </summary>
        [SerializeField, ActionNodeProcsOnly] private ProcType paramProcType = ProcType.None;
        [SerializeField] private LootTableData paramLootTableData;
        [SerializeField] private QuestSetData paramQuestSetData;
        [SerializeField] private StatusEffectProcPauseType statusEffectProcPauseType;

        [Tooltip("FX that can be triggered by this Action's Graph")]
        [SerializeField] private ComponentReferenceFxController vfx;
        
        [Tooltip ( "FX that can be triggered by this Action's Graph, but only if its causing damage" )]
        [SerializeField] private ComponentReferenceFxDamageVictim damageFx;
    }
}
