/*
 * Holds an interactable's states and the transitions between them as one Unity asset, and answers
 * queries about them. Per-state flag queries find the matching InteractionStateWrapper through
 * TryGetStateWrapper and return false for an unknown state. Requirement checks and machine-wide
 * checks scan the transitions and their sequencing events. Transitions are looked up by trigger
 * and source state, by transition handle, or, for a misprediction, by a ranked search. List order
 * matters: the first state is the default, and earlier entries win in the first-match lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/Interactables/InteractionStateMachine")]
    public sealed class InteractionStateMachine : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        public enum SynchronizationMode
        {
            InstancedForLocalClient,
            SharedForAllClients
        };
        
        [SerializeField] private SynchronizationMode synchronizationMode = SynchronizationMode.SharedForAllClients;

        /// <summary>
        /// The first entry is what TryGetDefaultInteractionStateHandle returns, and a lookup takes
        /// the first wrapper matching a handle.
        /// </summary>
        [SerializeField] private List<InteractionStateWrapper> states = new List<InteractionStateWrapper>();
        /// <summary>
        /// Order decides the result of the first-match lookups by trigger or handle. In the
        /// misprediction search it breaks ties among equally ranked candidates, where the later
        /// entry wins.
        /// </summary>
        [SerializeField] private List<InteractionStateTransition> transitions = new List<InteractionStateTransition>();
        [SerializeField] private bool blockInteractionInCombat;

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
            InteractionStateWrapper state;
            // Passing false keeps a missing state from tripping the assert, so an unknown state
            // simply reports false here and in the other flag queries below.
            if (!TryGetStateWrapper(stateHandle, out state, false))
            {
                return false;
            }
            return state.CanInteract();
        }

        public bool CanCollideInState(InteractionStateHandle stateHandle)
        {
            InteractionStateWrapper state;
            if (!TryGetStateWrapper(stateHandle, out state, false))
            {
                return false;
            }
            return state.CanCollide();
        }

        public bool IsAvailableForEventChoiceInState(InteractionStateHandle stateHandle)
        {
            InteractionStateWrapper state;
            if (!TryGetStateWrapper(stateHandle, out state, false))
            {
                return false;
            }
            return state.IsAvailableForEventChoice();
        }

        public bool IsInteractionBlockedInCombat()
        {
            return blockInteractionInCombat;
        }

        /// <summary>
        /// True when any sequencing event of any transition, from any state, starts a party vote.
        /// </summary>
        public bool IsVotingChoice()
        {
            foreach (var transition in transitions)
            {
                foreach (var sequencingEvent in transition.GetSequencingEvents())
                {
                    if (sequencingEvent.GetCommand() == SequencingEventCommand.ForInstigatorClient_PartyStartVote)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the vote type of the first party-vote event whose parameter parses. A vote event
        /// with a bad parameter is logged by the parse and skipped, and Invalid is reported when
        /// none succeeds.
        /// </summary>
        public bool TryGetVotingChoiceType(out PartyVoteType voteType)
        {
            foreach (var transition in transitions)
            {
                foreach (var sequencingEvent in transition.GetSequencingEvents())
                {
                    if (sequencingEvent.GetCommand() == SequencingEventCommand.ForInstigatorClient_PartyStartVote && 
                        sequencingEvent.TryGetPartyVoteTypeVariableParam(out voteType))
                    {
                        return true;
                    }
                }
            }
            voteType = PartyVoteType.Invalid;
            return false;
        }

        /// <summary>
        /// True if any transition carries an event that sets the world state, chooses a campaign
        /// map or resumes one.
        /// </summary>
        public bool HasGameStateTransition()
        {
            foreach (var transition in transitions)
            {
                foreach (var sequencingEvent in transition.GetSequencingEvents())
                {
                    var command = sequencingEvent.GetCommand();
                    if (command == SequencingEventCommand.ForInstigatorClient_SetWorldState ||
                        command == SequencingEventCommand.ForInstigatorClient_ChooseCampaignMap ||
                        command == SequencingEventCommand.ForInstigatorClient_ResumeCampaignMap)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ShouldShowCost(InteractionStateHandle stateHandle)
        {
            InteractionStateWrapper state;
            if (!TryGetStateWrapper(stateHandle, out state, false))
            {
                return false;
            }
            return state.ShouldShowCost();
        }

        public bool ShouldShowInteractionPrompt(InteractionStateHandle stateHandle)
        {
            InteractionStateWrapper state;
            if (!TryGetStateWrapper(stateHandle, out state, false))
            {
                return false;
            }
            return state.ShouldShowInteractionPrompt();
        }

        /// <summary>
        /// Only transitions whose source handle compares equal to stateHandle count. A transition
        /// with no source state reports StateHandleAny, so it counts only when that handle equals
        /// stateHandle. The scan stops at the first transition with the flag set.
        /// </summary>
        public bool StateHasPlayerRecordRequirements(InteractionStateHandle stateHandle)
        {
            bool hasPlayerRecordReqs = false;
            foreach (var transition in transitions)
            {
                if (transition.GetStateHandleFrom() != stateHandle)
                {
                    continue;
                }

                if (transition.MustCheckPlayerRecordConditions())
                {
                    hasPlayerRecordReqs = true;
                    break;
                }
            }

            return hasPlayerRecordReqs;
        }

        /// <summary>
        /// Same scan as the player-record check, but on each transition's item flag.
        /// </summary>
        public bool StateHasItemRequirements(InteractionStateHandle stateHandle)
        {
            bool hasItemReqs = false;
            foreach (var transition in transitions)
            {
                if (transition.GetStateHandleFrom() != stateHandle)
                {
                    continue;
                }

                if (transition.DoesRequireItem())
                {
                    hasItemReqs = true;
                    break;
                }
            }

            return hasItemReqs;
        }
        
        /// <summary>
        /// With no states, the handle is StateHandleInvalid and the result is false.
        /// </summary>
        public bool TryGetDefaultInteractionStateHandle(out InteractionStateHandle stateHandle)
        {
            if (states.Count > 0)
            {
                stateHandle = states[0].GetHandle();
                return true;
            }

            stateHandle = InteractionStateHandle.StateHandleInvalid;

            return false;
        }

        /// <summary>
        /// Linear scan using the wrapper's handle comparison. The assert condition is expectToFind
        /// == false, so it fires only when the caller expected a match and none was found.
        /// </summary>
        public bool TryGetStateWrapper(InteractionStateHandle stateHandle, out InteractionStateWrapper state, bool expectToFind = true)
        {
            foreach (var trigger in states)
            {
                if (trigger.Equals(stateHandle))
                {
                    state = trigger;
                    return true;
                }
            }
            
            Log.Assert(LogGroups.Gameplay, expectToFind == false, stateHandle.ToString());
            state = null;
            return false;
        }

        /// <summary>
        /// Returns the first transition, in list order, whose trigger equals trigger and whose
        /// source is either unset or equal to stateHandle. A catch-all transition listed before a
        /// specific one therefore wins.
        /// </summary>
        public bool TryGetInteractionStateTransition(InteractionStateTransitionTrigger trigger, InteractionStateHandle stateHandle, out InteractionStateTransition result, bool expectToFind = true)
        {
            foreach (var transition in transitions)
            {
                if (transition.Matches(trigger, stateHandle))
                {
                    result = transition;
                    return true;
                }
            }

            Log.Assert(LogGroups.Gameplay, expectToFind == false, $"Transition for trigger {trigger} from state {stateHandle} not found in InteractionStateMachine {this.name}");
            result = null;
            return false;
        }

        /// <summary>
        /// Each candidate's handle is rebuilt by GetTransitionHandle during the scan, and the first
        /// equal one is returned.
        /// </summary>
        public bool TryGetInteractionStateTransition(InteractionStateTransitionHandle handle, out InteractionStateTransition result, bool expectToFind = true)
        {
            foreach (var transition in transitions)
            {
                if (transition.GetTransitionHandle().Equals(handle))
                {
                    result = transition;
                    return true;
                }
            }

            Log.Assert(LogGroups.Gameplay, expectToFind == false, $"Transition {handle} not found in InteractionStateMachine {this.name}");
            result = null;
            return false;
        }

        /// <summary>
        /// Chooses a transition into stateDesired that starts from stateCur or from any state,
        /// ranked in this order: a Misprediction transition from stateCur, then a Misprediction
        /// transition from any state, then another-trigger transition from stateCur, then
        /// another-trigger transition from any state. Within one rank the later list entry wins,
        /// because each match overwrites result. Example: with a Misprediction transition from any
        /// state to X and a different-trigger transition from stateCur to X, asking for X returns
        /// the Misprediction one.
        /// </summary>
        public bool TryGetInteractionStateMispredictionTransition(InteractionStateHandle stateCur, InteractionStateHandle stateDesired, out InteractionStateTransition result, bool expectToFind = true)
        {
            result = default;
            bool foundExactFirst = default;
            bool foundExactSecond = default;
            bool foundAny = default;
            // try to find explicit transition from stateCur to stateDesired
            foreach (var transition in transitions)
            {
                var stateHandFrom = transition.GetStateHandleFrom();
                // Transitions into any other state are skipped, including those with no target,
                // which report StateHandleDontChange.
                if (transition.GetStateHandleTo() != stateDesired)
                {
                    continue;
                }
                if(stateHandFrom != stateCur && stateHandFrom != InteractionStateHandle.StateHandleAny)
                {
                    continue;
                }

                if (transition.GetTriggerSource() == InteractionStateTransitionTrigger.Misprediction)
                {
                    // priority given to prediction handled transitions, explicit first
                    if (stateHandFrom != InteractionStateHandle.StateHandleAny)
                    {
                        result = transition;
                        foundExactFirst = true;
                    }
                    else if (foundExactFirst == false)
                    {
                        result = transition;
                        foundExactSecond = true;
                    }
                }
                // fallback to regular transitions
                else if (stateHandFrom != InteractionStateHandle.StateHandleAny)
                {
                    // A non-Misprediction transition from stateCur replaces result only while no
                    // Misprediction transition has been found. foundAny then keeps the lowest rank
                    // from replacing it.
                    if(foundExactFirst == false && foundExactSecond == false)
                    {
                        result = transition;
                        foundAny = true;
                    }
                }
                else if (foundExactFirst == false && foundExactSecond == false && foundAny == false)
                {
                    // Lowest rank: a non-Misprediction transition from any state, kept only while
                    // nothing better has been seen.
                    result = transition;
                }
            }
            
            // Asserts only when a match was expected and none was found. The return value reports
            // whether result was ever set.
            Log.Assert(LogGroups.Gameplay, expectToFind == false || result != null, $"Transition for misprediction stateCur {stateCur}, stateDesired {stateDesired} not found in InteractionStateMachine {this.name}");
            return result != null;
        }
    }
}
