/*
 * Runs a radial emote picker screen. Initialize creates one sprite loader per button, Set disables
 * every button and then enables and loads icons for the cosmetics whose slot maps to a button,
 * before playing the intro video. Update copies loaded sprites into the button images each frame
 * and hides the screen once the tweenable canvas goes inactive. ApplyScreenInput handles mouse
 * hover and clicks or gamepad stick and A input, and reports picks, hovers and closing through the
 * public callbacks. Index i links buttons, addressableSpriteHelpers and SlotTypeIndexMap, so the
 * three must stay aligned.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using LansaLix.UI;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class EmotePlayScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = nameof(EmotePlayScreenVisual);

        /// <summary>
        /// The selected flag is runtime-only; SetSelectedEntry leaves at most one button selected.
        /// </summary>
        [Serializable]
        public sealed class ButtonImage
        {
            [SerializeField] public GameUIButton button;
            [SerializeField] public Image image;
            [NonSerialized] public bool selected;
        }

        [Header("Video")]
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private CanvasGroup tweenableCanvas;
        [SerializeField] private Animation videoAnimation;
        [SerializeField] private VideoClip introVideo;
        [SerializeField] private VideoClip outroVideo;

        /// <summary>
        /// Added to the y of the hovered button's world position before it is reported, e.g. a
        /// button at y 200 with offset -50 reports y 150.
        /// </summary>
        [Header("Canvas")]
        [Range(-300, 300)]
        [SerializeField]
        private float tooltipOffset;

        /// <summary>
        /// Swapped onto the button's own frame image, not the emote icon image.
        /// </summary>
        [SerializeField] private Sprite frameDefault;
        [SerializeField] private Sprite frameSelected;

        /// <summary>
        /// Each button at index i is read against SlotTypeIndexMap[i], so the list should not be
        /// longer than that map's 11 entries.
        /// </summary>
        [SerializeField] private List<ButtonImage> buttons = new List<ButtonImage>();

        [Header("Gamepad Navigation")]
        [SerializeField] private RectTransform innerIndicator;

        /// <summary>
        /// Passed with innerIndicator to RadialDisplayHelper when turning stick input into a
        /// button.
        /// </summary>
        [Range(0, 500)]
        [SerializeField] private float innerRadius = 128f;

        [Header("Editor-only settings")]
        [Range(0, 500)]
        [SerializeField] private float radius = 128f;

        public Action<CosmeticSlotType> OnEmoteButtonSelected;
        public Action<CosmeticSlotType, Vector3> OnEmoteButtonHovered;
        public Action OnEmoteButtonUnhovered;
        public Action OnCloseScreen;

        private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();
        private readonly List<AddressableSpriteHelper> addressableSpriteHelpers = new List<AddressableSpriteHelper>();
        /// <summary>
        /// While set, ApplyScreenInput returns false for every input.
        /// </summary>
        private bool isLocked;

        /// <summary>
        /// The position in this list is the button index for that slot; a slot missing from it gets
        /// IndexOf -1 and no button.
        /// </summary>
        private readonly List<CosmeticSlotType> SlotTypeIndexMap = new List<CosmeticSlotType>()
        {
            CosmeticSlotType.Emote1,
            CosmeticSlotType.Emote2,
            CosmeticSlotType.Emote3,
            CosmeticSlotType.Emote4,
            CosmeticSlotType.Emote5,
            CosmeticSlotType.Emote6,
            CosmeticSlotType.Emote7,
            CosmeticSlotType.Emote8,
            CosmeticSlotType.EmoteVictory,
            CosmeticSlotType.EmoteDefeat,
            CosmeticSlotType.EmoteEndTurn,
        };

        public override string GetResourceName()
        {
            return EmotePlayScreenVisual.ResourceName;
        }

        private void Update()
        {
            // Bounded by both counts, so buttons without a loader, or loaders without a button,
            // are skipped.
            for (int i = 0; i < addressableSpriteHelpers.Count && i < buttons.Count; i++)
            {
                ButtonImage buttonImage = buttons[i];
                addressableSpriteHelpers[i].Update(buttonImage.image, fallback: null);
            }

            // Once the tweenable canvas is deactivated, the screen hides itself on the next frame;
            // Initialize turns the canvas back on.
            if (!tweenableCanvas.gameObject.activeSelf)
            {
                SetVisible(false);
            }

            innerIndicator.gameObject.SetActive(NavigationHelper.IsUsingGamepad);
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            // Reactivated first so the Update check does not hide the screen straight away.
            tweenableCanvas.gameObject.SetActive(true);
            videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, outroVideo);
            // Rebuilt to match buttons.Count at call time; Set indexes these loaders by button
            // index, so Initialize must run before Set.
            addressableSpriteHelpers.Clear();
            for (int i = 0; i < buttons.Count; i++)
            {
                AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
                addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
                addressableSpriteHelpers.Add(addressableSpriteHelper);
            }
        }

        protected override void OnDestroyInternal()
        {
            videoPlayerHelper.Deinitialize();
        }

        public void Set(EntityHandle setEntHandle, CharacterClassType characterClassType, IReadOnlyList<CosmeticState> cosmeticStates, AssetLibrary assetLibrary)
        {
            // Every button starts disabled and non-interactable with its icon hidden, so only
            // slots with a matching cosmetic are enabled below.
            foreach (ButtonImage buttonImages in buttons)
            {
                buttonImages.button.SetState(GameUIButton.StateType.Disabled);
                buttonImages.button.Button.interactable = false;
                buttonImages.image.gameObject.SetActive(false);
            }

            foreach (CosmeticState cosmeticState in cosmeticStates)
            {
                int index = SlotTypeIndexMap.IndexOf(cosmeticState.GetAttachedSlot(characterClassType));
                AddressableSpriteHelper addressableSpriteHelper = index != -1 ? addressableSpriteHelpers[index] : null;
                ButtonImage buttonImage = index != -1 ? buttons[index] : null;

                // A button is enabled only when its slot maps to an index and the cosmetic's data
                // is found; otherwise it stays disabled from the reset above.
                if (addressableSpriteHelper != null && buttonImage != null && assetLibrary.TryGetData<CosmeticData>(cosmeticState.GetCosmeticGuid(), out CosmeticData data))
                {
                    addressableSpriteHelper.StartSpriteLoad(setEntHandle, data.AssetAddressIconLarge);
                    buttonImage.button.SetState(GameUIButton.StateType.Enabled);
                    buttonImage.button.Button.interactable = true;
                    buttonImage.selected = false;
                }
            }

            SetVisible(true);
            videoPlayerHelper.PlayVideo(introVideo, videoAnimation, "EmotePlayScreen_Intro");
        }

        /// <summary>
        /// Clear only plays the outro; the screen is hidden later by the Update check when the
        /// canvas goes inactive.
        /// </summary>
        public void Clear()
        {
            videoPlayerHelper.PlayVideo(outroVideo, videoAnimation, "EmotePlayScreen_Outro");
        }

        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
        }

        /// <summary>
        /// Returns early when the requested entry is already selected, so repeated hover input
        /// raises no duplicate unhover or hover events; passing null clears the selection.
        /// </summary>
        private void SetSelectedEntry(ButtonImage setSelectedButtonImage)
        {
            ButtonImage currentSelectedButtonImage = null;
            foreach (ButtonImage buttonImage in buttons)
            {
                if (buttonImage.selected)
                {
                    currentSelectedButtonImage = buttonImage;
                    break;
                }
            }

            if (setSelectedButtonImage == currentSelectedButtonImage)
            {
                return;
            }

            // Unhover is always raised before any new hover, so listeners can drop the old tooltip
            // first.
            OnEmoteButtonUnhovered?.Invoke();

            for (int i = 0; i < buttons.Count; i++)
            {
                ButtonImage buttonImage = buttons[i];
                CosmeticSlotType cosmeticSlotType = SlotTypeIndexMap[i];

                buttonImage.selected = buttonImage == setSelectedButtonImage;
                if (buttonImage.selected)
                {
                    Vector3 position = buttonImage.button.transform.position;
                    position = new Vector3(position.x, position.y + tooltipOffset, position.z);
                    OnEmoteButtonHovered?.Invoke(cosmeticSlotType, position);
                }

                buttonImage.button.Button.image.sprite = buttonImage.selected ? frameSelected : frameDefault;
            }
        }

        /// <summary>
        /// Returns true when the input was consumed by this screen.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (isLocked)
            {
                return false;
            }

            if (!NavigationHelper.IsUsingGamepad)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    ButtonImage buttonImage = buttons[i];
                    GameUIButton button = buttons[i].button;
                    // Trigger is checked before hover, so a click on a button picks its emote and
                    // stops the loop at the first match.
                    if (button.TryTrigger(inputSignal))
                    {
                        CosmeticSlotType slotType = SlotTypeIndexMap[i];
                        OnEmoteButtonSelected?.Invoke(slotType);
                        return true;
                    }

                    if (button.IsGameUIComponent(inputSignal.GameUI))
                    {
                        if (inputSignal.InputName == GameInputName.PointerEnter)
                        {
                            SetSelectedEntry(buttonImage);
                            return true;
                        }

                        if (inputSignal.InputName == GameInputName.PointerExit)
                        {
                            // Pointer exit clears the selection whichever button it came from.
                            SetSelectedEntry(null);
                            return true;
                        }
                    }
                }
            }
            else
            {
                // Stick input is always consumed; a null result keeps the current selection, and a
                // disabled button clears it.
                if (inputSignal.InputName == GameInputName.LeftStickGeneric ||
                    inputSignal.InputName == GameInputName.RightStickGeneric)
                {
                    ButtonImage selectedEntry = RadialDisplayHelper.GetSelectedStickInput(buttons, inputSignal.ValueVector2, innerIndicator, innerRadius);
                    if (selectedEntry != null)
                    {
                        if (selectedEntry.button.State == GameUIButton.StateType.Enabled)
                        {
                            SetSelectedEntry(selectedEntry);
                        }
                        else
                        {
                            SetSelectedEntry(null);
                        }
                    }

                    return true;
                }

                // A with nothing selected is still consumed, raises nothing and does not close the
                // screen.
                if (inputSignal.InputName == GameInputName.AGeneric)
                {
                    for (int i = 0; i < buttons.Count; i++)
                    {
                        if (buttons[i].selected)
                        {
                            CosmeticSlotType slotType = SlotTypeIndexMap[i];
                            OnEmoteButtonSelected?.Invoke(slotType);
                            break;
                        }
                    }

                    return true;
                }
            }

            // Reached in either mode when earlier checks did not consume the input; with a mouse,
            // a click that hit no button closes the screen.
            if (inputSignal.InputName == GameInputName.Click ||
                inputSignal.InputName == GameInputName.EscapeScreen ||
                inputSignal.InputName == GameInputName.BGeneric ||
                inputSignal.InputName == GameInputName.EmotePlayScreen)
            {
                OnCloseScreen?.Invoke();
                return true;
            }

            return false;
        }
    }
}
