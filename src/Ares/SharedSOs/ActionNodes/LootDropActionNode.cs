/*
 * Spawns loot from a loot table at the current board position of a given entity, with an optional
 * exclusive entity passed along. Resolve reads the three input ports and stops with an error log
 * if the table is missing or the spawn entity handle is invalid. Otherwise it passes the spawn
 * entity's position, the table's guid and the exclusive handle to the loot generation helper.
 */
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class LootDropActionNode : ActionNodeBase
    {
        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField, Node.Output(backingValue: Node.ShowBackingValue.Never, connectionType: Node.ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)]
        private PortEntityHandle spawnAtEntityHandle = new PortEntityHandle();

        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override), ActionNodePortCanBeNull]
        private PortEntityHandle exclusiveEntityHandle = new PortEntityHandle();

        [SerializeField, Node.Input(backingValue: Node.ShowBackingValue.Unconnected, connectionType: Node.ConnectionType.Override)]
        private PortLootTableData lootTableData = new PortLootTableData();

        public override string GetDescription()
        {
            return "Spawns loot near owner";
        }

        /// <summary>
        /// Returns the exit node on every path; preview mode and a missing world state produce no
        /// loot.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview == true)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle spawnAtUnitHandle = GetPortEntityHandle(nameof(spawnAtEntityHandle), methodParams);
            // May be unconnected; it is forwarded to the helper as read, with no validity check
            // here, unlike the spawn handle.
            EntityHandle exclusiveUnitHandle = GetPortEntityHandle(nameof(exclusiveEntityHandle), methodParams);
            LootTableData lootTableData = GetPortLootTableData(nameof(this.lootTableData), methodParams);

            if (lootTableData == null)
            {
                Log.Error(LogGroups.Gameplay, "LootDropActionNode can't find LootTableData. Aborting.");
                return GetExitNode();
            }
            if (spawnAtUnitHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "SpawnAtUnitHandle is Invalid. Aborting.");
                return GetExitNode();
            }

            // Only the guid is handed on; the helper receives an identifier rather than the table
            // object.
            string lootTableDataGuid = lootTableData.Guid;

            // The position is read from the board when this node resolves, so the loot appears
            // where the entity is at that moment.
            GenerateLootHelper.GeneratePlayerSpecificLoot(methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(spawnAtUnitHandle), lootTableDataGuid, exclusiveUnitHandle, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
