/*
 * Marks a world decoration as a portal for the data-viewer layer. It registers itself with an
 * ApplicationBinding under its own concrete type. It also answers where overhead UI sits and where
 * the opened-portal effect is placed.
 */
using UnityEngine;
using FixedPointy;

namespace LansaLix.Ares
{
	[RequireComponent(typeof(WorldDecorationController))]
	[AddComponentMenu("Decoration Controller Extension Portal")]
	public sealed class DecorationControllerExtensionPortal : DecorationControllerExtension, IDataViewerPortalDecoration
	{
		[SerializeField]
		[Tooltip("Optional UI locator")]
		private Transform portalOverheadUiMarker;

		[SerializeField]
		[AssertNotNull]
		[Space]
		[Tooltip("Target location to spawn activated portal VFX")]
		private Transform portalOpenedPlacementMarker;

		public Transform PortalOpenedPlacementMarker => portalOpenedPlacementMarker;

		public Vector3 GetOverheadUiWorldPosition()
		{
			if (portalOverheadUiMarker != null)
			{
				return portalOverheadUiMarker.position;
			}

			// Without a marker, the UI sits 2 units straight up from this object, so an object at
			// (4, 0, 7) yields (4, 2, 7).
			return transform.position + new Vector3( 0f, 2f, 0f );
		}

		public override void RegisterDataViewers(ApplicationBinding appBinding)
		{
			// The type argument must match the one in UnregisterDataViewers so the pair addresses
			// the same viewer list.
			appBinding.RegisterAllViewers<DecorationControllerExtensionPortal>(this);
		}

		public override void UnregisterDataViewers(ApplicationBinding appBinding)
		{
			appBinding.UnRegisterAllViewers<DecorationControllerExtensionPortal>(this);
		}
	}
}
