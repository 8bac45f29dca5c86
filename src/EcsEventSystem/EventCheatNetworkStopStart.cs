/*
 * Debug event carrying a send-filter flag and stop/start filter settings. Create fills a pooled
 * instance, and GetSettings hands back the event's own settings object.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares.Networking;

    public sealed class EventCheatNetworkStopStart : Event<EventCheatNetworkStopStart>
    {
        private bool sendFilter = false;
        private NetworkFilterStopStart.Settings settings = new NetworkFilterStopStart.Settings();

        public bool IsSendFilter()
        {
            return sendFilter;
        }

        public NetworkFilterStopStart.Settings GetSettings()
        {
            return settings;
        }

        public static EventCheatNetworkStopStart Create(
            bool sendFilter,
            NetworkFilterStopStart.Settings settings)
        {
            EventCheatNetworkStopStart ev   = GetFromPool<EventCheatNetworkStopStart>();
            ev.sendFilter                   = sendFilter;
            // Copies into the Settings object allocated by the field initializer instead of
            // storing the caller's reference. A null settings argument throws here.
            settings.CopyTo(ev.settings);
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-{sendFilter}-{settings}";
        }
    }
}
