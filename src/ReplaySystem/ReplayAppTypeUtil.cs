/*
 * Extension methods that classify a ReplayAppType by replay support, operating system, client or
 * server role and desktop or cloud hosting, and map it to a server build platform. Each classifier
 * is a separate switch whose default returns false, so any value not listed in a given switch
 * reports false for that trait. WslDesktopServer counts as Linux and not as Windows, and the
 * platform mapping depends on that.
 */
namespace LansaLix.ReplaySystem
{
    public static class ReplayAppTypeUtil
    {
        /// <summary>
        /// Every server and client type listed elsewhere returns true except LinuxDesktopServer,
        /// which falls through to the default and returns false.
        /// </summary>
        public static bool DoesSupportReplay(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WinDesktopServer:   return true;
                case ReplayAppType.WslDesktopServer:   return true;
                case ReplayAppType.WinCloudServer:     return true;
                case ReplayAppType.LinuxCloudServer:   return true;

                case ReplayAppType.EditorClient:       return true;
                case ReplayAppType.StandaloneClient:   return true;
                case ReplayAppType.SteamClient:        return true;
                case ReplayAppType.HeadlessClient:     return true;

                default: return false;
            }
        }

        /// <summary>
        /// WslDesktopServer is left out here and is classed by IsLinux instead; all four client
        /// types count as Windows.
        /// </summary>
        public static bool IsWindows(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WinDesktopServer:   return true;
                case ReplayAppType.WinCloudServer:     return true;

                case ReplayAppType.EditorClient:       return true;
                case ReplayAppType.StandaloneClient:   return true;
                case ReplayAppType.SteamClient:        return true;
                case ReplayAppType.HeadlessClient:     return true;

                default: return false;
            }
        }

        public static bool IsLinux(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WslDesktopServer:   return true;
                case ReplayAppType.LinuxDesktopServer: return true;
                case ReplayAppType.LinuxCloudServer:   return true;

                default: return false;
            }
        }

        public static bool IsWsl(this ReplayAppType appType)
        {
            return appType == ReplayAppType.WslDesktopServer;
        }

        public static bool IsClient(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.EditorClient:     return true;
                case ReplayAppType.StandaloneClient: return true;
                case ReplayAppType.SteamClient:      return true;
                case ReplayAppType.HeadlessClient:   return true;

                default: return false;
            }
        }

        /// <summary>
        /// Builds on IsClient, so a client added there is picked up here as well; for example,
        /// SteamClient gives true and EditorClient gives false.
        /// </summary>
        public static bool IsNonEditorClient(this ReplayAppType appType)
        {
            return IsClient(appType) && appType != ReplayAppType.EditorClient;
        }

        public static bool IsServer(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WinDesktopServer:   return true;
                case ReplayAppType.WslDesktopServer:   return true;
                case ReplayAppType.LinuxDesktopServer: return true;
                case ReplayAppType.WinCloudServer:     return true;
                case ReplayAppType.LinuxCloudServer:   return true;

                default: return false;
            }
        }

        /// <summary>
        /// IsDesktop and IsCloud split the five server types three to two, and no client type is
        /// either desktop or cloud.
        /// </summary>
        public static bool IsDesktop(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WinDesktopServer:   return true;
                case ReplayAppType.WslDesktopServer:   return true;
                case ReplayAppType.LinuxDesktopServer: return true;

                default: return false;
            }
        }

        public static bool IsCloud(this ReplayAppType appType)
        {
            switch (appType)
            {
                case ReplayAppType.WinCloudServer:   return true;
                case ReplayAppType.LinuxCloudServer: return true;

                default: return false;
            }
        }

        public static ServerConfig.Platform ToServerBuildPlatform(this ReplayAppType appType)
        {
            // WSL must be tested first because WslDesktopServer also passes IsLinux and would
            // otherwise map to Linux_x64.
            if (appType.IsWsl()) return ServerConfig.Platform.WSL_x64;
            if (appType.IsLinux()) return ServerConfig.Platform.Linux_x64;

            // Every value that is not Linux, including all client types, maps to Windows_x64.
            return ServerConfig.Platform.Windows_x64;
        }
    }
}
