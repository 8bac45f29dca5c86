/*
 * Plays the same role as the portal decoration but for voting groups: it registers itself as a
 * voting-group viewer and supplies the overhead UI anchor, falling back to 2 units above itself
 * when no marker is assigned.
 */
using UnityEngine;
using FixedPointy;

namespace LansaLix.Ares
{
	[RequireComponent(typeof(WorldDecorationController))]
	[AddComponentMenu("Decoration Controller Extension VotingGroup")]
	public sealed class DecorationControllerExtensionVotingGroup : DecorationControllerExtension, IDataViewerVotingGroupDecoration
	{
		[Tooltip("Optional UI locator")]
		[SerializeField] private Transform portalOverheadUiMarker;

		public Vector3 GetOverheadUiWorldPosition()
		{
			if (portalOverheadUiMarker != null)
			{
				return portalOverheadUiMarker.position;
			}

			return transform.position + new Vector3( 0f, 2f, 0f );
		}

		public override void RegisterDataViewers(ApplicationBinding appBinding)
		{
			// Uses the same type argument as UnregisterDataViewers so both calls address one
			// viewer list.
			appBinding.RegisterAllViewers<DecorationControllerExtensionVotingGroup>(this);
		}

		public override void UnregisterDataViewers(ApplicationBinding appBinding)
		{
			appBinding.UnRegisterAllViewers<DecorationControllerExtensionVotingGroup>(this);
		}
	}
}
