namespace Toolkit.Logging
{
    /// <summary>
    /// The level of a message handed to the Logger's display callbacks.
    /// </summary>
    public enum MessageType
    {
        Info,
        Error,
        Warn,
        Fatal
    }
}
