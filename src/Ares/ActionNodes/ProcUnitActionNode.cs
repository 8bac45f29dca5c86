/*
 * Procs a unit's status effects. It reads three inputs from ports: a proc type, the unit being
 * procced and the source of the proc. After asserting that they fit this node, it hands them to
 * CombatEngineHelper.ProcAllStatusEffects together with the world engine, world state, asset
 * library and worldStateChanges. Preview runs and runs without a world state skip the proc, and
 * every path returns GetExitNode().
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class ProcUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortControl enter = new PortControl();

        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        [SerializeField]
        PortControl exit = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortProcType procType = new PortProcType();

        [SerializeField]
        [Tooltip("This is the unit that is being procced.")]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Tooltip("This is the source of the proc.")]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Procs a unit's status effects";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();

            // Ports are only read after this check, so a run with no world state neither reads
            // inputs nor procs anything.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            ProcType procType = GetPortProcType(nameof(this.procType), methodParams);
            EntityHandle unitHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            EntityHandle sourceUnitHandle = GetPortEntityHandle(nameof(this.sourceUnitEntityHandle), methodParams);

            // No branch depends on these asserts. Whether a failed one stops execution is up to
            // Log.Assert, since the code goes straight on to the proc call.
            Log.Assert(LogGroups.Gameplay, ProcTypeUtil.CanBeUsedByProcActionNode(procType), $"{nameof(ProcUnitActionNode)} '{name}' Input {nameof(procType)} {procType} must be a proc type that's allowed to be used in this node");
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, $"{nameof(ProcUnitActionNode)} '{name}' Input {nameof(unitEntityHandle)} {unitHandle} is invalid (trying to proc {procType})");
            // An invalid source handle is accepted only for proc types where
            // ProcTypeUtil.DoesExpectValidContextTarget returns false. A proc type that expects a
            // context target must be given a valid source.
            Log.Assert(LogGroups.Gameplay, sourceUnitHandle.IsValid || !ProcTypeUtil.DoesExpectValidContextTarget(procType), $"{nameof(ProcUnitActionNode)} '{name}' Input {nameof(sourceUnitEntityHandle)} {sourceUnitHandle} is invalid (trying to proc {procType})");

            // The fixed arguments 0, null and false are passed the same way for every proc made by
            // this node; only the three port values and the shared world objects vary.
            CombatEngineHelper.ProcAllStatusEffects(unitHandle, sourceUnitHandle, procType, 0, null, false, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
