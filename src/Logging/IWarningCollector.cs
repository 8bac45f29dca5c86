namespace LansaLix.Logging
{
    /// <summary>
    /// Gathers logged warnings so they can be sent in batches.
    /// </summary>
    public interface IWarningCollector
    {
        void CollectWarning(string message);
        void FlushCollectedWarnings();
    }
}
