/*
 * Drives the swap screen, which shows one of three layouts: an ability on the right card, a piece
 * of equipment on the left or right card, or a vestige action message with no card. Each Set
 * overload switches the cards and the four labels on or off, moves the container, starts an intro
 * video and stores the matching outro clip, which Clear later plays before the screen hides.
 * Initialize wires both cards' hover callbacks to this screen's events, and ShowInitialTooltip
 * depends on that wiring to raise the first hover. ApplyScreenInput then handles input while the
 * screen is visible. It is gated in turn by the opening, video, locked and required-modification
 * flags.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using FMODUnity;
using static LansaLix.LocalizationSystem;
using static LansaLix.LocalizationSystem.State;
using LansaLix.SharedDataLoader;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LansaLix
{
   public sealed class SwapScreenVisual : BaseScreenVisual
   {
      /// <summary>
      /// Name returned by GetResourceName.
      /// </summary>
      public const string ResourceName = "SwapScreenVisual";


      /// <summary>
      /// Each Set overload sets its anchoredPosition: x is rightOffset, leftOffset or 0, depending
      /// on which card is visible.
      /// </summary>
      [SerializeField] private RectTransform containerRt;

      [Header("Video")]
      [SerializeField] private VideoPlayer videoPlayer;
      /// <summary>
      /// Update hides the whole screen whenever this canvas's GameObject is inactive, and
      /// IsTweenableActive reports the same flag.
      /// </summary>
      [SerializeField] private CanvasGroup tweenableCanvas;
      [SerializeField] private UnityEngine.Animation videoAnimation;

      /// <summary>
      /// Clips come in intro and outro pairs, one pair per layout; each Set plays the intro and
      /// keeps the outro for Clear.
      /// </summary>
      [SerializeField] private VideoClip abilitySwapIntroVideoClip;
      [SerializeField] private VideoClip abilitySwapOutroVideoClip;

      [SerializeField] private VideoClip consumableSwapIntroVideoClip;
      [SerializeField] private VideoClip consumableSwapOutroVideoClip;

      [SerializeField] private VideoClip vestigeSwapIntroVideoClip;
      [SerializeField] private VideoClip vestigeSwapOutroVideoClip;

      [SerializeField] private VideoClip vestigeActionIntroVideoClip;
      [SerializeField] private VideoClip vestigeActionOutroVideoClip;

      [Header("Text Fields")]
      [SerializeField] private TextMeshProUGUI abilitySwapLabel;
      [SerializeField] private TextMeshProUGUI consumableSwapLabel;
      [SerializeField] private TextMeshProUGUI vestigeSwapLabel;
      [SerializeField] private TextMeshProUGUI vestigeActionLabel;

      /// <summary>
      /// The vestige action Set replaces its StringReference with one of the LocalizedStrings
      /// below, picked by modification type.
      /// </summary>
      [SerializeField] private LocalizeStringEvent vestigeActionLocEvent;

      [SerializeField] private LocalizedString vestigeDuplicateLocString;
      [SerializeField] private LocalizedString vestigeDuplicate3xLocString;
      [SerializeField] private LocalizedString vestigeDestroyGainKwillingsLocString;
      [SerializeField] private LocalizedString vestigeDestroyGainStatsLocString;
      [SerializeField] private LocalizedString vestigeDestroyGainSetsLocString;
      [SerializeField] private LocalizedString vestigeSelectGainSetsLocString;
      [SerializeField] private LocalizedString vestigeDestroyGainDoubleSetsLocString;

      /// <summary>
      /// SetCurrentLanguage applies these to the labels' lineSpacing; for the zh-CN locale,
      /// chineseLineSpacing replaces both defaults.
      /// </summary>
      [SerializeField] private float defaultSwapLineSpacing;
      [SerializeField] private float defaultActionLineSpacing;
      [SerializeField] private float chineseLineSpacing;

      /// <summary>
      /// Raised to ask the owner to close the screen, on B, Click or EscapeScreen, and only when no
      /// modification is required.
      /// </summary>
      public Action OnCloseScreenInput;
      /// <summary>
      /// Receives the hovered vestige set state together with the card the icon belongs to.
      /// </summary>
      public Action<VestigeSetState, CardUI> OnVestigeIconHovered;
      public Action OnVestigeIconUnhovered;
      public Action<CardUI> OnCardHovered;
      public Action OnCardUnhovered;

      /// <summary>
      /// Initialize switches every container to the HudInspect state.
      /// </summary>
      [SerializeField] private List<InputIconContainerUI> selectHudInputIconContainers = new();

      [Header("Audio")]
      [SerializeField]
      private EventReference onOpenScreenSfx;
      public EventReference OnOpenScreenSfx => onOpenScreenSfx;

      [SerializeField]
      private EventReference onCloseScreenSfx;
      public EventReference OnCloseScreenSfx => onCloseScreenSfx;

      private readonly VideoPlayerHelper videoPlayerHelper = new();
      /// <summary>
      /// Outro clip stored by the last Set. When it is null, Clear hides the screen at once instead
      /// of playing an outro.
      /// </summary>
      private VideoClip outroVideoToPlay;

      /// <summary>
      /// Only the vestige action overload sets this, and Clear resets it. While it is true, B,
      /// Click and EscapeScreen do not close the screen.
      /// </summary>
      private bool requireModificationTaken;

      [Header("Canvas properties")]
      [SerializeField] private CardUI leftCardUI;
      [SerializeField] private CardUI rightCardUI;
      /// <summary>
      /// Container x offset used when the left card is shown; rightOffset is used when the right
      /// card is shown.
      /// </summary>
      [SerializeField, Range(-500, 500)] private float leftOffset;
      [SerializeField, Range(-500, 500)] private float rightOffset;

      /// <summary>
      /// Tracks whether the Y toggle currently targets the card (true) or a vestige icon (false).
      /// The hover callbacks update it only while tooltips are shown.
      /// </summary>
      private bool isFocusedOnCard = true;
      private bool isShowingTooltips = true;
      /// <summary>
      /// Changed through SetLocked. While it is true, FirstGamepadSelectable is null and
      /// ApplyScreenInput passes input on.
      /// </summary>
      private bool isLocked;

      public override string GetResourceName()
      {
         return ResourceName;
      }

      /// <summary>
      /// Prefers the visible item card, then the right card if it is active. Returns null when
      /// locked, or when neither card is shown, as in the vestige action layout.
      /// </summary>
      public override Selectable FirstGamepadSelectable
      {
         get
         {
            if(isLocked)
            {
               return null;
            }

            var itemCardUi = GetItemCardUI();
            if(itemCardUi != null)
            {
               return itemCardUi.Button.GetSelectable();
            }

            var abilityCardUi = GetAbilityCardUI();
            if(abilityCardUi.gameObject.activeSelf)
            {
               return abilityCardUi.Button.GetSelectable();
            }

            return null;
         }
      }

      public bool IsTweenableActive => tweenableCanvas.gameObject.activeSelf;

      public bool IsVideoPlaying => videoPlayerHelper.IsPlaying();
      public bool IsOutroVideoPlaying => IsVideoPlaying && videoPlayer.clip == outroVideoToPlay;
      /// <summary>
      /// The ability and vestige action Set overloads set this. It stays true until Update sees the
      /// video playing, and during that window ApplyScreenInput consumes every input.
      /// </summary>
      public bool IsScreenOpening { get; private set; }

      public void Update()
      {
         // This check runs every frame, so deactivating the tweenable canvas hides the screen on
         // the next Update.
         if(!tweenableCanvas.gameObject.activeSelf)
         {
            SetVisible(false);
         }

         // Clears the opening flag once the intro is actually playing, which lets ApplyScreenInput
         // reach its IsVideoPlaying check.
         if(IsScreenOpening && IsVideoPlaying)
         {
            IsScreenOpening = false;
         }
      }

      public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb,
         IReadonly setLocalizationRo)
      {
         // Vestige-icon hovers are forwarded with the source card attached. They are ignored while
         // tooltips are off, and a hover moves the Y toggle state to the icon side.
         leftCardUI.OnVestigeIconHovered = (VestigeSetState set) =>
         {
            if (isShowingTooltips)
            {
               isFocusedOnCard = false;
               OnVestigeIconHovered?.Invoke(set, leftCardUI);
            }
         };
         // The bool passed by the card is dropped, and unhovers are forwarded whatever
         // isShowingTooltips is.
         leftCardUI.OnVestigeIconUnhovered = (bool _) => { OnVestigeIconUnhovered?.Invoke(); };
         leftCardUI.OnCardHovered = (CardUI cardUI) =>
         {
            if (isShowingTooltips)
            {
               isFocusedOnCard = true;
               OnCardHovered?.Invoke(cardUI);
            }
         };

         leftCardUI.OnCardUnhovered = () => { OnCardUnhovered?.Invoke(); };


         // Same forwarding as for the left card, tagged with rightCardUI.
         rightCardUI.OnVestigeIconHovered = (VestigeSetState set) =>
         {
            if (isShowingTooltips)
            {
               isFocusedOnCard = false;
               OnVestigeIconHovered?.Invoke(set, rightCardUI);
            }
         };

         rightCardUI.OnVestigeIconUnhovered = (bool _) => { OnVestigeIconUnhovered?.Invoke(); };

         rightCardUI.OnCardHovered = (CardUI cardUI) =>
         {
            if (isShowingTooltips)
            {
               isFocusedOnCard = true;
               OnCardHovered?.Invoke(cardUI);
            }
         };

         rightCardUI.OnCardUnhovered = () => { OnCardUnhovered?.Invoke(); };

         leftCardUI.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
         rightCardUI.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
         // Both cards show B and Y hints, which match the close and focus-toggle inputs handled in
         // ApplyScreenInput.
         leftCardUI.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowYHints);
         rightCardUI.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowYHints);

         // The helper receives the four outro clips along with the player and the tweenable
         // canvas.
         videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, new VideoClip[] { abilitySwapOutroVideoClip, consumableSwapOutroVideoClip, vestigeSwapOutroVideoClip,
            vestigeActionOutroVideoClip });
         // Links the two card buttons horizontally for gamepad navigation.
         NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, leftCardUI.Button, rightCardUI.Button);
         foreach (var container in selectHudInputIconContainers)
         {
            container.SetState(InputIconContainerUI.State.HudInspect);
         }
      }

      protected override void OnDestroyInternal()
      {
         videoPlayerHelper.Deinitialize();
      }

      /// <summary>
      /// The right card holds the ability in the ability layout, so it is returned whether or not
      /// it is active.
      /// </summary>
      public CardUI GetAbilityCardUI()
      {
         return rightCardUI;
      }

      /// <summary>
      /// The left card wins when both are active. Returns null when neither is active, as in the
      /// vestige action layout.
      /// </summary>
      public CardUI GetItemCardUI()
      {
         if (leftCardUI.gameObject.activeSelf)
         {
            return leftCardUI;
         }
         if (rightCardUI.gameObject.activeSelf)
         {
            return rightCardUI;
         }

         return null;
      }

      /// <summary>
      /// Plays the stored outro through the video animation if a Set stored one, and otherwise
      /// hides at once. Clearing the stored clip means a second Clear only hides the screen.
      /// </summary>
      public void Clear()
      {
         if (outroVideoToPlay != null)
         {
            videoPlayerHelper.PlayVideo(outroVideoToPlay, videoAnimation, "SwapScreen_Outro");
         }
         else
         {
            SetVisible(false);
         }

         outroVideoToPlay = null;

         // Resetting this lets the next screen close normally.
         requireModificationTaken = false;
      }

      /// <summary>
      /// Ability layout: only the right card and the ability label are shown, and the container
      /// moves to rightOffset.
      /// </summary>
      public void Set(EntityHandle playerEntityHandle, AbilityData abilityData, ILocalizationParameterContext localizationContext)
      {
         leftCardUI.gameObject.SetActive(false);
         rightCardUI.gameObject.SetActive(true);
         abilitySwapLabel.gameObject.SetActive(true);
         consumableSwapLabel.gameObject.SetActive(false);
         vestigeSwapLabel.gameObject.SetActive(false);
         vestigeActionLabel.gameObject.SetActive(false);

         rightCardUI.Set(abilityData, playerEntityHandle, false, false, localizationContext);
         containerRt.anchoredPosition = new Vector3(rightOffset, 0);

         // Set before the intro starts, so input is consumed until Update sees the video playing.
         IsScreenOpening = true;
         videoPlayerHelper.PlayVideo(abilitySwapIntroVideoClip, videoAnimation, "SwapScreen_Intro");

         outroVideoToPlay = abilitySwapOutroVideoClip;

         ShowInitialTooltip();
      }

      /// <summary>
      /// Equipment layout: an EquipmentType of WorldItem counts as consumable and goes to the right
      /// card with the consumable label. Any other type goes to the left card with the vestige
      /// label.
      /// </summary>
      public void Set(EntityHandle playerEntityHandle, EquipmentData equipmentData, EntityHandle itemEntityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, ILocalizationParameterContext localizationContext)
      {
         var isConsumable = equipmentData.EquipmentType == EquipmentType.WorldItem;

         var containerPos = Vector3.zero;
         leftCardUI.gameObject.SetActive(!isConsumable);
         rightCardUI.gameObject.SetActive(isConsumable);

         abilitySwapLabel.gameObject.SetActive(false);
         consumableSwapLabel.gameObject.SetActive(isConsumable);
         vestigeSwapLabel.gameObject.SetActive(!isConsumable);
         vestigeActionLabel.gameObject.SetActive(false);

         // The mastered flag is computed once and passed to whichever card is filled.
         var masteredVestige = InventoryDBHelper.IsVestigeMastered(playerEntityHandle, equipmentData, worldEngineRo, worldStateRo, assetLibrary);
         var unitCombatDb = worldStateRo.GetUnitCombatDBRo();

         if (isConsumable)
         {
            rightCardUI.Set(equipmentData, itemEntityHandle, equipmentData.GetEquipmentAttributeStatEntries(), masteredVestige, -1L, true, false, playerEntityHandle, unitCombatDb, localizationContext);
            containerPos.x = rightOffset;

            rightCardUI.FocusNavigation();
         }
         else
         {
            leftCardUI.Set(equipmentData, itemEntityHandle, equipmentData.GetEquipmentAttributeStatEntries(), masteredVestige, -1L, true, false, playerEntityHandle, unitCombatDb, localizationContext);
            containerPos.x = leftOffset;

            leftCardUI.FocusNavigation();
         }

         // Example: a WorldItem gives x = rightOffset and any other type gives x = leftOffset,
         // while y stays 0.
         containerRt.anchoredPosition = containerPos;

         videoPlayerHelper.PlayVideo(isConsumable ? consumableSwapIntroVideoClip : vestigeSwapIntroVideoClip,
            videoAnimation, "SwapScreen_Intro");

         outroVideoToPlay = isConsumable ? consumableSwapOutroVideoClip : vestigeSwapOutroVideoClip;

         ShowInitialTooltip();
      }

      /// <summary>
      /// Vestige action layout: no card, only the action label, whose text depends on the
      /// modification type. setRequireModificationTaken stops input from closing the screen.
      /// </summary>
      public void Set(VestigeModificationType vestigeModificationType, bool setRequireModificationTaken, Locale locale)
      {
         leftCardUI.gameObject.SetActive(false);
         rightCardUI.gameObject.SetActive(false);
         abilitySwapLabel.gameObject.SetActive(false);
         consumableSwapLabel.gameObject.SetActive(false);
         vestigeSwapLabel.gameObject.SetActive(false);
         vestigeActionLabel.gameObject.SetActive(true);

         // Modification types not listed here get a new, empty LocalizedString.
         vestigeActionLocEvent.StringReference = vestigeModificationType switch
         {
            VestigeModificationType.DuplicateVestige => vestigeDuplicateLocString,
            VestigeModificationType.DuplicateVestige3X => vestigeDuplicate3xLocString,
            VestigeModificationType.DestroyVestigeGainKwillingsByRarity => vestigeDestroyGainKwillingsLocString,
            VestigeModificationType.DestroyVestigeGainStatsPermanently => vestigeDestroyGainStatsLocString,
            VestigeModificationType.DestroyVestigeGainSetsPermanently => vestigeDestroyGainSetsLocString,
            VestigeModificationType.SelectVestigeGainSetsPermanently => vestigeSelectGainSetsLocString,
            VestigeModificationType.DestroyVestigeGainDoubleSetsPermanently => vestigeDestroyGainDoubleSetsLocString,
            _ => new LocalizedString()
         };

         containerRt.anchoredPosition = Vector3.zero;
         IsScreenOpening = true;
         videoPlayerHelper.PlayVideo(vestigeActionIntroVideoClip, videoAnimation, "SwapScreen_Intro");

         outroVideoToPlay = vestigeActionOutroVideoClip;
         requireModificationTaken = setRequireModificationTaken;
         // Only this layout applies locale line spacing; the other layouts leave spacing
         // unchanged.
         SetCurrentLanguage(locale);
      }

      private void ShowInitialTooltip()
      {
         // Re-enables tooltips so the hover raised below is not ignored by the card callbacks.
         isShowingTooltips = true;
         var item = GetItemCardUI();
         if (item != null)
         {
            NavigationHelper.SetNavigationSelectable(item.Button.GetSelectable());
         }

         // The hover is raised only if the selection actually took. It runs through the Initialize
         // lambda, so isFocusedOnCard becomes true and the screen's OnCardHovered fires.
         if (item != null && NavigationHelper.IsCurrentlySelectedInNavigation(item.Button.GetSelectable()))
         {
            item.OnCardHovered?.Invoke(item);
         }
      }

      public void SetCurrentLanguage(Locale locale)
      {
         var swapLineSpacing = defaultSwapLineSpacing;
         var actionLineSpacing = defaultActionLineSpacing;

         // The comparison is an exact match on the code: zh-CN gets chineseLineSpacing, and any
         // other code, zh-TW included, keeps the defaults.
         if (locale.Identifier.Code == "zh-CN")
         {
            swapLineSpacing = actionLineSpacing = chineseLineSpacing;
         }

         abilitySwapLabel.lineSpacing = consumableSwapLabel.lineSpacing = vestigeSwapLabel.lineSpacing = swapLineSpacing;

         vestigeActionLabel.lineSpacing = actionLineSpacing;
      }

      public override void SetLocked(bool setLocked)
      {
         isLocked = setLocked;
      }

      /// <summary>
      /// Returns true when the input is consumed. A hidden screen returns false and an opening
      /// screen consumes everything. A playing video or the lock passes input on; otherwise the B
      /// close, card input (right before left), the Y focus toggle and the Click or EscapeScreen
      /// close are tried in that order.
      /// </summary>
      public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
      {
         if (!IsVisible())
         {
            return false;
         }
         if (IsScreenOpening)
         {
            return true;
         }
         if (IsVideoPlaying)
         {
            return false;
         }
         if (isLocked)
         {
            return false;
         }

         // Read before card handling, so the Y branch uses the card that is visible at this call.
         var itemCardUI = GetItemCardUI();

         // B closes the screen unless a vestige modification must be taken first; in that case B
         // falls through to the cards.
         if (inputSignal.InputName == GameInputName.BGeneric && !requireModificationTaken)
         {
            OnCloseScreenInput?.Invoke();
            return true;
         }

         if (rightCardUI.ApplyScreenInput(inputSignal))
         {
            return true;
         }

         if (leftCardUI.ApplyScreenInput(inputSignal))
         {
            return true;
         }

         // Y flips focus between the card and its first vestige icon. Example: with focus on the
         // card, Y sets isFocusedOnCard to false and selects the first active icon that has a set
         // state. Pressing Y again reselects FirstGamepadSelectable and raises the card hover
         // again.
         if (inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
         {
            isShowingTooltips = true;
            isFocusedOnCard = !isFocusedOnCard;
            if (isFocusedOnCard)
            {
               NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
               if (itemCardUI != null)
               {
                  itemCardUI.OnCardHovered?.Invoke(itemCardUI);
               }
               return true;
            }

            // If no icon qualifies, isFocusedOnCard stays false and the input falls through to the
            // checks below.
            if (itemCardUI != null)
            {
               foreach (var icon in itemCardUI.VestigeIcons)
               {
                  if (icon.gameObject.activeSelf && icon.VestigeSetState != null)
                  {
                     NavigationHelper.SetNavigationSelectable(icon.Button.GetSelectable());
                     OnVestigeIconHovered?.Invoke(icon.VestigeSetState, itemCardUI);
                     return true;
                  }
               }
            }
         }

         // When a modification is required, clicks and escape are not consumed.
         if (requireModificationTaken)
         {
            return false;
         }

         if (inputSignal.InputName == GameInputName.Click || inputSignal.InputName == GameInputName.EscapeScreen)
         {
            OnCloseScreenInput?.Invoke();
            return true;
         }

         return false;
      }
   }
}
