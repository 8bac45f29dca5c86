/*
 * Gives a portal decoration an optional overhead UI anchor and a required marker for placing the
 * opened-portal effect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using Cinemachine;
using UnityEngine.UI;
using FixedPointy;
using FMODUnity;
using UnityEngine.AI;
using FMOD.Studio;

namespace LansaLix
{
	[AddComponentMenu("World Portal Decoration Controller")]
	public sealed class WorldPortalDecorationController : WorldDecorationController, IDataViewerPortalDecoration
	{
		public UnityEngine.Transform PortalOpenedPlacementMarker => this.portalOpenedPlacementMarker;
		
		[SerializeField]
		[Tooltip("Optional UI locator")]
		[Space]
		private UnityEngine.Transform portalOverheadUiMarker;
		
		[SerializeField]
		[Tooltip("Target location to spawn activated portal VFX")]
		[AssertNotNull]
		[Space]
		private UnityEngine.Transform portalOpenedPlacementMarker;

		public Vector3 GetOverheadUiWorldPosition()
		{
			if (this.portalOverheadUiMarker != null)
				return this.portalOverheadUiMarker.position;
			// Without a UI marker, the anchor falls back to two units above the object's pivot.
			return this.transform.position + new Vector3(0, 2f, 0);
		}
	}
}
