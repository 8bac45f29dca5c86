/*
 * Drives a target's stacks of one status effect to an exact amount. It reads a copy of the
 * target's status effects. For every instance with the requested status id, and with the given
 * instance handle when one is connected, it adds or removes the difference between the wanted
 * amount and the current stacks. If no instance matched and the amount is positive, a fresh
 * application is added with the caster port entity as its source.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetStatusAmountActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();
        
        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle targetEntityHandle = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle casterEntityHandle = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortStatusEffectId statusId = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField, ActionNodePortCanBeNull, Tooltip("The status effect instance to remove from. If nothing is passed in, ALL instances will be removed.")]
        private PortStatusEffectHandle statusInstanceHandle = new();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortInteger amount = new();

        public override string GetDescription() =>
            "Sets the status effect amount to the specified value, adding or removing as needed. If no handle is passed, will set the amount for all instances of the status effect. If no instances exist, it will add one";
        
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

            var statusEffectDB = methodParams.worldState.GetStatusEffectDB();

            var targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
            var statusId = GetPortStatusEffectId(nameof(this.statusId), methodParams);
            var amount = GetPortInteger(nameof(this.amount), methodParams);
            // An unconnected handle comes back invalid, and that invalid handle is what switches
            // the node into the every-instance mode.
            var instanceHandle = GetPortHandle<StatusEffect>(nameof(statusInstanceHandle), methodParams);
            var casterEntityHandle = GetPortEntityHandle(nameof(this.casterEntityHandle), methodParams);

            // found is set for any matching instance, even one whose stacks already equal the
            // amount, so that the fallback add below cannot double it.
            bool found = false;
            using (GenericPools.GetList<StatusEffectState>(out var results))
            {
                // The loop walks a pooled copy, so the adds and removes it makes do not alter the
                // list being iterated.
                statusEffectDB.TryGetStatusEffectsCopy(targetEntityHandle, ref results);

                foreach (var statusEffectState in results)
                {
                    if (statusId == statusEffectState.StatusDataId)
                    {
                        // With no handle, each matching instance is adjusted on its own to the
                        // full amount, not shared across instances.
                        if (instanceHandle.IsInvalid || statusEffectState.InstanceHandle == instanceHandle)
                        {
                            found = true;
                            // Example: amount 5 against 3 stacks gives diff 2, so 2 stacks are
                            // added; against 8 stacks it gives -3, so 3 are removed; against 5
                            // stacks nothing happens.
                            int diff = amount - statusEffectState.Stacks;
                            if (diff > 0)
                            {
                                // Added stacks are credited to the instance's original source
                                // unit, not to the caster port entity.
                                StatusEffectHelper.AddStatusEffect(statusEffectState.SourceUnitEntityHandle, targetEntityHandle, diff, statusId, methodParams.actionData.Guid,
                                    methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                            }
                            else if (diff < 0)
                            {
                                // The removal count is the positive -diff. removeAll is set
                                // exactly when no specific instance handle was given.
                                StatusEffectHelper.RemoveStatusEffect(targetEntityHandle, -diff, statusId, statusEffectState.InstanceHandle, 
                                    methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, removeAll: instanceHandle.IsInvalid);
                            }
                        }
                    }
                }
            }

            // This fallback covers only the case where nothing matched; an amount of zero or less
            // with no match adds nothing.
            if (amount > 0 && !found)
            {
                StatusEffectHelper.AddStatusEffect(casterEntityHandle, targetEntityHandle, amount, statusId, 
                    methodParams.actionData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }
            
            return GetExitNode();
        }
    }
}
