/*
 * When control enters, this node gives a fixed energy shield amount to every friendly unit in the
 * caster's combat zone except the caster. Each ally gets a separate
 * DamageHelper.ApplyAddEnergyShield call, with the caster as the source and the ActionNode change
 * context. No stat multiplier is applied. Preview runs and a null world state exit before the zone
 * lookup.
 */
using LansaLix.Ares.WorldServices;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddEnergyShieldToAlliesActionNode : ActionNodeBase
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] 
        private PortControl enter = new();

        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl exit = new();

        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortInteger amount = new();

        public override string GetDescription()
        {
            return "Adds energy shield to all allied units";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;
            // Fetched before the preview check. It is only read, and only used after both early
            // exits.
            var unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();

            if (isPreview)
            {
                return GetExitNode();
            }

            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var amount = GetPortInteger(nameof(this.amount), methodParams);

            var sourceEntity = methodParams.casterEntityHandle;
            // The zone is resolved from the caster, so only the caster's own combat zone is
            // searched.
            var combatZone = unitCombatDBRo.GetCombatZoneEntityHandle(sourceEntity);
            var allies = unitCombatDBRo.GetUnitsInCombatZone(combatZone, Team.Friendly, false);
            foreach (var targetEntityHandle in allies)
            {
                // The caster is excluded, so a caster alone in its zone shields nobody, and the
                // node still exits normally.
                if (targetEntityHandle != sourceEntity)
                {
                    DamageHelper.ApplyAddEnergyShield(
                        amount,
                        sourceEntity,
                        targetEntityHandle,
                        methodParams.actionData.Guid,
                        methodParams.playerRecordUpdateParams,
                        GameplayChangeContext.ActionNode,
                        methodParams.worldEngine,
                        worldState,
                        methodParams.assetLibrary,
                        worldStateChanges
                    );
                }
            }

            return GetExitNode();
        }
    }
}
