using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using ChatMode = LansaLix.Ares.Networking.WebSocketMessage.ChatMode;

namespace LansaLix
{
    /// <summary>
    /// Plays the client on its own when the client config asks for autoplay. Every step goes
    /// through the events and calls the screens and systems make for a player: buttons are
    /// submitted as the keyboard does, a run is entered through the hub's run interactable and
    /// abandoned through the pause screen.
    /// </summary>
    public sealed partial class AutoplaySystem
    {
        public override void Initialize(Components comps)
        {
            switch (comps.autoplayConfig.autoplayType)
            {
                case AutoplayType.BackendLoadTesting:
                    // Only load-test bots talk to the load-test service, so it is made here rather
                    // than with the other backend services.
                    comps.network.LoadTestService = new BackendLoadTestService(comps.network.HttpRequest.Default);
                    comps.autoplay.rootAction = new AutoplayActionBackendLoadTesting();
                    break;
                case AutoplayType.HubProfiling:
                    comps.autoplay.rootAction = new AutoplayActionHubProfiling();
                    break;
                default:
                    return;
            }

            comps.autoplay.eventHandlers.Subscribe<EventWaitLabelDone>(comps.events, HandleEventWaitLabelDone);

            Log.Info(LogGroups.Engine, $"Autoplay started: {comps.autoplayConfig.autoplayType}");
            comps.autoplay.SetHeartbeat();
            comps.autoplay.SetLastPingBackendTime();
        }

        public override void Deinitialize(Components comps)
        {
            comps.autoplay.eventHandlers.UnsubscribeAll(comps.events);
        }

        public override void Update(Components comps, GameState gameState)
        {
            if (!comps.autoplayConfig.IsAutoplay())
            {
                return;
            }

            var autoplay = comps.autoplay;
            autoplay.eventHandlers.HandleEvents(comps.events, comps);
            autoplay.rootAction.Update(comps);

            string stateDesc = autoplay.rootAction.GetStateDesc();
            if (stateDesc != autoplay.lastStateDesc)
            {
                Log.Info(LogGroups.Engine, $"Autoplay: {stateDesc}");
                autoplay.lastStateDesc = stateDesc;
            }

            float time = ReplaySystem.UnityTime.Time.time;
            float heartbeatExpectedWithinTimeSecs = comps.autoplayConfig.HeartbeatExpectedWithinTimeSecs;
            if (time - autoplay.lastHeartbeatTime > heartbeatExpectedWithinTimeSecs &&
                time - autoplay.lastHeartbeatError > heartbeatExpectedWithinTimeSecs)
            {
                Log.Error(LogGroups.Engine, $"Autoplay: no heartbeat for {time - autoplay.lastHeartbeatTime:F0} secs, stuck at {autoplay.lastStateDesc} in {gameState}");
                autoplay.lastHeartbeatError = time;
            }

            if (comps.network.LoadTestService != null && time - autoplay.lastPingBackendTime >= comps.autoplayConfig.PingBackendFrequencySecs)
            {
                autoplay.SetLastPingBackendTime();
                comps.network.LoadTestService.SaveBotState(new BackendLoadTestService.SaveBotStateRequestData
                {
                    botId = comps.playerAccountRo.PlayerId,
                    state = autoplay.lastStateDesc,
                    logPath = Log.LogPath
                }, result =>
                {
                    if (!result.Success)
                    {
                        Log.Warning(LogGroups.Networking, $"Autoplay: failed to ping the backend: {result.Error}");
                    }
                });
            }
        }

        public override void OnEnterState_MainMenu(Components comps)
        {
            EnterState(comps, GameState.MainMenu);
        }

        public override void OnEnterState_LoginQueue(Components comps)
        {
            EnterState(comps, GameState.LoginQueue);
        }

        public override void OnEnterState_World(Components comps)
        {
            EnterState(comps, GameState.World);
        }

        public override void OnEnterState_EndRun(Components comps)
        {
            EnterState(comps, GameState.EndRun);
        }

        public override void OnEnterState_Error(Components comps)
        {
            EnterState(comps, GameState.Error);
        }

        /// <summary>
        /// Each game state the bot gets into counts as a heartbeat: it is still getting somewhere.
        /// </summary>
        private static void EnterState(Components comps, GameState gameState)
        {
            comps.autoplay.SetHeartbeat();
            comps.autoplay.rootAction.OnEnterState(comps, gameState);
        }

