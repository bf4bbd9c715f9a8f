/*
 * Carries the UI API hub's settings: an on/off flag and an optional route.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.UiApi
{
    [OptionBinding("UiApiHub")]
    public sealed class UiApiHubOptions
    {
        public const string Position = "UiApiHub";
        public bool IsEnabled { get; set; }
        public string? Route { get; set; }
    }
}
