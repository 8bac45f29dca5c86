/*
 * Decides each frame whether an input prompt icon may be shown and picks its sprite for the active
 * gamepad type. GetCanShow combines gamepad use, UI context mode, the location and screen of the
 * top gamepad layer, and optional selection and button filters. InputIconContainerUI also calls
 * GetCanShow, so a prompt container follows the same rules. Update hashes the result with the
 * input state and touches the image, icon size and optional label only when that hash changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class InputIconUI : MonoBehaviour
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private InputIconVisualData inputIconVisualData;

        /// <summary>
        /// Stored as a symbol hash and turned back into a GameInputName when the sprite is looked
        /// up.
        /// </summary>
        [SerializeField]
        [CoreSymbolEnum(typeof(GameInputName), typeof(GameInputNameExtensions))]
        private int inputName = GameInputName.None.GetSymbolHashInt();

        /// <summary>
        /// Mode.ALL accepts any context mode; likewise NONE for validLocation and ScreenName.None
        /// for validScreen act as wildcards in GetCanShow.
        /// </summary>
        [SerializeField]
        private GamepadUIContextSystem.Mode validMode = GamepadUIContextSystem.Mode.Gameplay;

        [SerializeField]
        private GamepadUILayerLocation validLocation = GamepadUILayerLocation.NONE;

        [SerializeField]
        private Selectable onlyShowIfSelectableSelected;

        [SerializeField]
        private GameUIButton onlyShowIfButtonEnabled;

        [SerializeField]
        private TextMeshProUGUI optionalLabel;

        [SerializeField]
        [CoreSymbolEnum(typeof(ScreenName), typeof(ScreenNameExtensions))]
        private int validScreen = ScreenName.None.GetSymbolHashInt();

        /// <summary>
        /// When set, the icon can show without a gamepad, and it then uses the left mouse sprite at
        /// leftMouseSize instead of the input's gamepad sprite.
        /// </summary>
        [SerializeField]
        private bool canShowNonGamepad;

        [SerializeField]
        private RectTransform iconRt;

        [SerializeField]
        private float defaultSize = 48f;

        [SerializeField]
        private float leftMouseSize = 42f;

        private ApplicationBinding appBinding;

        /// <summary>
        /// Hash of the state used at the last refresh; starts at -1.
        /// </summary>
        private int lastHash = -1;

        private void Start()
        {
            appBinding = gameObject.FindApplicationBinding(true);
        }

        private void Update()
        {
            if (appBinding != null)
            {
                InputSystem.State.IGameUIAccess inputSystemGameUIAccess = appBinding.GetInputSystemGameUIAccess();
                GamepadUIContextSystem.State.IReadonly gamepadUIContextSystemRo = appBinding.GetGamepadUIContextSystemRo();
                ScreenSystem.State screenSystem = appBinding.GetScreenSystem();
                bool canShow = GetCanShow(inputSystemGameUIAccess, gamepadUIContextSystemRo, screenSystem, out var gamepadType);
                // Visibility, gamepad use and gamepad type are folded into one hash, so the sprite
                // and size are reassigned only when any of them changes.
                VerifyHash verifyHash = new VerifyHash(null, null);
                verifyHash.Advance(canShow);
                verifyHash.Advance(inputSystemGameUIAccess.IsUsingGamepad);
                verifyHash.Advance((int)gamepadType);
                int hash = verifyHash.hash;
                if (lastHash != hash)
                {
                    lastHash = hash;
                    // A hidden icon is made transparent rather than deactivated, so this Update
                    // keeps running and can show it again.
                    Color color = (canShow ? Color.white : Color.clear);
                    image.color = color;
                    image.sprite = inputIconVisualData.GetInputIcon(GameInputNameExtensions.SymbolHashToInputName(inputName, GameInputName.None), gamepadType);
                    // The gamepad sprite set just above is replaced whenever the mouse fallback
                    // applies.
                    if (canShowNonGamepad && !inputSystemGameUIAccess.IsUsingGamepad)
                    {
                        image.sprite = inputIconVisualData.GetLeftMouseSprite();
                        iconRt.sizeDelta = new Vector2(leftMouseSize, leftMouseSize);
                    }
                    else
                    {
                        iconRt.sizeDelta = new Vector2(defaultSize, defaultSize);
                    }
                    if (optionalLabel != null)
                    {
                        optionalLabel.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// The gamepad type is written out before any check, so callers get it even when the result
        /// is false.
        /// </summary>
        public bool GetCanShow(InputSystem.State.IGameUIAccess inputSystem, GamepadUIContextSystem.State.IReadonly contextSystem, ScreenSystem.State screenSystem, out InputSystem.GamepadType gamepadType)
        {
            bool isUsingGamepad = inputSystem.IsUsingGamepad;
            gamepadType = inputSystem.CurrentGamepadType;
            GamepadUIContextSystem.Mode mode = contextSystem.Mode;
            GamepadUIContextSystem.CurrentLayerData topGamepadLayerData = contextSystem.TopGamepadLayerData;
            // With no gamepad layer on top, the location falls back to the raw value -1 and the
            // screen to ScreenName.None, so a configured screen filter cannot pass.
            GamepadUILayerLocation gamepadUILayerLocation = topGamepadLayerData?.currentElementLocation ?? ((GamepadUILayerLocation)(-1));
            ScreenName screenName = topGamepadLayerData?.GetScreenNameForLocation(gamepadUILayerLocation, screenSystem) ?? ScreenName.None;
            // Unset optional filters pass; a set selectable must be selected in navigation, and a
            // set button must be in the Enabled state.
            bool selectableFilterPasses = onlyShowIfSelectableSelected == null || NavigationHelper.IsCurrentlySelectedInNavigation(onlyShowIfSelectableSelected);
            bool buttonFilterPasses = onlyShowIfButtonEnabled == null || onlyShowIfButtonEnabled.State == GameUIButton.StateType.Enabled;
            ScreenName validScreenName = ScreenNameExtensions.SymbolHashToScreenName(validScreen, ScreenName.None);
            return (isUsingGamepad || canShowNonGamepad) && (mode == validMode || validMode == GamepadUIContextSystem.Mode.ALL) && (gamepadUILayerLocation == validLocation || validLocation == GamepadUILayerLocation.NONE) && (screenName == validScreenName || validScreenName == ScreenName.None) && selectableFilterPasses && buttonFilterPasses;
        }
    }
}
