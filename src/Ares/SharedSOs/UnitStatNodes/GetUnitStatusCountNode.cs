/*
 * Graph node that counts effective stacks of a status effect on a unit. With a valid instance
 * handle it reports that single instance, read into a pooled scratch copy. Otherwise it sums every
 * instance on the unit whose id matches the status id port. Stacks are computed against the status
 * data from the asset library, so an instance whose data fails to load contributes nothing.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitStatusCountNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the requested status effect stack count for the unit. If statusEffectInstanceHandle is not provided, then all status effect instances will be summed.";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new();
        [Node.Input(connectionType = Node.ConnectionType.Override)]
        [SerializeField]
        private PortStatusEffectId statusEffectId = new();
        [Node.Input(connectionType = Node.ConnectionType.Override), ActionNodePortCanBeNull]
        [SerializeField]
	    [Tooltip("If this connection is empty, it will sum all instances.\n" +
	    "To count 'this' stack/instance, connect to ActionNodeStatusEffectParams -> StatusEffectInstanceHandle")]
        private PortStatusEffectHandle statusEffectInstanceHandle = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();
        
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            string statusEffectId = GetPortStatusEffectId(nameof(this.statusEffectId), methodParams);
            EntityHandle unitHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            Handle<StatusEffect> statusEffectInstanceHandle = GetPortHandle<StatusEffect>(nameof(this.statusEffectInstanceHandle), methodParams);

            StatusEffectDB.IReadonly statusEffectDb = methodParams.worldStateRo.GetStatusEffectDBRo();
            AbilityDB.IReadonly abilityDB = methodParams.worldStateRo.GetAbilityDBRo();
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            
            int result = 0;

            // The instance path ignores the status id port, because the instance's own data id
            // picks the data. If either the copy or the data lookup fails, the result stays 0.
            if (statusEffectInstanceHandle.IsValid)
            {
                // The scratch state comes from GenericPools.Get inside a using block, which scopes
                // it to this block. It is filled by ref from the database copy.
                using (GenericPools.Get(out StatusEffectState statusEffectStateScratch))
                {
                    if (statusEffectDb.TryGetStatusEffectStateCopy(unitHandle, statusEffectInstanceHandle, ref statusEffectStateScratch) &&
                        assetLibrary.TryGetData(statusEffectStateScratch.StatusDataId, out StatusEffectData statusEffectData))
                    {
                        result = statusEffectStateScratch.GetEffectiveStacks(abilityDB, statusEffectData);
                    }
                }
                
            }
            else
            {
                // On the summing path, three matching instances with 2, 1 and 0 effective stacks
                // give 3. With no match the result is 0.
                foreach (StatusEffectState.IReadOnly state in statusEffectDb.GetStatusEffects(unitHandle))
                {
                    if (state.StatusDataId == statusEffectId &&
                        assetLibrary.TryGetData(state.StatusDataId, out StatusEffectData data))
                    {
                        result += state.GetEffectiveStacks(abilityDB, data);
                    }
                }
            }
        
            return result;
        }
    }
}
