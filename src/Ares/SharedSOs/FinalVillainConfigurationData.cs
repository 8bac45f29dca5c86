/*
 * Holds settings for a Unity asset that designers edit in the inspector. These are two lists of
 * player-record conditions, encounter-count bounds and a chance for challenge fights, and
 * gameplay-tag strings, with each private serialized field exposed through a read-only property.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Adds an entry to the editor's Create menu so instances are saved as assets under this
    /// default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "FinalVillainConfigurationData", menuName = "Artemis/FinalVillainCofigurationData")]
    public class FinalVillainConfigurationData : BaseData
    {
        [SerializeField]
        private List<PlayerRecordCondition> conditionsToFaceFinalVillain = new List<PlayerRecordCondition>();
        /// <summary>
        /// Typed as IReadOnlyList, so callers see no adding or removing methods through this
        /// property.
        /// </summary>
        public IReadOnlyList<PlayerRecordCondition> ConditionsToFaceFinalVillain => conditionsToFaceFinalVillain;

        [SerializeField]
        private List<PlayerRecordCondition> conditionsForChallengeFightToBecomeAvailable = new List<PlayerRecordCondition>();

        public IReadOnlyList<PlayerRecordCondition> ConditionsForChallengeFightToBecomeAvailable => conditionsForChallengeFightToBecomeAvailable;

        [SerializeField]
        private int minCombatEncountersUntilChallengeFightAllowed;

        /// <summary>
        /// Number of combat encounters required between Challenge fights. <br />
        /// Set to 0 for no min requirement.
        /// </summary>
        public int MinCombatEncountersUntilChallengeFightAllowed => minCombatEncountersUntilChallengeFightAllowed;

        /// <summary>
        /// New assets start at 1 rather than 0.
        /// </summary>
        [SerializeField]
        private int maxCombatEncountersUntilChallengeFightForced = 1;

        /// <summary>
        /// Number of combat encounters which will force a Challenge Fight to appear.
        /// </summary>
        public int MaxCombatEncountersUntilChallengeFightForced => maxCombatEncountersUntilChallengeFightForced;

        /// <summary>
        /// Stored as a FixWrapper, which Unity serializes, defaulting to 0.5; the property converts
        /// it with ToFix on every read.
        /// </summary>
        [SerializeField]
        private FixWrapper chanceToEncounterChallengeFight = new FixWrapper(0.5f);
        public Fix ChanceToEncounterChallengeFight => chanceToEncounterChallengeFight.ToFix();

        [SerializeField]
        [Header("Gameplay Tag for Challenge Fight")]
        [ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)]
        private string challengeFightConnectionDescriptor = string.Empty;
        /// <summary>
        /// Stays an empty string until set in the inspector.
        /// </summary>
        public string ChallengeFightConnectionDescriptor => challengeFightConnectionDescriptor;

        [ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)]
        [SerializeField]
        private List<string> validTagsToReplaceForChallengeFight = new List<string>();
        public IReadOnlyList<string> ValidTagsToReplaceForChallengeFight => validTagsToReplaceForChallengeFight;
    }
}
