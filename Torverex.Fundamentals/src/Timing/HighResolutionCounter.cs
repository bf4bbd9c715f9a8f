using System.Diagnostics;

namespace Torverex.Fundamentals.Timing;

/// <summary>
/// A monotonic microsecond counter. <see cref="ClockMicroseconds"/> follows the monotonic clock of the system (on Linux the time since boot);
/// <see cref="Microseconds"/> adds <see cref="Offset"/>, which a DataHub client sets to follow the hub's counter.
/// </summary>
public static class HighResolutionCounter {
    /// <summary>
    /// Gets the microseconds of the monotonic system clock.
    /// </summary>
    public static long ClockMicroseconds => (long)(Stopwatch.GetTimestamp() * (1_000_000.0 / Stopwatch.Frequency));

    /// <summary>
    /// Gets or sets the offset in microseconds to the reference counter of the pool.
    /// </summary>
    public static long Offset { get; set; }

    /// <summary>
    /// Gets the microseconds of the reference counter of the pool.
    /// </summary>
    public static long Microseconds => ClockMicroseconds + Offset;
}
