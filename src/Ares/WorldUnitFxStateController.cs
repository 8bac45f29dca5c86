/*
 * Drives the FX states of a world unit and shows an in-range FX bound to the local player.
 * VfxSystemInitController registers one of two per-frame checks. Units with TargetInRange or
 * TargetOutOfRange states compare the local player's distance with the largest AI ability range
 * and switch those states. Otherwise, if a custom targeting FX asset is set, the check follows
 * that targeting controller's HasTargetInRange. Both checks spawn or kill the victim FX through
 * VfxRequest and pause while the spawn state plays. Several state queries and activations also
 * forward to the bound targeting controller.
 */
using System;
using FixedPointy;
using QFSW.QC;
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
[AddComponentMenu("World Unit FxState Controller")]
[AssertNotNullCustom]
public class WorldUnitFxStateController : WorldEntityFxStateController
{
   /// <summary>
   /// Each of the three optional anim assets is registered with the animation service only when
   /// assigned.
   /// </summary>
   [SerializeField][Space] private UnitAnimsData optionalAnims = null!;
   [SerializeField] private UnitEnemyAbilityAnimsData optionalEnemyAbilityAnims = null!;
   [SerializeField] private UnitPlayerAbilityAnimsData optionalPlayerAbilityAnims = null!;
   
   [SerializeField][Tooltip("Optional asset for custom combat target visuals")] private ArtemisAssetReferenceT<FxTargetingController> assetCustomTargetingFx = default!;

   [SerializeField][Space] private ComponentReferenceFxAbilityCoordinator assetAbilityCoordinator;

   [SerializeField][Space] private ArtemisAssetReferenceT<FxController> assetVictimInRangeFx = null!;
   
   /// <summary>
   /// Largest AI ability range, found at init; while it is zero the ability-range check is not
   /// registered.
   /// </summary>
   private Fix maxInRangeAbilityRadius = Fix.Zero;
   private WorldUnitController unitController;

   /// <summary>
   /// Set by RegisterTargetingFxInstance; BoundTargetingFxController resolves the instance from it
   /// lazily.
   /// </summary>
   private FxHandle handleTargetingFx;
   private FxTargetingController instanceTargetingFx;
   
   /// <summary>
   /// A valid handle means a victim FX is live, which blocks a second spawn.
   /// </summary>
   private FxHandle handleVictimFx;
   
   #region Properties
   public WorldUnitController UnitController
   {
      get => unitController;
      // Keeps the base IEntityController in step with the typed unitController reference.
      set {
         IEntityController = value;
         unitController = value;
      }
   }

   public UnitAnimsData OptionalAnims => optionalAnims;
   public UnitPlayerAbilityAnimsData OptionalPlayerAbilityAnims => optionalPlayerAbilityAnims;
   public UnitEnemyAbilityAnimsData OptionalEnemyAbilityAnims => optionalEnemyAbilityAnims;
   
   /// <summary>
   /// An unassigned reference yields string.Empty; VfxSystemInitController tests this value to
   /// decide whether to register the targeting-controller check.
   /// </summary>
   public string AssetTargetingFx => assetCustomTargetingFx?.AssetGUID ?? string.Empty;
   public string AssetAbilityCoordinator => assetAbilityCoordinator?.AssetGUID ?? string.Empty;
   public string AssetVictimInRangeFx => assetVictimInRangeFx?.AssetGUID ?? string.Empty;

   public FxTargetingController BoundTargetingFxController
   {
      get
      {
         // The lookup repeats on each get until the spawned instance is found; after that the
         // cached instance is returned.
         if(instanceTargetingFx == null && handleTargetingFx.IsValid() && VfxRequest != null)
         {
            if (VfxRequest.TryGetSpawnedFxInstance(handleTargetingFx, out FxTargetingController fxInstance))
               instanceTargetingFx = fxInstance;    
         }

         return instanceTargetingFx;
      }
      private set => instanceTargetingFx = value;
   }
   #endregion
   
   #region Interface
   public override void RegisterTargetingFxInstance(FxHandle handleTargetingFx)
   {
      this.handleTargetingFx = handleTargetingFx;
      // Clears the cached instance so the getter resolves the new handle.
      instanceTargetingFx = null;
   }
   
