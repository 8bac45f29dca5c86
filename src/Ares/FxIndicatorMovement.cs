/*
 * Drives a movement indicator made of a centre pip, a direction pip, a remaining-movement ring and
 * a movement ring. Camera binding, VFX init and deinit, and spawn and despawn are passed on to the
 * centre pip, direction pip and movement ring. Init, deinit, spawn, despawn and kill also cancel
 * the toggle coroutine. UpdateIndicator is called with the planned move and radius. When the start
 * position or radius changes, it starts a coroutine that hides the ring and pips for
 * toggleDuration. A radius change also restarts a scale "pop" along reSizeFxCurve, which advances
 * only on calls made while no hide period is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FixedPointy;
using Cinemachine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxIndicator Movement", 32)]
    public class FxIndicatorMovement : FxController
    {
        /// <summary>
        /// Seconds the ring and pips stay hidden after the radius or start position changes.
        /// </summary>
        [SerializeField] private float toggleDuration = 0.5f;
        /// <summary>
        /// Length, in seconds, of the scale curve played after a radius change.
        /// </summary>
        [SerializeField] private float resizeFxDuration = 0.25f;

        [SerializeField, AssertNotNull] private FxElementMovementPip directionPip;
        [SerializeField, AssertNotNull] private FxElementMovementPip centerPip;
        [SerializeField, AssertNotNull] private FxElementMovementRemainingRing movementRemainingCircle;
        [SerializeField] private AnimationCurve reSizeFxCurve;
        [SerializeField, AssertNotNull] private MovementRingIndicator movementRing;

        /// <summary>
        /// Seconds into the resize curve. It is reset to 0 on each radius change and advanced by
        /// Time.deltaTime in UpdateResizeFx.
        /// </summary>
        private float elapsedCurveTime;
        private bool isPlayingResizeFx;
        /// <summary>
        /// Last radius applied to the ring. It is compared with Mathf.Approximately to detect a
        /// change.
        /// </summary>
        private float movementRadius;
        /// <summary>
        /// Non-null while a hide period runs. UpdateIndicator also uses it as the gate for
        /// restoring visibility and for advancing the resize curve.
        /// </summary>
        private Coroutine toggleCoroutine;
        /// <summary>
        /// Start position from the previous UpdateIndicator call. It is compared exactly, so any
        /// fixed-point difference counts as a move.
        /// </summary>
        private FixVec2 worldPosition;
        /// <summary>
        /// Starts at zero, so a first update whose combat centre is also zero does not push that
        /// centre to the sub-elements.
        /// </summary>
        private FixVec2 combatZoneCenter = FixVec2.Zero;

        public override void BindCamera(CinemachineVirtualCamera setCamera, CinemachineBrain worldCameraBrain = null)
        {
            centerPip.BindCamera(setCamera, worldCameraBrain);
            directionPip.BindCamera(setCamera, worldCameraBrain);
            movementRing.BindCamera(setCamera, worldCameraBrain);
        }

        public override void UnbindCamera()
        {
            centerPip.UnbindCamera();
            directionPip.UnbindCamera();
            movementRing.UnbindCamera();
        }
        /// <summary>
        /// The IsVfxInitialized guard makes repeated init calls do nothing until deinit has run.
        /// </summary>
        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            if (!IsVfxInitialized)
            {
                centerPip.VfxSystemInitController(this);
                directionPip.VfxSystemInitController(this);
                movementRing.VfxSystemInitController(this);

                KillToggleCoroutine();
                OnVfxSystemInitInternal(fxRequest, comps);
            }
        }

        public override void VfxSystemDeinitController()
        {
            if (IsVfxInitialized)
            {
                centerPip.VfxSystemDeinitController();
                directionPip.VfxSystemDeinitController();
                movementRing.VfxSystemDeinitController();

                KillToggleCoroutine();
                OnVfxSystemDeinitInternal();
            }
        }

        public override void Spawn(bool isVisible = true)
        {
            if (!IsSpawned)
            {
                // Sub-elements are spawned hidden. UpdateIndicator turns them on later, once no
                // hide period is running.
                centerPip.Spawn(false);
                directionPip.Spawn(false);
                movementRing.Spawn(false);

                KillToggleCoroutine();
                SpawnInternal(isVisible);
            }
        }

        public override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
            {
                centerPip.Despawn();
                directionPip.Despawn();
                movementRing.Despawn();

                KillToggleCoroutine();
                DespawnInternal(isVisible);
            } 
        }

        public override void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            KillToggleCoroutine();
            KillInternal(behavior);
        }
        public void UpdateIndicator(FixVec2 worldStartPos, FixVec2 worldEndPos, float radius, FixVec2 setCombatZoneCenter, bool godModeEnabled, bool showAltDisplay = false)
        {
            // magnitude is the length of the planned move. It feeds the remaining-movement ring
            // and decides whether the direction pip can show.
            var startPos = worldStartPos.FixVec2ToVector3();
            var endPos = worldEndPos.FixVec2ToVector3();
            var diff = endPos - startPos;
            float magnitude = diff.magnitude;
            Vector3 direction = (endPos - startPos).normalized;

            // During TOGGLE visibility, set these instant because the coroutine will toggle them back ON after the duration.
            if (toggleCoroutine == null)
            {
                // Hide the Movement Ring component if we're in God Mode
                if (!movementRing.gameObject.activeInHierarchy)
                {
                    // This only changes a ring that is currently inactive: it turns the ring on
                    // unless god mode is enabled. A ring that is already active is left as it is.
                    movementRing.gameObject.SetActive(false == godModeEnabled);
                }

                // Force the Center indicator pip ON so it shows when we're in God Mode
                if (!centerPip.gameObject.activeInHierarchy)
                {
                    centerPip.gameObject.SetActive(true);
                }

                // The direction pip shows only for a non-zero move outside god mode. When start
                // equals end, direction is zero and the pip is hidden.
                directionPip.gameObject.SetActive(direction != Vector3.zero && false == godModeEnabled);
            }

            // This falls back to forward when start equals end, so the pips still receive a
            // non-zero direction.
            direction = magnitude > 0 ? direction : Vector3.forward;

            // The radius is compared approximately, so 5 against 5.0000001 is not a change. The
            // start position is compared exactly. Either change starts a hide period.
            bool isRadiusChanged = !Mathf.Approximately(movementRadius, radius);
            bool isPositionChanged = worldPosition != worldStartPos;
            if (toggleCoroutine == null && (isRadiusChanged || isPositionChanged))
            {
                // Only one hide period runs at a time. Changes that arrive during it are stored
                // below but do not extend or restart it.
                toggleCoroutine = StartCoroutine(ToggleIndicator());
            }

            // The remaining-movement ring is updated on every call, even during a hide period, and
            // is placed at the end position plus offsetRoot.
            movementRemainingCircle.UpdateMovementRemainingRing(magnitude, radius, endPos + offsetRoot, showAltDisplay);

            // The start position is stored here so the next call can detect a move.
            worldPosition = worldStartPos;
            SetFxPosition(startPos);

            // Only update visuals when the combat zone center position actually changes
            if (combatZoneCenter != setCombatZoneCenter)
            {
                combatZoneCenter = setCombatZoneCenter;

                // Repositions center & root of visuals
                movementRing.UpdateVisuals(combatZoneCenter);
                directionPip.UpdateCombatCenter(combatZoneCenter);
                movementRemainingCircle.UpdateCombatCenter(combatZoneCenter);
                centerPip.UpdateCombatCenter(combatZoneCenter);
            }

            if (isRadiusChanged)
            {
                // A radius change restarts the resize curve from zero and stores the new radius.
                // The centre pip is repositioned only here, with a radius of 0.
                elapsedCurveTime = 0f;
                isPlayingResizeFx = true;

                movementRadius = radius;
                movementRing.UpdateRadius(radius);
                centerPip.UpdatePipPositionAndRotation(offsetRoot, 0f, startPos, direction);
            }
            // The direction pip gets the current radius and direction on every call.
            directionPip.UpdatePipPositionAndRotation(offsetRoot, radius, startPos, direction); 

            // While hidden, the curve does not advance. Each call adds one Time.deltaTime, so at
            // one call per frame the pop lasts about resizeFxDuration.
            if (toggleCoroutine == null && isPlayingResizeFx)
            {
                UpdateResizeFx();
            }
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            VfxSystemUpdateControllerInternal(comps, deltaTime);
        }

        /// <summary>
        /// Hides the ring and both pips at once, then waits toggleDuration (recorded for replay)
        /// and clears the handle. The next UpdateIndicator call then turns them back on.
        /// </summary>
        private IEnumerator ToggleIndicator()
        {
            movementRing.gameObject.SetActive(false);
            centerPip.gameObject.SetActive(false);
            directionPip.gameObject.SetActive(false);

            yield return CoroutineHelper.WaitForSeconds(toggleDuration, recordInReplay: true);

            KillToggleCoroutine();
        }

        /// <summary>
        /// This handles the no-coroutine case and always clears the handle, so lifecycle methods
        /// can call it unconditionally.
        /// </summary>
        private void KillToggleCoroutine()
        {
            if (toggleCoroutine != null)
            {
                StopCoroutine(toggleCoroutine);
            }

            toggleCoroutine = null;
        }

        /// <summary>
        /// Scales the whole indicator by the curve value. For example, with resizeFxDuration 0.25
        /// and 0.1 seconds elapsed, normalized is 0.4 and the scale is the curve's value at 0.4 on
        /// all axes. Once elapsed time passes the duration, the scale returns to one and the pop
        /// stops.
        /// </summary>
        private void UpdateResizeFx()
        {
            if (!isPlayingResizeFx)
            {
                return;
            }

            if ((elapsedCurveTime > resizeFxDuration))
            {
                isPlayingResizeFx = false;
                transform.localScale = Vector3.one;
                return;
            }

            float normalized = Mathf.Clamp(elapsedCurveTime / resizeFxDuration, 0f, 1f);
            float modifier = reSizeFxCurve.Evaluate(normalized);
            transform.localScale = new Vector3(modifier, modifier, modifier);
            elapsedCurveTime += Time.deltaTime;
        }
    }
}
