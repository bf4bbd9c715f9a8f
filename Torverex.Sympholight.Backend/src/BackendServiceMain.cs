#region Using Directives

using System.Reflection;
using Torverex.HostedService;
using Torverex.Sympholight.PublicApi.Authorization;

#endregion

namespace Torverex.Sympholight.Backend;

/// <summary>
/// Main class of the module as a hosted service.
/// </summary>
public static class BackendServiceMain
{
    #region methods

    /// <summary>
    /// Startup of the service.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All,
        typeof(AuthenticationController))]
    public static void Main(string[] args)
    {
        // Title falls back to the assembly name and description to an empty string when those
        // attributes are absent. The DynamicDependency attribute keeps all members of
        // AuthenticationController when the assembly is trimmed.
        GenericHostedServiceRunner.Run(
            args,
            Assembly.GetExecutingAssembly().GetName().Name,
            Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyTitleAttribute>().FirstOrDefault()?.Title ??
            Assembly.GetExecutingAssembly().GetName().Name,
            Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyDescriptionAttribute>().FirstOrDefault()
                ?.Description ?? string.Empty,
            string.Empty);
    }

    #endregion
}
