/*
 * Graph node that reports the rarity of the item in a given inventory slot of a player entity. It
 * reads the slot handle from its inventoryHandle port and asks the inventory database for the item
 * entity in that slot of the entity on playerHandle. It then looks up that item's data and returns
 * its rarity if the data is equipment. Every failure along the way, from an unknown port to a
 * non-equipment item, yields RarityType.None.
 */
using FixedPointy;
using UnityEngine;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    public sealed class GetEquipmentRarityNode : ActionNodeBase, IActionNodeRarityType
    {

        public override string GetDescription()
        {
            return "Returns rarity of equipment";
        }

        public RarityType GetRarity(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(output))
            {
                return RarityType.None;
            }

            WorldState.IReadonly worldStateRO = methodParams.worldStateRo;
            
            InventoryDB.IReadonly inventoryDBRO = worldStateRO.GetInventoryDBRo();

            Handle<Inventory> inventoryHandle = GetPortInventoryHandle(nameof(inventoryHandle), methodParams);
            
            // An invalid slot handle is logged and returns early, before the player handle is
            // read.
            if (inventoryHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow,"invalid inventory handle in GetEquipmentRarityNode");
                return RarityType.None;
            }
            
            // The item is looked up in the inventory of the entity on the playerHandle port.
            EntityHandle playerEH = GetPortEntityHandle(nameof(playerHandle), methodParams);
            EntityHandle equipmentEH = inventoryDBRO.GetItemEntityHandle(playerEH, inventoryHandle);

            if (equipmentEH.IsValid)
            {
                // The return flag is not checked; only data that is an EquipmentData reaches the
                // rarity below.
                InventoryDBHelper.TryGetItemData(equipmentEH, worldStateRO, methodParams.assetLibrary, out IItemable itemData);

                if (itemData is EquipmentData equipmentData)
                {
                    return equipmentData.Rarity;
                }
            }

            return RarityType.None;
        }
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle playerHandle = new PortEntityHandle();
        
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortInventoryHandle inventoryHandle = new PortInventoryHandle();
        [Output] [SerializeField] PortRarityType output = new PortRarityType();
        
    }
}
