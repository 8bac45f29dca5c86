/*
 * Grants an energy shield to a single target unit as one step of an action node graph. Resolve
 * does nothing in preview mode or when no writable world state is supplied. Otherwise it reads the
 * amount, target and scaling flag from its input ports and optionally scales the amount by a stat
 * of the target. It then passes everything to DamageHelper.ApplyAddEnergyShield together with
 * worldStateChanges. Every path returns the exit node, so the graph continues whatever the
 * outcome.
 */
using System;
using FixedPointy;
using LansaLix;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static XNode.Node;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddEnergyShieldActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl enter = new PortControl();
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortControl exit = new PortControl();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortInteger amount = new PortInteger();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();
        [Input(ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        PortBool applyShieldStatMultiplier = new PortBool();

        public override string GetDescription()
        {
            return "Adds energy shield to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs must not alter state, so the node returns at once without reading any
            // port.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            UnitCombatDB.IReadonly unitCombatDbRo = methodParams.worldState.GetUnitCombatDBRo();
            int amount = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("targetUnitEntityHandle", methodParams);
            bool applyShieldStatMultiplier = GetPortBool("applyShieldStatMultiplier", methodParams);
            EntityHandle casterEntityHandle = methodParams.casterEntityHandle;

            if (applyShieldStatMultiplier)
            {
                // The multiplier is read from the target unit's stats, not the caster's, under the
                // stat id given here.
                int shieldMultiplier = unitCombatDbRo.GetFunctionalStat(targetUnitEntityHandle, "y6RlHjGn");
                // A multiplier of zero or below leaves the amount unscaled rather than wiping it
                // out.
                if (shieldMultiplier > 0)
                {
                    // Applies unit stat multipliers, doing the calculation locally here as opposed to in the event application
                    amount = (int)FixMath.Round(amount * shieldMultiplier, true);
                    // The multiplier works as a percentage and the result is rounded up: amount 7
                    // with multiplier 110 gives 770, then 7.7, then 8.
                    amount = (int)FixMath.Ceiling(Fix.Ratio(amount, 100));
                }
            }

            // The possibly scaled amount, the caster, the target and the action data Guid all go
            // to the helper, which also receives worldStateChanges for whatever it alters.
            DamageHelper.ApplyAddEnergyShield(
                amount,
                casterEntityHandle,
                targetUnitEntityHandle,
                methodParams.actionData.Guid,
                methodParams.playerRecordUpdateParams,
                GameplayChangeContext.ActionNode,
                methodParams.worldEngine,
                methodParams.worldState,
                methodParams.assetLibrary,
                worldStateChanges);

            return GetExitNode();
        }
    }
}
