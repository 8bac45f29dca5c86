namespace LansaLix.Testing
{
    /// <summary>
    /// Where a verification step reports what it found wrong.
    /// </summary>
    public interface ITestResults
    {
        int ErrorCount { get; }
        void AddError(string message);
        string BuildErrorAndWarningText();
    }
}
