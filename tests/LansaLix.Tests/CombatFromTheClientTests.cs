using System;
using System.Linq;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.ActionNodes;
using LansaLix.Ares.SharedSOs.WorldGen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A run's combat from the client, as a player plays it: from the first run's start the player walks into the
    /// combat zone and takes the combat-start vote with the interact input; picks Strike in the ability hand, aims it
    /// at an enemy with the right stick and confirms with the right trigger; ends the turn with the end-turn input; casts
    /// Mend on themselves with the mouse.
    /// </summary>
    [Collection("EngineLoop")]
    public class CombatFromTheClientTests
    {
        private const string Hp = "nJj1wHLS";

        [Fact]
        public void TheVoteStartsTheBattleTheStrikeTakesItsDamageAndTheEnemiesBiteInTheirTurn()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                ClientStart.PlayWithName(appState, "Tester");
                EntityHandle zone = StartCombat(appState);
                EntityHandle player = appState.Network.LocalEntityHandle;
                Func<WorldState.IReadonly> world = appState.WorldClient.GetWorldStateRo;
                EntityHandle enemy = world().GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).First();
                int enemyHp = world().GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp);

                AbilityData strike = Strike(appState, enemy);
                Assert.Equal(enemyHp - Amount(strike), world().GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp));

                // The player ends the turn; each enemy bites in the enemy turn, for the damage its bite's data deals.
                int playerHp = world().GetUnitCombatDBRo().GetFunctionalStat(player, Hp);
                int fullHp = playerHp;
                int enemies = world().GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).Count();
                EndTurn(appState, zone);
                Assert.Equal(TurnPhase.PlayerTurn, InProcessServerTests.Phase(world(), zone));
                Assert.Equal(1, InProcessServerTests.Turn(world(), zone));
                Assert.True(appState.AssetLibrary.TryGetData(world().GetCombatZoneDBRo().GetEncounterGuid(zone), out CombatEncounter encounter));
                Assert.True(appState.AssetLibrary.TryGetData(encounter.enemies.Single().potentialEnemies.Single().enemyUnitDataId, out UnitData enemyData));
                Assert.True(enemyData.EditorAndTestDefaultAIStates.Single().EvaluationBlocks.Single().GetActions().Single().TryGetAbility(out AIAbilityData bite));
                Assert.Equal(playerHp - enemies * Amount(bite.GetAbility()), world().GetUnitCombatDBRo().GetFunctionalStat(player, Hp));

                // Bitten, the player casts Mend with the mouse: picks it in the hand, points at themselves and clicks; it
                // heals up to the HP the player began with.
                playerHp = world().GetUnitCombatDBRo().GetFunctionalStat(player, Hp);
                AbilityData mend = Mend(appState);
                Assert.Equal(Math.Min(fullHp, playerHp + Amount(mend)), world().GetUnitCombatDBRo().GetFunctionalStat(player, Hp));
            }
        }

        // The player walks into the stage's combat zone up to its vote and takes it with the interact input, until the
        // player's turn begins.
        internal static EntityHandle StartCombat(ClientApplicationState appState)
        {
            EntityHandle player = appState.Network.LocalEntityHandle;
            WorldState.IReadonly world = appState.WorldClient.GetWorldStateRo();
            EntityHandle zone = Assert.Single(world.GetCombatZoneDBRo().GetCombatZones());
            EntityHandle vote = world.GetInteractableDBRo().GetInteractables().Single(interactable => world.GetInteractableDBRo().GetEntityLinkedTo(interactable) == zone);
            Assert.Equal(appState.AssetLibrary.GetOrLoadGlobalGameData().GetCombatStartVote().Guid, world.GetInteractableDBRo().GetInteractableDataGuid(vote));

            InputAction move = appState.Input.GameInputEnumToAction(GameInputName.MoveInDir);
            FixVec2 toVote = world.GetWorldBoardDBRo().GetEntityPosition(vote) - world.GetWorldBoardDBRo().GetEntityPosition(player);
            move.Press(new Vector2(toVote.X.ToFloat(), toVote.Y.ToFloat()).normalized, Key("w"));
            ClientStart.RunFramesUntil(() => WorldEngineHelper.AreEntitiesWithinProximityInteractRange(player, vote, EntityType.Interactable, appState.WorldClient.GetWorldStateRo(), appState.AssetLibrary, out _));
            move.Release();

            // The player's mouse rests on the vote: one under the pointer takes the interaction (the pointer, at the window's
            // corner or where a former step left it, can rest on another).
            ClientStart.PointAt(appState, vote);
            ClientStart.RunFramesUntil(() => appState.Interactables.currentClosestMouseHoveredEntity == vote);
            PressUntil(appState.Input.GameInputEnumToAction(GameInputName.InteractClosest), Key("f"), () => InProcessServerTests.Phase(appState.WorldClient.GetWorldStateRo(), zone) == TurnPhase.PlayerTurn);
            Assert.Equal(TurnPhase.PlayerTurn, InProcessServerTests.Phase(appState.WorldClient.GetWorldStateRo(), zone));
            return zone;
        }

        // The player strikes the enemies down, ending the turn when the mana is spent, until the combat is over.
        internal static void WinCombat(ClientApplicationState appState, EntityHandle zone)
        {
            Func<WorldState.IReadonly> world = appState.WorldClient.GetWorldStateRo;
            for (int i = 0; i < 20 && InProcessServerTests.Phase(world(), zone) != TurnPhase.FINAL; i++)
            {
                if (world().GetUnitResourceDBRo().GetResourceCount(appState.Network.LocalEntityHandle, ResourceType.ManaPoints) == 0)
                {
                    EndTurn(appState, zone);
                    continue;
                }
                Strike(appState, world().GetUnitCombatDBRo().GetUnitsInCombatZone(zone, Team.Enemy).First());
            }
            // The player takes the keyboard again: its first key only makes it the device in use.
            PressUntil(appState.Input.GameInputEnumToAction(GameInputName.MoveInDir), Key("w"), () => !appState.Input.IsUsingGamepad, Vector2.zero);
        }

        // The player picks Strike in the ability hand, aims it at the enemy with the gamepad's right stick (its tilt
        // sets how far, up to Strike's range) and confirms with the right trigger, until the enemy is struck.
        private static AbilityData Strike(ClientApplicationState appState, EntityHandle enemy)
        {
            Func<WorldState.IReadonly> world = appState.WorldClient.GetPredictedWorldStateRo;
            int enemyHp = world().GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp);
            Gamepad gamepad = Gamepad.current ?? UnityEngine.InputSystem.InputSystem.AddDevice<Gamepad>();
            gamepad.enabled = true;
            InputControl rightStick = new InputControl { name = "rightStick", path = "<Gamepad>/rightStick", device = gamepad };
            InputControl rightTrigger = new InputControl { name = "rightTrigger", path = "<Gamepad>/rightTrigger", device = gamepad };
            InputAction aim = appState.Input.GameInputEnumToAction(GameInputName.RightStickGeneric);
            // The gamepad's first input only makes it the device in use.
            PressUntil(aim, rightStick, () => appState.Input.IsUsingGamepad, Vector2.zero);

            AbilityUI slot = Pick<DamageFlatAmountActionNode>(appState);

            // The stick moves the reticle; the player steers it onto the enemy, then lets go.
            Func<FixVec2> miss = () => world().GetWorldBoardDBRo().GetEntityPosition(enemy) - world().GetWorldBoardDBRo().GetEntityPosition(appState.Network.LocalEntityHandle)
                - appState.GetTargetingRo().GetRelativeTargetPos();
            ClientStart.RunFramesUntil(() =>
            {
                FixVec2 off = miss();
                aim.Press(Vector2.ClampMagnitude(new Vector2(off.X.ToFloat(), off.Y.ToFloat()) * 2f, 1f), rightStick);
                return off.GetMagnitude() < Fix.Ratio(1, 10);
            });
            aim.Release();
            PressUntil(appState.Input.GameInputEnumToAction(GameInputName.RTGeneric), rightTrigger, () => !appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo().GetHasEntity(enemy)
                || appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo().GetFunctionalStat(enemy, Hp) != enemyHp);
            // The gamepad is put away, so that a later start doesn't take it for the device in use.
            gamepad.enabled = false;
            return slot.AbilityData;
        }

        // The player picks Mend in the ability hand with the mouse, points at themselves on the ground (through the world
        // camera) and clicks, until the player is healed.
        private static AbilityData Mend(ClientApplicationState appState)
        {
            EntityHandle player = appState.Network.LocalEntityHandle;
            Func<int> hp = () => appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo().GetFunctionalStat(player, Hp);
            int playerHp = hp();
            AbilityUI slot = Pick<HealFlatAmountActionNode>(appState);
            Mouse mouse = ClientStart.PointAt(appState, player);
            PressUntil(appState.Input.GameInputEnumToAction(GameInputName.WorldClickDown), new InputControl { name = "leftButton", path = "<Mouse>/leftButton", device = mouse }, () => hp() != playerHp);
            return slot.AbilityData;
        }

        // Once the turn's start has unlocked the player's actions, the player clicks the ability hand's slot whose ability's
        // graph holds that node, until the world shows it targeting (a click while locked is queued for a second only).
        private static AbilityUI Pick<TNode>(ClientApplicationState appState)
        {
            ClientStart.RunFramesUntil(() => !appState.GetTargetingRo().GetIsTargetFinalizeLocked());
            AbilityHandScreenVisual hand = UnityEngine.Object.FindObjectOfType<AbilityHandScreenVisual>();
            AbilityUI slot = hand.GetFirstAbility();
            for (int i = 0; i < 12 && InProcessServerTests.Graph(slot.AbilityData)?.nodes.Any(node => node is TNode) != true; i++)
            {
                slot = hand.GetNextAbility(slot, 1);
            }
            ClickUntil(slot.GetGameUIButton(), () => slot.IsTargeting() && appState.GetTargetingRo().GetIsTargeting());
            Assert.True(slot.IsTargeting());
            return slot;
        }

        // The player presses the end-turn input; with mana left the game asks first, and the player accepts. The
        // enemies' turn passes within the server's frame, so the turn is over once the next one (or the end) has come.
        private static void EndTurn(ClientApplicationState appState, EntityHandle zone)
        {
            int turn = InProcessServerTests.Turn(appState.WorldClient.GetWorldStateRo(), zone);
            Func<bool> turnOver = () => InProcessServerTests.Turn(appState.WorldClient.GetWorldStateRo(), zone) > turn || InProcessServerTests.Phase(appState.WorldClient.GetWorldStateRo(), zone) == TurnPhase.FINAL;
            IScreen warning = null;
            PressUntil(appState.Input.GameInputEnumToAction(GameInputName.EndTurn), Key("e"), () => turnOver()
                || appState.GetScreensRo().IsScreenOpenAndVisible(ScreenName.GeneralDialog, out warning));
            if (warning != null)
            {
                ClickUntil(((SimpleDialogScreen)warning).GetVisualSpecific().GetComponent<SimpleDialogScreenVisual>().GetButton1(), turnOver);
            }
            Assert.True(turnOver());
        }

        // The damage or healing an ability's action graph deals: its constant.
        private static int Amount(AbilityData ability)
        {
            return InProcessServerTests.Amount(InProcessServerTests.Graph(ability));
        }

        // A key of the keyboard: its first press makes the keyboard the device in use again.
        internal static InputControl Key(string name)
        {
            Keyboard keyboard = Keyboard.current ?? UnityEngine.InputSystem.InputSystem.AddDevice<Keyboard>();
            return new InputControl { name = name, path = "<Keyboard>/" + name, device = keyboard };
        }

        // A player presses an input again, a second later, when the first press did nothing yet (the game was still
        // busy).
        internal static void PressUntil(InputAction action, InputControl control, Func<bool> condition, object value = null)
        {
            int frame = 0;
            ClientStart.RunFramesUntil(() =>
            {
                if (frame % 60 == 0)
                {
                    action.Press(value, control);
                }
                else if (frame % 60 == 3)
                {
                    action.Release();
                }
                frame++;
                return condition();
            });
            action.Release();
        }

        private static void ClickUntil(GameUIButton button, Func<bool> condition)
        {
            int frame = 0;
            ClientStart.RunFramesUntil(() =>
            {
                if (frame++ % 60 == 0)
                {
                    button.Button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                }
                return condition();
            });
        }
    }
}
