/*
 * Describes one transition of an interaction state machine: the trigger that fires it, optional
 * source and target states, requirement and effect flags, and the sequencing events it runs. A
 * null source means any state, and a null target means the state is left unchanged.
 * GetStateHandleFrom and GetStateHandleTo map these cases to StateHandleAny and
 * StateHandleDontChange, and Matches treats a null source as matching every state.
 * GetTransitionHandle builds the transition's identity from the two state assets, or from names
 * when either one is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class InteractionStateTransition
    {
        [SerializeField] private InteractionStateTransitionTrigger triggerSource;
        [SerializeField] private InteractionState stateFrom;
        [SerializeField] private InteractionState stateTo;
        [SerializeField] private bool requiresCurrency;
        [SerializeField] private bool checkPlayerRecordConditions;
        [SerializeField] private bool triggerPlayerRecordUpdates;
        [SerializeField] private bool requiresItem;
        [SerializeField] private bool requiresUnsetDailyChallengeClass;
        [SerializeField] private bool requiresUnsetDailyChallengeTrinkets;
        [SerializeField] private bool takeItemsOnTransition;
        [SerializeField] private GenericSerializedListData<InteractionStateSequencingEvent> sequencingEvents = new GenericSerializedListData<InteractionStateSequencingEvent>();

        /// <summary>
        /// Rewritten on every GetTransitionHandle call rather than reused, so changes to the
        /// trigger or states show up at once.
        /// </summary>
        private InteractionStateTransitionHandle handle;

        public InteractionStateHandle GetStateHandleFrom()
        {
            if (stateFrom == null)
            {
                return InteractionStateHandle.StateHandleAny;
            }

            return stateFrom.GetHandle();
        }

        public InteractionStateHandle GetStateHandleTo()
        {
            if (stateTo == null)
            {
                return InteractionStateHandle.StateHandleDontChange;
            }
            
            return stateTo.GetHandle();
        }

        public InteractionStateTransitionHandle GetTransitionHandle()
        {
            if (stateFrom != null && stateTo != null)
            {
                handle.Set(triggerSource, stateFrom, stateTo);
            }
            else
            {
                // With either end missing, both ends are passed by name, and the missing one is
                // given as InteractionState.StateNameAny or StateNameDontChange.
                string fromName = stateFrom != null ? stateFrom.GetStateName() : InteractionState.StateNameAny;
                string toName = stateTo != null ? stateTo.GetStateName() : InteractionState.StateNameDontChange;
                handle.Set(triggerSource, fromName, toName);
            }
            return handle;
        }
        public InteractionStateTransitionTrigger GetTriggerSource()
        {
            return triggerSource;
        }

        public bool DoesRequireCurrency()
        {
            return requiresCurrency;
        }

        public bool MustCheckPlayerRecordConditions()
        {
            return checkPlayerRecordConditions;
        }

        public bool DoesTriggerPlayerRecordUpdates()
        {
            return triggerPlayerRecordUpdates;
        }

        public bool DoesRequireItem()
        {
            return requiresItem;
        }

        public bool DoesRequireUnsetDailyChallengeClass()
        {
            return requiresUnsetDailyChallengeClass;
        }

        public bool DoesRequireUnsetDailyChallengeTrinkets()
        {
            return requiresUnsetDailyChallengeTrinkets;
        }

        public bool ShouldTakeItemOnTransition()
        {
            return takeItemsOnTransition;
        }

        /// <summary>
        /// Returns the list's entries read-only, in stored order.
        /// </summary>
        public IReadOnlyList<InteractionStateSequencingEvent> GetSequencingEvents()
        {
            return sequencingEvents.Entries;
        }

        /// <summary>
        /// The trigger must match exactly. The source matches when it is unset or when the state's
        /// handle equals stateHandle.
        /// </summary>
        public bool Matches(InteractionStateTransitionTrigger trigger, InteractionStateHandle stateHandle)
        {
            if (triggerSource == trigger)
            {
                if (stateFrom == null)
                {
                    return true;
                }
                if (stateFrom.Equals(stateHandle))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one sequencing event's command needs scheduling; false when there are no
        /// events.
        /// </summary>
        public bool MustBeScheduled()
        {
            // loop through sequencing events and check if any of them must be scheduled
            foreach (var sequencingEvent in sequencingEvents.Entries)
            {
                if (sequencingEvent.GetCommand().MustBeScheduled())
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            // The text comes from a freshly built transition handle.
            return GetTransitionHandle().ToString();
        }
    }
}
