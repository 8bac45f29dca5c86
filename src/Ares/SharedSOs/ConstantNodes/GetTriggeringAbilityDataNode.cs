/*
 * Outputs the AbilityData recorded in methodParams.triggeredByAbilityData, resolved again through
 * the asset library by its GUID. It differs from the source-ability node only in which field it
 * reads.
 */
using UnityEngine;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;

namespace LansaLix.Ares.SharedSOs.ConstantNodes
{
    [NodeTint("#0000A0")]
    public class GetTriggeringAbilityDataNode : ActionNodeBase, IActionNodeAbilityData
    {
        [field: SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)]
        private PortAbilityData output = new PortAbilityData();

        public override string GetDescription() => "Get the AbilityData that triggered this status effect proc.";

        public AbilityData GetAbilityData(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output")
                return null;

            // With no triggering ability the key becomes string.Empty. Any failed lookup yields
            // null.
            if (!methodParams.assetLibrary.TryGetData(methodParams.triggeredByAbilityData?.Guid ?? string.Empty, out AbilityData abilityData))
                return null;

            return abilityData;
        }
    }
}
