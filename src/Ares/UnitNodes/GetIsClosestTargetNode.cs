/*
 * Graph node that answers whether a given target is the unit nearest the caster among those an
 * ability's targeting rules select around a play position. The ability comes from the method
 * parameters rather than a port and is resolved through the asset library by Guid. The selected
 * units are then compared by squared distance to the caster's board position. An unknown port, a
 * missing ability, or an empty selection yields false.
 */
using System;
using XNode;
using FixedPointy;
using UnityEngine;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.UnitNodes
{
    [NodeTint("#00A0A0")]
    public sealed class GetIsClosestTargetNode : ActionNodeBase, IActionNodeBool
    {
        public override string GetDescription()
        {
            return "Returns whether the param target is the closest to the caster, given the target played position passed in";
        }

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(output))
            {
                return false;
            }
            
            EntityHandle casterEH = GetPortEntityHandle(nameof(casterEntityHandle), methodParams);
            EntityHandle targetEH = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            // The ability is taken from methodParams, so this node has no ability input port.
            LansaLix.Ares.SharedSOs.AbilityData abilityDataData = methodParams.abilityData;
            FixVec2 sourcePosition = GetPortFixVec2(nameof(targetPosition), methodParams);
            WorldBoardDB.IReadonly worldBoardDBRO = methodParams.worldStateRo.GetWorldBoardDBRo();

            if (abilityDataData != null && methodParams.assetLibrary.TryGetData(abilityDataData.Guid, out LansaLix.Ares.SharedSOs.AbilityData abilityData))
            {
                using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> result))
                {
                    // Selection uses the same fixed Friendly team and false flag as the ability
                    // target node.
                    TargetSelector.Select(casterEH, Team.Friendly, abilityData.GetTargetInfo(), false, sourcePosition, methodParams.worldStateRo, result);

                    FixVec2 casterPosition = worldBoardDBRO.GetEntityPosition(casterEH);

                    EntityHandle closestTarget = EntityHandle.InvalidEntity;
                    // Starting at the largest Fix value lets the first unit with any smaller
                    // squared distance take the lead.
                    Fix closestTargetSqrDist = Fix.MaxValue;
                    
                    if (result.Count > 0)
                    {
                        foreach (EntityHandle targetHandle in result)
                        {
                            FixVec2 targetPosition = worldBoardDBRO.GetEntityPosition(targetHandle);
                            // Squared distances keep the same order as distances, so no square
                            // root is needed.
                            Fix targetDist = (casterPosition - targetPosition).GetSqrMagnitude();
                            // Strict less-than keeps the earliest unit on a tie. For example,
                            // squared distances 4, 4 and 9 leave the first unit closest, so asking
                            // about the second returns false.
                            if (targetDist < closestTargetSqrDist)
                            {
                                closestTarget = targetHandle;
                                closestTargetSqrDist = targetDist;
                            }
                        }

                        // A target that is not in the selection can never match, so it returns
                        // false.
                        return closestTarget == targetEH;
                    }
                }
            }

            return false;
        }

        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle casterEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortFixVec2 targetPosition = new PortFixVec2();
        
        [Output] [SerializeField] PortBool output = new PortBool();
    }
}