        /// <summary>
        /// The main menu gave up the placement Play asked for, as it does when it first asks for a
        /// new character's name: the menu is back where it was, so Play is pressed again.
        /// </summary>
        private static void HandleEventWaitLabelDone(EventWaitLabelDone ev, bool wasQueued, Components comps)
        {
            if (ev.GetLabel() == WaitForLabelDone.Label.GamePlacementAborted && comps.gameFsmRo.GetGameState() == GameState.MainMenu)
            {
                comps.autoplay.rootAction.OnEnterState(comps, GameState.MainMenu);
            }
        }

        /// <summary>
        /// The world is ready for a player once the local unit is in it and the first world sync
        /// has arrived.
        /// </summary>
        public static bool IsWorldReady(Components comps)
        {
            return comps.gameFsmRo.GetGameState() == GameState.World &&
                   comps.network.LocalEntityHandleInWorld.IsValid &&
                   comps.network.InitialWorldSyncComplete;
        }

        public static bool IsInHub(Components comps)
        {
            return WorldGenerationHelper.IsCurrentWorldHub(comps.worldStateRo.GetWorldGenerationDBRo());
        }

        /// <summary>
        /// Presses Play in the main menu, with a name typed first when the menu asks for a new
        /// character's name.
        /// </summary>
        public static AutoplayAction CreatePressPlay()
        {
            return new AutoplayActionSequence("PressPlay",
                new AutoplayActionClickButton(ScreenName.MainMenu, (visual, comps) =>
                {
                    var mainMenuVisual = (MainMenuScreenVisual)visual;
                    InputFieldContainer nameField = mainMenuVisual.GetCharacterNameInputField();
                    if (nameField.gameObject.activeInHierarchy && string.IsNullOrWhiteSpace(nameField.Text))
                    {
                        nameField.Text = "Autoplay";
                    }
                    return mainMenuVisual.GetStartButton();
                }));
        }

        /// <summary>
        /// Logs out as the error path does, and goes back to the main menu, where the next step
        /// logs in again.
        /// </summary>
        public static AutoplayAction CreateLogOut()
        {
            return new AutoplayActionCall("LogOut", comps =>
            {
                comps.events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                comps.events.AddEvent(EventLogOut.Create());
            });
        }

        /// <summary>
        /// Takes the hub's run interactable (the one whose party vote joins a game; the daily
        /// challenge is left alone) as the interact key does for the closest interactable; the
        /// party's vote on it then asks for the run's placement.
        /// </summary>
        public static AutoplayAction CreateEnterRun()
        {
            return new AutoplayActionCall("EnterRun", comps =>
            {
                var interactableDbRo = comps.worldStateRo.GetInteractableDBRo();
                foreach (EntityHandle interactableHandle in interactableDbRo.GetInteractables())
                {
                    if (InteractableHelper.TryGetVotingChoiceType(interactableHandle, interactableDbRo, comps.assetLibrary, out PartyVoteType voteType) &&
                        voteType == PartyVoteType.JoinGame &&
                        comps.assetLibrary.TryGetData<InteractableData>(interactableDbRo.GetInteractableDataGuid(interactableHandle), out var interactableData) &&
                        interactableData.RunType != RunType.DailyChallenge)
                    {
                        comps.events.AddEvent(EventInputSelectEntity.Create(comps.network.LocalEntityHandleInWorld, interactableHandle, false, true));
                        return;
                    }
                }
                Log.Warning(LogGroups.Engine, "Autoplay: no run interactable in the hub");
            });
        }

        /// <summary>
        /// Abandons the run as a player does: the pause screen's abandon, then the dialog's
        /// abandon. The bot plays alone, so it leads its party and abandons for it.
        /// </summary>
        public static AutoplayAction CreateAbandonRun()
        {
            return new AutoplayActionSequence("AbandonRun",
                new AutoplayActionCall("OpenPause", comps => comps.events.AddEvent(EventOpenPauseScreen.Create())),
                new AutoplayActionClickButton(ScreenName.Pause, (visual, comps) => ((PauseScreenVisual)visual).Autoplay_GetAbandonRunOrPartyButton()),
                new AutoplayActionClickButton(ScreenName.GeneralDialog, (visual, comps) => ((SimpleDialogScreenVisual)visual).GetButton1()));
        }

