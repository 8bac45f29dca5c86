/*
 * Ends a status-effect proc's action sequence by adding one
 * WorldStateChangeUnitFinishStatusEffectAction. The change carries the caster, the target, the
 * target's team and skip-pause flag, the status effect asset and the action's proc pause type.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class FinishStatusEffectActionNode : ActionNodeBase
    {
        [SerializeField][Input(connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();

        public override string GetDescription()
        {
            return "Demarcates the end of all the actions for a status effect proc.\nThis action node will be inserted automatically by the simulation, so should not be added to a graph manually!";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // There is no preview or null-world check, so the change is added on every resolve,
            // read from the read-only state.
            var casterEntHandle = methodParams.casterEntityHandle;
            var targetEntHandle = methodParams.targetUnitHandle;
            Team team = methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(targetEntHandle);
            bool skipsPauseOnAction = methodParams.worldStateRo.GetUnitCombatDBRo().GetSkipsPauseOnAction(targetEntHandle);
            // Stays null when the status effect id does not resolve in the asset library. The
            // finish change is still added, with a null asset.
            SharedSOs.StatusEffectData statusEffectData = null;
            if (methodParams.assetLibrary.TryGetData<SharedSOs.StatusEffectData>(methodParams.statusEffectParams.statusEffectId, out var statusDataAsset))
            {
                statusEffectData = statusDataAsset;
            }

            worldStateChanges.Add(new WorldStateChangeUnitFinishStatusEffectAction(casterEntHandle, targetEntHandle, team, statusEffectData,
                skipsPauseOnAction, methodParams.actionData.GetStatusEffectProcPauseType()), false);

            return GetExitNode();
        }
    }
}
