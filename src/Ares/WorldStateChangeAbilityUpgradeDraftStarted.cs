/*
 * Describes the opening of an ability-upgrade draft: the entity that drafts, the interactable it
 * used, the upgrades offered, the ability in use that each upgrade is mapped to, and the reroll
 * rules. The constructor supplies every value, and consumers read them back through properties
 * with private setters.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeAbilityUpgradeDraftStarted : WorldStateChange
    {
        /// <summary>
        /// Relevant for local client
        /// </summary>
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Relevant for local client
        /// </summary>
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public List<LansaLix.Ares.SharedSOs.AbilityUpgradeData> AbilityUpgradeDatas { get; private set; } = new List<LansaLix.Ares.SharedSOs.AbilityUpgradeData>();
        /// <summary>
        /// The keys are the upgrade data objects themselves, so lookups rely on
        /// AbilityUpgradeData's equality, and each key leads to a Handle&lt;AbilityInUse&gt;.
        /// </summary>
        public Dictionary<LansaLix.Ares.SharedSOs.AbilityUpgradeData, Handle<AbilityInUse>> AbilityUpgradeToInUseMap { get; private set; } = new Dictionary<LansaLix.Ares.SharedSOs.AbilityUpgradeData, Handle<AbilityInUse>>();
        public bool IsRerollAllowed { get; private set; } = false;
        public CurrencyType RerollCostCurrencyType { get; private set; } = CurrencyType.NONE;
        public int RerollCostAmount { get; private set; } = 0;

        public WorldStateChangeAbilityUpgradeDraftStarted( EntityHandle setHandle,
            EntityHandle setInteractableHandle,
            List<LansaLix.Ares.SharedSOs.AbilityUpgradeData> setAbilityUpgradeDatas,
            Dictionary<LansaLix.Ares.SharedSOs.AbilityUpgradeData, Handle<AbilityInUse>> setUpgradeMap,
            bool setIsRerollAllowed,
            CurrencyType setRerollCostCurrencyType,
            int setRerollCostAmount )
        {
            Log.Assert( LogGroups.Gameplay, setHandle.IsValid );
            Log.Assert( LogGroups.Gameplay, setInteractableHandle.IsValid );
            SourceEntityHandle = setHandle;
            InteractableHandle = setInteractableHandle;
            // The list and the dictionary are stored by reference, not copied, so later changes
            // the caller makes to either collection show through these properties. The empty
            // collections from the field initialisers are replaced.
            AbilityUpgradeDatas = setAbilityUpgradeDatas;
            AbilityUpgradeToInUseMap = setUpgradeMap;
            IsRerollAllowed = setIsRerollAllowed;
            RerollCostCurrencyType = setRerollCostCurrencyType;
            RerollCostAmount = setRerollCostAmount;
        }
    }
}
