/*
 * Drives the login-queue screen: once its visual registers it reads login-queue parameters from
 * the current game state, asks the backend to join the queue and wires the leave button. Each
 * update then dispatches queued events and sends a keep-alive ping about every 20 seconds. Backend
 * replies go through AddCallback, so they are handled with the screen's Components; there a
 * suspended account returns to the main menu and a failed join goes to the error state. The ping
 * schedule lives in pingTimeInSeconds, which is armed at init, cleared while a ping is in flight
 * and re-armed when its reply is handled.
 */
using Log = LansaLix.Log;
using LogType = LansaLix.Logging.LogType;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using System;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.LoginQueue)]
    public sealed class LoginQueueScreen : BaseScreen<LoginQueueScreenVisual, LoginQueueScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.LoginQueueScreen;
        /// <summary>
        /// Unix time in seconds after which the next ping is due; long.MaxValue means no ping is
        /// scheduled, so IsPingTime stays false.
        /// </summary>
        private long pingTimeInSeconds = long.MaxValue;

        public sealed class Components : BaseScreen<LoginQueueScreenVisual, Components>.Components
        {
            public GameFsmSystem.State.IReadonly gameFsm;
            public IPlayerAccountSystemState playerAccount;
            public NetworkSystem.State network;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                gameFsm = appState.GetGameFsmRo();
                playerAccount = appState.PlayerAccount;
                network = appState.Network;
            }
        }

        public override ScreenName GetScreenName()
        {
            return ScreenName.LoginQueue;
        }

        public override string GetVisualSceneToLoad()
        {
            return LoginQueueScreenVisual.SceneName;
        }

        public override string GetVisualResourceName()
        {
            return LoginQueueScreenVisual.ResourceName;
        }

        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // Alerts are delivered only when HandleEvents runs in UpdateInternalWithVisual; each
            // one passes its current position and total length on.
            EventHandlers.Subscribe<LansaLix.EcsEventSystem.EventLoginQueueAlert>(comps.events, (LansaLix.EcsEventSystem.EventLoginQueueAlert ev, bool wasQueued, Components a) =>
            {
                HandleLoginQueueAlert(
                ev.CurrentPosition,
                ev.TotalLength,
                a);
            }, true, false, LogType.Debug);

            // Arms the first keep-alive ping about 20 seconds from now; later pings are armed only
            // after each reply is handled.
            SetNextPingTime();
        }

        /// <summary>
        /// If the current game state has no login-queue parameters, this goes to the error state
        /// and returns before joining, wiring the leave button or initializing the visual.
        /// Otherwise the join request carries the player and character ids plus that state's game
        /// parameters and first-run flag.
        /// </summary>
        protected override void OnRegisterVisual(LoginQueueScreenVisual visual, Components comps)
        {
            // Join login queue and setup state
            if (comps.gameFsm.GetGameStateCur().gameStateParams is not GameStateParamsLoginQueue loginQueueGameState)
            {
                ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.LoginQueue_InvalidParameters);
                return;
            }

            BackendLoginQueueService.LoginQueueRequestData loginQueueRequestData = new BackendLoginQueueService.LoginQueueRequestData
            {
                playerId = comps.playerAccount.PlayerId,
                characterId = comps.playerAccount.CurrentCharacterId,
                gameParameters = loginQueueGameState.gameParameters,
                isFirstRun = loginQueueGameState.isFirstRun
            };

            // Party member ids are copied only when present, so a solo request keeps the request
            // data's default for that field.
            if (loginQueueGameState.partyMemberPlayerIds != null)
                loginQueueRequestData.partyMemberPlayerIds = loginQueueGameState.partyMemberPlayerIds;

            // Given HttpRequestBase.ClientJoinLoginQueueMaxAttempts as its attempt limit. If
            // LoginQueueService is null the call is skipped and no result callback runs.
            comps.network.LoginQueueService?.JoinLoginQueue(loginQueueRequestData, HttpRequestBase.ClientJoinLoginQueueMaxAttempts, (RequestResult result) =>
            {
                AddCallback((Components a) =>
                {
                    if (result.Success)
                    {
                        // A suspended account leaves for the main menu even after a successful
                        // join; a successful join otherwise needs no action here.
                        if (PlayerAccountSystemHelper.IsSuspended(a.network))
                        {
                            // immediately leave login queue
                            a.events.AddEvent(LansaLix.EcsEventSystem.EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                            return;
                        }
                    }
                    else
                    {
                        ErrorUtil.GoToErrorState(a.events.GetEventDB(), DialogType.LoginQueue_UnableToJoin);
                    }
                });
            });

            // Locks the visual at once, before the deferred work runs, then sends a leave request
            // and switches to the main menu without waiting for the reply; a failed leave is only
            // logged.
            visual.OnLeaveQueuePressed = () =>
            {
                visual.SetLocked(true);

                AddCallback((Components a) =>
                {
                    a.network.LoginQueueService?.LeaveLoginQueue(
                        new BackendLoginQueueService.LoginQueueRequestData
                        {
                            playerId = a.playerAccount.PlayerId,
                            characterId = a.playerAccount.CurrentCharacterId
                        }, (RequestResult result) =>
                        {
                            if (result.Success == false)
                            {
                                Log.Info(LogGroups.Networking, $"Failed to leave login queue: {result.Error}");
                            }
                        });

                    a.events.AddEvent(LansaLix.EcsEventSystem.EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                });
            };

            visual.Initialize();
            // The layer added here is removed in OnUnRegisterVisual; the early error return above
            // skips adding it.
            comps.events.AddEvent(LansaLix.EcsEventSystem.EventGamepadUILayerAdded.Create(GetScreenName()));
        }

        protected override void OnUnRegisterVisual(Components comps)
        {
            comps.events.AddEvent(LansaLix.EcsEventSystem.EventGamepadUILayerRemoved.Create());
        }

        protected override void UpdateInternalWithVisual(LoginQueueScreenVisual visual, Components comps)
        {
            EventHandlers.HandleEvents(comps.events, comps, false);

            // Clearing the schedule before sending means no second ping starts while one is in
            // flight. If LoginQueueService is null no reply arrives, and pinging stops.
            if (IsPingTime())
            {
                ClearPingTime();

                AddCallback((Components a) =>
                {
                    // keep login queue alive
                    a.network.LoginQueueService?.PingLoginQueue(
                        new BackendLoginQueueService.LoginQueueRequestData
                        {
                            playerId = a.playerAccount.PlayerId,
                            characterId = a.playerAccount.CurrentCharacterId
                        }, (RequestResult result) =>
                        {
                            AddCallback((Components a) =>
                            {
                                // Checked before the result, so a suspension ends the queue even
                                // on a failed ping, and the return leaves the schedule cleared.
                                if (PlayerAccountSystemHelper.IsSuspended(a.network))
                                {
                                    // immediately leave login queue
                                    a.events.AddEvent(LansaLix.EcsEventSystem.EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                                    return;
                                }

                                if (result.Success == false)
                                {
                                    Log.Info(LogGroups.Networking, $"Failed to ping login queue: {result.Error}");
                                }

                                // Re-armed after both success and logged failure, so one failed
                                // ping does not stop the keep-alive.
                                SetNextPingTime();
                            });
                        });
                });
            }
        }

        private void HandleLoginQueueAlert(int currentPosition, int totalLength, Components comps)
        {
            // Alerts that arrive while no visual is loaded are dropped rather than buffered.
            LoginQueueScreenVisual visualRef = GetVisualSpecific();
            if (visualRef == null)
                return;

            visualRef.ProcessLoginQueueAlert(currentPosition, totalLength);
        }

        private void SetNextPingTime()
        {
            // Example: if now is 1000 in Unix seconds, the next ping is due at 1020; because the
            // comparison is strict, IsPingTime turns true once the current second reaches 1021.
            pingTimeInSeconds = SystemTime.DateTimeOffset.Now.AddSeconds(20).ToUnixTimeSeconds();
        }

        private void ClearPingTime()
        {
            pingTimeInSeconds = long.MaxValue;
        }

        private bool IsPingTime()
        {
            // The result is passed by reference to the replay system before it is returned, so the
            // value returned is whatever that call leaves in it.
            bool result = pingTimeInSeconds < DateTimeOffset.Now.ToUnixTimeSeconds();
            ReplayHelper.Replay.RecPlayIsPingTime(ref result);
            return result;
        }
    }
}
