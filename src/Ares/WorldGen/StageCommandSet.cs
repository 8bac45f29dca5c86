/*
 * Editor-made asset that sets per-chunk gameplay tag options for stage generation. It holds three
 * things: a cap on instances per gameplay tag, a default number of choices per chunk, and a list
 * of tag choice groups. Each choice group can attach tag restrictions to specific choice indices,
 * looked up by index.
 */
using FixedPointy;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Command Set")]
    public class StageCommandSet : BaseData
    {
        [Serializable]
        public class TagEntry
        {
            [ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)]
            [SerializeField] private string gameplayTag = string.Empty;
            /// <summary>
            /// Looked up by MaxCountForGameplayTag; defaults to 0 when left unset.
            /// </summary>
            [SerializeField] private int maxInstances = 0;

            public string GameplayTag => gameplayTag;
            public int MaxInstances => maxInstances;
        }

        [Serializable]
        public class GameplayTagChoices
        {
            [ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)]
            [SerializeField] private List<string> gameplayTags = new List<string>();
            /// <summary>
            /// Stored as a serializable wrapper and converted to Fix on every read of
            /// ChanceForExtraChoice.
            /// </summary>
            [SerializeField] private FixWrapper chanceForExtraChoice = new FixWrapper(Fix.Zero);
            [SerializeField] private List<GameplayTagChoiceRestriction> tagChoiceRestrictions = new List<GameplayTagChoiceRestriction>();
            [SerializeField] private int visualTier = 0;

            public List<string> GameplayTags => gameplayTags;
            public Fix ChanceForExtraChoice => chanceForExtraChoice.ToFix();
            public List<GameplayTagChoiceRestriction> TagChoiceRestrictions => tagChoiceRestrictions;
            public int VisualTier => visualTier;

            /// <summary>
            /// Returns the first restriction whose ChoiceIndex equals the argument. Later
            /// restrictions with the same index are never found.
            /// </summary>
            public bool TryGetTagChoiceRestrictionForChoiceIndex(int choiceIndex, out GameplayTagChoiceRestriction result)
            {
                foreach (GameplayTagChoiceRestriction restriction in tagChoiceRestrictions)
                {
                    if (restriction.ChoiceIndex == choiceIndex)
                    {
                        result = restriction;
                        return true;
                    }
                }
                // With no restriction for this index, result is null and the method returns false,
                // so callers must check the return value before using result.
                result = null;
                return false;
            }
        }

        [Serializable]
        public class GameplayTagChoiceRestriction
        {
            [SerializeField] private int choiceIndex = 0;
            [ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)]
            [SerializeField] private List<string> gameplayTags = new List<string>();

            public int ChoiceIndex => choiceIndex;
            public List<string> GameplayTags => gameplayTags;
        }

        /// <summary>
        /// Defaults to 2 choices for each chunk.
        /// </summary>
        [SerializeField] private int numDefaultChoicesPerChunk = 2;
        [SerializeField] private List<TagEntry> tagEntries = new List<TagEntry>();
        [SerializeField] private List<GameplayTagChoices> tagChoices = new List<GameplayTagChoices>();

        public int NumDefaultChoicesPerChunk => numDefaultChoicesPerChunk;
        public List<TagEntry> TagEntries => tagEntries;
        public List<GameplayTagChoices> TagChoices => tagChoices;

        /// <summary>
        /// Linear scan that returns MaxInstances of the first entry with an equal tag. A tag with
        /// no entry gives 0, the same value an entry with zero instances gives.
        /// </summary>
        public int MaxCountForGameplayTag(string gameplayTag)
        {
            foreach(TagEntry entry in  tagEntries)
            {
                if (entry.GameplayTag == gameplayTag)
                    return entry.MaxInstances;
            }
            return 0;
        }
    }
}
