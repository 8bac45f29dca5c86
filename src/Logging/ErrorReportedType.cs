namespace LansaLix.Logging
{
    /// <summary>
    /// None is 0, the type of an empty report. Error is a logged error or a failed assert.
    /// </summary>
    public enum ErrorReportedType
    {
        None,
        Error,
        Exception,
        Desync,
    }
}
