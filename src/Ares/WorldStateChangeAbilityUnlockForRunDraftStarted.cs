/*
 * Records, as a world state change, that an ability draft for the current run has opened: which
 * unit drafts, at which interactable, which abilities are offered, and whether a reroll is allowed
 * and at what price. The constructor sets every value, and consumers read them through properties
 * with private setters.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeAbilityUnlockForRunDraftStarted : WorldStateChange
    {
        /// <summary>
        /// Relevant for local client
        /// </summary>
        public EntityHandle DraftingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Relevant for local client and so client rendering can hook to state change
        /// </summary>
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public List<LansaLix.Ares.SharedSOs.AbilityData> AbilitiesToDraft { get; private set; } = new List<LansaLix.Ares.SharedSOs.AbilityData>();
        public bool IsRerollAllowed { get; private set; } = false;
        public CurrencyType RerollCostCurrencyType { get; private set; } = CurrencyType.NONE;
        public int RerollCostAmount { get; private set; } = 0;

        public WorldStateChangeAbilityUnlockForRunDraftStarted( EntityHandle setDraftingUnitHandle, 
            EntityHandle setInteractableHandle, 
            IEnumerable<LansaLix.Ares.SharedSOs.AbilityData> setAbilitiesToDraft,
            bool setIsRerollAllowed,
            CurrencyType setRerollCostCurrencyType,
            int setRerollCostAmount )
        {
            // The drafting unit and the interactable must both be valid handles, checked with
            // Log.Assert in the Gameplay log group.
            Log.Assert( LogGroups.Gameplay, setDraftingUnitHandle.IsValid );
            Log.Assert( LogGroups.Gameplay, setInteractableHandle.IsValid );
            DraftingUnitHandle = setDraftingUnitHandle;
            InteractableHandle = setInteractableHandle;
            // AbilitiesToDraft keeps the list instance made by its field initialiser, and
            // ShallowCopyTo fills it from the sequence passed in; the sequence itself is not
            // stored.
            setAbilitiesToDraft.ShallowCopyTo( AbilitiesToDraft );
            IsRerollAllowed = setIsRerollAllowed;
            RerollCostCurrencyType = setRerollCostCurrencyType;
            RerollCostAmount = setRerollCostAmount;
        }
    }
}
