/*
 * Switches the caster's interactability on or off by passing the isInteractable port value to
 * CombatEngineHelper.ToggleEnemyInteractabilityState. It always acts on
 * methodParams.casterEntityHandle; no entity port is read. Preview runs and a null world state
 * skip the change.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetSelfInteractabilityStates : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortBool isInteractable = new();
        
        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();

        public override string GetDescription() => "Toggles 'God Mode' enemy phase transition state (invulnerable, no collision, no movement radius)";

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

            // The local shadows the port field, so the field is named through this for nameof.
            var isInteractable = GetPortBool(nameof(this.isInteractable), methodParams);
            var unitCombat = methodParams.worldState.GetUnitCombatDB();
            // Despite its name, worldBoardRo holds the result of GetWorldBoardDB. The helper
            // receives it together with the unit combat DB and the change list.
            var worldBoardRo = methodParams.worldState.GetWorldBoardDB();
            
            CombatEngineHelper.ToggleEnemyInteractabilityState(methodParams.casterEntityHandle, unitCombat, isInteractable, worldBoardRo, worldStateChanges);

            return GetExitNode();
        }
    }
}
