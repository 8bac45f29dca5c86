/*
 * For one owner unit, removes every totem that unit created which sits in the owner's current
 * combat zone and was built from the TotemData on the port. Candidates come from
 * TotemDB.GetTotemsWithCreator and are filtered into a pooled list. Only then are they removed
 * through TotemHelper.RemoveTotem, so the DB is not modified while it is being enumerated. A
 * preview, a missing world state or an unresolved TotemData skips all work and still continues to
 * the exit port.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveTotemsActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortTotemData totemData = new PortTotemData();

        public override string GetDescription() => "Removes all the given totems matching TotemData for the specified owner";

        public sealed override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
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

            // The owner handle is not validated here. It is used as given for both the combat-zone
            // lookup and the creator query.
            EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            if (!TryGetPortTotemData("totemData", methodParams, out TotemData totemData))
            {
                Log.Error(LogGroups.Gameplay, $"Invalid TotemData while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            WorldEngine worldEngine = methodParams.worldEngine;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldState worldState = methodParams.worldState;
            TotemDB totemDB = worldState.GetTotemDB();

            // The owner's zone is read once, before any removal, and each candidate totem is
            // compared against that single value.
            EntityHandle combatZoneHandle = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerUnitHandle);
            // The list comes from GenericPools, and the disposable returned by GetList is released
            // when the method exits.
            using var pooledTotemList = GenericPools.GetList(out List<EntityHandle> totemHandlesToRemove);
            // fill our list first since we are going to be removing totems while doing this.
            foreach (EntityHandle checkTotemHandle in totemDB.GetTotemsWithCreator(ownerUnitHandle))
            {
                // All four conditions must hold, so a totem whose zone or data GUID cannot be read
                // is kept. Example: three totems by this owner, two in its zone with the matching
                // GUID and one in another zone, gives two removals.
                if (totemDB.TryGetCombatZoneHandle(checkTotemHandle, out EntityHandle totemCombatZoneHandle) && 
                    totemCombatZoneHandle == combatZoneHandle &&
                    totemDB.TryGetTotemDataGuid(checkTotemHandle, out string totemDataGuid) &&
                    totemDataGuid == totemData.Guid)
                {
                    totemHandlesToRemove.Add(checkTotemHandle);
                }
            }

            foreach (EntityHandle checkTotemHandle in totemHandlesToRemove)
            {
                TotemHelper.RemoveTotem(checkTotemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