        public static float Range(Components comps, float min, float max)
        {
            return comps.autoplay.rng.Range(min, max);
        }

        public static bool Chance(Components comps, float chance)
        {
            return comps.autoplay.rng.Range(0f, 1f) < chance;
        }
    }

    /// <summary>
    /// The backend load test: from the main menu into the hub, chatting there until it is time to
    /// log out or enter a run, and in the run until it is time to log out or abandon it.
    /// </summary>
    public sealed class AutoplayActionBackendLoadTesting : AutoplayAction
    {
        private AutoplayAction step = new AutoplayActionNone();
        private bool waitingForWorld;
        private bool inWorld;
        private bool isInHub;
        private float nextChatTime;

        public override void OnEnterState(AutoplaySystem.Components comps, GameState gameState)
        {
            var config = comps.autoplayConfig.backendLoadTestingConfig;
            waitingForWorld = false;
            inWorld = false;
            isInHub = false;
            step = new AutoplayActionNone();
            switch (gameState)
            {
                case GameState.MainMenu:
                    step = AutoplaySystem.CreatePressPlay();
                    break;
                case GameState.LoginQueue:
                    if (AutoplaySystem.Chance(comps, config.ChanceToLeaveLoginQueue))
                    {
                        step = new AutoplayActionSequence("LeaveLoginQueue",
                            new AutoplayActionWait(config.LeaveLoginQueueTimeSecs),
                            new AutoplayActionClickButton(ScreenName.LoginQueue, (visual, c) => ((LoginQueueScreenVisual)visual).GetLeaveQueueButton()));
                    }
                    break;
                case GameState.World:
                    waitingForWorld = true;
                    break;
                case GameState.EndRun:
                    step = new AutoplayActionClickButton(ScreenName.EndRun, (visual, c) => ((EndRunScreenVisual)visual).Autoplay_GetHubButton());
                    break;
            }
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            var config = comps.autoplayConfig.backendLoadTestingConfig;
            if (waitingForWorld)
            {
                if (!AutoplaySystem.IsWorldReady(comps))
                {
                    return false;
                }
                waitingForWorld = false;
                inWorld = true;
                isInHub = AutoplaySystem.IsInHub(comps);
                comps.autoplay.SetHeartbeat();
                nextChatTime = ReplaySystem.UnityTime.Time.time + AutoplaySystem.Range(comps, config.ChatFreqencySecsMin, config.ChatFreqencySecsMax);
                step = CreateWorldRound(comps);
            }

            if (inWorld && !AutoplaySystem.IsWorldReady(comps))
            {
                // The world is being left (for the run entered, or logged out): its round and chats
                // end with it, and the next game state starts the next step.
                inWorld = false;
                isInHub = false;
                step = new AutoplayActionNone();
            }

            if (isInHub && ReplaySystem.UnityTime.Time.time >= nextChatTime)
            {
                var autoplay = comps.autoplay;
                Log.Info(LogGroups.Engine, $"Autoplay: chat {autoplay.chatIndex}");
                comps.events.AddEvent(EventSendChatMessage.Create(ChatMode.Local, $"Autoplay chat {autoplay.chatIndex}"));
                autoplay.chatIndex++;
                autoplay.SetHeartbeat();
                nextChatTime = ReplaySystem.UnityTime.Time.time + AutoplaySystem.Range(comps, config.ChatFreqencySecsMin, config.ChatFreqencySecsMax);
            }

            if (step.Update(comps))
            {
                // Still in the same world once the round's step is done (the run did not start or
                // end): another round follows, with its own wait and choice.
                step = inWorld ? CreateWorldRound(comps) : new AutoplayActionNone();
            }
            return false;
        }

