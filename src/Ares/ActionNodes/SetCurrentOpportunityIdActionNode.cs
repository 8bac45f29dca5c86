/*
 * Stamps a unit's stat with the unit combat DB's current action count, which serves as the
 * opportunity ID. The unit handle and the stat come from input ports. Preview runs and a null
 * world state skip the write.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetCurrentOpportunityIdActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle unitEntityHandle = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortStatData statData = new();

        public override string GetDescription() => 
            "Sets the stat to the current opportunity ID. Used in conjunction with IsCurrentOpportunityIdNode.";
        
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

            var unitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);
            var stat = GetPortStatData(nameof(statData), methodParams);

            // The action count itself is the ID. For example, if the count is 12 when this node
            // runs, the stat becomes 12, and a later comparison with the live count matches only
            // while the count is still 12.
            int oppCount = unitCombat.GetActionCount();

            // The stat is overwritten, not added to, so running this node again simply moves the
            // stamp to the newer count.
            unitCombat.SetStat(unitHandle, stat, oppCount);

            return GetExitNode();
        }
    }
}
