/*
 * Action-graph node that runs an ability's target selection around a given position and keeps the
 * first match, which downstream nodes read through its entity-handle output. Resolve does the work
 * and stores the handle in a field. GetEntityHandle only returns that stored value. The node must
 * therefore be resolved before anything reads targetEntityHandle; otherwise the reader gets
 * InvalidEntity or a handle left from an earlier resolve.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class GetAbilityTargetNode : ActionNodeBase, IActionNodeEntityHandle
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortControl enter = new PortControl();

        [Output(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortAbilityData abilityData = new PortAbilityData();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortFixVec2 targetPosition = new PortFixVec2();

        [SerializeField]
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Holds the result of the last non-preview Resolve that had a world state. It starts as
        /// InvalidEntity and is overwritten on each such resolve.
        /// </summary>
        private EntityHandle cachedTargetHandle = EntityHandle.InvalidEntity;

        public override string GetDescription()
        {
            return "Returns the first entity handle that matches the param ability's target info given the target position.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview passes go straight to the exit node and leave the stored handle as it was.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // This is recomputed on every real resolve, so a selection that finds nothing replaces
            // an earlier target with InvalidEntity.
            this.cachedTargetHandle = GetAbilityTargetEntityHandle(methodParams);

            return GetExitNode();
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            // Any other port name gets InvalidEntity rather than the stored value.
            if (portName == "targetEntityHandle")
            {
                return this.cachedTargetHandle;
            }

            return EntityHandle.InvalidEntity;
        }

        private EntityHandle GetAbilityTargetEntityHandle(ActionNodeMethodParameters methodParams)
        {
            EntityHandle casterHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
            AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
            FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);

            // The port supplies the ability asset. Its Guid is looked up in the asset library, and
            // the runtime copy's target info drives the selection. A null port value or a failed
            // lookup returns InvalidEntity.
            if (abilityData != null && methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData abilityDataRunTime))
            {
                using (GenericPools.GetList(out List<EntityHandle> targetList))
                {
                    // Selection fills the pooled list, and the using block hands it back to the
                    // pool afterwards. Only index 0 is kept, so the order TargetSelector produces
                    // decides which entity is returned.
                    TargetSelector.Select(casterHandle, Team.Friendly, abilityDataRunTime.GetTargetInfo(), false, targetPosition, methodParams.worldStateRo, targetList);

                    if (targetList.Count > 0)
                    {
                        return targetList[0];
                    }
                }
            }

            return EntityHandle.InvalidEntity;
        }
    }
}
