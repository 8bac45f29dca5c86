/*
 * Describes one stage mutator as serialized data. It holds a difficulty adjustment, mutator
 * elements, amounts granted on selection, random draft settings, draft allow and block lists kept
 * as string ids, and daily challenge tags and weight. Its display name comes through the linked
 * helper data. The list-typed getters hand out the live serialized lists, and the draft filter
 * lists are typed read-only.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [PublicAPI]
    public sealed class StageMutatorData : BaseData, INameable
    {
        [SerializeField]
        int difficultyAdjustment;
        [SerializeField]
        List<StageMutatorDataElement> mutatorElements = new List<StageMutatorDataElement>();

        [SerializeField, AssertNotNull]
        HelperData helperData;

        [SerializeField]
        int runCurrencyGainedOnSelection;

        [SerializeField]
        int glyphsGainedOnSelection;

        [SerializeField]
        int abilityDraftForcedRandomDraftCount;

        [SerializeField]
        AbilityDraftData abilityDraftDataForRandomDraft;

        [SerializeField]
        bool isHiddenFromUI;

        [SerializeField]
        List<string> dailyChallengeTags = new List<string>();

        [SerializeField]
        private float dailyChallengeWeight = 1f;

        /// <summary>
        /// This needs helperData to be assigned, because reading it otherwise throws.
        /// </summary>
        public string NameKey => this.helperData.NameKey;

        /// <summary>
        /// Combines the Unity object name, the localization key and the inherited Guid, for example
        /// "StageMutatorData-Foo (key guid)". Because it reads NameKey, it also needs helper data.
        /// </summary>
        public string DebugName => "StageMutatorData-" + name + " (" + NameKey + " " + Guid + ")";

        public int DifficultyAdjustment => this.difficultyAdjustment;

        public List<StageMutatorDataElement> MutatorElements => mutatorElements;

        public HelperData HelperData => this.helperData;

        public int RunCurrencyGainedOnSelection => this.runCurrencyGainedOnSelection;

        public int GlyphsGainedOnSelection => this.glyphsGainedOnSelection;

        public int AbilityDraftForcedRandomDraftCount => this.abilityDraftForcedRandomDraftCount;

        /// <summary>
        /// Reports whether a draft data asset is assigned for forced random drafts. The out value
        /// receives the field in either case, so it is null when the result is false.
        /// </summary>
        public bool TryGetAbilityDraftData(out AbilityDraftData value)
        {
            bool result = this.abilityDraftDataForRandomDraft != null;
            value = this.abilityDraftDataForRandomDraft;
            return result;
        }

        public bool IsHiddenFromUI => this.isHiddenFromUI;

        /// <summary>
        /// Each draft filter is a list of string ids, and its attribute ties the list to an asset
        /// type: ActionTagData for the tag lists, and EquipmentData or AbilityData for the blocked
        /// lists.
        /// </summary>
        [ScriptableObjectToGuidList("Allowed Draft Vestige Tag", typeof(ActionTagData))]
        [SerializeField] List<string> allowedDraftVestigeActionTagDataIds = new List<string>();
        public IReadOnlyList<string> AllowedDraftVestigeActionTagDataIds => allowedDraftVestigeActionTagDataIds;

        [ScriptableObjectToGuidList("Blocked Draft Vestige", typeof(EquipmentData))]
        [SerializeField] List<string> blockedDraftVestigeDataIds = new List<string>();
        public IReadOnlyList<string> BlockedDraftVestigeDataIds => blockedDraftVestigeDataIds;

        [ScriptableObjectToGuidList("Allowed Draft Ability Tag", typeof(ActionTagData))]
        [SerializeField] List<string> allowedDraftAbilityActionTagDataIds = new List<string>();
        public IReadOnlyList<string> AllowedDraftAbilityActionTagDataIds => allowedDraftAbilityActionTagDataIds;

        [ScriptableObjectToGuidList("Blocked Draft Ability", typeof(AbilityData))]
        [SerializeField] List<string> blockedDraftAbilityDataIds = new List<string>();
        public IReadOnlyList<string> BlockedDraftAbilityDataIds => blockedDraftAbilityDataIds;
        /// <summary>
        /// The tag list is returned as the live serialized list, not a copy, and the weight
        /// defaults to 1 unless it is edited.
        /// </summary>
        public List<string> GetDailyChallengeTags() => dailyChallengeTags;
        public float GetDailyChallengeWeight() => dailyChallengeWeight;
    }
}
