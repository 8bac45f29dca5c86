/*
 * Builds the whole input asset in code when constructed, so there is no asset file to load. The
 * constructor fills the UI map from a fixed name list and the Gameplay map from the GameInputName
 * enum, skipping None and any name the UI map already has. It then attaches the default bindings
 * by action name across both maps, and finally gives MoveInDir its stick and WASD bindings. The
 * wrapper owns the asset: enumeration, lookups and enabling all go to it, and Dispose destroys it.
 * The UI and Gameplay properties return small structs that read the cached map and action fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LansaLix
{
    /// <summary>
    /// The game's input actions, laid out as the Input System's generated wrapper: a "UI" map with
    /// the pointer and navigation actions, and a "Gameplay" map with one action per
    /// GameInputName (InputSystem looks each name up in the asset). The asset holds the default
    /// keyboard and mouse bindings; the binding overrides the player saves go over them.
    /// </summary>
    public sealed class GameInputs : IInputActionCollection2, IDisposable
    {
        /// <summary>
        /// A name in this list is added only to the UI map and skipped for Gameplay, so each action
        /// name exists once in the asset and a lookup by plain name finds exactly one action.
        /// </summary>
        private static readonly string[] UIActionNames = { "Submit", "Cancel", "Click", "MiddleClick", "RightClick", "Navigate" };

        /// <summary>
        /// The actions that read a direction; every other action is a button.
        /// </summary>
        private static readonly string[] Vector2ActionNames = { "Navigate", "MoveInDir", "LeftStickGeneric", "RightStickGeneric" };

        /// <summary>
        /// One keyboard or mouse binding per action, unnamed, as the key bindings list looks them
        /// up. MoveInDir's WASD composite is added apart, after the gamepad stick, so that its
        /// up/down/left/right parts are bindings 2 to 5.
        /// </summary>
        private static readonly (string ActionName, string Path)[] DefaultBindings =
        {
            ("Submit", "<Keyboard>/space"),
            ("Cancel", "<Keyboard>/escape"),
            ("Click", "<Mouse>/leftButton"),
            ("MiddleClick", "<Mouse>/middleButton"),
            ("RightClick", "<Mouse>/rightButton"),
            ("WorldClickHeld", "<Mouse>/leftButton"),
            ("WorldClickDown", "<Mouse>/leftButton"),
            ("CancelTargetingHeld", "<Mouse>/rightButton"),
            ("ResetPosition", "<Keyboard>/r"),
            ("InteractClosest", "<Keyboard>/f"),
            ("KeyboardCycleInteractables", "<Keyboard>/tab"),
            ("Ability1", "<Keyboard>/1"),
            ("Ability2", "<Keyboard>/2"),
            ("Ability3", "<Keyboard>/3"),
            ("Ability4", "<Keyboard>/4"),
            ("Ability5", "<Keyboard>/5"),
            ("EndTurn", "<Keyboard>/e"),
            ("DisplayFullInfo", "<Keyboard>/leftAlt"),
            ("CameraDragHeld", "<Mouse>/middleButton"),
            ("CameraDragClick", "<Mouse>/middleButton"),
            ("PingClickDown", "<Keyboard>/g"),
            ("Info", "<Keyboard>/leftShift"),
            ("AdvanceDialogue", "<Keyboard>/space"),
            ("StatDetailsScreen", "<Keyboard>/c"),
            ("LogbookScreen", "<Keyboard>/l"),
            ("CosmeticsScreen", "<Keyboard>/k"),
            ("LevelPassStoreScreen", "<Keyboard>/p"),
            ("EmotePlayScreen", "<Keyboard>/x"),
            ("Feedback", "<Keyboard>/f8"),
            ("EscapeScreen", "<Keyboard>/escape"),
            ("PartyInviteScreen", "<Keyboard>/o"),
            ("PartyDetailsScreen", "<Keyboard>/y"),
            ("ChatPageUp", "<Keyboard>/pageUp"),
            ("ChatPageDown", "<Keyboard>/pageDown"),
            ("ChatTabSettings", "<Keyboard>/f6"),
            ("Chat", "<Keyboard>/enter"),
            ("ChatSlash", "<Keyboard>/slash"),
            ("DebugConsole", "<Keyboard>/backquote"),
        };

        public InputActionAsset asset { get; }

        /// <summary>
        /// Cached once in the constructor so the UIActions properties need no lookup by name on
        /// each access.
        /// </summary>
        private readonly InputActionMap m_UI;
        private readonly InputAction m_UI_Submit;
        private readonly InputAction m_UI_Cancel;
        private readonly InputAction m_UI_Click;
        private readonly InputAction m_UI_MiddleClick;
        private readonly InputAction m_UI_RightClick;
        private readonly InputAction m_UI_Navigate;

        private readonly InputActionMap m_Gameplay;

        public GameInputs()
        {
            // A new asset instance per wrapper, so two GameInputs objects never share actions or
            // bindings.
            asset = ScriptableObject.CreateInstance<InputActionAsset>();

            m_UI = asset.AddActionMap("UI");
            foreach (string actionName in UIActionNames)
            {
                AddAction(m_UI, actionName);
            }
            // These lookups run after the loop, so a name missing from UIActionNames throws here
            // at construction, not later on first use.
            m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
            m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
            m_UI_Click = m_UI.FindAction("Click", throwIfNotFound: true);
            m_UI_MiddleClick = m_UI.FindAction("MiddleClick", throwIfNotFound: true);
            m_UI_RightClick = m_UI.FindAction("RightClick", throwIfNotFound: true);
            m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);

            m_Gameplay = asset.AddActionMap("Gameplay");
            // Every enum name becomes a Gameplay action. Adding an enum member adds an action with
            // no binding until DefaultBindings or a saved override supplies one.
            foreach (string inputName in Enum.GetNames(typeof(GameInputName)))
            {
                // Skips None, and skips any enum name also in UIActionNames, so such an input
                // resolves to the UI map's action.
                if (inputName != nameof(GameInputName.None) && Array.IndexOf(UIActionNames, inputName) < 0)
                {
                    AddAction(m_Gameplay, inputName);
                }
            }

            // Binding lookup goes through the asset, not one map, so UI and Gameplay names can
            // share this list. A name in neither map throws. Each entry becomes its action's
            // binding 0.
            foreach ((string actionName, string path) in DefaultBindings)
            {
                // Several actions share a path, such as WorldClickHeld and WorldClickDown on the
                // left mouse button; each gets its own binding and all of them trigger from that
                // one control.
                asset.FindAction(actionName, throwIfNotFound: true).AddBinding(path);
            }
            // MoveInDir has no entry in DefaultBindings, so the stick added next is its binding 0
            // and the composite header is binding 1.
            InputAction moveInDir = m_Gameplay.FindAction(nameof(GameInputName.MoveInDir), throwIfNotFound: true);
            // Only this binding carries the "Gamepad" group; the keyboard bindings have none.
            moveInDir.AddBinding("<Gamepad>/leftStick", groups: "Gamepad");
            // The composite merges four buttons into one Vector2, which matches the Value/Vector2
            // type that AddAction gave MoveInDir. Pressing W and D together reads as up-right.
            moveInDir.AddCompositeBinding("2DVector")
                .With("up", "<Keyboard>/w")
                .With("down", "<Keyboard>/s")
                .With("left", "<Keyboard>/a")
                .With("right", "<Keyboard>/d");
        }

        private static void AddAction(InputActionMap map, string actionName)
        {
            // Chooses a Value action with a Vector2 control for names in Vector2ActionNames and a
            // Button otherwise. For example, "Navigate" becomes Value/Vector2 and "Submit" becomes
            // Button/Button.
            bool isVector2 = Array.IndexOf(Vector2ActionNames, actionName) >= 0;
            map.AddAction(actionName, isVector2 ? InputActionType.Value : InputActionType.Button, expectedControlType: isVector2 ? "Vector2" : "Button");
        }

        public void Dispose()
        {
            // Destroys the asset made in the constructor; the actions and maps taken from it must
            // not be used afterwards.
            UnityEngine.Object.Destroy(asset);
        }

        public IEnumerable<InputBinding> bindings => asset.bindings;

        /// <summary>
        /// Searches both maps. A plain name is unique across them because of the filter in the
        /// constructor.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return asset.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enables every map in the asset at once, both UI and Gameplay.
        /// </summary>
        public void Enable()
        {
            asset.Enable();
        }

        public void Disable()
        {
            asset.Disable();
        }

        /// <summary>
        /// A view holding only the wrapper reference; copying it or making a new one each time is
        /// cheap.
        /// </summary>
        public struct UIActions
        {
            private readonly GameInputs m_Wrapper;

            public UIActions(GameInputs wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction Submit => m_Wrapper.m_UI_Submit;
            public InputAction Cancel => m_Wrapper.m_UI_Cancel;
            public InputAction Click => m_Wrapper.m_UI_Click;
            public InputAction MiddleClick => m_Wrapper.m_UI_MiddleClick;
            public InputAction RightClick => m_Wrapper.m_UI_RightClick;
            public InputAction Navigate => m_Wrapper.m_UI_Navigate;
            public InputActionMap Get() => m_Wrapper.m_UI;
        }

        /// <summary>
        /// Returns a fresh struct on each access; every copy reads the same cached actions.
        /// </summary>
        public UIActions UI => new UIActions(this);

        /// <summary>
        /// Exposes only the map. Gameplay actions have no typed properties and are found by name
        /// through FindAction.
        /// </summary>
        public struct GameplayActions
        {
            private readonly GameInputs m_Wrapper;

            public GameplayActions(GameInputs wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputActionMap Get() => m_Wrapper.m_Gameplay;
        }

        public GameplayActions Gameplay => new GameplayActions(this);
    }
}
