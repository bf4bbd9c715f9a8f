using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Automation.Scheduler;

/// <summary>
/// Specifies configuration options for the scheduler, including whether it is enabled.
/// </summary>
[OptionBinding("Scheduler")]
public class SchedulerOptions
{
    /// <summary>
    /// Must match the section name given to OptionBinding.
    /// </summary>
    public const string Position = "Scheduler";

    public bool IsEnabled { get; set; }
}
