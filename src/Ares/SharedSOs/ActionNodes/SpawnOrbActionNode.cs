/*
 * Spawns the global health orb pickup near a target position inside the owner's combat zone.
 * Resolve skips preview runs, warns when there is no world state and rejects invalid ranges. It
 * then searches for a spawn point with PickupHelper.TryFindPickupSpawnPoint, first without and
 * then with permission to block navigation. If both searches fail, the orb is placed at the combat
 * zone entity's own position. The pickup guid comes from the global game data rather than from a
 * port.
 */
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SpawnOrbActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Spawns a resto orb within a range from the owner";
        }

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        PortControl exit = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortEntityHandle ownerEntityHandle = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortFixVec2 targetPosition = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortFloat minSearchRange = new();
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override)]
        PortFloat maxSearchRange = new();

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs return before the seed is incremented or anything is spawned.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var summoner = GetPortEntityHandle("ownerEntityHandle", methodParams);
            var targetPos = GetPortFixVec2("targetPosition", methodParams);
            var minRange = GetPortFloat("minSearchRange", methodParams);
            var maxRange = GetPortFloat("maxSearchRange", methodParams);

            // Same rule as the interactable spawner: only 0 <= min <= max is accepted, so min 3
            // with max 1 is rejected.
            if (maxRange < minRange || minRange < Fix.Zero || maxRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
                return GetExitNode();
            }

            // Taken from the global game data's health orb entry, so every instance of this node
            // spawns the same pickup.
            var pickupDataGuid = methodParams.assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData().GetPickupData().Guid;
            var combatZone = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(summoner);
            // Despite its name, this starts as the combat zone's position and remains the spawn
            // point when both searches fail.
            var summonerPos = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(combatZone);
            // A new RNG seeded from IncrementPersonalRngSeed(summoner). Both searches draw from
            // this one instance, so the second continues from where the first stopped.
            var rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(summoner));

            // Searches between minRange and maxRange around targetPos within the combat zone,
            // passing false for the blocking flag on this first try.
            var isSearchSuccess = PickupHelper.TryFindPickupSpawnPoint(minRange, maxRange, targetPos, Fix.Zero, combatZone, rng, false, methodParams.worldEngine, methodParams.worldState, out var position);
            if (isSearchSuccess)
            {
                summonerPos = position;
            }
            else
            {
                // Allow blocking the navigation
                var isSearchSuccessBlocked = PickupHelper.TryFindPickupSpawnPoint(minRange, maxRange, targetPos, Fix.Zero,  combatZone, rng, true, methodParams.worldEngine, methodParams.worldState, out var positionBlocked);
                if (isSearchSuccessBlocked)
                {
                    summonerPos = positionBlocked;
                }
            }
            
            // The chosen point is given for both position arguments, with zero as the following
            // value.
            PickupHelper.SpawnPickup(summoner, summonerPos, summonerPos, Fix.Zero, pickupDataGuid, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            
            return GetExitNode();
        }
    }
}
