using System;

namespace Torverex.Contracts.Logging
{
    /// <summary>
    /// Bit flags, for example Error | Warn = 2 | 4 = 6; None is 0.
    /// </summary>
    [Flags]
    public enum LogSeverityFilter
    {
        None = 0,
        Fatal = 1 << 0,
        Error = 1 << 1,
        Warn = 1 << 2,
        Info = 1 << 3,
        Debug = 1 << 4,

        // Other names under which callers use the same values.
        Nothing = None
    }
}
