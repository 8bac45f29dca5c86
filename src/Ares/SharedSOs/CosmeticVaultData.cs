using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Every field defaults to 0 and is a whole number, so percentages have no fractional part. An
    /// unedited asset gives a base chance of 0 with no modifiers.
    /// </summary>
    [CreateAssetMenu(fileName = "CosmeticVaultData", menuName = "Artemis/CosmeticVaultData")]
    public class CosmeticVaultData : BaseData
    {
        /// <summary>
        /// Base percent chance to drop any vault reward (if next drop chance can drop)
        /// </summary>
        public int BaseDropPercent {get => baseDropPercent;}
		
        /// <summary>
        /// Adds certain % to next drop chance per chunk
        /// </summary>
        public int PercentIncreasePerChunk {get => percentIncreasePerChunk;}
		
        /// <summary>
        /// Adds certain % to next drop chance per guardian fight until next vault, via FTUE, Act complete, or other means of new vault
        /// </summary>
        public int PercentIncreasePerGuardianFightUntilNextVault {get => percentIncreasePerGuardianFightUntilNextVault;}
		
        /// <summary>
        /// Bonus next vault drop chance per real day that has passed since new vaults received (says days without a next vault)
        /// </summary>
        public int PercentIncreasePerDayWithoutDrop {get => percentIncreasePerDayWithoutDrop;}
		
        /// <summary>
        /// The day and vault counts below are stored exactly as entered. Nothing here rejects
        /// negative values, or a maximum set below the threshold it is paired with.
        /// </summary>
        public int DaysBeforePercentIncreaseApplies {get => daysBeforePercentIncreaseApplies;}
		
        public int MaxDaysToApplyPercentIncrease {get => maxDaysToApplyPercentIncrease;}
        
        public int PercentDecreasePerVaultsSeen {get => percentDecreasePerVaultsSeen;}
		
        public int NumDaysToConsiderForSeenVaultDecrease {get => numDaysToConsiderForSeenVaultDecrease;}
		
        public int MaxVaultsToApplyPercentDecrease {get => maxVaultsToApplyPercentDecrease;}
		
        /// <summary>
        /// A bonus and its required threshold are stored side by side. Both are whole numbers, and
        /// their relation is not checked here.
        /// </summary>
        public int PercentIncreaseForMissingCosmetics{get => percentIncreaseForMissingCosmetics;}
		
        public int MissingCosmeticPercentNecessaryToApplyIncrease {get => missingCosmeticPercentNecessaryToApplyIncrease;}

        [SerializeField] private int baseDropPercent = 0;
        [SerializeField] private int percentIncreasePerChunk = 0;
        [SerializeField] private int percentIncreasePerGuardianFightUntilNextVault = 0;
        [SerializeField] private int percentIncreasePerDayWithoutDrop = 0;
        [SerializeField] private int daysBeforePercentIncreaseApplies = 0;
        [SerializeField] private int maxDaysToApplyPercentIncrease = 0;
        [SerializeField] private int percentDecreasePerVaultsSeen = 0;
        [SerializeField] private int numDaysToConsiderForSeenVaultDecrease = 0;
        [SerializeField] private int maxVaultsToApplyPercentDecrease = 0;
        [SerializeField] private int percentIncreaseForMissingCosmetics = 0;
        [SerializeField] private int missingCosmeticPercentNecessaryToApplyIncrease = 0;
    }
}
