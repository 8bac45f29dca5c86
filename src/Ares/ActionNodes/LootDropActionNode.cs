/*
 * Spawns loot from a loot table at the board position of a chosen entity, as a node in an action
 * graph, and can tie the loot to one entity. Resolve skips everything in preview mode or without a
 * writable world state. It validates the loot table and spawn entity, reads the entity's position
 * from the world board and passes it with the table's Guid to
 * GenerateLootHelper.GeneratePlayerSpecificLoot. Every path, including failures, continues to the
 * exit node.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class LootDropActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortEntityHandle spawnAtEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Allowed to be empty; the handle read from it is passed on without any validity check.
        /// </summary>
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict), ActionNodePortCanBeNull]
        PortEntityHandle exclusiveEntityHandle = new PortEntityHandle();

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        PortLootTableData lootTableData = new PortLootTableData();

        public override string GetDescription()
        {
            return "Spawns loot near owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle spawnAtEntityHandle = GetPortEntityHandle( "spawnAtEntityHandle", methodParams);
            EntityHandle exclusiveEntityHandle = GetPortEntityHandle( "exclusiveEntityHandle", methodParams);
            LootTableData lootTableData = GetPortLootTableData( "lootTableData", methodParams);
            // A missing loot table is logged as an error and the drop is skipped. The spawn entity
            // is only checked after this.
            if (lootTableData == null)
            {
                Log.Error(LogGroups.Gameplay, "LootDropActionNode can't find LootTableData. Aborting.");
                return GetExitNode();
            }

            // Without a valid spawn entity there is no position to read from the world board, so
            // the drop is abandoned.
            if (spawnAtEntityHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, "SpawnAtUnitHandle is Invalid. Aborting.");
                return GetExitNode();
            }
            
            var lootTableGuid = lootTableData.Guid;
            // The position is looked up when the node resolves, so the loot appears where the
            // entity stands at that moment.
            var spawnPos = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition( spawnAtEntityHandle );
            // Only the loot table's Guid is passed, not the data object itself.
            GenerateLootHelper.GeneratePlayerSpecificLoot(
                spawnPos, 
                lootTableGuid, 
                exclusiveEntityHandle, 
                methodParams.worldEngine, 
                methodParams.worldState, 
                methodParams.assetLibrary, 
                worldStateChanges);

            return GetExitNode();
        }
    }
}