        /// <summary>
        /// In the hub: wait, then log out or enter a run. In a run: wait, then log out or abandon
        /// it.
        /// </summary>
        private AutoplayAction CreateWorldRound(AutoplaySystem.Components comps)
        {
            var config = comps.autoplayConfig.backendLoadTestingConfig;
            if (isInHub)
            {
                bool logOut = AutoplaySystem.Chance(comps, config.ChanceToLogOutInsteadOfEnteringRun);
                return new AutoplayActionSequence("InHub",
                    new AutoplayActionWait(AutoplaySystem.Range(comps, config.EnterRunTimeSecsMin, config.EnterRunTimeSecsMax)),
                    logOut ? AutoplaySystem.CreateLogOut() : AutoplaySystem.CreateEnterRun());
            }

            // The pause screen offers a solo player no abandon on the intro run, so the bot logs out
            // of it.
            bool logOutOfRun = comps.worldStateRo.GetWorldGenerationDBRo().IsCurrentWorldIntroStage(comps.assetLibrary.GetOrLoadGlobalGameData()) ||
                               AutoplaySystem.Chance(comps, config.ChanceToLogOutInsteadOfAbandoningRun);
            return new AutoplayActionSequence("InRun",
                new AutoplayActionWait(AutoplaySystem.Range(comps, config.AbandonRunTimeSecsMin, config.AbandonRunTimeSecsMax)),
                logOutOfRun ? AutoplaySystem.CreateLogOut() : AutoplaySystem.CreateAbandonRun());
        }

        public override string GetStateDesc()
        {
            return waitingForWorld ? "WaitForWorld" : step.GetStateDesc();
        }
    }

    /// <summary>
    /// Hub profiling: once in the hub, keeps changing class, cosmetic or customization, or logging
    /// out and in, picking among the changes its flags allow.
    /// </summary>
    public sealed class AutoplayActionHubProfiling : AutoplayAction
    {
        private AutoplayAction step = new AutoplayActionNone();
        private bool inHub;

        public override void OnEnterState(AutoplaySystem.Components comps, GameState gameState)
        {
            inHub = false;
            step = gameState == GameState.MainMenu ? AutoplaySystem.CreatePressPlay() : new AutoplayActionNone();
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            // Out of the hub once it is being left, so that no change follows a log out.
            inHub = AutoplaySystem.IsWorldReady(comps) && AutoplaySystem.IsInHub(comps);

            // The next change waits for the last one's screen to close: opened again while it
            // closes, the screen would close with the open still pending.
            var screensRo = comps.screensRo;
            if (step.Update(comps) && inHub && !screensRo.IsScreenOpen(ScreenName.ClassSelect) &&
                !screensRo.IsScreenOpen(ScreenName.Cosmetics) && !screensRo.IsScreenOpen(ScreenName.CharacterCustomization))
            {
                // Each change made in the hub counts as a heartbeat.
                comps.autoplay.SetHeartbeat();
                step = CreateChange(comps);
            }
            return false;
        }

        private static AutoplayAction CreateChange(AutoplaySystem.Components comps)
        {
            var hubProfiling = comps.autoplayConfig.hubProfiling;
            var changes = new List<Func<AutoplayAction>>();
            if (hubProfiling.changeClass)
            {
                changes.Add(CreateChangeClass);
            }
            if (hubProfiling.changeCosmetic)
            {
                changes.Add(CreateChangeCosmetic);
            }
            if (hubProfiling.changeCustomization)
            {
                changes.Add(CreateChangeCustomization);
            }
            if (hubProfiling.logInAndOut)
            {
                changes.Add(AutoplaySystem.CreateLogOut);
            }
            if (changes.Count == 0)
            {
                return new AutoplayActionNone();
            }
            return changes[comps.autoplay.rng.Range(0, changes.Count)]();
        }

        private static AutoplayAction CreateChangeClass()
        {
            return new AutoplayActionSequence("ChangeClass",
                new AutoplayActionCall("OpenClassSelect", comps => comps.events.AddEvent(EventScreenOpen.Create(ScreenName.ClassSelect))),
                new AutoplayActionClickButton(ScreenName.ClassSelect, (visual, comps) => PickRandom(((ClassSelectScreenVisual)visual).Autoplay_ClassButtons, comps)?.Button),
                new AutoplayActionClickButton(ScreenName.ClassSelect, (visual, comps) => ((ClassSelectScreenVisual)visual).Autoplay_ConfirmButton));
        }

        private static AutoplayAction CreateChangeCosmetic()
        {
            return new AutoplayActionSequence("ChangeCosmetic",
                new AutoplayActionCall("OpenCosmetics", comps => comps.events.AddEvent(EventScreenOpen.Create(ScreenName.Cosmetics))),
                new AutoplayActionClickButton(ScreenName.Cosmetics, (visual, comps) => PickRandom(((CosmeticsScreenVisual)visual).Autoplay_SelectItems, comps)?.GetGameUIButton()),
                new AutoplayActionClickButton(ScreenName.Cosmetics, (visual, comps) => ((CosmeticsScreenVisual)visual).Autoplay_ConfirmButton));
        }

