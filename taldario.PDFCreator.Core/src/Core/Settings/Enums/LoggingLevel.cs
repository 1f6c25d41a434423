namespace taldario.PDFCreator.Core.Settings.Enums
{
    /// <summary>
    /// Stored by name; each level logs itself and the levels above it.
    /// </summary>
    public enum LoggingLevel
    {
        Off,
        Error,
        Warn,
        Info,
        Debug,
        Trace
    }
}
