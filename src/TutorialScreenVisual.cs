/*
 * Draws the tutorial dialog, a modal overlay and up to two bouncing arrow highlights. Set shows
 * the dialog and decides which arrows appear. It places them by searching the scene for
 * TutorialUIAnchor components. It then picks the dialog side: opposite an orb's or enemy's
 * on-screen position, the side named in the state, or else the opposite of the previous side.
 * Update moves each active arrow vertically from its start position every frame. ApplyScreenInput
 * passes input to the dialog, and handled input fires OnOkButtonPressed.
 */
using System;
using LansaLix.Ares;
using TMPro;
using LansaLix.Ares.SharedSOs;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class TutorialScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "TutorialScreenVisual";
        
        /// <summary>
        /// Added to every anchor position that is found, and so shifts every arrow target by the
        /// same amount.
        /// </summary>
        [UnityEngine.SerializeField] private UnityEngine.Vector3 uiElementHighlightOffset = UnityEngine.Vector3.zero;
        /// <summary>
        /// Peak vertical arrow displacement. It is multiplied by the phase and by the arrow's y
        /// scale, so an arrow flipped to y = -1 bounces downward.
        /// </summary>
        [UnityEngine.SerializeField] [UnityEngine.Range(0.0f, 500.0f)] private float arrowBounceOffset = 200f;
        
        [UnityEngine.SerializeField] private TutorialDialogDisplay dialogDisplay;
        /// <summary>
        /// Horizontal local offset of the dialog. smallPositionalOffset replaces it when the window
        /// is 4:3 or smaller, e.g. Right is x = 571 by default and x = 400 at 4:3, and Left is the
        /// negative of these.
        /// </summary>
        [UnityEngine.SerializeField] [UnityEngine.Range(0.0f, 1000.0f)] private float defaultPositionalOffset = 571f;
        [UnityEngine.SerializeField] [UnityEngine.Range(0.0f, 1000.0f)] private float smallPositionalOffset = 400.0f;
        [UnityEngine.SerializeField] private UnityEngine.GameObject modalOverlay;
        [UnityEngine.SerializeField] private UnityEngine.Transform highlightDisplay;
        [UnityEngine.SerializeField] private UnityEngine.Transform secondaryHighlightDisplay;
        /// <summary>
        /// Start positions written by Set and read by Update every frame. They are zero when the
        /// matching anchor isn't found.
        /// </summary>
        private UnityEngine.Vector3 initialArrowPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 secondaryInitialArrowPosition = UnityEngine.Vector3.zero;
        /// <summary>
        /// Kept across Set calls so the fallback dialog side alternates from one step to the next.
        /// </summary>
        private TutorialStateDialogSide currentDialogPosition = TutorialStateDialogSide.Right;

        public System.Action OnOkButtonPressed;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Null when the OK button is hidden, in which case TutorialScreen does not add a gamepad
        /// layer.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (!dialogDisplay.Button.gameObject.activeSelf)
                {
                    return null;
                }
                return dialogDisplay.Button.GetSelectable();
            }
        }

        private UnityEngine.Vector3 DialogPositionLeft
        {
            get { return new UnityEngine.Vector3((WindowDimensionHelper.AreCurrentDimensionsLessThanOrEqualTo(WindowDimensionHelper.Dimensions4_3) ? -smallPositionalOffset : -defaultPositionalOffset), 0.0f, 0.0f); }
        }

        private UnityEngine.Vector3 DialogPositionRight
        {
            get { return new UnityEngine.Vector3((WindowDimensionHelper.AreCurrentDimensionsLessThanOrEqualTo(WindowDimensionHelper.Dimensions4_3) ? smallPositionalOffset : defaultPositionalOffset), 0.0f, 0.0f); }
        }

        private void Update()
        {
            if (highlightDisplay.gameObject.activeSelf)
            {
                // The phase, requested between 0 and 1, scales arrowBounceOffset. With 200 and a
                // phase of 0.5, the arrow sits 100 units above its start at a y scale of 1, or 100
                // below at -1.
                float sinusoidalPhase = GlowHelper.GetAlpha(0f, 1f, scale: 1f);

                highlightDisplay.transform.position = new UnityEngine.Vector3(initialArrowPosition.x, initialArrowPosition.y + (sinusoidalPhase * arrowBounceOffset) * highlightDisplay.transform.localScale.y, initialArrowPosition.z);
            }

        
            if (secondaryHighlightDisplay.gameObject.activeSelf)
            {
                // Computed with the same arguments as for the primary arrow, so both arrows share
                // one bounce formula.
                float sinusoidalPhase = GlowHelper.GetAlpha(0f, 1f, scale: 1f);

                secondaryHighlightDisplay.transform.position = new UnityEngine.Vector3(secondaryInitialArrowPosition.x, secondaryInitialArrowPosition.y + (sinusoidalPhase * arrowBounceOffset) * secondaryHighlightDisplay.transform.localScale.y, secondaryInitialArrowPosition.z);
            }

        }

        public bool IsBlockingInput()
        {
            // Input is blocked for exactly as long as the OK button is active. Clear deactivates
            // it.
            return dialogDisplay.Button.gameObject.activeSelf;
        }


        public bool IsDisplayActive()
        {
            return dialogDisplay.gameObject.activeSelf;
        }
        
        public void Set(TutorialState tutorialState, int abilityThatWillCritLocationIndex, EntityHandle primaryOrbPickupHandle, AppViewersDB.IReadonly viewers, LocalizationSystem.State.IReadonly localizationRo, InputSystem.State.IReadonly inputRo, UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            dialogDisplay.gameObject.SetActive(true);
            dialogDisplay.Set(tutorialState, localizationRo, inputRo, inputRo.IsUsingGamepad);
            // The overlay covers the screen for modal steps and for steps that block input.
            modalOverlay.SetActive(tutorialState.UseModalDialog || tutorialState.BlockInput);
            
            // The primary arrow shows for any highlight flag. The crit case counts only when an
            // ability index was found. HighlightEnemy alone shows no arrow.
            highlightDisplay.gameObject.SetActive(tutorialState.HighlightHealth || tutorialState.HighlightMana ||
                tutorialState.HighlightEndTurn || tutorialState.HighlightFirstAbility ||
                tutorialState.HighlightStatScreenButton || tutorialState.HighlightPartyScreenButton || tutorialState.HighlightVestigeSetArea ||
                (tutorialState.HighlightCritAbility && abilityThatWillCritLocationIndex != -1));

            secondaryHighlightDisplay.gameObject.SetActive(tutorialState.HighlightVestigeSetArea);

            // Reset so that an unmatched flag leaves zero rather than the previous step's
            // position.
            initialArrowPosition = UnityEngine.Vector3.zero;
            secondaryInitialArrowPosition = UnityEngine.Vector3.zero;

            UnityEngine.Vector3 desiredHighlightDisplayScale = UnityEngine.Vector3.one;

            // Later checks overwrite earlier ones, so the last one that applies wins. For example,
            // with HighlightHealth and HighlightEndTurn both set, the arrow ends at the end-turn
            // button.
            if (tutorialState.HighlightHealth)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.HealthBar);
            }
            else if (tutorialState.HighlightMana)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.ManaBar);
            }

            if(tutorialState.HighlightCritAbility && abilityThatWillCritLocationIndex != -1)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.Ability, abilityThatWillCritLocationIndex);
            }
            
            if (tutorialState.HighlightFirstAbility)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.Ability, 0);
            }
            
            if (tutorialState.HighlightEndTurn)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.EndTurnButton);
            }
            if (tutorialState.HighlightStatScreenButton)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.StatDetailButton);
            }
            
            if (tutorialState.HighlightPartyScreenButton)
            {
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.PartyScreenButton);
                // Flips the arrow vertically, which also reverses its bounce. If the vestige flag
                // is also set, the secondary arrow gets this flipped scale too.
                desiredHighlightDisplayScale.y = -1.0f;
            }

            if (tutorialState.HighlightVestigeSetArea)
            {
                // The vestige step searches inactive anchors as well and points the second arrow
                // at the accessory anchor.
                initialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.VestigeSet, -1, true);
                secondaryInitialArrowPosition = FindPositionOfUIAnchor(TutorialUIAnchorType.Accessory, -1, true);

                secondaryHighlightDisplay.transform.localScale = desiredHighlightDisplayScale;
                secondaryHighlightDisplay.transform.position = secondaryInitialArrowPosition;
            }

            highlightDisplay.transform.localScale = desiredHighlightDisplayScale;
            highlightDisplay.transform.position = initialArrowPosition;

            // Flipped first so that a side is still chosen if nothing below overrides it. That
            // happens when an orb side is asked for without a valid orb, or when the entity lookup
            // below returns early.
            currentDialogPosition = currentDialogPosition == TutorialStateDialogSide.Left ? TutorialStateDialogSide.Right : TutorialStateDialogSide.Left;

            if (tutorialState.DialogSide == TutorialStateDialogSide.OppositeOrbPosition && primaryOrbPickupHandle.IsValid)
            {
                DetermineDialogPositionToNotBlockEntity(primaryOrbPickupHandle, viewers);
            } 
            else if (tutorialState.HighlightEnemy)
            {
                var firstEnemyWithoutInvulnerability = TutorialHelper.FindEnemyWithoutInvulnerability(unitCombatDbRo, statusEffectDbRo);
                DetermineDialogPositionToNotBlockEntity(firstEnemyWithoutInvulnerability, viewers);
            }
            else if (tutorialState.DialogSide != TutorialStateDialogSide.OppositeOrbPosition)
            {
                currentDialogPosition = tutorialState.DialogSide;
            }

            // The Left and Right getters check the window size at each call.
            dialogDisplay.transform.localPosition = currentDialogPosition == TutorialStateDialogSide.Left ? DialogPositionLeft : DialogPositionRight;
        }
        
        private void DetermineDialogPositionToNotBlockEntity(EntityHandle handle, AppViewersDB.IReadonly viewers)
        {
            // Returns without changing the side when the handle is invalid, when there is no main
            // camera, or when no transform viewer exists.
            if (handle.IsInvalid)
            {
                return;
            }
            
            if (UnityEngine.Camera.main == null)
            {
                return;
            }
            
            if (viewers.TryGetViewer(handle, out IDataViewerEntityTransform transformViewer))
            {
                // The aim point is the entity's overhead UI offset, rotated by the entity's
                // rotation, plus its world position.
                var worldPos = transformViewer.GetEntityRotation() * transformViewer.GetOverheadUiOffset();
                worldPos += transformViewer.GetEntityWorldPosition().ToVector3();
                        
                // convert world position of entity to screen position, stating if he's on the left or right side of the screen        
                var screenPos = UnityEngine.Camera.main.WorldToScreenPoint(worldPos);
                
                // An entity on the left half puts the dialog on the right. For example, at a width
                // of 1920, x = 700 is less than 960, so the result is Right.
                if (screenPos.x < UnityEngine.Screen.width / 2f)
                {
                    currentDialogPosition = TutorialStateDialogSide.Right;
                }
                else
                {
                    currentDialogPosition = TutorialStateDialogSide.Left;
                }
            }
        }

        private UnityEngine.Vector3 FindPositionOfUIAnchor(TutorialUIAnchorType anchorType, int anchorId = -1, bool includeInactive = false)
        {
            // Searches the whole scene on each call. The first anchor in the returned array whose
            // type matches, and whose id matches unless anchorId is -1, is used.
            var foundAnchors = UnityEngine.Object.FindObjectsOfType<TutorialUIAnchor>(includeInactive);
            foreach (var foundAnchor in foundAnchors)
            {
                if (foundAnchor.AnchorType == anchorType)
                {
                    if (anchorId == -1 || anchorId == foundAnchor.AnchorId)
                    {
                        return foundAnchor.transform.position + uiElementHighlightOffset;
                    }
                }
            }
            
            // Logs the error and returns zero, so the arrow is placed at the world origin.
            Log.Error(LogGroups.UI, $"Could not find tutorial anchor for {anchorType}");
            return UnityEngine.Vector3.zero;
        }
        
        public void Clear()
        {
            dialogDisplay.gameObject.SetActive(false);
            highlightDisplay.gameObject.SetActive(false);
            secondaryHighlightDisplay.gameObject.SetActive(false);
            modalOverlay.SetActive(false);
            // Hiding the button ends IsBlockingInput and makes FirstGamepadSelectable null.
            dialogDisplay.Button.gameObject.SetActive(false);
        }
        
        
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Only input that the dialog handles fires the callback and counts as consumed.
            if (dialogDisplay.ApplyScreenInput(inputSignal))
            {
                OnOkButtonPressed?.Invoke();
                return true;
            }
            return false;
        }
    }
}
