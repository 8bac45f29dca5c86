/*
 * Gives the world position for UI shown above a voting-group decoration. It uses the optional
 * marker's position when one is assigned, and otherwise a point 2 units above the object's own
 * transform.
 */
using UnityEngine;

namespace LansaLix
{
    [AddComponentMenu("World VotingGroup Decoration Controller")]
    public sealed class WorldVotingGroupDecorationController : WorldDecorationController, IDataViewerVotingGroupDecoration
    {
        [Tooltip("Optional UI locator")]
        [SerializeField]
        [Space]
        private Transform portalOverheadUiMarker;

        public Vector3 GetOverheadUiWorldPosition()
        {
            return portalOverheadUiMarker != null ? portalOverheadUiMarker.position : (transform.position + new Vector3(0.0f, 2f, 0f));
        }
    }
}
