namespace LansaLix.Logging
{
    /// <summary>
    /// A destination for log lines (console, file, memory). Lines arrive already filtered and
    /// prefixed by nothing; each provider adds its own prefix.
    /// </summary>
    public interface ILogProvider
    {
        void Verbose(string log, LogOptions options);
        void Debug(string log, LogOptions options);
        void Info(string log, LogOptions options);
        void Warning(string log, LogOptions options);
        void Error(string log, LogOptions options);
        void CloseLog();
    }
}
