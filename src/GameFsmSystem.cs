/*
 * Runs the client's game-state machine. Each Update turns EventSetGameState requests into at most
 * one pending target. It then moves the current state step by step: from a main state to its
 * transition-out, then to the target's transition-in, then to the target itself. Finally it copies
 * the result into a hierarchical state machine. Components collects references and pooled helpers
 * from the application state. State holds the current and target states, the fade-out flag and a
 * deferred-callback queue that links the loading-screen action back to Update. A target of None
 * means nothing is pending.
 */
using LansaLix.EcsEventSystem;
using LansaLix.EcsStateMachine;
using System;

namespace LansaLix
{
    public sealed class GameFsmSystem : EcsSystem<GameFsmSystem.Components>
    {
        // Setup that happens during network init, add state and network component subscriptions here
        public override void Initialize(Components comps)
        {
            StateMachineUtil.SubscribeToEvents(comps.fsmComps);
            StateMachineUtil.Init(comps.fsmComps);
            // Subscribes with the same SystemId that Update passes to GetUnhandledEventsForSystem,
            // so set-state requests are collected for this system.
            comps.events.Subscribe<EventSetGameState>(SystemId.ClientGameStateFsm);
        }

        // Setup that happens during network deinit, remove state and network component subscriptions here
        public override void Deinitialize(Components comps)
        {
            // Only the set-state subscription is removed here; the state-machine subscriptions
            // made by SubscribeToEvents are not touched.
            comps.events.Unsubscribe<EventSetGameState>(SystemId.ClientGameStateFsm);
        }

        public override void Update(Components comps, GameState gameState)
        {
            comps.gameFsm.prolongingGameStateTransition.Update(comps.CompsWait);

            // The caller's game state must equal the current state as it stands before this
            // frame's requests change anything.
            Log.Assert(LogGroups.Engine, gameState == comps.gameFsm.gameStateCur.gameState);

            // Applies only while the current state is Init and no target is pending; the MainMenu
            // target then counts as a pending transition for the requests handled below.
            if (gameState == GameState.Init)
                if (comps.gameFsm.gameStateTarget.gameState == GameState.None)
                    //check for special Init state: Set first game state to main menu if none is desired (will get overwritten by other systems)
                    comps.gameFsm.gameStateTarget = new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst);

            var unhandledSetGameStates = comps.events.GetEventDB().GetUnhandledEventsForSystem(SystemId.ClientGameStateFsm, comps.events);
            foreach (var evt in unhandledSetGameStates)
            {
                // Other event types in the list are skipped and are not marked handled by this
                // system.
                if (evt is EventSetGameState set)
                {
                    var gameStateAndParams = set.GameStateAndParams;

                    // Duplicates are judged against the pending target when there is one,
                    // otherwise against the current state. Example: current MainMenu, target
                    // World: a World request is a duplicate, while a MainMenu request goes on to
                    // the transitioning check.
                    var checkedGameState = comps.gameFsm.IsTransitionRequested() ? comps.gameFsm.gameStateTarget : comps.gameFsm.gameStateCur;

                    // Requests may name only main states; None and any transition state are
                    // rejected.
                    if (gameStateAndParams.gameState == GameState.None || gameStateAndParams.gameState.IsTransition())
                    {
                        Log.Error(LogGroups.Engine, $"Set GameState to {gameStateAndParams} failed: It isn't a main state");
                    }
                    else if (gameStateAndParams == checkedGameState)
                    {
                        Log.Warning(LogGroups.Engine, $"Set GameState to {gameStateAndParams} failed: Already in that state. [DDI] cur {comps.gameFsm.gameStateCur}, next {comps.gameFsm.gameStateTarget}");
                    }
                    else if (comps.gameFsm.IsTransitionRequested() && !IsCaseOfTransitionInFailing(comps, gameStateAndParams.gameState) && !IsCaseOfInterruptingTransitionRequest(comps, gameStateAndParams.gameState))
                    {
                        //we cant interrupt a transition
                        Log.Warning(LogGroups.Engine, $"Set GameState to {gameStateAndParams} failed: Currently transitioning. cur {comps.gameFsm.gameStateCur}, next {comps.gameFsm.gameStateTarget}");
                    }
                    else
                    {
                        // Accepting overwrites any pending target. This happens only with no
                        // target pending, or for an Error or ShutDown request that passes one of
                        // the two helper checks.
                        comps.gameFsm.gameStateTarget = gameStateAndParams;
                        Log.Info(LogGroups.Engine, $"Set desired GameState. cur {comps.gameFsm.gameStateCur}, next {comps.gameFsm.gameStateTarget}");
                    }

                    // Every set-state event is marked handled whatever the outcome, so a rejected
                    // request is dropped rather than retried next frame.
                    evt.SetHandledBy(SystemId.ClientGameStateFsm);
                }
            }

