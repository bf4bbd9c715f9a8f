using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Automation.Actions;

/// <summary>
/// Specifies configuration options related to actions, such as whether actions are enabled.
/// </summary>
[OptionBinding("Actions")]
public class ActionsOptions
{
    /// <summary>
    /// Must match the section name given to OptionBinding.
    /// </summary>
    public const string Position = "Actions";

    public bool IsEnabled { get; set; }
}
