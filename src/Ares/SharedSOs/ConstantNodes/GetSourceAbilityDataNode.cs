/*
 * Outputs the AbilityData currently being executed. It is looked up again in the asset library by
 * the GUID of methodParams.abilityData.
 */
using LansaLix;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConstantNodes
{
    [NodeTint("#0000A0")]
    public class GetSourceAbilityDataNode : ActionNodeBase, IActionNodeAbilityData
    {
        [field: SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)]
        private PortAbilityData output = new PortAbilityData();

        public override string GetDescription() => "Get the currently executing AbilityData.";

        public AbilityData GetAbilityData(string portName, ActionNodeMethodParameters methodParams) 
        {
            if (portName != "output")
                return null;

            // A null abilityData is turned into string.Empty rather than dereferenced. When the
            // lookup fails for any reason, the node outputs null.
            if(!methodParams.assetLibrary.TryGetData(methodParams.abilityData?.Guid ?? string.Empty, out AbilityData abilityData))
                return null;

            return abilityData;
        }
    }
}
