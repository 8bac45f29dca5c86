using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Effect shown while a unit interacts with a target, such as voting for an interactable: it
    /// is bound to the unit and aimed at the target's position. The spawner sets how the
    /// interaction is predicted and its distance for the extensions to read.
    /// </summary>
    [AddComponentMenu("Fx Animated Interaction")]
    public class FxAnimatedInteraction : FxController
    {
        public PredictionFlowType PredictionFlowType { get; set; }

        /// <summary>
        /// How close the unit must be to the target to interact, in world units.
        /// </summary>
        public float InteractionDistance { get; set; }
    }
}
