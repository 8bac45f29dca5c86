/*
 * Action node that changes a unit's balance of one inspector-chosen currency by an integer from
 * its amount port, which may be negative. It reads the current balance through the read-only world
 * state, clamps a withdrawal so the balance is not pushed below zero, and applies the result
 * through InventoryDBHelper.ModifyInventoryCurrency.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddCurrencyActionNode : ActionNodeBase
    {
        public override string GetDescription()
        { return "Adds currency to a target unit"; }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var worldState = methodParams.worldState;
            if (methodParams.isPreview)
            {
                //we need the output of resolving the next node to return, so we'll do that in preview mode, but nothing else
                return GetExitNode();
            }
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amount = GetPortInteger(nameof(this.amount), methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(targetUnitHandle), methodParams);
            // The balance is read as a long from the read-only view before any change is made.
            long currencyAmount = methodParams.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(targetEntityHandle, currencyType);

            // A withdrawal from a zero or negative balance stops here; a positive amount still
            // goes through even when the balance is zero or below.
            if (currencyAmount <= 0 && amount < 0)
            {
                return GetExitNode();
            }

            // A withdrawal is clamped to the current balance: with 5 held and amount -8, 5 + -8 =
            // -3, so amount becomes -5 and the balance ends at 0.
            if (currencyAmount + amount < 0)
            {
                amount = -(int)currencyAmount;
            }
            // false is the only value this node passes for the helper's flag.
            InventoryDBHelper.ModifyInventoryCurrency(targetEntityHandle, currencyType, amount, false, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortInteger amount = new PortInteger();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle targetUnitHandle = new PortEntityHandle();

        /// <summary>
        /// Set in the inspector rather than through a port, so a graph cannot switch which currency
        /// is used.
        /// </summary>
        [SerializeField]
        private CurrencyType currencyType;
    }
}
