/*
 * Changes one of a unit's set bonus stats by a given amount, choosing the entry with the highest
 * non-zero value. Preview mode, a missing world state and an invalid target handle all exit
 * without changes. The node scans the set bonus entries from the unit's stats in the combat
 * database and keeps the best candidate. It then applies the delta through
 * StatHelper.ModifyStatDelta, limiting negative deltas so the stat cannot fall below zero.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AdjustHighestVestigeSetActionNode : ActionNodeBase
    {
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        private PortControl enter = new PortControl();

        [Output(Node.ShowBackingValue.Never, ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortInteger amount = new PortInteger();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return $"Adds amount to the vestige set stat with the highest set bonus";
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
            
            // An unconnected or invalid target is not an error here; the node simply has nothing
            // to adjust.
            if (targetUnitEntityHandle.IsInvalid)
            {
                return GetExitNode();
            }
            
            UnitCombatDB unitCombatDBRw = methodParams.worldState.GetUnitCombatDB();
            // Stays null if no entry qualifies, and in that case the node makes no change.
            StatEntryState.IReadonly targetStat = null;

            // Both checks must pass; a unit missing from the combat database or without stats
            // leaves targetStat null.
            if (unitCombatDBRw.GetHasEntity(targetUnitEntityHandle) && unitCombatDBRw.TryGetStatsRo(targetUnitEntityHandle, out var statEntryListStateRo))
            {
                foreach (StatEntryState.IReadonly statEntryStateRo in statEntryListStateRo.GetSetBonusStatEntriesRo())
                {
                    // Sets with zero points are skipped, so this node only raises or lowers sets
                    // the unit already has points in.
                    if (statEntryStateRo.StatValue == 0)
                    {
                        continue;
                    }
                    
                    if (targetStat == null)
                    {
                        targetStat = statEntryStateRo;
                    }
                    else if (statEntryStateRo.StatValue > targetStat.StatValue)
                    {
                        targetStat = statEntryStateRo;
                    }
                    else if (statEntryStateRo.StatValue == targetStat.StatValue && methodParams.worldState.GetRNG().Range(0, 100) > 50)
                    {
                        targetStat = statEntryStateRo;
                    }
                    else if (statEntryStateRo.StatValue == targetStat.StatValue)
                    {
                        targetStat = statEntryStateRo;
                    }
                    
                }
            }

            if (targetStat != null)
            {
                // A negative delta is limited to the current value. For a stat at 3 and an amount
                // of -5, Max(-5, -3) gives -3, which leaves the stat at 0. Positive amounts are
                // passed through unchanged.
                if (amount < 0)
                {
                    amount = System.Math.Max(amount, -targetStat.StatValue);
                }
                
                StatHelper.ModifyStatDelta(targetUnitEntityHandle, targetStat.StatDataGuid, amount, GameplayChangeContext.ActionNode, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
