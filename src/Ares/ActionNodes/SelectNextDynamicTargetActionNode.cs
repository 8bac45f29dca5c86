/*
 * Advances the caster's dynamic targeting index by one step through the targeting parameter list
 * of the given ability. The current index lives in the unit combat DB, keyed by the caster handle.
 * When the next index would run past the end of the list, the wrapIndex port decides whether it
 * restarts at 0 or stays where it is.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SelectNextDynamicTargetActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortAbilityData abilityData = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortBool wrapIndex = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();
        
        public override string GetDescription() => "Grows the ground gunk radius by amount";
        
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
            
            // The locals shadow the port fields, so the fields are named through this for nameof.
            var abilityData = GetPortAbilityData(nameof(this.abilityData), methodParams);
            var wrapIndex = GetPortBool(nameof(this.wrapIndex), methodParams);
            var unitCombat = methodParams.worldState.GetUnitCombatDB();

            // With no ability data connected, the stored index is left as it was.
            if (abilityData == null)
            {
                return GetExitNode();
            }
            
            var dynamicTargeting = abilityData.GetTargetInfo().GetTargetingParamsFixVec2();
            var index = unitCombat.GetDynamicTargetingIndex(methodParams.casterEntityHandle);

            // Example with three targeting entries: index 1 becomes 2 and is stored; index 2
            // becomes 3, which is not below the count of 3, so it wraps to 0 or, without wrapping,
            // returns early and leaves the stored index at 2.
            index = index + 1;

            // An empty targeting list also lands here for any stored index of 0 or more; wrapping
            // then writes 0.
            if (index >= dynamicTargeting.Count)
            {
                if (wrapIndex)
                {
                    index = 0;
                }
                else
                {
                    return GetExitNode();
                }
            }
            
            unitCombat.SetDynamicTargetingIndex(methodParams.casterEntityHandle, index);
            return GetExitNode();
        }
    }
}
