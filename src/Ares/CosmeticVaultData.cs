/*
 * Holds integer tuning values for a cosmetic vault drop chance, and can be created from the
 * editor's asset menu. There is a base percent, several increases (per chunk, per guardian fight
 * until the next vault, per day without a drop with a start delay and a day cap, and for missing
 * cosmetics once a percentage threshold is met) and a decrease per vault seen within a day window,
 * capped by a vault count. The class only stores and exposes these numbers. It does no adding,
 * clamping or validation, so whatever reads them decides how they combine and are bounded.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(fileName = "CosmeticVaultData", menuName = "Artemis/CosmeticVaultData")]
    public class CosmeticVaultData : BaseData {
        [SerializeField] private int baseDropPercent;
        [SerializeField] private int percentIncreasePerChunk;
        [SerializeField] private int percentIncreasePerGuardianFightUntilNextVault;
        [SerializeField] private int percentIncreasePerDayWithoutDrop;
        [SerializeField] private int daysBeforePercentIncreaseApplies;
        [SerializeField] private int maxDaysToApplyPercentIncrease;
        [SerializeField] private int percentDecreasePerVaultsSeen;
        [SerializeField] private int numDaysToConsiderForSeenVaultDecrease;
        [SerializeField] private int maxVaultsToApplyPercentDecrease;
        [SerializeField] private int percentIncreaseForMissingCosmetics;
        [SerializeField] private int missingCosmeticPercentNecessaryToApplyIncrease;

        public int BaseDropPercent => baseDropPercent;
        public int PercentIncreasePerChunk => percentIncreasePerChunk;
        public int PercentIncreasePerGuardianFightUntilNextVault => percentIncreasePerGuardianFightUntilNextVault;
        public int PercentIncreasePerDayWithoutDrop => percentIncreasePerDayWithoutDrop;
        public int DaysBeforePercentIncreaseApplies => daysBeforePercentIncreaseApplies;
        public int MaxDaysToApplyPercentIncrease => maxDaysToApplyPercentIncrease;
        public int PercentDecreasePerVaultsSeen => percentDecreasePerVaultsSeen;
        public int NumDaysToConsiderForSeenVaultDecrease => numDaysToConsiderForSeenVaultDecrease;
        public int MaxVaultsToApplyPercentDecrease => maxVaultsToApplyPercentDecrease;
        public int PercentIncreaseForMissingCosmetics => percentIncreaseForMissingCosmetics;
        public int MissingCosmeticPercentNecessaryToApplyIncrease => missingCosmeticPercentNecessaryToApplyIncrease;
    }
}
