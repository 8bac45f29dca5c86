/*
 * Defines InteractionState, a ScriptableObject asset that names one state of an interactable and
 * compares by handle instead of by name string. The handle is built from stateName and rebuilt
 * lazily in GetHandle whenever it reports itself invalid.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[CreateAssetMenu(menuName = "Artemis/Interactables/InteractionState")]
	public sealed class InteractionState : ScriptableObject, IEquatable<InteractionState>
	{
		/// <summary>
		/// Sentinel names that InteractionStateTransition puts into its handle in place of a
		/// missing from or to state.
		/// </summary>
		public static readonly String StateNameAny = "Any State";
		public static readonly String StateNameDontChange = "Dont Change State";

		[SerializeField]
		String stateName = string.Empty;

		InteractionStateHandle handle;

		//
		// For avoiding the cost of using strings all over
		//

		public string GetStateName()
		{
			return stateName;
		}


	    /// <summary>
	    /// Runs at construction with whatever stateName holds then; GetHandle sets the handle again
	    /// only if IsInvalid is true.
	    /// </summary>
	    public InteractionState()
	    {
			handle.Set(stateName);
	    }

	    public InteractionStateHandle GetHandle()
		{
			if (handle.IsInvalid())
			{
				handle.Set(stateName);
			}
			return handle;
		}


	    public bool Equals(InteractionState other)
	    {
	        if (other == null)
	        {
				return false;
	        }
			return GetHandle().Equals(other.GetHandle());
	    }

	    public bool Equals(InteractionStateHandle? otherHandle)
	    {
	        if (otherHandle == null)
	        {
	            return false;
	        }
	        return GetHandle().Equals(otherHandle);
	    }

		public override string ToString()
		{
			return "State: " + stateName;
		}
	}
}
