/*
 * Base for outro effects on units, interactables, loot, totems or plain FxState controllers.
 * Binding registers the handle as the controller's outro instance and can force an initial
 * FxState, as FxIntro does but without the scale reset. Unbinding clears both before the base
 * unbind. Spawn hooks the generic director's stopped event and hides the visuals root until Play
 * shows it. When that director stops, the bound entity can be hidden. IsDeathOutro makes
 * GetValidDirector pick the death timeline. TweenOut holds one entity's movement from a start
 * position using a CoreTween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public abstract class FxOutro : FxController
    {
        /// <summary>
        /// When true, the generic director stopping hides the bound entity; when false, the entity
        /// keeps its visibility.
        /// </summary>
        [SerializeField]
        [Tooltip("Set Outro target invisible when Timeline completes")]
        private bool onTimelineDoneHide = true;

        // Playables / Time Based
        [Tooltip("Generic Outro Director")]
        [AssertNotNull]
        [SerializeField]
        protected PlayableDirector timelineGenericOutro;

        /// <summary>
        /// Returned as OverrideDirector and chosen by GetValidDirector when IsDeathOutro is true;
        /// if left empty in that case, GetValidDirector returns null.
        /// </summary>
        [Tooltip("Optional Death Director")]
        [SerializeField]
        protected PlayableDirector timelineDeathOutro;

        // FxState controller binding
        [Space]
        [SerializeField]
        protected FxState initialEntityFxState = FxState.INVALID;

        [Space]
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Root for embedded visual assets")]
        private Transform visualsRoot;

        [Space]
        [SerializeField]
        private bool reportMissingFxStates = false;

        #region PUBLIC INTERFACE

        /// <summary>
        /// Selects the death timeline in GetValidDirector; this class never sets it itself.
        /// </summary>
        public bool IsDeathOutro { get; set; }
        public Transform Visuals => visualsRoot;

        #endregion // PUBLIC INTERFACE

        #region INTERNALS

        #region PLAYABLE DIRECTOR DELEGATES
        /// <summary>
        /// Hides only the first bound controller found, checked in order: unit, interactable, loot,
        /// totem, then FxState controller. It is subscribed only to the generic Director, so the
        /// death timeline stopping does not call it.
        /// </summary>
        protected void OnDespawnPlayableDirectorStopped(PlayableDirector director)
        {
            if (onTimelineDoneHide)
            {
                if (BoundUnitController != null)
                {
                    BoundUnitController.SetEntityVisible(false);
                }
                else if (BoundInteractableController != null)
                {
                    BoundInteractableController.SetEntityVisible(false);
                }
                else if (BoundLootController != null)
                {
                    BoundLootController.SetEntityVisible(false);
                }
                else if (BoundTotemController != null)
                {
                    BoundTotemController.SetEntityVisible(false);
                }
                else if (BoundViewerFxStateController != null)
                {
                    BoundViewerFxStateController.SetVisible(false);
                }
            }
        }
        #endregion

        #region INTERNAL OVERRIDES
        public override void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController,
            FxHandle handle)
        {
            BindEntityFxStateControllerInternal(viewerFxStateController);
            OnChangedEntityControllerDespawnBinding(handle);
        }

        public override void BindEntityController(WorldUnitController unitController, FxHandle handle)
        {
            BindEntityControllerInternal(unitController, handle);
            OnChangedEntityControllerDespawnBinding(handle);
        }

        public override void BindEntityController(WorldInteractableController iactController,
             FxHandle handle)
        {
            BindEntityControllerInternal(iactController, handle, false);
            OnChangedEntityControllerDespawnBinding(handle);
        }

        public override void BindEntityController(WorldLootController lootCtrl,
            FxHandle handle)
        {
            BindEntityControllerInternal(lootCtrl, handle, false);
            OnChangedEntityControllerDespawnBinding(handle);
        }

        public override void BindEntityController(WorldTotemController totemCtrl, FxHandle handle)
        {
            BindEntityControllerInternal(totemCtrl, handle);
            OnChangedEntityControllerDespawnBinding(handle);
        }

        public override void UnbindEntityController()
        {
            OnChangedEntityControllerDespawnBinding(FxHandle.Invalid);
            UnbindEntityControllerInternal();
        }

        /// <summary>
        /// Same flow as FxIntro's spawn binding, but it registers an outro instance and leaves the
        /// root scale untouched on the invalid-handle path.
        /// </summary>
        protected void OnChangedEntityControllerDespawnBinding(FxHandle handle) // Despawn Fx
        {
            if (BoundViewerFxStateController.IsNullOrDestroyed()) return;

            if (handle.IsValid())
            {
                BoundViewerFxStateController.RegisterOutroFxInstance(handle);

                // Sync FxController's initial FxState to Entity's FxStatus, if they are both valid/set
                if (initialEntityFxState != FxState.INVALID)
                {
                    if (BoundViewerFxStateController.HasFxState(initialEntityFxState))
                    {
                        BoundViewerFxStateController.ActivateFxState(initialEntityFxState,
                            PredictionId.Invalid,
                            FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
                    }
                    else
                    {
                        if (reportMissingFxStates)
                        {
                            Log.Warning(LogGroups.GameData,
                                $"[VfxSystem-FxOutro] {this.DebugName}: Target FxStateController {BoundViewerFxStateController.DebugName} does not have Initial FxState '{initialEntityFxState}' slotted");
                        }
                    }
                }
            }
            else
            {
                BoundViewerFxStateController.RegisterOutroFxInstance(FxHandle.Invalid);
                if (initialEntityFxState != FxState.INVALID) {
                    BoundViewerFxStateController.DeactivateFxState(initialEntityFxState);
                }
            }
        }

        public override PlayableDirector Director => timelineGenericOutro;
        public override PlayableDirector OverrideDirector => timelineDeathOutro;

        /// <summary>
        /// The visuals root is switched off here, so the outro stays hidden after spawning until
        /// Play activates it.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            if (Director != null)
            {
                Director.stopped += OnDespawnPlayableDirectorStopped;
            }

            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(false);
            }

            SpawnInternal(isVisible);
        }

        /// <summary>
        /// Removes the handler added in Spawn and hides the visuals before the base despawn.
        /// </summary>
        public override void Despawn(bool isVisible = true)
        {
            if (Director != null)
            {
                Director.stopped -= OnDespawnPlayableDirectorStopped;
            }

            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(false);
            }

            DespawnInternal(isVisible);
        }

        /// <summary>
        /// Shows the visuals root before PlayInternal starts the effect.
        /// </summary>
        public override void Play()
        {
            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(true);
            }

            PlayInternal();
        }

        /// <summary>
        /// Example: with IsDeathOutro true this returns timelineDeathOutro, otherwise
        /// timelineGenericOutro.
        /// </summary>
        protected override PlayableDirector GetValidDirector()
        {
            if (IsDeathOutro)
            {
                return OverrideDirector;
            }

            return Director;
        }

        #endregion

        #region NESTED CLASSES
        /// <summary>
        /// Tween state for one entity: it keeps the handle and start position and interpolates from
        /// that start toward an end given by the caller. The parameterless constructor leaves
        /// tweener null, so Set must be called before UpdatePosition or IsCompleted.
        /// </summary>
        public class TweenOut
        {
            public EntityHandle handle;
            public Vector3 startPosition;
            public CoreTween tweener;
            public bool arrived;

            public TweenOut() { handle = EntityHandle.InvalidEntity; }

            public TweenOut(EntityHandle handle, Vector3 start, float duration)
            {
                this.handle = handle;
                startPosition = start;
                tweener = new CoreTween(duration);
                arrived = false;
            }

            /// <summary>
            /// Reinitializes an existing instance with a fresh CoreTween and clears arrived, so one
            /// object can be reused for another entity.
            /// </summary>
            public void Set(EntityHandle handle, Vector3 start, float duration)
            {
                this.handle = handle;
                startPosition = start;
                tweener = new CoreTween(duration);
                arrived = false;
            }

            /// <summary>
            /// The start stays fixed while end may change between calls; deltaTimeSec is passed to
            /// the tween's Update along with the easing function.
            /// </summary>
            public Vector3 UpdatePosition(CoreTween.EasingFunc easingFunc, Vector3 end, float deltaTimeSec)
            {
                return tweener.Update(easingFunc, startPosition, end, deltaTimeSec);
            }

            public bool IsCompleted()
            {
                return tweener.IsCompleted();
            }
        }

        #endregion

        #endregion
    }
}
