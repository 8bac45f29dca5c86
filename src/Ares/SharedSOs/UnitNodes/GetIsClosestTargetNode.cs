/*
 * Node that answers whether a given target entity is the one nearest the caster among the entities
 * the current ability would select around a played position. The ability comes from
 * methodParams.abilityData rather than from an input port. Its runtime copy's target info drives
 * TargetSelector. A linear scan then picks the candidate with the smallest squared distance to the
 * caster and compares it with the target input.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class GetIsClosestTargetNode : ActionNodeBase, IActionNodeBool
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();
        
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortFixVec2 targetPosition = new PortFixVec2();
        
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortBool output = new PortBool();
        
        public override string GetDescription()
        {
            return "Returns whether the param target is the closest to the caster, given the target played position passed in";
        }
        
        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            // Any port name other than output returns false before any input is read.
            if (portName != "output")
            {
                return false;
            }
            
            EntityHandle casterHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
            EntityHandle targetHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            AbilityData abilityData = methodParams.abilityData;
            FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
            WorldBoardDB.IReadonly boardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

            // A null ability, a failed asset lookup or an empty candidate list all end in false.
            if (abilityData != null && methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData abilityDataRunTime))
            {
                using (GenericPools.GetList(out List<EntityHandle> targetList))
                {
                    TargetSelector.Select(casterHandle, Team.Friendly, abilityDataRunTime.GetTargetInfo(), false, targetPosition, methodParams.worldStateRo, targetList);
                    
                    FixVec2 casterPosition = boardDBRo.GetEntityPosition(casterHandle);

                    EntityHandle closestTarget = EntityHandle.InvalidEntity;
                    // Starting at Fix.MaxValue lets the first candidate's distance win the first
                    // comparison.
                    var shortestSqrMag = Fix.MaxValue;

                    if (targetList.Count > 0)
                    {
                        foreach (var potentialTarget in targetList)
                        {
                            FixVec2 potentialTargetPosition = boardDBRo.GetEntityPosition(potentialTarget);
                            // Squared distances keep the same ordering as real distances, so no
                            // square root is needed to find the nearest.
                            Fix targetsqrMag = (casterPosition - potentialTargetPosition).GetSqrMagnitude();
                            // Strict less-than keeps the earlier candidate on a tie. For example,
                            // with the caster at (0,0) and candidates (2,0) then (0,2), both give
                            // 4, so (2,0) stays closest and a target at (0,2) yields false.
                            if (targetsqrMag < shortestSqrMag)
                            {
                                closestTarget = potentialTarget;
                                shortestSqrMag = targetsqrMag;
                            }
                        }

                        // A target handle that is not in the candidate list can never be equal to
                        // the closest one, so it yields false.
                        return closestTarget == targetHandle;
                    }
                }

            }

            return false;
        }
    }
}
