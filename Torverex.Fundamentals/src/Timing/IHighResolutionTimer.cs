using System;

namespace Torverex.Fundamentals.Timing;

/// <summary>
/// A periodic timer with millisecond periods.
/// </summary>
public interface IHighResolutionTimer {
    /// <summary>
    /// Gets or sets the period in milliseconds.
    /// </summary>
    int Period { get; set; }

    /// <summary>
    /// Gets whether the timer is running.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Raised every period on the timer thread.
    /// </summary>
    event EventHandler? Tick;

    void Start();

    void Stop();
}
