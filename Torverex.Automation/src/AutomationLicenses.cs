/*
 * Shared singleton holding whether the scheduler feature is currently licensed.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Automation
{
    [SingletonService(typeof(AutomationLicenses))]
    public sealed class AutomationLicenses
    {
        internal bool IsSchedulerLicensed { get; set; }
    }
}
