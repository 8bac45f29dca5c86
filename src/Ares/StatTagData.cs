/*
 * Configuration asset that ties action tags to stats for damage, weakness, resistance and draft
 * find purposes. Nested serializable entry classes pair an action tag, a stat or both, some with a
 * multiplier or a threshold. The asset keeps one list per purpose and exposes each as an
 * IEnumerable. It also holds flags, all defaulting to false, that switch tag-based draft find
 * behaviour on for each draft kind. Nothing here computes results; consumers read the entries and
 * apply them.
 */
using FixedPointy;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [PublicAPI, CreateAssetMenu(fileName = "StatTagData", menuName = "Artemis/StatTagData")]
    public sealed class StatTagData : BaseData
    {
        [Serializable]
        public class StatTagDataEntry
        {
            [SerializeField, AssertNotNull]
            ActionTagData actionTag;

            [SerializeField]
            StatData statData;

            /// <summary>
            /// Stored as a FixWrapper for serialization and converted to the fixed-point Fix type
            /// by ToFix on each read. It defaults to FixWrapper.One.
            /// </summary>
            [SerializeField]
            FixWrapper damageMultiplier = FixWrapper.One;

            public ActionTagData GetActionTag() => this.actionTag;

            public StatData GetStatData() => this.statData;

            public Fix GetDamageMultiplier() => this.damageMultiplier.ToFix();
        }

        /// <summary>
        /// Uses the same tag-and-stat pairing as StatTagDataEntry but has no multiplier; the
        /// resistance list is made of these.
        /// </summary>
        [Serializable]
        public class FlatStatTagDataEntry
        {
            [SerializeField, AssertNotNull]
            ActionTagData actionTag;

            [SerializeField]
            StatData statData;

            public ActionTagData GetActionTag() => this.actionTag;

            public StatData GetStatData() => this.statData;
        }

        /// <summary>
        /// Pairs a stat with a multiplier but has no action tag; the binding-only multiplier list
        /// is made of these.
        /// </summary>
        [Serializable]
        public class StatTagDamageMultiplierDataEntry
        {
            [SerializeField]
            StatData statData;

            [SerializeField]
            FixWrapper damageMultiplier = FixWrapper.One;

            public StatData GetStatData() => this.statData;

            public Fix GetDamageMultiplier() => this.damageMultiplier.ToFix();
        }

        [Serializable]
        public class StatTagFindMultiplierDataEntry
        {
            [SerializeField, AssertNotNull]
            ActionTagData actionTag;

            [SerializeField, AssertNotNull]
            StatData statData;

            /// <summary>
            /// Unlike the damage multipliers, this is a Fix field serialized directly rather than a
            /// FixWrapper, so it is returned without conversion.
            /// </summary>
            [SerializeField]
            Fix findMultiplier = Fix.One;

            public ActionTagData ActionTag => this.actionTag;
            public StatData StatData => this.statData;
            public Fix FindMultiplier => findMultiplier;
        }
        [Serializable]
        public class StatTagGuaranteedAbilityFindDataEntry
        {
            [SerializeField, AssertNotNull]
            ActionTagData actionTag;

            [SerializeField, AssertNotNull]
            StatData statData;

            public ActionTagData ActionTag => this.actionTag;

            public StatData StatData => this.statData;
        }

        /// <summary>
        /// Pairs a stat threshold with a count of additional tickets. Nothing here sorts the
        /// entries or validates the thresholds, so the list keeps the order in which it was
        /// authored.
        /// </summary>
        [Serializable]
        public class StatTagFindBonusTicketCurveEntry
        {
            [SerializeField]
            int statThreshold;

            [SerializeField]
            int additionalTickets;

            public int StatThreshold => this.statThreshold;

            public int AdditionalTickets => this.additionalTickets;
        }

        [SerializeField]
        List<StatTagDataEntry> statTagEntries = new List<StatTagDataEntry>();

        /// <summary>
        /// Each list below is exposed as an IEnumerable over the serialized list itself, so
        /// enumeration reflects any edits made to the asset.
        /// </summary>
        public IEnumerable<StatTagDataEntry> StatTagEntries => this.statTagEntries;

        [SerializeField]
        List<StatTagDamageMultiplierDataEntry> bindingOnlyMultiplierStats = new List<StatTagDamageMultiplierDataEntry>();

        public IEnumerable<StatTagDamageMultiplierDataEntry> BindingOnlyMultiplierStats => this.bindingOnlyMultiplierStats;
        /// <summary>
        /// Weakness entries reuse StatTagDataEntry, so each one also carries a damage multiplier.
        /// </summary>
        [SerializeField]
        List<StatTagDataEntry> weaknessTagEntries = new List<StatTagDataEntry>();

        public IEnumerable<StatTagDataEntry> WeaknessTagEntries => this.weaknessTagEntries;

        [SerializeField]
        List<FlatStatTagDataEntry> resistanceTagEntries = new List<FlatStatTagDataEntry>();

        public IEnumerable<FlatStatTagDataEntry> ResistanceTagEntries => this.resistanceTagEntries;

        [SerializeField]
        List<StatTagFindMultiplierDataEntry> draftFindMultiplierStatTagEntries = new List<StatTagFindMultiplierDataEntry>();

        public IEnumerable<StatTagFindMultiplierDataEntry> DraftFindMultiplierStatTagEntries => this.draftFindMultiplierStatTagEntries;

        [SerializeField]
        List<StatTagGuaranteedAbilityFindDataEntry> guaranteedAbilityFindDataEntries = new List<StatTagGuaranteedAbilityFindDataEntry>();

        /// <summary>
        /// Despite its singular name, this property returns the whole guaranteed-ability list.
        /// </summary>
        public IEnumerable<StatTagGuaranteedAbilityFindDataEntry> GuaranteedAbilityFindDataEntry => this.guaranteedAbilityFindDataEntries;

        [SerializeField]
        List<StatTagFindBonusTicketCurveEntry> draftFindBonusTicketCurveEntries = new List<StatTagFindBonusTicketCurveEntry>();

        public IEnumerable<StatTagFindBonusTicketCurveEntry> DraftFindBonusTicketCurveEntries => this.draftFindBonusTicketCurveEntries;

        /// <summary>
        /// Each of these feature flags defaults to false and is only turned on by editing the
        /// asset.
        /// </summary>
        [SerializeField]
        bool enableAbilityUnlockDraftFindBonusForTags = false;

        public bool EnableAbilityUnlockDraftFindBonusForTags => this.enableAbilityUnlockDraftFindBonusForTags;

        [SerializeField]
        bool enableAbilityUpgradeDraftFindBonusForTags = false;

        public bool EnableAbilityUpgradeDraftFindBonusForTags => this.enableAbilityUpgradeDraftFindBonusForTags;

        [SerializeField]
        bool enableAbilityUpgradeSingleRandomDraftFindBonusForTags = false;

        public bool EnableAbilityUpgradeSingleRandomDraftFindBonusForTags => this.enableAbilityUpgradeSingleRandomDraftFindBonusForTags;

        [SerializeField]
        bool enableStatusEffectUnlockDraftFindBonusForTags = false;

        public bool EnableStatusEffectUnlockDraftFindBonusForTags => this.enableStatusEffectUnlockDraftFindBonusForTags;

        [SerializeField]
        bool enableItemDraftFindBonusForTags = false;
        public bool EnableItemDraftFindBonusForTags => this.enableItemDraftFindBonusForTags;

        [SerializeField]
        private bool enableGuaranteedAbilityDraftForTags = false;
        public bool EnableGuaranteedAbilityDraftForTags => this.enableGuaranteedAbilityDraftForTags;
    }
}
