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
    /// stage's combat, walks with the move input to the dropped item until it is the one to interact with and presses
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
                EquipmentData itemData = null;
                EntityHandle item = world().GetLootDBRo().GetLootContexts().Single(loot => appState.AssetLibrary.TryGetData(world().GetLootDBRo().GetItemDataId(loot), out itemData));
                InputAction move = appState.Input.GameInputEnumToAction(GameInputName.MoveInDir);
                ClientStart.RunFramesUntil(() =>
                {
                    FixVec2 toItem = world().GetWorldBoardDBRo().GetEntityPosition(item) - world().GetWorldBoardDBRo().GetEntityPosition(player);
                    move.Press(new Vector2(toItem.X.ToFloat(), toItem.Y.ToFloat()).normalized, CombatFromTheClientTests.Key("w"));
                    return appState.Interactables.currentClosestProximityEntityHandle == item;
                });
                move.Release();
                Assert.Equal(item, appState.Interactables.currentClosestProximityEntityHandle);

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
