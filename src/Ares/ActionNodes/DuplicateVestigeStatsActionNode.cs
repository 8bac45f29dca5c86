/*
 * Graph action node that grants a caster the stats of an equipped vestige, optionally scaled and
 * filtered, rather than copying the item itself. Resolve validates the inventory handle and adds a
 * holder status effect to the caster. It then walks the vestige's stat entries and its dynamic
 * stats. Each stat that passes the filters is both recorded on the holder status effect and
 * applied to the caster as a stat delta, multiplied by numTimesDuplicate. When destroyVestige is
 * set, the vestige is removed from the inventory before any stat is applied.
 */
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DuplicateVestigeStatsActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        private PortBool primaryStatsOnly = new PortBool();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField]
        private PortBool vestigeSetStatsOnly = new PortBool();

        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortInventoryHandle inventoryHandle = new PortInventoryHandle();

        /// <summary>
        /// How many times each stat value is applied. Values below 1 are treated as 1.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortInteger numTimesDuplicate = new PortInteger();

        /// <summary>
        /// When true, the source item is removed before its stats are applied.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortBool destroyVestige = new PortBool();

        public override string GetDescription()
        {
            return "Duplicates the vestige and attempts to equip";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var casterEntityHandle = this.GetPortEntityHandle("casterEntityHandle", methodParams);
            var inventoryHandle = this.GetPortInventoryHandle("inventoryHandle", methodParams);
            // Checked before any database lookup, so an invalid slot never reaches the inventory
            // database.
            if (inventoryHandle.IsInvalid)
            {
                //Flowchart may have passed in bad node, just exit
                return GetExitNode();
            }
            bool primaryStatsOnly = this.GetPortBool("primaryStatsOnly", methodParams);
            bool setStatsOnly = this.GetPortBool("vestigeSetStatsOnly",methodParams);
            bool destroyVestige = this.GetPortBool("destroyVestige", methodParams);
            int multiplier = GetPortInteger("numTimesDuplicate", methodParams);
            // Clamps the factor to at least 1: 0 or -2 becomes 1, while 3 stays 3. Stats are
            // therefore never zeroed or negated by this factor.
            multiplier = multiplier > 1 ? multiplier: 1;
            InventoryDB inventoryDB = methodParams.worldState.GetInventoryDB();
            EquipmentDB equipmentDB = methodParams.worldState.GetEquipmentDB();
            WorldState worldState = methodParams.worldState;
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;
            StatusEffectDB statusEffectDB = worldState.GetStatusEffectDB();

            InventoryLocation inventoryLocation = inventoryDB.GetInventoryLocation(casterEntityHandle, inventoryHandle);

            if (InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryLocation.Type))
            {
                EntityHandle equipmentEntityHandle = inventoryDB.GetItemEntityHandle(casterEntityHandle, inventoryHandle);
                if (equipmentDB.TryGetEquipmentStateRo(equipmentEntityHandle,
                                out EquipmentState.IReadonly vestigeData))
                {
                    // The holder's status effect id is read from the global game data, so the
                    // holder type is configured globally rather than on this node.
                    string dynamicStatStatusId = methodParams.assetLibrary.GetOrLoadGlobalGameData().DynamicStatStatusEffectGuid;
                    //Create the holder status effect
                    StatusEffectHelper.AddStatusEffect(casterEntityHandle, casterEntityHandle, 1, dynamicStatStatusId, null,
                                        out LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> newStatusHandle,
                                        out bool wasNewStatusAdded, out int curStackCount,
                                        worldEngine, worldState, assetLibrary, worldStateChanges);

                    var statEntryListState = vestigeData.GetStatEntryListState();
                    // The dynamic stats are gathered into a pooled list before the optional
                    // removal below. The using declaration disposes the pooled handle when this
                    // block ends.
                    using var duplicatedDynamicStatons = GenericPools.GetList(out var duplicatedStatonList, vestigeData.GetEquipmentDynamicStats().GetDynamicStatsRo());
                    var statonsEnumerable = statEntryListState.GetStatEntriesEnumerableRo();

                    // Removal comes after the holder effect is added and the stat sources are
                    // fetched, and before any stat is applied.
                    if (destroyVestige)
                    {
                        InventoryDBHelper.RemoveInventoryItem(casterEntityHandle,
                                          inventoryHandle,
                                          methodParams.worldEngine,
                                          methodParams.worldState,
                                          methodParams.assetLibrary,
                                          worldStateChanges);
                    }

                    // First pass: the vestige's stat entries. A stat whose StatData cannot be
                    // found in the asset library is skipped.
                    foreach (var stat in statonsEnumerable)
                    {
                        if (assetLibrary.TryGetData(stat.StatDataGuid, out StatData statData, shouldAssert: true))
                        {
                            // With both filters on, a stat must be both primary and a set bonus
                            // stat to be kept. With both off, every found stat is kept.
                            if (primaryStatsOnly && !statData.IsPrimaryStat())
                            {
                                continue;
                            }
                            if (setStatsOnly && !StatDataGuids.IsSetBonusStat(stat.StatDataGuid))
                            {
                                continue;
                            }
                            // Each kept stat is applied in two places: it is recorded on the
                            // holder effect and added to the caster's stat as a delta. For
                            // example, a value of 5 with multiplier 3 adds 15 to both.
                            statusEffectDB.AddDynamicStatToStatusEffect(casterEntityHandle, newStatusHandle, new StatusEffectDynamicStat(stat.StatValue * multiplier, stat.StatDataGuid));
                            StatHelper.ModifyStatDelta(casterEntityHandle, stat.StatDataGuid, stat.StatValue * multiplier, GameplayChangeContext.ActionNode, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        }
                    }

                    // Second pass, over the pooled copy of the dynamic stats, with the same
                    // lookup, filters and scaling as the first pass.
                    foreach (EquipmentDynamicStat.IReadonly stat in duplicatedStatonList)
                    {
                        if (assetLibrary.TryGetData(stat.StatDataGuid, out StatData statData, shouldAssert: true))
                        {
                            if (primaryStatsOnly && !statData.IsPrimaryStat())
                            {
                                continue;
                            }
                            if(setStatsOnly && !StatDataGuids.IsSetBonusStat(stat.StatDataGuid))
                            {
                                continue;
                            }
                            statusEffectDB.AddDynamicStatToStatusEffect(casterEntityHandle, newStatusHandle, new StatusEffectDynamicStat(stat.StatValue * multiplier, stat.StatDataGuid));
                            StatHelper.ModifyStatDelta(casterEntityHandle, stat.StatDataGuid, stat.StatValue * multiplier, GameplayChangeContext.ActionNode, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        }
                    }
                }
            }
            return GetExitNode();
        }
    }
}
