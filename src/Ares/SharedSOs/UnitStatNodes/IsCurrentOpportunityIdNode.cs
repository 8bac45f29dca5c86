/*
 * Graph node that reports whether a unit's stat, chosen through a stat id port, holds the current
 * action count from the unit combat database, which the node treats as the opportunity id. Graphs
 * can write that count into the stat after acting and check it here to act once per opportunity.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeWidth(250)]
    [Node.NodeTint("#A000A0")]
    public sealed class IsCurrentOpportunityIdNode : ActionNodeBase, IActionNodeBool
    {
        public override string GetDescription()
        {
            return "Returns true if the stat value is set to the current opportunity ID. " +
                   "This can let you know if a player has been attacked already on this opportunity.  " +
                   "For example, when the Ground Gunk attacks a player, it damages the player and sets the player " +
                   "GroundGunkLastAttackOpportunityId stat to the current opportunity ID, but only if " +
                   "GroundGunkLastAttackOpportunityId isn't already set to the current ID.  " +
                   "This way, overlapping Ground Gunks only attack a player once.";
        }

        [Node.Input(connectionType = Node.ConnectionType.Override)]
        [SerializeField]
        private PortEntityHandle unitEntityHandle = new();
        
        [Node.Input(connectionType = Node.ConnectionType.Override)]
        [SerializeField]
        private PortStatData statData = new();
        
        [SerializeField][Node.Output()]
        private PortBool isTrue = new();
        
        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            // Only the "isTrue" port is served; any other name gives false.
            if (portName != "isTrue")
                return false;
            
            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            string statData = GetPortStatData(nameof(this.statData), methodParams);
            
            int opportunityId = methodParams.worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(unitEntityHandle, statData);
            // The action count is read from the same read-only combat database as the stat, so
            // both values come from one world state.
            int coreOpportunityId = methodParams.worldStateRo.GetUnitCombatDBRo().GetActionCount();

            // A count of 0 always gives false, so a stat still holding 0 does not match before the
            // first action. A stat of 7 with a count of 7 gives true; a stat of 6 with a count of
            // 7 gives false.
            return coreOpportunityId > 0 && opportunityId == coreOpportunityId;
        }
    }
}