        private static AutoplayAction CreateChangeCustomization()
        {
            return new AutoplayActionSequence("ChangeCustomization",
                new AutoplayActionCall("OpenCustomization", comps => comps.events.AddEvent(EventScreenOpen.Create(ScreenName.CharacterCustomization))),
                new AutoplayActionClickButton(ScreenName.CharacterCustomization, (visual, comps) => ((CharacterCustomizationScreenVisual)visual).Autoplay_SkinButton.GetGameUIButton()),
                new AutoplayActionClickButton(ScreenName.CharacterCustomization, (visual, comps) => PickRandom(((CharacterCustomizationScreenVisual)visual).Autoplay_SkinPanel.Autoplay_SkinToneButtons, comps)?.GetButton()),
                new AutoplayActionClickButton(ScreenName.CharacterCustomization, (visual, comps) => ((CharacterCustomizationScreenVisual)visual).Autoplay_ConfirmButton));
        }

        private static T PickRandom<T>(IReadOnlyList<T> items, AutoplaySystem.Components comps) where T : class
        {
            return items.Count > 0 ? items[comps.autoplay.rng.Range(0, items.Count)] : null;
        }
    }

    /// <summary>
    /// Runs its actions one after another, the next from the frame after one is done, so that a
    /// press has reached its screen before the next step looks at it; done when the last one is.
    /// </summary>
    public sealed class AutoplayActionSequence : AutoplayAction
    {
        private readonly string desc;
        private readonly AutoplayAction[] actions;
        private int index;

        public AutoplayActionSequence(string desc, params AutoplayAction[] actions)
        {
            this.desc = desc;
            this.actions = actions;
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            if (index < actions.Length && actions[index].Update(comps))
            {
                index++;
            }
            return index >= actions.Length;
        }

        public override string GetStateDesc()
        {
            return index < actions.Length ? $"{desc}.{actions[index].GetStateDesc()}" : desc;
        }
    }

    public sealed class AutoplayActionWait : AutoplayAction
    {
        private readonly float secs;
        private float endTime = -1f;

        public AutoplayActionWait(float secs)
        {
            this.secs = secs;
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            if (endTime < 0f)
            {
                endTime = ReplaySystem.UnityTime.Time.time + secs;
            }
            return ReplaySystem.UnityTime.Time.time >= endTime;
        }

        public override string GetStateDesc()
        {
            return $"Wait{secs:F0}";
        }
    }

    public sealed class AutoplayActionCall : AutoplayAction
    {
        private readonly string desc;
        private readonly Action<AutoplaySystem.Components> call;

        public AutoplayActionCall(string desc, Action<AutoplaySystem.Components> call)
        {
            this.desc = desc;
            this.call = call;
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            call(comps);
            return true;
        }

        public override string GetStateDesc()
        {
            return desc;
        }
    }

    /// <summary>
    /// Waits until the screen is open, visible and not covered by another screen, and its button
    /// can be pressed, then submits the button as the keyboard or gamepad does.
    /// </summary>
    public sealed class AutoplayActionClickButton : AutoplayAction
    {
        private readonly ScreenName screenName;
        private readonly Func<IScreenVisual, AutoplaySystem.Components, GameUIButton> getButton;

        public AutoplayActionClickButton(ScreenName screenName, Func<IScreenVisual, AutoplaySystem.Components, GameUIButton> getButton)
        {
            this.screenName = screenName;
            this.getButton = getButton;
        }

        public override bool Update(AutoplaySystem.Components comps)
        {
            if (!comps.screensRo.IsScreenOpenAndVisible(screenName, out IScreen screen) || screen.GetVisual() == null ||
                !screen.GetVisual().IsInteractable())
            {
                return false;
            }

            GameUIButton button = getButton(screen.GetVisual(), comps);
            if (button == null || !button.CanBeActivated())
            {
                return false;
            }

            // Without the window's focus the press only gives the window its focus, as a
            // player's first click does, so it is pressed again once the focus is back.
            bool hasFocus = comps.input.AppHasFocus;
            comps.events.AddEvent(EventOnVirtualUIAction.Create(GameInputName.Submit, button, null));
            return hasFocus;
        }

        public override string GetStateDesc()
        {
            return $"Click{screenName}";
        }
    }
}
