/*
 * Turns Unity input callbacks, held-button polling and virtual UI action events into a per-frame
 * list of pooled InputSignal objects. Game and UI code read that list with HasInput or take from
 * it with ConsumeInput. Device callbacks fire during UpdateUnityInputSystem and queue signals
 * through AddInputSignal, which also switches between gamepad and mouse-keyboard schemas. Update
 * then releases last frame's signals, adds held polled actions and UI events, moves the queue into
 * the readable list, and strips signals for cutscenes, remapping, disabled movement, lost focus or
 * disabled input. OnEnterState_MainMenu must run before any signal is accepted, because it sets
 * InputSchemaInitialized.
 */
using System.Collections.Generic;
using LansaLix.ReplaySystem;
using UnityEngine;
using FixedPointy;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using SwitchProController = UnityEngine.InputSystem.Switch.SwitchProControllerHID;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.LowLevel;
using System.Threading.Tasks;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using VisualEffectsSystem = LansaLix.VisualEffectsSystem;

namespace LansaLix
{
    /// <summary>
    /// ECS system around one shared State. Update rebuilds the frame's signals and reports schema
    /// changes to events and the world. Initialize subscribes it to its events, and Deinitialize
    /// undoes that.
    /// </summary>
    public sealed class InputSystem : EcsSystem<InputSystem.Components>
    {

        /// <summary>
        /// References taken once from the application state. Update and the event handlers reach
        /// input state, events, preferences, platform and screens through these fields.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public CharacterClassDB.IReadonly characterClassDbRo;
            /// <summary>
            /// Starts as the invalid handle until Init copies the local player's handle. Update
            /// sends schema world commands and looks up a lightbar colour only while this handle is
            /// valid.
            /// </summary>
            public EntityHandle playerEntityHandle = EntityHandle.InvalidEntity;
            public AssetLibrary assetLibrary;
            public State input;
            public EventSystemState events;
            public PreferencesSystem.State prefs;
            public WorldClient worldClient;
            public CreateUnityEntitiesSystem.State.IReadonly entitiesRo;
            public IPlatformSystemStateReadonly platform;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public AppViewersDB viewers;
            public ScreenSystem.State screens;
 
            /// <summary>
            /// Copies each reference out of the application state. The character class table is
            /// read from the client's read-only world state, not from the application state
            /// directly.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState) 
            {
                var ws = appState.WorldClient.GetWorldStateRo();
                this.playerEntityHandle = appState.Network.LocalEntityHandleInWorld;
                this.characterClassDbRo = ws.GetCharacterClassDBRo();
                this.assetLibrary = appState.AssetLibrary;
                this.worldClient = appState.WorldClient;
                this.prefs = appState.Preferences;
                this.input = appState.Input;
                this.events = appState.EventSystemState;
                this.entitiesRo = appState.UnityEntities;
                this.platform = appState.Platform;
                this.viewers = appState.AppViewersDB;
                this.vfxRequest = appState.GetVisualEffectsStateRequest();
                screens = appState.Screens;
            }

            /// <summary>
            /// Only the character class table reference is dropped; the other fields keep their
            /// references after Deinit.
            /// </summary>
            public override void Deinit()
            {
                this.characterClassDbRo = null;
            }
        }

        /// <summary>
        /// Gamepad family in use. TryUpdateGamepadType sets it, and SetKeyboardSchema resets it to
        /// Unknown. SwitchPro also changes how face-button names map to actions.
        /// </summary>
        public enum GamepadType : int
        {
            Unknown,
            SteamDeck,
            Xbox,
            Dualshock,
            SwitchPro
        }

        /// <summary>
        /// Input state shared by this system and its readers: the action asset, the signal lists
        /// for this frame and the next, device schema, polled-action timing and remapping flags.
        /// Code holding only IReadonly or IGameUIAccess sees a subset of it.
        /// </summary>
        public sealed class State : InputSystem.State.IReadonly, InputSystem.State.IGameUIAccess
        {
            /// <summary>
            /// Query-only view. HasInput checks the current frame's signals without removing them,
            /// so several readers can see the same input.
            /// </summary>
            public interface IReadonly : IGetKeybindingDesc
            {
                Vector3 MousePos { get; }

                bool HasInput(System.Guid inputActionGuid);
                bool HasInput(InputAction inputAction);
                bool HasInput(GameInputName inputName);

                GameInputs GameInputsRo { get; }

                GameInputName InputActionToEnum(InputAction action);

                IReadOnlyList<KeybindEntry> RemappableInputs { get; }

                bool IsInputEnabled { get; }
            }

            /// <summary>
            /// Enough to describe a binding on screen: whether a gamepad is used, which family, and
            /// the action behind a game input with the Switch Pro swap applied.
            /// </summary>
            public interface IGetKeybindingDesc
            {
                bool IsUsingGamepad { get; }
                GamepadType CurrentGamepadType { get; }
                InputAction GameInputEnumToAction(GameInputName gameInput);
            }

            /// <summary>
            /// UI-facing view that adds device mode, mouse highlight tracking and EventSystem
            /// selection helpers.
            /// </summary>
            public interface IGameUIAccess : IGetKeybindingDesc
            {
                InputDeviceType CurrentInputDeviceMode { get; }
                IGameUIComponent curHighlightedByMouse { get; set; }
                bool currentInputModeUsesNavigation { get; }

                bool IsGameUIComponentSelected(IGameUIComponent gameUI);
                bool SelectGameUIComponent(IGameUIComponent gameUI, bool allowClearingSelection = true, bool reselect = false);
                void ReselectSelectedUI();

                void DeselectedEventSystemGameObject();
            }

            /// <summary>
            /// The actions read as held: movement, aiming, the held clicks and the combat details
            /// key, and the hold-to-press inputs. Each gives a signal on every held frame and one
            /// on release; every other action gives one signal a press, when performed.
            /// </summary>
            private static readonly GameInputName[] PolledInputNames =
            {
                GameInputName.MoveInDir,
                GameInputName.RightStickGeneric,
                GameInputName.LeftStickGeneric,
                GameInputName.WorldClickHeld,
                GameInputName.CancelTargetingHeld,
                GameInputName.CameraDragHeld,
                GameInputName.DisplayFullInfo,
                GameInputName.XGeneric,
                GameInputName.YGeneric,
                GameInputName.SkipCutscene,
            };

            /// <summary>
            /// Builds the input actions and everything looked up from them: the enum lookups, the
            /// remappable rows and the polled actions. The trace records or replays this frame's
            /// input events.
            /// </summary>
            public State()
            {
                // The dictionaries must exist before CreateEnumLookups fills them. The lookups
                // must be filled before the remappable rows and polled actions are built from
                // them.
                gameInputs = new GameInputs();
                _enumToActionDict = new Dictionary<GameInputName, InputAction>();
                _actionToEnumDict = new Dictionary<InputAction, GameInputName>();
                CreateEnumLookups();
                RemappableInputs = CreateListOfRemappableInputs();

                List<PolledAction> polled = new List<PolledAction>();
                foreach (GameInputName inputName in PolledInputNames)
                {
                    // The dictionary indexer throws if a polled name has no action in the asset,
                    // so every name in PolledInputNames must exist there.
                    InputAction action = _enumToActionDict[inputName];
                    // An action whose expected control type is Vector2 is read as Vector2. All
                    // others, buttons included, are read as float.
                    polled.Add(new PolledAction(action, action.expectedControlType == nameof(Vector2) ? typeof(Vector2) : typeof(float)));
                }
                polledActions = polled;

                inputSignals = new List<InputSignal>();
                inputSignalsForNextFrame = new List<InputSignal>();
                CurrentInputDevices = new HashSet<InputDevice>();
                eventHandlers = new LansaLix.EcsEventSystem.EventHandlers<InputSystem.Components>(SystemId.InputSystem, true, LogGroups.Inputs, nameof(InputSystem));
                DeferredCallbacks = new DeferredCallbacks<InputSystem.Components>();

                // The trace and its replay controller are built from one event buffer.
                // UpdateUnityInputSystem clears, records into and replays from that same buffer.
                InputEventTrace inputEventTrace = new InputEventTrace();
                trace = new InputEventTraceWrapper(inputEventTrace, inputEventTrace.Replay());

                // Handlers are attached before the actions are enabled, so callbacks from the
                // first update after enabling reach them.
                RegisterActionHandlers();
                gameInputs.Enable();
            }

            /// <summary>
            /// Forces mouse-keyboard mode and raises the change flag, so the next Update sends the
            /// schema event and shows the cursor.
            /// </summary>
            public void ManuallyChangeToKeyboardSchema()
            {
                SetKeyboardSchema();
            }

            /// <summary>
            /// Map each GameInputName to its asset action and back. Only CreateEnumLookups writes
            /// them, once, in the constructor.
            /// </summary>
            private Dictionary<GameInputName, InputAction> _enumToActionDict;
            private Dictionary<InputAction, GameInputName> _actionToEnumDict;

