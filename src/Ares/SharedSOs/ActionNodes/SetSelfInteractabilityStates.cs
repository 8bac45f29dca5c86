/*
 * Action node that sets the caster's interactability state from a boolean input port, using
 * CombatEngineHelper. Unlike the sibling nodes, which return early, Resolve uses one if/else chain
 * and a single return, so the exit node is reached in preview mode, when the world state is
 * missing, and on the normal path.
 */
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetSelfInteractabilityStates : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        /// <summary>
        /// Boolean flag port. When it is unconnected, the inspector's backing value is used.
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortBool isInteractable = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortControl exit = new();

        public override string GetDescription()
        {
            return "Toggles 'God Mode' enemy phase transition state (invulnerable, no collision, no movement radius)";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // In preview mode nothing is done, and control still falls through to the exit node.
            if (methodParams.isPreview)
            {
            }
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
            }
            else
            {
                // This local shadows the port field of the same name, so the port is referred to
                // with this.isInteractable.
                bool isInteractable = GetPortBool(nameof(this.isInteractable), methodParams);
                UnitCombatDB unitCombatDB = methodParams.worldState.GetUnitCombatDB();
                // The writable board DB is passed because the helper takes it together with the
                // combat DB and worldStateChanges.
                WorldBoardDB worldBoardDB = methodParams.worldState.GetWorldBoardDB();
                // Only the caster is affected; no port selects another entity.
                CombatEngineHelper.ToggleEnemyInteractabilityState(methodParams.casterEntityHandle, unitCombatDB, isInteractable, worldBoardDB, worldStateChanges);
            }
            return GetExitNode();
        }
    }
}
