/*
 * Base for intro effects bound to a unit, loot, totem or viewer FxState controller. Every Bind
 * override does the base binding first and then passes the new handle to
 * OnChangedEntityControllerSpawnBinding. That call registers the intro with the bound FxState
 * controller and can switch the controller into a configured initial FxState.
 * UnbindEntityController runs the same method with FxHandle.Invalid before the base unbinding,
 * which is the reverse of the bind order. The timeline director field is what Director returns.
 */
using UnityEngine;
using UnityEngine.Playables;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public abstract class FxIntro : FxController
    {
        /// <summary>
        /// INVALID means no initial state: binding then only registers the handle, and unbinding
        /// deactivates nothing.
        /// </summary>
        [SerializeField]
        protected FxState initialEntityFxState = FxState.INVALID;

        [Tooltip("Default Timeline Director")]
        [AssertNotNull]
        [SerializeField]
        protected PlayableDirector timelineDirector;

        [Space]
        [SerializeField]
        [AssertNotNull]
        [Tooltip("Root for embedded visual assets")]
        private Transform visualsRoot;

        /// <summary>
        /// When true, a warning is logged if the bound controller lacks the initial FxState;
        /// otherwise the missing state is skipped without any message.
        /// </summary>
        [SerializeField]
        [Space]
        private bool reportMissingFxStates = false;

        public Transform VisualsRoot => visualsRoot;

        public override void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController,
            FxHandle handle)
        {
            BindEntityFxStateControllerInternal(viewerFxStateController);
            OnChangedEntityControllerSpawnBinding(handle);
        }

        public override void BindEntityController(WorldUnitController unitController,
            FxHandle handle)
        {
            BindEntityControllerInternal(unitController, handle);
            OnChangedEntityControllerSpawnBinding(handle);
        }

        public override void BindEntityController(WorldLootController lootCtrl,
            FxHandle handle)
        {
            BindEntityControllerInternal(lootCtrl, handle, false);
            OnChangedEntityControllerSpawnBinding(handle);
        }

        public override void BindEntityController(WorldTotemController totemCtrl, FxHandle handle)
        {
            BindEntityControllerInternal(totemCtrl, handle);
            OnChangedEntityControllerSpawnBinding(handle);
        }

        public override void UnbindEntityController()
        {
            OnChangedEntityControllerSpawnBinding(FxHandle.Invalid);
            UnbindEntityControllerInternal();
        }

        /// <summary>
        /// Returns early when no live FxState controller is bound. A valid handle registers this
        /// intro and activates the initial state as persistent and exclusive, if the controller has
        /// that state. An invalid handle resets the controller's root scale, clears the registered
        /// intro and deactivates the initial state.
        /// </summary>
        protected void OnChangedEntityControllerSpawnBinding(FxHandle handle)
        {
            if (BoundViewerFxStateController.IsNullOrDestroyed()) return;

            if (handle.IsValid())
            {
                BoundViewerFxStateController.RegisterIntroFxInstance(handle);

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
                                $"[VfxSystem-FxIntro] {this.DebugName}: Target FxStateController {BoundViewerFxStateController.DebugName} does not have Initial FxState '{initialEntityFxState}' slotted");
                        }
                    }
                }
            }
            else
            {
                Transform target = BoundViewerFxStateController.RootTransform;
                // This scale reset happens only on the unbind path; binding never changes scale.
                GameObjectUtil.SetScale(target, 1, 1, 1);

                BoundViewerFxStateController.RegisterIntroFxInstance(FxHandle.Invalid);
                if (initialEntityFxState != FxState.INVALID) {
                    BoundViewerFxStateController.DeactivateFxState(initialEntityFxState);
                }
            }
        }

        #region INTERNAL OVERRIDES

        public override PlayableDirector Director => timelineDirector;

        #endregion
    }
}
