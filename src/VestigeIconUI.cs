/*
 * A Unity component that shows one vestige set as an icon slot with a rarity frame, an addressable
 * sprite, a pulsing glow and a button. Set fills the slot from a VestigeSetState and starts the
 * sprite load, and SetEmpty clears the slot and disables the button. Update runs every frame: it
 * drives the sprite helper and the glow alpha, then decides whether the glow shows from two glow
 * flags and the gamepad context flags that callers push in. ApplyScreenInput turns an input signal
 * into one of the public callbacks and reports whether it consumed the signal.
 */
using UnityEngine;
using UnityEngine.UI;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public sealed class VestigeIconUI : MonoBehaviour
    {
        /// <summary>
        /// Passed to GlowHelper.GetAlpha every frame together with alpha bounds of 0 and 1; the
        /// inspector limits it to 0 to 5.
        /// </summary>
        [SerializeField, Range(0f, 5f)]
        private float glowTimeMultiplier = 0.5f;

        [SerializeField] private Image glow;
        [SerializeField] private Image iconFrame;
        [SerializeField] private Image icon;
        [SerializeField] private GameUIButton button;
        [SerializeField] private VestigeSetVisualData vestigeSetVisualData;

        public VestigeSetState VestigeSetState { get; private set; }

        public Action<VestigeSetState> OnSelected;
        public Action<VestigeSetState> OnHovered;
        public Action<VestigeIconUI> OnGamepadCloseInputPressed;
        public Action<bool> OnUnhovered;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new();
        /// <summary>
        /// Set makes this 0.5 for an incomplete set when asked and 1 otherwise; it becomes the
        /// frame's alpha and is handed to the sprite helper every frame.
        /// </summary>
        private float maxOpacity = 1f;

        private bool isDefaultGlowEnabled;
        private bool isGamepadGlowEnabled;

        /// <summary>
        /// These three flags are written only by SetGamepadStateInformation and are read only by
        /// Update, where they can override the glow decision.
        /// </summary>
        private bool isSwapScreenOpen;
        private bool isSwapScreenCardFocused;
        private bool isVestigeFocusedInBottomHud;

        public GameUIButton Button { get { return button; } }

        void Update()
        {
            // Set deactivates the icon object and this class never reactivates it, so the helper
            // gets the icon image and the current maxOpacity on every frame.
            addressableSpriteHelper.Update(icon, null, maxOpacity);

            glow.color = glow.color.SetAlpha(GlowHelper.GetAlpha(minAlpha: 0f, maxAlpha: 1f, glowTimeMultiplier));

            bool shouldEnableGlow = isDefaultGlowEnabled || isGamepadGlowEnabled;
            // Example: the swap screen is open, this vestige is focused in the bottom HUD, default
            // glow is true and gamepad glow is false. If the swap card is focused the glow is
            // hidden; otherwise it is shown.
            if (isSwapScreenOpen && isVestigeFocusedInBottomHud)
            {
                if (isSwapScreenCardFocused)
                {
                    shouldEnableGlow = isGamepadGlowEnabled;
                }
                else
                {
                    shouldEnableGlow = isDefaultGlowEnabled;
                }
            }

            glow.gameObject.SetActive(shouldEnableGlow);
        }

        public void Initialize(ClientAssetDB clientAssetDb, LansaLix.EcsEventSystem.EventDB eventDb)
        {
            addressableSpriteHelper.Initialize(clientAssetDb, eventDb);
            glow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike the other overload, this one also gives the helper the player handle and resets
        /// the slot through SetEmpty.
        /// </summary>
        public void Initialize(EntityHandle playerEntHandle, ClientAssetDB clientAssetDb, LansaLix.EcsEventSystem.EventDB eventDb)
        {
            addressableSpriteHelper.Initialize(clientAssetDb, eventDb, playerEntHandle);
            glow.gameObject.SetActive(false);
            SetEmpty();
        }

        /// <summary>
        /// Returns false both when the slot is empty and when its state holds no set data.
        /// </summary>
        public bool TryGetVestigeSetData(out VestigeSetData vestigeSetData)
        {
            vestigeSetData = null;

            if (VestigeSetState != null)
            {
                vestigeSetData = VestigeSetState.vestigeSetData;
            }

            return vestigeSetData != null;
        }

        /// <summary>
        /// A null VestigeSetState makes ApplyScreenInput ignore every signal, and the icon is also
        /// made fully transparent.
        /// </summary>
        public void SetEmpty()
        {
            VestigeSetState = null;
            glow.gameObject.SetActive(false);
            addressableSpriteHelper.Clear();
            icon.color = Color.clear;
            icon.sprite = null;
            Button.SetState(GameUIButton.StateType.Disabled, false);
            Button.Button.interactable = false;
        }

        /// <summary>
        /// setVestigeSetState must not be null, because its data is read at once. entityHandle only
        /// decides which StartSpriteLoad overload is used.
        /// </summary>
        public void Set(VestigeSetState setVestigeSetState, EntityHandle? entityHandle = null, bool allowOpacityIfIncomplete = false)
        {
            VestigeSetState = setVestigeSetState;

            VestigeSetData vestigeSetData = VestigeSetState.vestigeSetData;
            var setTiers = vestigeSetData.SetTiers;
            int statValue = VestigeSetState.statEntryState.StatValue;

            // The rarity comes from the set's tiers and the player's current stat value for the
            // set.
            RarityType rarityType = vestigeSetVisualData.GetRarityForVestigeSet(setTiers, statValue);

            // Example: rarity None with allowOpacityIfIncomplete true gives a frame at half
            // opacity. With the flag false, even rarity None keeps full opacity.
            if (rarityType == RarityType.None && allowOpacityIfIncomplete)
            {
                this.maxOpacity = 0.5f;
            }
            else
            {
                this.maxOpacity = 1f;
            }

            this.iconFrame.sprite = vestigeSetVisualData.GetFrameForRarity(rarityType);
            this.iconFrame.color = new Color(r: 1f, g: 1f, b: 1f, a: maxOpacity);


            HelperData helperData = vestigeSetData.HelperData;
            if (helperData != null)
            {
                // The icon object is hidden here as the new sprite load begins.
                icon.gameObject.SetActive(false);

                if (entityHandle != null)
                {
                    addressableSpriteHelper.StartSpriteLoad(entityHandle.Value, helperData.AssetAddressIcon);
                }
                else
                {
                    addressableSpriteHelper.StartSpriteLoad(helperData.AssetAddressIcon);
                }
            }
            else
            {
                // With no helper data, no load is started and the helper is cleared.
                addressableSpriteHelper.Clear();
            }

            Button.SetState(GameUIButton.StateType.Enabled, false);
            Button.Button.interactable = true;
        }

        public void SetGlow(bool glowEnabled)
        {
            this.isDefaultGlowEnabled = glowEnabled;
        }

        public void SetGamepadGlow(bool glowEnabled)
        {
            this.isGamepadGlowEnabled = glowEnabled;
        }

        public void SetGamepadStateInformation(bool swapScreenOpen, bool swapScreenCardFocused, bool vestigeFocusedInBottomHud)
        {
            this.isSwapScreenOpen = swapScreenOpen;
            this.isSwapScreenCardFocused = swapScreenCardFocused;
            this.isVestigeFocusedInBottomHud = vestigeFocusedInBottomHud;
        }

        /// <summary>
        /// The checks run in a fixed order: trigger first, then the close inputs, but only while
        /// this button holds navigation selection, then the pointer and nav signals, but only when
        /// the signal targets this button. An empty slot consumes nothing.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {

            if (VestigeSetState != null)
            {
                if (button.TryTrigger(inputSignal))
                {
                    OnSelected?.Invoke(VestigeSetState);
                    return true;
                }

                if (NavigationHelper.IsCurrentlySelectedInNavigation(button.GetSelectable()))
                {
                    // X must be pressed in this frame, but any B signal counts. Both raise the
                    // close callback.
                    if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric)
                        || inputSignal.InputName == GameInputName.BGeneric)
                    {
                        OnGamepadCloseInputPressed?.Invoke(this);
                        return true;
                    }
                }
                if (button.IsGameUIComponent(inputSignal.GameUI))
                {
                    if (inputSignal.InputName == GameInputName.PointerEnter)
                    {
                        OnHovered?.Invoke(VestigeSetState);
                        return true;
                    }

                    if (inputSignal.InputName == GameInputName.PointerExit)
                    {
                        OnUnhovered?.Invoke(false);
                        return true;
                    }

                    // A nav enter also turns on the default glow, which a pointer enter does not.
                    // On exit, OnUnhovered gets true for nav and false for pointer.
                    if (inputSignal.InputName == GameInputName.NavEnter)
                    {
                        OnHovered?.Invoke(VestigeSetState);
                        SetGlow(true);
                        return true;
                    }

                    if (inputSignal.InputName == GameInputName.NavExit)
                    {
                        OnUnhovered?.Invoke(true);
                        SetGlow(false);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
