/*
 * An action-graph node that changes one of the target unit's set-bonus stats by the input amount:
 * the non-zero stat with the highest value. Resolve scans the unit's set-bonus stat entries, keeps
 * the largest and breaks ties with the world-state RNG. It clamps a negative amount so its size
 * never exceeds the stat's current value, then applies the change through
 * StatHelper.ModifyStatDelta.
 */
using UnityEngine;
using XNode;
using System;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AdjustHighestVestigeSetActionNode : ActionNodeBase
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
            return "Adds amount to the vestige set stat with the highest set bonus";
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

            // An invalid target ends the node with no change.
            if (targetUnitEntityHandle.IsInvalid)
            {
                return GetExitNode();
            }


            UnitCombatDB.IReadonly unitCombatDBReadonly = methodParams.worldState.GetUnitCombatDB();

            StatEntryState.IReadonly optBestEntry = null;

            if (unitCombatDBReadonly.GetHasEntity(targetUnitEntityHandle)
                && unitCombatDBReadonly.TryGetStatsRo(targetUnitEntityHandle, out StatEntryListState.IReadonly statListRo))
            {
                foreach (StatEntryState.IReadonly setStatEntry in statListRo.GetSetBonusStatEntriesRo())
                {
                    // Zero-valued entries are ignored, so a unit whose set stats are all zero gets
                    // no change.
                    if (setStatEntry.StatValue == 0)
                    {
                        continue;
                    }

                    if (optBestEntry == null)
                    {
                        optBestEntry = setStatEntry;
                    }
                    else if (setStatEntry.StatValue == optBestEntry.StatValue && methodParams.worldState.GetRNG().Range(0, 100) > 50)
                    {
                        optBestEntry = setStatEntry;
                    }
                    else if (setStatEntry.StatValue > optBestEntry.StatValue)
                    {
                        optBestEntry = setStatEntry;
                    }
                }
            }

            if (optBestEntry != null)
            {
                // Example: an amount of -5 on a stat of 3 becomes Math.Max(-5, -3) = -3; positive
                // amounts pass unchanged.
                if (amountValue < 0)
                {
                    amountValue = Math.Max(amountValue, -optBestEntry.StatValue);
                }

                StatHelper.ModifyStatDelta(targetUnitEntityHandle, optBestEntry.StatDataGuid, amountValue, GameplayChangeContext.ActionNode, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
