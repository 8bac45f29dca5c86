/*
 * Serializable description of one edge in an InteractionStateMachine: its trigger source, the from
 * and to InteractionState assets, the sequencing events it runs and flags for its requirements and
 * effects. A null stateFrom stands for any state and a null stateTo for leaving the state
 * unchanged, and GetStateHandleFrom, GetStateHandleTo, GetTransitionHandle and Matches all follow
 * this rule. The machine finds transitions through these handles and through Matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class InteractionStateTransition
	{
	    [SerializeField]
	    InteractionStateTransitionTrigger triggerSource;
	    [SerializeField]
	    InteractionState stateFrom;
	    [SerializeField]
	    InteractionState stateTo;
	    [SerializeField]
	    GenericSerializedListData<InteractionStateSequencingEvent>
	        sequencingEvents = new GenericSerializedListData<InteractionStateSequencingEvent>();
	    [SerializeField]
	    bool requiresCurrency;
	    [SerializeField]
	    bool requiresItem;
	    [SerializeField]
	    bool requiresUnsetDailyChallengeClass;
	    [SerializeField]
	    bool requiresUnsetDailyChallengeTrinkets;
	    [SerializeField]
	    bool takeItemsOnTransition;
	    [SerializeField]
	    bool checkPlayerRecordConditions;
	    [SerializeField]
	    bool triggerPlayerRecordUpdates;

	    /// <summary>
	    /// Overwritten on each GetTransitionHandle call, so it always reflects the current trigger
	    /// and states.
	    /// </summary>
	    InteractionStateTransitionHandle handle = (InteractionStateTransitionHandle)0;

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
	        // With both states set, the handle is built from the state objects; otherwise the
	        // sentinel names from InteractionState fill in the missing side, e.g. a null stateTo
	        // gives "Dont Change State".
	        if (stateFrom != null && stateTo != null)
	        {
	            handle.Set(triggerSource, stateFrom, stateTo);
	        }
	        else
	        {
	            handle.Set(triggerSource, stateFrom != null ? stateFrom.GetStateName() : InteractionState.StateNameAny, stateTo != null ? stateTo.GetStateName() : InteractionState.StateNameDontChange);
	        }
	        return handle;
	    }

	    public bool Matches(InteractionStateTransitionTrigger trigger, InteractionStateHandle stateHandle)
	    {
	        // A null stateFrom matches every state handle, so then only the trigger has to be
	        // equal.
	        if (triggerSource == trigger && (stateFrom == null || stateFrom.Equals(stateHandle)))
	        {
	            return true;
	        }
	        return false;
	    }

	    public InteractionStateTransitionTrigger GetTriggerSource()
	    {
	        return triggerSource;
	    }

	    public bool DoesRequireCurrency()
	    {
	        return requiresCurrency;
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

	    public bool MustCheckPlayerRecordConditions()
	    {
	        return checkPlayerRecordConditions;
	    }

	    public bool DoesTriggerPlayerRecordUpdates()
	    {
	        return triggerPlayerRecordUpdates;
	    }

	    public IReadOnlyList<InteractionStateSequencingEvent> GetSequencingEvents()
	    {
	        return sequencingEvents.Entries;
	    }

	    public bool MustBeScheduled()
	    {
	        foreach (InteractionStateSequencingEvent sequencingEvent in sequencingEvents.Entries)
	        {
	            // True as soon as one event's command needs scheduling; with no events it is
	            // false.
	            if (sequencingEvent.GetCommand().MustBeScheduled())
	            {
	                return true;
	            }
	        }
	        return false;
	    }

	    public override string ToString()
	    {
	        return GetTransitionHandle().ToString();
	    }
	}
}