            public GameInputs gameInputs;
            /// <summary>
            /// One entry for each name in PolledInputNames, in that order. Started callbacks update
            /// its timing, and so does Update on each held frame.
            /// </summary>
            public IReadOnlyList<PolledAction> polledActions;
            /// <summary>
            /// Signals visible to HasInput and ConsumeInput this frame. Each one comes from the
            /// pool and goes back to it when removed.
            /// </summary>
            public List<InputSignal> inputSignals;
            /// <summary>
            /// Signals queued by callbacks and by Update since the last frame. Update appends them
            /// to inputSignals and then clears this list.
            /// </summary>
            public List<InputSignal> inputSignalsForNextFrame;
            /// <summary>
            /// Set by SetGamepadSchema and SetKeyboardSchema. Update clears it after raising
            /// EventOnInputSchemaChanged and sending the world command.
            /// </summary>
            public bool CurrentInputDeviceModeDidChange {get;set;}

            /// <summary>
            /// While IsInSkippableCutscene is true, AddInputSignal drops every signal whose name is
            /// not in this set.
            /// </summary>
            private readonly HashSet<GameInputName> allowedInputDuringCutscene = new()
            {
                GameInputName.BGeneric,
                GameInputName.EscapeScreen,
                GameInputName.SkipCutscene
            };

            /// <summary>
            /// While AppHasFocus is false, Update clears every signal. ShouldRegainFocus is set
            /// when focus returns, and AppHasFocus comes back only once a qualifying signal
            /// arrives.
            /// </summary>
            public bool AppHasFocus { get; set; } = false;
            public bool ShouldRegainFocus { get; set; } = false;
            
            /// <summary>
            /// Written back into the Unity input settings on Deinitialize when it is not null.
            /// </summary>
            private InputSettings originalInputSettings;

            /// <summary>
            /// Rows built once in the constructor. CanBeRebound and RemoveRemappableInputSignals
            /// scan them.
            /// </summary>
            public IReadOnlyList<KeybindEntry> RemappableInputs { get; }

            /// <summary>
            /// Set on every Update, and true only after the schema has been initialized. When true,
            /// TryUpdateGamepadType reports SteamDeck for any device it sees.
            /// </summary>
            public bool IsRunningOnSteamDeck { get; set; }

            /// <summary>
            /// Set each Update from the playing cinematic or from the credits screen. It limits
            /// signals to allowedInputDuringCutscene and makes a SkipCutscene press valid.
            /// </summary>
            public bool IsInSkippableCutscene { get; set; } = false;

            /// <summary>
            /// Mouse position stored at the end of Update. CheckForMouseMovementForSchemaChange
            /// compares the next frame's position with it.
            /// </summary>
            public Vector3 MousePos { get; set; }

            /// <summary>
            /// False until OnEnterState_MainMenu picks a schema; until then AddInputSignal drops
            /// every signal.
            /// </summary>
            public bool InputSchemaInitialized { get; set; } = false;
            /// <summary>
            /// Set once the schema has been sent to the world for the current player. Entering the
            /// main menu or a world transition resets it, so the schema is sent again.
            /// </summary>
            public bool HasEverNotifiedSchema = false;
            public InputDeviceType CurrentInputDeviceMode { get; set; }

            public HashSet<InputDevice> CurrentInputDevices { get; set; }

            //Kind of "current" in terms of "what is being used now"
            public GamepadType CurrentGamepadType { get; set; }

            public bool IsUsingGamepad => CurrentInputDeviceMode == InputDeviceType.Gamepad;
            /// <summary>
            /// Each family check also requires gamepad mode, so a stale gamepad type does not count
            /// while mouse and keyboard are in use.
            /// </summary>
            public bool IsUsingSwitchPro => IsUsingGamepad && CurrentGamepadType == GamepadType.SwitchPro;
            public bool IsUsingSteamDeck => IsUsingGamepad && CurrentGamepadType == GamepadType.SteamDeck;
            public bool IsUsingDualShock => IsUsingGamepad && CurrentGamepadType == GamepadType.Dualshock;
            public bool IsUsingXbox => IsUsingGamepad && CurrentGamepadType == GamepadType.Xbox;

            public IGameUIComponent curHighlightedByMouse { get; set; }
            /// <summary>
            /// Gamepad mode is the only mode that uses directional UI navigation.
            /// </summary>
            public bool currentInputModeUsesNavigation => CurrentInputDeviceMode == InputDeviceType.Gamepad;

            public LansaLix.EcsEventSystem.EventHandlers<InputSystem.Components> eventHandlers;

            /// <summary>
            /// Holds the event trace and its replay controller. UpdateUnityInputSystem clears its
            /// events at the start of each call.
            /// </summary>
            public InputEventTraceWrapper trace { get; }
            /// <summary>
            /// True only during the live Unity input update made while a client replay is playing.
            /// </summary>
            public bool isOutsideInputDuringPlayback {get; set;}

            public enum KeyRemappingState
            {
                NotRemapping,
                Remapping,
                DoneRemapping
            }
            
            /// <summary>
            /// Remapping strips remappable signals every frame. DoneRemapping makes the next Update
            /// clear all signals once and return to NotRemapping.
            /// </summary>
            public KeyRemappingState RemappingState { get; set; }

            /// <summary>
            /// When movement is disabled or debouncing, Update zeroes the axis of MoveInDir signals
            /// instead of removing them.
            /// </summary>
            public bool IsPlayerMovementEnabled { get; set; } = true;
            /// <summary>
            /// Debouncing lasts until the first frame in which no MoveInDir signal is present at
            /// all.
            /// </summary>
            public bool IsDebouncingPlayerMovement { get; set; } = false;
            /// <summary>
            /// When false, Update removes every signal at the end of the frame.
            /// EventRequestInputEnabled sets it, and a world transition sets it back to true.
            /// </summary>
            public bool IsInputEnabled { get; set; } = true;

            /// <summary>
            /// One-shot movement direction. Update turns it into a MoveInDir signal on the next
            /// frame and then sets it back to null whether it was used or not.
            /// </summary>
            public System.Nullable<Vector2> CheatMoveDir { get; set; } = null;

            /// <summary>
            /// Timing for one held action. It keeps the start time from the started callback and
            /// the times of recent checks, so held and release signals can carry how long the input
            /// has been down.
            /// </summary>
            public sealed class PolledAction
            {
                public readonly InputAction action;
                public readonly System.Type valueType;
                /// <summary>
                /// False when ValidateInitialPress rejected the press that began the hold. Held and
                /// release signals are then skipped until the next press sets it again.
                /// </summary>
                public bool InitialPolledPressWasValid { get; set; } = true;

                private double previousCheckedTime = 0.0;
                private double cachedTime = 0.0;
                private double startTime = 0.0;
                public double StartTime => startTime;
                /// <summary>
                /// Seconds since the press began, measured against the frame time at the moment it
                /// is read.
                /// </summary>
                public double Duration => UnityEngine.Time.time - startTime;
                /// <summary>
                /// Time held as of an earlier check, so it lags behind Duration. Example: started
                /// at 10.0 and checked at 10.0, 10.1 and 10.2, the signal built at 10.3 has
                /// Duration 0.3 and PreviousDuration 0.1.
                /// </summary>
                public double PreviousDuration => previousCheckedTime - startTime;
                /// <summary>
                /// The start time stays 0 until the first started callback, so Duration read before
                /// any press equals the current Time.time.
                /// </summary>
                public PolledAction(
                    InputAction action,
                    System.Type valueType = null)
                {
                    this.action = action;
                    this.valueType = valueType;
                    this.startTime = 0.0;
                    InitialPolledPressWasValid = true;
                    cachedTime = UnityEngine.Time.time;
                    previousCheckedTime = UnityEngine.Time.time;
                }

                /// <summary>
                /// Moves the cached check time into previousCheckedTime, then caches now. Update
                /// calls it right after building each held signal.
                /// </summary>
                public void UpdateTime()
                {
                   previousCheckedTime = cachedTime;
                   cachedTime = UnityEngine.Time.time;
                }

                /// <summary>
                /// Both check times are reset to now, so the first signals after a press report a
                /// PreviousDuration of zero.
                /// </summary>
                public void SetStartTime(double setStartTime)
                {
                    startTime = setStartTime;
                    cachedTime = UnityEngine.Time.time;
                    previousCheckedTime = cachedTime;
                }
            }

            /// <summary>
            /// Allows for a call back after all input functionality is finished.
            /// useful for allowing users to remove them selves from the list of timers
            /// while still allowing the timer to run.
            /// </summary>
            public DeferredCallbacks<InputSystem.Components> DeferredCallbacks { get; }

            /// <summary>
            /// Last colour sent to the DualShock lightbar. Update blends it halfway toward the
            /// target on every frame.
            /// </summary>
            public Color DualShockLightBarColor { get; set; }

