/*
 * Starts the service process by reading its name, title and description from the executing
 * assembly's metadata and passing them with the command-line arguments to the generic
 * hosted-service runner.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Torverex.Automation;
using Torverex.HostedService;

namespace Torverex.Sympholight.AutomationService;

public static class AutomationServiceMain
{
    /// <summary>
    /// Keeps every member of SchedulerService through trimming, since nothing in this code refers
    /// to them directly.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SchedulerService))]
    public static void Main(string[] args)
    {
        var serviceName = Assembly.GetExecutingAssembly().GetName().Name;
        // If there is no title attribute, the assembly name is used; a missing description becomes
        // an empty string.
        var title = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyTitleAttribute>().FirstOrDefault()?.Title ?? Assembly.GetExecutingAssembly().GetName().Name;
        var serviceDescription = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyDescriptionAttribute>().FirstOrDefault()?.Description ?? string.Empty;
        GenericHostedServiceRunner.Run(args, serviceName!, title, serviceDescription, "");
    }
}
