/*
 * Fills a fixed, serialized set of reward slots from quest data in order: for each quest its
 * unlocked abilities, then unlocked items, then cosmetics, and finally one slot holding the summed
 * completion XP of all quests. Initialize must run first, since it wires each slot's hover and
 * navigation callbacks to HandleItemHovered. SetRewards rebuilds shownItems and the two lookup
 * tables that HandleItemHovered uses to turn a hovered slot back into its reward and raise the
 * matching event. Screen input is offered to the shown slots only.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// The row of rewards of one or more quests: unlocked abilities, unlocked items, cosmetics
    /// and quest XP, each in one of the slots placed under it. Unused slots are hidden; rewards
    /// beyond the last slot are not shown. Hovering a slot reports what it shows.
    /// </summary>
    public sealed class NpcDialogueRewardsUI : MonoBehaviour
    {
        [SerializeField] private List<InventoryItemUI> rewardItems = new List<InventoryItemUI>();
        [SerializeField] private Sprite xpSprite;

        public Action<IItemable, InventoryItemUI> OnItemHovered;
        public Action<AbilityData, InventoryItemUI> OnAbilityHovered;
        public Action<CosmeticData, InventoryItemUI> OnCosmeticHovered;
        public Action<long, HoverItemValueType, InventoryItemUI> OnValueHovered;
        public Action OnUnhovered;

        /// <summary>
        /// Slots filled by the latest SetRewards, in fill order; GetRewardItems hands out this list
        /// itself, so callers see it change on the next call.
        /// </summary>
        private readonly List<InventoryItemUI> shownItems = new List<InventoryItemUI>();
        /// <summary>
        /// The XP slot is kept in xpByItem instead, since it has no reward object.
        /// </summary>
        private readonly Dictionary<InventoryItemUI, object> rewardByItem = new Dictionary<InventoryItemUI, object>();
        private readonly Dictionary<InventoryItemUI, long> xpByItem = new Dictionary<InventoryItemUI, long>();

        public IReadOnlyList<InventoryItemUI> GetRewardItems()
        {
            return shownItems;
        }

        public void Initialize(ClientAssetDB clientAssetDb, EventDB eventDb)
        {
            foreach (InventoryItemUI item in rewardItems)
            {
                item.Initialize(default, clientAssetDb, eventDb);
                item.OnSelfHovered = HandleItemHovered;
                item.OnSelfNavEnter = HandleItemHovered;
                item.OnSelfUnhovered = () => OnUnhovered?.Invoke();
                item.OnSelfNavExit = () => OnUnhovered?.Invoke();
            }
        }

        public void SetRewards(EntityHandle playerHandle, QuestData questData)
        {
            SetRewards(playerHandle, new[] { questData });
        }

        public void SetRewards(EntityHandle playerHandle, IEnumerable<QuestData> questDatas)
        {
            // Everything from the previous call is cleared first, so no slot keeps a stale reward.
            shownItems.Clear();
            rewardByItem.Clear();
            xpByItem.Clear();

            long xp = 0;
            int next = 0;
            // Example with four slots: quest A with two abilities and one item, quest B with one
            // cosmetic, XP 100 and 50; the slots become ability, ability, item, cosmetic, and the
            // 150 XP finds no slot and is not shown.
            foreach (QuestData questData in questDatas)
            {
                // Null quests are skipped, and their XP is not counted.
                if (questData == null)
                {
                    continue;
                }

                foreach (AbilityData ability in questData.UnlockedAbilityRewards)
                {
                    if (TryTakeSlot(ref next, ability, out InventoryItemUI item))
                    {
                        item.SetUnlockedAbility(playerHandle, ability);
                    }
                }
                foreach (EquipmentData equipment in questData.UnlockedItemRewards)
                {
                    if (TryTakeSlot(ref next, equipment, out InventoryItemUI item))
                    {
                        item.SetUnlockedItem(playerHandle, equipment);
                    }
                }
                foreach (CosmeticData cosmetic in questData.CosmeticRewards)
                {
                    if (TryTakeSlot(ref next, cosmetic, out InventoryItemUI item))
                    {
                        item.SetCosmeticData(playerHandle, cosmetic, false);
                    }
                }
                xp += questData.CompletionXPReward;
            }

            // XP always takes the slot after every other reward, and only when the total is above
            // zero.
            if (xp > 0 && TryTakeSlot(ref next, null, out InventoryItemUI xpItem))
            {
                xpItem.SetHoverItemValueType(HoverItemValueType.XP, xpSprite, xp);
                xpByItem[xpItem] = xp;
            }

            // Once slots run out next stays at the slot count, so this loop then hides nothing.
            for (int i = next; i < rewardItems.Count; i++)
            {
                rewardItems[i].ResetItem();
                rewardItems[i].gameObject.SetActive(false);
            }
        }

        private bool TryTakeSlot(ref int next, object reward, out InventoryItemUI item)
        {
            // When all slots are used, next is left unchanged and the caller skips the reward.
            if (next >= rewardItems.Count)
            {
                item = null;
                return false;
            }

            item = rewardItems[next++];
            item.ResetItem();
            item.gameObject.SetActive(true);
            item.SetButtonState(true);
            // Only the XP slot passes null; the caller records it in xpByItem instead.
            if (reward != null)
            {
                rewardByItem[item] = reward;
            }
            shownItems.Add(item);
            return true;
        }

        private void HandleItemHovered(InventoryItemUI item)
        {
            // XP is checked before the reward table, since the XP slot has no entry there.
            if (xpByItem.TryGetValue(item, out long xp))
            {
                OnValueHovered?.Invoke(xp, HoverItemValueType.XP, item);
                return;
            }

            if (!rewardByItem.TryGetValue(item, out object reward))
            {
                return;
            }

            // Case order decides an object that matches more than one type; a reward matching none
            // raises nothing.
            switch (reward)
            {
                case AbilityData ability:
                    OnAbilityHovered?.Invoke(ability, item);
                    break;
                case CosmeticData cosmetic:
                    OnCosmeticHovered?.Invoke(cosmetic, item);
                    break;
                case IItemable itemable:
                    OnItemHovered?.Invoke(itemable, item);
                    break;
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The first shown slot that takes the input ends the search; hidden slots are never
            // asked.
            foreach (InventoryItemUI item in shownItems)
            {
                if (item.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
