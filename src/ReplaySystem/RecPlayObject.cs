namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// A Replay method that records obj, or replaces it with the recorded value on playback.
    /// </summary>
    public delegate void RecPlayObject<T>(ref T obj);
}