            if (comps.gameFsm.IsTransitionRequested())
            {
                // A target equal to the current state would leave nothing to transition to; the
                // duplicate check above keeps this from being accepted.
                Log.Assert(LogGroups.Engine, comps.gameFsm.gameStateCur != comps.gameFsm.gameStateTarget);

                // From a main state there is no direct step: a full-screen loading task is queued,
                // and its action later moves the machine into the transition-out.
                if (!comps.gameFsm.gameStateCur.gameState.IsTransition())
                {
                    // The flag stops a second loading task from being queued on later frames while
                    // the first is pending. A pending world change holds the transition back,
                    // except when the target is ShutDown or Error.
                    if (!comps.gameFsm.isWaitingForFadeOut && (!comps.scheduling.IsWaitingForWorldChange() || comps.gameFsm.gameStateTarget.gameState == GameState.ShutDown || comps.gameFsm.gameStateTarget.gameState == GameState.Error))
                    {
                        comps.gameFsm.isWaitingForFadeOut = true;

                        // Captured so that the loading task's action only queues work; the state
                        // change itself runs inside Update's InvokeAll, using the components of
                        // that call.
                        var deferredCallbacks = comps.gameFsm.DeferredCallbacks;

                        comps.screens.LoadingQueue.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, LoadingScreen.Tags.GameStateTransition, () =>
                        {
                            deferredCallbacks.AddCallback((h) =>
                            {
                                h.gameFsm.isWaitingForFadeOut = false;

                                // Reads the current state when the callback runs, not when it was
                                // queued. Clearing the flag lets a later request start another
                                // fade.
                                SetNewGameSate(h, new GameStateAndParams(h.gameFsm.gameStateCur.gameState.GetTransitionOut(), h.gameFsm.gameStateCur.gameStateParams));
                            });
                        }));
                    }
                }
                else if (IsCaseOfTransitionInFailing(comps, comps.gameFsm.gameStateTarget.gameState))
                {
                    // A transition to a important state (see IsCaseOfTransitionInFailing) is requested while we are in the middle of a transition
                    // fast forward the current transition to out
                    SetNewGameSate(comps, new GameStateAndParams(comps.gameFsm.gameStateCur.gameState.GetMainState().GetTransitionOut(), comps.gameFsm.gameStateCur.gameStateParams));
                }
                else if (!comps.gameFsm.IsProlongingTransition())
                {
                    // Once no prolonging wait remains, a transition-out steps to the target's
                    // transition-in and takes the target's params with it.
                    if (comps.gameFsm.gameStateCur.gameState.IsTransitionOut())
                    {
                        SetNewGameSate(comps, new GameStateAndParams(comps.gameFsm.gameStateTarget.gameState.GetTransitionIn(), comps.gameFsm.gameStateTarget.gameStateParams));
                    }
                    else
                    {
                        // The target can change mid-transition only through the Error/ShutDown
                        // path, which moves at once to a transition-out. So any transition-in
                        // reached here belongs to the target.
                        Log.Assert(LogGroups.Engine, comps.gameFsm.gameStateCur.gameState.IsTransitionIn() && comps.gameFsm.gameStateCur.gameState.GetMainState() == comps.gameFsm.gameStateTarget.gameState);

                        // The target is cleared only after this call, because SetNewGameSate reads
                        // it to compute didTransitionInFail and prints it in its log line.
                        SetNewGameSate(comps, comps.gameFsm.gameStateTarget);
                        comps.gameFsm.gameStateTarget = GameStateAndParams.None;
                    }
                }
            }
            // Runs every frame, whether or not a transition is pending, so a callback queued by
            // the loading task takes effect on the next Update.
            comps.gameFsm.DeferredCallbacks.InvokeAll(comps);

            StateMachineUtil.HandleEvents(comps.fsmComps);

            // sync state machine state with game state
            // level of state machine depth equals level of chosen state type enum/chunk

            GameState mainCurrentGameState = comps.gameFsm.GetGameState();

            // First check Level 0, main-levels using GameState
            string oldMainState = comps.FsmComps.stateMachineState.GetStateAtDepth(0);
            // Depth 0 follows the current game state as GetGameState returns it, transition states
            // included.
            string newMainState = StateMachineDef.GetEnumStateId<GameState>(mainCurrentGameState);
            if (oldMainState != newMainState)
            {
                // Only a change is pushed to the state machine, so the same state is not
                // re-entered every frame.
                StateMachineUtil.TransitionToState(newMainState, comps.fsmComps);
            }

            // now sub-levels inside main levels
            if (mainCurrentGameState == GameState.World)
            {
                //special case, several states possible

                Ares.EntityHandle entityHandleLocalPlayer = comps.network.LocalEntityHandle;
                // Without a valid local entity known to the unit combat DB, the deeper levels are
                // left as they are.
                if (entityHandleLocalPlayer.IsInvalid || comps.unitCombatDbRo == null || !comps.unitCombatDbRo.GetHasEntity(comps.network.LocalEntityHandle))
                    return;

                // The local player unit (may) decides which ClientGameStateFsmDef.RunState is running here
                Ares.CombatState.IReadonly combatState = null;
                // Either combat DB can be null, because Components.Init fills them through
                // null-conditional chains. Both must exist, and the local unit's combat zone must
                // have a combat state.
                if (comps.combatZoneDbRo != null && comps.unitCombatDbRo != null &&  comps.combatZoneDbRo.TryGetCombatStateRo(comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.network.LocalEntityHandle), out Ares.CombatState.IReadonly combatStateTemp))
                {
                    combatState = combatStateTemp;
                }
                // Example: a local unit whose zone has a combat state gives Combat; a missing DB
                // or no combat state gives Explore.
                ClientGameStateFsmDef.RunState runStateOfLocalPlayer = combatState == null ? ClientGameStateFsmDef.RunState.Explore : ClientGameStateFsmDef.RunState.Combat;

                string oldRunState = comps.FsmComps.stateMachineState.GetStateAtDepth(1);
                string newRunState = StateMachineDef.GetEnumStateId(runStateOfLocalPlayer);
                if (oldRunState != newRunState)
                {
                    StateMachineUtil.TransitionToState(newRunState, comps.fsmComps);
                }

                // Depth 2 follows the combat's current turn phase, and only while the run state is
                // Combat.
                if (runStateOfLocalPlayer == ClientGameStateFsmDef.RunState.Combat && combatState != null)
                {
                    Ares.TurnPhase turnPhase = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();

                    string oldTurnState = comps.FsmComps.stateMachineState.GetStateAtDepth(2);
                    string newTurnState = StateMachineDef.GetEnumStateId(turnPhase);
                    if (oldTurnState != newTurnState)
                    {
                        StateMachineUtil.TransitionToState(newTurnState, comps.fsmComps);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the target is Error or ShutDown and the current state is a
        /// transition-in that may be cut short. Example: from World's transition-in, Error gives
        /// true. From Error's transition-in, Error gives false but ShutDown gives true. From
        /// ShutDown's transition-in, both give false.
        /// </summary>
        private bool IsCaseOfTransitionInFailing(Components comps, GameState gameStateTarget)
        {
            switch (gameStateTarget)
            {
                case GameState.Error:
                case GameState.ShutDown:
                    //this only returns true when we are able to fast forward the current transition to allow the transition to Error or ShutDown.
                    if (!comps.gameFsm.gameStateCur.gameState.IsTransitionIn())
                        return false;
                    if (comps.gameFsm.gameStateCur.gameState.GetMainState() == GameState.Error && gameStateTarget != GameState.ShutDown)
                        return false;
                    if (comps.gameFsm.gameStateCur.gameState.GetMainState() == GameState.ShutDown)
                        return false;
                    return true;
            }
            return false;
        }
        /// <summary>
        /// This checks for an edge case transition interrupt: we are stuck in Error or ShutDown and cannot transition into another transition state.
        /// </summary>
        private bool IsCaseOfInterruptingTransitionRequest(Components comps, GameState gameStateTarget)
        {
            // This function handles a few edge states -- use IsCaseOfTransitionInFailing first to verify you've reached one

            // No target state -- nothing to fail here
            if (comps.gameFsm.IsTransitionRequested() == false)
            {
                return false;
            }

            // Already inside a transition: that case is covered by IsCaseOfTransitionInFailing
            if (comps.gameFsm.gameStateCur.gameState.IsTransition())
            {
                return false;
            }
            
            // Uses the same Error/ShutDown rules as IsCaseOfTransitionInFailing, but for a current
            // state that is not a transition while a target is pending, for instance while waiting
            // for the fade-out. In that case the pending target may be replaced.
            switch (gameStateTarget)
            {
                case GameState.Error:
                case GameState.ShutDown:
                    if (comps.gameFsm.gameStateCur.gameState.GetMainState() == GameState.Error && gameStateTarget != GameState.ShutDown)
                        return false;
                    if (comps.gameFsm.gameStateCur.gameState.GetMainState() == GameState.ShutDown)
                        return false;
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Callers pass the next step in the chain; this method does not check the order of steps
        /// itself.
        /// </summary>
        private void SetNewGameSate(Components comps, GameStateAndParams gameStateNew)
        {
            var gameStateOld = comps.gameFsm.gameStateCur;

            // Evaluated before the current state is overwritten, against the old state and the
            // target that is still set. After the change, the new transition-out would no longer
            // count as a transition-in.
            comps.gameFsm.didTransitionInFail = IsCaseOfTransitionInFailing(comps, comps.gameFsm.gameStateTarget.gameState);

            // When the old state was a transition-in being cut short, the new state must be a
            // transition-out.
            Log.Assert(LogGroups.Engine, !comps.gameFsm.didTransitionInFail || gameStateNew.gameState.IsTransitionOut());

            comps.gameFsm.gameStateCur = gameStateNew;

            // Prolonging waits belong to the state being left, so they are cleared on every
            // change.
            comps.gameFsm.prolongingGameStateTransition.Clear(comps.CompsWait);

            if (comps.gameFsm.gameStateCur.gameState.IsTransition())
            {
                // Each transition state adds a loading-screen wait, tagged the same way as the
                // loading task queued in Update.
                comps.screens.LoadingWaits.AddWait(new WaitForGameStateDone(comps.gameFsm.gameStateCur.gameState, LoadingScreen.Tags.GameStateTransition));
            }

            Log.Info(LogGroups.Engine, $"New Game State: *** {comps.gameFsm.gameStateCur} ***, from: {gameStateOld},  target: {comps.gameFsm.gameStateTarget}", LogOptions.Summary);
        }

        /// <summary>
        /// Holds the references Update needs. The combat DBs may be null, and the two pooled
        /// component sets must be returned through Deinit.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public NetworkSystem.State.IReadonly network;
            public LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDbRo = null;
            public LansaLix.Ares.CombatZoneDB.IReadonly combatZoneDbRo = null;

            public EventOrchestrationSystem.State.IScheduleRequest scheduling;

            public GameFsmSystem.State gameFsm;

            public StateMachineUtil.Components fsmComps;
            public StateMachineUtil.Components FsmComps => fsmComps;

            public EventSystemState events;

            public LoadingWaitList.Components compsWait;

            public LoadingWaitList.Components CompsWait => compsWait;

            public ScreenSystem.State screens;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                // setup references to state here
                network = appState.GetNetworkRo();
                // Null when the world client or its predicted world state is missing; Update
                // checks for null before any use.
                combatZoneDbRo = appState.GetWorldClientRo()?.GetPredictedWorldStateRo()?.GetCombatZoneDBRo();
                unitCombatDbRo = appState.GetWorldClientRo()?.GetPredictedWorldStateRo()?.GetUnitCombatDBRo();
                scheduling = appState.GetEventOrchestrationScheduleRequest();
                gameFsm = appState.GameFsm;
                // Taken from a pool together with compsWait and bound to the shared game-state
                // machine, event system and time. Both are handed back in Deinit.
                fsmComps = GenericPools.Get<StateMachineUtil.Components>()
                    .Init(appState.GameFsm.gameStateFsm, appState.EventSystemState, appState.Time);
                events = appState.EventSystemState;
                compsWait = ComponentsUtil.GetCompsFromPool<LoadingWaitList.Components>(appState);
                screens = appState.Screens;
            }

            public override void Deinit()
            {
                // remove references to state here
                ComponentsUtil.ReleaseCompsToPool(ref fsmComps);
                ComponentsUtil.ReleaseCompsToPool(ref compsWait);
                // Both DB references are reset to null here; the other references are left in
                // place.
                combatZoneDbRo = null;
                unitCombatDbRo = null;
            }
        }

        /// <summary>
        /// Game-state data shared by this system's methods; other code reads it through IReadonly.
        /// </summary>
        public class State : State.IReadonly
        {
            /// <summary>
            /// Declared apart from the serialized fields below. It holds callbacks queued by
            /// loading-task actions until Update's InvokeAll runs them with the components.
            /// </summary>
            public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();

            // - are system states with default values instead of constructors to ensure stable order
            // - only variables that should be serialized in the state go here

            public StateMachineState gameStateFsm =
                new StateMachineState(ClientGameStateFsmDef.stateMachineDef, SystemId.ClientGameStateFsm);

            /// <summary>
            /// Starts in Init with no target, which is why Update's Init check picks MainMenu as
            /// the first target.
            /// </summary>
            public GameStateAndParams gameStateCur = GameStateAndParams.Init;
            public GameStateAndParams gameStateTarget = GameStateAndParams.None;
            public GameStateAndParams gameStateLastEnterHandled = GameStateAndParams.Init;

            public LoadingWaitList
                prolongingGameStateTransition = new LoadingWaitList("ProlongingGameStateTransition");

            /// <summary>
            /// Set when the fade-out loading task is queued and cleared in its deferred callback.
            /// While set, no new task is queued.
            /// </summary>
            public bool isWaitingForFadeOut = false;
            /// <summary>
            /// Holds the result computed by the most recent SetNewGameSate call.
            /// </summary>
            public bool didTransitionInFail = false;

            public StateMachineState.IReadonly GetGameStateFsmRo()
            {
                return gameStateFsm;
            }

            // call this to be sure to have the game state
            public GameState GetGameState()
            {
                return gameStateCur.gameState;
            }

            /// <summary>
            /// False in a main state even if the wait list still has entries; only transition
            /// states can be prolonged.
            /// </summary>
            public bool IsProlongingTransition()
            {
                //this function just tells us if we're waiting for something to finish
                return gameStateCur.gameState.IsTransition() &&
                       !prolongingGameStateTransition.IsEmpty();
            }

            public GameStateAndParams GetGameStateCur()
            {
                return gameStateCur;
            }

            public GameStateAndParams GetGameStateTarget()
            {
                return gameStateTarget;
            }

            public LoadingWaitList.IReadonly GetProlongingGameStateTransitionRo()
            {
                return prolongingGameStateTransition;
            }

            /// <summary>
            /// A target of None is the only marker for "no transition pending"; requests can never
            /// set None, because Update rejects it.
            /// </summary>
            public bool IsTransitionRequested()
            {
                return gameStateTarget.gameState != GameState.None;
            }

            public interface IReadonly
            {
                StateMachineState.IReadonly GetGameStateFsmRo();
                GameState GetGameState();
                GameStateAndParams GetGameStateCur();
                GameStateAndParams GetGameStateTarget();
                LoadingWaitList.IReadonly GetProlongingGameStateTransitionRo();
                bool IsTransitionRequested();
            }
        }
    }
}
