/*
 * Options bound under the Position name "Common". EnvironmentName becomes the system description.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Fundamentals.Information;

[OptionBinding(Position)]
public sealed class InstanceOptions {
    public const string Position = "Common";

    public string Name { get; set; } = null!;
    public string EnvironmentName { get; set; } = null!;
}
