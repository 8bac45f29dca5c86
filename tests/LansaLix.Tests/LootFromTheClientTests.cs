using System;
using System.Linq;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A victory's loot from the client, as a player takes it: in a run started from the hub the player wins the
    /// stage's combat, walks with the move input to the dropped item, the mouse resting on it, until it is in reach and presses
    /// interact once; equipment goes straight onto its slot of the paperdoll, equipped.
    /// </summary>
    [Collection("EngineLoop")]
    public class LootFromTheClientTests
    {
        [Fact]
        public void TheVictorysItemIsPickedUpWithTheInteractInputAndEquipped()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.StartARunFromTheHub(appState);
                EntityHandle zone = CombatFromTheClientTests.StartCombat(appState);
                CombatFromTheClientTests.WinCombat(appState, zone);
                Assert.Equal(TurnPhase.FINAL, InProcessServerTests.Phase(appState.WorldClient.GetWorldStateRo(), zone));

                Func<WorldState.IReadonly> world = appState.WorldClient.GetWorldStateRo;
                EntityHandle player = appState.Network.LocalEntityHandle;
                EntityHandle item = world().GetLootDBRo().GetLootContexts().Single(loot => appState.AssetLibrary.TryGetData(world().GetLootDBRo().GetItemDataId(loot), out EquipmentData _, false));
                Assert.True(appState.AssetLibrary.TryGetData(world().GetLootDBRo().GetItemDataId(item), out EquipmentData itemData));
                InputAction move = appState.Input.GameInputEnumToAction(GameInputName.MoveInDir);
                // The player's mouse rests on the item as the player walks to it (a pointer resting on another
                // interactable would take the interaction); in reach, the item is the one to interact with.
                ClientStart.RunFramesUntil(() =>
                {
                    FixVec2 toItem = world().GetWorldBoardDBRo().GetEntityPosition(item) - world().GetWorldBoardDBRo().GetEntityPosition(player);
                    ClientStart.PointAt(appState, item);
                    move.Press(new Vector2(toItem.X.ToFloat(), toItem.Y.ToFloat()).normalized, CombatFromTheClientTests.Key("w"));
                    return appState.Interactables.currentClosestMouseHoveredEntity == item
                        && WorldEngineHelper.AreEntitiesWithinProximityInteractRange(player, item, EntityType.Loot, world(), appState.AssetLibrary, out _);
                });
                move.Release();
                Assert.Equal(item, appState.Interactables.currentClosestMouseHoveredEntity);

                InputAction interact = appState.Input.GameInputEnumToAction(GameInputName.InteractClosest);
                interact.Press(null, CombatFromTheClientTests.Key("f"));
                EngineLoop.RunFrame(1f / 60f);
                interact.Release();
                ClientStart.RunFramesUntil(() => !world().GetLootDBRo().GetHasEntity(item));

                // The item is the one on its paperdoll slot, and equipped.
                InventoryLocation slot = new InventoryLocation(InventoryLocationType.Paperdoll, itemData.EquipmentType.ToPaperdollLocationTypes().Single().ToLocationIndex());
                EntityHandle equipment = world().GetInventoryDBRo().GetItemEntityHandle(player, world().GetInventoryDBRo().GetInventoryStateAtLocation(player, slot, false), false);
                Assert.Equal(itemData.Guid, world().GetEquipmentDBRo().GetEquipmentDataId(equipment));
                Assert.True(world().GetEquipmentDBRo().TryGetWasPreviouslyEquipped(equipment, out bool equipped) && equipped);
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);
            }
        }
    }
}
