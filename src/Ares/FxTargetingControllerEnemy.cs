/*
 * Shows an enemy AI's intended attack to the local player. SetTargetingActive stores the intent in
 * a shared TargetElementInfo and picks the element for its range mode. Each VFX update then
 * refreshes positions, range and size data in that info, and recomputes the destination for
 * dynamic modes. On the first update after activation it also hands the ability to the element,
 * and every update decides visibility from turn phase, cutscene, hover and input state. Despawn
 * and OnDestroy drop the source transform, so the per-frame refresh returns early until the next
 * activation.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem.UnityTime;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxTargetingController Enemy", 32)]
    public class FxTargetingControllerEnemy : FxTargetingController
    {
        // default specific params
        private AIActionTimingType aiIntentActionTiming;
        
        // set internally, get intent values
        private Vector3 aiIntentTargetWorldPos;
        /// <summary>
        /// Source of the targeting origin. While it is null, UpdateTargetingParams returns without
        /// touching the element.
        /// </summary>
        private IDataViewerEntityTransform aiEntityTransformViewer;
        
        /// <summary>
        /// Cleared by each activation. The first full update after that pushes the ability to the
        /// element, forces every visibility flag to be resent, and then sets it again.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Last values sent to the element. UpdateTargetingElementVisibility calls the element's
        /// setters only when a freshly read value differs from these, unless a forced update is
        /// requested.
        /// </summary>
        private bool isHovered = false;
        private bool isHidden = true;
        private bool isAltHeld = false;
        /// <summary>
        /// One info object handed to the active element and rewritten in place on every update.
        /// </summary>
        private readonly TargetElementInfo targetElementInfo = new TargetElementInfo();

        #region UnityMessages

        private void OnDestroy()
        {
            aiEntityTransformViewer = null;
        }
        #endregion
        

        /// <summary>
        /// Without targeting data the mode stays None, so no element is shown. The chosen element
        /// is told its mode, set to hiding and not hovered, and the controller is hidden.
        /// isInitialized is cleared so the next update pushes the ability and decides visibility
        /// afresh.
        /// </summary>
        public override void SetTargetingActive(string setCurrentIntentAbilityId, IDataViewerEntityTransform sourceDataViewer, AIActionTimingType actionTiming, AIActionIntentType actionIntent, TargetInfo.IReadonly targetingInfo, Vector3 aIIntentTargetWorldPos, float maxAbilityDistance)
        {
            // update params
            this.targetElementInfo.abilityId = setCurrentIntentAbilityId;
            this.aiEntityTransformViewer = sourceDataViewer;
            this.aiIntentActionTiming = actionTiming;
            this.targetElementInfo.targetingInfo = targetingInfo;
            this.aiIntentTargetWorldPos = aIIntentTargetWorldPos;
            this.targetElementInfo.maxAbilityDistance = maxAbilityDistance;
            this.targetElementInfo.directTargetHandle = EntityHandle.InvalidEntity;
            
            // switch to appropriate element
            RangeMode newRangeMode = RangeMode.None;
            
            if (this.targetElementInfo.targetingInfo != null)
            {
                switch (aiIntentActionTiming)
                {
                    case AIActionTimingType.OnNextTurnDirectAttack:
                        // this targets an enemy, but they ignore range, so need to configure range always visible.
                        newRangeMode = RangeMode.DirectUnitIgnoreRange;
                        break;
                    default:
                        // use data-driven range mode so visible range window and target element can be same
                        newRangeMode = this.targetElementInfo.targetingInfo.GetRangeMode();
                        break;
                }
            }
            
            isInitialized = false;
            SetTargetingRangeMode(newRangeMode);
            
            if (FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
            {
                targetingElement.SetCurrentTargetRangeMode((CurrentRangeMode));
                targetingElement.SetIsHiding(true);
                targetingElement.SetIsHovered(false);
            }
            
            // Start hidden; the visibility pass in a later update shows the controller once
            // positions and the ability are in place.
            SetVisible(false);
        }

        /// <summary>
        /// Becoming visible restarts the active element's retarget effect, while hiding only goes
        /// to the base.
        /// </summary>
        public override void SetVisible(bool isVisible)
        {
            base.SetVisible(isVisible);

            if (isVisible 
                && FxTargetingElements.TryGetValue(CurrentRangeMode, out TargetingElement targetingElement))
            {
                targetingElement.StartRetargetFx();
            }
        }

        /// <summary>
        /// Rebuilds targetElementInfo for this frame. Positions are read first, then the
        /// mode-specific step may move the destination. Only after that are the relative vector,
        /// distance and direction derived, so they follow any such adjustment.
        /// </summary>
        private void UpdateTargetingParams(in VisualEffectsSystem.Components comps)
        {

            if (CurrentRangeMode == RangeMode.None
                || aiEntityTransformViewer == null)
            {
                return;
            }
            
            UnitCombatDB.IReadonly unitCombatDbRo = comps.worldStateRo.GetUnitCombatDBRo();

            // When the local unit is missing, the previous localUnitPosition is kept.
            var localUnit = comps.entitiesSystem.GetWorldUnitController(comps.networkSystemRo.LocalEntityHandle);
            if (localUnit != null)
                targetElementInfo.localUnitPosition = localUnit.GetEntityWorldPosition().ToVector3();

            WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(BoundViewerEntityHandle);
            // Update the position, in case this entity switched targets after the intent was originally selected
            if (worldUnitController != null)
                this.aiIntentTargetWorldPos = worldUnitController.AIIntentTargetWorldPos;

            TargetingPositionDestination = this.aiIntentTargetWorldPos;
            TargetingPositionOrigin = this.aiEntityTransformViewer.GetEntityWorldPosition().ToVector3();

            targetElementInfo.localPlayerEntityHandle = comps.networkSystemRo.LocalEntityHandleInWorld;
            
            // In the direct and radial modes the element handles the destination and isInRange is
            // not computed here. Other modes test whether the local player is inside the ability's
            // area at the intent point and is not dead.
            switch (CurrentRangeMode)
            {
                case RangeMode.DirectUnit:
                case RangeMode.DirectUnitIgnoreRange:
                case RangeMode.RuhnstoneStraightLineTargetLimit:
                case RangeMode.DynamicEnemyRadialDistance:
                {
                    UpdateTargetParameters(comps);
                }
                    break;
                default:
                {
                    targetElementInfo.isInRange = VisualEffectsSystem.HasTargetInRange(comps, BoundViewerEntityHandle, comps.networkSystemRo.LocalEntityHandle, targetElementInfo.targetingInfo, aiIntentTargetWorldPos.ToFixVec2(), true) && !comps.unitCombatDbRo.GetIsDead(comps.networkSystemRo.LocalEntityHandleInWorld);
                }
                    break;
            }
            
            // A valid target here means exactly an in-range one.
            targetElementInfo.hasValidTarget = targetElementInfo.isInRange;
            
            // Example: origin (0,0,0) and destination (3,0,4) give relative (3,0,4), distance 5
            // and direction (0.6,0,0.8).
            targetElementInfo.relativeTargetPos = TargetingPositionDestination - TargetingPositionOrigin;
            targetElementInfo.distanceToTargetPos = targetElementInfo.relativeTargetPos.magnitude;
            targetElementInfo.toTargetPosDir = targetElementInfo.relativeTargetPos.normalized;

            EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(BoundViewerEntityHandle);
            float localUnitRadius = unitCombatDbRo.GetTargetingRadius(comps.networkSystemRo.LocalEntityHandle).ToFloat();
            
            targetElementInfo.localUnitRadius = localUnitRadius;
            targetElementInfo.positionOrigin = TargetingPositionOrigin;
            // World position of the enemy's combat zone, converted from the board's fixed-point
            // coordinates.
            targetElementInfo.combatCenter = comps.worldBoardDbRo.GetEntityPosition(combatZoneEntityHandle).FixVec2ToVector3();
            
            // When no unit data is found, the size fields keep their earlier values.
            if (TryGetUnitSizeScale(comps, out Vector3 enemyUnitSizeScale, out GenericEntitySize enemyGenericSize))
            {
                targetElementInfo.unitSizeScale = enemyUnitSizeScale;
                targetElementInfo.unitGenericEntitySize = enemyGenericSize;
            }
            
            // The retarget effect updates for every mode that has an element, but only the two
            // direct modes and the straight-line-limit mode receive the refreshed info here.
            if (targetElementInfo.targetingInfo != null && FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
            {
                targetingElement.UpdateRetargetFx();
                switch (CurrentRangeMode)
                {
                    case RangeMode.DirectUnit:
                    case RangeMode.DirectUnitIgnoreRange:
                    case RangeMode.RuhnstoneStraightLineTargetLimit:
                    {
                        targetingElement.UpdateAbility(targetElementInfo);
                    }
                        break;
                }
            }
        }

        /// <summary>
        /// The destination is copied into a local so it can be passed by ref, letting the element
        /// change it; the result is written back.
        /// </summary>
        private void UpdateTargetParameters(in VisualEffectsSystem.Components comps)
        {
            if (targetElementInfo.targetingInfo != null 
                && FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
            {
                var destinationTemp = TargetingPositionDestination;
                targetingElement.UpdateTargetParameters(BoundViewerEntityHandle, comps, targetElementInfo, ref destinationTemp);
                TargetingPositionDestination = destinationTemp;
            }
        }

        /// <summary>
        /// Runs only while a combat zone is active, with the count 0 or 1 from the first active
        /// zone's validity. It also needs targeting data, a non-empty ability id and an element for
        /// the mode. It then pushes the ability together with the cached hiding and hover flags.
        /// </summary>
        private void SetAbility(in VisualEffectsSystem.Components comps)
        {
            int combatZoneCount = comps.worldStateRo.GetCombatZoneDBRo().GetFirstActiveCombatZone().IsInvalid ? 0 : 1;

            if (combatZoneCount <= 0)
                return;

            if (targetElementInfo.targetingInfo != null 
                && targetElementInfo.abilityId != string.Empty
                && FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
            {
                targetingElement.SetAbility(targetElementInfo);
                targetingElement.SetIsHiding(isHidden);
                targetingElement.SetIsHovered(isHovered);
            }
        }

        /// <summary>
        /// For dynamic modes, the unit's dynamic targeting index picks one (X, Y) pair from the
        /// targeting data. That pair is turned into a world point at y = 0, which replaces
        /// destination, direction and maxAbilityDistance. Example: with two pairs, index 1 uses the
        /// second one, while index 2 logs an error and keeps this frame's earlier values.
        /// </summary>
        private void UpdateDynamicTargetingParameters(in VisualEffectsSystem.Components comps, UnitCombatDB.IReadonly unitCombatDBRo)
        {
            if (targetElementInfo.targetingInfo != null)
            {
                if (CurrentRangeMode == RangeMode.DynamicCone ||
                    CurrentRangeMode == RangeMode.DynamicStraightLine ||
                    CurrentRangeMode == RangeMode.DynamicEnemyRadialDistance)
                {
                    int index = unitCombatDBRo.GetDynamicTargetingIndex(BoundViewerEntityHandle);
                    var entityStatusList = targetElementInfo.targetingInfo.GetTargetingParamsFixVec2();
            
                    if (index >= 0 && index < entityStatusList.Count)
                    {
                        var rangeParams = entityStatusList[index];
                        if (CombatEngineHelper.TryGetArcToWorldPosition(comps.worldStateRo, BoundViewerEntityHandle, rangeParams.X, rangeParams.Y, out var currentWorldPosition))
                        {
                            TargetingPositionDestination = new Vector3(currentWorldPosition.X.ToFloat(), 0, currentWorldPosition.Y.ToFloat());
                            targetElementInfo.relativeTargetPos = TargetingPositionDestination - TargetingPositionOrigin;
                            targetElementInfo.toTargetPosDir = targetElementInfo.relativeTargetPos.normalized;
                            
                            // Changing this as well so that the directional cone size matches for these unique variable-distance/size targeting types
                            targetElementInfo.maxAbilityDistance = ((TargetingPositionOrigin.ToFixVec2() - currentWorldPosition).GetMagnitude()).ToFloat();
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameflow, $"Trying to find target index out of range of our dynamic targeting data", LogOptions.None);
                    }
                }
            }
        }

        /// <summary>
        /// Passes this frame's range result to the active element.
        /// </summary>
        private void UpdateTargetingElementActiveState()
        {
            if (FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
            {
                targetingElement.SetTargetingIsInRange(targetElementInfo.isInRange, false);
            }
        }
        
        /// <summary>
        /// Sends hover, hiding and alt-held changes to the element. It then hides the controller
        /// during cutscenes, when the unit is not visible, outside the player turn, when the unit
        /// cannot interact or is moving, or while the villain intro cinematic is pending.
        /// SetVisible is called only when IsVisible actually has to change.
        /// </summary>
        private void UpdateTargetingElementVisibility(in VisualEffectsSystem.Components comps, bool forceUpdate)
        {
            bool targetIsHidden = false;
            if (BoundUnitController != null)
            {
                if (FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement))
                {
                    bool isHovered = BoundUnitController.GetEntityHovered();
                    bool isHidden = false;
                    // True when exactly one of the held display-info input and the always-on
                    // preference is set. Holding the input with the preference off gives true;
                    // holding it with the preference on gives false.
                    bool isAltHeld = !(comps.inputSystemRo.HasInput(GameInputName.DisplayFullInfo) == comps.preferencesSystem.CombatDetailsAlwaysOn);
                    
                    if (forceUpdate || isHidden != this.isHidden)
                    {
                        this.isHidden = isHidden;
                        targetingElement.SetIsHiding(isHidden);
                    }
                    
                    if (forceUpdate || isHovered != this.isHovered)
                    {
                        this.isHovered = isHovered;
                        targetingElement.SetIsHovered(isHovered);
                    }
                    
                    if (forceUpdate || this.isAltHeld != isAltHeld)
                    {
                        this.isAltHeld = isAltHeld;
                        EntityHandle activeZone = comps.combatZoneDbRo.GetFirstActiveCombatZone();
                        // An ability reaching at least the fence diameter never gets the alt view.
                        // Example: with fence radius 10, a maxAbilityDistance of 20 or more always
                        // sends false.
                        if (targetElementInfo.maxAbilityDistance >= comps.combatZoneDbRo.GetFenceRadius(activeZone).ToFloat() * 2)
                        {
                            targetingElement.SetAltIsHeld(false);
                        }
                        else
                        {
                            targetingElement.SetAltIsHeld(isAltHeld);
                        }
                    }
                }
                
                if (BoundUnitController.CutsceneMode 
                    || !BoundUnitController.GetEntityVisible())
                {
                    targetIsHidden = true;
                }
                
                // Not ideal to get the component each frame, but fairly inexpensive and controller needs zero changes for prod..
                WorldUnitFxStateController worldUnitFxStateController = BoundUnitController.UnitFxStateController;
                if (worldUnitFxStateController != null)
                {
                    // If the unit is moving or leaving the combat, hide the targeter.
                    if (comps.vfxState.CurrentTurnPhase != TurnPhase.PlayerTurn 
                        || !worldUnitFxStateController.CanInteract
                        || worldUnitFxStateController.IsFxStateActive(FxState.Moving))
                    {
                        targetIsHidden = true;
                    }
                }
            }

            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(FxState.CinematicIntro))
            {
                targetIsHidden = true;
            }
            
            if (targetIsHidden)
            {
                if (IsVisible)
                    SetVisible(false);
            }
            else
            {
                if (!IsVisible)
                    SetVisible(true);
            }
        }

        /// <summary>
        /// Starts from (1,1,1) and Medium. When unit data is found, it scales by the footprint for
        /// the unit's size, so Large gives (4,1,4). A size outside the listed cases keeps (1,1,1)
        /// but still returns true.
        /// </summary>
        private bool TryGetUnitSizeScale(in VisualEffectsSystem.Components comps, out Vector3 unitSizeScale, out GenericEntitySize genericEntitySize)
        {
            unitSizeScale = Vector3.one;
            genericEntitySize = GenericEntitySize.Medium;
            if (comps.scriptableObjectDbRo.TryGetGuid(BoundViewerEntityHandle, out string unitGuid) 
                && comps.assetLibrary.TryGetData(unitGuid, out UnitData unitData, true))
            {
                genericEntitySize = unitData.GetGenericSize();
                switch (genericEntitySize)
                {
                    case GenericEntitySize.Small:
                    {
                        unitSizeScale.Scale(unitSmallScale);
                    }
                    break;
                    case GenericEntitySize.Medium:
                    {
                        unitSizeScale.Scale(unitMediumScale);
                    }
                    break;
                    case GenericEntitySize.Large:
                    {
                        unitSizeScale.Scale(unitLargeScale);
                    }
                    break;
                    case GenericEntitySize.ExtraLarge:
                    {
                        unitSizeScale.Scale(unitExtraLargeScale);
                    }
                    break;
                    case GenericEntitySize.ExtraExtraLarge:
                    {
                        unitSizeScale.Scale(unitExtraExtraLargeScale);
                    }
                    break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Footprint multipliers per size. Y stays 1, so only the ground-plane extent grows.
        /// </summary>
        private static readonly Vector3 unitSmallScale = new Vector3(1.25f, 1f, 1.25f);
        private static readonly Vector3 unitMediumScale = new Vector3(2f, 1f, 2f);
        private static readonly Vector3 unitLargeScale = new Vector3(4f, 1f, 4f);
        private static readonly Vector3 unitExtraLargeScale = new Vector3(7f, 1f, 7f);
        private static readonly Vector3 unitExtraExtraLargeScale = new Vector3(8f, 1f, 8f);
        
        #region VfxController
        
        /// <summary>
        /// The shared helper below clears the map and rebuilds it itself before initializing and
        /// hiding the elements.
        /// </summary>
        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            if (!IsVfxInitialized)
            {
                // NOTE: We don't pool targeting elements, so we must not have multiple elements for 
                // the same RangeMode.
                foreach (TargetingElement targetingElement in targetingElements)
                {
                    foreach (RangeMode rangeMode in targetingElement.RangeModes)
                    {
                        FxTargetingElements.Add(rangeMode, targetingElement);
                    }
                }
                VfxSystemInitializeTargetingControllerInternal(fxRequest, comps);
            }
        }

        /// <summary>
        /// Each map entry is deinitialized before the map is cleared, so an element listed under
        /// several modes is deinitialized once per mode.
        /// </summary>
        public override void VfxSystemDeinitController()
        {
            if (IsVfxInitialized)
            {
                foreach (var targetingElement in FxTargetingElements.Values)
                {
                    targetingElement.DeinitController();
                }
                VfxSystemDeinitializeTargetingControllerInternal();
            }
        }

        public sealed override void Spawn(bool isVisible = false)
        {
            if (!IsSpawned)
                SpawnTargetingInternal(isVisible);
        }

        /// <summary>
        /// Dropping the source transform makes UpdateTargetingParams return early until the next
        /// SetTargetingActive.
        /// </summary>
        public sealed override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
            {
                aiEntityTransformViewer = null;
                
                DespawnTargetingInternal(isVisible);
            }
        }

        /// <summary>
        /// Skips the update when unbound, outside an unfinished combat or off the board, and hides
        /// the controller when the enemy is dead. Otherwise it refreshes the shared info and
        /// overrides the destination for dynamic modes. It pushes the ability on the first frame
        /// after activation, and on every frame for the straight-line-limit mode, then updates
        /// range and visibility.
        /// </summary>
        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            VfxSystemUpdateControllerInternal(comps, deltaTime);

            if (BoundViewerEntityHandle.IsInvalid)
                return;
        
            EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(BoundViewerEntityHandle);
            if (combatZoneEntityHandle.IsInvalid ||
                CombatZoneDBHelper.IsCombatFinished(combatZoneEntityHandle, comps.combatZoneDbRo)) 
                return;

            if (!comps.worldBoardDbRo.GetHasEntity(BoundViewerEntityHandle)) 
                return;
        
            if (comps.unitCombatDbRo.GetIsDead(BoundViewerEntityHandle))
            {
                SetVisible(false);
                return;
            }
        
        
            // We only want to update the targeting params once a frame, as the non-controller version would query database multiple times
            UpdateTargetingParams(comps);
            
            if (CurrentRangeMode == RangeMode.DynamicCone ||
                CurrentRangeMode == RangeMode.DynamicStraightLine ||
                CurrentRangeMode == RangeMode.DynamicEnemyRadialDistance)
            {
                UpdateDynamicTargetingParameters(comps, comps.unitCombatDbRo);
            }
           
            // We need to re-initialize the visibility once the enemy is set on the 
            // targeting element, this needs to happen only after we have
            // AIIntentTargetWorldPos initialized, otherwise it incorrectly
            // sets the targeter visibility the first time after pooling/spawning
            bool forceAllVisibilityUpdate = false;
            if (!isInitialized || CurrentRangeMode == RangeMode.RuhnstoneStraightLineTargetLimit)
            {
                SetAbility(comps);
                forceAllVisibilityUpdate = true;
            }

            UpdateTargetingElementActiveState();
            UpdateTargetingElementVisibility(comps, forceAllVisibilityUpdate);
            // Set last, so later frames skip SetAbility until an activation clears it again.
            isInitialized = true;
        }
        #endregion

    }
}
