/*
 * Graph node that, when control flows through it, picks the first unit an ability's targeting
 * rules select around a given position and stores it for its output port. Resolve does the work
 * and caches the handle in a field, while GetEntityHandle only returns that cache. The output
 * therefore reflects the last non-preview Resolve on this node instance, and reads before any such
 * Resolve get the invalid handle.
 */
using FixedPointy;
using UnityEngine;
using System;
using System.Collections.Generic;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeTint("#00A0A0")]
    public sealed class GetAbilityTargetNode : ActionNodeBase, IActionNodeEntityHandle
    {
        public override string GetDescription()
        {
            return "Returns the first entity handle that matches the param ability's target info given the target position.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs skip the selection and leave the cached handle unchanged, so the output
            // keeps whatever an earlier resolve stored.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // A null world state also leaves the cache untouched, but it is logged because it is
            // not expected outside preview.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            cachedTargetHandle = GetAbilityTargetEntityHandle(methodParams);
            return GetExitNode();
        }
        
        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            switch (portName)
            {
                case nameof(targetEntityHandle): return cachedTargetHandle;
                default: return EntityHandle.InvalidEntity;
            }
        }

        /// <summary>
        /// Returns the invalid handle when the ability port is empty, the asset library has no data
        /// for its Guid, or the selector adds nothing to the list; otherwise it returns the first
        /// entry in the selector's list order.
        /// </summary>
        EntityHandle GetAbilityTargetEntityHandle(ActionNodeMethodParameters methodParams)
        {
            EntityHandle caster = GetPortEntityHandle(nameof(casterEntityHandle), methodParams);
            AbilityData abilityDataPort = GetPortAbilityData(nameof(abilityData), methodParams);
            FixVec2 sourcePosition = GetPortFixVec2(nameof(targetPosition), methodParams);
            if (abilityDataPort != null && methodParams.assetLibrary.TryGetData(abilityDataPort.Guid, out LansaLix.Ares.SharedSOs.AbilityData abilityData))
            {
                // The pooled list goes back to its pool when the using block ends, including on
                // the early return inside it.
                using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> result))
                {
                    // Selection runs with the Friendly team and a false flag as fixed arguments,
                    // around the position read from the targetPosition port.
                    TargetSelector.Select(caster, Team.Friendly, abilityData.GetTargetInfo(), false, sourcePosition, methodParams.worldStateRo, result);
                    if (result.Count > 0)
                    {
                        return result[0];
                    }
                }
            }

            return EntityHandle.InvalidEntity;
        }
        

        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle casterEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortAbilityData abilityData = new PortAbilityData();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortFixVec2 targetPosition = new PortFixVec2();
        [Output] [SerializeField] PortEntityHandle targetEntityHandle = new PortEntityHandle();

        EntityHandle cachedTargetHandle = EntityHandle.InvalidEntity;
    }
}
