/*
 * Rolls a crit for one specific ability that the owner has in use, as an action-graph node, when
 * not in preview. Resolve reads the owner handle, the ability data and the guarantee flag from its
 * input ports. It stops at the first invalid input with a log entry. Otherwise it finds the
 * owner's in-use instance of that ability by its data Guid. The roll goes through
 * AbilityDBHelper.RollCritForAbility, which writes into the supplied WorldStateChanges. Every path
 * returns the exit node, so the graph continues either way.
 */
using LansaLix;
using LansaLix.Ares;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RollCritForAbilityActionNode : ActionNodeBase
    {
        /// <summary>
        /// Control input; with Override, a new link replaces any existing one, so a single
        /// connection drives this node.
        /// </summary>
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl enter = new PortControl();

        [Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortControl exit = new PortControl();
        
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
        
        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortAbilityData targetAbilityToRollData = new PortAbilityData();

        [Input(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.Strict), SerializeField]
        private PortBool guaranteeCrit = new PortBool();

        public override string GetDescription()
        {
            return "Triggers a crit roll for the given ability for the given owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // In a preview run this node makes no roll and records no changes, but still hands
            // control to the exit node.
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            WorldState worldState = methodParams.worldState;
            AbilityDB abilityDb = worldState.GetAbilityDB();
            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            // The port is read by the name "targetAbilityToRollData", which matches the field name
            // targetAbilityToRollData, so this value comes from that port.
            AbilityData abilityData = GetPortAbilityData("targetAbilityToRollData", methodParams);
            bool guarantee = GetPortBool("guaranteeCrit", methodParams);

            // Each failed check below logs the debug names of the running action, ability and
            // status effect, then leaves without rolling. The null-coalescing keeps the message
            // buildable when the node runs outside an ability or status effect.
            if (ownerEntityHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "Invalid ownerUnitHandle for action-actionData:" + methodParams.actionData.DebugName
                    + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)")
                    + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
                return GetExitNode();
            }

            if (abilityData == null)
            {
                Log.Error(LogGroups.Gameplay, "Invalid targetAbilityToRollData for action-actionData:" + methodParams.actionData.DebugName
                    + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)")
                    + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
                return GetExitNode();
            }

            // Abilities flagged CannotCrit are refused here, before the owner's in-use instance is
            // looked up.
            if (abilityData.CannotCrit)
            {
                Log.Error(LogGroups.Gameplay, "Ability to roll crit on has CannotCrit set:" + methodParams.actionData.DebugName
                    + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)")
                    + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
                return GetExitNode();
            }

            // Matches by the ability data's Guid, so the node acts on the owner's in-use copy of
            // that ability. An invalid handle means the owner does not have it in use.
            var abilityInUseHandle = abilityDb.FindAbilityInUseByDataId(ownerEntityHandle, abilityData.Guid);
            if (abilityInUseHandle.IsValid)
            {
                // A roll happens only when the will-crit flag can be read and is false. If the
                // flag is already set, or cannot be read, the else branch logs and nothing is
                // rolled, so a stored crit is not rerolled here.
                if (abilityDb.TryGetAbilityInUseWillCrit(ownerEntityHandle, abilityInUseHandle, out bool abilityCrits) && !abilityCrits)
                {
                    var success = AbilityDBHelper.RollCritForAbility(ownerEntityHandle, abilityInUseHandle, guarantee, methodParams.worldEngine,
                        worldState, methodParams.assetLibrary, worldStateChanges);
                    Log.Debug(LogGroups.Gameplay, $"Crit roll for ability: {abilityData.DebugName} - success: {success}");
                }
                else
                {
                    Log.Debug(LogGroups.Gameplay, $"Ability already has a crit stored: {abilityData.DebugName}");    
                }
            }
            else
            {
                Log.Debug(LogGroups.Gameplay, $"Could not find ability in use matching ability: {abilityData.DebugName}");
            }

            return GetExitNode();
        }
    }
}
