namespace LansaLix.Logging
{
    /// <summary>
    /// Level of one log message, from most to least verbose.
    /// </summary>
    public enum LogType
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
    }
}
