/*
 * Drives the view of the class select screen. The left side holds a grid of class buttons. The
 * right side shows the chosen class's name, description, starter ability slots, difficulty, icon,
 * 3D preview, background and banner. Initialize wires the child widgets and navigation, then calls
 * Redraw, which can be called again to refresh. Redraw pushes entry data into the buttons and the
 * detail panel and starts the background and banner sprite loads, which Update cross-fades in each
 * frame. Hovers and selections on widgets go out through the public Action fields, and
 * ApplyScreenInput gives each input signal to the first part that consumes it.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// The visual half of the character select screen. This presents the ability cards for each character class as well as their class bonus
    /// </summary>
    public sealed class ClassSelectScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "ClassSelect";
        public const string ResourceName = "ClassSelectScreenVisual";
        
        [SerializeField] private CharacterClassVisualData characterClassVisualData;

        /// <summary>
        /// Order must match the entries passed to Redraw, because button i shows entry i and any
        /// surplus on either side is ignored; the count also sizes the navigation grid built in
        /// Initialize.
        /// </summary>
        [SerializeField] private List<ClassButtonUI> classButtons = new List<ClassButtonUI>();
        /// <summary>
        /// Each staging image takes the newly loaded sprite and fades in over its final partner;
        /// HandleImageLoad then copies the sprite into the final image and hides the staging image.
        /// </summary>
        [SerializeField] private Image bgImageStaging;
        [SerializeField] private Image bgImage;
        [SerializeField] private Image bannerImageStaging;
        [SerializeField] private Image bannerImage;
        /// <summary>
        /// Slot i shows starter ability i of the selected class; slots beyond that class's starter
        /// count keep whatever they showed before.
        /// </summary>
        [SerializeField] private List<AbilityUI> abilityUIs = new List<AbilityUI>();
        [SerializeField, AssertNotNull] private ClassDifficultyUI classDifficultyUI;
        [SerializeField] private CharacterPreviewUI characterPreview;
        [SerializeField] private GameObject confirmButtonContainer;
        [SerializeField] private GameUIButton confirmButton;
        [SerializeField] private LocalizeStringEvent nameLocEvent;
        [SerializeField] private LocalizeStringEvent descriptionLocEvent;
        [SerializeField] private LocalizeStringEvent unlockDescriptionLocEvent;
        [SerializeField] private ArtemisTextButton unlockShowInLogbookButton;
        [SerializeField] private GameObject tutorialObject;
        [SerializeField] private Transform tooltipPos;
        [SerializeField] private CardUI abilityCard;
        [SerializeField] private TooltipUI classTooltip;
        [SerializeField] private InventoryItemUI classIconItemUI;

        [SerializeField] private GameUIButton xButton;

        [SerializeField] private InputIconContainerUI inputIconContainer;

        /// <summary>
        /// Serves both as the background helper's fade time and as the factor that speeds the final
        /// image's fade-out in HandleImageLoad.
        /// </summary>
        [SerializeField, Range(0f, 10f)] private float fadeTimeMultiplier = 2.5f;
        /// <summary>
        /// Minimum time a chosen class button keeps its navigation disabled before Update restores
        /// it, which limits how fast a held gamepad direction can step through classes.
        /// </summary>
        [SerializeField, Range(0.1f, 1f)] private float maxGamepadSelectionFrequencySeconds = 0.2f;

        public Action OnXButtonSelected;
        public Action OnRequestClassChange;
        public Action<CharacterClassData, bool> OnClassButtonSelected;
        public Action OnClassIconHovered;
        /// <summary>
        /// Initialize copies the current values of OnAbilityHovered, OnCardHovered and
        /// OnCardUnhovered into child widgets, so they must be assigned before it; later
        /// reassignment does not reach those widgets.
        /// </summary>
        public Action<AbilityUI> OnAbilityHovered;
        public Action<CardUI> OnCardHovered;
        public Action OnCardUnhovered;

        public Action OnShowInLogbookButtonSelected;

        /// <summary>
        /// Class button last selected, navigated to, or flagged as selected by Redraw;
        /// FirstGamepadSelectable prefers it.
        /// </summary>
        private GameUIButton currentClassSelection = null;
        /// <summary>
        /// Saved navigation of currentClassSelection while that button is held at
        /// Navigation.Mode.None; null when nothing waits to be restored.
        /// </summary>
        private Navigation? cachedClassGamepadNavigation = null;
        /// <summary>
        /// Seconds since navigation was last disabled; only InnerOnClassButtonSelectedOrNavigated
        /// resets it.
        /// </summary>
        private float classButtonTimer = 0f;

        private readonly AddressableSpriteHelper bgSpriteHelper = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper bannerSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// Left is the class grid, Right is the class icon and ability row; SetVisible resets it to
        /// Left.
        /// </summary>
        private ScreenRegion _currentScreenRegion;
        private enum ScreenRegion
        {
            Left,
            Right,
        }

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Falls back to the first class button when nothing has been selected yet, and to null
        /// when there are no buttons.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (currentClassSelection != null)
                {
                    return currentClassSelection.GetSelectable();
                }

                if (classButtons.Count > 0)
                {
                    return classButtons[0].Button.GetSelectable();
                }

                return null;
            }
        }

        public CharacterPreviewUI CharacterPreview => characterPreview;

        private ScreenRegion CurrentScreenRegion
        {
            get
            {
                return _currentScreenRegion;
            }
            set
            {
                if (_currentScreenRegion != value)
                {
                    _currentScreenRegion = value;
                }

                // Runs on every assignment, even when the region is unchanged, so SetVisible
                // always resyncs the icons: Right shows Return and Left shows Inspect.
                inputIconContainer.SetState(_currentScreenRegion == ScreenRegion.Right ? InputIconContainerUI.State.Return : InputIconContainerUI.State.Inspect);
            }
        }

        #region Autoplay Helpers
        public GameUIButton Autoplay_ConfirmButton => confirmButton;
        public GameUIButton Autoplay_CancelButton => xButton;
        public IReadOnlyList<ClassButtonUI> Autoplay_ClassButtons => classButtons;
        #endregion //Autoplay Helpers

        /// <summary>
        /// Advances both sprite cross-fades, then restores the cached navigation once the timer
        /// passes maxGamepadSelectionFrequencySeconds; the timer keeps growing after that, but
        /// nothing is cached then.
        /// </summary>
        void Update()
        {
            HandleImageLoad(bgSpriteHelper, bgImageStaging, bgImage);
            // The banner is handed to its helper with fading off and a zero fade time, unlike the
            // background.
            HandleImageLoad(bannerSpriteHelper, bannerImageStaging, bannerImage, false);

            classButtonTimer += Time.deltaTime;
            if (classButtonTimer > maxGamepadSelectionFrequencySeconds)
            {
                if (currentClassSelection != null && cachedClassGamepadNavigation != null)
                {
                    currentClassSelection.Button.navigation = cachedClassGamepadNavigation.Value;
                    cachedClassGamepadNavigation = null;
                }
            }
        }

        /// <summary>
        /// Advances the helper's load and fade on the staging image, then fades the final image out
        /// beneath it while the staging image is active and holds a sprite the final image lacks.
        /// </summary>
        private void HandleImageLoad(AddressableSpriteHelper spriteHelper, Image imgStaging, Image img, bool useFade = true)
        {
            spriteHelper.Update(imgStaging, null, 1f, useFade, useFade ? fadeTimeMultiplier : 0f);
            if (imgStaging.gameObject.activeSelf && imgStaging.sprite != null && imgStaging.sprite != img.sprite)
            {
                Color newColor = Color.white;
                // With multiplier 2.5, staging alpha from 0 to 0.6 keeps the final alpha at 1,
                // staging alpha 0.8 gives (1 - 0.8) × 2.5 = 0.5, and staging alpha 1 gives 0,
                // which triggers the swap below.
                newColor.a = Mathf.Clamp01((1f - imgStaging.color.a) * fadeTimeMultiplier); // dirty hack so fade time is closer to what we desire, since animation curve is non-linear
                img.color = newColor;
                // Once the staging image is opaque, the final image takes its sprite at full white
                // and the staging image is hidden, so the check above stops matching until the
                // next load.
                if (Mathf.Approximately(newColor.a, 0f))
                {
                    img.sprite = imgStaging.sprite;
                    img.color = Color.white;
                    imgStaging.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Must run before Redraw or input handling. It gives every child widget the shared asset
        /// and event databases, hooks widget events to the public callbacks, draws the given
        /// entries, then builds gamepad navigation over the drawn buttons.
        /// </summary>
        public void Initialize(IReadOnlyList<ClassSelectButtonEntry> classEntries, EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, AbilityDB.IReadonly abilityDbRo, StatusEffectDB.IReadonly statusEffectDbRo, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, ResourceRegistrySystem.State.IReadonly setResourcesRo, LocalizationSystem.State.IReadonly setLocalizationRo, SharedDataLoader.AssetLibrary setAssetLibrary)
        {
            GlobalGameData globalGameData = setAssetLibrary.GetOrLoadGlobalGameData();

            classTooltip.Initialize(setClientAssetDb, setEventDb, setLocalizationRo, null);
            classTooltip.Clear();
            bgSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);
            bannerSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);

            for (int i = 0; i < classButtons.Count; i++)
            {
                ClassButtonUI button = classButtons[i];
                // The lambdas capture this iteration's own button local, so each button reports
                // itself; a selection passes fromNavigation false and a nav-enter passes true.
                button.OnSelected = (CharacterClassData classData) =>
                {
                    InnerOnClassButtonSelectedOrNavigated(button, classData, false);
                };
                button.OnNavEnter = (CharacterClassData classData) =>
                {
                    InnerOnClassButtonSelectedOrNavigated(button, classData, true);
                };
                button.Initialize(setEntHandle, setClientAssetDb, setEventDb);
            }

            // These lambdas read OnClassIconHovered when they fire, so that callback may be
            // assigned after Initialize.
            classIconItemUI.OnSelfHovered = (_) => OnClassIconHovered?.Invoke();
            classIconItemUI.OnSelfNavEnter = (_) => OnClassIconHovered?.Invoke();
            classIconItemUI.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb);
            classIconItemUI.ResetItem();

            foreach (AbilityUI abilityUI in abilityUIs)
            {
                abilityUI.OnSelfHovered = OnAbilityHovered;
                abilityUI.OnSelfNavEnter = OnAbilityHovered;
                abilityUI.Initialize(setClientAssetDb, setEventDb);
            }

            abilityCard.OnCardHovered = OnCardHovered;
            abilityCard.OnCardUnhovered = OnCardUnhovered;
            abilityCard.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);

            characterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
            // Staging images start hidden; Redraw shows them again just before starting new sprite
            // loads.
            bannerImageStaging.gameObject.SetActive(false);
            bgImageStaging.gameObject.SetActive(false);

            Redraw(setEntHandle, classEntries, abilityDbRo, statusEffectDbRo, unitCombatDbRo, worldGenerationDbRo, globalGameData);

            inputIconContainer.SetState(InputIconContainerUI.State.Inspect);

            // The pooled list is returned when the using block ends, so no reference to it may
            // outlive the block.
            using (GenericPools.GetList(out List<GameUIButton> list))
            {
                foreach (ClassButtonUI classButtonUI in classButtons)
                {
                    list.Add(classButtonUI.Button);
                }

                // The grid size argument is half the button count by integer division; for
                // example, 8 buttons give 4 and 7 give 3.
                NavigationHelper.SetGridButtonNavigationRowFirst(list, classButtons.Count / 2, false);

                // The same pooled list is reused for the right-hand row, with the class icon first
                // and then the abilities in slot order, linked horizontally.
                list.Clear();
                list.Add(classIconItemUI.GetGameUIButton());
                foreach (AbilityUI abilityUI in abilityUIs)
                {
                    list.Add(abilityUI.GetGameUIButton());
                }

                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, list);
            }
        }

        public override void SetVisible(bool visible)
        {
            base.SetVisible(visible);
            characterPreview.SetVisible(visible);
            CurrentScreenRegion = ScreenRegion.Left;
        }
        
        public void DisableXButton()
        {
            xButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Pairs buttons with entries by index up to the shorter count, and fills the detail panel
        /// from the entry flagged IsSelected, where the last flagged entry wins. Confirm shows only
        /// for unlocked classes. Locked classes show the unlock text, plus the logbook button when
        /// the quest is available and the world is not the intro stage; the intro stage also shows
        /// the tutorial object.
        /// </summary>
        public void Redraw(EntityHandle playerHandle, IReadOnlyList<ClassSelectButtonEntry> classEntries, AbilityDB.IReadonly abilityDbRo, StatusEffectDB.IReadonly statusEffectDbRo, UnitCombatDB.IReadonly unitCombatDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            bool isCurrentWorldIntroStage = WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRo, globalGameData);

            tutorialObject.SetActive(isCurrentWorldIntroStage);

            CharacterClassData classData = null;
            for (int i = 0; i < classButtons.Count && i < classEntries.Count; i++)
            {
                ClassButtonUI classButtonUI = classButtons[i];
                ClassSelectButtonEntry classEntry = classEntries[i];
                classButtonUI.Set(classEntry);
                if (classEntry.IsSelected)
                {
                    currentClassSelection = classButtonUI.Button;
                    classData = classEntry.characterClassData;
                    confirmButtonContainer.SetActive(classEntry.IsUnlocked);
                    unlockDescriptionLocEvent.gameObject.SetActive(!classEntry.IsUnlocked);
                    unlockShowInLogbookButton.gameObject.SetActive(!classEntry.IsUnlocked && !isCurrentWorldIntroStage && classEntry.IsQuestAvailable);
                }
            }

            // With no selected entry the buttons are already updated, but the panel, preview and
            // sprites keep the previous class.
            if (classData == null)
            {
                Log.Error(LogGroups.UI, "Selected class is null in the class select screen; should not be possible at this point");
                
                return;
            }

            CharacterClassType characterClassType = classData.ClassType; 

            LocalizationHelper.SetLocalization(nameLocEvent, classData.NameKey, classData.GetType());
            LocalizationHelper.SetLocalization(descriptionLocEvent, classData.DescriptionKey, classData.GetType());
            LocalizationHelper.SetLocalization(unlockDescriptionLocEvent, classData.UnlockDescriptionKey, classData.GetType());

            IReadOnlyList<AbilityData> startingAbilities = classData.StarterAbilities;
            for (int i = 0; i < abilityUIs.Count && i < startingAbilities.Count; i++)
            {
                AbilityUI abilityUI = abilityUIs[i];
                AbilityData abilityData = startingAbilities[i];
                abilityUI.SetAbility(playerHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, i, false, abilityData, abilityDbRo, statusEffectDbRo, unitCombatDbRo, true, false, true);
            }

            if (characterClassType != characterPreview.CharacterClassTypeOverride)
            {
                // If changing characters, reset rotation seems nicer
                characterPreview.ResetPlayerModelRotation();
            }

            characterPreview.SetCharacterClassTypeOverride(characterClassType);
            // Staging images are shown again so the sprites requested next can fade in over the
            // current ones.
            bannerImageStaging.gameObject.SetActive(true);
            bgImageStaging.gameObject.SetActive(true);

            bannerSpriteHelper.StartSpriteLoad(classData.AssetAddressClassSelectTopBanner);
            bgSpriteHelper.StartSpriteLoad(classData.AssetAddressClassSelectBackground);

            classDifficultyUI.Set(classData);

            classIconItemUI.SetCharacterClassData(playerHandle, classData);
            classIconItemUI.SetButtonState(true);

            // Hiding the tooltip before raising OnClassIconHovered means that a ShowTooltip call
            // made in response is not skipped by its already-shown check.
            classTooltip.gameObject.SetActive(false);
            OnClassIconHovered?.Invoke();
            NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
        }

        /// <summary>
        /// Does nothing while the tooltip is already shown, so it keeps its content until ShowCard
        /// or Redraw hides it. Otherwise it replaces the card with the tooltip anchored at
        /// tooltipPos and raises OnCardUnhovered, because the card is gone.
        /// </summary>
        public void ShowTooltip(StatusEffectData statusEffectData, EntityHandle playerHandle, ClientUnitState.IReadOnly clientUnitStateRo, ILocalizationParameterContext localizationContext)
        {
            if (classTooltip.gameObject.activeSelf)
            {
                return;
            }

            classTooltip.gameObject.SetActive(true);
            abilityCard.gameObject.SetActive(false);
            Vector3 tooltipPosition = tooltipPos.position;
            classTooltip.Set(playerHandle, playerHandle, statusEffectData, null, statusEffectData.GetAdditionalHelperDatas(), clientUnitStateRo, localizationContext, tooltipPosition, tooltipPosition, TooltipAnchor.MiddleTop);
            OnCardUnhovered?.Invoke();
        }

        /// <summary>
        /// The reverse of ShowTooltip: it fills and shows the card and hides the tooltip, then
        /// raises unhover before hover so listeners drop the previous card's state before getting
        /// the new one.
        /// </summary>
        public void ShowCard(AbilityData abilityData, EntityHandle playerHandle, ILocalizationParameterContext localizationContext)
        {
            abilityCard.Set(abilityData, playerHandle, false, false, localizationContext);
            classTooltip.gameObject.SetActive(false);
            abilityCard.gameObject.SetActive(true);
            OnCardUnhovered?.Invoke();
            OnCardHovered?.Invoke(abilityCard);
        }

        /// <summary>
        /// Sorts in place in the visual data's order, then drops classes absent from its visual
        /// list; walking backwards keeps the unvisited indices valid after each RemoveAt.
        /// </summary>
        public void SortAndPruneClassEntries(List<ClassSelectButtonEntry> entries)
        {
            characterClassVisualData.SortClassEntries(entries);

            for (int i = entries.Count - 1; i >= 0; i--)
            {
                CharacterClassData characterClassData = entries[i].characterClassData;
                bool inVisualList = characterClassVisualData.IsClassInVisualList(characterClassData.Guid);
                if (!inVisualList)
                {
                    entries.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Throttles gamepad movement by caching the new button's navigation and setting it to
        /// None, so a held direction cannot leave that button until Update restores it. A previous
        /// button still holding a cache is restored first; otherwise it would stay at None and its
        /// cache would be overwritten.
        /// </summary>
        private void InnerOnClassButtonSelectedOrNavigated(ClassButtonUI button, CharacterClassData classData, bool fromNavigation)
        {
            if (currentClassSelection != null && currentClassSelection != button.Button && cachedClassGamepadNavigation != null)
            {
                currentClassSelection.Button.navigation = cachedClassGamepadNavigation.Value;
                cachedClassGamepadNavigation = null;
            }

            currentClassSelection = button.Button;

            Navigation currentNavigation = currentClassSelection.Button.navigation;
            // Buttons already at None are skipped, so selecting the same button again never caches
            // the None it was given.
            if (currentNavigation.mode != Navigation.Mode.None)
            {
                cachedClassGamepadNavigation = currentClassSelection.Button.navigation;
                Navigation newNavigation = new Navigation()
                {
                    mode = Navigation.Mode.None
                };
                currentClassSelection.Button.navigation = newNavigation;
                classButtonTimer = 0f;
            }

            OnClassButtonSelected?.Invoke(classData, fromNavigation);
        }

        /// <summary>
        /// Offers the signal to handlers in a fixed priority and returns true at the first one that
        /// consumes it.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // X toggles between the class grid and the icon and ability row. B does the same only
            // from the right region, so there it returns to the grid instead of reaching the close
            // check at the end.
            if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric) || (inputSignal.InputName == GameInputName.BGeneric && CurrentScreenRegion == ScreenRegion.Right))
            {
                switch (CurrentScreenRegion)
                {
                    case ScreenRegion.Left:
                        CurrentScreenRegion = ScreenRegion.Right;
                        NavigationHelper.SetNavigationSelectable(classIconItemUI.GetGameUIButton().GetSelectable());
                        return true;
                    case ScreenRegion.Right:
                        CurrentScreenRegion = ScreenRegion.Left;
                        NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
                        return true;
                    default:
                        break;
                }
            }

            if (confirmButton.TryTrigger(inputSignal))
            {
                OnRequestClassChange?.Invoke();
                return true;
            }
            
            // Y also opens the logbook, but only while the logbook button is visible.
            if (unlockShowInLogbookButton.TryTrigger(inputSignal) || ((unlockShowInLogbookButton.gameObject.activeSelf && inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))))
            {
                OnShowInLogbookButtonSelected?.Invoke();
                return true;
            }

            foreach (ClassButtonUI classButton in classButtons)
            {
                if (classButton.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            if (abilityCard.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            if (classIconItemUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            foreach (AbilityUI abilityUI in abilityUIs)
            {
                if (abilityUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            if (characterPreview.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            // Once DisableXButton hides the button, X, Escape and B no longer close the screen
            // here.
            if (xButton.gameObject.activeSelf)
            {
                if (xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
                {
                    OnXButtonSelected?.Invoke();
                    return true;
                }
            }
            return false;
        }
    }
}
