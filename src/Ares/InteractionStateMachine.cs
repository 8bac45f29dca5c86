using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[CreateAssetMenu(menuName = "Artemis/Interactables/InteractionStateMachine")]
	public sealed class InteractionStateMachine : ScriptableObject
	{

	    public enum SynchronizationMode
	    {
			InstancedForLocalClient, // Each client has their own instance of the public state (mystery sign)
	        SharedForAllClients,     // All clients share the same public state (breakable sign)
	    }

		//
		// When an Interactable has a InteractionStateMachine, the interactable is called a "Multi-Action" interactable.
		//
		// A InteractionStateMachine holds a set of states and transitions, and assigns one of the states as the mainState.
		//
		// At any given moment in time, an interactable can have a "public state", and a "private state".
		// These states are recorded (and predicted) on the server, and propagated to all clients.
		//
		// All transitions have a trigger source, that indicates what triggers that transition:
		//    Public: The transition is triggered by the public state
		//    Private: The transition is triggered by the private state
		//    Misprediction: When a state is mispredicted on the client, the transition to the (mis)predicted state is triggered
		//
		// The flow goes something like this:
		// 1. Predict the public/private state to the "from" state of the transition, and trigger the transition
		// 2. Finish the transition, which updates the public state and private to the "to" state of the transition.
		//
		// If the transition is server authoritative, then prediction does nothing and we wait for an update from the server that
		// triggers the transition. This is used for disallowed interactions, and when the player doesn't meet the pre-requisites.
		//

		[SerializeField]
		SynchronizationMode synchronizationMode = SynchronizationMode.SharedForAllClients;

		/// <summary>
		/// Order matters: the first entry is the default state, and lookups return the first match.
		/// </summary>
		[SerializeField]
		List<InteractionStateWrapper> states = new List<InteractionStateWrapper>();
		[SerializeField]
		List<InteractionStateTransition> transitions = new List<InteractionStateTransition>();



		[SerializeField]
		bool blockInteractionInCombat = false;

		public SynchronizationMode GetSynchronizationMode()
		{
			return synchronizationMode;
		}

		public List<InteractionStateWrapper> GetStates()
		{
			return states;
		}

		public bool CanInteractInState(InteractionStateHandle stateHandle)
		{
			// Passing false keeps an unknown handle from asserting; each query then answers false.
			if (TryGetStateWrapper(stateHandle, out InteractionStateWrapper state, false))
			{
				return state.CanInteract();
	        }
	        return false;
	    }

	    public bool CanCollideInState(InteractionStateHandle stateHandle)
		{
	        if (TryGetStateWrapper(stateHandle, out InteractionStateWrapper state, false))
	        {
	            return state.CanCollide();
	        }
	        return false;
		}

		public bool IsAvailableForEventChoiceInState(InteractionStateHandle stateHandle)
		{
	        if (TryGetStateWrapper(stateHandle, out InteractionStateWrapper state, false))
	        {
	            return state.IsAvailableForEventChoice();
	        }
	        return false;
		}

		public bool IsInteractionBlockedInCombat()
		{
			return blockInteractionInCombat;
		}

		public bool IsVotingChoice()
		{
			// True if any transition anywhere in the machine starts a party vote, regardless of
			// its states.
			foreach (InteractionStateTransition transition in transitions)
			{
				foreach (InteractionStateSequencingEvent stateSequencingEvent in transition.GetSequencingEvents())
				{
					if (stateSequencingEvent.GetCommand() == SequencingEventCommand.ForInstigatorClient_PartyStartVote)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool TryGetVotingChoiceType(out PartyVoteType voteType)
		{
			foreach (InteractionStateTransition transition in transitions)
			{
				foreach (InteractionStateSequencingEvent stateSequencingEvent in transition.GetSequencingEvents())
				{
					// A vote event whose parameter fails to parse is skipped, so a later valid one
					// can still be returned.
					if (stateSequencingEvent.GetCommand() == SequencingEventCommand.ForInstigatorClient_PartyStartVote
						&& stateSequencingEvent.TryGetPartyVoteTypeVariableParam(out voteType))
					{
						return true;
					}
				}
			}
	        voteType = PartyVoteType.Invalid;
	        return false;
		}

	    public bool HasGameStateTransition()
	    {
	        foreach (InteractionStateTransition transition in transitions)
	        {
	            foreach (InteractionStateSequencingEvent stateSequencingEvent in transition.GetSequencingEvents())
	            {
	                SequencingEventCommand command = stateSequencingEvent.GetCommand();
	                if (command == SequencingEventCommand.ForInstigatorClient_SetWorldState ||
	                    command == SequencingEventCommand.ForInstigatorClient_SetWorldStateSafeMode ||
	                    command == SequencingEventCommand.ForInstigatorClient_SetWorldStateForceTransition)
	                {
	                    return true;
	                }
	            }
	        }
	        return false;
	    }

		public bool ShouldShowCost(InteractionStateHandle stateHandle)
		{
			if (TryGetStateWrapper(stateHandle, out InteractionStateWrapper state, false))
			{
	            return state.ShouldShowCost();
			}
			return false;
		}

		public bool ShouldShowInteractionPrompt(InteractionStateHandle stateHandle)
	    {
	        if (TryGetStateWrapper(stateHandle, out InteractionStateWrapper state, false))
	        {
	            return state.ShouldShowInteractionPrompt();
	        }
	        return false;
	    }

		public bool StateHasPlayerRecordRequirements(InteractionStateHandle stateHandle)
		{
			bool found = false;
			foreach (InteractionStateTransition transition in transitions)
			{
				// Only transitions leaving this exact state count; transitions from any state
				// (null stateFrom) have the Any handle and do not match a specific state.
				if (transition.GetStateHandleFrom() == stateHandle && transition.MustCheckPlayerRecordConditions())
				{
					found = true;
					break;
				}
			}
			return found;
		}

		public bool StateHasItemRequirements(InteractionStateHandle stateHandle)
	    {
	        bool found = false;
	        foreach (InteractionStateTransition transition in transitions)
	        {
	            if (transition.GetStateHandleFrom() == stateHandle && transition.DoesRequireItem())
	            {
	                found = true;
	                break;
	            }
	        }
	        return found;
	    }

	    public bool TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle)
	    {
	        // An empty states list has no default; callers get the Invalid handle and false.
	        if (states.Count > 0)
	        {
	            stateHandle = states[0].GetHandle();
	            return true;
	        }
			stateHandle = InteractionStateHandle.StateHandleInvalid;
	        return false;
	    }

	    public bool TryGetStateWrapper(InteractionStateHandle stateHandle, out InteractionStateWrapper state, bool expectToFind = true)
		{
	        foreach (InteractionStateWrapper stateWrapper in states)
	        {
				if (stateWrapper.Equals(stateHandle))
				{
					state = stateWrapper;
	                return true;
				}
	        }
	        Log.Assert(LogGroups.Gameplay, !expectToFind, stateHandle.ToString());
	        state = null;
	        return false;
		}

		public bool TryGetInteractionStateTransition(InteractionStateTransitionTrigger trigger, InteractionStateHandle stateHandle, out InteractionStateTransition result, bool expectToFind = true)
		{
			foreach (InteractionStateTransition transition in transitions)
			{
				// First match in list order wins, so a from-any transition listed before a
				// specific one shadows it.
				if (transition.Matches(trigger, stateHandle))
				{
					result = transition;
					return true;
				}
			}
			Log.Assert(LogGroups.Gameplay, !expectToFind, $"Transition for trigger {trigger} from state {stateHandle} not found in InteractionStateMachine {name}");
			result = null;
			return false;
		}

		public bool TryGetInteractionStateTransition(InteractionStateTransitionHandle handle, out InteractionStateTransition result, bool expectToFind = true)
		{        
			foreach (InteractionStateTransition transition in transitions)
			{
				if (transition.GetTransitionHandle().Equals(handle))
				{
					result = transition;
					return true;
				}
			}
			Log.Assert(LogGroups.Gameplay, !expectToFind, $"Transition {handle} not found in InteractionStateMachine {name}");
	        result = null;
			return false;
		}

	    /// <summary>
	    /// Picks the transition used to reach stateDesired after a misprediction. Priority:
	    /// Misprediction-triggered from stateCur, then Misprediction-triggered from any state, then
	    /// another trigger from stateCur, then another trigger from any state. Within a tier, later
	    /// list entries replace earlier ones only where the flags allow.
	    /// </summary>
	    public bool TryGetInteractionStateMispredictionTransition(InteractionStateHandle stateCur, InteractionStateHandle stateDesired, out InteractionStateTransition result, bool expectToFind = true)
	    {
	        result = null;
	        bool foundFromAnyFromDesiredState = false;
	        bool foundFromSpecificState = false;
	        bool foundFromAnyState = false;
	        foreach (InteractionStateTransition transition in transitions)
			{
				InteractionStateHandle transitionFrom = transition.GetStateHandleFrom();
				InteractionStateHandle transitionTo = transition.GetStateHandleTo();
				if (transitionTo != stateDesired)
				{
					continue;
				}
				if (transitionFrom != stateCur && transitionFrom != InteractionStateHandle.StateHandleAny)
				{
					continue;
				}
				// found a transition from any state to the specific target state
				// -- there should only be one of these, if multiple, then use the transition that matches state
				// found a transaition from the current state to the specific target state
				// -- there should only be one of these, because otherwise from current state, there's no way willig to know which
				//    transition to use to misprediction
				if (transition.GetTriggerSource() == InteractionStateTransitionTrigger.Misprediction)
				{
					// A specific Misprediction transition always overrides, even one chosen
					// earlier from a lower tier.
					if (transitionFrom != InteractionStateHandle.StateHandleAny)
					{
						result = transition;
						foundFromSpecificState = true;
					}
					else if (!foundFromSpecificState)
					{
						result = transition;
						foundFromAnyFromDesiredState = true;
					}
				}
				else
				{
					if (transitionFrom != InteractionStateHandle.StateHandleAny)
					{
						if (!foundFromSpecificState && !foundFromAnyFromDesiredState)
						{
							result = transition;
							foundFromAnyState = true;
						}
					}
					// use in the absence on any other transition
					else if (!foundFromSpecificState && !foundFromAnyFromDesiredState && !foundFromAnyState)
					{
						// No flag is set here, so a later match of any tier still replaces this
						// fallback.
						result = transition;
					}
				}
			}
			// Passes when a result exists or when the caller did not expect one.
			Log.Assert(LogGroups.Gameplay, !expectToFind || result != null,
				$"Transition for misprediction stateCur {stateCur}, stateDesired {stateDesired} not found in InteractionStateMachine {name}");
			return result != null;
	    }
	}
}