            /// <summary>
            /// Loaded in Initialize. While it is null, sticks get no deadzone-based held signals
            /// and only IsPressed makes a polled action count as held.
            /// </summary>
            public ClientOnlyPropertiesData ClientOnlyPropertiesData { get; set; }

            /// <summary>
            /// Restores the saved Unity input settings if there are any, and drops any deferred
            /// callbacks still pending.
            /// </summary>
            public void Deinitialize()
            {
                if (originalInputSettings != null)
                {
                    UnityEngine.InputSystem.InputSystem.settings = originalInputSettings;
                }

                this.DeferredCallbacks.Clear();
            }

            public GameInputs GameInputsRo => this.gameInputs;

            /// <summary>
            /// Unsubscribing first leaves exactly one subscription per handler even if this runs
            /// twice, because removing a handler that is not attached does nothing.
            /// </summary>
            private void RegisterActionHandlers()
            {
                UnRegisterActionHandlers();

                // Gameplay actions report every phase here; OnActionTriggered keeps only the
                // performed phase.
                gameInputs.Gameplay.Get().actionTriggered += OnActionTriggered;
                // Only these five UI actions feed OnActionTriggered, and only on performed.
                gameInputs.UI.Submit.performed += OnActionTriggered;
                gameInputs.UI.Cancel.performed += OnActionTriggered;
                gameInputs.UI.Click.performed += OnActionTriggered;
                gameInputs.UI.RightClick.performed += OnActionTriggered;
                gameInputs.UI.Navigate.performed += OnActionTriggered;

                // Every gameplay action gets the start and release handlers. The handlers
                // themselves ignore actions that are not polled.
                foreach (InputAction action in gameInputs.Gameplay.Get().actions)
                {
                    action.started += OnPolledActionStarted;
                    action.canceled += OnPolledActionReleased;
                }
            }

            private void UnRegisterActionHandlers()
            {
                gameInputs.Gameplay.Get().actionTriggered -= OnActionTriggered;
                gameInputs.UI.Submit.performed -= OnActionTriggered;
                gameInputs.UI.Cancel.performed -= OnActionTriggered;
                gameInputs.UI.Click.performed -= OnActionTriggered;
                gameInputs.UI.RightClick.performed -= OnActionTriggered;
                gameInputs.UI.Navigate.performed -= OnActionTriggered;

                foreach (InputAction action in gameInputs.Gameplay.Get().actions)
                {
                    action.started -= OnPolledActionStarted;
                    action.canceled -= OnPolledActionReleased;
                }
            }

            /// <summary>
            /// Looks up each GameInputName by its name in the asset. A missing action is logged,
            /// except for None, and that name is left out of both tables. GameInputEnumToAction
            /// then falls back to InputActionNone.None for it.
            /// </summary>
            private void CreateEnumLookups()
            {
                foreach (var elem in GameInputNameExtensions.valuesCache)
                {
                    InputAction action = gameInputs.asset.FindAction(elem.name, throwIfNotFound: false);
                    if (action != null)
                    {
                        _enumToActionDict[elem.value] = action;
                        _actionToEnumDict[action] = elem.value;
                    }
                    else
                    {
                        if (elem.value != GameInputName.None)
                        {
                            Log.Error(LogGroups.Inputs, $"{nameof(InputSystem)}." + nameof(CreateEnumLookups) + $": No action found for GameInput.{elem.name}");
                        }
                    }
                }
            }

            /// <summary>
            /// Turns each configured rebindable row into binding indexes. A binding that cannot be
            /// found is logged and skipped, and a row left with no bindings is dropped.
            /// </summary>
            private IReadOnlyList<KeybindEntry> CreateListOfRemappableInputs()
            {
                List<KeybindEntry> returnedList = new List<KeybindEntry>();

                foreach (var row in RebindableKeys.Entries)
                {
                    List<KeyBindingByIndex> keyBindingByIndexes = new List<KeyBindingByIndex>();
                    foreach (var binding in row.Bindings)
                    {
                        KeyBindingByIndex keyBindingByIndex = CreateKeyBindingByIndex(binding);
                        if (keyBindingByIndex != null)
                        {
                            keyBindingByIndexes.Add(keyBindingByIndex);
                        }
                        else
                        {
                            Log.Error(LogGroups.Inputs, $"{nameof(CreateListOfRemappableInputs)}: Input binding was not found for {binding}");
                        }
                    }

                    if (keyBindingByIndexes.Count > 0)
                    {
                        returnedList.Add(new KeybindEntry(row.NameReplacementText, keyBindingByIndexes));
                    }
                }

                return returnedList;
            }

            /// <summary>
            /// Finds the one non-gamepad binding whose name matches, treating null and empty names
            /// as equal. Returns null if the action or a match is missing. With several matches the
            /// assert fires and the last index wins.
            /// </summary>
            private KeyBindingByIndex CreateKeyBindingByIndex(KeyBindingByName bindingByName)
            {
                int bindingIndex = -1;
                int numFound = 0;

                InputAction inputAction = gameInputs.asset.FindAction(bindingByName.inputName.ToString(), throwIfNotFound: false);
                if (inputAction != null)
                {
                    for (int index = 0; index < inputAction.bindings.Count; index++)
                    {
                        // Only bindings whose group string is exactly Gamepad are skipped; a
                        // binding listed under several groups is still considered.
                        if (inputAction.bindings[index].groups == "Gamepad")
                        {
                            // We only support remapping keyboard bindings right now.
                            continue;
                        }

                        if (inputAction.bindings[index].name == bindingByName.bindingName
                            || (string.IsNullOrEmpty(inputAction.bindings[index].name) && string.IsNullOrEmpty(bindingByName.bindingName)))
                        {
                            bindingIndex = index;
                            ++numFound;
                        }
                    }
                }

                Log.Assert(LogGroups.Inputs, numFound <= 1, $"{nameof(CreateKeyBindingByIndex)}: More than one binding found that matches {bindingByName}");
                if (numFound <= 0)
                {
                    return null;
                }

                return new KeyBindingByIndex(bindingByName.inputName, bindingIndex);
            }

