/*
 * When control enters, this node grants energy shield to a target unit, with the caster recorded
 * as the source. If the applyShieldStatMultiplier port is true, the base amount is first scaled by
 * a functional stat read from the target, treated as a percentage. The final value goes to
 * DamageHelper.ApplyAddEnergyShield with the action's guid and the ActionNode change context.
 * Preview runs and a null world state exit before any lookup.
 */
using FixedPointy;
using LansaLix.Ares.WorldServices;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddEnergyShieldActionNode : ActionNodeBase
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] 
        private PortControl enter = new();

        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl exit = new();

        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortInteger amount = new();
        
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortEntityHandle targetUnitEntityHandle = new();
        
        /// <summary>
        /// When true, the amount is scaled by the target's shield stat. When false, the port amount
        /// is applied unchanged.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortBool applyShieldStatMultiplier = new();

        public override string GetDescription()
        {
            return "Adds energy shield to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            if (isPreview)
            {
                return GetExitNode();
            }

            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var unitCombatDB = methodParams.worldState.GetUnitCombatDBRo();

            var amount = GetPortInteger(nameof(this.amount), methodParams);
            var targetEntityHandle = GetPortEntityHandle(nameof(targetUnitEntityHandle), methodParams);
            var applyStatMultiplier = GetPortBool(nameof(applyShieldStatMultiplier), methodParams);

            // The source is always the caster from the method parameters, not a port value.
            var sourceEntity = methodParams.casterEntityHandle;

            if (applyStatMultiplier)
            {
                // The stat is read from the target's entry, not the caster's, using this fixed
                // string key.
                var shieldMultiplier = unitCombatDB.GetFunctionalStat(targetEntityHandle, "y6RlHjGn");
                // A multiplier of zero or less skips scaling, so the raw amount is applied rather
                // than nothing.
                if (shieldMultiplier > 0)
                {
                    // This treats the multiplier as a percentage and rounds the product up. For
                    // example, amount 7 and multiplier 125 give 875, then 875/100 = 8.75, and the
                    // ceiling makes it 9. Amount 20 and multiplier 150 give exactly 30.
                    amount = (int)FixMath.Round(amount * shieldMultiplier, true);
                    amount = (int)FixMath.Ceiling(Fix.Ratio(amount, 100));
                }
            }
            
            DamageHelper.ApplyAddEnergyShield(
                amount,
                sourceEntity,
                targetEntityHandle,
                methodParams.actionData.Guid,
                methodParams.playerRecordUpdateParams,
                GameplayChangeContext.ActionNode,
                methodParams.worldEngine,
                methodParams.worldState,
                methodParams.assetLibrary,
                worldStateChanges
            );

            return GetExitNode();
        }
    }
}
