namespace Torverex.Contracts.Logging
{
    /// <summary>
    /// Not bit-compatible with LogSeverityFilter: Fatal is 0 here but 1 there.
    /// </summary>
    public enum LogSeverity
    {
        Fatal,
        Error,
        Warn,
        Info,
        Debug,

        // Other names under which callers use the same values.
        Warning = Warn,
        Information = Info
    }
}
