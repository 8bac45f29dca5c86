/*
 * When control enters, this node adds a signed amount of one fixed currency type to a target
 * unit's inventory. Before writing, it clamps any withdrawal so the resulting balance cannot drop
 * below zero. The current balance comes from the read-only inventory DB. The modification itself
 * goes through InventoryDBHelper.ModifyInventoryCurrency with the mutable world state and change
 * list. Preview runs and a null world state skip everything.
 */
using FixedPointy;
using LansaLix.Ares.WorldServices;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddCurrencyActionNode : ActionNodeBase
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl enter = new();
        
        /// <summary>
        /// Signed: a negative value withdraws currency, subject to the clamp in Resolve.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortInteger amount = new();
        
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        private PortEntityHandle targetUnitHandle = new();

        // This field is not exposed in the UI because
        // the ActionNodes wanting this field as well need
        // to be exposed as is.
        [SerializeField]
        private CurrencyType currencyType;

        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        private PortControl exit = new();

        public override string GetDescription()
        {
            return "Adds currency to a target unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            if (isPreview)
            {
                return GetExitNode();
            }

            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The this qualifier is needed because the local variable amount shadows the port
            // field of the same name.
            var amount = GetPortInteger(nameof(this.amount), methodParams);
            var unitEntityHandle = GetPortEntityHandle(nameof(targetUnitHandle), methodParams);

            // If we're attempting to subtract money from the unit,
            // only subtract the amount that's currently on the unit
            var unitCurrencyBalance = methodParams.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(unitEntityHandle, currencyType);
            // When there is nothing to take, a withdrawal exits without calling the helper. A
            // positive amount on a zero balance still goes through.
            if (unitCurrencyBalance <= 0 && amount < 0)
            {
                return GetExitNode();
            }
            // Clamps an overdraw to exactly the balance. For example, a balance of 30 and an
            // amount of -50 gives 30 - 50 < 0, so the amount becomes -30 and the balance ends at
            // 0. The balance is cast to int to fit the amount.
            if (unitCurrencyBalance + amount < 0)
            {
                amount = -(int)unitCurrencyBalance;
            }

            // The amount passed here is the possibly clamped value, together with the node's
            // serialized currency type.
            InventoryDBHelper.ModifyInventoryCurrency
            (
                unitEntityHandle,
                currencyType,
                amount,
                false,
                methodParams.worldEngine,
                worldState,
                methodParams.assetLibrary,
                worldStateChanges
            );
            
            return GetExitNode();
        }
    }
}
