using System;
using LansaLix;

namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Dispatched when a file read/write fails
    /// </summary>
    public class EventFileIoFailed : Event<EventFileIoFailed>
    {
        /// <summary>
        /// None is the default value, so a pooled instance read before Create reports no failure.
        /// </summary>
        public enum FailureType
        {
            None,
            /// <summary>
            /// Can't modify the player's save or the shared save with player meta while online because the most recent player save wasn't able to be written to the backup file.
            /// This is usually the cloud, so this error indicates that we weren't able to persist our most recent save file to cloud.
            /// This type of error remains until an error-free save happens.
            /// </summary>
            OnlineWritingLatestPlayerSave,
            /// <summary>
            /// Can't modify the player's save or the shared save with player meta while offline because the most recent player save could not be loaded in to a save model they can access.
            /// This error usually persists until the application is restarted.
            /// </summary>
            OfflineModifyingPlayerSave,
        }
        public FailureType Type { get; private set; }
        public string ErrorMsg { get; private set; } = "";

        /// <summary>
        /// Neither argument is checked. A null errorMsg replaces the empty default, so readers
        /// should allow for null.
        /// </summary>
        public static EventFileIoFailed Create(FailureType type, string errorMsg)
        {

            EventFileIoFailed ev = Event.GetFromPool<EventFileIoFailed>();
            ev.Type = type;
            ev.ErrorMsg = errorMsg;
            return ev;
        }

    }
}
