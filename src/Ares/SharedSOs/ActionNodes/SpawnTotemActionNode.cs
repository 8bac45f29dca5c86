/*
 * Spawns a totem of the port's TotemData near a target position, inside the owner unit's combat
 * zone. During real resolution it reads the owner, the position, the search range bounds and the
 * TotemData. It then asks TotemHelper.TryFindTotemSpawnPoint for a point, using the world RNG and
 * read-only unit-combat, navigation, physics, combat-zone and world-board views. Only on success
 * does it call TotemHelper.SpawnTotem. A failed search logs a warning and spawns nothing, and
 * every path ends at the exit control port.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SpawnTotemActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFixVec2 targetPosition = new PortFixVec2();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFloat minSearchRange = new PortFloat();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFloat maxSearchRange = new PortFloat();
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortTotemData totemData = new PortTotemData();

        public override string GetDescription() => "Spawns the TotemData within a range from the owner";

        public sealed override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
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

            // The owner handle is not validated. It decides the combat zone used for the search
            // and is passed to SpawnTotem as the owner.
            EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
            // The float port values are stored as Fix here. Both bounds are forwarded to the
            // search without checking that min is at most max.
            Fix minSearchRange = GetPortFloat("minSearchRange", methodParams);
            Fix maxSearchRange = GetPortFloat("maxSearchRange", methodParams);
            // TotemData is the last port resolved. If it fails, no RNG is fetched and no search
            // happens.
            if (!TryGetPortTotemData("totemData", methodParams, out TotemData totemData))
            {
                Log.Error(LogGroups.Gameplay, $"Invalid TotemData while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            WorldEngine worldEngine = methodParams.worldEngine;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            // The RNG is taken from the mutable world state, while every other lookup below goes
            // through the read-only view.
            RNG rng = methodParams.worldState.GetRNG();

            WorldState.IReadonly worldState = methodParams.worldStateRo;
            EntityHandle combatZoneHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerUnitHandle);

            // The same zero height offset is given to both the search and the spawn, so the spawn
            // uses the offset the point was searched with.
            Fix heightOffset = Fix.Zero;
            if (TotemHelper.TryFindTotemSpawnPoint(minSearchRange, maxSearchRange, targetPosition, heightOffset,
                                                    combatZoneHandle, 
                                                    rng, 
                                                    worldState.GetUnitCombatDBRo(),
                                                    methodParams.worldEngine.GetNavigationRo(),
                                                    worldState.GetPhysicsRo(),
                                                    worldState.GetCombatZoneDBRo(),
                                                    worldState.GetWorldBoardDBRo(),
                                                    out FixVec2 totemSpawnPosition))
            {
                // The found position is passed for both position parameters of SpawnTotem. The
                // node does not check any result of the spawn.
                TotemHelper.SpawnTotem(ownerUnitHandle, totemSpawnPosition, totemSpawnPosition, heightOffset, totemData.Guid, worldEngine, methodParams.worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"Failed to find a valid random spawn position for totem");
            }

            return GetExitNode();
        }
    }
}