   private void VfxSystemUpdateCallback_CheckLocalPlayerInAbilityRange(VisualEffectsSystem.Components comps)
   {
      WorldBoardDB.IReadonly worldBoardDbRo = comps.worldBoardDbRoPredicted;
      if (!worldBoardDbRo.GetHasEntity(EntityHandle)) return;

      bool isWithinTargetingRange = false;
      FixVec2 thisUnityTargetPosition = worldBoardDbRo.GetEntityPosition(EntityHandle);

      UnitCombatDB.IReadonly unitCombatDbRo = comps.unitCombatDbRo;
      // While a spawn state exists but has not finished, nothing is done and the range states stay
      // unchanged.
      if (HasFxState(FxState.Spawn))
      {
         if(!IsSpawned || IsFxStatePlaying(FxState.Spawn))
            return;
      }
      
      // A dead or removed unit drops the victim FX but leaves the range states as they are.
      if( EntityHandle.IsInvalid || EntityDBHelpers.IsDeadOrRemoved(comps.worldClient.GetWorldStateRo(), EntityHandle))
      {
         TryReleaseVictimInRangeFx();
         return;
      }

      // gather the local player entity
      EntityHandle localPlayerEntity = comps.networkSystemRo.LocalEntityHandleInWorld;
      // The local player counts only if it is not this unit, has a combat entry, is alive and is
      // on the board.
      if (localPlayerEntity != EntityHandle && unitCombatDbRo.GetHasEntity(localPlayerEntity))
      {
         bool isTargetAlive = !unitCombatDbRo.GetIsDead(localPlayerEntity);
         bool isTargetPresent = worldBoardDbRo.GetHasEntity(localPlayerEntity);
         if (isTargetAlive && isTargetPresent)
         {
            FixVec2 playerPos = worldBoardDbRo.GetEntityPosition(localPlayerEntity);
            Fix mag = (playerPos - thisUnityTargetPosition).GetMagnitude();
            // Inclusive test: with radius 5, a player exactly 5 away is in range, while one 5.1
            // away is not.
            if (mag <= maxInRangeAbilityRadius)
               isWithinTargetingRange = true;
         }
      }

      // States change only on transitions. Entering range activates TargetInRange and spawns the
      // victim FX; leaving range activates TargetOutOfRange and kills it. Frames that stay inside
      // or outside do no work.
      if (IsFxStateActive(FxState.TargetInRange))
      {
         if (!isWithinTargetingRange)
         {
            ActivateFxState(FxState.TargetOutOfRange, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
            TryReleaseVictimInRangeFx();
         }
      }
      else
      {
         if (isWithinTargetingRange)
         {
            ActivateFxState(FxState.TargetInRange, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
            TrySpawnVictimInRangeFx(comps);
         }
      }
   }
   
   /// <summary>
   /// Registered only for units without range states that have a custom targeting FX; it does
   /// nothing until the targeting instance is bound.
   /// </summary>
   private void VfxSystemUpdateCallback_CheckLocalPlayerInTargetingControllerRange(VisualEffectsSystem.Components comps)
   {
      if(BoundTargetingFxController == null)
         return;
      
      WorldBoardDB.IReadonly worldBoardDbRo = comps.worldBoardDbRoPredicted;
      if (!worldBoardDbRo.GetHasEntity(EntityHandle)) return;
      
      if (HasFxState(FxState.Spawn))
      {
         if(!IsSpawned || IsFxStatePlaying(FxState.Spawn))
            return;
      }
      
      if( EntityHandle.IsInvalid || EntityDBHelpers.IsDeadOrRemoved(comps.worldClient.GetWorldStateRo(), EntityHandle))
      {
         TryReleaseVictimInRangeFx();
         return;
      }
      
      if(BoundTargetingFxController.HasTargetInRange)
         TrySpawnVictimInRangeFx(comps);
      else
      {
         TryReleaseVictimInRangeFx();
      }
   }
   
   private void TrySpawnVictimInRangeFx(VisualEffectsSystem.Components comps)
   {
      if (VfxRequest == null)
         return;
      
      if(EntityHandle.IsInvalid || EntityDBHelpers.IsDeadOrRemoved(comps.worldClient.GetWorldStateRo(), EntityHandle))
      {
         return;
      }

      // Spawns only when no victim FX is live and the local player has an FX state controller
      // viewer, which the new FX is bound to before playing.
      if (!handleVictimFx.IsValid() && comps.viewersDb.TryGetViewer(comps.networkSystemRo.LocalEntityHandleInWorld, out IDataViewerFxStateController localPlayerFxStateController))
      {
         string victimFxGuid = assetVictimInRangeFx?.AssetGUID;
         // A null asset GUID is passed as Guid128Handle.Invalid; TrySpawnFx writes handleVictimFx
         // and the controller.
         bool spawnResult = VfxRequest.TrySpawnFx(FxAssetCategory.Temporary, victimFxGuid != null ? (Guid128Handle)victimFxGuid : Guid128Handle.Invalid, 
            FxDespawnMode.ManualRelease, PredictionId.Invalid, out handleVictimFx, out FxController fxController, true);
      
         if (spawnResult)
         {
            fxController.BindEntityFxStateController(localPlayerFxStateController, handleVictimFx);
            fxController.Play();
         } 
      }
   }

   /// <summary>
   /// By default the FX is released with KillFx; removeImmediately uses DespawnFx instead, as
   /// Despawn does.
   /// </summary>
   private void TryReleaseVictimInRangeFx(bool removeImmediately = false)
   {
      if (VfxRequest == null)
         return;

      if (handleVictimFx.IsValid())
      {
         if (removeImmediately)
         {
            VfxRequest.DespawnFx(ref handleVictimFx);
            return;
         }
         VfxRequest.KillFx(ref handleVictimFx);   
      }
   }
   
   public override void OnEntityControllerFullyInitialized()
   {
      OnEntityControllerFullyInitializedInternal();
   }

   public override void OnEntityControllerDeinitialized()
   {
      // Setting the property to null also clears the base IEntityController.
      UnitController = null;
      OnEntityControllerDeinitializedInternal();
   }

   public override void Despawn()
   {
      // The victim FX is removed immediately; clearing the handle and the cache makes
      // BoundTargetingFxController return null afterwards.
      TryReleaseVictimInRangeFx(true);
      
      handleTargetingFx.Invalidate();
      instanceTargetingFx = null;
      OnDespawnInternal();
   }
   
   public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
   {
      OnVfxSystemInitInternal(fxRequest, comps);
      
      // Only one of the two checks is registered; units with range states never use the
      // targeting-controller check.
      if (HasFxState(FxState.TargetInRange) || HasFxState(FxState.TargetOutOfRange))
      {
         // Get unit max attack Range
         if (comps != null && comps.scriptableObjectDbRo.TryGetGuid(EntityHandle, out string unitGuid, false))
         {
            if (comps.assetLibrary.TryGetData(unitGuid, out UnitData unitData, true))
            {
               // The out parameter writes maxInRangeAbilityRadius; the AI-state count is
               // discarded.
               VisualEffectsSystem.TryGetMaxRangeForAiEvaluationBlocks(unitData.GetCurrentAIStatesRo(EntityHandle, comps.worldStateRo, comps.statusEffectDbRo, out int _), out maxInRangeAbilityRadius);
            }
         }
            
         // Update visuals through Update loop
         if(maxInRangeAbilityRadius > Fix.Zero)
            RegisterVfxSystemUpdateCallback(VfxSystemUpdateCallback_CheckLocalPlayerInAbilityRange);
      }
      else if (!string.IsNullOrEmpty(AssetTargetingFx))
      {
         RegisterVfxSystemUpdateCallback(VfxSystemUpdateCallback_CheckLocalPlayerInTargetingControllerRange);
      }
   }

   public override void VfxSystemDeinitController()
   {
      OnVfxSystemDeinitInternal();
   }

   public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
   {
      OnVfxSystemUpdateControllerInternal(comps, deltaTime);
   }

   public override void NotifyEcsEvent(LansaLix.EcsEventSystem.Event evt, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
   {
      // Damage and ability events activate exclusive states without PersistentActivation; all
      // other events are ignored.
      switch (evt)
      {
         case EventOnUnitDamaged _:
            ActivateFxState(FxState.Damaged, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
            break;
         case EventOnUnitPlayedAbility _:
            ActivateFxState(FxState.PlayedAbility, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
            break;
      }
   }

   public override AnimatorUpdater FxStateAnimatorUpdater
   {
      get
      {
         // Prefers the base updater and falls back to the unit controller's animator, or null
         // without one.
         if(base.FxStateAnimatorUpdater != null)
            return base.FxStateAnimatorUpdater;

         if (UnitController != null)
            return UnitController.GetAnimatorUpdater();

         return null;
      }
   }
   
   /// <summary>
   /// Merges the bound targeting controller's states into the base results; with no bound instance
   /// only the base result counts.
   /// </summary>
   public override bool HasOutroState => base.HasOutroState || (BoundTargetingFxController?.HasOutroState ?? false);
   public override bool IsOutroStateActive => base.IsOutroStateActive || (BoundTargetingFxController?.IsOutroStateActive ?? false);
   public override bool HasFxState(FxState fxState) => base.HasFxState(fxState) || (BoundTargetingFxController?.HasFxState(fxState) ?? false);
   
   public override void OnAnimationServiceInitialized()
   { 
      base.OnAnimationServiceInitialized();
      if(optionalAnims != null)
         optionalAnims.RegisterAnimations(FxStateAnimationService);
      if(optionalPlayerAbilityAnims != null)
         optionalPlayerAbilityAnims.RegisterPlayerUnitAbilityAnimations(FxStateAnimationService);
      if(optionalEnemyAbilityAnims != null)
         optionalEnemyAbilityAnims.RegisterEnemyAbilityAnimations(FxStateAnimationService);
   }

   public override void OnAnimationServiceDeinitialized()
   {
      base.OnAnimationServiceDeinitialized();
      if(optionalPlayerAbilityAnims != null)
         optionalPlayerAbilityAnims.UnregisterPlayerUnitAbilityAnimations(FxStateAnimationService);
   }

   public override bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
   {
      // The non-short-circuit | ensures the targeting controller is always asked, even when the
      // base call succeeds; the result is true if either accepted the state.
      return base.ActivateFxState(fxState, predictionId, options) 
               | (BoundTargetingFxController?.ActivateFxState(fxState, predictionId, options) ?? false);
   }
   #endregion
   
}
}
