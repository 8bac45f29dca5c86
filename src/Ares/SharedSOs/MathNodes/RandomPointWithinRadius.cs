 /*
  * Picks a random position in the ring between minRadius and maxRadius around targetPosition.
  * Preview calls, a missing world state, other port names and invalid ranges are rejected first.
  * The local SpawnFunction then goes to WorldEngineHelper.TryToFindAUnitSpawnPosition, together
  * with the value 10, the combat zone handle and read-only navigation data. Each candidate draws
  * fresh values from the world state's RNG, so results follow that shared generator's sequence. If
  * no position is found, the origin is returned with a warning.
  */
 using FixedPointy;
using LansaLix.Ares.Navigation;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.MathNodes
{
    [NodeWidth(280)]
    public sealed class RandomPointWithinRadius : ActionNodeBase, IActionNodeFixVec2
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 targetPosition = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat minRadius = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat maxRadius = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortEntityHandle combatZoneHandle = new();
        [SerializeField, Output] PortFixVec2 randomPoint = new();

        public override string GetDescription()
        {
            return "Get a random point minRadius and maxRadius away from targetPositon.  If combatZoneHandle is specified, the point won't be outside the combat zone.";
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (methodParams.isPreview) return FixVec2.Zero;

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return FixVec2.Zero;
            }

            if (portName != "randomPoint") return FixVec2.Zero;

            var targetPos = GetPortFixVec2("targetPosition", methodParams);
            var minRad = GetPortFloat("minRadius", methodParams);
            var maxRad = GetPortFloat("maxRadius", methodParams);
            var combatZone = GetPortEntityHandle("combatZoneHandle", methodParams);
            var navDataReadonly = methodParams.worldEngine.GetNavigationRo();

            // Ranges must be non-negative, with max at least min. For example, min 5 and max 3 is
            // logged as an error and yields zero; the values are not swapped.
            if (maxRad < minRad || minRad < Fix.Zero || maxRad < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid range defined in action {methodParams.actionData.DebugName}, minRadius {minRad}, maxRadius {maxRad}");
                return FixVec2.Zero;
            }

            if (!WorldEngineHelper.TryToFindAUnitSpawnPosition(out FixVec2 position, Fix.Zero, combatZone, 10, navDataReadonly,
                    methodParams.worldStateRo, methodParams.assetLibrary, SpawnFunction, true, false, false, null))
            {
                position = FixVec2.Zero;
                Log.Warning(LogGroups.Gameplay, $"Failed to find a valid random point within radius. {methodParams.actionData.DebugName}, targetPosition {targetPos}, minRadius {minRad}, maxRadius {maxRad}");
            }
            return position;

            FixVec2 SpawnFunction(int tryIndex)
            {
                var randomVec2 = methodParams.worldState.GetRNG().NextFixVec2();
                // The distance is interpolated between the radii by a random Fix: with minRad 2,
                // maxRad 5 and a draw of 0.5, it is 2 + 0.5 × 3 = 3.5.
                var randomRange = minRad + (methodParams.worldState.GetRNG().NextFix() * (maxRad - minRad));
                // The random vector is scaled by that distance and offset from targetPos to give
                // this candidate; tryIndex is not used.
                var randomPointToTry = targetPos + (randomVec2 * randomRange);
                return randomPointToTry;
            }
        }
    }
}
