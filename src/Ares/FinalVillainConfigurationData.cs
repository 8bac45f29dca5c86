/*
 * Holds the tuning for the final villain and an optional challenge fight as a Unity asset. It
 * keeps two lists of player record conditions, a minimum and maximum count of combat encounters, a
 * chance value, and a gameplay tag descriptor with the tags it may replace. The counts mark when
 * the challenge fight becomes allowed and when it is forced. All members are read through
 * read-only accessors, and the chance is converted from its serialized FixWrapper to Fix on every
 * read.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "FinalVillainConfigurationData", menuName = "Artemis/FinalVillainCofigurationData")]
    public class FinalVillainConfigurationData : BaseData
    {
        // Conditions for encountering Final Villain
        [SerializeField]
        private List<PlayerRecordCondition> conditionsToFaceFinalVillain = new List<PlayerRecordCondition>();
        public IReadOnlyList<PlayerRecordCondition> ConditionsToFaceFinalVillain => conditionsToFaceFinalVillain;

        // Conditions for Challenge Fight
        [SerializeField]
        private List<PlayerRecordCondition> conditionsForChallengeFightToBecomeAvailable = new List<PlayerRecordCondition>();
        public IReadOnlyList<PlayerRecordCondition> ConditionsForChallengeFightToBecomeAvailable => conditionsForChallengeFightToBecomeAvailable;

        // Number of fights before Challenge Fight is available/forced
        [SerializeField]
        private int minCombatEncountersUntilChallengeFightAllowed = 0;
        /// <summary>
        /// Defaults to 0, while the forced limit below defaults to 1; the two values are stored
        /// independently of each other.
        /// </summary>
        public int MinCombatEncountersUntilChallengeFightAllowed => minCombatEncountersUntilChallengeFightAllowed;

        [SerializeField]
        private int maxCombatEncountersUntilChallengeFightForced = 1;
        public int MaxCombatEncountersUntilChallengeFightForced => maxCombatEncountersUntilChallengeFightForced;

        // Chance to encounter Challenge Fight
        [SerializeField]
        private FixWrapper chanceToEncounterChallengeFight = new FixWrapper(0.5f);
        /// <summary>
        /// The serialized default is built from the float 0.5 and returned as Fix.
        /// </summary>
        public Fix ChanceToEncounterChallengeFight => chanceToEncounterChallengeFight.ToFix();

        // Encounter tags for Challenge Fight
        [Header("Gameplay Tag for Challenge Fight")]
        [SerializeField, ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)] private string challengeFightConnectionDescriptor = string.Empty;
        /// <summary>
        /// Attributes mark both fields as GameplayTag connection descriptors for the editor, and
        /// the list starts empty.
        /// </summary>
        [SerializeField, ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)] private List<string> validTagsToReplaceForChallengeFight = new();
        public string ChallengeFightConnectionDescriptor => challengeFightConnectionDescriptor;
        public IReadOnlyList<string> ValidTagsToReplaceForChallengeFight => validTagsToReplaceForChallengeFight;


    }
}
