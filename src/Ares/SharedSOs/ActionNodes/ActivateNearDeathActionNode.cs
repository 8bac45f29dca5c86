/*
 * Action node that, outside preview, reads a unit handle from its input port and passes it to
 * CombatEngineHelper.ToggleEnemyInteractabilityState with false, together with the combat and
 * board DBs and the change list. Preview runs and a missing world state skip that call but still
 * return the exit node, so the graph walk carries on either way.
 */
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ActivateNearDeathActionNode : ActionNodeBase
    {
        public override string GetDescription()
        { return "Sets 'NearDeath' state, making the unit invulnerable/untargetable)"; }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                //we need the output of resolving the next node to return, so we'll do that in preview mode, but nothing else
                return GetExitNode();
            }

            // Outside preview, a null world state is logged as a warning rather than thrown, and
            // control still flows to the exit node.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            UnitCombatDB unitCombatDb = methodParams.worldState.GetUnitCombatDB();
            WorldBoardDB worldBoardDb = methodParams.worldState.GetWorldBoardDB();
            // nameof ties the port lookup key to the field below, so renaming the field keeps the
            // lookup in step.
            var unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            // false is the only flag value this node ever passes; worldStateChanges goes along so
            // the helper can record what it modifies.
            CombatEngineHelper.ToggleEnemyInteractabilityState(unitEntityHandle, unitCombatDb, false, worldBoardDb, worldStateChanges);

            return GetExitNode();
        }

        /// <summary>
        /// Control input; with Override, a new connection replaces the existing one instead of
        /// adding a second.
        /// </summary>
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Control output that Resolve follows through GetExitNode; Never hides any backing value
        /// in the editor.
        /// </summary>
        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)]
        private PortControl exit = new PortControl();
    }
}
