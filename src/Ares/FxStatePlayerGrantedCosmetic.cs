/*
 * Shows a cosmetic for a player who was granted a reward, then reports the grant. Play starts a
 * wait timer. Each vfx update checks whether the effect is spawned, no longer playing and past
 * that timer. If so, it raises a special-reward-granted world state event carrying the bound
 * reward guid and despawns. BindRewardGuidGranted must be called before that point, or the event
 * carries an empty guid.
 */
using LansaLix.EcsEventSystem;

using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState PlayerGrantedCosmetic")]
    public sealed class FxStatePlayerGrantedCosmetic : FxStateController
    {
        /// <summary>
        /// The delay, in seconds, that Play passes to the wait timer before the completion check
        /// may pass.
        /// </summary>
        [SerializeField, Space] private float waitTimeTillStart = 1.0f;
        private string RewardGuid = string.Empty;

        private WorldInteractableFxStateController interactableFxController;
        private ExpirationTimer waitForInteractable = new ExpirationTimer(false, -1.0f);

        #region FxStateControllerInternal
        public void BindEntityControllers(WorldUnitController playerUnitController, WorldInteractableController iactController, FxHandle handle)
        {
            // The player unit is bound first. The interactable is optional: with null, nothing is
            // captured from it.
            BindEntityControllerInternal(playerUnitController, handle);
            if (iactController != null)
            {
                interactableFxController = iactController.InteractableFxStateController;
            }
        }

        public override void UnbindEntityController()
        {
            interactableFxController = null; 
            UnbindEntityControllerInternal();
        }
        #endregion

        #region Public Methods
        public void BindRewardGuidGranted(string rewardGuid)
        {
            RewardGuid = rewardGuid;
        }
        #endregion

        #region FxState Interface
        public override void Play()
        {
            // The timer starts before the base Play, so the wait counts from the moment Play is
            // called.
            waitForInteractable.StartTimer(waitTimeTillStart);
            base.Play();
        }
        #endregion

        #region IViewerController
        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            UpdateFxStateControllerInternal(comps, deltaTime);

            // All three conditions must hold: the effect is spawned, playback has ended and the
            // wait has expired.
            if(IsSpawned == true && IsPlaying == false && waitForInteractable.IsTimerExpired() == true)
            {
                if (BoundViewerEntityHandle.IsValid)
                {
                    // The event is sent only for a valid viewer entity handle. The final argument
                    // passed is true.
                    comps.events.AddEvent(EventWorldStateChange<WorldStateChangeSpecialRewardGranted, EventSpecialRewardGranted>.Create(new WorldStateChangeSpecialRewardGranted(BoundViewerEntityHandle, RewardGuid, true)));
                }

                // Despawns even when no event was sent, so the check passes at most once per
                // spawn.
                Despawn(true);
            }
        }
        #endregion
    }
}
