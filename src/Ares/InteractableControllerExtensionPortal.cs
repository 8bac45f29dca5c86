/*
 * Extends the voting-choice extension for portals. Its overhead UI is anchored to the first portal
 * decoration found within 50 units. It exposes the icon and FX locators so outro sequences can
 * move them, and moving the opened FX also moves the activated FX to the same point.
 */
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using FixedPointy;

using LansaLix;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;


namespace LansaLix.Ares
{
	// ------------------------------------------------------------------------
	/**
     *  Exposes hook implementations for data driven Portal Interactables.
     */
	[RequireComponent( typeof( WorldInteractableController ) )]
	[AddComponentMenu( "Interactable Controller Extension Portal" )]
	public sealed class InteractableControllerExtensionPortal : InteractableControllerExtensionVotingChoice
	{
        [SerializeField]
        [Tooltip("Optional Portal Icon locator, exposed so its position can be adjusted during Outro sequences")]
        private Transform visualsPortalIcon;

		public Transform VisualsPortalIcon => visualsPortalIcon;

		[SerializeField]
		[Tooltip("Optional Portal Activated FX locator, exposed so it can be re-positioned for Outro sequences")]
		private Transform visualsPortalActivated;

		[SerializeField]
		[Tooltip("Optional Portal Opened FX locator, exposed so it can be re-positioned for Outro sequences")]
		private Transform visualsPortalOpened;

        // simple util that will find the first Portal UI locator in range
		public override bool TryGetOverheadUiWorldPosition(out Vector3 position, AppViewersDB.IReadonly viewersDbRo = null)
		{
            // Searches portal decorations rather than voting-group ones, with a 50-unit range
            // instead of DECO_IN_RANGE_DIST. The first in-range entry in list order wins, not the
            // nearest.
            if (viewersDbRo != null && viewersDbRo.TryGetViewersRo( out IReadOnlyList<IDataViewerPortalDecoration> portalViewers ))
            {
                foreach (var deco in portalViewers)
                {
                    if (IsDecoInRange(deco, maxDist: 50f))
                    {
                        position = deco.GetOverheadUiWorldPosition();
                        return true;
                    }
                }
            }

            // With no portal in range it returns false and hands back this object's own position.
            position = transform.position;
            return false;
		}

		/// <summary>
		/// Reads as Vector3.zero when no opened FX locator is assigned.
		/// </summary>
		public Vector3 PortalOpenedFxPosition => visualsPortalOpened?.position ?? Vector3.zero;

		public void SetPortalOpenedFxPosition( Vector3 position )
		{
			// Both FX locators move to the same point, and an unassigned one is skipped.
			if (visualsPortalActivated != null)
			{
				visualsPortalActivated.position = position;
			}

			if (visualsPortalOpened != null)
			{
				visualsPortalOpened.position = position;
			}
		}
	}
}
