/*
 * Holds the designer-set settings for starting a run: book counts, the initial and true-villain
 * stages, villain and book pools, book overrides, and per-tier stage generation scaling. Tier
 * lookups scan the difficultyScalingData list and fall back to a separate default entry when no
 * tier matches. The interstitial check uses the same list plus that fallback, so a stage counts as
 * interstitial if any entry or the fallback names it.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs.WorldGen;
using UnityEngine;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Contains metadata to configure a new run
    /// </summary>
    public sealed class RunConfigurationData : BaseData
    {
        public int NumBooksPerRun => numBooksPerRun;

        public int NumBooksPerChoice => numBooksPerChoice;

        public bool InterstitialBeforeVillain => interstitialBeforeVillain;

        public Stage InitialStage => initialStage;

        /// <summary>
        /// AvailableVillains and AvailableBooks return the live List, so callers can change those
        /// pools, while BookOverrides and BooksUnavailableInFirstSelection are exposed as
        /// IReadOnlyList.
        /// </summary>
        public List<VillainData> AvailableVillains => availableVillains;

        public List<StageBookData> AvailableBooks => availableBooks;

        public IReadOnlyList<BookOverride> BookOverrides => bookOverrides;

        public IReadOnlyList<StageBookData> BooksUnavailableInFirstSelection => booksUnavailableInFirstSelection;

        public bool RandomizeVillainAndRunQuest => randomizeVillainAndRunQuest;

        public StageMutatorListData AvailableBookMutators => availableBookMutators;

        public StageGenerationDifficultyScalingData DifficultyScalingDataFallback => difficultyScalingDataFallback;

        public List<StageGenerationDifficultyScalingData> DifficultyScalingData => difficultyScalingData;

        public InteractableData TrueVillainVoteInteractable => trueVillainVoteInteractable;

        public Stage TrueVillainStage => trueVillainStage;

        [SerializeField]
        private int numBooksPerRun;

        [SerializeField]
        private int numBooksPerChoice;

        [SerializeField]
        private bool interstitialBeforeVillain;

        [AssertNotNull]
        [SerializeField]
        private Stage initialStage;

        [SerializeField]
        private bool randomizeVillainAndRunQuest;

        [SerializeField]
        [AssertNotNull]
        private List<VillainData> availableVillains = new List<VillainData>();

        [SerializeField]
        private List<StageBookData> availableBooks = new List<StageBookData>();

        [SerializeField]
        private List<BookOverride> bookOverrides = new List<BookOverride>();

        [SerializeField]
        private List<StageBookData> booksUnavailableInFirstSelection = new List<StageBookData>();

        [SerializeField]
        [AssertNotNull]
        private StageMutatorListData availableBookMutators;

        /// <summary>
        /// Initialized inline so a newly created asset already has a fallback instance for
        /// GetDifficultyScalingDataForTier to return when no list entry matches.
        /// </summary>
        [SerializeField]
        private StageGenerationDifficultyScalingData difficultyScalingDataFallback = new StageGenerationDifficultyScalingData();

        [SerializeField]
        private List<StageGenerationDifficultyScalingData> difficultyScalingData = new List<StageGenerationDifficultyScalingData>();

        [SerializeField]
        private InteractableData trueVillainVoteInteractable;

        [SerializeField]
        private Stage trueVillainStage;

        /// <summary>
        /// Linear scan that returns the first entry whose Tier equals the argument, so with
        /// duplicate tiers the earlier entry wins; e.g. with entries of tiers 1, 2, 2, asking for
        /// tier 2 returns the second element, and asking for tier 4 returns the fallback.
        /// </summary>
        public StageGenerationDifficultyScalingData GetDifficultyScalingDataForTier(int tier)
        {
            foreach (StageGenerationDifficultyScalingData scalingData in difficultyScalingData)
            {
                if (scalingData.Tier == tier)
                {
                    return scalingData;
                }
            }
            return difficultyScalingDataFallback;
        }

        /// <summary>
        /// Compares the Guid string against each list entry's InterstitialStage and then the
        /// fallback's, relying on every entry having an InterstitialStage assigned, as its
        /// AssertNotNull marks.
        /// </summary>
        public bool IsStageInterstitialStage(string stageGuid)
        {
            foreach (StageGenerationDifficultyScalingData scalingData in difficultyScalingData)
            {
                if (scalingData.InterstitialStage.Guid == stageGuid)
                {
                    return true;
                }
            }
            return difficultyScalingDataFallback.InterstitialStage.Guid == stageGuid;
        }
    }
}
