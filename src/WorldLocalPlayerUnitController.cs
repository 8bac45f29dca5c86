using FixedPointy;
using LansaLix.Ares;
using LansaLix.ReplaySystem;
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace LansaLix
{
#pragma warning disable CS0618

    public sealed class WorldLocalPlayerUnitController : WorldPlayerUnitController, IDataViewerUnitLocalPlayer, IDataViewerUnitPlayer, IDataViewerUnitGeneral, IDataViewerEntityTransform, IDataViewer, IHasUnityObjectNullCheck
    {
        float maxMoveRadius;

        public override string DebugNetworkType => "LOCAL";

        public void LateUpdate()
        {
            // The rotation is eased toward the world-state rotation every frame, after Update.
            RotateTowardsWorldState(UnityTime.Time.deltaTime);
        }

        public override void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            // During cutscenes, world-state moves are dropped, not queued, so the cutscene keeps
            // control of the transform.
            if (CutsceneMode)
            {
                return;
            }

            base.SetEntityWorldPosition(setWorldPosition, allowInterpolation);
        }

        public override void SetUnitWorldPositionWithMoveAnimation(FixVec2 setWorldPosition)
        {
            if (CutsceneMode)
            {
                return;
            }

            base.SetUnitWorldPositionWithMoveAnimation(setWorldPosition);
        }

        public override void SetEntityRotation(Fix rotation, bool allowInterpolation = false)
        {
            if (CutsceneMode)
            {
                return;
            }

            base.SetEntityRotation(rotation, allowInterpolation);
        }

        public override void SetEntityScale(FixVec3 scale)
        {
            if (CutsceneMode)
            {
                return;
            }

            base.SetEntityScale(scale);
        }

        public void SetUnitMovementRadiusVisible(bool setVisible, FixVec2 startPositionWorld = default, FixVec2 targetPositionWorld = default, float setMaxMoveRadius = 1.0f, FixVec2 combatZonePosition = default, bool godModeEnabled = false, bool showAltDisplay = false)
        {
            // The radius is stored even when no VFX system is available.
            this.maxMoveRadius = setMaxMoveRadius;
            if (this.TryGetVfxSystem(out var vfxSystem))
            {
                // With movement FX disabled, nothing happens, including no despawn of an indicator
                // already shown.
                if (vfxSystem.IsUnitMovementFxEnabled)
                {
                    if (setVisible)
                    {
                        // The indicator is spawned once and reused. Later calls only update its
                        // shape.
                        if (!this.handleFxMoveIndicator.IsValid())
                        {
                            vfxSystem.TrySpawnMovementIndicatorFx(this, out this.handleFxMoveIndicator, out _);
                        }

                        if (vfxSystem.TryGetSpawnedFxInstance<FxIndicatorMovement>(this.handleFxMoveIndicator, out var indicatorFx))
                        {
                            indicatorFx.UpdateIndicator(startPositionWorld, targetPositionWorld, this.maxMoveRadius, combatZonePosition, godModeEnabled, showAltDisplay);
                        }
                    }
                    else
                    {
                        // Hiding despawns the indicator through the handle, so the next show
                        // spawns a new one.
                        vfxSystem.DespawnFx(ref this.handleFxMoveIndicator);
                    }
                }
            }
        }
    }

#pragma warning restore CS0618
}
