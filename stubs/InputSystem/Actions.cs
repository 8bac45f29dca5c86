// Stand-in for Unity's Input System actions (UnityEngine.InputSystem: InputAction,
// InputActionMap, InputActionAsset, InputBinding, IInputActionCollection2, the setup and
// rebinding extensions): actions hold their bindings and overrides and read as not pressed unless
// a test or the start program triggers them. An interactive rebind takes the next button pressed
// on a device, unless it is cancelled first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1,
            DontOmitDevice = 2,
            DontIncludeInteractions = 4,
            IgnoreBindingOverrides = 8,
        }

        public InputBinding(string path, string action = null, string groups = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            name = null;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath { get { return overridePath ?? path; } }

        public string ToDisplayString(DisplayStringOptions options = default)
        {
            string shown = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            if (string.IsNullOrEmpty(shown))
            {
                return string.Empty;
            }
            // Unity turns the path into a display name through the control's layout, such as
            // "Space", and uses the other options too; this stub only reads IgnoreBindingOverrides
            // and keeps what follows the last slash, so "<Keyboard>/space" shows as "space".
            int slash = shown.LastIndexOf('/');
            return slash >= 0 ? shown.Substring(slash + 1) : shown;
        }

        public override string ToString()
        {
            string text = effectivePath ?? string.Empty;
            return string.IsNullOrEmpty(action) ? text : action + ":" + text;
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction m_Action;
            private readonly InputActionPhase m_Phase;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                m_Action = action;
                m_Phase = phase;
            }

            public InputAction action { get { return m_Action; } }
            public InputActionPhase phase { get { return m_Phase; } }
            public InputControl control { get { return m_Action?.activeControl; } }
            public Type valueType { get { return m_Action?.valueType; } }
            public bool started { get { return m_Phase == InputActionPhase.Started; } }
            public bool performed { get { return m_Phase == InputActionPhase.Performed; } }
            public bool canceled { get { return m_Phase == InputActionPhase.Canceled; } }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return m_Action != null ? m_Action.ReadValue<TValue>() : default;
            }
        }

        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private object m_Value;
        private bool m_Pressed;
        private int m_PressedFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            id = Guid.NewGuid();
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public Guid id { get; internal set; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public IReadOnlyList<InputBinding> bindings { get { return m_Bindings; } }
        internal Type valueType { get { return m_Value?.GetType(); } }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal List<InputBinding> bindingList { get { return m_Bindings; } }

        public void AddBinding(string path, string groups = null)
        {
            m_Bindings.Add(new InputBinding(path, name, groups));
        }

        public void Enable()
        {
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
            // Unity cancels an action that is in progress when it is disabled, and its listeners
            // get canceled; this stub drops the press without any callback and keeps m_Value and
            // activeControl.
            m_Pressed = false;
        }

        public bool IsPressed()
        {
            return enabled && m_Pressed;
        }

        public bool WasPressedThisFrame()
        {
            return enabled && m_PressedFrame == Time.frameCount;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // When a value of another type is stored, this stub gives default; Unity instead
            // throws InvalidOperationException when TValue doesn't match the control's value type.
            return enabled && m_Value is TValue value ? value : default;
        }

        /// <summary>
        /// Presses the action with a value, as a device would: started and performed are sent to
        /// the listeners. A disabled action ignores it. The next frame's input update reads the
        /// press, as it reads a device's event: the action was pressed in that frame.
        /// </summary>
        public void Press(object value = null, InputControl control = null)
        {
            if (!enabled)
            {
                return;
            }
            m_Value = value ?? 1f;
            m_Pressed = true;
            m_PressedFrame = Time.frameCount + 1;
            activeControl = control;
            phase = InputActionPhase.Started;
            started?.Invoke(new CallbackContext(this, InputActionPhase.Started));
            actionMap?.RaiseActionTriggered(new CallbackContext(this, InputActionPhase.Started));
            phase = InputActionPhase.Performed;
            performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed));
            actionMap?.RaiseActionTriggered(new CallbackContext(this, InputActionPhase.Performed));
        }

        /// <summary>Releases the action: canceled is sent to the listeners.</summary>
        public void Release()
        {
            if (!enabled || !m_Pressed)
            {
                return;
            }
            m_Pressed = false;
            m_Value = null;
            phase = InputActionPhase.Canceled;
            canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled));
            actionMap?.RaiseActionTriggered(new CallbackContext(this, InputActionPhase.Canceled));
            phase = InputActionPhase.Waiting;
        }

        public override string ToString()
        {
            return actionMap != null ? actionMap.name + "/" + name : name;
        }
    }

    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; }
        public Guid id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputAction> actions { get { return m_Actions; } }

        /// <summary>Sent for every started, performed and canceled callback of the map's actions.</summary>
        public event Action<InputAction.CallbackContext> actionTriggered;

        internal void RaiseActionTriggered(InputAction.CallbackContext context)
        {
            actionTriggered?.Invoke(context);
        }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string expectedControlType = null)
        {
            InputAction action = new InputAction(name, type, binding) { actionMap = this, expectedControlType = expectedControlType };
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                || a.id.ToString() == actionNameOrId.Trim('{', '}'));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
            }
            return found;
        }

        public void Enable()
        {
            enabled = true;
            foreach (InputAction action in m_Actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            enabled = false;
            foreach (InputAction action in m_Actions)
            {
                action.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return m_Actions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IEnumerable<InputBinding> bindings
        {
            get
            {
                foreach (InputAction action in this)
                {
                    foreach (InputBinding binding in action.bindings)
                    {
                        yield return binding;
                    }
                }
            }
        }

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap map = new InputActionMap(name) { asset = this };
            m_ActionMaps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = m_ActionMaps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || m.id.ToString() == nameOrId.Trim('{', '}'));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in asset", nameof(nameOrId));
            }
            return found;
        }

        /// <summary>Finds "map/action", or an action by name or id in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
            {
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    found = map.FindAction(actionNameOrId);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset", nameof(actionNameOrId));
            }
            return found;
        }

        public void Enable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map.actions)
                {
                    yield return action;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reads the maps, actions and bindings of an .inputactions JSON text ("maps", each with
        /// "name", "id", "actions" and "bindings").
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                if (root.TryGetProperty("name", out JsonElement assetName))
                {
                    asset.name = assetName.GetString();
                }
                if (!root.TryGetProperty("maps", out JsonElement maps))
                {
                    return asset;
                }
                foreach (JsonElement mapJson in maps.EnumerateArray())
                {
                    InputActionMap map = asset.AddActionMap(GetString(mapJson, "name"));
                    if (Guid.TryParse(GetString(mapJson, "id"), out Guid mapId))
                    {
                        map.id = mapId;
                    }
                    if (mapJson.TryGetProperty("actions", out JsonElement actions))
                    {
                        foreach (JsonElement actionJson in actions.EnumerateArray())
                        {
                            Enum.TryParse(GetString(actionJson, "type"), out InputActionType type);
                            // Unity also reads expectedControlType, interactions, processors and
                            // the asset's control schemes; this stub keeps only names, ids, types
                            // and binding paths, so an action loaded here has a null
                            // expectedControlType.
                            InputAction action = map.AddAction(GetString(actionJson, "name"), type);
                            if (Guid.TryParse(GetString(actionJson, "id"), out Guid actionId))
                            {
                                action.id = actionId;
                            }
                        }
                    }
                    if (mapJson.TryGetProperty("bindings", out JsonElement bindings))
                    {
                        foreach (JsonElement bindingJson in bindings.EnumerateArray())
                        {
                            InputAction action = map.FindAction(GetString(bindingJson, "action") ?? string.Empty);
                            if (action == null)
                            {
                                continue;
                            }
                            action.bindingList.Add(new InputBinding(GetString(bindingJson, "path"), action.name, GetString(bindingJson, "groups"))
                            {
                                name = GetString(bindingJson, "name"),
                                isComposite = bindingJson.TryGetProperty("isComposite", out JsonElement composite) && composite.ValueKind == JsonValueKind.True,
                                isPartOfComposite = bindingJson.TryGetProperty("isPartOfComposite", out JsonElement part) && part.ValueKind == JsonValueKind.True,
                            });
                        }
                    }
                }
            }
            return asset;
        }

        private static string GetString(JsonElement element, string property)
        {
            return element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }

    public static class InputActionSetupExtensions
    {
        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            /// <summary>Adds a part of the composite: a binding named for the part.</summary>
            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                m_Action.bindingList.Add(new InputBinding(binding, m_Action.name, groups) { name = name, isPartOfComposite = true });
                return this;
            }
        }

        /// <summary>Adds the composite's head, named for the composite; its parts follow it.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action.bindingList.Add(new InputBinding(composite, action.name) { name = composite, isComposite = true });
            return new CompositeSyntax(action);
        }
    }

    public static class InputActionRebindingExtensions
    {
        public sealed class RebindingOperation : IDisposable
        {
            private static readonly List<RebindingOperation> s_Started = new List<RebindingOperation>();
            private readonly List<string> m_ExcludedPaths = new List<string>();
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public InputAction action { get; }
            public int bindingIndex { get; }
            /// <summary>
            /// This is always null in this stub; Unity's PerformInteractiveRebinding takes it from
            /// the action's expectedControlType and turns away controls of other types.
            /// </summary>
            public string expectedControlType { get; }
            public string cancelPath { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                cancelPath = binding;
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                m_ExcludedPaths.Add(path);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            /// <summary>Waits for a control to be actuated: a button a test or the start program presses.</summary>
            public RebindingOperation Start()
            {
                // Unity throws InvalidOperationException when the action to rebind is still
                // enabled; this stub starts the operation whatever the action's state.
                started = true;
                s_Started.Add(this);
                return this;
            }

            /// <summary>A pressed button is offered to every started rebind, by its path.</summary>
            internal static void OnButtonPressed(InputControl control)
            {
                foreach (RebindingOperation operation in s_Started.ToArray())
                {
                    operation.Complete(control.path);
                }
            }

            /// <summary>Binds the control's path, unless it is excluded; the cancel path cancels.</summary>
            public void Complete(string controlPath)
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                // Here the cancel path and the excluded paths are compared with the control's path
                // by exact string equality. Unity matches the control against them as binding
                // paths, so in this stub "<Keyboard>/escape" matches only a control whose path is
                // that very string.
                if (controlPath == cancelPath)
                {
                    Cancel();
                    return;
                }
                if (m_ExcludedPaths.Contains(controlPath))
                {
                    return;
                }
                action.ApplyBindingOverride(bindingIndex, controlPath);
                completed = true;
                m_OnComplete?.Invoke(this);
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                canceled = true;
                m_OnCancel?.Invoke(this);
            }

            public void Dispose()
            {
                started = false;
                s_Started.Remove(this);
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            return action.bindings[bindingIndex].ToDisplayString(options);
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding binding = action.bindingList[bindingIndex];
            binding.overridePath = path;
            action.bindingList[bindingIndex] = binding;
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            ApplyBindingOverride(action, bindingIndex, bindingOverride.effectivePath);
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            InputBinding binding = action.bindingList[bindingIndex];
            binding.overridePath = null;
            action.bindingList[bindingIndex] = binding;
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (InputAction action in actions)
            {
                for (int i = 0; i < action.bindings.Count; i++)
                {
                    action.RemoveBindingOverride(i);
                }
            }
        }

        /// <summary>
        /// The overrides as {"bindings":[{"action":"Map/Action","id":"...","path":"..."}]}; a
        /// binding is found again by its action and its index within it.
        /// </summary>
        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            List<Dictionary<string, string>> overrides = new List<Dictionary<string, string>>();
            foreach (InputAction action in actions)
            {
                for (int i = 0; i < action.bindings.Count; i++)
                {
                    InputBinding binding = action.bindings[i];
                    if (binding.overridePath != null)
                    {
                        // Unity writes the binding's GUID as "id" and also adds interactions and
                        // processors; this stub writes the binding's index in its action instead.
                        overrides.Add(new Dictionary<string, string>
                        {
                            ["action"] = action.ToString(),
                            ["id"] = i.ToString(),
                            ["path"] = binding.overridePath,
                        });
                    }
                }
            }
            return JsonSerializer.Serialize(new Dictionary<string, object> { ["bindings"] = overrides });
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                actions.RemoveAllBindingOverrides();
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                if (!document.RootElement.TryGetProperty("bindings", out JsonElement bindings))
                {
                    return;
                }
                foreach (JsonElement entry in bindings.EnumerateArray())
                {
                    string actionName = entry.TryGetProperty("action", out JsonElement a) ? a.GetString() : null;
                    string path = entry.TryGetProperty("path", out JsonElement p) ? p.GetString() : null;
                    InputAction action = actionName != null ? actions.FindAction(actionName) : null;
                    // Overrides saved by Unity carry a GUID as "id". int.TryParse rejects it here,
                    // so those entries are skipped and not applied.
                    if (action != null && entry.TryGetProperty("id", out JsonElement id) && int.TryParse(id.GetString(), out int index)
                        && index >= 0 && index < action.bindings.Count)
                    {
                        action.ApplyBindingOverride(index, path);
                    }
                }
            }
        }
    }
}
