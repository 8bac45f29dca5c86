namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Stored as one byte in a ReplayAsyncMethodId: an awaited task or a callback from outside.
    /// </summary>
    public enum ReplayAsyncMethodType : byte
    {
        Await,
        Callback,
    }
}
