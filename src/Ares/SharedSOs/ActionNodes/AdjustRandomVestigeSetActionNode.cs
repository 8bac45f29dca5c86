/*
 * An action-graph node that changes one randomly picked set-bonus stat on the target unit by the
 * input amount. Resolve gathers the unit's set-bonus entries into pooled lists and drops those
 * whose set bonus reports max level. It picks an entry with the world-state RNG, clamps a negative
 * amount to that entry's current value and applies the change through StatHelper.ModifyStatDelta.
 * Preview mode, a missing world state and an invalid target return early.
 */
using UnityEngine;
using XNode;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AdjustRandomVestigeSetActionNode : ActionNodeBase
    {
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortControl enter = new PortControl();
        [OutputAttribute(ShowBackingValue.Never, ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortInteger amount = new PortInteger();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Adds amount to a random vestige set stat that is currently equipped";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amountValue = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("targetUnitEntityHandle", methodParams);

            if (targetUnitEntityHandle.IsInvalid)
            {
                return GetExitNode();
            }


            UnitCombatDB.IReadonly unitCombatDBReadonly = methodParams.worldState.GetUnitCombatDB();

            if (unitCombatDBReadonly.GetHasEntity(targetUnitEntityHandle)
                && unitCombatDBReadonly.TryGetStatsRo(targetUnitEntityHandle, out StatEntryListState.IReadonly statListRo))
            {
                // Both lists come from GenericPools and are released when these using declarations
                // go out of scope at the end of this block.
                using var _ = GenericPools.GetList(out List<StatEntryState.IReadonly> setStatEntries);
                using var __ = GenericPools.GetList(out List<StatEntryState.IReadonly> maxLevelFilteredList);
                statListRo.GetSetBonusStatEntriesListRo(setStatEntries);

                // Filter out max levelled vestiges
                setStatEntries.ShallowCopyTo(maxLevelFilteredList);

                // Iterating backwards lets RemoveAt drop entries without shifting the indices
                // still to be visited.
                for (int index = maxLevelFilteredList.Count - 1; index >= 0; index--)
                {
                    // An entry is kept when the max-level lookup fails; it is removed only when
                    // the lookup succeeds and reports max level.
                    if (SetBonusHelper.TryGetIsSetBonusMaxLevel(targetUnitEntityHandle, maxLevelFilteredList[index].StatDataGuid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, out bool isMaxLevel)
                        && isMaxLevel)
                    {
                        maxLevelFilteredList.RemoveAt(index);
                    }
                }

                // If every entry is at max level, the unfiltered list is used, so a max-level set
                // can still be picked. Zero-valued entries are not skipped here, unlike in the
                // highest-set node.
                List<StatEntryState.IReadonly> filteredList = maxLevelFilteredList.Count > 0 ? maxLevelFilteredList : setStatEntries;

                // A unit with no set-bonus entries gets no change.
                if (filteredList.Count > 0)
                {
                    int randomIndex = methodParams.worldState.GetRNG().Range(0, filteredList.Count);

                    // Example: an amount of -4 on a chosen stat of 2 becomes Math.Max(-4, -2) =
                    // -2.
                    if (amountValue < 0)
                    {
                        amountValue = Math.Max(amountValue, -filteredList[randomIndex].StatValue);
                    }

                    StatHelper.ModifyStatDelta(targetUnitEntityHandle, filteredList[randomIndex].StatDataGuid, amountValue, GameplayChangeContext.ActionNode, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }
            
            return GetExitNode();
        }
    }
}
