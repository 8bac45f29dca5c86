/*
 * Copies the stats of an item sitting in an active equipment slot onto the unit that owns it,
 * scaled by a repeat count, and can remove the item first. Resolve checks the run mode, finds the
 * item through its inventory location, then adds one dynamic-stat status effect to the caster.
 * Each static and dynamic stat entry on the item that passes the primary and set-bonus filters is
 * attached to that status effect and also applied as a stat delta. Control always leaves through
 * the exit port, whether or not any stat was copied.
 */
using System;
using LansaLix;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Action node with one control input and one control output; its data inputs are read by port
    /// name inside Resolve.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class DuplicateVestigeStatsActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Duplicates the vestige and attempts to equip";
        }

        /// <summary>
        /// Control input that brings the graph into this node.
        /// </summary>
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortControl enter = new PortControl();

        /// <summary>
        /// Control output that GetExitNode hands back on every path of Resolve.
        /// </summary>
        [Node.Output(
            Node.ShowBackingValue.Never,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortControl exit = new PortControl();

        /// <summary>
        /// Unit that owns the inventory and receives the copied stats; it is both the source and
        /// the target of the status effect.
        /// </summary>
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortEntityHandle casterEntityHandle = new PortEntityHandle();


        /// <summary>
        /// When true, only stats whose StatData reports itself as primary are copied.
        /// </summary>
        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortBool primaryStatsOnly = new PortBool();

        /// <summary>
        /// When true, only stats that StatDataGuids treats as set bonuses are copied; with both
        /// filters on, a stat must pass both to be copied.
        /// </summary>
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortBool vestigeSetStatsOnly = new PortBool();

        /// <summary>
        /// Inventory slot holding the item; an invalid handle ends the node without any change.
        /// </summary>
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortInventoryHandle inventoryHandle = new PortInventoryHandle();


        /// <summary>
        /// Multiplier for each copied stat value; anything at or below 1 is treated as 1.
        /// </summary>
        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortInteger numTimesDuplicate = new PortInteger();

        /// <summary>
        /// When true, the item is removed from the inventory before its stats are applied.
        /// </summary>
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortBool destroyVestige = new PortBool();

        /// <summary>
        /// Runs the copy and returns the exit node in all cases, so the graph continues even when
        /// nothing was copied.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs make no world changes and go straight to the exit.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle sourceEntityHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
            Handle<Inventory> sourceInventoryHandle = GetPortInventoryHandle("inventoryHandle", methodParams);
            if (sourceInventoryHandle.IsInvalid)
            {
                return GetExitNode();
            }

            bool getPrimaryStatsOnly = GetPortBool("primaryStatsOnly", methodParams);
            bool getVestigeSetStatsOnly = GetPortBool("vestigeSetStatsOnly", methodParams);
            bool destroyVestigeAfterDuplication = GetPortBool("destroyVestige", methodParams);
            int numTimesToDuplicate = GetPortInteger("numTimesDuplicate", methodParams);
            // Clamps the count so that zero or negative values still copy once: 0 becomes 1, while
            // 3 stays 3 and turns a stat of 5 into 15.
            if (numTimesToDuplicate <= 1)
            {
                numTimesToDuplicate = 1;
            }
            InventoryDB inventoryDB = methodParams.worldState.GetInventoryDB();
            var equipmentDB = methodParams.worldState.GetEquipmentDB();
            WorldState worldState = methodParams.worldState;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;
            var statusEffectDB = worldState.GetStatusEffectDB();

            // The item must sit in an active equipment location; items held in any other kind of
            // location are ignored.
            var inventoryLocation = inventoryDB.GetInventoryLocation(sourceEntityHandle, sourceInventoryHandle);
            if (!InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryLocation.Type))
            {
                return GetExitNode();
            }
            var sourceItemEntityHandle = inventoryDB.GetItemEntityHandle(sourceEntityHandle, sourceInventoryHandle);

            // Without an equipment state there are no stats to read, so the node exits before any
            // status effect is created.
            if (!equipmentDB.TryGetEquipmentStateRo(sourceItemEntityHandle, out var sourceEquipmentState))
            {
                return GetExitNode();
            }

            // A single status effect instance, built from the dynamic-stat guid in the global game
            // data, collects every copied stat so that they are grouped together on the unit.
            string genericStatStatusEffectGuid = methodParams.assetLibrary.GetOrLoadGlobalGameData().DynamicStatStatusEffectGuid;
            Handle<StatusEffect> genericStatStatusEffect;
            // Added before the loops because each copied stat is attached to the handle this call
            // returns; it is added even if the filters later reject every stat.
            StatusEffectHelper.AddStatusEffect(sourceEntityHandle, sourceEntityHandle, 1, genericStatStatusEffectGuid, null,
                out genericStatStatusEffect, out _, out _, worldEngine, worldState, assetLibrary, worldStateChanges);

            StatEntryListState.IReadonly statEntryListState = sourceEquipmentState.GetStatEntryListState();

            // The item's dynamic stats are read into a list obtained from GenericPools, and that
            // list lives only for this using block.
            using (GenericPools.GetList(out var equipmentDynamicStatsRO,
                       sourceEquipmentState.GetEquipmentDynamicStats().GetDynamicStatsRo()))
            {
                var statEntriesEnumerable = statEntryListState.GetStatEntriesEnumerableRo();
                
                // Removal runs after the equipment state, its stat entries and the dynamic stat
                // list were obtained, and the loops below read from those objects.
                if (destroyVestigeAfterDuplication)
                {
                    InventoryDBHelper.RemoveInventoryItem(sourceEntityHandle, sourceInventoryHandle,
                        methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary,
                        worldStateChanges, false);
                }

                // Static stat entries come first; a stat whose guid has no StatData in the asset
                // library is skipped without logging.
                foreach (StatEntryState.IReadonly equipmentStatEntry in statEntriesEnumerable)
                {
                    if (assetLibrary.TryGetData(equipmentStatEntry.StatDataGuid, out StatData statData))
                    {
                        if(getPrimaryStatsOnly && !statData.IsPrimaryStat())
                            continue;
                        
                        if(getVestigeSetStatsOnly && !StatDataGuids.IsSetBonusStat(equipmentStatEntry.StatDataGuid))
                            continue;
                        
                        // The scaled value is recorded on the status effect and also applied to
                        // the unit as a stat delta, so both steps use the same product.
                        statusEffectDB.AddDynamicStatToStatusEffect(sourceEntityHandle, genericStatStatusEffect,
                            new StatusEffectDynamicStat(equipmentStatEntry.StatValue * numTimesToDuplicate,
                                equipmentStatEntry.StatDataGuid));

                        StatHelper.ModifyStatDelta(sourceEntityHandle, equipmentStatEntry.StatDataGuid,
                            equipmentStatEntry.StatValue * numTimesToDuplicate, GameplayChangeContext.ActionNode,
                            worldEngine, worldState, assetLibrary, worldStateChanges, setShouldSendNotification: false);
                    }
                }
                
                // Applies the same filtering and scaling as the loop above, this time to the
                // item's dynamic stats.
                foreach (EquipmentDynamicStat.IReadonly equipmentDynamicStat in equipmentDynamicStatsRO)
                {
                    if (assetLibrary.TryGetData(equipmentDynamicStat.StatDataGuid, out StatData statData))
                    {
                        if(getPrimaryStatsOnly && !statData.IsPrimaryStat())
                            continue;
                        
                        if(getVestigeSetStatsOnly && !StatDataGuids.IsSetBonusStat(equipmentDynamicStat.StatDataGuid))
                            continue;
                        
                        statusEffectDB.AddDynamicStatToStatusEffect(sourceEntityHandle, genericStatStatusEffect,
                            new StatusEffectDynamicStat(equipmentDynamicStat.StatValue * numTimesToDuplicate,
                                equipmentDynamicStat.StatDataGuid));

                        StatHelper.ModifyStatDelta(sourceEntityHandle, equipmentDynamicStat.StatDataGuid,
                            equipmentDynamicStat.StatValue * numTimesToDuplicate, GameplayChangeContext.ActionNode,
                            worldEngine, worldState, assetLibrary, worldStateChanges, setShouldSendNotification: false);
                    }
                }
            }
            // Normal completion also exits through the same port.
            return GetExitNode();
        }
    }
}
