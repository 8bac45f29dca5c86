/*
 * Sets the run corruption to the integer on the corruptionAmount port by handing it to
 * BlightHelper.SetCorruption together with the unit combat DB and the change list. Preview runs
 * and a null world state skip the write.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetCorruptionActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortInteger corruptionAmount = new();
        
        public override string GetDescription() => "Sets the run corruption amount.";
        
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
            var unitCombat = methodParams.worldState.GetUnitCombatDB();
            // The port value is passed on as it is; no range check or clamping happens in this
            // node, so zero and negative values go straight to the helper.
            var corruption = GetPortInteger(nameof(corruptionAmount), methodParams);
            
            BlightHelper.SetCorruption(corruption, unitCombat, worldStateChanges);
            return GetExitNode();
        }
    }
}
