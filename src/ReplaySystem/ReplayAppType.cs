namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Which kind of application made a replay. Stored as one byte in the ReplayHeader, so values
    /// must not be reordered.
    /// </summary>
    public enum ReplayAppType : byte
    {
        None,
        EditorClient,
        StandaloneClient,
        SteamClient,
        HeadlessClient,
        WinDesktopServer,
        WslDesktopServer,
        LinuxDesktopServer,
        WinCloudServer,
        LinuxCloudServer,
    }
}
