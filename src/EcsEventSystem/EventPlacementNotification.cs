/*
 * Wraps an incoming placement notification websocket message so it can travel as an event.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventPlacementNotification : Event<EventPlacementNotification>
    {
        /// <summary>
        /// The field is private and read through a getter method, so only Create sets it.
        /// </summary>
        private LansaLix.Ares.Networking.WebSocketMessage.PlacementNotificationIncoming _placementNotification;

        public LansaLix.Ares.Networking.WebSocketMessage.PlacementNotificationIncoming GetPlacementNotification()
        {
            return _placementNotification;
        }

        public static EventPlacementNotification Create(LansaLix.Ares.Networking.WebSocketMessage.PlacementNotificationIncoming placementNotification)
        {
            // The notification must report itself valid through IsValid before it is stored.
            Log.Assert(LogGroups.Gameplay, placementNotification.IsValid(), "Expected placementNotification to be valid");
            EventPlacementNotification evt = Event.GetFromPool<EventPlacementNotification>();
            evt._placementNotification = placementNotification;
            return evt;
        }
    }
}
