/*
 * When control enters, this node switches enemy interactability off for the unit read from its
 * unitEntityHandle port and then continues through its exit port. A preview run passes straight
 * through without touching any database. A missing world state also passes straight through, after
 * logging a warning.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ActivateNearDeathActionNode : ActionNodeBase
    {
        /// <summary>
        /// Control-flow entry port. With XNode's Override connection type, a new link replaces the
        /// existing one, so at most one upstream node drives this port.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl enter = new();
        
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortEntityHandle unitEntityHandle = new();
        
        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl exit = new();

        public override string GetDescription()
        {
            return "Sets 'NearDeath' state, making the unit invulnerable/untargetable)";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            // Preview returns before any database is fetched, so a preview never writes to world
            // state.
            if (isPreview)
            {
                return GetExitNode();
            }
            
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            
            var unitCombatDB = methodParams.worldState.GetUnitCombatDB();
            var worldBoardDB = methodParams.worldState.GetWorldBoardDB();
            
            var entityHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);
            // The false argument turns interactability off. The helper gets the unit combat DB,
            // the board DB and worldStateChanges, so any changes it makes go to the caller's
            // change list.
            CombatEngineHelper.ToggleEnemyInteractabilityState(
                entityHandle, 
                unitCombatDB, 
                false, 
                worldBoardDB, 
                worldStateChanges
            );

            return GetExitNode();
        }
    }
}
