/*
 * Grants the same flat energy shield to every friendly unit that shares the caster's combat zone,
 * leaving out the caster. Resolve returns early in preview mode or without a writable world state.
 * It then looks up the caster's combat zone, iterates the friendly units listed there and calls
 * DamageHelper.ApplyAddEnergyShield once per ally. Unlike the single-target node, it applies no
 * stat multiplier, and it returns the exit node on every path.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static XNode.Node;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddEnergyShieldToAlliesActionNode : ActionNodeBase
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

        public override string GetDescription()
        {
            return "Adds energy shield to all allied units";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            WorldState worldState = methodParams.worldState;
            // The read-only combat view is fetched from worldStateRo before the preview check, so
            // it is taken even on runs that exit early.
            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();

            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amount = GetPortInteger("amount", methodParams);
            EntityHandle casterUnitEntityHandle = methodParams.casterEntityHandle;
            // Allies are found through the caster's combat zone, so units in other zones receive
            // nothing.
            EntityHandle combatZoneEntityHandle = unitCombatDB.GetCombatZoneEntityHandle(casterUnitEntityHandle);

            // If the zone lists no friendly units other than the caster, the loop does nothing and
            // no changes are recorded.
            foreach (EntityHandle targetUnitEntityHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly, false, false))
            {
                // skipping the caster
                if (targetUnitEntityHandle == casterUnitEntityHandle)
                {
                    continue;
                }

                DamageHelper.ApplyAddEnergyShield(
                    amount,
                    casterUnitEntityHandle,
                    targetUnitEntityHandle,
                    methodParams.actionData.Guid,
                    methodParams.playerRecordUpdateParams,
                    GameplayChangeContext.ActionNode,
                    methodParams.worldEngine,
                    worldState,
                    methodParams.assetLibrary,
                    worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
