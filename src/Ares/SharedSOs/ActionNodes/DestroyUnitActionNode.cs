/*
 * A graph action node that removes a target unit from the world in one of two ways, chosen by its
 * isDespawn port: despawning or destroying. Both go through SpawnUnitHelper with the same
 * skip-death-effects flag and record into worldStateChanges. Previews and a missing world state
 * leave the unit untouched and go straight to the exit node.
 */
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Forwarded unchanged to whichever of DespawnUnit or DestroyUnit runs.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortBool skipDeathEffects = new PortBool();

        /// <summary>
        /// True picks SpawnUnitHelper.DespawnUnit and false picks DestroyUnit; an unconnected port
        /// uses its inline value.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortBool isDespawn = new PortBool();

        public override string GetDescription()
        {
            return "Destroys the target unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Previews return before any port is read, so the unit is not affected.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if(methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            bool skipDeathEffects = GetPortBool("skipDeathEffects", methodParams);
            bool shouldUnitDespawn = GetPortBool("isDespawn", methodParams);
            
            // Exactly one of the two helpers runs on each resolve, and both receive the mutable
            // world state and worldStateChanges.
            if (shouldUnitDespawn)
            {
                SpawnUnitHelper.DespawnUnit(targetEntityHandle,
                    skipDeathEffects,
                    methodParams.worldEngine,
                    methodParams.worldState, 
                    methodParams.assetLibrary,
                    worldStateChanges);   
            }
            else
            {
                SpawnUnitHelper.DestroyUnit(targetEntityHandle,
                    skipDeathEffects,
                    methodParams.worldEngine,
                    methodParams.worldState, 
                    methodParams.assetLibrary,
                    worldStateChanges);   
            }

            // Reached on both branches once the chosen helper returns.
            return GetExitNode();
        }
    }
}
