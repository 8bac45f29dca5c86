namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Playback timeouts (milliseconds) for RecPlayAwait calls that need more than the default.
    /// </summary>
    public static class RecPlayConfigKey
    {
        /// <summary>
        /// The in-process HTTP listener waits for the local server's reply, which can take longer
        /// than a plain await.
        /// </summary>
        public const int HttpListenerLocal = 30000;
    }
}
