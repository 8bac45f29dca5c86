/*
 * Node that reports the rarity of the item in a given inventory slot of a player entity, returning
 * RarityType.None whenever the slot, item or item type does not yield equipment. It reads the
 * inventory database from the read-only world state and resolves the slot to an item entity. It
 * then loads that item's data through InventoryDBHelper and takes Rarity only from EquipmentData.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    public sealed class GetEquipmentRarityNode : ActionNodeBase, IActionNodeRarityType
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle playerHandle = new PortEntityHandle();
        
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortInventoryHandle inventoryHandle = new PortInventoryHandle();
        
        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortRarityType output = new PortRarityType();

        
        public override string GetDescription()
        {
            return "Returns rarity of equipment";
        }
        
        public RarityType GetRarity(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == "output")
            {
                WorldState.IReadonly worldState = methodParams.worldStateRo;
                InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
                Handle<Inventory> inventoryHandleInput = GetPortInventoryHandle("inventoryHandle", methodParams);

                // An invalid inventory handle is logged and returns before the player input is
                // even read.
                if (inventoryHandleInput.IsInvalid)
                {
                    Log.Warning(LogGroups.Gameflow, "invalid inventory handle in GetEquipmentRarityNode");
                    return RarityType.None;
                }

                // The slot is resolved against the entity wired into the player input.
                EntityHandle playerHandleInput = GetPortEntityHandle("playerHandle", methodParams);
                EntityHandle itemHandle = inventoryDBRo.GetItemEntityHandle(playerHandleInput, inventoryHandleInput);
                
                // A slot with no item gives an invalid item handle and falls through to None
                // without a warning.
                if (itemHandle.IsValid)
                {
                    // The helper's return value is not used. The type test below decides the
                    // result, so missing item data and non-equipment items both end as None.
                    InventoryDBHelper.TryGetItemData(itemHandle, worldState, methodParams.assetLibrary, out IItemable itemData);

                    if (itemData is EquipmentData equipmentData)
                    {
                        return equipmentData.Rarity;
                    }
                }
            }
            
            return RarityType.None;
        }
    }
}
