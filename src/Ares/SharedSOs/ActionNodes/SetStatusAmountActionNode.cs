/*
 * Action node that makes a status effect's stack count on a target equal a requested amount. It
 * copies the target's status instances into a pooled list. For each instance that matches the
 * status ID, and the given instance handle if one is supplied, it adds or removes the difference.
 * If nothing matched and the amount is positive, it applies a fresh status with the caster from
 * the port as its source. The pooled list is released before the node returns the exit node, and
 * preview mode or a missing world state skips all of this.
 */
using System.Collections.Generic;
using LansaLix.Ares.WorldHandle;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetStatusAmountActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortControl exit = new();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortEntityHandle targetEntityHandle = new();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortEntityHandle casterEntityHandle = new();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortStatusEffectId statusId = new();
        /// <summary>
        /// May be left unconnected. An invalid handle matches every instance of the status ID.
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict), ActionNodePortCanBeNull, Tooltip("The status effect instance to remove from. If nothing is passed in, ALL instances will be removed.")] PortStatusEffectHandle statusInstanceHandle = new();
        /// <summary>
        /// Target stack count. Zero or a negative value can only lower existing stacks; it never
        /// creates a new instance.
        /// </summary>
        [SerializeField, Input] PortInteger amount = new();

        public override string GetDescription() {
            return "Sets the status effect amount to the specified value, adding or removing as needed. If no handle is passed, will set the amount for all instances of the status effect. If no instances exist, it will add one";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.isPreview) {
                return GetExitNode();
            }

            if (methodParams.worldState == null) {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            StatusEffectDB statusEffectDB = methodParams.worldState.GetStatusEffectDB();
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
            string statusId = GetPortStatusEffectId(nameof(this.statusId), methodParams);
            int desiredAmount = GetPortInteger(nameof(amount), methodParams);
            Handle<StatusEffect> statusInstanceHandle = GetPortHandle<StatusEffect>(nameof(this.statusInstanceHandle), methodParams);
            // The caster port is used only when a fresh status is created. Added stacks on an
            // existing instance use that instance's recorded source instead.
            EntityHandle casterHandle = GetPortEntityHandle(nameof(casterEntityHandle), methodParams);

            // Set on any match, even one whose stacks already equal the target. So an instance
            // already at the requested count still prevents a new instance being created.
            bool addSucceeded = false;
            // The list comes from a pool and must be handed back with ReleaseList once the helper
            // calls are done.
            List<StatusEffectState> existingStatuses = GenericPools.GetList<StatusEffectState>();
            // The bool result is not checked; the loop just runs over whatever the list holds
            // afterwards.
            statusEffectDB.TryGetStatusEffectsCopy(targetEntityHandle, ref existingStatuses);
            foreach (StatusEffectState status in existingStatuses)
            {
                // With no instance handle and two instances holding 3 and 7 stacks, each is
                // compared with the target amount on its own.
                if (statusId == status.StatusDataId && (statusInstanceHandle.IsInvalid || status.InstanceHandle == statusInstanceHandle))
                {
                    addSucceeded = true;
                    // For a target of 5, an instance with 3 stacks gets 2 added, and one with 7
                    // stacks has 2 removed.
                    int difference = desiredAmount - status.Stacks;
                    // Stacks are added under the instance's own source unit. Removal names this
                    // instance, and when no handle was given it also passes applyToAllInstances.
                    if (difference > 0)
                    {
                        //increment
                        StatusEffectHelper.AddStatusEffect(status.SourceUnitEntityHandle, targetEntityHandle, difference,
                            statusId, methodParams.actionData.Guid,
                            methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                    else if (difference < 0)
                    {
                        //decrement
                        StatusEffectHelper.RemoveStatusEffect(targetEntityHandle, -difference, statusId, status.InstanceHandle,
                            methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, applyToAllInstances: statusInstanceHandle.IsInvalid);
                    }

                }
            }
            
            //create fresh if no matches are added
            if (desiredAmount > 0 && !addSucceeded)
            {
                // Reached only when no instance matched. For example, with amount 4 and no
                // matching status, a new one with 4 stacks is applied.
                StatusEffectHelper.AddStatusEffect(casterHandle, targetEntityHandle, desiredAmount, statusId,
                    methodParams.actionData.Guid, methodParams.worldEngine, 
                    methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }
            
            // The list is released after every helper call, so it is not returned to the pool
            // while still being iterated.
            GenericPools.ReleaseList<StatusEffectState>(existingStatuses);
            
            return GetExitNode();
        }
    }
}
