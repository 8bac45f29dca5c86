namespace LansaLix.Logging
{
    /// <summary>
    /// Receives logged errors and failed asserts so they can be reported.
    /// </summary>
    public interface IAssertReporter
    {
        void Report(ErrorReported error, bool blockMainThread);
    }
}
