/*
 * Places a new totem for an owner at a randomly found valid point near a target position. Resolve
 * reads the owner, target position, minimum and maximum search ranges and TotemData from its
 * ports. It gathers read-only views of the unit combat, combat zone, world board, navigation and
 * physics state, then asks TotemHelper.TryFindTotemSpawnPoint for a point using the world state's
 * RNG. If a point is found, the totem is spawned there through TotemHelper.SpawnTotem. Otherwise a
 * warning is logged and nothing is spawned. Every path returns the exit node.
 */
using System;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SpawnTotemActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Spawns the TotemData within a range from the owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var ownerHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);
            var targetPosition = GetPortFixVec2(nameof(targetPosition), methodParams);
            // Both ranges are passed unchanged to the spawn point search, together with the target
            // position.
            var minSearchRange = GetPortFloat(nameof(minSearchRange), methodParams);
            var maxSearchRange = GetPortFloat(nameof(maxSearchRange), methodParams);

            // Without valid TotemData there is nothing to spawn, so the node logs an error and
            // exits before any search.
            if (!TryGetPortTotemData(nameof(totemData), methodParams, out var totemData))
            {
                Log.Error(LogGroups.Gameplay, $"Invalid {nameof(TotemData)} while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            WorldEngine worldEngine = methodParams.worldEngine;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            // The random point is drawn with the world state's RNG, not with a unit's personal
            // seed.
            RNG rng = methodParams.worldState.GetRNG();

            WorldState.IReadonly worldStateRo = methodParams.worldStateRo;
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldStateRo.GetCombatZoneDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldStateRo.GetWorldBoardDBRo();
            // Navigation is read from the world engine. The other views come from the read-only
            // world state.
            WorldStateNavigation.IReadonly navigationRo = methodParams.worldEngine.GetNavigationRo();
            WorldStatePhysics.IReadonly physicsRo = worldStateRo.GetPhysicsRo();

            // The owner's combat zone is passed to the search along with the read-only views.
            EntityHandle combatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(ownerHandle);

            // On success, totemSpawnPosition holds the chosen point. On failure, it is not used.
            if (TotemHelper.TryFindTotemSpawnPoint(minSearchRange, maxSearchRange, targetPosition, Fix.Zero,
                combatZoneHandle, rng, unitCombatDBRo, navigationRo, physicsRo, combatZoneDBRo,
                worldBoardDBRo, out var totemSpawnPosition))
            {
                // The found point fills both position arguments. The totem is tied to ownerHandle
                // and to totemData through its guid.
                TotemHelper.SpawnTotem(ownerHandle, totemSpawnPosition, totemSpawnPosition, Fix.Zero, totemData.Guid, worldEngine,
                    methodParams.worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                // Failing to find a point is only a warning. The action carries on to the exit
                // node.
                Log.Warning(LogGroups.Gameplay, $"Failed to find a valid random spawn position for totem");
            }

            return GetExitNode();
        }

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortFixVec2 targetPosition = new PortFixVec2();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortFloat minSearchRange = new PortFloat();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortFloat maxSearchRange = new PortFloat();

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortTotemData totemData = new PortTotemData();
    }
}
