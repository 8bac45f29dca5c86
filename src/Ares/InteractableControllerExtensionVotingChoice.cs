/*
 * Anchors a voting choice's overhead UI to a nearby voting-group decoration found through the
 * viewers database. The in-range check is a straight-line distance test that subclasses reuse with
 * their own ranges.
 */
using System.Collections.Generic;

using UnityEngine;

using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LansaLix.ReplaySystem;

using FixedPointy;

namespace LansaLix.Ares
{
	// ------------------------------------------------------------------------
	/**
     *  Exposes hook implementations for data driven Voting Choice Interactables.
     */

	[AddComponentMenu( "Interactable Controller Extension VotingChoice" )]
	[RequireComponent( typeof( WorldInteractableController ) )]
	public class InteractableControllerExtensionVotingChoice : InteractableControllerExtension, IEntityVotingChoice
	{
		/// <summary>
		/// Default search radius, in world units.
		/// </summary>
		public const float DECO_IN_RANGE_DIST = 10f;
		public virtual bool TryGetOverheadUiWorldPosition(out Vector3 position, AppViewersDB.IReadonly viewersDbRo = null)
		{
			// Takes the first in-range decoration in list order. Without a database, or with none
			// in range, it returns false with this object's position.
			if (viewersDbRo != null && viewersDbRo.TryGetViewersRo(out IReadOnlyList<IDataViewerVotingGroupDecoration> viewers))
			{
				foreach (var deco in viewers)
				{
					if (IsDecoInRange(deco, maxDist: DECO_IN_RANGE_DIST))
                    {
						position = deco.GetOverheadUiWorldPosition();
						return true;
                    }
				}
			}

			position = transform.position; // No valid locator found in range
			
            return false;
		}

        protected bool IsDecoInRange( IDataViewerVotingGroupDecoration deco, float maxDist = DECO_IN_RANGE_DIST )
        {
            Vector3 decoPos = deco.GetEntityWorldPosition().ToVector3();
            // Uses full 3D distance and is inclusive: a decoration 6 units away along x and 8
            // along z is exactly 10 away and counts as in range.
            if ((transform.position - decoPos).magnitude <= maxDist)
            {
                return true;
            }

			return false;
		}
	}
}
