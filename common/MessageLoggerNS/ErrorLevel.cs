namespace MessageLoggerNS
{
    /// <summary>
    /// Severity of a logged line. ERROR and Error are the same level under two spellings.
    /// </summary>
    public enum ErrorLevel
    {
        INFO = 0,
        Warning = 1,
        ERROR = 2,
        Error = ERROR,
        FORCED_STOP = 3
    }
}
