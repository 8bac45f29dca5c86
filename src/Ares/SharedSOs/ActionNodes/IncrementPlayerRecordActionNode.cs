using System.Collections.Generic;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Increments a player record for a unit
    /// </summary>
	[NodeTint("#00A0A0")]
    public sealed class IncrementPlayerRecordActionNode : ActionNodeBase
    {
        /// <summary>
        /// Returns the description of the Action Node
        /// </summary>
        public override string GetDescription()
        {
            return "Increments the value of a player record for the target unit";
        }

        /// <summary>
        /// Resolves the incoming portion of the node
        /// </summary>
        /// <param name="methodParams">Input params for execution</param>
        /// <param name="worldStateChanges">A structure that holds collecting changes until the DoResolve node is hit</param>
        /// <returns>Returns the exit node when complete</returns>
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

            // An unconnected or invalid handle is allowed on this port and means every friendly
            // unit.
            EntityHandle targetEntityHandle = GetPortEntityHandle("targetUnitHandle", methodParams);
            PlayerRecordVariableData recordVariable = GetPortPlayerRecordVariableData("playerRecordVariableData", methodParams);
      
            int incrementAmount = GetPortInteger("incrementAmount", methodParams);

            // A missing record variable is asserted, then skipped in builds where the assert does
            // not halt, so the node still exits normally.
            Log.Assert(LogGroups.Gameplay, recordVariable != null, message: string.Empty);
            if (recordVariable != null)
            {
                List<EntityHandle> heroHandles = new List<EntityHandle>();
                // With no target, the record is applied once per friendly unit on the team at
                // resolve time; an empty team updates nothing.
                if (targetEntityHandle.IsInvalid)
                {
                    heroHandles.AddRange(methodParams.worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly));
                }
                else
                {
                    heroHandles.Add(targetEntityHandle);
                }

                // Zero is treated as a request to refresh the record rather than add to it, so a
                // port left at zero never increments.
                if (incrementAmount == 0)
                {
                    foreach (EntityHandle heroHandle in heroHandles)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(heroHandle, 
                            recordVariable.Guid, 
                            methodParams.worldEngine, 
                            methodParams.worldState, 
                            methodParams.assetLibrary, 
                            worldStateChanges, 
                            updateQuestProgress: true);
                    }
                }
                else
                {
                    // One parameter set is shared across all heroes in the loop; its last argument
                    // is true.
                    PlayerRecordUpdateParameters recordUpdateParameters = new PlayerRecordUpdateParameters(
                        methodParams.worldEngine, 
                        methodParams.worldState, 
                        methodParams.assetLibrary, 
                        true);

                    foreach (EntityHandle heroHandle in heroHandles)
                    {
                        // Negative amounts are passed through unchanged, so the record can be
                        // lowered as well as raised.
                        PlayerRecordHelper.IncrementPlayerRecord(heroHandle,
                            recordVariable.Guid,
                            incrementAmount,
                            recordUpdateParameters,
                            worldStateChanges);
                    }
                }
            }

            return GetExitNode();
        }

        /// <summary>
        /// Generic action input, see ActionNodeBase for usage
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();

        /// <summary>
        /// Generic action output, see ActionNodeBase for usage
        /// </summary>
        [UnityEngine.SerializeField]
        [Output(connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();

        /// <summary>
        /// The target unit; when invalid, all friendly units are used
        /// </summary>
        [UnityEngine.SerializeField]
        [ActionNodePortCanBeNull]
        [Input(connectionType = ConnectionType.Override)]
        PortEntityHandle targetUnitHandle = new PortEntityHandle();
  
        /// <summary>
        /// A player record variable
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortPlayerRecordVariableData playerRecordVariableData = new PortPlayerRecordVariableData();

        /// <summary>
        /// The value to be added to the record
        /// </summary>
        [UnityEngine.SerializeField]
        [Input(connectionType = ConnectionType.Override)]
        PortInteger incrementAmount = new PortInteger();
    }
}
