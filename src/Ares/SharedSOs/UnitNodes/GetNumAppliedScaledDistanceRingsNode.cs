/*
 * Node that returns how many scaled-distance segments of an ability apply between an owner and a
 * target. It passes both board positions, the target's targeting radius and the runtime ability's
 * target info to DamageHelper.GetAppliedScaledDistanceSegments. An unknown port or any missing
 * input yields 0.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetNumAppliedScaledDistanceRingsNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortAbilityData abilityData = new PortAbilityData();
        
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortInteger appliedRings = new PortInteger();


        public override string GetDescription()
        {
            return "returns the scaled distance ring containing unit";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "appliedRings")
            {
                return 0;
            }

            EntityHandle ownerHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
            EntityHandle targetHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
            
            WorldState.IReadonly worldState = methodParams.worldStateRo;
            WorldBoardDB.IReadonly boardDBRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();

            // Invalid handles or a null ability return 0 before any position or radius is read.
            if (ownerHandle.IsInvalid || targetHandle.IsInvalid || abilityData == null)
            {
                return 0;
            }

            FixVec2 ownerPosition = boardDBRo.GetEntityPosition(ownerHandle);
            FixVec2 targetPosition = boardDBRo.GetEntityPosition(targetHandle);
            // The targeting radius is read from the target entity, not the owner.
            Fix targetingRadius =unitCombatDBRo.GetTargetingRadius(targetHandle);
            
            // NumSegments is checked on the port's ability asset, while the computation below uses
            // the runtime copy found by Guid. An ability with no segments, or one missing from the
            // asset library, returns 0.
            if (abilityData.GetTargetInfo().NumSegments > 0 &&
                methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData abilityDataRunTime))
            {   
                return DamageHelper.GetAppliedScaledDistanceSegments(ownerPosition, targetPosition, targetingRadius, abilityDataRunTime.GetTargetInfo());
            }
            return 0;
        }
    }
}