            /// <summary>
            /// Linear scan over every row and every binding in it. RemoveRemappableInputSignals
            /// calls it once for each current signal.
            /// </summary>
            private bool CanBeRebound(GameInputName inputName)
            {
                foreach (KeybindEntry keyBindingRow in RemappableInputs)
                {
                    foreach (KeyBindingByIndex binding in keyBindingRow.Bindings)
                    {
                        if (binding.inputName == inputName)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            private void HackFixForEditorPlayModeDelay()
            {
            }

            /// <summary>
            /// Returns InputActionNone.None when the name has no action. Example: with a Switch Pro
            /// pad in use, asking for AGeneric returns the BGeneric action, and asking for XGeneric
            /// returns the YGeneric action.
            /// </summary>
            public InputAction GameInputEnumToAction(GameInputName inputName)
            {
                if (IsUsingSwitchPro)
                {
                    // Attempt to invert the A/B and X/Y prompts to try to
                    // enforce button prompts following position rather than label.
                    inputName = inputName switch
                    {
                        GameInputName.AGeneric => GameInputName.BGeneric,
                        GameInputName.BGeneric => GameInputName.AGeneric,
                        GameInputName.XGeneric => GameInputName.YGeneric,
                        GameInputName.YGeneric => GameInputName.XGeneric,
                        _ => inputName,
                    };
                }
                return _enumToActionDict.TryGetValue(inputName, out InputAction action) ? action : InputActionNone.None;
            }

            /// <summary>
            /// Reverse of GameInputEnumToAction, with the same Switch Pro swap. An action missing
            /// from the table gives the enum's default value, and no swap is applied to it.
            /// </summary>
            public GameInputName InputActionToEnum(InputAction action)
            {
                GameInputName inputName;
                if (_actionToEnumDict.TryGetValue(action, out inputName) && IsUsingSwitchPro)
                {
                    // Attempt to invert the A/B and X/Y prompts to try to
                    // enforce button prompts following position rather than label.
                    inputName = inputName switch
                    {
                        GameInputName.AGeneric => GameInputName.BGeneric,
                        GameInputName.BGeneric => GameInputName.AGeneric,
                        GameInputName.XGeneric => GameInputName.YGeneric,
                        GameInputName.YGeneric => GameInputName.XGeneric,
                        _ => inputName,
                    };
                }
                return inputName;
            }

            /// <summary>
            /// Linear search over the polled actions; it runs on every action callback.
            /// </summary>
            private bool IsPolled(InputAction inputAction)
            {
                foreach (PolledAction polledAction in polledActions)
                {
                    if (polledAction.action == inputAction)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Turns one-shot presses into signals. Only the performed phase of a non-polled action
            /// is used. The signal carries the mouse position and, for a remappable UI click, the
            /// UI element found under the cursor as its target.
            /// </summary>
            private void OnActionTriggered(InputAction.CallbackContext context)
            {
                if (context.performed && !IsPolled(context.action))
                {
                    // Ignore OnActionTriggered if this is used for mouse click that will be handled as an is pressed
                    if(IsDownClick(context))
                    {
                        // will get picked up by act as isPressed
                    }
                    else
                    {
                        GameInputName inputName = InputActionToEnum(context.action);

                        Vector2 mousePos = InputSystem.GetCurrentMousePos();
                        IGameUIComponent target = null;
                        if (GameInputNameExtensions.IsRemappableUIClick(inputName))
                        {
                            target = RaycastUI.GetGameUIAtScreenPos<GameUIBase>(mousePos, ignoreBlockers: true, inParents: false);
                        }
                        AddInputSignal(InputSignal.GetFromPool().Init(inputName, context.action, context.control, mousePos, context.valueType, target));
                    }
                }
            }

            /// <summary>
            /// Records the press time for a polled action and decides whether this hold may produce
            /// signals. Non-polled actions are ignored.
            /// </summary>
            private void OnPolledActionStarted(InputAction.CallbackContext context)
            {
                if (IsPolled(context.action))
                {
                    foreach (PolledAction polledAction in polledActions)
                    {
                        if (polledAction.action == context.action)
                        {
                            polledAction.SetStartTime(Time.time);
                            ValidateInitialPress(polledAction);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// A SkipCutscene press made outside a skippable cutscene is marked invalid. Holding it
            /// into a cutscene that starts later therefore produces nothing. Any other press is
            /// marked valid.
            /// </summary>
            private void ValidateInitialPress(PolledAction polledAction)
            {
                if (!IsInSkippableCutscene && InputActionToEnum(polledAction.action) == GameInputName.SkipCutscene)
                {
                    polledAction.InitialPolledPressWasValid = false;
                }
                else
                {
                    polledAction.InitialPolledPressWasValid = true;
                }   
            }

            /// <summary>
            /// Queues one Released signal with the full hold duration and the lagging previous
            /// duration, unless the press that began the hold was marked invalid.
            /// </summary>
            private void OnPolledActionReleased(InputAction.CallbackContext context)
            {
                if (IsPolled(context.action))
                {
                    GameInputName inputName = InputActionToEnum(context.action);
                    Vector2 mousePos = InputSystem.GetCurrentMousePos();

                    foreach (PolledAction polledAction in polledActions)
                    {
                        if (polledAction.action == context.action)
                        {
                            if (polledAction.InitialPolledPressWasValid)
                            {
                                AddInputSignal(
                                    InputSignal.GetFromPool().Init(
                                        inputName,
                                        polledAction.action,
                                        polledAction.action.activeControl,
                                        mousePos,
                                        polledAction.valueType,
                                        null,
                                        polledAction.Duration,
                                        polledAction.PreviousDuration,
                                        InputSignal.PolledActionType.Released));
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// True for a UI click action whose value is above 0.5. A value of 1.0 is treated as
            /// the button going down and skipped by OnActionTriggered; a value of 0 becomes an
            /// ordinary signal.
            /// </summary>
            private bool IsDownClick(InputAction.CallbackContext context)
            {
                if(context.action == gameInputs.UI.Click ||
                    context.action == gameInputs.UI.MiddleClick ||
                    context.action == gameInputs.UI.RightClick)
                {
                    float pad = context.ReadValue<float>();
                    if( pad > 0.5f)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Click and Submit both become Submit, or the component's hotkey when it has one, so
            /// gameUI must not be null for these two names. Other names pass through unchanged.
            /// Example: a Click on a component whose hotkey is None resolves to Submit.
            /// </summary>
            public static GameInputName ResolveUIGameInput(GameInputName inputName, IGameUIComponent gameUI)
            {
                if (inputName == GameInputName.Click ||
                    inputName == GameInputName.Submit)
                {
                    // Remap both to "submit" as default when doing input checking later.
                    // This is to allow skipping dialog pages/auto-progresses with space (and allow backwards compatibility for old code).
                    // The hotkey supersedes the default.
                    inputName = GameInputName.Submit;
                    if (gameUI.GetHotkey() != GameInputName.None)
                    {
                        inputName = gameUI.GetHotkey();
                    }
                }
                return inputName;
            }



            /// <summary>
            /// Entry point for every new signal. It drops the signal back to the pool before schema
            /// setup, or during a cutscene when the name is not allowed. It also drops it when its
            /// device switches the schema, so the first press on a newly used device only changes
            /// the schema. Every other signal waits in inputSignalsForNextFrame.
            /// </summary>
            public void AddInputSignal(InputSignal inputSignal)
            {
                if (!InputSchemaInitialized || (IsInSkippableCutscene && !allowedInputDuringCutscene.Contains(inputSignal.InputName)))
                {
                    inputSignal.ReleaseToPool();
                    return;
                }
                // Process Input Device change
                InputDevice inputDevice = inputSignal.InputAction.activeControl?.device;
                // A signal whose action has no active control cannot change the schema and is
                // queued directly.
                if (inputDevice != null)
                {
                    if (TryUpdateDeviceSchema(inputDevice))
                    {
                        inputSignal.ReleaseToPool();
                        return;
                    }
                }
                
                inputSignalsForNextFrame.Add(inputSignal);
            }

            /// <summary>
            /// Sets gamepad mode, raises the change flag for Update, tells navigation a gamepad is
            /// used, and hides the cursor. The gamepad type is left as it was.
            /// </summary>
            public void SetGamepadSchema()
            {
                CurrentInputDeviceMode = InputDeviceType.Gamepad;
                CurrentInputDeviceModeDidChange = true;
                NavigationHelper.SetIsUsingGamepad(true);
                Cursor.visible = false;
            }

            /// <summary>
            /// Resets the gamepad type to Unknown along with the mode, and shows the cursor.
            /// </summary>
            public void SetKeyboardSchema()
            {
                CurrentInputDeviceMode = InputDeviceType.MouseKeyboard;
                CurrentInputDeviceModeDidChange = true;
                CurrentGamepadType = GamepadType.Unknown;
                NavigationHelper.SetIsUsingGamepad(false);
                Cursor.visible = true;
            }

            /// <summary>
            /// Sets the gamepad family from the device and returns true only if the family changed.
            /// On a Steam Deck the answer is always SteamDeck. Otherwise DualShock, XInput and
            /// Switch Pro are checked in that order, and anything else, including a device that is
            /// not a gamepad, is Unknown.
            /// </summary>
            public bool TryUpdateGamepadType(InputDevice device)
            {
                if (IsRunningOnSteamDeck)
                {
                    if (CurrentGamepadType != GamepadType.SteamDeck)
                    {
                        CurrentGamepadType = GamepadType.SteamDeck;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                Gamepad gamepad = device as Gamepad;
                if (gamepad is DualShockGamepad)
                {
                    if (CurrentGamepadType != GamepadType.Dualshock)
                    {
                        CurrentGamepadType = GamepadType.Dualshock;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (gamepad is XInputController)
                {
                    if (CurrentGamepadType != GamepadType.Xbox)
                    {
                        CurrentGamepadType = GamepadType.Xbox;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (gamepad is SwitchProController)
                {
                    if (CurrentGamepadType != GamepadType.SwitchPro)
                    {
                        CurrentGamepadType = GamepadType.SwitchPro;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (CurrentGamepadType != GamepadType.Unknown)
                {
                    CurrentGamepadType = GamepadType.Unknown;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns true when the device switched the schema. A gamepad switches when its family
            /// changes or the mode is not gamepad yet. Any other device switches to mouse-keyboard
            /// only after initialization and only when not already in that mode. Example: in
            /// keyboard mode, a DualShock button switches to gamepad and returns true.
            /// </summary>
            private bool TryUpdateDeviceSchema(InputDevice device)
            {
                if (device is Gamepad)
                {
                    // TryUpdateGamepadType runs first and can change the family even when the mode
                    // is already gamepad.
                    if (TryUpdateGamepadType(device) || CurrentInputDeviceMode != InputDeviceType.Gamepad)
                    {
                        SetGamepadSchema();
                        return true;
                    }
                }
                else if (InputSchemaInitialized && CurrentInputDeviceMode != InputDeviceType.MouseKeyboard)
                {
                    SetKeyboardSchema();
                    return true;
                }
                return false;
            }
            
            
            /// <summary>
            /// Asserts that the signal was in the current list, then returns it to the pool, so the
            /// caller must not use it afterwards.
            /// </summary>
            private void RemoveInputSignal(InputSignal inputSignal)
            {
                bool removed = inputSignals.Remove(inputSignal);
                Log.Assert(LogGroups.Engine, removed, "");
                inputSignal.ReleaseToPool();
            }

            /// <summary>
            /// Releases every current signal to the pool and empties the list. Signals queued for
            /// the next frame are kept.
            /// </summary>
            public void RemoveAllInputSignals()
            {
                foreach (InputSignal inputSignal in inputSignals)
                {
                    inputSignal.ReleaseToPool();
                }
                inputSignals.Clear();
                
            }

            public void RemoveRemappableInputSignals()
            {
                // Walks backwards so that removals do not shift the entries still to be visited.
                for (int index = inputSignals.Count - 1; index >= 0; --index)
                {
                    InputSignal inputSignal = inputSignals[index];
                    if (CanBeRebound(inputSignal.InputName))
                    {
                        RemoveInputSignal(inputSignal);
                    }
                }
            }

            /// <summary>
            /// Keeps MoveInDir signals in the list with their axis cleared, so HasInput for
            /// MoveInDir still returns true.
            /// </summary>
            public void RemovePlayerMovementInputSignals()
            {
                for (int index = inputSignals.Count - 1; index >= 0; --index)
                {
                    InputSignal inputSignal = inputSignals[index];
                    if (inputSignal.InputName == GameInputName.MoveInDir)
                    {
                        inputSignal.ClearAxisValue();
                    }
                }
            }

            /// <summary>
            /// Returns the first current signal whose action id matches. Queued signals are not
            /// searched.
            /// </summary>
            private bool TryGetInputSignal(System.Guid inputGuid, out InputSignal inputSignalFound)
            {
                foreach (InputSignal inputSignal in inputSignals)
                {
                    if (inputSignal.InputAction.id == inputGuid)
                    {
                        inputSignalFound = inputSignal;
                        return true;
                    }
                }
                inputSignalFound = null;
                return false;
            }

            //
            // Has input fns
            //
            public bool HasInput(System.Guid inputActionGuid)
            {
                // All HasInput overloads end here and only look: the signal stays in the list for
                // other readers.
                return TryGetHasInput(inputActionGuid, null);
            }

            public bool HasInput(InputAction inputAction)
            {
                return HasInput(inputAction.id);
            }

            public bool HasInput(GameInputName inputName)
            {
                // Goes through GameInputEnumToAction, so the Switch Pro swap applies to the name
                // asked for.
                return HasInput(GameInputEnumToAction(inputName));
            }

            /// <summary>
            /// When inputSignalResult is not null, the found signal is copied into it; the caller
            /// owns that object.
            /// </summary>
            public bool TryGetHasInput(GameInputName gameInputName, InputSignal inputSignalResult)
            {
                return TryGetHasInput(GameInputEnumToAction(gameInputName), inputSignalResult);
            }

            public bool TryGetWasInputPressedThisFrame(GameInputName gameInputName, InputSignal inputSignalResult)
            {
                // Returns false when inputSignalResult is null, because the pressed-this-frame
                // check reads the copied signal's action.
                return TryGetHasInput(GameInputEnumToAction(gameInputName), inputSignalResult) &&
                       inputSignalResult != null &&
                       inputSignalResult.InputAction.WasPressedThisFrame();
            }

            public bool TryGetHasInput(System.Guid inputActionGuid, InputSignal inputSignalResult)
            {
                if (TryGetInputSignal(inputActionGuid, out InputSignal inputSignal))
                {
                    if (inputSignalResult != null)
                    {
                        inputSignal.CopyTo(inputSignalResult);
                    }
                    return true;
                }
                return false;
            }

            public bool TryGetHasInput(InputAction inputAction, InputSignal inputSignalResult)
            {
                return TryGetHasInput((inputAction.id), inputSignalResult);
            }


            //
            // Consume Input fns
            //

            public void ConsumeAllInputs()
            {
                // Same as RemoveAllInputSignals: every current signal is released and nothing is
                // left for later readers this frame.
                RemoveAllInputSignals();
            }

            public bool ConsumeInput(System.Guid inputActionGuid)
            {
                // Every Consume overload ends in TryGetConsumeInputInternal and removes the
                // signal, so a second consumer in the same frame gets false.
                return TryGetConsumeInputInternal(inputActionGuid, null);
            }

            public bool ConsumeInput(InputAction inputAction)
            {
                return ConsumeInput((inputAction.id));
            }

            public bool ConsumeInput(GameInputName inputName)
            {
                return ConsumeInput(GameInputEnumToAction(inputName));
            }

            public bool TryGetConsumeInput(System.Guid inputActionGuid, InputSignal inputSignalResult)
            {
                return TryGetConsumeInputInternal(inputActionGuid, inputSignalResult);
            }

            public bool TryGetConsumeInput(InputAction inputAction, InputSignal inputSignalResult)
            {
                return TryGetConsumeInput(inputAction.id, inputSignalResult);
            }

            public bool TryGetConsumeInput(GameInputName inputName, InputSignal inputSignalResult)
            {
                return TryGetConsumeInput(GameInputEnumToAction(inputName), inputSignalResult);
            }

            private bool TryGetConsumeInputInternal(System.Guid inputActionGuid, InputSignal inputSignalResult)
            {
                // The signal is copied out before removal, because removal releases it to the
                // pool.
                if (TryGetInputSignal(inputActionGuid, out InputSignal inputSignal))
                {
                    if (inputSignalResult != null)
                    {
                        inputSignal.CopyTo(inputSignalResult);
                    }

                    // Needed because same input can be requested and consumed by multiple places and potentially cause duplicate execution of an action.
                    RemoveInputSignalAndRelated(inputSignal);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Searches only the queued signals, so a UI event can merge into a signal that a
            /// device callback raised in the same update.
            /// </summary>
            public InputSignal FindSignalToMerge(GameInputName inputNameFromGameUI)
            {
                // Find first entry that matches that InputName
                foreach (InputSignal alreadyAddedSignal in inputSignalsForNextFrame)
                {
                    if (alreadyAddedSignal.InputName == inputNameFromGameUI)
                    {
                        return alreadyAddedSignal;
                    }
                }

                return null;
            }


            /// <summary>
            /// Removes every current signal that shares its action or its control with the given
            /// one, walking backwards, and removes the given signal last. Example: two signals from
            /// the same key under different actions are both gone after one consume.
            /// </summary>
            private void RemoveInputSignalAndRelated(InputSignal inputSignalRemove)
            {
                for (int index = inputSignals.Count - 1; index >= 0; --index)
                {
                    InputSignal inputSignal = inputSignals[index];
                    if (inputSignalRemove != inputSignal)
                    {
                        if ((inputSignal.InputAction != null && inputSignal.InputAction == inputSignalRemove.InputAction) ||
                            (inputSignal.InputControl != null && inputSignal.InputControl == inputSignalRemove.InputControl))
                        {
                            RemoveInputSignal(inputSignal);
                        }
                    }
                }
                RemoveInputSignal(inputSignalRemove);
            }

            // NOTE: When a gameobject is being removed from heiarchy, selected becomes null, visible becomes false but active is true.
            // Option to have deep search and use parent if it exist? Could this cause problems with contextual buttons?
            public bool IsGameUIComponentSelected(IGameUIComponent gameUI)
            {
                // Compares the EventSystem selection with the component's GameObject. With no
                // EventSystem or no selection, the result is false.
                GameObject currentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;
                if (currentSelectedGameObject != null)
                {
                    return currentSelectedGameObject == gameUI?.Component?.gameObject;
                }
                return false;
            }

            /// <summary>
            /// Returns false when no EventSystem exists, when null is passed with clearing
            /// disallowed, or when the component has no GameObject. Null with clearing allowed
            /// deselects. Selecting the object already selected does nothing unless reselect is
            /// set.
            /// </summary>
            public bool SelectGameUIComponent(IGameUIComponent gameUI, bool allowClearingSelection = true, bool reselect = false)
            {
                EventSystem eventSystemCurrent = EventSystem.current;
                if (eventSystemCurrent == null)
                {
                    return false;
                }
                if(!allowClearingSelection && gameUI == null)
                {
                    return false;
                }

                
                if (gameUI != null)
                {
                    if(gameUI.Component?.gameObject == null)
                    {
                        return false;
                    }
                }
                GameObject gameObject = gameUI != null ? gameUI.Component.gameObject : null;
                if (eventSystemCurrent.currentSelectedGameObject != gameObject)
                {
                    eventSystemCurrent.SetSelectedGameObject(gameObject);
                }
                else
                {
                    if (reselect)
                    {
                        ReselectSelectedUI();
                    }
                }
                return true;
            }

            /// <summary>
            /// Deselecting and then selecting the same object again makes the EventSystem send its
            /// deselect and select events once more.
            /// </summary>
            public void ReselectSelectedUI()
            {
                EventSystem eventSystemCurrent = EventSystem.current;   
                if (eventSystemCurrent != null && eventSystemCurrent.currentSelectedGameObject != null) 
                {
                    GameObject currentSelectedGameObject = eventSystemCurrent.currentSelectedGameObject;
                    eventSystemCurrent.SetSelectedGameObject(null);
                    eventSystemCurrent.SetSelectedGameObject(currentSelectedGameObject);
                }
            }

            public void DeselectedEventSystemGameObject()
            {
                EventSystem eventSystemCurrent = EventSystem.current;
                if (eventSystemCurrent != null)
                {
                    eventSystemCurrent.SetSelectedGameObject(null);
                }
            }

            /// <summary>
            /// Acts only while UpdateUnityInputSystem's playback branch has raised
            /// isOutsideInputDuringPlayback around the live update.
            /// </summary>
            private void OnBeforeEventProcessed(InputEventPtr eventPtr, InputDevice device)
            {
                if (this.isOutsideInputDuringPlayback)
                {
                    // Mark the event as handled so the input system won't process it further.
                    eventPtr.handled = true;
                }
            }

            /// <summary>
            /// From now on, Update zeroes movement signals until a frame with no MoveInDir signal
            /// ends debouncing.
            /// </summary>
            public void DebounceMovementInput()
            {
                IsDebouncingPlayerMovement = true;
            }
        }

        /// <summary>
        /// EventOnVirtualUIAction is subscribed for the system itself and read as unhandled events
        /// in Update. The other events go to handlers that run in HandleEvents.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.events.Subscribe<EventOnVirtualUIAction>(SystemId.InputSystem);
            comps.input.eventHandlers.Subscribe<EventOnPreferencesLoaded>(comps.events, HandleEventOnPreferencesLoaded);
            comps.input.eventHandlers.Subscribe<EventRequestStartInteractiveKeybind>(comps.events, HandleEventRequestStartInteractiveKeybind);
            comps.input.eventHandlers.Subscribe<EventRequestResetKeybinding>(comps.events, HandleEventRequestResetKeybinding);
            comps.input.eventHandlers.Subscribe<EventRequestResetAllKeybindings>(comps.events, HandleEventRequestResetAllKeybindings);
            comps.input.eventHandlers.Subscribe<EventOnActivateFreeCamera>(comps.events, HandleEventOnActivateFreeCamera);
            comps.input.eventHandlers.Subscribe<EventRequestInputEnabled>(comps.events, HandleEventRequestInputEnabled);
            // Supplies GamepadAimDeadzone for the polled stick check in Update.
            comps.input.ClientOnlyPropertiesData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
        }

        /// <summary>
        /// Losing focus drops input at once. Gaining it only flags a regain, which Update completes
        /// on the next qualifying signal.
        /// </summary>
        public void OnApplicationFocus(bool focus, Components comps)
        {
            if (focus)
            {
                comps.input.ShouldRegainFocus = true;
            }
            else
            {
                comps.input.AppHasFocus = false;
            }
        }

        /// <summary>
        /// Unsubscribes every event for this system before resetting the state.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.events.UnsubscribeAll(SystemId.InputSystem);
            comps.input.Deinitialize();
        }

        /// <summary>
        /// Runs once a frame in a fixed order. It sets flags, releases last frame's signals, runs
        /// handlers and deferred callbacks, adds held polled actions, UI events and cheat movement,
        /// and moves the queue into inputSignals. Then it applies the filters, sends the schema
        /// notice and updates mouse and lightbar. The filters must come after the move, or they
        /// would miss this frame's signals.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            if (comps.vfxRequest.TryGetCinematicPlaying(comps.viewers, out IDataViewerCinematicDecoration data))
            {
                // Cinematic types None and LevelStart count as skippable; any other playing
                // cinematic does not. With no cinematic playing, an open credits screen counts.
                comps.input.IsInSkippableCutscene = data.CinematicType == Ares.FxCinematicType.None || data.CinematicType == Ares.FxCinematicType.LevelStart;
            }
            else
            {
                comps.input.IsInSkippableCutscene = comps.screens.IsScreenOpenAndVisible(ScreenName.Credits, out _);
            }
            // Stays false until the schema has been initialized, even on a Steam Deck.
            comps.input.IsRunningOnSteamDeck = comps.input.InputSchemaInitialized && comps.platform.IsRunningOnSteamDeck();

            Vector2 mousePos = GetCurrentMousePos();
            // Last frame's signals are released before the handlers and callbacks run. Signals
            // added from here on go to the next-frame queue and join the list later in this
            // Update.
            comps.input.RemoveAllInputSignals();

            comps.input.eventHandlers.HandleEvents(comps.events, comps, queueEvents: false);

            // Runs the callbacks queued since the last frame, such as the keybinding save after an
            // interactive rebind.
            comps.input.DeferredCallbacks.InvokeAll(comps);

            //
            // Record input
            //
            
            foreach ( InputSystem.State.PolledAction polledAction in comps.input.polledActions)
            {
                bool hasMagnitudeSignal = false;

                // A stick counts as held when its magnitude exceeds the configured deadzone, even
                // if IsPressed is false. Example: with a deadzone of 0.2, a reading of (0.3, 0)
                // gives a held signal.
                if (comps.input.ClientOnlyPropertiesData != null
                    && polledAction.valueType == typeof(UnityEngine.Vector2)
                    && polledAction.action.ReadValue<Vector2>().magnitude > comps.input.ClientOnlyPropertiesData.GamepadAimDeadzone.ToFloat())
                {
                    hasMagnitudeSignal = true;
                }

                if (hasMagnitudeSignal || polledAction.action.IsPressed())
                {
                    // Each valid held frame adds an IsPressed signal with the hold timing, then
                    // advances the check times.
                    if(polledAction.InitialPolledPressWasValid)
                    {
                        comps.input.AddInputSignal(InputSignal.GetFromPool().Init(
                            comps.input.InputActionToEnum(polledAction.action), polledAction.action, polledAction.action.activeControl, mousePos, polledAction.valueType, null,
                            polledAction.Duration, polledAction.PreviousDuration, InputSignal.PolledActionType.IsPressed ));
                        polledAction.UpdateTime();
                    }
                }
            }

            IEventDB eventDB = comps.events.GetEventDB();
            // Each virtual UI action becomes a new signal or is merged into a queued one. It is
            // then marked handled, so it is not read again.
            foreach (Event evt in eventDB.GetUnhandledEventsForSystem(SystemId.InputSystem, comps.events))
            {
                EventOnVirtualUIAction evUIaction = evt as EventOnVirtualUIAction;
                if (evUIaction != null)
                {
                    IGameUIComponent gameUI = evUIaction.GetGameUI();
                    GameInputName gameInputName = evUIaction.GetGameInputName();

                    // The merge lookup uses the raw event name, before Click or Submit is
                    // resolved.
                    InputSignal existingSignalToMerge = comps.input.FindSignalToMerge(gameInputName);
                    gameInputName = InputSystem.State.ResolveUIGameInput(gameInputName, gameUI);
                    InputAction inputAction = comps.input.GameInputEnumToAction(gameInputName);

                    Log.Assert(LogGroups.Inputs, inputAction != InputActionNone.None, evUIaction.GetGameInputName().ToString());

                    if (existingSignalToMerge != null)
                    {
                        // Folds the resolved name, action, component and position into the queued
                        // signal instead of adding a second one.
                        existingSignalToMerge.Merge(gameInputName, inputAction, gameUI, evUIaction.GetPosition());
                    }
                    else
                    {
                        comps.input.AddInputSignal(InputSignal.GetFromPool().Init(gameInputName, inputAction, gameUI, evUIaction.GetPosition(), mousePos, evUIaction.GetWhichButton()));
                    }
                    evt.SetHandledBy(SystemId.InputSystem);
                }
            }
            // Turns the one-shot cheat direction into a MoveInDir signal.
            if(comps.input.CheatMoveDir is Vector2 cheat && !comps.input.HasInput(GameInputName.MoveInDir))
            {
                comps.input.AddInputSignal(InputSignal.GetFromPool().Init(GameInputName.MoveInDir, comps.input.GameInputEnumToAction(GameInputName.MoveInDir), cheat, mousePos));
            }
            comps.input.CheatMoveDir = null;
            // From here on, this frame's signals are visible to HasInput and ConsumeInput, and
            // every filter below acts on them.
            comps.input.inputSignals.AddRange(comps.input.inputSignalsForNextFrame);
            comps.input.inputSignalsForNextFrame.Clear();
            
            // Debouncing ends on the first frame with no MoveInDir signal. Movement therefore
            // counts again only after a frame in which the move input was not held.
            if (comps.input.IsDebouncingPlayerMovement)
            {
                if(!comps.input.HasInput(GameInputName.MoveInDir))
                {
                    comps.input.IsDebouncingPlayerMovement = false;
                }
            }

            // While remapping, remappable signals are stripped so the key pressed for the new
            // binding gives no game input. Once remapping is done, that frame's signals are all
            // cleared and the state returns to idle.
            switch(comps.input.RemappingState)
            {
                case State.KeyRemappingState.Remapping:
                    comps.input.RemoveRemappableInputSignals();
                    break;

                case State.KeyRemappingState.DoneRemapping:
                    comps.input.RemoveAllInputSignals();
                    comps.input.RemappingState = State.KeyRemappingState.NotRemapping;
                    break;
            }

            if (!comps.input.IsPlayerMovementEnabled || comps.input.IsDebouncingPlayerMovement)
            {
                comps.input.RemovePlayerMovementInputSignals();
            }

            // stop gameplay input BUT keep ui input (escape to close app, etc)..
            if (comps.input.ShouldRegainFocus)
            {
                // World clicks and pointer enter do not count. The first other signal restores
                // focus and drops every signal of this frame, itself included. Example: after
                // returning to the window, a world click is dropped, and a key press restores
                // focus but is dropped too.
                foreach (InputSignal inputSignal in comps.input.inputSignals)
                {
                    if(inputSignal.InputName != GameInputName.WorldClickDown &&
                        inputSignal.InputName != GameInputName.WorldClickHeld &&
                        inputSignal.InputName != GameInputName.PointerEnter
                        )
                    {
                        comps.input.AppHasFocus = true;
                        comps.input.ShouldRegainFocus = false;
                        comps.input.RemoveAllInputSignals();
                        break;
                    }
                }
                
            }

            // Runs before MousePos is updated, so it compares this frame's position with last
            // frame's.
            CheckForMouseMovementForSchemaChange(comps, mousePos);
            if(comps.input.CurrentInputDeviceModeDidChange)
            {
                //note this event is needed because it causes the App.UISelectionVFX.RefreshStyle() to be called on Scene Load,
                //so that gamepad players can immediately see the cursor on the selected UI element
                comps.events.AddEvent(EventOnInputSchemaChanged.Create(comps.input.CurrentInputDeviceMode));
                comps.input.CurrentInputDeviceModeDidChange = false;
                Cursor.visible = !comps.input.IsUsingGamepad;
                Log.Info(LogGroups.Gameflow, $"User Device Schema Changed - {comps.input.CurrentInputDeviceMode} - GamepadType: {comps.input.CurrentGamepadType}");
                // The world learns of the change only while the local player handle is valid.
                // Otherwise the send waits for the HasEverNotifiedSchema check below.
                if (comps.playerEntityHandle.IsValid)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandChangeInputSchema(comps.playerEntityHandle, comps.input.IsUsingGamepad));
                }
            }

            // Disabled input or lost focus leaves no signals for readers; the schema has already
            // been updated by this point.
            if(!comps.input.IsInputEnabled || !comps.input.AppHasFocus)
            {
                comps.input.RemoveAllInputSignals();
            }


            comps.input.MousePos = mousePos;
            
            //Track the world lightbar color for DualShock
            DualShockGamepad dualShockGamepad = DualShockGamepad.current;
            if (dualShockGamepad != null)
            {
                Color prevLightBarColor = comps.input.DualShockLightBarColor;
                // White unless the player's character class provides a lightbar colour.
                Color lightBarColor = Color.white;
                if(CharacterClassDBHelper.TryGetCharacterClassData(comps.playerEntityHandle, comps.characterClassDbRo, comps.assetLibrary, out LansaLix.Ares.SharedSOs.CharacterClassData characterClassData))
                {
                    lightBarColor = characterClassData.LightBarColor.ToUnityColor();
                }

                // Lerp - This prevents light bar color being reset to default lightbar color when there is a scene change
                comps.input.DualShockLightBarColor = Color.Lerp(prevLightBarColor, lightBarColor, 0.5f);

                // Halving the gap each frame: going from black toward white, the colour passes
                // grey levels 0.5, 0.75 and 0.875 in three frames.
                dualShockGamepad.SetLightBarColor(comps.input.DualShockLightBarColor);
            }

            // Sends the schema once per main menu or world transition entry, as soon as a valid
            // player exists.
            if (comps.playerEntityHandle.IsValid && !comps.input.HasEverNotifiedSchema)
            {
                comps.worldClient.BufferWorldCommand(new WorldCommandChangeInputSchema(comps.playerEntityHandle, comps.input.IsUsingGamepad));
                comps.input.HasEverNotifiedSchema = true;
            }
        }

        /// <summary>
        /// Only mouse movement while in gamepad mode switches to mouse-keyboard. A stored x of
        /// exactly 0, which GetCurrentMousePos returns when no mouse is valid, is taken as no
        /// reading and never switches.
        /// </summary>
        static void CheckForMouseMovementForSchemaChange(Components comps, Vector2 mousePos)
        {
            if (comps.input.MousePos.x != 0 && comps.input.CurrentInputDeviceMode == InputDeviceType.Gamepad)
            {
                if (!Mathf.Approximately(mousePos.x, comps.input.MousePos.x) ||
                    !Mathf.Approximately(mousePos.y, comps.input.MousePos.y))
                {
                    comps.input.SetKeyboardSchema();
                }
            }
        }

        public override void OnEnterState_WorldTransitionIn(Components comps)
        {
            // Clears the notify flag so the schema is sent again to the player in the new world.
            comps.input.HasEverNotifiedSchema = false;
            // A finished new-run vote turned input off until the run was created: the client now joins it.
            comps.input.IsInputEnabled = true;
        }

        /// <summary>
        /// Picks the starting schema and only then sets InputSchemaInitialized, which
        /// AddInputSignal requires. A Steam Deck means gamepad mode. Otherwise the first added and
        /// enabled gamepad wins, and mouse-keyboard is the fallback.
        /// </summary>
        public override void OnEnterState_MainMenu(Components comps)
        {
            // Starting our app through the main menu on steam deck
            comps.input.MousePos = GetCurrentMousePos();
            comps.input.HasEverNotifiedSchema = false;
            if (comps.platform.IsRunningOnSteamDeck())
            {
                comps.input.SetGamepadSchema();
                comps.input.CurrentGamepadType = GamepadType.SteamDeck;
                comps.input.InputSchemaInitialized = true;
            }
            else
            {
                UnityEngine.InputSystem.InputSystem.FlushDisconnectedDevices();
                foreach (InputDevice device in UnityEngine.InputSystem.InputSystem.devices)
                {
                    // Returns as soon as one gamepad is found, so later devices are not examined.
                    if (device.added && device.enabled && device is Gamepad)
                    {
                        // default to gamepad if one exists at startup
                        comps.input.SetGamepadSchema();
                        comps.input.TryUpdateGamepadType(device);
                        comps.input.InputSchemaInitialized = true;
                        return;
                    }
                }

                comps.input.SetKeyboardSchema();
                comps.input.InputSchemaInitialized = true;
            }
        }
     

        /// <summary>
        /// Runs the Unity input update that fires the action callbacks, and hands the frame's raw
        /// events to the replay system through the trace. Clearing the trace first keeps only this
        /// frame's events in it.
        /// </summary>
        public void UpdateUnityInputSystem(State inputSystemState)
        {
            inputSystemState.trace.trace.ClearEvents();

            // assumption is that this always runs once per outer update frame
            if (!ReplaySystem.ReplayHelper.Replay.IsPlayingClientFull())
            {
                // Live mode: callbacks fire from real devices, then the trace goes to the replay
                // system.
                UnityEngine.InputSystem.InputSystem.Update();
                ReplaySystem.ReplayHelper.Replay.RecPlayInputEvents((inputSystemState.trace));
            }
            else
            {
                // Playback: the live update runs with the flag raised, then the trace is filled
                // for this frame, rewound and replayed. A second update processes the replayed
                // events.
                inputSystemState.isOutsideInputDuringPlayback = true;
                UnityEngine.InputSystem.InputSystem.Update();
                inputSystemState.isOutsideInputDuringPlayback = false;
                ReplaySystem.ReplayHelper.Replay.RecPlayInputEvents(inputSystemState.trace);
                inputSystemState.trace.replayController.Rewind();
                inputSystemState.trace.replayController.PlayAllEvents();
                UnityEngine.InputSystem.InputSystem.Update();

            }
        }

        //
        // Event Subscriptions
        //

        private void HandleEventOnPreferencesLoaded(EventOnPreferencesLoaded ev, bool wasQueued, Components comps)
        {
            // An empty string keeps the asset's default bindings.
            if (!string.IsNullOrEmpty(comps.prefs.KeybindingsJson))
            {
                comps.input.gameInputs.LoadBindingOverridesFromJson(comps.prefs.KeybindingsJson);
            }
        }

        private void HandleEventRequestStartInteractiveKeybind(EventRequestStartInteractiveKeybind ev, bool wasQueued, Components comps)
        {
            // The rebind method is async: the handler returns while the rebind still waits for a
            // key, and RemappingState tells Update when it ends.
            InteractiveRebind(ev.KeybindEntry, comps.input, comps.events);
        }

        private void HandleEventRequestResetKeybinding(EventRequestResetKeybinding ev, bool wasQueued, Components comps)
        {
            // Removes the override at each binding index of this row only, then saves. Other rows
            // keep their overrides.
            foreach (var binding in ev.KeybindEntry.Bindings)
            {
                InputAction action = comps.input.GameInputEnumToAction(binding.inputName);
                action.RemoveBindingOverride(binding.bindingIndex);
            }

            SaveKeybindings(comps);
        }

        private void HandleEventRequestResetAllKeybindings(EventRequestResetAllKeybindings ev, bool wasQueued, Components comps)
        {
            comps.input.gameInputs.RemoveAllBindingOverrides();

            SaveKeybindings(comps);
        }

        private void HandleEventOnActivateFreeCamera(EventOnActivateFreeCamera ev, bool wasQueued, Components comps)
        {
            // Free camera disables player movement and hides the cursor. On mouse and keyboard it
            // also locks the cursor, and turning the camera off unlocks it.
            comps.input.IsPlayerMovementEnabled = !ev.Activate;
            Cursor.visible = !ev.Activate && !comps.input.IsUsingGamepad;

            if (!comps.input.IsUsingGamepad)
            {
                Cursor.lockState = ev.Activate ? CursorLockMode.Locked : CursorLockMode.None;
            }
        }

        private void HandleEventRequestInputEnabled(EventRequestInputEnabled ev, bool wasQueued, Components comps)
        {
            comps.input.IsInputEnabled = ev.Enabled;
        }

        //
        // Keybinding
        //

        private static void SaveKeybindings(Components comps)
        {
            // Stores every current override as JSON in preferences, the same JSON
            // HandleEventOnPreferencesLoaded reads back.
            PreferencesSystemHelper.SetKeybindings(comps.input.gameInputs.SaveBindingOverridesAsJson(), comps.prefs, comps.events);
        }

        /// <summary>
        /// Rebinds one row interactively. A composite binding is rebound part by part, stopping at
        /// the first failure. A single binding that succeeds is copied to the row's other bindings.
        /// Whether it succeeds or not, the state goes to DoneRemapping and the save is deferred to
        /// the next Update.
        /// </summary>
        private static async Task<bool> InteractiveRebind(KeybindEntry keybindEntry, State input, EventSystemState events)
        {
            // The first binding decides the action and index; the row's other bindings change only
            // after a successful single rebind.
            InputAction inputAction = input.GameInputEnumToAction(keybindEntry.FirstBinding.inputName);
            int mainBindingIndex = keybindEntry.FirstBinding.bindingIndex;

            // Only one rebind runs at a time. A request made while Remapping or DoneRemapping
            // returns false and changes nothing.
            if (input.RemappingState != InputSystem.State.KeyRemappingState.NotRemapping)
            {
                return false;
            }

            input.RemappingState = InputSystem.State.KeyRemappingState.Remapping;

            // UI listeners get Begin now and Done at the end, on both success and failure.
            events.AddEvent(EventOnInteractiveKeybindStateChange.Create(EventOnInteractiveKeybindStateChange.StateType.Begin, string.Empty));

            // Performing one rebind at a time because at the end of each .Start(), it will do another Update.
            var bindingIndexes = new List<int>();
            if (inputAction.bindings[mainBindingIndex].isComposite)
            {
                // The parts follow the composite head in the binding list, so the loop stops at
                // the first binding that is not a part. Example: a head at index 3 with four parts
                // rebinds indexes 4 to 7.
                for (var i = mainBindingIndex + 1; i < inputAction.bindings.Count && inputAction.bindings[i].isPartOfComposite; ++i)
                {
                    bindingIndexes.Add(i);
                }
            }
            else
            {
                bindingIndexes.Add(mainBindingIndex);
            }

            var success = false;
            foreach (var bindingIndex in bindingIndexes)
            {
                // Awaiting each part in turn keeps a single rebinding operation active at a time.
                success = await InteractiveRebindOne(inputAction, bindingIndex, events).RecPlayAwait(5000);

                if (!success)
                {
                    break;
                }
            }

            if (success)
            {
                // If this rebind is to modify a static that has Dynamic as up/down/left/right neighbors, update those
                if (bindingIndexes.Count == 1)
                {
                    // Entries after the first get the same binding path at their own indexes; an
                    // entry whose action is missing is skipped.
                    var binding = inputAction.bindings[mainBindingIndex];
                    for (var i = 1; i < keybindEntry.Bindings.Count; ++i)
                    {
                        KeyBindingByIndex keyBinding = keybindEntry.Bindings[i];
                        InputAction linkedAction = input.gameInputs.asset.FindAction(keyBinding.inputName.ToString(), throwIfNotFound: false);
                        if (linkedAction != null)
                        {
                            linkedAction.ApplyBindingOverride(keyBinding.bindingIndex, binding);
                        }
                    }
                }
            }
            
            // Set even on failure, so Update clears that frame's signals and allows the next
            // rebind.
            input.RemappingState = InputSystem.State.KeyRemappingState.DoneRemapping;
            events.AddEvent(EventOnInteractiveKeybindStateChange.Create(EventOnInteractiveKeybindStateChange.StateType.Done, string.Empty));
            // The save runs among the deferred callbacks in Update, where the Components that
            // SaveKeybindings needs are passed in.
            input.DeferredCallbacks.AddCallback((comps) =>
            {
                SaveKeybindings(comps);
            });

            return success;
        }

        /// <summary>
        /// Rebinds one binding index and returns true when it completes, false when it is
        /// cancelled. The action is disabled meanwhile and enabled again only if it was enabled
        /// before.
        /// </summary>
        private static async Task<bool> InteractiveRebindOne(InputAction inputAction, int bindingIndex, EventSystemState events)
        {
            // To avoid accidental input from this action while remapping, disable it first.
            var wasEnabled = inputAction.enabled;
            inputAction.Disable();

            // Completed once, by whichever of OnCancel or OnComplete fires first; TrySetResult
            // ignores any later call.
            var tcs = new TaskCompletionSource<bool>();;

            var rebindOp = inputAction.PerformInteractiveRebinding(bindingIndex);
            rebindOp.OnCancel(
                    operation =>
                    {
                        tcs.TrySetResult(false);
                    });
            rebindOp.OnComplete(
                    operation =>
                    {
                        tcs.TrySetResult(true);
                    });

            // System keys
            rebindOp.WithCancelingThrough("<Keyboard>/escape");
            // Excluded controls are never taken as the new binding, while Escape cancels the
            // operation.
            rebindOp.WithControlsExcluding("<Keyboard>/backquote");
            rebindOp.WithControlsExcluding("<Keyboard>/slash");
            rebindOp.WithControlsExcluding("<Keyboard>/enter");
            rebindOp.WithControlsExcluding("<Keyboard>/anyKey");
            rebindOp.WithControlsExcluding("<Keyboard>/f1");
            rebindOp.WithControlsExcluding("<Keyboard>/f2");
            rebindOp.WithControlsExcluding("<Keyboard>/f3");
            rebindOp.WithControlsExcluding("<Keyboard>/f4");

            // Mouse keys (leftBUtton is only for UI navigation, though)
            rebindOp.WithControlsExcluding("<Mouse>/leftButton");
            rebindOp.WithControlsExcluding("<Mouse>/press");

            string controlDesc = !string.IsNullOrEmpty(rebindOp.expectedControlType)
                ? $"Waiting for {rebindOp.expectedControlType} input..."
                : "Waiting for input...";
            Log.Info(LogGroups.Engine, controlDesc);
            rebindOp.Start();

            var success = await tcs.Task.RecPlayAwait(5000);

            // The operation is disposed once the result is known, whatever it was.
            rebindOp.Dispose();

            if (wasEnabled)
            {
                inputAction.Enable();
            }

            Log.Info(LogGroups.Engine, $"Remapped input success: {success}");

            return success;
        }

        // NOTE: Not sure if performance is terrible to use this or not.
        public static Vector2 GetCurrentMousePos()
        {
            // Returns zero when no valid mouse exists, which CheckForMouseMovementForSchemaChange
            // treats as no reading.
            return Mouse.current.IsValid() ? Mouse.current.position.ReadValue() : Vector2.zero;
        }

        /// <summary>
        /// Maps a screen-space direction onto the ground plane using the camera's forward and right
        /// vectors flattened to X and Z. Example: a camera tilted down toward +Z with right along
        /// +X maps screen (1, 1) to about (0.707, 0.707).
        /// </summary>
        public static FixVec2 ScreenDirToWorldDir(Vector2 screenDir, Transform cameraTrans)
        {
            Vector3 camForward = cameraTrans.forward;
            Vector2 forward2d = new Vector2(camForward.x, camForward.z).normalized;

            Vector3 camRight = cameraTrans.right;
            Vector2 right2d = new Vector2(camRight.x, camRight.z).normalized;

            // The sum is normalized, so the result is a unit direction; a zero input stays zero,
            // because Unity returns a zero vector when normalizing one that small.
            return (forward2d * screenDir.y + right2d * screenDir.x).normalized.ToFixVec2();
        }
    }
}
