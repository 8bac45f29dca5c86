/*
 * Graph node that procs every status effect on one unit by handing the proc type, the procced unit
 * and the proc source, all read from input ports, to CombatEngineHelper.ProcAllStatusEffects.
 * Preview runs and runs without a world state skip the proc entirely. The port values are checked
 * with Log.Assert before the call, but no branch in Resolve depends on those checks. Whatever the
 * proc does reaches the world only through the worldStateChanges collection passed along, and
 * control always continues through the exit port.
 */
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    using UnityEngine;
    using XNode;

    [Node.NodeTint("#00A0A0")]
    public sealed class ProcUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField]
        [Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Must hold a proc type for which CanBeUsedByProcActionNode is true; the first assertion
        /// in Resolve checks this.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortProcType procType = new PortProcType();

        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict), Tooltip("This is the unit that is being procced."), SerializeField]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// May stay invalid when the chosen proc type does not expect a valid context target; the
        /// third assertion accepts either case.
        /// </summary>
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict), Tooltip("This is the source of the proc."), SerializeField]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        //---------------------------------------------------------------------
        // BaseActionNode Overrides
        //---------------------------------------------------------------------
        public override string GetDescription()
        {
            return "Procs a unit's status effects";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Ports are read by literal names, which must match the field names above; renaming a
            // field without its string breaks the lookup.
            var procType = GetPortProcType("procType", methodParams);
            var unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            var sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);

            Log.Assert(LogGroups.Gameplay, procType.CanBeUsedByProcActionNode(), $"{nameof(ProcUnitActionNode)} '{name}' Input procType {procType} must be a proc type that's allowed to be used in this node");
            // The procced unit must always be valid, whatever the proc type.
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, $"{nameof(ProcUnitActionNode)} '{name}' Input unitEntityHandle {unitEntityHandle} is invalid (trying to proc {procType})");
            // Passes when the source is valid, or when the proc type does not expect a valid
            // context target.
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid || !procType.DoesExpectValidContextTarget(), $"{nameof(ProcUnitActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntityHandle} is invalid (trying to proc {procType})");

            // The literal arguments after procType are fixed by this node, so no port can change
            // them.
            CombatEngineHelper.ProcAllStatusEffects(unitEntityHandle, sourceUnitEntityHandle, procType, 0, null, false, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, null, false);

            return GetExitNode();
        }
    }
}
