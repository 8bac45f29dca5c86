/*
 * Carries to the draft screen everything one draft needs: the draft mode, the candidate abilities,
 * upgrades, items or passive status effects, the reroll and pass-and-heal settings, and the
 * entities involved. Instances come from the event pool. Each Create overload takes the
 * world-state-change record for one kind of draft, gets a reset instance through GetEmptyFromPool,
 * copies the record's values across and sets Mode to match that kind. Overloads that pass an
 * interactable go through the two-argument reset, which asserts that handle is valid.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenUpgradeDraftScreen : Event<LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen>
    {
        // Used for a variety of places in world state most notably:
        // 1. Ability ascension, this is the specific ability to ascend
        public LansaLix.Ares.SharedSOs.AbilityData AbilityToAscend { get; private set; }

        // This represents what is being drafted from, so ability upgrade versus ability unlock, versus passive upgrades,
        // for the purposes of deciding what to show and how to show it
        public UpgradeDraftScreenVisual.DraftMode Mode { get; private set; }

        public bool IsRerollAllowed { get; private set; }
        public CurrencyType RerollCostCurrencyType { get; private set; }
        /// <summary>
        /// The value -1 marks that no cost was supplied. It stays -1 for the cheat overload, which
        /// never sets reroll values.
        /// </summary>
        public int RerollCostAmount { get; private set; } = -1;

        public bool IsPassAndHealAllowed { get; private set; }
        /// <summary>
        /// Only the passive overload sets this and IsPassAndHealAllowed; every other overload
        /// leaves them at false and -1.
        /// </summary>
        public int HealOnPassAmount { get; private set; } = -1;

        /// <summary>
        /// These start as InvalidEntity. GetEmptyFromPool sets SourceEntityHandle and resets the
        /// other two on every fetch, and the cheat and item overloads leave InteractableHandle
        /// invalid.
        /// </summary>
        public LansaLix.Ares.EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public LansaLix.Ares.EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public LansaLix.Ares.EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Mode decides which collection is filled: AbilityUpgradeDatas for ability upgrades,
        /// AbilityDatas for unlock, cheat and ascension drafts, ItemDraftDescs for items, and the
        /// two passive lists for status effects. The rest stay empty after the pool reset.
        /// </summary>
        public List<AbilityUpgradeData> AbilityUpgradeDatas { get; private set; } = new List<AbilityUpgradeData>();
        public List<AbilityData> AbilityDatas { get; private set; } = new List<AbilityData>();
        public List<ItemDraftHelper.DraftableItemDesc> ItemDraftDescs { get; private set; } = new List<ItemDraftHelper.DraftableItemDesc>();
        public List<StatusEffectData> PassiveStatusEffectDatas { get; private set; } = new List<StatusEffectData>();
        public List<RarityType> PassiveStatusEffectRarities { get; private set; } = new List<RarityType>();

        // We need to pass along the upgrade to in used ability map, so the upgrade draft step knows how to apply the upgrades
        public Dictionary<AbilityUpgradeData, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse>> AbilityUpgradeToInUseMap { get; private set; } = new Dictionary<AbilityUpgradeData, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse>>();
        /// <summary>
        /// Only the ascension overload sets this and AbilityToAscend. GetEmptyFromPool resets
        /// neither of them, nor Mode.
        /// </summary>
        public LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse> AbilityInUseToAscendHandle { get; private set; } = LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse>.Invalid;

        /// <summary>
        /// Resets a pooled instance to an empty draft for the given source entity, which must be
        /// valid. The Create overloads store the record's own list and dictionary objects in these
        /// properties, so when an instance is reused the Clear calls below act on those same
        /// objects.
        /// </summary>
        private static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen GetEmptyFromPool(EntityHandle setEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected {nameof(setEntityHandle)} to be valid");

            var current = Event.GetFromPool<LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen>();
            current.SourceEntityHandle = setEntityHandle;
            current.InteractableHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
            current.DraftContextHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
            current.AbilityUpgradeDatas.Clear();
            current.AbilityDatas.Clear();
            current.ItemDraftDescs.Clear();
            current.PassiveStatusEffectDatas.Clear();
            current.PassiveStatusEffectRarities.Clear();
            current.AbilityUpgradeToInUseMap.Clear();
            current.IsRerollAllowed = false;
            current.RerollCostCurrencyType = CurrencyType.NONE;
            current.RerollCostAmount = -1;
            current.IsPassAndHealAllowed = false;
            current.HealOnPassAmount = -1;

            return current;
        }

        /// <summary>
        /// Performs the same reset, then records the interactable, which is asserted valid before
        /// the reset runs.
        /// </summary>
        private static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen GetEmptyFromPool(EntityHandle setEntityHandle, EntityHandle setInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, $"Expected {nameof(setInteractableHandle)} to be valid");

            var current = GetEmptyFromPool(setEntityHandle);
            current.InteractableHandle = setInteractableHandle;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangeAbilityUpgradeDraftStarted wsc)
        {
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.SourceEntityHandle, wsc.InteractableHandle);
            // Assigns the record's list and map objects themselves rather than copying their
            // entries, so the event and the record see the same collections.
            current.AbilityUpgradeDatas = wsc.AbilityUpgradeDatas;
            current.AbilityUpgradeToInUseMap = wsc.AbilityUpgradeToInUseMap;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.AbilityUpgrade;
            current.IsRerollAllowed = wsc.IsRerollAllowed;
            current.RerollCostCurrencyType = wsc.RerollCostCurrencyType;
            current.RerollCostAmount = wsc.RerollCostAmount;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangePassiveUpgradeDraftStarted wsc)
        {
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.SourceEntityHandle, wsc.InteractableHandle);
            current.PassiveStatusEffectDatas = wsc.StatusEffectDatas;
            current.PassiveStatusEffectRarities = wsc.Rarities;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.StatusEffectPassive;
            current.IsRerollAllowed = wsc.IsRerollAllowed;
            current.RerollCostCurrencyType = wsc.RerollCostCurrencyType;
            current.RerollCostAmount = wsc.RerollCostAmount;
            current.IsPassAndHealAllowed = wsc.IsPassAndHealAllowed;
            current.HealOnPassAmount = wsc.HealOnPassAmount;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangeAbilityUnlockForRunDraftStarted wsc)
        {
            // Unlock records name the drafting unit rather than a source entity, and that unit
            // fills SourceEntityHandle.
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.DraftingUnitHandle, wsc.InteractableHandle);
            current.AbilityDatas = wsc.AbilitiesToDraft;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.Ability;
            current.IsRerollAllowed = wsc.IsRerollAllowed;
            current.RerollCostCurrencyType = wsc.RerollCostCurrencyType;
            current.RerollCostAmount = wsc.RerollCostAmount;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangeCheatAbilityUnlockForRunDraftStarted wsc)
        {
            // Cheat drafts have no interactable and no reroll settings, so the one-argument reset
            // is used and reroll stays off with a cost of -1.
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.DraftingUnitHandle);
            current.AbilityDatas = wsc.AbilitiesToDraft;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.AbilityCheat;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangeItemDraftStarted wsc)
        {
            // Item drafts use the player entity as the source and carry a draft-context entity
            // instead of an interactable.
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.PlayerEntityHandle);
            current.ItemDraftDescs = wsc.DraftableItems;
            current.DraftContextHandle = wsc.DraftContextHandle;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.Item;
            current.IsRerollAllowed = wsc.IsRerollAllowed;
            current.RerollCostCurrencyType = wsc.RerollCostCurrencyType;
            current.RerollCostAmount = wsc.RerollCostAmount;

            return current;
        }

        public static LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen Create(WorldStateChangeAbilityAscensionDraftStarted wsc)
        {
            LansaLix.EcsEventSystem.EventOpenUpgradeDraftScreen current = GetEmptyFromPool(wsc.PlayerUnitHandle, wsc.InteractableHandle);
            // Ascension fills AbilityDatas with the ascension choices, while AbilityToAscend and
            // its in-use handle identify the ability being ascended.
            current.AbilityDatas = wsc.AbilityAscensions;
            current.AbilityInUseToAscendHandle = wsc.AbilityInUseToAscendHandle;
            current.AbilityToAscend = wsc.AbilityToAscend;
            current.Mode = UpgradeDraftScreenVisual.DraftMode.AbilityAscension;
            current.IsRerollAllowed = wsc.IsRerollAllowed;
            current.RerollCostCurrencyType = wsc.RerollCostCurrencyType;
            current.RerollCostAmount = wsc.RerollCostAmount;

            return current;
        }
    }
}
