/*
 * Stacks upgrade sockets vertically in a tooltip. Set clears every socket and then fills one
 * socket per entry from index 0 up. It threads the running y offset returned by each socket into
 * the next one, so the sockets sit one under another. PreferredHeight adds up the socket heights.
 * It includes a separator for a socket only when another filled socket follows, the same rule Set
 * uses when placing them.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using ITooltipArea = LansaLix.ITooltipArea;

namespace LansaLix
{
    public sealed class TooltipUpgradesArea : BaseTooltipArea
    {
        public override bool IsEmpty
        {
            get
            {
                // Reports empty only if no socket is active. A single filled socket makes the
                // whole area non-empty.
                bool isEmpty = true;
                foreach (TooltipUpgradeSocketUI upgradeSocket in upgradeSockets)
                {
                    if (!upgradeSocket.IsEmpty)
                    {
                        isEmpty = false;
                    }
                }
                return isEmpty;
            }
        }
        public override float PreferredHeight
        {
            get
            {
                float result = 0f;
                for (int i = 0; i < upgradeSockets.Count; ++i)
                {
                    TooltipUpgradeSocketUI upgradeSocket = upgradeSockets[i];
                    // Only the next socket is checked. Set fills sockets from index 0 without
                    // gaps, so an empty next socket means every later one is empty too.
                    bool allOthersEmpty = i + 1 < upgradeSockets.Count && upgradeSockets[i + 1].IsEmpty;
                    // E.g. three sockets with two filled: socket 0 gets its separator because
                    // socket 1 is filled, socket 1 gets none because socket 2 is empty, and socket
                    // 2 adds zero.
                    result += upgradeSocket.GetHeight(i + 1 < upgradeSockets.Count && !allOthersEmpty);
                }
                return result;
            }
        }
        public override TooltipDashUI.HeaderType HeaderType => TooltipDashUI.HeaderType.Upgrades;
        [SerializeField] List<TooltipUpgradeSocketUI> upgradeSockets = new List<TooltipUpgradeSocketUI>();
        public ITooltipArea Set(
            EntityHandle playerUnitHandle,
            IReadOnlyList<TooltipSocketEntry> entries,
            bool isAscended,
            bool isInCombat,
            LansaLix.Ares.WorldState.IReadonly worldStateRo,
            LocalizationSystem.State.IReadonly localizationRo,
            AssetLibrary assetLibrary)
        {
            // Clearing first makes sure sockets left over from a longer previous entry list do not
            // stay visible.
            foreach (TooltipUpgradeSocketUI upgradeSocket in upgradeSockets)
            {
                upgradeSocket.Clear();
            }
            float yPos = 0;
            // Entries beyond the number of sockets are dropped without being shown.
            for (int i = 0; i < entries.Count && i < upgradeSockets.Count; ++i)
            {
                // The localization context comes from a pool and is disposed at the end of each
                // iteration, after the socket has finished using it.
                using var context = StatusEffectDataLocalizationContext.GetFromPool(
                    entries[i].statusEffectData,
                    playerUnitHandle,
                    playerUnitHandle,
                    worldStateRo,
                    assetLibrary,
                    out StatusEffectDataLocalizationContext statusEffectDataLocalizationContext);
                // The separator is requested only when both another socket and another entry
                // exist, matching the separator rule in PreferredHeight.
                yPos = upgradeSockets[i].Set(entries[i], isAscended, isInCombat, i + 1 < upgradeSockets.Count && i + 1 < entries.Count, yPos, localizationRo, statusEffectDataLocalizationContext);
            }
            return this;
        }
    }
}
