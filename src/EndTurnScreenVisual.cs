/*
 * Drives the bottom-HUD end-turn toggle and the class-passive and trinket slots, turning input
 * signals into callbacks that a screen owner subscribes to. Initialize must run once before Set:
 * it records the button's untoggled look, hides both slots and reads the hold thresholds. Set,
 * SetTrinket and SetPassiveStatusEffect push game state in. ApplyScreenInput reads input and fires
 * the toggle, hover and details actions. Update reads the fields these write and, every frame,
 * sets the glow, gamepad frames, input prompts and hold ring. The state field changes only through
 * Set, so a press only reports the wanted state through OnEndTurnButtonPressed.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using FMODUnity;
using FixedPointy;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix {
    public sealed class EndTurnScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "EndTurnScreenVisual";
        [SerializeField] 
        private Image holdCircleBg;
        [SerializeField] 
        private Image holdCircleFill;
        [SerializeField]
        private GameUIToggle endTurnButton;
        [SerializeField]
        private Sprite endTurnToggledSprite;
        [SerializeField]
        private SpriteState endTurnToggledSpriteState;
        [SerializeField]
        private Image outOfManaGlow;
        [SerializeField]
        private Image classIcon;
        [SerializeField]
        private Image endTurnGamepadSelectionImage;
        [SerializeField]
        private InputIconUI endTurnInputIcon;
        [SerializeField, Header("Class Passive UI")] 
        private GameUIGeneric passiveUi;
        [SerializeField]
        private Image passiveArt;
        [SerializeField]
        private Transform passiveTooltipPos;
        [SerializeField]
        private GameObject passiveCountObj;
        [SerializeField]
        private UnityEngine.Localization.Components.LocalizeStringEvent passiveCountLabelLocEvent;
        [SerializeField]
        private Image classPassiveGamepadSelectionImage;
        [SerializeField]
        private InputIconContainerUI classPassiveInputIconContainer;
        [SerializeField, Header("Trinket UI")]
        private GameUIGeneric trinketUi;
        [SerializeField]
        private Image trinketArt;
        [SerializeField]
        private GameObject trinketCountObj;
        [SerializeField]
        private UnityEngine.Localization.Components.LocalizeStringEvent trinketCountLabelLocEvent;
        [SerializeField]
        private Image trinketGamepadSelectionImage;
        [SerializeField]
        private InputIconContainerUI trinketInputIconContainer;
        
        [SerializeField]
        private InputIconContainerUI selectHudInputIconContainer;
        
        [SerializeField]
        private InputIconContainerUI dPadDownInputIconContainer;
        
        /// <summary>
        /// Receives the state the button should move to, not the current one: Active maps to
        /// Inactive, and Inactive maps to Active.
        /// </summary>
        public Action<EndTurnScreenState> OnEndTurnButtonPressed;
        public Action<StatusEffectData, WorldHandle.Handle<WorldHandle.StatusEffect>, Vector3> OnPassiveHovered;
        public Action<TrinketData> OnTrinketHovered;
        public Action<TrinketData> OnTrinketDetailsRequested;
        public Action OnGeneralUnhovered;
        public Action OnTrinketUnhovered;

        /// <summary>
        /// One helper per image, so the three loads run on their own; Update hands each helper its
        /// image every frame.
        /// </summary>
        private readonly AddressableSpriteHelper classSpriteHelper = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper passiveSpriteHelper = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper trinketSpriteHelper = new AddressableSpriteHelper();
        
        /// <summary>
        /// Filled once by Initialize from the button's serialized look, so Set can switch back from
        /// the toggled sprites.
        /// </summary>
        private Sprite endTurnUntoggledSprite;
        private SpriteState endTurnUntoggledSpriteState;
        
        private EndTurnScreenState state;
        private bool initialized;
        private bool isOutOfMana;
        private bool isHovered;
        private TrinketData lastTrinketData;
        private StatusEffectData lastPassiveStatusEffectData;
        /// <summary>
        /// The -1 hashes are starting values, so the priming calls in Initialize normally pass the
        /// change check and set up both slots.
        /// </summary>
        private WorldHandle.Handle<WorldHandle.StatusEffect> lastPassiveHandle = WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid;
        private int lastTrinketHash = -1;
        private int lastPassiveHash = -1;
        private bool isTrinketTooltipActive;
        private bool isClassPassiveTooltipActive;
        private bool areAnyHudScreensSelectable;
        private bool isInPrologue;
        /// <summary>
        /// Seconds the Y button has been held, as polled from the input signal; it drives the hold
        /// ring and is zeroed by Set, by every toggle and while Locked.
        /// </summary>
        private double pressedInspectDuration;
        /// <summary>
        /// These defaults hold only until Initialize replaces them with the client properties.
        /// </summary>
        private float holdToPressButtonDuration = 1.0f;
        private float holdtoPressMinimumButtonDuration = 0.2f;
        
        private BottomHudLocation _currentBottomHudLocation= BottomHudLocation.NONE;

        public override string GetResourceName()
        {
            return ResourceName;
        }
        
        public BottomHudLocation CurrentBottomHudLocation
        {
            get => _currentBottomHudLocation;
            // Moving focus away from Trinket or ClassPassive closes a tooltip this class opened,
            // with the matching unhover action, and clears both flags. Assigning the same value
            // changes nothing.
            set
            {
                if (value != _currentBottomHudLocation)
                {
                    if(_currentBottomHudLocation == BottomHudLocation.Trinket || _currentBottomHudLocation == BottomHudLocation.ClassPassive)
                    {
                        // Only one unhover action fires, because the branches are if/else; the
                        // trinket check comes first.
                        if (isTrinketTooltipActive)
                        {
                            OnTrinketUnhovered?.Invoke();
                        }
                        else if (isClassPassiveTooltipActive)
                        {
                            OnGeneralUnhovered?.Invoke();
                        }
                        
                        isTrinketTooltipActive = isClassPassiveTooltipActive = false;
                    }
                }
                
                _currentBottomHudLocation = value;
            }
        }

        private void Update()
        {
            // The alpha follows the shared GlowHelper pulse. The glow shows only while Active, out
            // of mana and not hovered.
            outOfManaGlow.color = outOfManaGlow.color.SetAlpha(GlowHelper.GetAlpha());
            outOfManaGlow.gameObject.SetActive(state == EndTurnScreenState.Active && isOutOfMana && !isHovered);
            
            classSpriteHelper.Update(classIcon, null, 1.0f);
            passiveSpriteHelper.Update(passiveArt, null, 1.0f);
            trinketSpriteHelper.Update(trinketArt, null, 1.0f);
            
            classPassiveGamepadSelectionImage.gameObject.SetActive(CurrentBottomHudLocation == BottomHudLocation.ClassPassive);
            endTurnGamepadSelectionImage.gameObject.SetActive(CurrentBottomHudLocation == BottomHudLocation.EndTurnButton);
            trinketGamepadSelectionImage.gameObject.SetActive(CurrentBottomHudLocation == BottomHudLocation.Trinket);

            // The passive's inspect prompt hides while its tooltip is open, so the same X press is
            // not offered twice.
            classPassiveInputIconContainer.gameObject.SetActive(classPassiveGamepadSelectionImage.gameObject.activeSelf && !isClassPassiveTooltipActive);
            endTurnInputIcon.gameObject.SetActive(state == EndTurnScreenState.Active);
            trinketInputIconContainer.gameObject.SetActive(trinketGamepadSelectionImage.gameObject.activeSelf);
            
            // The select-HUD prompt appears only when focus is outside the end-turn screen
            // locations and some HUD screen can be selected.
            selectHudInputIconContainer.gameObject.SetActive(!BottomHudLocationHelper.IsEndTurnScreen(CurrentBottomHudLocation) && areAnyHudScreensSelectable);
            
            // Outside the prologue, the same focus rule gates the d-pad prompt.
            dPadDownInputIconContainer.gameObject.SetActive(!BottomHudLocationHelper.IsEndTurnScreen(CurrentBottomHudLocation) && isInPrologue == false);
            
            // The ring fills only between the two thresholds. With min 0.2 and max 1.0, holding
            // 0.6 s gives (0.6-0.2)/0.8 = 0.5; holding 0.1 s gives 0; holding 1.5 s clamps to 1.
            var holdValue = Math.Max(pressedInspectDuration - holdtoPressMinimumButtonDuration, 0);
            var difference = holdToPressButtonDuration - holdtoPressMinimumButtonDuration;
            // A difference of zero or less would make the division below meaningless, so the
            // thresholds must keep max above min.
            Log.Assert(LogGroups.Gameplay, difference > 0, "Hold to press value has a larger minimum than maximum value");
            holdCircleFill.fillAmount = pressedInspectDuration < holdtoPressMinimumButtonDuration ? 0.0f : Mathf.Clamp01((float)(holdValue / difference));

            holdCircleBg.gameObject.SetActive(holdCircleFill.fillAmount > Mathf.Epsilon && NavigationHelper.IsUsingGamepad); //if we're past holding threshold, we want to show the outline circle
        }

       
        /// <summary>
        /// Guarded by the initialized flag, so a second call cannot capture toggled sprites as the
        /// untoggled ones after Set has swapped them.
        /// </summary>
        public void Initialize(ClientAssetDB clientAssetDb, EventDB eventDb, ClientOnlyPropertiesData clientOnlyPropertiesData)
        {
            if (initialized)
            {
                return;
            }

            // This capture has to come before any Set; otherwise Active would assign still-empty
            // untoggled sprite fields.
            endTurnUntoggledSpriteState = endTurnButton.Button.spriteState;
            endTurnUntoggledSprite = endTurnButton.Button.image.sprite;

            initialized = true;

            passiveUi.gameObject.SetActive(false);
            passiveCountObj.SetActive(false);
            trinketUi.gameObject.SetActive(false);
            trinketCountObj.SetActive(false);
            
            classSpriteHelper.Initialize(clientAssetDb, eventDb);
            passiveSpriteHelper.Initialize(clientAssetDb, eventDb);
            trinketSpriteHelper.Initialize(clientAssetDb, eventDb);
            
            classIcon.gameObject.SetActive(false);
            // A null trinket or effect with count -1 hides each slot and its count and stores the
            // first hashes. No sprite load starts, because the entity handle is invalid.
            SetTrinket(null, -1, EntityHandle.InvalidEntity);
            SetPassiveStatusEffect(null, WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid, -1, EntityHandle.InvalidEntity);

            classPassiveInputIconContainer.SetState(InputIconContainerUI.State.Inspect);
            trinketInputIconContainer.SetState(InputIconContainerUI.State.Inspect);
            selectHudInputIconContainer.SetState(InputIconContainerUI.State.HudInspect);
            dPadDownInputIconContainer.SetState(InputIconContainerUI.State.Inspect);

            // The thresholds come as fixed-point values and are converted once here.
            holdtoPressMinimumButtonDuration = clientOnlyPropertiesData.EndTurnMinimumHoldThreshold.ToFloat();
            holdToPressButtonDuration = clientOnlyPropertiesData.EndTurnHoldThreshold.ToFloat();
        }

        public void SetInPrologue(bool setIsInPrologue)
        {
            isInPrologue = setIsInPrologue;
        }

        /// <summary>
        /// Locked hides the button. Active uses the untoggled sprites and Inactive the toggled
        /// ones. Because isOutOfMana defaults to false, a call without it also turns the glow off.
        /// </summary>
        public void Set(EndTurnScreenState setState, bool isOutOfMana = false)
        {
            state = setState;
            var isLocked = state == EndTurnScreenState.Locked;
            SetLocked(isLocked);
            endTurnButton.gameObject.SetActive(!isLocked);

            var isActive = state == EndTurnScreenState.Active;
            endTurnButton.Button.image.sprite = isActive ? endTurnUntoggledSprite : endTurnToggledSprite;
            endTurnButton.Button.spriteState = isActive ? endTurnUntoggledSpriteState : endTurnToggledSpriteState;

            // Hold progress from the previous state would otherwise carry into the new one.
            pressedInspectDuration = 0;
            
            SetMana(isOutOfMana);
        }

        public void SetMana(bool setIsOutOfMana)
        {
            isOutOfMana = setIsOutOfMana;
        }

        /// <summary>
        /// An empty address hides the class icon. Otherwise the load starts, and Update later hands
        /// classIcon to the helper.
        /// </summary>
        public void SetClass(CharacterClassData classData, EntityHandle entHandle)
        {
            var icon64Address = classData.AssetAddressIcon64;
            if (!string.IsNullOrEmpty(icon64Address))
            {
                classSpriteHelper.StartSpriteLoad(entHandle, icon64Address);
            }
            else
            {
                classIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Guid and count are hashed so that repeated per-frame calls with the same trinket do no
        /// UI work and start no new load. A count below 0 hides the count label, and 0 or more
        /// shows it. A null trinket hides the slot. An invalid player handle refreshes the slot but
        /// loads no sprite.
        /// </summary>
        public void SetTrinket(TrinketData trinketData, int optionalStackCount, EntityHandle playerEntityHandle)
        {
            var verifyHash = new VerifyHash(null);
            verifyHash.Advance(trinketData?.Guid ?? string.Empty);
            verifyHash.Advance(optionalStackCount);
            var newHash = verifyHash.hash;
            
            if (lastTrinketHash != newHash)
            {
                lastTrinketHash = newHash;
                lastTrinketData = trinketData;
                trinketUi.gameObject.SetActive(trinketData != null);
                
                var displayCount = optionalStackCount >= 0;
                trinketCountObj.SetActive(displayCount);
                LocalizationHelper.SetIntVariable(trinketCountLabelLocEvent, "count", optionalStackCount);
                
                if (trinketData != null && playerEntityHandle.IsValid)
                {
                    trinketSpriteHelper.StartSpriteLoad(playerEntityHandle, trinketData.AssetAddressIcon64);
                }
            }
        }

        /// <summary>
        /// Works like SetTrinket, but the status-effect handle is also hashed, so the same effect
        /// data on a new handle still refreshes. The data and handle are stored for the hover and
        /// X-press tooltips.
        /// </summary>
        public void SetPassiveStatusEffect(StatusEffectData passiveStatusEffectData, WorldHandle.Handle<WorldHandle.StatusEffect> passiveHandle, int optionalStackCount, EntityHandle entHandle)
        {
            var verifyHash = new VerifyHash(null);
            verifyHash.Advance(passiveStatusEffectData?.Guid ?? string.Empty);
            verifyHash.Advance(passiveHandle);
            verifyHash.Advance(optionalStackCount);
            var newHash = verifyHash.hash;
            if (lastPassiveHash != newHash)
            {
                lastPassiveHash = newHash;
                lastPassiveStatusEffectData = passiveStatusEffectData;
                lastPassiveHandle = passiveHandle;
                passiveUi.gameObject.SetActive(passiveStatusEffectData != null);
                
                var displayCount = optionalStackCount >= 0;
                passiveCountObj.SetActive(displayCount);
                LocalizationHelper.SetIntVariable(passiveCountLabelLocEvent, "count", optionalStackCount);
                
                if (passiveStatusEffectData != null && entHandle.IsValid)
                {
                    passiveSpriteHelper.StartSpriteLoad(entHandle, passiveStatusEffectData.AssetAddressIconClassPassive);
                }
            }
        }

        public void SetHudScreenState(bool setAreAnyHudScreensSelectable)
        {
            areAnyHudScreensSelectable = setAreAnyHudScreensSelectable;
        }

        /// <summary>
        /// Returns true when the signal is consumed. The end-turn toggle is checked first, then
        /// trinket and passive pointer signals, then the gamepad X and B presses.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // For End Turn button or hold to hard to inspect Y-button
            {
                // While Locked, no toggle or hover is processed; the hold ring is only kept empty.
                if (state != EndTurnScreenState.Locked)
                {
                    if (state == EndTurnScreenState.Active)
                    {
                        // For hard to hold Y-button to do stuff.
                        if (inputSignal.InputName == GameInputName.YGeneric)
                        {
                            // While Active, a reset reported by the signal empties the ring, and a
                            // polled duration between the thresholds updates it.
                            if (inputSignal.GetDidHoldActionResetValueForUI(GameInputName.YGeneric, holdtoPressMinimumButtonDuration, holdToPressButtonDuration))
                            {
                                pressedInspectDuration = 0.0f;
                            }
                            else if (inputSignal.IsWithinThreshold(holdtoPressMinimumButtonDuration, holdToPressButtonDuration))
                            {
                                pressedInspectDuration = inputSignal.PolledDuration;
                            }
                        }
                    }
                    else
                    {
                        // In Inactive a single Y press toggles, so no hold progress is tracked.
                        pressedInspectDuration = 0.0f;
                    }
                        
                    // Check if the ihnput is the end-turn/mark-ready input
                        if (endTurnButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.EndTurn) ||
                            (inputSignal.GetDidTriggerHoldActionThisFrame(GameInputName.YGeneric, holdToPressButtonDuration)) ||
                            (state == EndTurnScreenState.Inactive && inputSignal.GetDidPressThisFrame(GameInputName.YGeneric)) ||
                            endTurnGamepadSelectionImage.gameObject.activeSelf && inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric))
                        {
                            // Reached through any of these triggers: the button itself, the
                            // EndTurn input, a completed Y hold, a plain Y press while Inactive,
                            // or RT while the end-turn frame is selected. For example, Active
                            // gives stateToSet Inactive and the toggle-on sound; Inactive gives
                            // Active and the toggle-off sound.
                            var stateToSet = state == EndTurnScreenState.Active ? EndTurnScreenState.Inactive : EndTurnScreenState.Active;
                            var sfx = state == EndTurnScreenState.Inactive ? endTurnButton.GetToggleOffSfx() : endTurnButton.GetToggleOnSfx();
                            
                            // Without an app binding the sound is skipped, but the toggle still
                            // fires.
                            if (_appBinding != null)
                            {
                                _appBinding.SendEvent(EventPlaySound.Create(sfx));
                            }
                        
                            pressedInspectDuration = 0.0f;
                            OnEndTurnButtonPressed?.Invoke(stateToSet);
                            // Marking the button hovered keeps the out-of-mana glow hidden right
                            // after a toggle, until the button receives a signal other than
                            // PointerEnter.
                            isHovered = true;
                            return true;
                        }
                    
                    if (endTurnButton.IsGameUIComponent(inputSignal.GameUI))
                    {
                        // Any signal on the button other than PointerEnter, including PointerExit,
                        // clears the hover.
                        isHovered = inputSignal.InputName == GameInputName.PointerEnter;
                        return true;
                    }
                }
                else
                {
                    pressedInspectDuration = 0.0f;
                }
            }
                
            // Info and pointer signals on the trinket slot are consumed even when no trinket is
            // set, so they do not fall through to later checks.
            if (trinketUi.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.Info)
                {
                    if (lastTrinketData != null)
                    {
                        OnTrinketDetailsRequested?.Invoke(lastTrinketData);
                    }
                    
                    return true;
                }
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    if (lastTrinketData != null)
                    {
                        OnTrinketHovered?.Invoke(lastTrinketData);
                    }
                    
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnTrinketUnhovered?.Invoke();
                    
                    return true;
                }
            }
            
            // The passive tooltip needs both stored data and a valid handle, because the callback
            // passes the handle on.
            if (passiveUi.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    if (lastPassiveStatusEffectData != null && lastPassiveHandle.IsValid)
                    {
                        OnPassiveHovered?.Invoke(lastPassiveStatusEffectData, lastPassiveHandle, passiveTooltipPos.position);
                    }
                    
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    OnGeneralUnhovered?.Invoke();
                    
                    return true;
                }
            }

            // X acts on whichever slot frame Update last showed. On the trinket it requests
            // details; on the passive it toggles the tooltip flag and opens or closes the tooltip.
            // With neither selected, X returns false and skips the B branch.
            if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric))
            {
                if (trinketGamepadSelectionImage.gameObject.activeSelf)
                {
                    if (lastTrinketData != null)
                    {
                        OnTrinketDetailsRequested?.Invoke(lastTrinketData);
                    }
                    
                    return true;
                }
                if (classPassiveGamepadSelectionImage.gameObject.activeSelf)
                {
                    isClassPassiveTooltipActive = !isClassPassiveTooltipActive;
                    if (isClassPassiveTooltipActive)
                    {
                        if (lastPassiveStatusEffectData != null && lastPassiveHandle.IsValid)
                        {
                            OnPassiveHovered?.Invoke(lastPassiveStatusEffectData, lastPassiveHandle, passiveTooltipPos.position);
                        }
                    }
                    else
                    {
                        OnGeneralUnhovered?.Invoke();
                    }
                    
                    return true;
                }
            }
            // While the pre-combat screen is open, pressing B while the class passive is selected
            // will close any open tooltips. Ultimately this should be handled by whatever ends up stealing focus,
            // but the pre-combat screen doesn't represent a specific selectable hud item focus menu. Tooltips opened
            // with this will persist through the pre-combat screen being closed, so that status effect mouseovers can be displayed
            // during combat results screen.
            else if (inputSignal.InputName == GameInputName.BGeneric && !trinketGamepadSelectionImage.gameObject.activeSelf && classPassiveGamepadSelectionImage.gameObject.activeSelf)
            {
                // B is consumed whenever the passive is selected, even when no tooltip is open.
                if (isClassPassiveTooltipActive)
                {
                    isClassPassiveTooltipActive = false;
                    OnGeneralUnhovered?.Invoke();
                }
                
                return true;
            }

            return false;
        }
        
        public enum RankedMode
        {
            NonRun,
            Unranked,
            Ranked
        }
        
        /// <summary>
        /// Locked hides the button. Active shows the untoggled sprites, the input prompt and the
        /// hold ring. Inactive shows the toggled sprites and toggles on a single Y press.
        /// </summary>
        public enum EndTurnScreenState
        {
            Locked,
            Active,
            Inactive
        }
    }
}
