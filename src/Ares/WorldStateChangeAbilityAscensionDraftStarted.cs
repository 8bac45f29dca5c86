/*
 * Carries an ability ascension draft offered to a player unit at an interactable: the ability to
 * ascend, the candidate ascensions, and the reroll terms. The public constructor chains to a
 * private one that checks and sets the two entity handles, then fills in the draft fields.
 * CreateForNoOptions calls only the private constructor, so the ability handle stays invalid, the
 * ability stays null and the list stays empty.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares {
    /// <summary>
    /// WorldStateChange that represents server telling client that a Ability ascension draft has been started. SupportsPrediction is not
    /// implemented as this is an ascension chosen by player and not from player lifecycle prediction.
    /// </summary>
    public sealed class WorldStateChangeAbilityAscensionDraftStarted : WorldStateChange {
        public EntityHandle   PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle   InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public WorldHandle.Handle<AbilityInUse> AbilityInUseToAscendHandle { get; private set; } = WorldHandle.Handle<AbilityInUse>.Invalid;
        public AbilityData AbilityToAscend { get; private set; }
        /// <summary>
        /// The list is created here and filled with AddRange in the constructor, so it holds a copy
        /// of the passed elements, is never null, and is empty for a no-options draft.
        /// </summary>
        public List<AbilityData>       AbilityAscensions   { get; private set; } = new List<AbilityData>();
        public bool IsRerollAllowed { get; private set; }
        public CurrencyType            RerollCostCurrencyType    { get; private set; }
        public int                     RerollCostAmount { get; private set; }

        public WorldStateChangeAbilityAscensionDraftStarted(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle, 
            WorldHandle.Handle<AbilityInUse>setAbilityInUseToAscendHandle, AbilityData setAbilityToAscend, IReadOnlyList<AbilityData> setAbilityAscensions, 
            bool setIsRerollAllowed, CurrencyType setRerollCostCurrencyType, int setRerollCostAmount): this(setPlayerUnitHandle, setInteractableHandle) {

            // Both asserts allow an invalid handle or a null ability only when the ascension list
            // is empty; for example, a draft with three ascensions needs both to be set.
            Log.Assert(LogGroups.Gameplay, setAbilityInUseToAscendHandle.IsValid || setAbilityAscensions.Count == 0, "Expected setAbilityInUseToAscendHandle be valid for non-empty draft");
            Log.Assert(LogGroups.Gameplay, setAbilityToAscend != null || setAbilityAscensions.Count == 0, "Expected setAbilityToAscend to not be null for non-empty draft");

            AbilityInUseToAscendHandle = setAbilityInUseToAscendHandle;
            AbilityToAscend = setAbilityToAscend;
            AbilityAscensions.AddRange(setAbilityAscensions);
            IsRerollAllowed = setIsRerollAllowed;
            RerollCostCurrencyType = setRerollCostCurrencyType;
            RerollCostAmount = setRerollCostAmount;
        }

        /// <summary>
        /// Builds a draft with no options, where IsRerollAllowed is false and RerollCostAmount is
        /// zero by default.
        /// </summary>
        public static WorldStateChangeAbilityAscensionDraftStarted CreateForNoOptions(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle) {
            return new WorldStateChangeAbilityAscensionDraftStarted(setPlayerUnitHandle, setInteractableHandle);
        }

        WorldStateChangeAbilityAscensionDraftStarted(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle) {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            
            PlayerUnitHandle = setPlayerUnitHandle;
            InteractableHandle   = setInteractableHandle;
        }
    }
}
