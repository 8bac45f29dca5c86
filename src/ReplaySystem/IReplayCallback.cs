namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// A callback registered with the ReplayCallbackInvoker, so a call that came from outside
    /// while recording can be made again, with its recorded parameters, on playback.
    /// </summary>
    public interface IReplayCallback
    {
        ReplayAsyncMethodId CallbackId { get; }
        string Name { get; }
        bool IsValid();
        void InvokeFromPlayback();
    }
}
