/*
 * Pairs an InteractionState with per-state behaviour flags for one state machine, and exposes the
 * state's handle for lookup. Interaction and collision default to on, and the other flags default
 * to off. Equality compares handles, so a wrapper with no state is compared by StateHandleInvalid.
 */
using System;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class InteractionStateWrapper : IEquatable<InteractionStateWrapper>
    {
        [SerializeField] private InteractionState state;
        [SerializeField] private bool canInteract = true;
        [SerializeField] private bool canCollide = true;
        [SerializeField] private bool isAvailableForEventChoice;
        [SerializeField] private bool showCost;
        [SerializeField] private bool showInteractionPrompt;

        public bool CanInteract()
        {
            return canInteract;
        }

        public bool CanCollide()
        {
            return canCollide;
        }

        public bool IsAvailableForEventChoice()
        {
            return isAvailableForEventChoice;
        }

        public bool ShouldShowCost()
        {
            return showCost;
        }

        public bool ShouldShowInteractionPrompt()
        {
            return showInteractionPrompt;
        }

        public InteractionState GetState()
        {
            return state;
        }

        /// <summary>
        /// With no state assigned, returns StateHandleInvalid instead of throwing.
        /// </summary>
        public InteractionStateHandle GetHandle()
        {
            if (state != null)
            {
                return state.GetHandle();
            }

            return InteractionStateHandle.StateHandleInvalid;
        }

        public bool Equals(InteractionStateWrapper other)
        {
            if (other == null)
            {
                return false;
            }

            return other.GetHandle().Equals(this.GetHandle());
        }

        /// <summary>
        /// InteractionStateMachine.TryGetStateWrapper reaches this overload when it compares a
        /// wrapper with a state handle. A null handle never matches.
        /// </summary>
        public bool Equals(InteractionStateHandle? otherHandle)
        {
            if(otherHandle == null)
            {
                return false;
            }

            return otherHandle.Equals(this.GetHandle());
        }
    }
}
