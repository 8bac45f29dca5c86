/*
 * Changes a randomly chosen set bonus stat on a unit by a given amount, preferring sets that have
 * not reached their maximum level. Preview mode, a missing world state and an invalid target all
 * exit without changes. The unit's set bonus entries are copied into two pooled lists, and entries
 * that SetBonusHelper reports as max level are removed from the copy. A random index is then drawn
 * from the remaining entries, or from all entries if every one is maxed. The change goes through
 * StatHelper.ModifyStatDelta, with negative amounts limited so the chosen stat cannot fall below
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AdjustRandomVestigeSetActionNode : ActionNodeBase
    {
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(Node.ShowBackingValue.Never, ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortInteger amount = new PortInteger();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return $"Adds amount to a random vestige set stat that is currently equipped";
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

            int amount = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("targetUnitEntityHandle", methodParams);

            // An invalid target just means there is nothing to adjust, so the node exits without
            // logging.
            if (targetUnitEntityHandle.IsInvalid)
            {
                return GetExitNode();
            }

            UnitCombatDB unitCombatDBRw = methodParams.worldState.GetUnitCombatDB();

            if (unitCombatDBRw.GetHasEntity(targetUnitEntityHandle) && unitCombatDBRw.TryGetStatsRo(targetUnitEntityHandle, out var statEntryListStateRo))
            {
                // Both lists are borrowed from GenericPools and handed back when the using blocks
                // end, so no reference to them may be kept after this scope.
                using (GenericPools.GetList(out List<StatEntryState.IReadonly> setBonusStatEntriesList))
                using (GenericPools.GetList(out List<StatEntryState.IReadonly> cachedSetBonusStatEntriesList))
                {
                    statEntryListStateRo.GetSetBonusStatEntriesListRo(setBonusStatEntriesList);
                    // The filtering below works on the copy, so the full list is still available
                    // as the fallback pool.
                    setBonusStatEntriesList.ShallowCopyTo(cachedSetBonusStatEntriesList);

                    // The loop runs backwards so that RemoveAt does not shift entries that have
                    // not been checked yet.
                    for (var i = cachedSetBonusStatEntriesList.Count - 1; i >= 0; i--)
                    {
                        // An entry is removed only when the helper succeeds and reports max level.
                        // An entry whose level cannot be determined stays a candidate.
                        if (SetBonusHelper.TryGetIsSetBonusMaxLevel(targetUnitEntityHandle, cachedSetBonusStatEntriesList[i].StatDataGuid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, out var isMaxLevel) &&
                            isMaxLevel)
                        {
                            cachedSetBonusStatEntriesList.RemoveAt(i);
                        }
                    }

                    // If every set is at max level, the pick falls back to all set bonus entries,
                    // so a negative amount can still lower a maxed set. Unlike the highest-set
                    // node, entries with a value of zero are not filtered out.
                    List<StatEntryState.IReadonly> targetPool = cachedSetBonusStatEntriesList.Count > 0 ? cachedSetBonusStatEntriesList : setBonusStatEntriesList;

                    // A unit with no set bonus entries gets no change and draws no random number.
                    if (targetPool.Count > 0)
                    {
                        int targetStatIndex = methodParams.worldState.GetRNG().Range(0, targetPool.Count);

                        // Prevent the evo from going negative
                        if (amount < 0)
                        {
                            // Example: the chosen stat is 2 and the amount is -4, so Max(-4, -2)
                            // gives -2 and the stat ends at 0.
                            amount = System.Math.Max(amount, -targetPool[targetStatIndex].StatValue);
                        }

                        StatHelper.ModifyStatDelta(targetUnitEntityHandle, targetPool[targetStatIndex].StatDataGuid, amount,
                        GameplayChangeContext.ActionNode, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }
            }
            return GetExitNode();
        }
    }
}
