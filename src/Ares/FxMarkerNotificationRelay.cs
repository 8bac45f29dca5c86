/*
 * Receives Playable timeline notifications sent to this GameObject and passes each one, unchanged,
 * to a configured FxAbility.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    public class FxMarkerNotificationRelay : MonoBehaviour, INotificationReceiver
    {
        [Tooltip("")]
        [SerializeField]
        private FxAbility notificationRelayTarget;

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            // Without an assigned target, notifications are silently dropped.
            if (notificationRelayTarget != null)
            {
                notificationRelayTarget.OnNotifyTimelineMarker(origin, notification, context);
            }
        }
    }
}
