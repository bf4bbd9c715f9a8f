using System.Linq;
using System.Reflection;
using Torverex.HostedService;

namespace Torverex.Sympholight.ControllerService;
/// <summary>
/// Starts the controller service through <see cref="GenericHostedServiceRunner"/>.
/// </summary>
public static class ControllerServiceMain
{
    /// <summary>
    /// Run the controller service.
    /// </summary>
    /// <param name="args">Command-line arguments.</param>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(Torverex.ArtNet.ArtNetService))]
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(Torverex.StreamingAcn.StreamingAcnService))]
    public static void Main(string[] args) => GenericHostedServiceRunner.Run(args, typeof(ControllerServiceMain).Assembly.GetName().Name!,
        typeof(ControllerServiceMain).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute)).OfType<System.Reflection.AssemblyTitleAttribute>().FirstOrDefault()?.Title ?? typeof(ControllerServiceMain).Assembly.GetName().Name!,
        typeof(ControllerServiceMain).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute)).OfType<System.Reflection.AssemblyDescriptionAttribute>().FirstOrDefault()?.Description ?? string.Empty,
        "");
}
