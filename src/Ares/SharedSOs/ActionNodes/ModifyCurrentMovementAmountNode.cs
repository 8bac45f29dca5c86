/*
 * Adds a signed delta to a target unit's stat keyed by PerUnitAdditionalCurrentMovement, then
 * continues to the exit control port. This happens only during real (non-preview) resolution. The
 * delta is first bounded below by the unit's current value of that same stat. It is then zeroed if
 * it is positive while a second functional stat is at least 1.
 */
using System;
using LansaLix;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ModifyCurrentMovementAmountNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortInteger delta = new PortInteger();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// This one key serves two roles: the lower bound for negative deltas, and the stat that is
        /// finally modified.
        /// </summary>
        const string PerUnitAdditionalCurrentMovement = "kvrYgaKv";

        public override string GetDescription() => "Applies amount current movement stat to a target unitId";

        public sealed override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int modifyAmount = GetPortInteger("delta", methodParams);

            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);

            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            // This value is read before the GetHasEntity check. Example: with the stat at 3 and a
            // delta of -5, Math.Max(-5, -3) gives -3, so the stat can reach 0 but not go below it.
            // A delta of +4 passes the clamp unchanged.
            int maxCurrentMovements = unitCombatDB.GetFunctionalStat(targetEntityHandle, PerUnitAdditionalCurrentMovement);

            // clamp the amount to something who's positive isn't more than the unit's total current movements
            if (modifyAmount < 0)
                modifyAmount = Math.Max(modifyAmount, -maxCurrentMovements);

            if (unitCombatDB.GetHasEntity(targetEntityHandle))
            {
                // While this stat is 1 or more, positive deltas are discarded but negative ones
                // still apply. ModifyStatDelta is still called, with the zeroed amount.
                int currentMovementPenaltyCount = unitCombatDB.GetFunctionalStat(targetEntityHandle, "9Y1m63MR");
                if(currentMovementPenaltyCount >= 1 && modifyAmount > 0)
                {
                    modifyAmount = 0;
                }

                // This runs only when the combat DB holds the target. Otherwise the node changes
                // nothing and still returns the exit node.
                StatHelper.ModifyStatDelta(targetEntityHandle,
                                        PerUnitAdditionalCurrentMovement, modifyAmount, GameplayChangeContext.Movement,
                                        methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, false);
            }

            return GetExitNode();
        }
    }
}
