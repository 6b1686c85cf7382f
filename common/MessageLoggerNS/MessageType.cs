namespace MessageLoggerNS
{
    /// <summary>
    /// Origin of a logged line.
    /// </summary>
    public enum MessageType
    {
        INFO,
        SYSTEM,
        DEVELOPER,
        INTERNAL,
        ERROR,
        Exception,
        File,
        JESUS
    }
}
