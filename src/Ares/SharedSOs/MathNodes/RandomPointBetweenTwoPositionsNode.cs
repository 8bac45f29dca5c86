 /*
  * Produces a random position constrained by two circles, each given as a centre with a min and
  * max range, for graphs that read the randomPoint output. The node reads its six inputs and packs
  * each pair of ranges into a FixVec2. It then hands the actual sampling to CombatEngineHelper,
  * passing the current world state and asset library. Preview evaluation and a missing world state
  * both return the origin early.
  */
 using FixedPointy;
using LansaLix.Ares.Navigation;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.MathNodes
{
    [NodeWidth(300)]
    public sealed class RandomPointBetweenTwoPositionsNode : ActionNodeBase, IActionNodeFixVec2
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 positionA = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat minRangeA = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat maxRangeA = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 positionB = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat minRangeB = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFloat maxRangeB = new();
        [SerializeField, Output] PortFixVec2 randomPoint = new();

        public override string GetDescription()
        {
            return "Returns random point within two overlapping radii";
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            // Preview graphs have no world state to sample from, so they get zero without any
            // warning.
            if (methodParams.isPreview) return FixVec2.Zero;

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return FixVec2.Zero;
            }

            // Only the randomPoint output is served; any other port name yields zero.
            if (portName != "randomPoint") return FixVec2.Zero;

            var posA = GetPortFixVec2("positionA", methodParams);
            // This FixVec2 is a pair, not a position: x carries minRangeA and y carries maxRangeA,
            // so ranges 2 and 6 become (2, 6).
            var rangeA = new FixVec2(GetPortFloat("minRangeA", methodParams), GetPortFloat("maxRangeA", methodParams));
            var posB = GetPortFixVec2("positionB", methodParams);
            var rangeB = new FixVec2(GetPortFloat("minRangeB", methodParams), GetPortFloat("maxRangeB", methodParams));

            return CombatEngineHelper.GetRandomPointBetweenTwoPositions(posA, rangeA, posB, rangeB, methodParams.worldState, methodParams.assetLibrary);
        }
    }
}
