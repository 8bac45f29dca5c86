/*
 * Advances the caster's dynamic targeting index, stored in the unit combat database, to the next
 * entry of an ability's targeting parameter list, as an action-graph node. When the index would
 * run past the end, it wraps to zero, or with wrapping off it leaves the stored index unchanged.
 * Preview runs, a null world state and a missing ability all exit without changing anything.
 */
using LansaLix;
using LansaLix.Ares;
using XNode;
using UnityEngine;
using FixedPointy;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SelectNextDynamicTargetActionNode : ActionNodeBase
    {
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl enter = new PortControl();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortAbilityData abilityData = new PortAbilityData();

        /// <summary>
        /// When true, stepping past the last targeting entry restarts at index 0.
        /// </summary>
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortBool wrapIndex = new PortBool();

        [Output(connectionType = Node.ConnectionType.Override), SerializeField]
        private PortControl exit = new PortControl();

        public override string GetDescription()
        {
            return "Grows the ground gunk radius by amount";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
            bool wrapIndex = GetPortBool("wrapIndex", methodParams);

            UnitCombatDB unitCombatDB = methodParams.worldState.GetUnitCombatDB();

            if (abilityData == null)
            {
                // No ability means no targeting list to step through; this exits without a log
                // entry.
                return GetExitNode();
            }

            // Only the count of this list is used, as the upper bound for the index.
            var targetingParams = abilityData.GetTargetInfo().GetTargetingParamsFixVec2();

            int dynamicTargetingIndex = unitCombatDB.GetDynamicTargetingIndex(methodParams.casterEntityHandle);
            

            // Example: with three targeting entries and a stored index of 2, the index becomes 3,
            // which is out of range. It is reset to 0 with wrapping, or left at 2 without it. With
            // an empty list, a stored 0 steps to 1 and overflows, so wrapping stores 0.
            dynamicTargetingIndex++;
            if (dynamicTargetingIndex >= targetingParams.Count)
            {
                if (wrapIndex)
                {
                    dynamicTargetingIndex = 0;
                }
                else
                {
                    return GetExitNode();
                }
            }
            // The index is keyed by the caster's handle only, not by the ability.
            unitCombatDB.SetDynamicTargetingIndex(methodParams.casterEntityHandle,dynamicTargetingIndex);
            return GetExitNode();
        }
    }
}
