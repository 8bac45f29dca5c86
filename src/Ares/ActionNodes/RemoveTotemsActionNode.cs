/*
 * Removes every totem that a given owner created, that lies in the owner's current combat zone,
 * and whose TotemData guid matches the input. Resolve first collects the matching handles into a
 * pooled list and removes them only afterwards. This way the owner's totem sequence is not changed
 * while it is being walked. A missing TotemData input is logged as an error and nothing is
 * removed.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RemoveTotemsActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Removes all the given totems matching TotemData for the specified owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle ownerUnitHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);

            // Without valid TotemData there is no guid to compare against, so the node exits
            // before touching any totem.
            if (!TryGetPortTotemData(nameof(totemData), methodParams, out var totemData))
            {
                Log.Error(LogGroups.Gameplay, $"Invalid {nameof(TotemData)} while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            WorldEngine worldEngine = methodParams.worldEngine;
            AssetLibrary assetLibrary = methodParams.assetLibrary;

            WorldState worldState = methodParams.worldState;
            TotemDB totemDB = worldState.GetTotemDB();

            // The owner's combat zone is read once, through the read-only view. Totems the owner
            // created in other zones are kept.
            EntityHandle combatZoneHandle = methodParams.worldStateRo.GetUnitCombatDBRo()
                .GetCombatZoneEntityHandle(ownerUnitHandle);

            // The pooled list is handed back when the using block is left, including through the
            // return at its end.
            using (GenericPools.GetList<EntityHandle>( /**/ out var totemHandlesToDestroy))
            {
                foreach (var totemHandle in totemDB.GetTotemsWithCreator(ownerUnitHandle))
                {
                    // All four conditions must hold. A totem whose combat zone or data guid cannot
                    // be read is left in place rather than removed.
                    if (totemDB.TryGetCombatZoneHandle(totemHandle, out var totemCombatZone) &&
                        totemCombatZone == combatZoneHandle && totemDB.TryGetTotemDataGuid(totemHandle, out var totemDataGuid) &&
                        totemDataGuid == totemData.Guid)
                    {
                        totemHandlesToDestroy.Add(totemHandle);
                    }
                }

                // Removal runs as a second pass, after collection has finished, so
                // GetTotemsWithCreator is not walked while totems are being destroyed.
                foreach (var totemHandle in totemHandlesToDestroy)
                {
                    TotemHelper.RemoveTotem(totemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                return GetExitNode();
            }
        }

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortTotemData totemData = new PortTotemData();
    }
}
