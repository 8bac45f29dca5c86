using LansaLix;
using UnityEngine;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// An event dispatched when an object needs something bound, and hasn't been able to do it automatically.
    /// </summary>
    public sealed class EventNeedsAppBinding : Event<EventNeedsAppBinding>
    {
        /// <summary>
        /// Holds a Unity object reference, so it can become destroyed while the event is still
        /// waiting in a queue.
        /// </summary>
        private GameObject _gameObject;

        public GameObject GetGameObject()
        {
            return this._gameObject;
        }

        /// <summary>
        /// Tells the pool to expect up to 30 instances of this event in use at once.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() => 30;

        public static EventNeedsAppBinding Create(GameObject gameObject)
        {
            // Uses Unity's overloaded null check, so an object that has already been destroyed
            // also fails.
            Log.Assert(LogGroups.Gameplay, gameObject != null, "Expected gameObject to be valid");

            EventNeedsAppBinding eventNeedsAppBinding = Event.GetFromPool<EventNeedsAppBinding>();
            eventNeedsAppBinding._gameObject = gameObject;
            return eventNeedsAppBinding;
        }
    }
}
