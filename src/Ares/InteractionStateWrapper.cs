/*
 * Pairs an InteractionState asset with per-state flags for interaction, collision, event-choice
 * availability, cost display and prompt display, as kept in an InteractionStateMachine's state
 * list. Equality goes by state handle, not by reference or flags.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class InteractionStateWrapper : IEquatable<InteractionStateWrapper>
	{
	    [SerializeField]
	    InteractionState state;
	    [SerializeField]
	    bool canInteract = true;
	    [SerializeField]
	    bool canCollide = true;
	    [SerializeField]
	    bool isAvailableForEventChoice = false;
	    [SerializeField]
	    bool showCost = false;
	    [SerializeField]
	    bool showInteractionPrompt = false;

	    //
	    // State logic
	    //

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

	    //
	    // For avoiding the cost of using strings all over
	    //

	    public InteractionState GetState()
	    {
	        return state;
	    }

	    public InteractionStateHandle GetHandle()
	    {
	        if (state != null)
	        {
	            return state.GetHandle();
	        }
	        // A wrapper with no state assigned returns the invalid handle instead of throwing.
	        return InteractionStateHandle.StateHandleInvalid;
	    }

	    public bool Equals(InteractionStateWrapper other)
	    {
	        if (other == null)
	        {
	            return false;
	        }
	        return other.GetHandle().Equals(GetHandle());
	    }

	    public bool Equals(InteractionStateHandle? otherHandle)
	    {
	        if (otherHandle == null)
	        {
	            return false;
	        }
	        // InteractionStateMachine.TryGetStateWrapper finds a state's flags through this
	        // overload, passing the handle it searches for.
	        return otherHandle.Equals(GetHandle());
	    }
	}
}
