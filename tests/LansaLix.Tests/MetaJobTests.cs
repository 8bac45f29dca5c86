using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The meta jobs from the start, offline, with a character created as the main menu's play creates it: the calls
    /// the code redeem screen and the store's buy screen make, answered by the mock backend and kept in the offline
    /// save; the quest tracker and the level pass in the new character's first run; in the hub, the logbook opened from
    /// the menu bar (the season's free reward claimed, the records), a bought cosmetic equipped in the cosmetics screen
    /// and played from the emote wheel, the trinkets screen, and a chat message.
    /// </summary>
    [Collection("EngineLoop")]
    public class MetaJobTests
    {
        private const string PromoHelmetId = "Lfur2Fd6";
        private const string PromoBodyId = "vBYaMWfe";

        [Fact]
        public void APromoCodeIsRedeemedOnceThenRefusedAndItsRewardIsKeptAcrossARestart()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartWithACharacter(out _);
                (RequestResult first, PromoCodeCampaign campaign) = ClaimPromoCode(appState, "HELM");
                Assert.True(first.Success);
                Assert.Equal(new[] { PromoHelmetId, PromoBodyId }, campaign.rewardCosmeticItemIds);

                (RequestResult second, _) = ClaimPromoCode(appState, "HELM");
                Assert.False(second.Success);
                Assert.Equal("PROMO_CODE_CAMPAIGN_CODE_ALREADY_CLAIMED", second.Error.ErrorKey);

                ClientStart.Quit();
                appState = ClientStart.StartToMainMenu();
                PlayerDataWrapper playerData = GetPlayerData(appState);
                Assert.Contains(PromoHelmetId, playerData.cosmeticItemIds);
                Assert.Contains(PromoBodyId, playerData.cosmeticItemIds);
                Assert.False(ClaimPromoCode(appState, "HELM").Item1.Success);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void BuyingACosmeticOfTheStoresSetsLowersTheBalanceAndTheItemIsOwned()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartWithACharacter(out _);
                // The store shows the global data's cosmetic sets; the mock backend sells each cosmetic at its cost.
                CosmeticData item = appState.AssetLibrary.GetOrLoadGlobalGameData().AllCosmeticSets.SelectMany(set => set.CosmeticDatas).First();
                Assert.True(item.CostData.PremiumCurrencyCost > 0);
                BuyCosmetic(appState, item);
                Assert.Contains(item.Guid, GetPlayerData(appState).cosmeticItemIds);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void ANewCharactersFirstRunTracksTheInitialQuestWithItsObjective()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = JoinTheFirstRun();
                GlobalGameData globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();

                // What the quest tracker (the objective screen) shows.
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                EntityHandle player = appState.Network.LocalEntityHandle;
                List<string> trackedQuestIds = new List<string>();
                worldState.GetQuestDBRo().GetAllTrackedQuests(player, trackedQuestIds);
                List<ActiveQuestInfo> questInfos = new List<ActiveQuestInfo>();
                ObjectivesHelper.CollectQuestInformation(player, trackedQuestIds, questInfos, appState.WorldClient.GetWorldEngineRo(), worldState, appState.AssetLibrary, worldState.GetQuestDBRo());

                ActiveQuestInfo initialQuest = Assert.Single(questInfos);
                Assert.Same(globalGameData.GetInitialQuest(), initialQuest.QuestData);
                Assert.True(initialQuest.IsStarted);
                Assert.Same(globalGameData.GetInitialQuest().Objectives[0], initialQuest.CurrentObjective);
                SubObjectiveProgressInfo objective = Assert.Single(initialQuest.SubObjectiveProgress);
                Assert.Equal(0, objective.Progress);
                Assert.Equal(1, objective.RequiredProgressToComplete);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheLogbookOpensFromTheMenuBarWhereTheSeasonsFreeRewardIsClaimedAndTheRecordsShow()
        {
            using (new ClientStart())
            {
                // A new character's level 1 and the intro won, a run's XP: level 2, the level pass's first reward.
                ClientApplicationState appState = ClientStart.StartInTheHub();
                EntityHandle player = appState.Network.LocalEntityHandleInWorld;
                MenuBarScreenVisual menuBar = ClientStart.WaitForVisual<MenuBarScreenVisual>(appState, ScreenName.MenuBar);
                ClientStart.ClickUntil(Part<GameUIButton>(menuBar, "logbookButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Logbook, out _));
                LogbookScreenVisual logbook = ClientStart.WaitForVisual<LogbookScreenVisual>(appState, ScreenName.Logbook);
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);

                // The season's page: the first reward's free part, claimed: its premium currency is granted, and it is pending no more.
                Assert.True(appState.AssetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData().SeasonRewardListData.TryGetSeasonRewardsForLevel(2, out SeasonRewardsForLevel firstLevel));
                SeasonRewardData freeReward = firstLevel.GetFreeReward();
                SeasonDB.IReadonly seasons = appState.WorldClient.GetWorldStateRo().GetSeasonDBRo();
                RunFramesUntil(() => appState.Network.HasSuccessfullyQueriedPremiumCurrency);
                int premiumCurrency = appState.Network.PremiumCurrency;
                ClientStart.ClickUntil(Part<ArtemisTextButton>(logbook, "seasonButton"), () => Part<SeasonInnerAreaUI>(logbook, "seasonInnerAreaUI").gameObject.activeSelf);
                // One click: a second, while the claim is on its way, claims it again, and that grant's failure opens an error dialog over the logbook.
                ClientStart.ClickUntil(Part<InventoryItemUI>(Part<SeasonInnerAreaUI>(logbook, "seasonInnerAreaUI"), "cosmeticReward").GetGameUIButton(), () => true);
                RunFramesUntil(() => !seasons.IsSeasonRewardPending(player, freeReward.Guid));
                RunFramesUntil(() => appState.Network.PremiumCurrency != premiumCurrency);
                Assert.True(seasons.IsSeasonRewardClaimed(player, freeReward.Guid));
                Assert.False(seasons.IsSeasonRewardPending(player, freeReward.Guid));
                Assert.Equal(premiumCurrency + freeReward.CurrencyAmount, appState.Network.PremiumCurrency);

                // The records' page: each of the record set's records with the player's value, as the world holds it.
                SuperlativeInnerAreaUI recordsPage = Part<SuperlativeInnerAreaUI>(logbook, "superlativesInnerAreaUI");
                ClientStart.ClickUntil(Part<ArtemisTextButton>(logbook, "superlativesButton"), () => recordsPage.gameObject.activeSelf);
                Assert.True(new PlayerSuperlativeWrapper(player, appState.WorldClient.GetWorldEngineRo(), appState.WorldClient.GetWorldStateRo(), appState.AssetLibrary).TryGetSelectedSuperlativeSetWrapper(out PlayerSuperlativeSetWrapper records));
                Assert.Equal(records.superlativeItemWrappers.Select(record => (record.superlativeData.NameKey, record.value)),
                    recordsPage.GetComponentsInChildren<SuperlativeItemUI>().Select(shown => (Part<LocalizeStringEvent>(shown, "titleLocEvent").StringReference.TableEntryReference.ToString(),
                        ((IntVariable)Part<LocalizeStringEvent>(shown, "valueLocEvent").StringReference["count"]).Value)));
                // The hub's world goes on after the logbook has opened.
                int frame = appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
                RunFramesUntil(() => appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient() > frame);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheSeasonsFreeRewardsAreClaimedInTurnAndTheTrinketCurrencyUnlocksTheTrinketAtTheVendorWhereItIsEquipped()
        {
            using (new ClientStart())
            {
                // The intro won, then a run from the hub won: the level pass's second rank. The player quits in the run and
                // abandons it from the main menu's resume panel, for the hub.
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.StartARunFromTheHub(appState);
                CombatFromTheClientTests.WinCombat(appState, CombatFromTheClientTests.StartCombat(appState));
                ClientStart.Quit();
                appState = ClientStart.Restart();
                MainMenuScreenVisual mainMenu = ClientStart.WaitForVisual<MainMenuScreenVisual>(appState, ScreenName.MainMenu);
                ResumeRunUI resume = Part<ResumeRunUI>(mainMenu, "resumeRunUI");
                ClientStart.ClickUntil(mainMenu.GetStartButton(), () => resume.gameObject.activeSelf);
                ClientStart.ClickUntil(Part<GameUIButton>(resume, "abandonRunButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.GeneralDialog, out _));
                ClientStart.ClickUntil(ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, ScreenName.GeneralDialog).GetButton1(), () => ClientStart.GetGameState() != GameState.MainMenu);
                RunFramesUntil(() => ClientStart.GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete && appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub()
                    && !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _));

                // The logbook's season page offers the free rewards in turn; each claim gives its reward once.
                EntityHandle player = appState.Network.LocalEntityHandleInWorld;
                WorldState.IReadonly world = appState.WorldClient.GetWorldStateRo();
                IReadOnlyList<SeasonRewardsForLevel> levels = appState.AssetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData().SeasonRewardListData.SeasonRewardsForLevel;
                MenuBarScreenVisual menuBar = ClientStart.WaitForVisual<MenuBarScreenVisual>(appState, ScreenName.MenuBar);
                ClientStart.ClickUntil(Part<GameUIButton>(menuBar, "logbookButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Logbook, out _));
                LogbookScreenVisual logbook = ClientStart.WaitForVisual<LogbookScreenVisual>(appState, ScreenName.Logbook);
                SeasonInnerAreaUI season = Part<SeasonInnerAreaUI>(logbook, "seasonInnerAreaUI");
                ClientStart.ClickUntil(Part<ArtemisTextButton>(logbook, "seasonButton"), () => season.gameObject.activeSelf);
                foreach (SeasonRewardData freeReward in levels.Select(level => level.GetFreeReward()))
                {
                    RunFramesUntil(() => Part<SeasonRewardData>(season, "cosmeticRewardData") == freeReward);
                    ClientStart.ClickUntil(Part<InventoryItemUI>(season, "cosmeticReward").GetGameUIButton(), () => true);
                    RunFramesUntil(() => !world.GetSeasonDBRo().IsSeasonRewardPending(player, freeReward.Guid));
                }
                RunFramesUntil(() => appState.Network.PremiumCurrency != 0);
                Assert.Empty(world.GetSeasonDBRo().GetPendingSeasonRewards(player));
                Assert.Equal(levels.Sum(level => level.GetFreeReward().CurrencyAmount), appState.Network.PremiumCurrency);
                Assert.Equal(levels.Sum(level => level.GetFreeReward().TrinketCurrencyAmount), world.GetInventoryDBRo().GetCurrencyAmount(player, CurrencyType.Trinket));
                ClientStart.ClickUntil(Part<GameUIButton>(menuBar, "logbookButton"), () => !appState.Screens.IsScreenOpen(ScreenName.Logbook));

                // At the trinket vendor: the trinket's action button, confirmed in the dialog, unlocks it; pressed again, equips it.
                TrinketData trinket = appState.AssetLibrary.GetDataList<TrinketData>().First(data => !data.IsWorkInProgress);
                HubFromTheClientTests.InteractWith(appState, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.Trinkets), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Trinkets, out _));
                TrinketsScreenVisual trinkets = ClientStart.WaitForVisual<TrinketsScreenVisual>(appState, ScreenName.Trinkets);
                TrinketSelectionUI shown = null;
                RunFramesUntil(() => (shown = trinkets.GetComponentsInChildren<TrinketSelectionUI>().FirstOrDefault(ui => ui.gameObject.activeSelf && ui.Entry?.trinketData == (object)trinket)) != null);
                GameUIButton action = Part<GameUIButton>(trinkets, "unlockButton");
                ClientStart.ClickUntil(shown.GetItem().GetGameUIButton(), () => action.State == GameUIButton.StateType.Enabled);
                ClientStart.ClickUntil(action, () => appState.Screens.IsScreenOpenAndVisible(ScreenName.GeneralDialog, out _));
                ClientStart.ClickUntil(ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, ScreenName.GeneralDialog).GetButton1(), () => world.GetInventoryDBRo().GetTrinketIsUnlocked(player, trinket.Guid));
                Assert.Equal(0, world.GetInventoryDBRo().GetCurrencyAmount(player, CurrencyType.Trinket));
                Assert.True(world.GetCharacterClassDBRo().TryGetCharacterClassDataId(player, out string classId));
                // One press: a second would unequip it.
                action.Button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
                RunFramesUntil(() => world.GetInventoryDBRo().TryGetTrinketIsEquipped(player, classId, trinket.Guid, out bool equipped) && equipped);
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);

                // With the trinket equipped, a run from the hub starts with it still equipped, and its combat is won with no exception.
                ClientStart.ClickUntil(Part<GameUIButton>(trinkets, "xButton"), () => !appState.Screens.IsScreenOpen(ScreenName.Trinkets));
                ClientStart.StartARunFromTheHub(appState);
                EntityHandle zone = CombatFromTheClientTests.StartCombat(appState);
                CombatFromTheClientTests.WinCombat(appState, zone);
                world = appState.WorldClient.GetWorldStateRo();
                Assert.Equal(TurnPhase.FINAL, InProcessServerTests.Phase(world, zone));
                Assert.True(world.GetInventoryDBRo().TryGetTrinketIsEquipped(appState.Network.LocalEntityHandleInWorld, classId, trinket.Guid, out bool equippedInTheRun) && equippedInTheRun);
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.DesyncDialog));
                ClientStart.Quit();
            }
        }

        // A visual's part, as its layout holds it.
        private static T Part<T>(object visual, string name)
        {
            return (T)visual.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(visual);
        }

        [Fact]
        public void TheLevelPassShowsTheSeasonsRewardsWithThePremiumPassNotOwned()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = JoinTheFirstRun();
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                // What the logbook's season page (the level pass) is built from.
                PlayerSeasonWrapper season = new PlayerSeasonWrapper(appState.Network.LocalEntityHandleInWorld, appState.WorldClient.GetWorldEngineRo(), worldState, worldState, appState.AssetLibrary);

                SeasonData currentSeason = appState.AssetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData();
                Assert.Same(currentSeason, season.currentSeasonData);
                SeasonRewardsForLevel firstLevel = currentSeason.SeasonRewardListData.SeasonRewardsForLevel[0];
                Assert.Same(firstLevel.GetFreeReward(), season.seasonRankProgressWrapper.nextUnclaimedFreeReward);
                Assert.Same(firstLevel.GetPremiumReward(), season.seasonRankProgressWrapper.nextUnclaimedPremiumReward);
                Assert.False(season.seasonRankProgressWrapper.premiumPassOwned);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void ACosmeticBoughtInTheHubIsEquippedInTheCosmeticsScreenAndPlayedAsAnEmote()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                CosmeticData emote = appState.AssetLibrary.GetOrLoadGlobalGameData().AllCosmeticSets.SelectMany(set => set.CosmeticDatas).First(cosmetic => cosmetic.CosmeticSlotType.IsEmoteSlot());
                BuyCosmetic(appState, emote);
                EntityHandle player = appState.Network.LocalEntityHandleInWorld;
                InventoryDB.IReadonly inventory = appState.WorldClient.GetWorldStateRo().GetInventoryDBRo();
                CharacterClassDB.IReadonly characterClasses = appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo();
                RunFramesUntil(() => inventory.GetCosmeticStates(player).Any(state => state.GetCosmeticGuid() == emote.Guid));

                // The menu bar's cosmetics button; in the screen, the emote slot's header, the bought emote, confirm.
                MenuBarScreenVisual menuBar = ClientStart.WaitForVisual<MenuBarScreenVisual>(appState, ScreenName.MenuBar);
                ClientStart.ClickUntil(menuBar.CosmeticsButton, () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Cosmetics, out _));
                CosmeticsScreenVisual cosmetics = ClientStart.WaitForVisual<CosmeticsScreenVisual>(appState, ScreenName.Cosmetics);
                InventoryItemUI emoteSlot = cosmetics.Autoplay_CosmeticDefinitions.First(definition => definition.SlotType == CosmeticSlotType.Emote1).Item;
                InventoryItemUI boughtEmote = null;
                ClientStart.ClickUntil(emoteSlot.GetGameUIButton(), () => (boughtEmote = cosmetics.Autoplay_SelectItems.FirstOrDefault(item => item.ItemData == (object)emote)) != null);
                ClientStart.ClickUntil(boughtEmote.GetGameUIButton(), () => emoteSlot.ItemData == (object)emote);
                CosmeticData equipped = null;
                ClientStart.ClickUntil(cosmetics.Autoplay_ConfirmButton, () => CosmeticsHelper.TryGetCosmeticInSlot(player, CosmeticSlotType.Emote1, inventory, characterClasses, appState.AssetLibrary, out equipped));
                Assert.Same(emote, equipped);

                // The menu bar's emote button opens the emote wheel, which stays open (half a second on) for the player
                // to click the Emote1 slot's button (the wheel's first): the emote plays, counted in its record.
                ClientStart.ClickUntil(Part<GameUIButton>(menuBar, "emoteButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.EmotePlay, out _));
                EmotePlayScreenVisual emotes = ClientStart.WaitForVisual<EmotePlayScreenVisual>(appState, ScreenName.EmotePlay);
                int opened = Time.frameCount;
                RunFramesUntil(() => Time.frameCount >= opened + 30);
                Assert.True(appState.Screens.IsScreenOpenAndVisible(ScreenName.EmotePlay, out _));
                ClientStart.ClickUntil(Part<List<EmotePlayScreenVisual.ButtonImage>>(emotes, "buttons")[0].button, () => inventory.GetCosmeticDataIdPlaying(player) == emote.Guid);
                Assert.Equal(emote.Guid, inventory.GetCosmeticDataIdPlaying(player));
                Assert.Equal(1, PlayerRecordQuerySystem.GetPlayerRecordVariableValue(player, "IAyChnnr", appState.WorldClient.GetWorldEngineRo(), appState.WorldClient.GetWorldStateRo(), appState.AssetLibrary).GetInt());
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheTrinketsScreenShowsTheGamesTrinketsLockedForANewCharacter()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                TrinketData trinket = appState.AssetLibrary.GetDataList<TrinketData>().First(data => !data.IsWorkInProgress);
                EntityHandle player = appState.Network.LocalEntityHandleInWorld;
                InventoryDB.IReadonly inventory = appState.WorldClient.GetWorldStateRo().GetInventoryDBRo();

                // The trinket vendor's interaction opens the screen: the trinket is in a cell, locked, as the world has it.
                HubFromTheClientTests.InteractWith(appState, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.Trinkets), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Trinkets, out _));
                TrinketsScreenVisual trinkets = ClientStart.WaitForVisual<TrinketsScreenVisual>(appState, ScreenName.Trinkets);
                TrinketSelectionUI shown = null;
                RunFramesUntil(() => (shown = trinkets.GetComponentsInChildren<TrinketSelectionUI>().FirstOrDefault(ui => ui.gameObject.activeSelf && ui.Entry?.trinketData == (object)trinket)) != null);
                Assert.False(shown.Entry.isUnlocked);
                Assert.False(shown.Entry.isEquipped);
                Assert.False(inventory.GetTrinketIsUnlocked(player, trinket.Guid));
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheChatsModeIsPickedFromItsDropdownOrBySlashCommandAndALineSentIsShownWithItsSenderAndText()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                ChatScreenVisual chat = ClientStart.WaitForVisual<ChatScreenVisual>(appState, ScreenName.Chat);
                // The player opens the chat with its button (Enter is left to the input's own test) and picks the party
                // from the mode dropdown's list.
                ClientStart.ClickUntil(Field<GameUIButton>(chat, "openButton"), () => chat.IsConsumingInputs);
                GameUIDropdown dropdown = Field<GameUIDropdown>(chat, "dropdown");
                ClientStart.ClickUntil(dropdown, () => dropdown.Open);
                SettableLabel party = dropdown.GetComponentsInChildren<SettableLabel>().Single(entry => entry.content.text == "Party");
                ClientStart.ClickUntil(party.GetComponent<GameUIButton>(), () => appState.Messaging.CurrentChatMode == WebSocketMessage.ChatMode.Party);
                Assert.False(dropdown.Open);

                // Typed and sent with Enter, the line comes back on the party's channel and shows its sender and text.
                const string text = "Hello, party";
                Field<InputFieldContainer>(chat, "inputFieldContainer").Text = text;
                InputAction enter = appState.Input.GameInputEnumToAction(GameInputName.Chat);
                enter.Press();
                RunFramesUntil(() => appState.Messaging.GetChatLogBuffer().Any(message => message.message == text));
                enter.Release();
                Assert.Equal(WebSocketMessage.ChatMode.Party, appState.Messaging.GetChatLogBuffer().Single(message => message.message == text).GetChatMode());
                RunFramesUntil(() => chat.GetComponentsInChildren<TMP_Text>().Any(label => label.text == "Player: " + text));
                Assert.Contains(chat.GetComponentsInChildren<TMP_Text>(), label => label.text == "Player: " + text);

                // The local mode's slash command, typed in the open chat, changes the mode back.
                ClientStart.ClickUntil(Field<GameUIButton>(chat, "openButton"), () => chat.IsConsumingInputs);
                Field<InputFieldContainer>(chat, "inputFieldContainer").Text = "/local ";
                RunFramesUntil(() => appState.Messaging.CurrentChatMode == WebSocketMessage.ChatMode.Local);
                Assert.Equal(WebSocketMessage.ChatMode.Local, appState.Messaging.CurrentChatMode);
                ClientStart.Quit();
            }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// The code the mock backend pays its season reward currency item (100) for, with the refresh the code redeem
        /// screen asks for; then the buy screen's purchase of the item and its refresh once the purchase is done.
        /// </summary>
        private static void BuyCosmetic(ClientApplicationState appState, CosmeticData item)
        {
            Assert.True(ClaimPromoCode(appState, "IAP").Item1.Success);
            appState.EventSystemState.AddEvent(EventRefreshPremiumCurrency.Create(false));
            RunFramesUntil(() => appState.Network.PremiumCurrency == 100);

            RequestResult? result = null;
            NetworkSystem.BuyCosmeticItem(appState.PlayerAccount.PlayerId, item.Guid, appState.Network, r => result = r);
            RunFramesUntil(() => result != null);
            Assert.True(result.Value.Success);

            appState.EventSystemState.AddEvent(EventRefreshPremiumCurrency.Create(false));
            RunFramesUntil(() => appState.Network.PremiumCurrency == 100 - item.CostData.PremiumCurrencyCost);
        }

        private static (RequestResult, PromoCodeCampaign) ClaimPromoCode(ClientApplicationState appState, string code)
        {
            (RequestResult, PromoCodeCampaign)? reply = null;
            appState.Network.StoreService.GetDefaultOrNull(appState.Network).ClaimPromoCodeCampaignCode(new BackendStoreService.ClaimPromoCodeCampaignCodeRequestData
            {
                playerId = appState.PlayerAccount.PlayerId,
                promoCodeCampaignCode = code
            }, (result, campaign) => reply = (result, campaign));
            RunFramesUntil(() => reply != null);
            return reply.Value;
        }

        private static PlayerDataWrapper GetPlayerData(ClientApplicationState appState)
        {
            (RequestResult, PlayerDataWrapper)? reply = null;
            appState.Network.PlayerService.GetCur(appState.Network).GetPlayerData(new BackendPlayerService.PlayerRequestData { playerId = appState.PlayerAccount.PlayerId }, 1,
                (result, playerData, reason) => reply = (result, playerData));
            RunFramesUntil(() => reply != null);
            Assert.True(reply.Value.Item1.Success);
            return reply.Value.Item2;
        }

        /// <summary>
        /// The main menu's play for a new character: its first run, on the global data's first run stage; the run's
        /// world is the client's once its first sync has come and the character is loaded into it.
        /// </summary>
        private static ClientApplicationState JoinTheFirstRun()
        {
            ClientApplicationState appState = ClientStart.StartWithACharacter(out CharacterSheetWrapper characterSheet);
            string firstRunStageId = appState.AssetLibrary.GetOrLoadGlobalGameData().GetWorldGenFirstRunStage().Guid;
            LoadWorldSystemHelper.JoinFirstRunWithCharacter(characterSheet.characterId, "Player", string.Empty, firstRunStageId, true, appState.PlayerAccount, appState.Preferences, appState.Party, appState.EventSystemState);
            RunFramesUntil(() => appState.Network.InitialWorldSyncComplete
                && appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandleInWorld, out _, false));
            return appState;
        }

        private static void RunFramesUntil(Func<bool> done)
        {
            ClientStart.RunFramesUntil(done);
            Assert.True(done());
        }
    }
}
