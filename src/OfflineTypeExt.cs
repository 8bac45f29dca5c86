/*
 * Maps an OfflineType to the NetworkMode used for networking, so solo offline runs get their own
 * mode.
 */
using LansaLix.Ares.Networking;

namespace LansaLix
{
    public static class OfflineTypeExt
    {
        public static NetworkMode ToNetworkMode(this OfflineType offlineType)
        {
            switch (offlineType)
            {
                // None and OfflineMode both use the default mode.
                case OfflineType.None:
                case OfflineType.OfflineMode:
                    return NetworkMode.Default;
                case OfflineType.OfflineSoloRun:
                    return NetworkMode.OfflineSoloRun;
            }
            // Values not matched above are logged as an error and fall back to the default mode
            // rather than throwing.
            Log.Error(LogGroups.Networking, $"Unknown {nameof(OfflineType)} {offlineType}");
            return NetworkMode.Default;
        }
    }
}
